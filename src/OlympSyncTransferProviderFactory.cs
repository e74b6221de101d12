using SyncLibrary.Framework;

namespace DeviceSync
{
    /// <summary>
    /// Media and PIM get their own transfer provider factories for the given direction.
    /// </summary>
    public class OlympSyncTransferProviderFactory : SyncTransferProviderFactory
    {
        public override SyncTransferProviderAbstractFactory CreateProvider(SyncDataType type, SyncDirection direction)
        {
            switch (type)
            {
                case SyncDataType.Media:
                    return new MediaTransferProviderFactory(direction);
                case SyncDataType.Pim:
                    return new PimTransferProviderFactory(direction);
            }

            return base.CreateProvider(type, direction);
        }
    }
}
