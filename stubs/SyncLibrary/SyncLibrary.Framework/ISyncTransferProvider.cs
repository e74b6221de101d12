// Stand-in for the sync engine of the desktop program's sync library (not in this repo): carries items across for
// one side of a sync.
namespace SyncLibrary.Framework
{
    /// <summary>
    /// Carries new, updated and deleted items across.
    /// </summary>
    public interface ISyncTransferProvider
    {
        /// <summary>
        /// Transfers a new item.
        /// </summary>
        void TransferNew<T>(T data);

        /// <summary>
        /// Transfers an updated item.
        /// </summary>
        void TransferUpdate<T>(T data);

        /// <summary>
        /// Transfers a deletion.
        /// </summary>
        void TransferDelete<T>(T data);

        /// <summary>
        /// Prepares the provider for the given engine data.
        /// </summary>
        void PerformInit(SyncEngineData engineData);

        /// <summary>
        /// Frees what the provider holds.
        /// </summary>
        void PerformCleanup();
    }
}
