/*
 * Turns each sync operation on a single cloud-file item into a task-manager call. Both providers
 * behave the same way. New and updated items start a sync of the cloud file to the PC, and deleted
 * items start a delete of the cloud file on the PC, so the side an operation is routed to does not
 * change the call made. Initialization and cleanup do nothing.
 */
namespace DeviceSync
{
    using System.Collections.Generic;

    using Olymp.DeviceOperations;
    using SyncLibrary;
    using SyncLibrary.Framework;


    public class CloudFileDeviceTransferProvider : ISyncTransferProvider
    {
        public CloudFileDeviceTransferProvider() { }

        #region ISyncTransferProvider
        /// <summary>
        /// The item is wrapped in a one-element list because the task manager takes lists. Data
        /// that is not an IOperatingMediaItem becomes a null entry in that list.
        /// </summary>
        public void TransferNew<T>(T data)
        {
            IOperatingMediaItem item = data as IOperatingMediaItem;
            IList<IOperatingMediaItem> list = new List<IOperatingMediaItem>();
            list.Add(item);

            DeviceTaskManager.Instance.StartSyncCloudFileToPC(list);
        }

        /// <summary>
        /// This is the same call as TransferNew: an update re-runs the cloud-file-to-PC sync for
        /// the item.
        /// </summary>
        public void TransferUpdate<T>(T data)
        {
            IOperatingMediaItem item = data as IOperatingMediaItem;
            IList<IOperatingMediaItem> list = new List<IOperatingMediaItem>();
            list.Add(item);

            DeviceTaskManager.Instance.StartSyncCloudFileToPC(list);
        }

        /// <summary>
        /// Deletion goes through the separate delete call, again with a single-item list.
        /// </summary>
        public void TransferDelete<T>(T data)
        {
            IOperatingMediaItem item = data as IOperatingMediaItem;
            IList<IOperatingMediaItem> list = new List<IOperatingMediaItem>();
            list.Add(item);

            DeviceTaskManager.Instance.StartDeleteCloudFileOnPC(list);
        }

        public void PerformInit(SyncEngineData engineData) { }

        public void PerformCleanup() { }
        #endregion
    }

    public class CloudFilePCTransferProvider : ISyncTransferProvider
    {
        public CloudFilePCTransferProvider() { }

        #region ISyncTransferProvider
        /// <summary>
        /// Identical to the device provider's TransferNew, so new items on either side end in the
        /// same cloud-file-to-PC sync.
        /// </summary>
        public void TransferNew<T>(T data)
        {
            IOperatingMediaItem item = data as IOperatingMediaItem;
            IList<IOperatingMediaItem> list = new List<IOperatingMediaItem>();
            list.Add(item);

            DeviceTaskManager.Instance.StartSyncCloudFileToPC(list);
        }

        public void TransferUpdate<T>(T data)
        {
            IOperatingMediaItem item = data as IOperatingMediaItem;
            IList<IOperatingMediaItem> list = new List<IOperatingMediaItem>();
            list.Add(item);

            DeviceTaskManager.Instance.StartSyncCloudFileToPC(list);
        }

        public void TransferDelete<T>(T data)
        {
            IOperatingMediaItem item = data as IOperatingMediaItem;
            IList<IOperatingMediaItem> list = new List<IOperatingMediaItem>();
            list.Add(item);

            DeviceTaskManager.Instance.StartDeleteCloudFileOnPC(list);
        }

        public void PerformInit(SyncEngineData engineData) { }

        public void PerformCleanup() { }
        #endregion
    }
}
