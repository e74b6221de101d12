/*
 * Supplies the cloud-file transfer providers: the source side gets the PC transfer provider and
 * the target side the device transfer provider, with the direction passed only to the base class.
 */
namespace DeviceSync
{
    using SyncLibrary.Framework;


    public sealed class CloudFileTransferProviderFactory : SyncTransferProviderAbstractFactory
    {
        public CloudFileTransferProviderFactory() { }

        public CloudFileTransferProviderFactory(SyncDirection direction) :
            base(direction) { }

        public override ISyncTransferProvider CreateSourceProvider()
        {
            return new CloudFilePCTransferProvider();
        }

        public override ISyncTransferProvider CreateTargetProvider()
        {
            return new CloudFileDeviceTransferProvider();
        }
    }
}
