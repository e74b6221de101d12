/*
 * Registers device tasks with a DeviceTaskManager and relays their progress and outcome to the
 * sync facade. Each entry point builds one or more DeviceTask objects and passes each through
 * AddSyncTask. AddSyncTask queues the task with CheckAndAddTask and then subscribes two static
 * handlers. The progress handler writes the current item name and percentage to
 * SyncFacade.Instance. The status handler waits for Completed, unsubscribes both handlers and
 * turns the Result of the task's first operating item into one SyncItemRunCompletedEventArgs, sent
 * through the shared MediaSyncReportHelper.Instance.EngineData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nero.DeviceManagerLibrary;
using Nero.Framework.SmmContracts.MediaLibrary;
using Olymp.DeviceOperations;
using SyncLibrary;
using SyncLibrary.Framework;
using DeviceSync.SyncImpl;

namespace DeviceSync
{
    /// <summary>
    /// Extension methods for DeviceTaskManager. The purpose of this class is to register all the 
    /// tasks in DeviceTaskManager
    /// </summary>
    public static class DeviceTaskManagerExtensions
    {
        /// <summary>
        /// Every progress event updates the shared percentage. The item name is set only when the
        /// sender is a DeviceTask with at least one item, and for a multi-item task it is always
        /// that of the first item.
        /// </summary>
        private static void task_ProgressChanged(object sender, ProgressEventArgs e)
        {
            if (sender is DeviceTask)
            {
                var deviceTask = sender as DeviceTask;
                IOperatingMediaItem item = deviceTask.OperatingItems.FirstOrDefault();
                if (null != item)
                    SyncFacade.Instance.CurrentItemName = item.FileName + item.Extension;
            }
            // Elapsed over Total, scaled to a percentage and truncated by the int cast.
            SyncFacade.Instance.CurrentItemProcessProgress = (int)(e.Elapsed / e.Total * 100);

        }

        private static void task_StatusChanged(object sender, StatusEventArgs e)
        {
            if (null == e)
                throw new ArgumentNullException("e");
            // Every status other than Completed is ignored, so the handlers stay attached until
            // the task completes.
            if (e.Status != Olymp.DeviceOperations.TaskStatus.Completed)
            {
                return;
            }
            var task = sender as DeviceTask;

            //de-registered event handler
            task.ProgressChanged -= task_ProgressChanged;
            task.StatusChanged -= task_StatusChanged;

            // Every task added through AddSyncTask reports the result of its first item: copies to the
            // device as well as deletes and pulls.
            IOperatingMediaItem item = task.OperatingItems.FirstOrDefault();
            // A task with no operating items is reported as Abort, with no file name.
            if (null == item)
            {
                MediaSyncReportHelper.Instance.EngineData.ReportSyncItemRunCompleted(
                    new SyncItemRunCompletedEventArgs(SyncItemOperationResult.Abort));
                return;
            }

            // Both Success and SuccessAlreadyExist count as a plain Success report.
            if (item.Result == ItemResult.Success || item.Result == ItemResult.SuccessAlreadyExist)
            {
                MediaSyncReportHelper.Instance.EngineData.ReportSyncItemRunCompleted(
                    new SyncItemRunCompletedEventArgs(SyncItemOperationResult.Success));
            }
            else
            {
                // Each failing Result maps to its own SyncItemOperationResult code, and every
                // report names the file as FileName plus Extension.
                if (item.Result == ItemResult.Skipped_FileExists)
                {
                    // Skipped_FileExists uses a different constructor, which carries the skipped
                    // file alongside the name instead of a result code.
                    MediaSyncReportHelper.Instance.EngineData.ReportSyncItemRunCompleted(
                        new SyncItemRunCompletedEventArgs((item.FileName + item.Extension), item.SkippedFile));
                }
                else if (item.Result == ItemResult.FileExist)
                {
                    MediaSyncReportHelper.Instance.EngineData.ReportSyncItemRunCompleted(
                        new SyncItemRunCompletedEventArgs(SyncItemOperationResult.DuplicateFileExisted,
                                (item.FileName + item.Extension)));
                }
                else if (item.Result == ItemResult.ErrorOfDelete)
                {
                    MediaSyncReportHelper.Instance.EngineData.ReportSyncItemRunCompleted(
                        new SyncItemRunCompletedEventArgs(SyncItemOperationResult.ErrorOfDelete,
                                (item.FileName + item.Extension)));
                }
                else if (item.Result == ItemResult.Cancelled)
                {
                    MediaSyncReportHelper.Instance.EngineData.ReportSyncItemRunCompleted(
                        new SyncItemRunCompletedEventArgs(SyncItemOperationResult.Cancelled,
                                (item.FileName + item.Extension)));
                }
                else if (item.Result == ItemResult.FileNotExist)
                {
                    MediaSyncReportHelper.Instance.EngineData.ReportSyncItemRunCompleted(
                        new SyncItemRunCompletedEventArgs(SyncItemOperationResult.FileNotExisted,
                                (item.FileName + item.Extension)));
                }
                else if (item.Result == ItemResult.Cancelled)
                {
                    MediaSyncReportHelper.Instance.EngineData.ReportSyncItemRunCompleted(
                        new SyncItemRunCompletedEventArgs(SyncItemOperationResult.Cancelled,
                                (item.FileName + item.Extension)));
                }
                else if (item.Result == ItemResult.FailedToAccessFile)
                {
                    MediaSyncReportHelper.Instance.EngineData.ReportSyncItemRunCompleted(
                        new SyncItemRunCompletedEventArgs(SyncItemOperationResult.FailedToAccessFile,
                                (item.FileName + item.Extension)));
                }
                else if (item.Result == ItemResult.FileExist)
                {
                    MediaSyncReportHelper.Instance.EngineData.ReportSyncItemRunCompleted(
                        new SyncItemRunCompletedEventArgs(
                            SyncItemOperationResult.DuplicateFileExisted,
                            (item.FileName + item.Extension)));
                }
                else if (item.Result == ItemResult.FailedToOpenFile)
                {
                    MediaSyncReportHelper.Instance.EngineData.ReportSyncItemRunCompleted(
                        new SyncItemRunCompletedEventArgs(SyncItemOperationResult.FailedToOpenFile,
                                (item.FileName + item.Extension)));
                }
                else if (item.Result == ItemResult.ErrorOfGetFolder)
                {
                    MediaSyncReportHelper.Instance.EngineData.ReportSyncItemRunCompleted(
                        new SyncItemRunCompletedEventArgs(SyncItemOperationResult.ErrorOfGetFolder,
                                (item.FileName + item.Extension)));
                }
                else if (item.Result == ItemResult.SpaceWasIsNotEnough)
                {
                    // SpaceWasIsNotEnough is reported under the differently named
                    // ErrorOfNotEnoughSpace.
                    MediaSyncReportHelper.Instance.EngineData.ReportSyncItemRunCompleted(
                        new SyncItemRunCompletedEventArgs(
                            SyncItemOperationResult.ErrorOfNotEnoughSpace,
                            (item.FileName + item.Extension)));
                }
                else if (item.Result == ItemResult.CanNotWriteProtectedFile)
                {
                    MediaSyncReportHelper.Instance.EngineData.ReportSyncItemRunCompleted(
                        new SyncItemRunCompletedEventArgs(
                            SyncItemOperationResult.CanNotWriteProtectedFile,
                            (item.FileName + item.Extension)));
                }
                else if (item.Result == ItemResult.NotSupportOnDevice)
                {
                    MediaSyncReportHelper.Instance.EngineData.ReportSyncItemRunCompleted(
                        new SyncItemRunCompletedEventArgs(
                            SyncItemOperationResult.NotSupportOnDevice,
                            (item.FileName + item.Extension)));
                }
                else if (item.Result == ItemResult.Failure)
                {
                    // Failure is the last branch; a Result matched by none of the branches sends
                    // no completion report at all.
                    MediaSyncReportHelper.Instance.EngineData.ReportSyncItemRunCompleted(
                        new SyncItemRunCompletedEventArgs(
                            SyncItemOperationResult.Failure,
                            (item.FileName + item.Extension)));
                }
            }
        }

        /// <summary>
        /// Queues the task with the given item count before attaching the handlers; both
        /// deviceManager and task must be non-null. Every caller in this class passes the number of
        /// items the task was built from.
        /// </summary>
        internal static void AddSyncTask(this DeviceTaskManager deviceManager, DeviceTask task, int newItemsCount)
        {
            if (null == deviceManager)
                throw new ArgumentNullException("deviceManager");
            if (null == task)
                throw new ArgumentNullException("task");

            deviceManager.CheckAndAddTask(task, newItemsCount);
            task.StatusChanged += task_StatusChanged;
            task.ProgressChanged += task_ProgressChanged;
        }

        /// <summary>
        /// Splits the items by destination and kind into separate tasks, each queued with its own
        /// item count.
        /// </summary>
        public static void StartSyncToDevice(this DeviceTaskManager deviceManager,
                                             IEnumerable<IOperatingMediaItem> items, DeviceItem targetDevice, bool isUpdated)
        {
            if (null == targetDevice)
                throw new ArgumentNullException("targetDevice");

            //if the physical target device is remote PC type, then use SyncToRemotePCTask
            if (targetDevice.DeviceType == Nero.DeviceManagerLibrary.DeviceType.RemotePC)
            {
                // A remote PC target takes all items in one task, whatever their MediaKind, and
                // returns before the per-kind split.
                SyncToRemotePCTask remotePCTask = new SyncToRemotePCTask(items, targetDevice);
                remotePCTask.IsFileUpdated = isUpdated;
                deviceManager.AddSyncTask(remotePCTask, items.Count());
                return;
            }

            //create SyncImageToDeviceTask to WMP Sync for Image kind items
            var pictures = from item in items where item.MediaKind == MediaKind.Picture select item;
            // A kind with no items gets no task; items whose MediaKind is none of Picture,
            // Document, Audio or Video get no task at all.
            if (pictures.Count() > 0)
            {
                SyncImageToDeviceTask imagesTask = new SyncImageToDeviceTask(pictures, targetDevice);
                imagesTask.IsFileUpdated = isUpdated;
                deviceManager.AddSyncTask(imagesTask, pictures.Count());
            }

            //create SyncSimpleFileToDeviceTask for Document kind items
            var documents = from item in items where item.MediaKind == MediaKind.Document select item;
            if (documents.Count() > 0)
            {
                // Documents go to SyncSimpleFileToDeviceTask, whose target paths place them under
                // SyncUP/Documents.
                SyncSimpleFileToDeviceTask documentsTask = new SyncSimpleFileToDeviceTask(documents, targetDevice);
                documentsTask.IsFileUpdated = isUpdated;
                deviceManager.AddSyncTask(documentsTask, documents.Count());
            }

            //create SyncMediaToDeviceTask to WMP Sync for audio and video items
            var audioAndVideo = from item in items where item.MediaKind == MediaKind.Audio || item.MediaKind == MediaKind.Video select item;
            if (audioAndVideo.Count() > 0)
            {
                SyncMediaToDeviceTask audioAndVideoTask = new SyncMediaToDeviceTask(audioAndVideo, targetDevice);
                audioAndVideoTask.IsFileUpdated = isUpdated;
                deviceManager.AddSyncTask(audioAndVideoTask, audioAndVideo.Count());
            }

        }
        public static void StartSyncToLocal(this DeviceTaskManager deviceManager,
              IEnumerable<IOperatingMediaItem> items, string targetFolder)
        {
            // The pull task is created with OperationType.DeleteFromDevice, so it stays out of the
            // Sync transaction and of the DeviceSync branch of SyncMediaToPCTask.
            DeviceTask pullTask = new SyncMediaToPCTask(items, targetFolder,OperationType.DeleteFromDevice, false);
            // The full item count is passed, since this one task holds every item.
            deviceManager.AddSyncTask(pullTask, items.Count());
        }
        public static void DeleteMediaOnDevice(this DeviceTaskManager deviceManager,
                                               IEnumerable<IOperatingMediaItem> items, DeviceItem targetDevice)
        {
            // All items go into one DeleteMediaOnDevice task, whatever their kind, unlike the
            // per-kind split used for syncing.
            DeviceTask task = new DeleteMediaOnDevice(items, targetDevice);
            deviceManager.AddSyncTask(task, items.Count());
        }
        /// <summary>
        /// Deletes the PC copies of the items.
        /// </summary>
        /// <param name="deviceManager"> the device task manager. </param>
        /// <param name="items"> the deleting items. </param>
        public static void DeleteMediaOnPC(this DeviceTaskManager deviceManager, IEnumerable<IOperatingMediaItem> items)
        {
            // As with deleting on the device, every item goes into a single task queued with the
            // full count.
            DeviceTask task = new DeleteMediaOnPC(items);
            deviceManager.AddSyncTask(task, items.Count());
        }
    }
}
