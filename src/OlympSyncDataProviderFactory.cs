using SyncLibrary.Framework;

namespace DeviceSync
{
    /// <summary>
    /// Media gets the PC and device data providers, PIM its own; other types use the base factory.
    /// </summary>
    public class OlympSyncDataProviderFactory : SyncDataProviderFactory
    {
        public override SyncDataProviderAbstractFactory CreateProvider(SyncDataType type, SyncDirection direction)
        {
            switch (type)
            {
                case SyncDataType.Media:
                    return new MediaDataProviderFactory(direction);
                case SyncDataType.Pim:
                    return new PimDataProviderFactory(direction);
            }

            return base.CreateProvider(type, direction);
        }
    }
}
