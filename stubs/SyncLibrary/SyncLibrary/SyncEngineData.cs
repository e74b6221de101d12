// Stand-in for the sync engine of the desktop program's sync library (not in this repo): the settings
// of one category of a run, its providers and the events through which the run reports.
using System;
using SyncLibrary.Framework;

namespace SyncLibrary
{
    /// <summary>
    /// What one executor syncs and how, and where it reports.
    /// </summary>
    public class SyncEngineData
    {
        #region Events

        /// <summary>
        /// Raised when one item has been handled.
        /// </summary>
        public event EventHandler<SyncItemRunCompletedEventArgs> SyncItemRunCompleted;

        /// <summary>
        /// Raised once the compare has counted the items to sync.
        /// </summary>
        public event EventHandler<SyncItemsTotalCountChangedEventArgs> SyncItemTotalCountChanged;

        /// <summary>
        /// Raised before an item is handled; a handler may cancel the item.
        /// </summary>
        public event EventHandler<SyncItemWorkingEventArgs> SyncItemWorking;

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets or sets the sync mode.
        /// </summary>
        public SyncMode SyncMode { get; set; }

        /// <summary>
        /// Gets or sets the sync direction.
        /// </summary>
        public SyncDirection SyncDirection { get; set; }

        /// <summary>
        /// Gets or sets which side wins a conflict.
        /// </summary>
        public SyncReminder SyncReminder { get; set; }

        /// <summary>
        /// Gets or sets the kind of data synced.
        /// </summary>
        public SyncDataType SyncDataType { get; set; }

        /// <summary>
        /// Gets or sets the key of the source drive.
        /// </summary>
        public long SourceDrive { get; set; }

        /// <summary>
        /// Gets or sets the key of the target drive.
        /// </summary>
        public long TargetDrive { get; set; }

        /// <summary>
        /// Gets or sets the provider of the source items; the executor creates it when unset.
        /// </summary>
        public ISyncDataProvider SourceDataProvider { get; set; }

        /// <summary>
        /// Gets or sets the provider of the target items; the executor creates it when unset.
        /// </summary>
        public ISyncDataProvider TargetDataProvider { get; set; }

        /// <summary>
        /// Gets or sets the host's question whether an item may be transferred.
        /// </summary>
        public Func<object, bool> ItemTransferConfirm { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Raises <see cref="SyncItemRunCompleted"/>.
        /// </summary>
        /// <param name="e">The result of the item.</param>
        public void ReportSyncItemRunCompleted(SyncItemRunCompletedEventArgs e)
        {
            EventHandler<SyncItemRunCompletedEventArgs> handler = SyncItemRunCompleted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raises <see cref="SyncItemWorking"/>.
        /// </summary>
        /// <param name="e">The item about to be handled.</param>
        public void ReportSyncItemWorking(SyncItemWorkingEventArgs e)
        {
            EventHandler<SyncItemWorkingEventArgs> handler = SyncItemWorking;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raises <see cref="SyncItemTotalCountChanged"/>.
        /// </summary>
        /// <param name="e">The number of items to sync.</param>
        internal void ReportSyncItemTotalCountChanged(SyncItemsTotalCountChangedEventArgs e)
        {
            EventHandler<SyncItemsTotalCountChangedEventArgs> handler = SyncItemTotalCountChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion Methods
    }
}
