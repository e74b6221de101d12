// Stand-in for the sync engine of the desktop program's sync library (not in this repo): picks the data provider
// factory for a kind of data; the host overrides it.
namespace SyncLibrary.Framework
{
    /// <summary>
    /// Picks the data provider factory for a kind of data. By default both sides have no items.
    /// </summary>
    public class SyncDataProviderFactory
    {
        #region Methods

        /// <summary>
        /// Gets the data provider factory for the given kind of data and direction.
        /// </summary>
        public virtual SyncDataProviderAbstractFactory CreateProvider(SyncDataType type, SyncDirection direction)
        {
            return new NullSyncDataProviderFactory(direction);
        }

        #endregion Methods

        #region Nested types

        /// <summary>
        /// Makes providers with no items.
        /// </summary>
        private sealed class NullSyncDataProviderFactory : SyncDataProviderAbstractFactory
        {
            public NullSyncDataProviderFactory(SyncDirection direction)
                : base(direction)
            {
            }

            public override ISyncDataProvider CreateSourceProvider()
            {
                return new NullSyncDataProvider();
            }

            public override ISyncDataProvider CreateTargetProvider()
            {
                return new NullSyncDataProvider();
            }
        }

        #endregion Nested types
    }
}
