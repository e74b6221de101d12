// Stand-in for the sync engine of the desktop program's sync library (not in this repo): the default compare, which
// finds nothing to sync.
using System.Collections.Generic;

namespace SyncLibrary.Framework
{
    /// <summary>
    /// A compare that finds nothing to sync.
    /// </summary>
    public class NullSyncCompareStrategy : ISyncCompareStrategy
    {
        /// <summary>
        /// Gets an empty result.
        /// </summary>
        public IEnumerable<SyncCompareResultData<T>> Compare<T>(ISyncDataProvider sourceProvider, ISyncDataProvider targetProvider, IEqualityComparer<T> comparer)
            where T : class
        {
            return new List<SyncCompareResultData<T>>();
        }
    }
}
