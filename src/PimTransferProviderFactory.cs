/*
 * Supplies the provider pair for PIM sync: the PC source provider, which refuses all transfers,
 * and the device target provider, which does the writing. Each call returns a new instance.
 */
using SyncLibrary.Framework;

namespace DeviceSync
{
    public sealed class PimTransferProviderFactory : SyncTransferProviderAbstractFactory
    {
        public PimTransferProviderFactory()
        {
            
        }

        public PimTransferProviderFactory(SyncDirection direction)
            : base(direction)
        {
            
        }
        
        public override ISyncTransferProvider CreateSourceProvider()
        {
            return new PimPCTransferProvider();            
        }

        public override ISyncTransferProvider CreateTargetProvider()
        {
            return new PimDeviceTransferProvider();
        }
    }
}
