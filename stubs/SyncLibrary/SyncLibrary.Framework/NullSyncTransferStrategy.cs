// Stand-in for the sync engine of the desktop program's sync library (not in this repo): the default transfer, which
// carries nothing across.
namespace SyncLibrary.Framework
{
    /// <summary>
    /// A transfer strategy that carries nothing across.
    /// </summary>
    public class NullSyncTransferStrategy : SyncTransferStrategy
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NullSyncTransferStrategy"/> class.
        /// </summary>
        public NullSyncTransferStrategy(ISyncTransferProvider sourceProvider, ISyncTransferProvider targetProvider)
            : base(sourceProvider, targetProvider)
        {
        }
    }
}
