namespace DeviceSync
{
    using DeviceSync.SyncImpl;
    using SyncLibrary.Framework;
    using SyncLibrary;

    /// <summary>
    /// Defines methods to create compare strategy utility based on the given sync mode.
    /// </summary>
    public static class MediaSyncCompareStrategyFactory
    {
        /// <summary>
        /// Creates the compare strategy in the given sync mode.
        /// </summary>
        /// <param name="syncMode">The sync mode.</param>
        /// <returns>
        /// Returns the compare strategy in the given sync mode.
        /// </returns>
        public static ISyncCompareStrategy CreateInstance(SyncMode syncMode)
        {
            // Each mode is mapped to a compare strategy; any mode not listed gets a strategy that
            // compares nothing.
            switch (syncMode)
            {
                case SyncMode.FastSyncPCToDevice:
                case SyncMode.FastSyncDeviceToPC:
                    return new MediaOneWayFastSyncCompareStrategy();

                // Both two-way modes share the fast two-way compare strategy, so slow two-way does
                // not do its own compare here.
                case SyncMode.FastSyncTwoWay:
                case SyncMode.SlowSyncTwoWay:
                    return new MediaTwoWayFastSyncCompareStrategy();

                default:
                    return new NullSyncCompareStrategy();
            }
        }
    }
}
