// Stand-in for the sync engine of the desktop program's sync library (not in this repo): picks the transfer provider
// factory for a kind of data; the host overrides it.
namespace SyncLibrary.Framework
{
    /// <summary>
    /// Picks the transfer provider factory for a kind of data. By default both sides take nothing.
    /// </summary>
    public class SyncTransferProviderFactory
    {
        #region Methods

        /// <summary>
        /// Gets the transfer provider factory for the given kind of data and direction.
        /// </summary>
        public virtual SyncTransferProviderAbstractFactory CreateProvider(SyncDataType type, SyncDirection direction)
        {
            return new NullSyncTransferProviderFactory(direction);
        }

        #endregion Methods

        #region Nested types

        /// <summary>
        /// Makes providers that take nothing.
        /// </summary>
        private sealed class NullSyncTransferProviderFactory : SyncTransferProviderAbstractFactory
        {
            public NullSyncTransferProviderFactory(SyncDirection direction)
                : base(direction)
            {
            }

            public override ISyncTransferProvider CreateSourceProvider()
            {
                return new NullSyncTransferProvider();
            }

            public override ISyncTransferProvider CreateTargetProvider()
            {
                return new NullSyncTransferProvider();
            }
        }

        #endregion Nested types
    }
}
