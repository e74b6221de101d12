namespace DeviceSync
{
    using System.Collections.Generic;
    using Olymp.DeviceOperations;
    using SyncLibrary;
    using SyncLibrary.Framework;
    using Nero.DeviceManagerLibrary;

    /// <summary>
    /// Define a sync transfer provider to provide the device access function.
    /// </summary>
    public class MediaDeviceTransferProvider : ISyncTransferProvider
    {
        #region ISyncTransferProvider Members

        /// <summary>
        /// Transfers the new item.
        /// </summary>
        /// <param name="data">The data.</param>
        public void TransferNew<T>(T data)
        {
        }

        /// <summary>
        /// Transfers the updated item.
        /// </summary>
        /// <param name="data">The data.</param>
        public void TransferUpdate<T>(T data)
        {
            // The cast yields null when data is not an IOperatingMediaItem, and the ResultFile
            // access below then throws.
            IOperatingMediaItem mediaItem = data as IOperatingMediaItem;
            IList<IOperatingMediaItem> syncItemList = new List<IOperatingMediaItem>();
            syncItemList.Add(mediaItem);
            // Copies the item from the device back to the PC path recorded in its result file.
            DeviceTaskManager.Instance.StartSyncToLocal(syncItemList, mediaItem.ResultFile.LocalPath);
        }

        /// <summary>
        /// Transfers the delete.
        /// </summary>
        /// <param name="data">The data.</param>
        public void TransferDelete<T>(T data)
        {
            // Deletions from this provider run on the PC side, even though this class is the
            // factory's target provider.
            IOperatingMediaItem mediaItem = data as IOperatingMediaItem;
            IList<IOperatingMediaItem> syncItemList = new List<IOperatingMediaItem>();
            syncItemList.Add(mediaItem);
            DeviceTaskManager.Instance.DeleteMediaOnPC(syncItemList);
        }

        /// <summary>
        /// Performs custom initialize operation for this sync transfer provider.
        /// </summary>
        /// <param name="engineData">The sync engine data.</param>
        public void PerformInit(SyncEngineData engineData)
        {
        }

        /// <summary>
        /// Performs custom clean up resource operation for this sync transfer provider.
        /// </summary>
        public void PerformCleanup()
        {
        }

        #endregion
    }

    /// <summary>
    /// Define a sync transfer provider to provide the device access function.
    /// </summary>
    public class MediaPCTransferProvider : ISyncTransferProvider
    {
        /// <summary>
        /// Holds the engine data passed to PerformInit; every transfer method casts it to
        /// OlympSyncEngineData, so PerformInit must run before any transfer.
        /// </summary>
        private SyncEngineData syncEngineData;

        #region ISyncTransferProvider Members
        
        /// <summary>
        /// Transfers the new item.
        /// </summary>
        /// <param name="data">The data.</param>
        public void TransferNew<T>(T data)
        {
            // The cast yields null for items that are not IOperatingMediaItem; the one-element
            // list still gets handed on.
            IOperatingMediaItem mediaItem = data as IOperatingMediaItem;
            IList<IOperatingMediaItem> syncItemList = new List<IOperatingMediaItem>();
            syncItemList.Add(mediaItem);
            // The last argument is false for a new item and true for an update; it is the only
            // difference from TransferUpdate.
            DeviceTaskManager.Instance.StartSyncToDevice(syncItemList, ((OlympSyncEngineData)this.syncEngineData).DeviceItem as DeviceItem, false);
        }

        /// <summary>
        /// Transfers the updated item.
        /// </summary>
        /// <param name="data">The data.</param>
        public void TransferUpdate<T>(T data)
        {
            IOperatingMediaItem mediaItem = data as IOperatingMediaItem;
            IList<IOperatingMediaItem> syncItemList = new List<IOperatingMediaItem>();
            syncItemList.Add(mediaItem);
            // Same call as TransferNew, with true marking the item as an update of an existing
            // device copy.
            DeviceTaskManager.Instance.StartSyncToDevice(syncItemList, ((OlympSyncEngineData)this.syncEngineData).DeviceItem as DeviceItem, true);
        }

        /// <summary>
        /// Transfers the delete.
        /// </summary>
        /// <param name="data">The data.</param>
        public void TransferDelete<T>(T data)
        {
            IOperatingMediaItem mediaItem = data as IOperatingMediaItem;
            IList<IOperatingMediaItem> syncItemList = new List<IOperatingMediaItem>();
            syncItemList.Add(mediaItem);
            // Deletions from this provider run on the device named in the engine data.
            DeviceTaskManager.Instance.DeleteMediaOnDevice(syncItemList, ((OlympSyncEngineData)this.syncEngineData).DeviceItem as DeviceItem);
        }

        /// <summary>
        /// Performs custom initialize operation for this sync transfer provider.
        /// </summary>
        /// <param name="engineData">The sync engine data.</param>
        public void PerformInit(SyncEngineData engineData)
        {
            // Must run before any transfer call, because those calls read the device item from
            // this field.
            this.syncEngineData = engineData;
        }

        /// <summary>
        /// Performs custom clean up resource operation for this sync transfer provider.
        /// </summary>
        public void PerformCleanup()
        {
        }

        #endregion
    }

    /// <summary>
    /// Defines a abstract factory class to create concrete source/target provider used for transfer.
    /// </summary>
    public sealed class MediaTransferProviderFactory : SyncTransferProviderAbstractFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MediaTransferProviderFactory"/> class.
        /// </summary>
        public MediaTransferProviderFactory()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MediaTransferProviderFactory"/> class.
        /// </summary>
        /// <param name="direction">The sync direction</param>
        public MediaTransferProviderFactory(SyncDirection direction)
            : base(direction)
        {
        }

        #region Member
        /// <summary>
        /// Creates the source provider.
        /// </summary>
        /// <returns>
        /// Returns an instance of theISyncTransferProvider as the source provider used for transfer.
        /// </returns>
        public override ISyncTransferProvider CreateSourceProvider()
        {
            // The PC provider always acts as the source, whatever direction the factory was built
            // with.
            return new MediaPCTransferProvider();
        }

        /// <summary>
        /// Creates the target provider.
        /// </summary>
        /// <returns>
        /// Returns an instance of ISyncTransferProvider as the target provider used for transfer.
        /// </returns>
        public override ISyncTransferProvider CreateTargetProvider()
        {
            // The device provider always acts as the target, whatever direction the factory was
            // built with.
            return new MediaDeviceTransferProvider();
        }
        #endregion
    }
}
