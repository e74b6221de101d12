/*
 * Sync executor for PimSyncData whose compare step hands the engine data to the current strategy
 * and then stores that strategy's results.
 */
using SyncLibrary.Framework;
using SyncLibrary;
using DeviceSync.PimSync;
using DesktopClientLib.ServiceHttpClient;
using DesktopClientLib.Services;
using System.Collections.Generic;

namespace DeviceSync
{
    public class PimSyncExecutor : SyncExecutor<PimSyncData>
    {
        /// <summary>
        /// This form sets a PimComparer. The engine-data form does not set one here.
        /// </summary>
        public PimSyncExecutor()
        {
            this.Comparer = new PimComparer();
        }

        public PimSyncExecutor(SyncEngineData data)
            : base(data)
        {
            
        }

        public override void CreateOrAttachProviders()
        {
            base.CreateOrAttachProviders();
            
        }

        /// <summary>
        /// The strategy must implement IOlympSyncCompareStrategy, because the as cast yields null
        /// otherwise and the assignment throws. The engine data must be OlympSyncEngineData for the
        /// strategy to receive it.
        /// </summary>
        public override void PerformCompare()
        {
            (this.CompareStrategy as IOlympSyncCompareStrategy).EngineData = this.EngineData as OlympSyncEngineData;
            this.CompareResultData = this.CompareStrategy.Compare<PimSyncData>(EngineData.SourceDataProvider, EngineData.TargetDataProvider, this.Comparer); 
        }        
    }
} //namespace DeviceSync
