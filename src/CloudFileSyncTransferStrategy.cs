/*
 * Routes each new, updated or deleted item reported by the comparison to the source or target
 * transfer provider, and builds that routing for the one-way sync modes. Some operations are
 * dropped: new items on the target or on both sides, and updates on both sides, do nothing.
 * Deleting on both sides reaches only the target provider.
 */
namespace DeviceSync
{
    using SyncLibrary.Framework;
    using Ellemex.MediaLibrary;


    #region CloudFileOneWayFastSyncTransferStrategy
    public class CloudFileOneWayFastSyncTransferStrategy : SyncTransferStrategy
    {
        #region Constructor
        public CloudFileOneWayFastSyncTransferStrategy
        (
            ISyncTransferProvider sourceProvider,
            ISyncTransferProvider targetProvider
        ) :
            base(sourceProvider, targetProvider) { }
        #endregion

        #region ISyncTransferStrategy
        /// <summary>
        /// New items on the source go to the source provider. The target-side and both-side
        /// variants below have empty bodies, so those items are not transferred.
        /// </summary>
        public override void TransferNewItemOnSource<T>(T data)
        {
            SourceTransferProvider.TransferNew<T>(data);
        }

        public override void TransferNewItemOnTarget<T>(T data)
        {
        }

        public override void TransferNewItemOnBoth<T>(T data)
        {
        }

        public override void TransferUpdateItemOnSource<T>(T data)
        {
            SourceTransferProvider.TransferUpdate<T>(data);
        }

        public override void TransferUpdateItemOnTarget<T>(T data)
        {
            TargetTransferProvider.TransferUpdate<T>(data);
        }

        public override void TransferUpdateItemOnBoth<T>(T data)
        {
        }

        public override void TransferDeleteItemOnSource<T>(T data)
        {
            SourceTransferProvider.TransferDelete<T>(data);
        }

        public override void TransferDeleteItemOnTarget<T>(T data)
        {
            TargetTransferProvider.TransferDelete<T>(data);
        }

        /// <summary>
        /// Only the target provider is called, so an item marked for deletion on both sides goes
        /// through a single delete call.
        /// </summary>
        public override void TransferDeleteItemOnBoth<T>(T data)
        {
            TargetTransferProvider.TransferDelete<T>(data);
        }
        #endregion
    }
    #endregion

    #region Factory
    public static class CloudFileSyncTransferStrategyFactory
    {
        public static SyncTransferStrategy CreateInstance
        (
            SyncMode syncMode, 
            ISyncTransferProvider sourceProvider,
            ISyncTransferProvider targetProvider
        )
        {
            // Each of the four one-way modes builds the same strategy with IsCollection false, so
            // the mode only decides whether a working strategy is returned. Any other mode gets a
            // NullSyncTransferStrategy holding the same providers.
            switch (syncMode)
            {
                case SyncMode.OneWayFastSourceToTarget:
                    return new CloudFileOneWayFastSyncTransferStrategy(sourceProvider, targetProvider)
                    { IsCollection = false };
                case SyncMode.OneWayFastTargetToSource:
                    return new CloudFileOneWayFastSyncTransferStrategy(sourceProvider, targetProvider)
                    { IsCollection = false };

                case SyncMode.OneWayOverwriteSourceToTarget:
                    return new CloudFileOneWayFastSyncTransferStrategy(sourceProvider, targetProvider)
                    { IsCollection = false };
                case SyncMode.OneWayOverwriteTargetToSource:
                    return new CloudFileOneWayFastSyncTransferStrategy(sourceProvider, targetProvider)
                    { IsCollection = false };

                default:
                    return new NullSyncTransferStrategy(sourceProvider, targetProvider);
            }
        }
    }
    #endregion
}
