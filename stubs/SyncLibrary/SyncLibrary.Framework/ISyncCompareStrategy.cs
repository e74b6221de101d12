// Stand-in for the sync engine of the desktop program's sync library (not in this repo): compares the two sides.
using System.Collections.Generic;

namespace SyncLibrary.Framework
{
    /// <summary>
    /// Compares the items of the two sides and tells what to sync.
    /// </summary>
    public interface ISyncCompareStrategy
    {
        /// <summary>
        /// Compares the items of the two providers.
        /// </summary>
        /// <returns>The items to sync, each with its status.</returns>
        IEnumerable<SyncCompareResultData<T>> Compare<T>(ISyncDataProvider sourceProvider, ISyncDataProvider targetProvider, IEqualityComparer<T> comparer)
            where T : class;
    }
}
