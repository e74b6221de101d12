/*
 * Maps a sync mode to a transfer strategy bound to the given source and target providers. Both
 * one-way modes share the one-way fast strategy with IsCollection on. Both two-way modes share
 * TwoWayPimSyncTransferStrategy with IsCollection off.
 */
using SyncLibrary.Framework;

namespace DeviceSync
{
    public static class PimSyncTransferStrategyFactory
    {
        public static SyncTransferStrategy CreateInstance(SyncMode syncMode,
            ISyncTransferProvider sourceProvider, ISyncTransferProvider targetProvider)
        {
            switch (syncMode)
            {
                case SyncMode.OneWayFast:
                    return new OneWayFastSyncTransferStrategy(sourceProvider, targetProvider) { IsCollection = true };
                case SyncMode.OneWaySlow:
                    // Slow one-way reuses the fast transfer strategy; the two modes differ only in
                    // their compare strategy.
                    return new OneWayFastSyncTransferStrategy(sourceProvider, targetProvider) { IsCollection = true };
                case SyncMode.TwoWayFast:
                    return new TwoWayPimSyncTransferStrategy(sourceProvider, targetProvider) { IsCollection = false };
                case SyncMode.TwoWaySlow:
                    return new TwoWayPimSyncTransferStrategy(sourceProvider, targetProvider) { IsCollection = false };
                // Unknown modes fall back to a null strategy that still holds both providers.
                default:
                    return new NullSyncTransferStrategy(sourceProvider, targetProvider);
            }
        }
    }
}
