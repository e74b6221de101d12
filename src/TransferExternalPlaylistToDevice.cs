using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Nero.DeviceManagerLibrary;
using Nero.Framework.MediaLibrary.Extensions;
using Olymp.DeviceOperations;
using SyncLibrary.Framework;

namespace DeviceSync
{
    /// <summary>
    /// this class is used to copy the files of an external (iTunes or WMP) playlist to the device,
    /// into the folder that DeleteExternalPlaylistOnDevice deletes them from
    /// </summary>
    internal class TransferExternalPlaylistToDevice : DeviceTask
    {
        private const string iTunesFolder = "iTunes";

        private const string WMPFolder = "WMP";

        private string playlistName;

        private string externalPlaylist;

        public TransferExternalPlaylistToDevice(IEnumerable<IOperatingMediaItem> items, DeviceItem targetDevice, string playlistName, ExternalPlaylistTypeForTransfer playlistType)
            : base(items)
        {
            // Created with OperationType.DeleteFromDevice like the pull task, so each task reports
            // its result through DeviceTaskManagerExtensions, as SyncFacade counts one per task.
            this.OperationType = OperationType.DeleteFromDevice;
            TargetDevice = targetDevice;
            TargetDeviceType = Olymp.DeviceOperations.DeviceType.Media;
            this.playlistName = playlistName;
            externalPlaylist = playlistType == ExternalPlaylistTypeForTransfer.ITunes ? iTunesFolder : WMPFolder;
            TargetVolume = TargetDevice.CurrentVolumeInfo.Uri;
        }

        protected override void ProcessItem(IOperatingMediaItem operatingItem)
        {
            if (null == operatingItem)
            {
                throw new ArgumentNullException("operatingItem");
            }

            if (SyncEngineHelper.Instance.IsCanceled || IsAborted)
            {
                operatingItem.Result = ItemResult.Cancelled;
                return;
            }

            Uri targetUri = this.GetTargetFile(operatingItem);
            if (null == targetUri)
            {
                operatingItem.Result = ItemResult.ErrorOfGetFolder;
                return;
            }

            // An existing target is overwritten, so a changed playlist file replaces the old copy.
            CopyResult copyResult = DeviceOperationHelper.Copy(TargetDevice, operatingItem.Uri, targetUri, operatingItem.MediaItem, 4, Progress);
            operatingItem.Result = copyResult.Result;
            operatingItem.ResultFile = copyResult.ResultFile;
            if (operatingItem.IsSuccess)
            {
                SyncMediaToDeviceHelper.UpdateToMediaLibrary(operatingItem);
                MoveitDeviceItem.UpdatePathDictionary(targetUri.ToString(), true);
            }
        }

        /// <summary>
        /// ToDeviceTask.GetTargetFile for external playlist: the file in
        /// &lt;volume&gt;/iTunes|WMP/&lt;playlist&gt;/, whose folder is created when missing
        /// </summary>
        /// <param name="operatingItem"> the operating item. </param>
        /// <returns> the target external playlist file path. </returns>
        public Uri GetTargetFile(IOperatingMediaItem operatingItem)
        {
            if (null == operatingItem)
            {
                throw new ArgumentNullException("operatingItem");
            }

            if (null == TargetDevice || TargetDevice.VolumeCount <= 0)
            {
                return null;
            }

            var folderName = string.IsNullOrEmpty(playlistName) ? "Unknown Playlist" : playlistName;
            if (Path.GetInvalidFileNameChars().Any(item => folderName.Contains(item)))
            {
                folderName = "Unknown Playlist";
            }

            folderName = Uri.EscapeDataString(folderName);
            Uri tempPubUri = new Uri(this.TargetVolume, new Uri(externalPlaylist, UriKind.Relative));
            Uri downloadUri = new Uri((tempPubUri.ToString()).AddTrailingAltDirectorySeparator());
            Uri uploadUri = new Uri(downloadUri.OriginalString + folderName);
            Uri targetUri = new Uri(uploadUri.ToString().AddTrailingAltDirectorySeparator());

            if (!TargetDevice.FolderExists(targetUri) && !TargetDevice.CreateFolder(targetUri))
            {
                try
                {
                    targetUri = DeviceDBHelper.QueryStoragePath(TargetDevice, TargetVolume, operatingItem.MediaKind);
                }
                catch (ArgumentOutOfRangeException)
                {
                    return null;
                }
            }

            string fileName = StringHelper.SafeString(operatingItem.FileName);
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = "Unknown File";
            }

            Uri localizedUri = new Uri(Uri.EscapeDataString(fileName + operatingItem.Extension), UriKind.Relative);
            return new Uri(targetUri.OriginalString + localizedUri.OriginalString);
        }
    }
}
