// Stand-in for the sync engine of the desktop program's sync library (not in this repo): the provider of a side that
// takes nothing.
namespace SyncLibrary.Framework
{
    /// <summary>
    /// A side that takes no transfers.
    /// </summary>
    public class NullSyncTransferProvider : ISyncTransferProvider
    {
        /// <summary>
        /// Does nothing.
        /// </summary>
        public void TransferNew<T>(T data)
        {
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public void TransferUpdate<T>(T data)
        {
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public void TransferDelete<T>(T data)
        {
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public void PerformInit(SyncEngineData engineData)
        {
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public void PerformCleanup()
        {
        }
    }
}
