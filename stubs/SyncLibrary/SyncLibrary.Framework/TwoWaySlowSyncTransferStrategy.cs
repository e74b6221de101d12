// Stand-in for the sync engine of the desktop program's sync library (not in this repo): two-way transfer, which
// carries the changes of each side across.
namespace SyncLibrary.Framework
{
    /// <summary>
    /// Two ways: each change goes through the transfer provider of the side where it happened; an
    /// item changed on both sides is left alone.
    /// </summary>
    public class TwoWaySlowSyncTransferStrategy : SyncTransferStrategy
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TwoWaySlowSyncTransferStrategy"/> class.
        /// </summary>
        public TwoWaySlowSyncTransferStrategy(ISyncTransferProvider sourceProvider, ISyncTransferProvider targetProvider)
            : base(sourceProvider, targetProvider)
        {
        }

        /// <summary>
        /// Sends the new item through the source's provider.
        /// </summary>
        public override void TransferNewItemOnSource<T>(T data)
        {
            SourceTransferProvider.TransferNew(data);
        }

        /// <summary>
        /// Sends the new item through the target's provider.
        /// </summary>
        public override void TransferNewItemOnTarget<T>(T data)
        {
            TargetTransferProvider.TransferNew(data);
        }

        /// <summary>
        /// Sends the updated item through the source's provider.
        /// </summary>
        public override void TransferUpdateItemOnSource<T>(T data)
        {
            SourceTransferProvider.TransferUpdate(data);
        }

        /// <summary>
        /// Sends the updated item through the target's provider.
        /// </summary>
        public override void TransferUpdateItemOnTarget<T>(T data)
        {
            TargetTransferProvider.TransferUpdate(data);
        }

        /// <summary>
        /// Sends the deletion through the source's provider.
        /// </summary>
        public override void TransferDeleteItemOnSource<T>(T data)
        {
            SourceTransferProvider.TransferDelete(data);
        }

        /// <summary>
        /// Sends the deletion through the target's provider.
        /// </summary>
        public override void TransferDeleteItemOnTarget<T>(T data)
        {
            TargetTransferProvider.TransferDelete(data);
        }
    }
}
