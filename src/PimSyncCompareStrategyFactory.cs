/*
 * Maps a sync mode to the compare strategy that finds PIM differences, with one class for each of
 * the four one-way and two-way, fast and slow modes.
 */
using SyncLibrary.Framework;

namespace DeviceSync
{
    public static class PimSyncCompareStrategyFactory
    {
        public static ISyncCompareStrategy CreateInstance(SyncMode syncMode)
        {
            switch (syncMode)
            {
                case SyncMode.OneWayFast:
                    return new PimOneWayFastSyncCompareStrategy();
                case SyncMode.OneWaySlow:
                    return new PimOneWaySlowSyncCompareStrategy();
                case SyncMode.TwoWayFast:
                    return new PimTwoWayFastSyncCompareStrategy();
                case SyncMode.TwoWaySlow:
                    return new PimTwoWaySlowSyncCompareStrategy();                
                // Any other mode gets a NullSyncCompareStrategy instead of an exception.
                default:
                    return new NullSyncCompareStrategy();
            }
        }
    }
}
