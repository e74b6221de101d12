/*
 * Carries per-pass engine settings: drive keys, the item list, the device, PIM account details,
 * and an interruption event raised through ReportSyncInterrupted.
 */
using System;
using System.Collections.Generic;
using DeviceSync.MediaSync;
using SyncLibrary;

namespace DeviceSync
{
    public class OlympSyncEngineData : SyncEngineData
    {
        #region Fields

        private event EventHandler<SyncInterruptEventArgs> SyncInterruptedEvent;

        #endregion Fields

        #region Methods

        public OlympSyncEngineData(IList<SyncFileItem> items)
        {
            Items = items;

            // A do-nothing handler keeps the private event non-null, so ReportSyncInterrupted can
            // invoke it without a null check; no reference to it is kept, so it cannot be
            // unsubscribed.
            this.SyncInterrupted += (sender, args) => { };
        }

        public OlympSyncEngineData()
        {
            this.SyncInterrupted += (sender, args) => { };
        }

        public virtual void ReportSyncInterrupted(SyncInterruptEventArgs arg)
        {
            this.SyncInterruptedEvent(this, arg);
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// new hides the base members: code holding a SyncEngineData reference reads the base
        /// values, not these.
        /// </summary>
        public new long SourceDrive { get; set; }

        public new long TargetDrive { get; set; }

        public IList<SyncFileItem> Items { get; private set; }

        public object PimHandler { get; set; }

        public object DeviceItem { get; set; }

        public string PimAccountName { get; set; }

        public string PimAccountType { get; set; }

        public event EventHandler<SyncInterruptEventArgs> SyncInterrupted
        {
            add { this.SyncInterruptedEvent += value; }
            remove { this.SyncInterruptedEvent -= value; }
        }

        #endregion Properties
    }
}
