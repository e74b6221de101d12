namespace DeviceSync
{
    using SyncLibrary.Framework;


    /// <summary>
    /// The PC provider is the source and the device provider is the target, whatever the direction
    /// passed in.
    /// </summary>
    public sealed class CloudFileDataProviderFactory : SyncDataProviderAbstractFactory
    {
        public CloudFileDataProviderFactory(SyncDirection direction) :
            base(direction) { }

        public override ISyncDataProvider CreateSourceProvider()
        {
            ISyncDataProvider result = new CloudFilePCDataProvider();
            return result;
        }

        public override ISyncDataProvider CreateTargetProvider()
        {
            ISyncDataProvider result = new CloudFileDeviceDataProvider();
            return result;
        }
    }
}
