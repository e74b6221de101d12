using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Nero.DeviceManagerLibrary;
using Nero.MediaLibrary;
using Olymp.DeviceOperations;
using SyncLibrary.Framework;

namespace DeviceSync
{
    /// <summary>
    /// Deletes device files and their entries in the device media library. The device file of an
    /// item is its ResultFile (where the sync put it), or the item's own Uri when it has none.
    /// </summary>
    internal class DeleteMediaOnDevice : DeviceTask
    {
        public DeleteMediaOnDevice(IEnumerable<IOperatingMediaItem> items, DeviceItem targetDevice)
            : base(items)
        {
            this.OperationType = OperationType.DeleteFromDevice;
            TargetDevice = targetDevice;
            TargetDeviceType = Olymp.DeviceOperations.DeviceType.Media;
            TargetVolume = TargetDevice.CurrentVolumeInfo == null ? null : TargetDevice.CurrentVolumeInfo.Uri;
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

            Uri targetUri = operatingItem.ResultFile ?? operatingItem.Uri;
            RemoveFromLibrary(MediaLibraries.DeviceLibrary, targetUri);
            try
            {
                TargetDevice.DeleteFile(targetUri);
                operatingItem.Result = ItemResult.Success;
                // The path is dropped from the compare's cache too, so a file synced again later
                // is not taken as present.
                MoveitDeviceItem.UpdatePathDictionary(targetUri.ToString(), false);
                SyncMediaToDeviceHelper.RemoveFilePath(targetUri.ToString());
            }
            catch (MediaTransferException e)
            {
                switch (e.ErrorCode)
                {
                    case MediaTransferErrorCode.ObjectIdNotFound:
                        operatingItem.Result = ItemResult.FileNotExist;
                        break;
                    case MediaTransferErrorCode.OpenFailed:
                        operatingItem.Result = ItemResult.FailedToAccessFile;
                        break;
                    default:
                        operatingItem.Result = ItemResult.ErrorOfDelete;
                        break;
                }
            }
        }

        /// <summary>
        /// Removes the library's entry of the file with the given Uri, when it has one, and saves the library.
        /// </summary>
        internal static void RemoveFromLibrary(LibraryAdapter library, Uri fileUri)
        {
            library.Invoke(mediaLibrary =>
                {
                    foreach (Nero.Framework.MediaLibrary.File file in mediaLibrary.Entities.File)
                    {
                        if (file.Uri == fileUri)
                        {
                            mediaLibrary.Entities.DeleteObject(file);
                            break;
                        }
                    }

                    mediaLibrary.Save();
                }, DispatcherPriority.Normal);
        }
    }
}
