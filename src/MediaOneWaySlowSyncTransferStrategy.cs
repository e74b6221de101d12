namespace DeviceSync
{
    using System;
    using SyncLibrary.Framework;

    /// <summary>
    /// Defines a transfer strategy for one way slow sync mode.
    /// </summary>
    public class MediaOneWaySlowSyncTransferStrategy : SyncTransferStrategy
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MediaOneWaySlowSyncTransferStrategy"/> class.
        /// </summary>
        /// <param name="sourceProvider">The source.</param>
        /// <param name="targetProvider">The target.</param>
        public MediaOneWaySlowSyncTransferStrategy(ISyncTransferProvider sourceProvider, ISyncTransferProvider targetProvider)
            : base(sourceProvider, targetProvider)
        {
        }

        #region ISyncTransferStrategy Members

        /// <summary>
        /// Process the new item on source operation.
        /// </summary>
        /// <typeparam name="T">Type of the compared syncable items</typeparam>
        /// <param name="data">The first sync item.</param>
        public override void TransferNewItemOnSource<T>(T data)
        {
            // New items on the source go through the PC provider, which copies them to the device.
            base.SourceTransferProvider.TransferNew(data);
        }

        /// <summary>
        /// Process the updated item on source operation.
        /// </summary>
        /// <typeparam name="T">Type of the compared syncable items</typeparam>
        /// <param name="data">The data.</param>
        public override void TransferUpdateItemOnSource<T>(T data)
        {
            // Source updates push the item to the device, overwriting the existing copy.
            base.SourceTransferProvider.TransferUpdate(data);
        }

        /// <summary>
        /// Process the updated item on target operation.
        /// </summary>
        /// <typeparam name="T">Type of the compared syncable items</typeparam>
        /// <param name="data">The data.</param>
        public override void TransferUpdateItemOnTarget<T>(T data)
        {
            // Target updates pull the item from the device to the PC.
            base.TargetTransferProvider.TransferUpdate(data);
        }

        /// <summary>
        /// Transfer the delete item on source operation.
        /// </summary>
        /// <typeparam name="T">Type of the compared syncable items</typeparam>
        /// <param name="data">The data</param>
        public override void TransferDeleteItemOnSource<T>(T data)
        {
            // Deleting on the source side removes the item from the device.
            base.SourceTransferProvider.TransferDelete(data);
        }

        /// <summary>
        /// Transfer the delete item on target operation.
        /// </summary>
        /// <typeparam name="T">Type of the compared syncable items</typeparam>
        /// <param name="data">The data</param>
        public override void TransferDeleteItemOnTarget<T>(T data)
        {
            // Deleting on the target side removes the item from the PC.
            base.TargetTransferProvider.TransferDelete(data);
        }

        /// <summary>
        /// Transfer new item on target operation.
        /// </summary>
        /// <typeparam name="T">Type of the compared syncable items</typeparam>
        /// <param name="data">The data</param>
        public override void TransferNewItemOnTarget<T>(T data)
        {
        }

        /// <summary>
        /// Process the new item on both source and target provider operation.
        /// </summary>
        /// <typeparam name="T">Type of the compared syncable items</typeparam>
        /// <param name="data">The data.</param>
        public override void TransferNewItemOnBoth<T>(T data)
        {
        }

        /// <summary>
        /// Process the updated item on target operation.
        /// </summary>
        /// <typeparam name="T">Type of the compared syncable items</typeparam>
        /// <param name="data">The data.</param>
        public override void TransferUpdateItemOnBoth<T>(T data)
        {
        }

        /// <summary>
        /// Process the delete item on both source and targetprovider operation.
        /// </summary>
        /// <typeparam name="T">Type of the compared syncable items</typeparam>
        /// <param name="data">The data.</param>
        public override void TransferDeleteItemOnBoth<T>(T data)
        {
            // An item deleted on both sides is handed to the target provider, which deletes it on
            // the PC.
            base.TargetTransferProvider.TransferDelete(data);
        }
        #endregion
    }
}
