/*
 * Copies media items to a connected device as part of a device sync, one item at a time.
 * ProcessItem runs first: it checks for cancellation and that the device is still connected, then
 * resolves a local source and hands it to CopyToDevice. CopyToDevice asks GetTargetFile for the
 * destination and chooses between skipping, replacing an existing file and writing a new one. The
 * choice depends on the sync mode and on IsFileUpdated. Successful copies are written back to the
 * media library and, in update or override mode, recorded in the sync caches.
 */
using System;
using System.Linq;
using Nero.Framework.Toolkit;
using Olymp.DeviceOperations;
using Nero.DeviceManagerLibrary;
using NMDataServicesLib;
using SyncLibrary.Framework;

namespace DeviceSync
{
    internal class SyncImageToDeviceTask : CopyToDeviceTask
    {
        /// <summary>
        /// The target volume passed to the base is the device's current volume Uri, or null when
        /// there is no device or no current volume.
        /// </summary>
        internal SyncImageToDeviceTask(System.Collections.Generic.IEnumerable<IOperatingMediaItem> items, DeviceItem targetDevice)
            : base(items, targetDevice, targetDevice != null && targetDevice.CurrentVolumeInfo != null ? targetDevice.CurrentVolumeInfo.Uri : null)
        {
            OperationType = OperationType.DeviceSync;
        }

        /// <summary>
        /// Decides what happens to a file that already exists on the device. In override or update
        /// mode an existing file is only replaced when this is true. For new files, true also
        /// removes the obsolete copy before writing.
        /// </summary>
        public bool IsFileUpdated
        {
            get;
            set;
        }

        /// <summary>
        /// Returns null and copies nothing; ProcessItem does its copying through CopyToDevice.
        /// </summary>
        protected override Uri TranscodeAndCopy(IOperatingMediaItem sourceFile, TranscoderInfo transcoderInfo, bool isHardwareAccelerationEnabled)
        {
            return null;
        }

        protected override void CopyToDevice(IOperatingMediaItem operatingItem, DeviceOperationProgress progress)
        {
            // A null item throws, but a null progress with a valid item only marks that item as an
            // error.
            if (operatingItem == null || progress == null)
            {
                if (operatingItem == null)
                    throw new ArgumentNullException("operatingItem");
                operatingItem.Result = ItemResult.Error;
                return;
            }

            // Checked before any device access, so a cancelled or aborted run leaves the item
            // Canceled without touching the device.
            if (SyncEngineHelper.Instance.IsCanceled || IsAborted)
            {
                operatingItem.Result = ItemResult.Canceled;
                return;
            }
            try
            {
                // A null Uri here means GetTargetFile found no device or no volume, and the item
                // ends as Error.
                var uri = GetTargetFile(operatingItem, operatingItem.Extension, TargetVolume);
                if (null != uri)
                {
                    // The replace branch is only taken when the device keeps requested names and
                    // the target already exists; otherwise the new-file branch below runs.
                    if (!TargetDevice.ResultNameMayDiffer && DeviceOperationHelper.FileExists(uri))
                    {
                        // The test uses >=, so a file exactly as large as the free space is still
                        // refused, e.g. FileSize 100 with FreeSpace 100 gives
                        // DeviceNotEnoughFreeSpace.
                        if (operatingItem.FileSize >= FreeSpace)
                        {
                            operatingItem.Result = ItemResult.DeviceNotEnoughFreeSpace;
                        }
                        else
                        {
                            // In either sync-to-device mode an existing file is left alone unless
                            // IsFileUpdated is set. In other modes it is always copied over.
                            if (SyncFacade.Instance.SyncMode == SyncMode.SyncToDeviceOverride || SyncFacade.Instance.SyncMode == SyncMode.SyncToDeviceUpdate)
                            {
                                if (!IsFileUpdated)
                                {
                                    operatingItem.SkippedFile = uri;
                                    operatingItem.Result = ItemResult.Skipped;
                                    return;
                                }
                            }
                            // The existing file is overwritten with copy option 4, unlike the 0
                            // used for new files.
                            var copyResult = DeviceOperationHelper.Copy(TargetDevice, operatingItem.Uri, uri, operatingItem.MediaItem, 4, progress);
                            operatingItem.ResultFile = copyResult.ResultFile;
                            // A Discarded copy result counts as Success in this replace case only;
                            // the new-file branch keeps the result as returned.
                            operatingItem.Result = copyResult.Result == ItemResult.Discarded ? ItemResult.Success : copyResult.Result;
                        }
                    }
                    else
                    {
                        if (operatingItem.FileSize >= FreeSpace)
                        {
                            operatingItem.Result = ItemResult.DeviceNotEnoughFreeSpace;
                        }
                        else
                        {
                            // The outdated device file is removed before the copy, so the new file
                            // does not sit beside its older version.
                            if (IsFileUpdated) SyncMediaToDeviceHelper.RemoveObsoleteFileFromDevice(TargetDevice, operatingItem);
                            var copyResult = DeviceOperationHelper.Copy(TargetDevice, operatingItem.Uri, uri, operatingItem.MediaItem, 0, progress);
                            operatingItem.Result = copyResult.Result;
                            operatingItem.ResultFile = copyResult.ResultFile;
                        }
                    }
                }
                else
                    operatingItem.Result = ItemResult.Error;
            }
            catch (MediaTransferException e)
            {
                // Transfer failures are only traced and mark the item as an error. Any other
                // exception type propagates to the caller.
                System.Diagnostics.Trace.TraceInformation(e.Message);
                operatingItem.Result = ItemResult.Error;
            }
        }

        protected override void ProcessItem(IOperatingMediaItem operatingItem)
        {
            // Cancellation is checked here as well as in CopyToDevice, so items after a cancel are
            // not even resolved to a source.
            if (operatingItem == null) throw new ArgumentNullException("operatingItem");
            if (SyncEngineHelper.Instance.IsCanceled || IsAborted)
            {
                operatingItem.Result = ItemResult.Canceled;
                return;
            }

            // The device counts as present only if its DeviceId is among the devices currently
            // connected.
            if (TargetDevice == null || !DeviceManager.Instance.ConnectedDevices.Any(device => device.DeviceId == TargetDevice.DeviceId))
            {
                // A missing local device is reported as SkippedProtected; any other missing
                // device, or none at all, as DeviceRemoved.
                if (TargetDevice != null && TargetDevice.DeviceType == Nero.DeviceManagerLibrary.DeviceType.Local)
                {
                    operatingItem.Result = ItemResult.SkippedProtected;
                }
                else
                {
                    operatingItem.Result = ItemResult.DeviceRemoved;
                }
                return;
            }

            // No local source means the file has gone from disk, so the item ends as FileRemoved
            // before any copy.
            var sourceFile = SyncMediaToDeviceHelper.GetLocalSourceFile(operatingItem);
            if (sourceFile == null)
            {
                operatingItem.Result = ItemResult.FileRemoved;
                return;
            }

            CopyToDevice(sourceFile, Progress);
            // When the helper returned a different item, its outcome is copied back to the
            // original item. The file it points at is then deleted if it is local.
            if (!ReferenceEquals(sourceFile, operatingItem))
            {
                operatingItem.Result = sourceFile.Result;
                operatingItem.ResultFile = sourceFile.ResultFile;
                operatingItem.TranscodingResult = sourceFile.TranscodingResult;
                if (sourceFile.Uri.IsFile)
                {
                    System.IO.File.Delete(sourceFile.Uri.LocalPath);
                }
            }

            // Only successful items are written back to the media library; skipped, failed and
            // cancelled ones are not.
            if (operatingItem.IsSuccess)
            {
                SyncMediaToDeviceHelper.UpdateToMediaLibrary(operatingItem);
                // The path cache, path dictionary and finished-transaction update run only in the
                // two sync-to-device modes, and only for items that are SyncOperatingMediaItem
                // instances.
                if (SyncFacade.Instance.SyncMode == SyncMode.SyncToDeviceUpdate || SyncFacade.Instance.SyncMode == SyncMode.SyncToDeviceOverride)
                {
                    DeviceSync.SyncImpl.SyncOperatingMediaItem syncOperatingMediaItem = operatingItem as DeviceSync.SyncImpl.SyncOperatingMediaItem;
                    if (syncOperatingMediaItem != null)
                    {
                        SyncMediaToDeviceHelper.CheckAndAddPathToCache(syncOperatingMediaItem.ResultFile.ToString());
                        MoveitDeviceItem.UpdatePathDictionary(syncOperatingMediaItem.ResultFile.ToString(), true);
                        System.Collections.Generic.IList<DeviceSync.SyncImpl.SyncOperatingMediaItem> finishedList = new System.Collections.Generic.List<DeviceSync.SyncImpl.SyncOperatingMediaItem>();
                        // The update takes a list, so the single finished item is wrapped in a
                        // one-element list.
                        finishedList.Add(syncOperatingMediaItem);
                        SyncFacade.TransactionFinishedUpdate(finishedList);
                    }
                }
            }
        }

        protected override Uri GetTargetFile(IOperatingMediaItem operatingItem, string targetFileExtension, Uri targetVolume)
        {
            if (operatingItem == null) throw new ArgumentNullException("operatingItem");
            // Returns null when there is no device or it has no volumes. The targetFileExtension
            // argument is ignored in favour of the item's own Extension.
            if (TargetDevice == null || TargetDevice.VolumeCount <= 0) return null;

            return SyncMediaToDeviceHelper.GetTargetFile(operatingItem, operatingItem.Extension, targetVolume, TargetDevice, true);
        }
    }
}
