/*
 * Source-side provider that takes no part in transfers: init and cleanup do nothing, and each
 * transfer call throws NotSupportedException, so writes must go to the target provider.
 */
using SyncLibrary;
using SyncLibrary.Framework;

namespace DeviceSync
{
    public class PimPCTransferProvider : ISyncTransferProvider
    {
        #region ISyncTransferProvider members
        public void TransferNew<T>(T data)
        {
            throw new System.NotSupportedException();
        }

        public void TransferUpdate<T>(T data)
        {
            throw new System.NotSupportedException();
        }

        public void TransferDelete<T>(T data)
        {
            throw new System.NotSupportedException();
        }

        public void PerformInit(SyncEngineData engineData)
        {
        }

        public void PerformCleanup()
        {
        }
        #endregion
    }
}
