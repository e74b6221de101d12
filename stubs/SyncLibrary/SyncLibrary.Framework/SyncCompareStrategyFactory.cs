// Stand-in for the sync engine of the desktop program's sync library (not in this repo): picks the compare strategy
// for a mode and a kind of data; the host overrides it.
namespace SyncLibrary.Framework
{
    /// <summary>
    /// Picks the compare strategy. By default nothing is found to sync.
    /// </summary>
    public class SyncCompareStrategyFactory
    {
        /// <summary>
        /// Gets the compare strategy for the given mode and kind of data.
        /// </summary>
        public virtual ISyncCompareStrategy CreateInstance(SyncMode mode, SyncDataType dataType)
        {
            return new NullSyncCompareStrategy();
        }
    }
}
