/*
 * Decides, for the cloud-file sync, what happens to each item on the target side, and selects that
 * comparison for the one-way sync modes. Only the target provider's items are read. The device
 * item's SyncOperatingType in the engine data chooses whether all of them are marked as conflicts
 * or as deletions on the target; any other type yields no results.
 */
namespace DeviceSync
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Olymp.DeviceOperations;
    using SyncLibrary;
    using SyncLibrary.Framework;


    #region CloudFileOneWayFastSyncCompareStrategy
    public class CloudFileOneWayFastSyncCompareStrategy : IOlympSyncCompareStrategy
    {
        #region Public Properties
        public OlympSyncEngineData EngineData { get; set; }
        #endregion

        #region ICompareStrategy Members

        /// <summary>
        /// EngineData must be set before this runs, as the executor does. Example: with
        /// SyncOperatingType 4 and three target items, three DeleteTarget results come back; with 3
        /// they come back as Conflict; with any other value the result is empty. The final cast
        /// returns the list when T is OperatingMediaItem.
        /// </summary>
        public IEnumerable<SyncCompareResultData<T>> Compare<T>(ISyncDataProvider sourceProvider, 
            ISyncDataProvider targetProvider, 
            IEqualityComparer<T> comparer) where T : class
        {
            IEnumerable<SyncCompareResultData<T>> resultList = new List<SyncCompareResultData<T>>();

            if(sourceProvider == null)
            {
                throw new ArgumentNullException("sourceProvider");
            }

            if(targetProvider == null)
            {
                throw new ArgumentNullException("targetProvider");
            }

            // A canceled engine returns the empty list right after the null checks, before any
            // provider data is read.
            if (SyncEngineHelper.Instance.IsCanceled)
            {
                return resultList;
            }

            var resultSource = new List<SyncCompareResultData<OperatingMediaItem>>();
            var resultTarget = new List<SyncCompareResultData<OperatingMediaItem>>();


            var syncItems = targetProvider.GetData<OperatingMediaItem>();

            if (EngineData.DeviceItem.SyncOperatingType == 3)
            {
                resultSource = syncItems.Select(item => new SyncCompareResultData<OperatingMediaItem>()
                {
                    Data = item,
                    ItemStatus = SyncItemStatus.Conflict
                }).ToList();
            }
            else if (EngineData.DeviceItem.SyncOperatingType == 4)
            {
                resultTarget = syncItems.Select(item => new SyncCompareResultData<OperatingMediaItem>()
                {
                    Data = item,
                    ItemStatus = SyncItemStatus.DeleteTarget
                }).ToList();
            }
            
            // At most one of the two lists is filled, so the union is that list, with Union also
            // dropping repeats by the results' equality.
            var items = resultSource.Union(resultTarget);
            resultList = items as IEnumerable<SyncCompareResultData<T>>;

            return resultList;
        }

        #endregion
    }
    #endregion

    #region Factory 
    public static class CloudFileSyncCompareStrategyFactory
    {
        /// <summary>
        /// All four one-way modes share the same comparison; every other mode gets a
        /// NullSyncCompareStrategy.
        /// </summary>
        public static ISyncCompareStrategy CreateInstance(SyncMode syncMode)
        {
            switch (syncMode)
            {
                case SyncMode.OneWayFastSourceToTarget:
                case SyncMode.OneWayOverwriteSourceToTarget:
                case SyncMode.OneWayFastTargetToSource:
                case SyncMode.OneWayOverwriteTargetToSource:
                    return new CloudFileOneWayFastSyncCompareStrategy();
                default:
                    {
                        return new NullSyncCompareStrategy();
                    }
            }
        }
    }
    #endregion
}
