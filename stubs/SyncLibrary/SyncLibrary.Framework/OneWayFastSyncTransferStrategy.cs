// Stand-in for the sync engine of the desktop program's sync library (not in this repo): one-way transfer, which
// carries only the changes of the source across.
namespace SyncLibrary.Framework
{
    /// <summary>
    /// One way: each change on the source goes through the source's transfer provider; changes on
    /// the target are left alone.
    /// </summary>
    public class OneWayFastSyncTransferStrategy : SyncTransferStrategy
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OneWayFastSyncTransferStrategy"/> class.
        /// </summary>
        public OneWayFastSyncTransferStrategy(ISyncTransferProvider sourceProvider, ISyncTransferProvider targetProvider)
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
        /// Sends the updated item through the source's provider.
        /// </summary>
        public override void TransferUpdateItemOnSource<T>(T data)
        {
            SourceTransferProvider.TransferUpdate(data);
        }

        /// <summary>
        /// Sends the deletion through the source's provider.
        /// </summary>
        public override void TransferDeleteItemOnSource<T>(T data)
        {
            SourceTransferProvider.TransferDelete(data);
        }
    }
}
