/*
 * Carries the reason a sync was interrupted, set once at construction and read-only afterwards.
 */
using System;

namespace DeviceSync
{
    public class SyncInterruptEventArgs : EventArgs
    {
        public SyncInterruptReason SyncInterruptReason { get; private set; }

        public SyncInterruptEventArgs(SyncInterruptReason syncInterruptReason)
        {
            this.SyncInterruptReason = syncInterruptReason;
        }
    }
}
