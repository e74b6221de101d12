// Stand-in for the sync engine of the desktop program's sync library (not in this repo): the number of items that one
// engine data has to sync.
using System;

namespace SyncLibrary.Framework
{
    /// <summary>
    /// Carries the number of items to sync.
    /// </summary>
    public class SyncItemsTotalCountChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SyncItemsTotalCountChangedEventArgs"/> class.
        /// </summary>
        /// <param name="totalCount">The number of items to sync.</param>
        public SyncItemsTotalCountChangedEventArgs(int totalCount)
        {
            TotalCount = totalCount;
        }

        /// <summary>
        /// Gets the number of items to sync.
        /// </summary>
        public int TotalCount { get; private set; }
    }
}
