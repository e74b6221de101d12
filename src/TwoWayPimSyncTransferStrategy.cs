/*
 * Two-way transfer strategy that sends every change to the target provider, whichever side it was
 * found on. The target provider reads the direction from each item. New items go to TransferNew,
 * and both updates and deletes go to TransferUpdate. Items flagged on both sides are dropped.
 */
using SyncLibrary.Framework;

namespace DeviceSync
{
    public class TwoWayPimSyncTransferStrategy : SyncTransferStrategy
    {
        public TwoWayPimSyncTransferStrategy(ISyncTransferProvider sourceProvider, ISyncTransferProvider targetProvider)
            : base(sourceProvider, targetProvider)
        {
        }

        #region sync methods
        public override void TransferNewItemOnSource<T>(T data)
        {
            base.TargetTransferProvider.TransferNew<T>(data);
        }

        public override void TransferNewItemOnTarget<T>(T data)
        {
            base.TargetTransferProvider.TransferNew<T>(data);
        }

        public override void TransferNewItemOnBoth<T>(T data)
        {            
        }

        public override void TransferUpdateItemOnSource<T>(T data)
        {
            base.TargetTransferProvider.TransferUpdate<T>(data);
        }

        public override void TransferUpdateItemOnTarget<T>(T data)
        {
            base.TargetTransferProvider.TransferUpdate<T>(data);
        }

        public override void TransferUpdateItemOnBoth<T>(T data)
        {            
        }

        /// <summary>
        /// Deletes use TransferUpdate, not TransferDelete. The item's own deleted flags therefore
        /// reach UpdateRight or UpdateLeft through the version check.
        /// </summary>
        public override void TransferDeleteItemOnSource<T>(T data)
        {
            base.TargetTransferProvider.TransferUpdate<T>(data);
        }

        public override void TransferDeleteItemOnTarget<T>(T data)
        {
            base.TargetTransferProvider.TransferUpdate<T>(data);
        }

        public override void TransferDeleteItemOnBoth<T>(T data)
        {
        }

        /// <summary>
        /// Only the target is cleaned up; the PC source provider's cleanup does nothing.
        /// </summary>
        public override void PerformCleanup()
        {
            base.TargetTransferProvider.PerformCleanup();
        }


        #endregion
    }
}
