using System;
using System.Collections.Generic;
using System.IO;
using Nero.MediaLibrary;
using Olymp.DeviceOperations;
using SyncLibrary.Framework;
using DeviceType = Olymp.DeviceOperations.DeviceType;

namespace DeviceSync
{
    /// <summary>
    /// Deletes the PC copies of device items and their entries in the local media library. The
    /// PC file is found the way SyncMediaToPCTask places it: the item's file name in the folder
    /// of its ResultFile, or the item's own Uri when it has no ResultFile.
    /// </summary>
    internal class DeleteMediaOnPC : DeviceTask
    {
        internal DeleteMediaOnPC(IEnumerable<IOperatingMediaItem> items)
            : base(items)
        {
            // Created with OperationType.DeleteFromDevice like the pull task: it copies nothing to
            // the device, so it stays out of the Sync transaction.
            OperationType = OperationType.DeleteFromDevice;
            TargetDeviceType = DeviceType.Local;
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

            string targetPath = operatingItem.ResultFile != null
                ? Path.Combine(operatingItem.ResultFile.LocalPath, operatingItem.FileName + operatingItem.Extension)
                : operatingItem.Uri.LocalPath;
            if (!System.IO.File.Exists(targetPath))
            {
                operatingItem.Result = ItemResult.FileNotExist;
                return;
            }

            DeleteMediaOnDevice.RemoveFromLibrary(MediaLibraries.LocalLibrary, new Uri(targetPath));
            try
            {
                System.IO.File.Delete(targetPath);
                operatingItem.Result = ItemResult.Success;
            }
            catch (UnauthorizedAccessException)
            {
                operatingItem.Result = ItemResult.FailedToAccessFile;
            }
            catch (IOException)
            {
                operatingItem.Result = ItemResult.ErrorOfDelete;
            }
        }
    }
}
