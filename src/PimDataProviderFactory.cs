/*
 * Supplies the sync framework's source and target providers for PIM sync. Both are new
 * NullSyncDataProvider instances, and the direction goes unchanged to the base factory.
 */
using SyncLibrary.Framework;

namespace DeviceSync
{
    public sealed class PimDataProviderFactory : SyncDataProviderAbstractFactory
    {
        public PimDataProviderFactory(SyncDirection direction) : base(direction)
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
}
