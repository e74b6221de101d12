/*
 * Syncs picture and document items to a device under a SyncUP folder on the target volume. It
 * reuses the image sync task and overrides only how each item's target path is chosen. Pictures
 * get the base image path with SyncUP/ passed in place of the volume. Documents are sorted by
 * extension into SyncUP/Documents/Office or SyncUP/Documents/PDF, and the folder is created on the
 * device when missing. Any other kind or extension yields a null target.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using Nero.DeviceManagerLibrary;
using Nero.Framework.MediaLibrary.Extensions;
using Nero.Framework.SmmContracts.MediaLibrary;
using Nero.MediaLibrary;
using Olymp.DeviceOperations;
using SyncLibrary;
using SyncLibrary.Framework;

namespace DeviceSync
{
    class SyncSimpleFileToDeviceTask : SyncImageToDeviceTask
    {
        /// <summary>
        /// Compared against the item's extension upper-cased with the invariant culture, so .Docx
        /// matches .DOCX; the leading dot is part of each entry.
        /// </summary>
        private static readonly string[] officeExtensions =
        {
            ".DOC", ".DOCX",
            ".XLS", ".XLSX",
            ".PPT", ".PPTX"
        };
        private const string pdfExtension = ".PDF";
        private const string fileRootPathOnDevice = "Files";
        internal SyncSimpleFileToDeviceTask(IEnumerable<IOperatingMediaItem> items, DeviceItem targetDevice)
            : base(items, targetDevice)
        {
        }

        /// <summary>
        /// Returns null when the device has no volume, the extension is neither Office nor PDF, or
        /// the folder cannot be created. The folder is chosen by the item's own Extension, while
        /// the file name uses targetFileExtension; for example Report with .pdf lands at
        /// SyncUP/Documents/PDF/Report.pdf.
        /// </summary>
        private Uri GetDocumentTargetUri(IOperatingMediaItem operatingItem, string targetFileExtension, Uri targetVolume)
        {
            if (null == operatingItem)
                throw new ArgumentNullException("operatingItem");
            if (null == TargetDevice || TargetDevice.VolumeCount <= 0)
                return null;
            // Each level is resolved as a relative Uri and then given a trailing separator, since
            // relative resolution against a base without one replaces its last segment instead of
            // descending into it.
            Uri deviceUri = new Uri(targetVolume, new Uri("SyncUP", UriKind.Relative));
            Uri mainFolder = new Uri((deviceUri.ToString()).AddTrailingAltDirectorySeparator());
            Uri mainDirectoryFolder = new Uri(mainFolder, new Uri("Documents", UriKind.Relative));
            Uri documentRootFolder = new Uri(mainDirectoryFolder.ToString().AddTrailingAltDirectorySeparator());

            Uri subFolder = null;
            Uri targetFolder = null;
            if (officeExtensions.Contains(operatingItem.Extension.ToUpper(CultureInfo.InvariantCulture)))
            {
                subFolder = new Uri(documentRootFolder, new Uri("Office", UriKind.Relative));
                targetFolder = new Uri(subFolder.ToString().AddTrailingAltDirectorySeparator());
            }
            else
                if (pdfExtension == operatingItem.Extension.ToUpper(CultureInfo.InvariantCulture))
            {
                subFolder = new Uri(documentRootFolder, new Uri("PDF", UriKind.Relative));
                targetFolder = new Uri(subFolder.ToString().AddTrailingAltDirectorySeparator());
            }
            else
            {
                Trace.TraceInformation("the file is not support in document");
                return null;
            }

            if (targetFolder == null)
            {
                return null;
            }

            // CreateFolder is called only for a missing folder; a failed creation returns null
            // rather than throwing.
            if (!TargetDevice.FolderExists(targetFolder))
                if (!TargetDevice.CreateFolder(targetFolder))
                {
                    Trace.TraceInformation("Create folder failed!");
                    return null;
                }

            // The name is escaped before resolution, so Q1 Report with .docx becomes
            // Q1%20Report.docx inside the chosen folder.
            Uri fileNameUri = new Uri(Uri.EscapeDataString(operatingItem.FileName + targetFileExtension),
                UriKind.Relative);
            return new Uri(targetFolder, fileNameUri);

        }

        /// <summary>
        /// Mirrors the item's folder below DocumentRootPath under SyncUP/Files. For example, with
        /// DocumentRootPath C:\Docs\ and source C:\Docs\Work\a.txt, sourcePath becomes Work/ and
        /// the target folder SyncUP/Files/Work/.
        /// </summary>
        private Uri GetFileTargetUri(IOperatingMediaItem operatingItem, string targetFileExtension, Uri targetVolume)
        {
            if (null == operatingItem)
                throw new ArgumentNullException("operatingItem");
            if (null == TargetDevice || TargetDevice.VolumeCount <= 0)
                return null;
            Uri deviceUri = new Uri(targetVolume, new Uri("SyncUP", UriKind.Relative));
            Uri mainFolder = new Uri((deviceUri.ToString()).AddTrailingAltDirectorySeparator());
            Uri mainDirectoryFolder = new Uri(mainFolder, new Uri(fileRootPathOnDevice, UriKind.Relative));
            Uri fileRootFolder = new Uri(mainDirectoryFolder.ToString().AddTrailingAltDirectorySeparator());

            // Replace removes every occurrence of the root path and of the file name, not only a
            // leading or trailing one.
            String sourcePath = operatingItem.Uri.LocalPath.Replace(SyncFacade.Instance.SyncSettingData.DocumentRootPath, "");
            sourcePath = sourcePath.Replace(operatingItem.FileName + operatingItem.Extension, "");
            sourcePath = sourcePath.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            Uri targetFolder = null;
            targetFolder = new Uri(fileRootFolder, new Uri(sourcePath, UriKind.Relative));

            if (!TargetDevice.FolderExists(targetFolder))
                if (!TargetDevice.CreateFolder(targetFolder))
                {
                    Trace.TraceInformation("Create folder failed!");
                    return null;
                }

            Uri fileNameUri = new Uri(Uri.EscapeDataString(operatingItem.FileName + targetFileExtension),
                UriKind.Relative);
            return new Uri(targetFolder, fileNameUri);
        }

        /// <summary>
        /// Pictures and documents take different path builders; any other MediaKind returns null.
        /// </summary>
        protected override Uri GetTargetFile(IOperatingMediaItem operatingItem, string targetFileExtension, Uri targetVolume)
        {
            if (null == operatingItem)
                throw new ArgumentNullException("operatingItem");

            if (operatingItem.MediaKind == MediaKind.Picture)
            {
                // The SyncUP folder, given a trailing separator, stands in for the volume, so the
                // base image logic builds its path below it.
                Uri deviceUri = new Uri(targetVolume, new Uri("SyncUP", UriKind.Relative));
                Uri mainFolder = new Uri((deviceUri.ToString()).AddTrailingAltDirectorySeparator());
                return base.GetTargetFile(operatingItem, targetFileExtension, mainFolder);
            }
            if (operatingItem.MediaKind == MediaKind.Document)
            {
                return GetDocumentTargetUri(operatingItem, targetFileExtension, targetVolume);
            }

            return null;
        }
    }
}
