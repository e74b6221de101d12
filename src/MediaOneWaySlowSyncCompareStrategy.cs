/*
 * Fills the compare-strategy slot for one-way slow media sync; Compare returns null for any input,
 * so callers need a null check before enumerating its result.
 */
using System.Collections.Generic;
using SyncLibrary;
using SyncLibrary.Framework;

namespace DeviceSync
{
    public class MediaOneWaySlowSyncCompareStrategy : IOlympSyncCompareStrategy
    {
        #region Properties

        public OlympSyncEngineData EngineData { get; set; }

        #endregion Properties

        #region Methods

        public IEnumerable<SyncCompareResultData<T>> Compare<T>(ISyncDataProvider sourceProvider, ISyncDataProvider targetProvider, IEqualityComparer<T> comparer) where T : class
        {
            return null;
        }

        #endregion Methods
    }
}
