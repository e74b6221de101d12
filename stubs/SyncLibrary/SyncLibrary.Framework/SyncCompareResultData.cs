// Stand-in for the sync engine of the desktop program's sync library (not in this repo): one item that the compare
// found, with its status.
namespace SyncLibrary.Framework
{
    /// <summary>
    /// One item to sync and what happened to it.
    /// </summary>
    /// <typeparam name="T">The type of the item.</typeparam>
    public class SyncCompareResultData<T>
    {
        /// <summary>
        /// Gets or sets the item.
        /// </summary>
        public T Data { get; set; }

        /// <summary>
        /// Gets or sets the status of the item.
        /// </summary>
        public SyncItemStatus ItemStatus { get; set; }
    }
}
