// Stand-in for the sync engine of the desktop program's sync library (not in this repo): makes the data providers of
// the two sides.
namespace SyncLibrary.Framework
{
    /// <summary>
    /// Makes the data providers of the source and the target.
    /// </summary>
    public abstract class SyncDataProviderAbstractFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SyncDataProviderAbstractFactory"/> class.
        /// </summary>
        /// <param name="direction">The sync direction.</param>
        protected SyncDataProviderAbstractFactory(SyncDirection direction)
        {
            Direction = direction;
        }

        /// <summary>
        /// Gets the sync direction.
        /// </summary>
        protected SyncDirection Direction { get; private set; }

        /// <summary>
        /// Makes the data provider of the source.
        /// </summary>
        public abstract ISyncDataProvider CreateSourceProvider();

        /// <summary>
        /// Makes the data provider of the target.
        /// </summary>
        public abstract ISyncDataProvider CreateTargetProvider();
    }
}
