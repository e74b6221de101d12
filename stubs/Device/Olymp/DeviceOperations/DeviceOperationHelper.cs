// Stand-in for the desktop program's device operation layer (not in this repo): copies between this computer and
// the stand-in phone, done for real with progress callbacks. Files of this computer have file: Uris; files of the
// phone have Uris under its volume "nc://phone/" (the device library's drive name): "nc://phone/Music/A%20b/x.mp3"
// is the file "<phone folder>/storage/Music/A b/x.mp3" (the phone folder is DEVICESYNC_PHONE_FOLDER).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DesktopClientLib.ServiceHttpClient;
using Nero.DeviceManagerLibrary;
using MetadataProvider = Nero.Framework.MediaLibrary.MetadataProvider;
using Nero.MediaLibrary;
using NMDataServicesLib;
using Olymp.Sdk.ViewModels;
using MediaKind = Nero.Framework.SmmContracts.MediaLibrary.MediaKind;

namespace Olymp.DeviceOperations
{
    /// <summary>
    /// Copies, existence checks and operating items for device tasks.
    /// </summary>
    public static class DeviceOperationHelper
    {
        #region Constants

        /// <summary>
        /// The Uri of the phone's volume (the root of its storage folder).
        /// </summary>
        internal const string PhoneVolume = "nc://phone/";

        /// <summary>
        /// The copy option that lets an existing target be overwritten.
        /// </summary>
        private const int OverwriteOption = 4;

        /// <summary>
        /// The size of one piece of a copy.
        /// </summary>
        private const int BufferSize = 65536;

        #endregion

        #region Methods

        /// <summary>
        /// Copies a file to a target file (between this computer and a device, or on either), reporting the
        /// progress to the callback; the last call has lDone equal to lTotal.
        /// </summary>
        /// <param name="device">The device involved (not needed by the copy itself).</param>
        /// <param name="source">The source file.</param>
        /// <param name="target">The target file; its folder is created when missing.</param>
        /// <param name="mediaItem">The media item of the source (not needed by the copy itself).</param>
        /// <param name="option">4: an existing target is overwritten; otherwise it is left and the result is FileExist.</param>
        /// <param name="progress">The progress callback, or null.</param>
        /// <returns>The result and the file written.</returns>
        public static CopyResult Copy(DeviceItem device, Uri source, Uri target, IUIMediaItem mediaItem, int option, INMDSProgressCallback progress)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            string sourcePath = GetLocalPath(source);
            string targetPath = GetLocalPath(target);
            if (sourcePath == null || !File.Exists(sourcePath))
            {
                return new CopyResult(ItemResult.FileNotExist, null);
            }

            if (targetPath == null)
            {
                return new CopyResult(ItemResult.ErrorOfGetFolder, null);
            }

            if (File.Exists(targetPath) && ((option & OverwriteOption) == 0 || string.Equals(sourcePath, targetPath, StringComparison.Ordinal)))
            {
                return new CopyResult(ItemResult.FileExist, target);
            }

            // Sizes past 2 GB are reported in KB so that they fit the callback.
            long length = new FileInfo(sourcePath).Length;
            long unit = length > int.MaxValue ? 1024 : 1;
            int total = (int)(length / unit);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
                using (FileStream input = File.OpenRead(sourcePath))
                using (FileStream output = File.Create(targetPath))
                {
                    byte[] buffer = new byte[BufferSize];
                    long done = 0;
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        done += read;
                        if (progress != null && done < length)
                        {
                            progress.Progress((int)(done / unit), total, target.OriginalString, 0);
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                return new CopyResult(ItemResult.AccessDenied, null);
            }
            catch (IOException e)
            {
                System.Diagnostics.Trace.TraceWarning(e.Message);
                return new CopyResult(ItemResult.Error, null);
            }

            // The copy keeps the source's last write time; the last progress call comes once the target is
            // complete and closed.
            File.SetLastWriteTimeUtc(targetPath, File.GetLastWriteTimeUtc(sourcePath));
            if (progress != null)
            {
                progress.Progress(total, total, target.OriginalString, 0);
            }

            return new CopyResult(ItemResult.Success, target);
        }

        /// <summary>
        /// Tells whether a file exists (on this computer or on a device).
        /// </summary>
        /// <param name="uri">The file's Uri.</param>
        /// <returns>True when the file is there.</returns>
        public static bool FileExists(Uri uri)
        {
            string path = uri == null ? null : GetLocalPath(uri);
            return path != null && File.Exists(path);
        }

        /// <summary>
        /// Makes a new empty folder for temporary copies.
        /// </summary>
        /// <returns>The full path of the folder.</returns>
        public static string GenerateTempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "DeviceSync", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Makes an operating item for a file.
        /// </summary>
        /// <param name="uri">The file's Uri.</param>
        /// <param name="device">The device the file is on or goes to.</param>
        /// <returns>The operating item.</returns>
        public static IOperatingMediaItem CreateOperatingItem(Uri uri, DeviceItem device)
        {
            return CreateOperatingItem(uri, false, device);
        }

        /// <summary>
        /// Makes an operating item for a file.
        /// </summary>
        /// <param name="uri">The file's Uri.</param>
        /// <param name="fromFile">True: the kind of media is read from the file (its extension).</param>
        /// <param name="device">The device the file is on or goes to.</param>
        /// <returns>The operating item.</returns>
        public static IOperatingMediaItem CreateOperatingItem(Uri uri, bool fromFile, DeviceItem device)
        {
            OperatingMediaItem item = new OperatingMediaItem(new GenericMediaItem(uri)) { Device = device };
            item.UpdateMediaKind(fromFile);
            return item;
        }

        /// <summary>
        /// Tells how an item is to be transcoded for a device. The stand-in phone plays every file as it is, so
        /// the answer never has a profile and keeps the item's extension.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="device">The device.</param>
        /// <returns>The transcoding info.</returns>
        public static TranscoderInfo QueryTranscoderInfo(IOperatingMediaItem item, DeviceItem device)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            return new TranscoderInfo() { SourceFileExtension = item.Extension, DestinationFileExtension = item.Extension };
        }

        /// <summary>
        /// Gets the kind of media of a file, as the media library's metadata gives it (from the extension).
        /// </summary>
        /// <param name="uri">The file's Uri.</param>
        /// <returns>The kind (InvalidKind when the file is not there).</returns>
        internal static MediaKind GetMediaKind(Uri uri)
        {
            MetadataProvider metadata = MetadataProvider.Create(uri);
            return metadata == null ? MediaKind.InvalidKind : metadata.MediaKind;
        }

        /// <summary>
        /// Gets the file of a Uri on this machine: a file: Uri's LocalPath, or for a phone Uri the path under the
        /// phone's storage folder.
        /// </summary>
        /// <param name="uri">The Uri.</param>
        /// <returns>The full path, or null for another Uri or when no phone folder is set.</returns>
        internal static string GetLocalPath(Uri uri)
        {
            if (!uri.IsAbsoluteUri)
            {
                return null;
            }

            if (uri.IsFile)
            {
                return uri.LocalPath;
            }

            string phoneFolder = ServiceClient.DefaultPhoneFolder;
            if (phoneFolder == null || !uri.OriginalString.StartsWith(PhoneVolume, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            string relative = Uri.UnescapeDataString(uri.AbsolutePath.TrimStart('/')).Replace('/', Path.DirectorySeparatorChar);
            return Path.Combine(Path.Combine(phoneFolder, "storage"), relative);
        }

        #endregion
    }

    /// <summary>
    /// The result of a copy.
    /// </summary>
    public class CopyResult
    {
        /// <summary>
        /// Makes the result.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="resultFile">The file written.</param>
        public CopyResult(ItemResult result, Uri resultFile)
        {
            Result = result;
            ResultFile = resultFile;
        }

        /// <summary>
        /// Gets the result.
        /// </summary>
        public ItemResult Result { get; private set; }

        /// <summary>
        /// Gets the file written (null when none was).
        /// </summary>
        public Uri ResultFile { get; private set; }
    }

    /// <summary>
    /// Opens a Uri as an object of the data-service library.
    /// </summary>
    public static class UriAccessFactory
    {
        /// <summary>
        /// Opens the file of a Uri as the given interface.
        /// </summary>
        /// <typeparam name="T">The interface (INMDSDirEntryBasicInfo).</typeparam>
        /// <param name="uri">The Uri.</param>
        /// <returns>The object, or null when the file is not there or the interface is not served.</returns>
        public static T OpenUriAs<T>(Uri uri)
            where T : class
        {
            string path = DeviceOperationHelper.GetLocalPath(uri);
            return path != null && File.Exists(path) ? new DirEntryBasicInfo(path) as T : null;
        }

        /// <summary>
        /// The basic information of a file.
        /// </summary>
        private class DirEntryBasicInfo : INMDSDirEntryBasicInfo
        {
            /// <summary>
            /// The full path of the file.
            /// </summary>
            private readonly string path;

            /// <summary>
            /// Opens a file.
            /// </summary>
            /// <param name="path">The full path of the file.</param>
            public DirEntryBasicInfo(string path)
            {
                this.path = path;
            }

            /// <summary>
            /// Gets the size of the file.
            /// </summary>
            /// <returns>The size in two 32-bit parts.</returns>
            public NMDS_LARGE_INTEGER GetFileSize()
            {
                long size = new FileInfo(path).Length;
                return new NMDS_LARGE_INTEGER() { lHigh = (int)(size >> 32), lLow = unchecked((int)size) };
            }
        }
    }

    /// <summary>
    /// A failed transfer.
    /// </summary>
    [Serializable]
    public class MediaTransferException : Exception
    {
        /// <summary>
        /// Makes the exception.
        /// </summary>
        /// <param name="errorCode">The error.</param>
        /// <param name="message">The message.</param>
        public MediaTransferException(MediaTransferErrorCode errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Gets the error.
        /// </summary>
        public MediaTransferErrorCode ErrorCode { get; private set; }
    }

    /// <summary>
    /// The paths of the files that device tasks wrote to or removed from devices.
    /// </summary>
    public static class MoveitDeviceItem
    {
        /// <summary>
        /// The paths written and not removed since.
        /// </summary>
        private static readonly HashSet<string> paths = new HashSet<string>();

        /// <summary>
        /// Records that a file was written to or removed from a device.
        /// </summary>
        /// <param name="path">The file's Uri string.</param>
        /// <param name="added">True: written; false: removed.</param>
        public static void UpdatePathDictionary(string path, bool added)
        {
            lock (paths)
            {
                if (added)
                {
                    paths.Add(path);
                }
                else
                {
                    paths.Remove(path);
                }
            }
        }
    }

    /// <summary>
    /// Strings for names of files and folders.
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// Makes a string fit for a file or folder name: invalid characters become '_' and the ends are trimmed.
        /// </summary>
        /// <param name="value">The string.</param>
        /// <returns>The safe string (empty for null).</returns>
        public static string SafeString(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            char[] invalid = Path.GetInvalidFileNameChars();
            return new string(value.Select(c => invalid.Contains(c) ? '_' : c).ToArray()).Trim();
        }
    }
}
