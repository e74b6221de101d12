namespace DeviceSync
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using DeviceSync.MediaSync;
    using DeviceSync.SyncImpl;
    using SyncLibrary;
    using SyncLibrary.Framework;
    using SyncLibrary.SyncImpl;
    using Nero.DeviceManagerLibrary;

    /// <summary>
    /// Define a media type sync executor class to perform the core of the sync data procedure.
    /// </summary>
    public class MediaSyncExecutor : SyncExecutor<SyncOperatingMediaItem>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MediaSyncExecutor"/> class.
        /// </summary>
        public MediaSyncExecutor()
        {
            // Items are matched by file name alone, so files with the same name in different
            // folders count as the same item.
            this.Comparer = new PropertyComparer<SyncOperatingMediaItem>("FileName");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MediaSyncExecutor"/> class.
        /// </summary>
        /// <param name="data">The sync engine data.</param>
        public MediaSyncExecutor(SyncEngineData data) : base(data)
        {
            // Same file-name comparer as the parameterless constructor, so both ways of building
            // this class match items alike.
            this.Comparer = new PropertyComparer<SyncOperatingMediaItem>("FileName");
        }

        /// <summary>
        /// Ceates the source/target data providers by the sync provider factory.
        /// </summary>
        public override void CreateOrAttachProviders()
        {
            base.CreateOrAttachProviders();
        }

        /// <summary>
        /// Overrides the base perform compare.
        /// </summary>
        public override void PerformCompare()
        {
            (this.CompareStrategy as IOlympSyncCompareStrategy).EngineData = this.EngineData as OlympSyncEngineData;
            // Materialized with ToArray below, so the confirm callback runs once per item, and
            // items it rejects are neither reported nor transferred.
            IEnumerable<SyncCompareResultData<SyncOperatingMediaItem>> compareResultData = this.CompareStrategy.Compare(
                this.EngineData.SourceDataProvider,
                this.EngineData.TargetDataProvider,
                this.Comparer);

            // Filter the compare result data by ItemTransferConfirm event, if any of the events will return false.
            this.CompareResultData = compareResultData.Where(item => this.EngineData.ItemTransferConfirm(item.Data)).ToArray();
        }

        /// <summary>
        /// Report the compare result
        /// </summary>
        public override void ReportCompareResult()
        {
            base.ReportCompareResult();

            // New items add to newByteCount and Deleted items add to deletedByteCount.
            Int64 deletedByteCount = 0;
            Int64 newByteCount = 0;
            {
                // CompareResultData must already be set by PerformCompare; this method reads it.
                foreach (SyncCompareResultData<SyncOperatingMediaItem> item in this.CompareResultData)
                {
                    if (item.ItemStatus == SyncItemStatus.New)
                    {
                        newByteCount += item.Data.FileSize;
                    }
                    if (item.ItemStatus == SyncItemStatus.Deleted)
                    {
                        deletedByteCount += item.Data.FileSize;
                    }
                }
            }

            OlympSyncEngineData data = this.EngineData as OlympSyncEngineData;
            // Keeps a 10485760-byte (10 MiB) reserve. For example, with 100 MiB free, up to 90 MiB
            // of new items is allowed.
            if (((DeviceItem)data.DeviceItem).CurrentVolumeInfo.FreeSpace - 10485760 < newByteCount)
            {
                // Not enough space on device
                // Cancel rest of process, report error
                data.ReportSyncInterrupted(new SyncInterruptEventArgs(SyncInterruptReason.NotEnoughSpaceOnDevice));

                // Raising the interrupt event does not stop the sync by itself; the shared cancel
                // flag does that.
                SyncEngineHelper.Instance.IsCanceled = true;
            }
        }
    }
}
