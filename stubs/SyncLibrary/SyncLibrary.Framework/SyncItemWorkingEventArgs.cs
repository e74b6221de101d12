// Stand-in for the sync engine of the desktop program's sync library (not in this repo): the item about to be handled,
// which a handler may cancel.
using System;

namespace SyncLibrary.Framework
{
    /// <summary>
    /// Carries the item about to be handled and its status.
    /// </summary>
    public class SyncItemWorkingEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SyncItemWorkingEventArgs"/> class.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="itemStatus">The status of the item.</param>
        public SyncItemWorkingEventArgs(object item, SyncItemStatus itemStatus)
        {
            Item = item;
            ItemStatus = itemStatus;
        }

        /// <summary>
        /// Gets the item.
        /// </summary>
        public object Item { get; private set; }

        /// <summary>
        /// Gets the status of the item.
        /// </summary>
        public SyncItemStatus ItemStatus { get; private set; }

        /// <summary>
        /// Gets or sets whether the item is to be left alone.
        /// </summary>
        public bool IsCancel { get; set; }
    }
}
