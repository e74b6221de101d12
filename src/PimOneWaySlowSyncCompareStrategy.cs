/*
 * Has the same shape as the fast strategy: Compare takes no notice of its providers or comparer
 * and returns null, so no comparison results come back. EngineData is only stored for callers and
 * is not read in this class.
 */
using System.Collections.Generic;
using SyncLibrary.Framework;

namespace DeviceSync
{
    public class PimOneWaySlowSyncCompareStrategy : IOlympSyncCompareStrategy
    {
        #region IOlympSyncCompareStrategy Members

        public OlympSyncEngineData EngineData
        {
            get;
            set;
        }
        #endregion

        #region ISyncCompareStrategy Members

        public IEnumerable<SyncCompareResultData<T>> Compare<T>(ISyncDataProvider sourceProvider, ISyncDataProvider targetProvider, IEqualityComparer<T> comparer) where T : class
        {
            // we don't need compare
            return null;
        }

        #endregion
    }
}
