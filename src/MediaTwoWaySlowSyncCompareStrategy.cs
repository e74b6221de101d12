namespace DeviceSync
{
    using System;
    using System.Collections.Generic;
    using DeviceSync.MediaSync;
    using DeviceSync.SyncImpl;
    using SyncLibrary;
    using SyncLibrary.Framework;

    /// <summary>
    /// Represents a strategy for two way slow sync compare.
    /// </summary>
    public class MediaTwoWaySlowSyncCompareStrategy : IOlympSyncCompareStrategy
    {
        /// <summary>
        /// Starts to compare.
        /// </summary>
        /// <param name="sourceProvider">The source sync data provider.</param>
        /// <param name="targetProvider">The target sync data provider.</param>
        /// <param name="comparer">The comparer.</param>
        /// <typeparam name="T">Type of the compared syncable items</typeparam>
        /// <returns>
        /// Returns The compare result.
        /// </returns>
        public IEnumerable<SyncCompareResultData<T>> Compare<T>(ISyncDataProvider sourceProvider, ISyncDataProvider targetProvider, IEqualityComparer<T> comparer) where T : class
        {
            // Callers receive null instead of a sequence, so anything that enumerates this result
            // directly fails with a NullReferenceException; the factory in this program does not
            // hand out this type.
            return null;
        }
        
        /// <summary>
        /// Set by the executor before Compare runs, so that a strategy can reach the device item
        /// carried in the engine data.
        /// </summary>
        public OlympSyncEngineData EngineData { get; set; }
    }
}
