/*
 * Supplies the cloud-file sync data providers: the source side always gets a PC data provider and
 * the target side always gets a device data provider, whatever direction the base class receives.
 */
namespace DeviceSync
{
    using SyncLibrary.Framework;


    public sealed class CloudFileDataProviderFactory : SyncDataProviderAbstractFactory
    {
        public CloudFileDataProviderFactory(SyncDirection direction) :
            base(direction) { }

        public override ISyncDataProvider CreateSourceProvider()
        {
            return new CloudFilePCDataProvider();
        }

        public override ISyncDataProvider CreateTargetProvider()
        {
            return new CloudFileDeviceDataProvider();
        }
    }
}
