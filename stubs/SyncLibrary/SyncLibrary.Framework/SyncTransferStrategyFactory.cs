// Stand-in for the sync engine of the desktop program's sync library (not in this repo): picks the transfer strategy
// for a kind of data and a mode; the host overrides it.
namespace SyncLibrary.Framework
{
    /// <summary>
    /// Picks the transfer strategy. By default nothing is carried across.
    /// </summary>
    public class SyncTransferStrategyFactory
    {
        /// <summary>
        /// Gets the transfer strategy for the given kind of data and mode over the two providers.
        /// </summary>
        public virtual SyncTransferStrategy CreateInstance(SyncDataType dataType, SyncMode syncMode, ISyncTransferProvider sourceProvider, ISyncTransferProvider targetProvider)
        {
            return new NullSyncTransferStrategy(sourceProvider, targetProvider);
        }
    }
}
