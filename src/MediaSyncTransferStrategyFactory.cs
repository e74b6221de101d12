namespace DeviceSync
{
    using SyncLibrary.Framework;

    /// <summary>
    /// Define a transfer strategy factory class that is to create transfer strategy based on the sync mode.
    /// </summary>
    public static class MediaSyncTransferStrategyFactory
    {
        /// <summary>
        /// Creates the transfer strategy based on the sync mode parameter.
        /// </summary>
        /// <param name="syncMode">The sync mode.</param>
        /// <param name="sourceProvider">The source provider.</param>
        /// <param name="targetProvider">The target provider.</param>
        /// <returns>
        /// Returns an instance of the ISyncTransferStrategy to provide the functionality of transfer.
        /// </returns>
        public static SyncTransferStrategy CreateInstance(SyncMode syncMode, ISyncTransferProvider sourceProvider, ISyncTransferProvider targetProvider)
        {
            // All three fast modes use the one-way strategy; only slow two-way gets the two-way
            // transfer strategy.
            switch (syncMode)
            {
                case SyncMode.FastSyncPCToDevice:
                    return new MediaOneWaySlowSyncTransferStrategy(sourceProvider, targetProvider) { IsCollection = false };

                case SyncMode.FastSyncDeviceToPC:
                    return new MediaOneWaySlowSyncTransferStrategy(sourceProvider, targetProvider) { IsCollection = false };

                case SyncMode.FastSyncTwoWay:
                    return new MediaOneWaySlowSyncTransferStrategy(sourceProvider, targetProvider) { IsCollection = false };

                case SyncMode.SlowSyncTwoWay:
                    return new TwoWaySlowSyncTransferStrategy(sourceProvider, targetProvider) { IsCollection = false };

                // Modes that are not listed get a strategy that transfers nothing.
                default:
                    return new NullSyncTransferStrategy(sourceProvider, targetProvider);
            }
        }
    }
}
