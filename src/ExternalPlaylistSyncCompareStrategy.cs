/*
 * Decides what the external playlist sync copies, and picks that decision logic by sync mode.
 * Compare takes no data from either provider and ignores the comparer. Every IPlaylistItem in the
 * engine data's Items becomes a Copy result. The executor must set EngineData before calling
 * Compare; otherwise Compare returns an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellemex.MediaLibrary;
using SyncLibrary.Framework;
using SyncLibrary;

namespace DeviceSync
{
    public class ExternalPlaylistSyncCompareStrategy : IElnolinSyncCompareStrategy
    {
        public IEnumerable<SyncCompareResultData<T>> Compare<T>(ISyncDataProvider sourceProvider, ISyncDataProvider targetProvider, IEqualityComparer<T> comparer) where T : class
        {
            var resultList = new List<SyncCompareResultData<T>>();
            if (sourceProvider == null)
            {
                throw new ArgumentNullException("sourceProvider");
            }

            if (targetProvider == null)
            {
                throw new ArgumentNullException("targetProvider");
            }

            // Checked only once, before any results are built; a cancel after this point does not
            // stop the results from being enumerated.
            if (SyncEngineHelper.Instance.IsCanceled)
            {
                return resultList;
            }

            if (this.EngineData != null)
            {
                IEnumerable<IPlaylistItem> modifiedItems = this.EngineData.Items.OfType<IPlaylistItem>();
                // Select is lazy, so Items is read when the caller enumerates the results, not
                // here.
                var lst = modifiedItems.Select(item => new SyncCompareResultData<IPlaylistItem>
                {
                    Data = item,
                    ItemStatus = SyncItemStatus.Copy
                });
                // The generic class is invariant, so this cast succeeds only when T is exactly
                // IPlaylistItem; for any other T, Compare returns null.
                return lst as IEnumerable<SyncCompareResultData<T>>;
            }
            else
            {
                return resultList;
            }
        }

        public ElnolinSyncEngineData EngineData
        {
            get;
            set;
        }
    }

    public static class ExternalPlaylistSyncCompareStrategyFactory
    {
        public static ISyncCompareStrategy CreateInstance(SyncMode syncMode)
        {
            switch (syncMode)
            {
                // Basic, Mirror, Precise and FullFile all get the playlist strategy; any other
                // mode gets a strategy that does nothing.
                case SyncMode.Basic:
                case SyncMode.Mirror:
                case SyncMode.Precise:
                case SyncMode.FullFile:
                    return new ExternalPlaylistSyncCompareStrategy();

                default:
                    return new NullSyncCompareStrategy();
            }
        }
    }
}
