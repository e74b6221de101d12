using SyncLibrary.Framework;

namespace DeviceSync
{
    /// <summary>
    /// Media gets its own transfer provider factory for the given direction.
    /// </summary>
    public class OlympSyncTransferProviderFactory : SyncTransferProviderFactory
    {
        public override SyncTransferProviderAbstractFactory CreateProvider(SyncDataType type, SyncDirection direction)
        {
            switch (type)
            {
                case SyncDataType.Media:
                    return new MediaTransferProviderFactory(direction);
            }

            return base.CreateProvider(type, direction);
        }
    }
}
