/*
 * Runs the compare step of external playlist sync over IPlaylistItem. Both constructors set a
 * PropertyComparer built on the property name "Position". The overrides of CreateOrAttachProviders
 * and ReportCompareResult only call the base.
 */
using System.Collections.Generic;
using Ellemex.MediaLibrary;
using SyncLibrary.Framework;
using SyncLibrary;

namespace DeviceSync
{
    public class ExternalPlaylistSyncExecutor : SyncExecutor<IPlaylistItem>
    {
        public ExternalPlaylistSyncExecutor()
        {
            this.Comparer = new PropertyComparer<IPlaylistItem>("Position");
        }

        public ExternalPlaylistSyncExecutor(SyncEngineData data)
            : base(data)
        {
            this.Comparer = new PropertyComparer<IPlaylistItem>("Position");
        }

        public override void CreateOrAttachProviders()
        {
            base.CreateOrAttachProviders();
        }

        /// <summary>
        /// The compare strategy must implement IElnolinSyncCompareStrategy, or the cast gives null
        /// and this throws.
        /// </summary>
        public override void PerformCompare()
        {
            (this.CompareStrategy as IElnolinSyncCompareStrategy).EngineData = this.EngineData as ElnolinSyncEngineData;
            // The EngineData assignment above must happen first, because the strategy builds its
            // results from that engine data and returns an empty list without it.
            this.CompareResultData = this.CompareStrategy.Compare(base.EngineData.SourceDataProvider, base.EngineData.TargetDataProvider, this.Comparer);
        }

        public override void ReportCompareResult()
        {
            base.ReportCompareResult();
        }
    }
}
