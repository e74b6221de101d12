/*
 * Transfers external playlist items in one direction only, toward the target. New items on the
 * source are dropped, and new items on the target are handed to the target transfer provider. The
 * factory ignores syncMode and always sets IsCollection to false.
 */
using SyncLibrary.Framework;

namespace DeviceSync
{
    public class ExternalPlaylistSyncTransferStrategy : SyncTransferStrategy
    {
        public ExternalPlaylistSyncTransferStrategy(ISyncTransferProvider sourceProvider, ISyncTransferProvider targetProvider)
            : base(sourceProvider, targetProvider)
        {
        }

        /// <summary>
        /// Does nothing, so a new item found on the source side is never transferred.
        /// </summary>
        public override void TransferNewItemOnSource<T>(T data)
        {
        }

        public override void TransferNewItemOnTarget<T>(T data)
        {
            // For playlist sync the target provider comes from
            // ExternalPlaylistTransferProviderFactory, which pushes the item to the device.
            base.TargetTransferProvider.TransferNew(data);
        }
    }

    public static class ExternalPlaylistSyncTransferStrategyFactory
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "syncMode")]
        public static SyncTransferStrategy CreateInstance(SyncMode syncMode, ISyncTransferProvider sourceProvider, ISyncTransferProvider targetProvider)
        {
            ExternalPlaylistSyncTransferStrategy strategy = new ExternalPlaylistSyncTransferStrategy(sourceProvider, targetProvider);
            strategy.IsCollection = false;

            return strategy;
        }
    }
}
