using System;
using System.Collections.Generic;
using Nero.DeviceManagerLibrary;
using Olymp.DeviceOperations;
using SyncLibrary.Framework;

namespace DeviceSync
{
    /// <summary>
    /// this class is used to copy the files of an external (iTunes or WMP) playlist to the device,
    /// into the folder that DeleteExternalPlaylistOnDevice, whose task and target paths it shares,
    /// deletes them from
    /// </summary>
    internal class TransferExternalPlaylistToDevice : DeleteExternalPlaylistOnDevice
    {
        public TransferExternalPlaylistToDevice(IEnumerable<IOperatingMediaItem> items, DeviceItem targetDevice, string playlistName, ExternalPlaylistTypeForTransfer playlistType)
            : base(items, targetDevice, playlistName, playlistType)
        {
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
    }
}
