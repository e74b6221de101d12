/*
 * Copies cloud file items into the PC file root. `GetTargetPath` turns an item's URI into a local
 * folder under "MySyncUPFiles" within `FileExtensions.FileRootPath`, creating that folder if
 * needed. It returns that folder joined with the item's name and extension. `ProcessItem` runs the
 * base processing and turns a permission failure into a `FileOpenFailed` result.
 */
using System;
using System.Collections.Generic;
using Olymp.DeviceOperations;
using System.Diagnostics;
using Ellemex.MediaLibrary;
using System.IO;

using TraceHelper = NMDataServices.Interop.Trace.TraceHelper;

namespace DeviceSync
{
    internal sealed class SyncCloudFileToPC : SyncMediaToPCTask
    {
        internal SyncCloudFileToPC(IEnumerable<IOperatingMediaItem> items, OperationType type)
            : base(items, FileExtensions.FileRootPath, type, false)
        {
        }

        protected override string GetTargetPath(IOperatingMediaItem operatingItem)
        {
            // A null item yields an empty string, while a failed folder below yields null.
            if (operatingItem == null) return string.Empty;
            string path = null;

            string localPath = SyncMediaToDeviceHelper.NCFilePathToLocalPath(operatingItem.Uri.OriginalString, "MySyncUPFiles", FileExtensions.FileRootPath);
            try
            {
                // When the root itself is missing, no folder is created and an empty string is
                // returned.
                if (!Directory.Exists(Ellemex.MediaLibrary.FileExtensions.FileRootPath))
                {
                    return string.Empty;
                }
                if (!string.IsNullOrEmpty(localPath) && !Directory.Exists(localPath))
                {
                    Directory.CreateDirectory(localPath);
                }
            }
            catch (IOException)
            {
                // An I/O error while creating the folder leaves no path, so the method returns
                // null.
                localPath = string.Empty;
            }
            if (!string.IsNullOrEmpty(localPath))
            {
                // Folder F, `FileName` "a" and `Extension` ".mp3" give F joined with "a.mp3".
                path = System.IO.Path.Combine(localPath, operatingItem.FileName + operatingItem.Extension);
            }

            return path;
        }

        protected override void ProcessItem(IOperatingMediaItem operatingItem)
        {
            if (operatingItem == null) throw new ArgumentNullException("operatingItem");
            try
            {
                base.ProcessItem(operatingItem);
            }
            catch (UnauthorizedAccessException ex)
            {
                // Only `UnauthorizedAccessException` is caught; any other exception from the base
                // propagates.
                System.Diagnostics.Trace.TraceInformation("create folder failed, have no permission, {0}", ex.Message);
                operatingItem.Result = ItemResult.FileOpenFailed;
            }
        }
    }
}
