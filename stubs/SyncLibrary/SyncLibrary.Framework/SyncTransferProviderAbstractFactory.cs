// Stand-in for the sync engine of the desktop program's sync library (not in this repo): makes the transfer providers
// of the two sides.
namespace SyncLibrary.Framework
{
    /// <summary>
    /// Makes the transfer providers of the source and the target.
    /// </summary>
    public abstract class SyncTransferProviderAbstractFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SyncTransferProviderAbstractFactory"/> class.
        /// </summary>
        protected SyncTransferProviderAbstractFactory()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncTransferProviderAbstractFactory"/> class.
        /// </summary>
        /// <param name="direction">The sync direction.</param>
        protected SyncTransferProviderAbstractFactory(SyncDirection direction)
        {
            Direction = direction;
        }

        /// <summary>
        /// Gets the sync direction.
        /// </summary>
        protected SyncDirection Direction { get; private set; }

        /// <summary>
        /// Makes the transfer provider of the source.
        /// </summary>
        public abstract ISyncTransferProvider CreateSourceProvider();

        /// <summary>
        /// Makes the transfer provider of the target.
        /// </summary>
        public abstract ISyncTransferProvider CreateTargetProvider();
    }
}
