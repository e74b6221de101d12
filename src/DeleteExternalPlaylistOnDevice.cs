/*
 * Removes the files of an external playlist from a media device, one operating item at a time.
 * Each item is checked for cancellation and reported as Deleting. GetTargetFile then builds its
 * path under an iTunes or WMP folder named after the playlist, on the volume captured at
 * construction. The matching File entity is dropped from the device media library before the file
 * itself is deleted on the device, and MediaTransferException codes are turned into item results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using Nero.DeviceManagerLibrary;
using Nero.Framework.MediaLibrary.Extensions;
using Nero.MediaLibrary;
using Olymp.DeviceOperations;
using SyncLibrary;
using SyncLibrary.Framework;

namespace DeviceSync
{
    /// <summary>
    /// this class is used to delete external playlist on device
    /// </summary>
    internal class DeleteExternalPlaylistOnDevice : DeviceTask
    {
        private const string iTunesFolder = "iTunes";

        private const string WMPFolder = "WMP";

        private string playlistName;

        private string externalPlaylistFolder;

        public DeleteExternalPlaylistOnDevice(IEnumerable<IOperatingMediaItem> items, DeviceItem targetDevice, string playlistName, ExternalPlaylistTypeForTransfer playlistType)
            : base(items)
        {
            this.OperationType = OperationType.DeleteFromDevice;
            TargetDevice = targetDevice;
            TargetDeviceType = Olymp.DeviceOperations.DeviceType.Media;
            this.playlistName = playlistName;
            // Only ExternalPlaylistTypeForTransfer.ITunes selects the iTunes folder; every other
            // type falls to WMP.
            externalPlaylistFolder = playlistType == ExternalPlaylistTypeForTransfer.ITunes ? iTunesFolder : WMPFolder;
            // The volume is read once here, so targetDevice must be non-null, and every later path
            // is built on the volume that was current at construction.
            TargetVolume = TargetDevice.CurrentVolumeInfo.Uri;
        }

        protected override void ProcessItem(IOperatingMediaItem operatingItem)
        {
            if (null == operatingItem)
                throw new ArgumentNullException("operatingItem");
            // Cancellation, engine-wide or of this task, is checked before anything is reported,
            // so a cancelled item never shows as Deleting.
            if (SyncEngineHelper.Instance.IsCanceled || IsAborted)
            {
                operatingItem.Result = ItemResult.Cancelled;
                return;
            }

            SyncItemWorkingEventArgs itemWorkingArg = new SyncItemWorkingEventArgs(operatingItem, SyncItemStatus.Deleting);
            MediaSyncReportHelper.Instance.EngineData.ReportSyncItemWorking(itemWorkingArg);
            // Listeners of the working report may set IsCancel, so the flag is read only after the
            // report call returns.
            if (itemWorkingArg.IsCancel)
            {
                operatingItem.Result = ItemResult.Cancelled;
                return;
            }

            // Null means the device has no volume, or no playlist folder or fallback storage path
            // could be had; neither library nor device is touched then.
            Uri targetUri = this.GetTargetFile(operatingItem);
            if (null == targetUri)
            {
                operatingItem.Result = ItemResult.ErrorOfGetFolder;
                return;
            }

            // The library edit runs through DeviceLibrary.Invoke at Normal priority. Files are
            // scanned linearly for an exact Uri match, only the first match is removed, and Save
            // runs even when nothing matched.
            MediaLibraries.DeviceLibrary.Invoke(mediaLibrary =>
                {
                    Nero.Framework.MediaLibrary.File foundFile = null;

                    foreach (Nero.Framework.MediaLibrary.File file in mediaLibrary.Entities.File)
                    {
                        if (file.Uri == targetUri)
                        {
                            foundFile = file;
                            break;
                        }
                    }

                    if (null != foundFile)
                    {
                        mediaLibrary.Entities.DeleteObject(foundFile);
                    }

                    mediaLibrary.Save();
                }, DispatcherPriority.Normal);
            try
            {
                // The device delete comes after the library entry is removed, so if it throws, the
                // entry is already gone from the library.
                TargetDevice.DeleteFile(targetUri);
                operatingItem.Result = ItemResult.Success;
                MoveitDeviceItem.UpdatePathDictionary(targetUri.ToString(), false);
            }
            catch (MediaTransferException e)
            {
                // Only three error codes are mapped; any other code leaves Result as it was, and
                // exceptions of other types are not caught here.
                switch (e.ErrorCode)
                {
                    case MediaTransferErrorCode.ObjectIdNotFound:
                        operatingItem.Result = ItemResult.FileNotExist;
                        break;
                    case MediaTransferErrorCode.OpenFailed:
                        operatingItem.Result = ItemResult.FailedToAccessFile;
                        break;
                    case MediaTransferErrorCode.DeleteFailed:
                        operatingItem.Result = ItemResult.ErrorOfDelete;
                        break;
                }
            }
        }

        /// <summary>
        /// ToDeviceTask.GetTargetFile for external playlist
        /// </summary>
        /// <param name="operatingItem"> the operating item. </param>
        /// <returns> the target external playlist file path. </returns>
        public Uri GetTargetFile(IOperatingMediaItem operatingItem)
        {
            if (null == operatingItem)
                throw new ArgumentNullException("operatingItem");
            if (null == TargetDevice || TargetDevice.VolumeCount <= 0)
                return null;
            Uri targetUri = null;
            var folderName = string.IsNullOrEmpty(playlistName) ? "Unknown Playlist" : playlistName;
            // A missing name, or one holding any invalid file-name character, is replaced whole
            // rather than stripped: for example Rock/Pop becomes Unknown Playlist.
            if (Path.GetInvalidFileNameChars().Any(item => folderName.Contains(item)))
            {
                folderName = "Unknown Playlist";
            }
            // Escaping keeps spaces and reserved characters inside one path segment; for example
            // My Mix becomes My%20Mix.
            folderName = Uri.EscapeDataString(folderName);
            Uri playlistKindUri = new Uri(this.TargetVolume, new Uri(externalPlaylistFolder, UriKind.Relative));
            Uri playlistKindFolderUri = new Uri((playlistKindUri.ToString()).AddTrailingAltDirectorySeparator());
            // OriginalString keeps the escaped name as written; a trailing separator on
            // playlistKindFolderUri is required or the name would be glued to the folder name.
            Uri playlistFolderUri = new Uri(playlistKindFolderUri.OriginalString + folderName);
            //an external playlist target folder
            targetUri = new Uri(playlistFolderUri.ToString().AddTrailingAltDirectorySeparator());

            // CreateFolder is tried only when FolderExists is false. If creation fails, the
            // default storage path for the item's MediaKind is used instead, and an
            // ArgumentOutOfRangeException from that lookup yields null.
            if (!TargetDevice.FolderExists(targetUri) && !TargetDevice.CreateFolder(targetUri))
            {
                try
                {
                    targetUri = new Uri(DeviceDBHelper.QueryStoragePath(TargetDevice, TargetVolume, operatingItem.MediaKind).OriginalString.AddTrailingAltDirectorySeparator());
                }
                catch (ArgumentOutOfRangeException)
                {
                    return null;
                }
            }

            string fileName = StringHelper.SafeString(operatingItem.FileName);
            if (string.IsNullOrEmpty(fileName))
                fileName = "Unknown File";
            // An empty cleaned name has already fallen back to Unknown File. Name and extension
            // are escaped together and appended to the folder's OriginalString, which ends in a
            // separator from either branch above; for example Song 1 with .mp3 gives
            // .../Song%201.mp3.
            Uri fileNameUri = new Uri(Uri.EscapeDataString(fileName + operatingItem.Extension), UriKind.Relative);
            return new Uri(targetUri.OriginalString + fileNameUri.OriginalString);
        }
    }
}
