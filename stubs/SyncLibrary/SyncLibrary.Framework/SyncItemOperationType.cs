// Stand-in for the sync engine of the desktop program's sync library (not in this repo): what was done to an item.
namespace SyncLibrary.Framework
{
    /// <summary>
    /// What was done to an item.
    /// </summary>
    public enum SyncItemOperationType
    {
        /// <summary>
        /// Added.
        /// </summary>
        SyncItemOperationAdd,

        /// <summary>
        /// Updated.
        /// </summary>
        SyncItemOperationUpdate,

        /// <summary>
        /// Deleted.
        /// </summary>
        SyncItemOperationDelete,

        /// <summary>
        /// Sent to the other side.
        /// </summary>
        Export,

        /// <summary>
        /// Created on the other side.
        /// </summary>
        Create,

        /// <summary>
        /// Merged with the other side.
        /// </summary>
        Merge,
    }
}
