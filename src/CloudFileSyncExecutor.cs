/*
 * Runs the cloud-file sync comparison. Items are matched by their FileName property. Before
 * comparing, the executor hands its engine data to the compare strategy, which then classifies the
 * target provider's items. Provider setup and result reporting are left to the base executor.
 */
namespace DeviceSync
{
    using System.Collections.Generic;

    using Olymp.DeviceOperations;
    using SyncLibrary;
    using SyncLibrary.Framework;


    public class CloudFileSyncExecutor : SyncExecutor<OperatingMediaItem>
    {
        #region Constructor
        public CloudFileSyncExecutor() : base()
        {
            base.Comparer = new PropertyComparer<OperatingMediaItem>("FileName");
        }

        public CloudFileSyncExecutor(SyncEngineData data) :
            base(data)
        {
            base.Comparer = new PropertyComparer<OperatingMediaItem>("FileName");
        }
        #endregion

        #region SyncExecutor Methods
        public override void CreateOrAttachProviders()
        {
            base.CreateOrAttachProviders();
        }

        /// <summary>
        /// The compare strategy must implement IOlympSyncCompareStrategy, or the cast yields null
        /// and the assignment throws. Engine data that is not OlympSyncEngineData reaches the
        /// strategy as null. This hand-off must come before Compare, because Compare reads
        /// EngineData.
        /// </summary>
        public override void PerformCompare()
        {
            (base.CompareStrategy as IOlympSyncCompareStrategy).EngineData = base.EngineData as OlympSyncEngineData;

            base.CompareResultData =
                base.CompareStrategy.Compare<OperatingMediaItem>(
                                                    base.EngineData.SourceDataProvider,
                                                    base.EngineData.TargetDataProvider,
                                                    base.Comparer);
        }

        public override void ReportCompareResult()
        {
            base.ReportCompareResult();
        }
        #endregion
    }
}
