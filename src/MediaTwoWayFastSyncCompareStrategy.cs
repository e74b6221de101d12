/*
 * Decides which media items a two-way sync between a source drive and a target device must act on.
 * Compare reads the current items from both providers and gets three lists.
 * GetDifferentFilesOnLeft finds source items that are new, deleted or re-keyed against the stored
 * sync records, GetDifferentFilesOnRight finds target items whose size or time changed, and
 * GetExternalNewOnSourceItems finds source items whose copy is missing on the device. The lists
 * are merged according to the SyncMediaPriority setting, and KeepTheNewerOne settles items changed
 * on both sides by deletion status and modification time. EngineData must be set before Compare
 * runs, since its drive ids and device item feed every step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyncLibrary.Framework;
using DeviceSync.SyncImpl;
using DeviceSync.MediaSync;
using System.IO;
using Olymp.DeviceOperations;
using System.Diagnostics;

namespace DeviceSync
{
    /// <summary>
    /// two way sync compare strategy for media item.
    /// </summary>
    public class MediaTwoWayFastSyncCompareStrategy : IOlympSyncCompareStrategy, ISyncCompareStrategy
    {
        /// <summary>
        /// Gets or sets the engine data.
        /// </summary>
        /// <value>The engine data.</value>
        public OlympSyncEngineData EngineData { get; set; }

        /// <summary>
        /// Returns, as New, source items that no compare step flagged but whose expected copy on
        /// the device is gone, so they are copied again. The result replaces whatever addedOnSource
        /// held, and with a null deviceItem it is always an empty list.
        /// </summary>
        private static void GetExternalNewOnSourceItems(IEnumerable<SyncOperatingMediaItem> sourceData, IEnumerable<SyncCompareResultData<SyncOperatingMediaItem>> changedOnSource, ref IList<SyncCompareResultData<SyncOperatingMediaItem>> addedOnSource, Nero.DeviceManagerLibrary.DeviceItem deviceItem)
        {
            // Deleted entries are left out so that only items still present on the source are
            // subtracted below.
            var sourceMediaData = changedOnSource.Where(item => item.ItemStatus != SyncItemStatus.Deleted)
                                                            .Select(item => item.Data)
                                                            .ToList();
            // SyncFileCompare decides equality here, so what remains is every source item that the
            // left-side compare did not report as changed.
            var addedSourceData = sourceData.Except(sourceMediaData, new SyncFileCompare()).ToList();
            IList<SyncOperatingMediaItem> tempList = new List<SyncOperatingMediaItem>();
            // Get sync from file but not in output folder anymore, ex: sync for folder, file was sync as other type
            foreach (SyncOperatingMediaItem addedSourceItem in addedSourceData)
            {
                if (deviceItem != null)
                {
                    Uri mediaRootFolder = deviceItem?.CurrentVolumeInfo?.Uri;

                    string targetFolder = SyncToRemotePCTask.GetTargetFolder(addedSourceItem, mediaRootFolder, deviceItem);
                    string targetPath = string.Empty;
                    if (!string.IsNullOrEmpty(targetFolder))
                    {
                        string filename = StringHelper.SafeString(addedSourceItem.FileName);
                        // An empty name after SafeString falls back to a fixed placeholder so the
                        // path still ends in a file name.
                        if (string.IsNullOrEmpty(filename))
                        {
                            filename = "Unknown File";
                        }
                        // The name is percent-encoded, so "My Song" with ".mp3" becomes
                        // "My%20Song.mp3". The Uri constructor below throws if the combined path
                        // is not a valid absolute URI.
                        targetPath = Path.Combine(targetFolder, Uri.EscapeDataString(filename) + addedSourceItem.Extension);
                        var uri = new Uri(targetPath);
                        // Only a missing file on the device makes the item count as new; an
                        // existing copy means there is nothing to redo.
                        if ((uri != null) && !DeviceOperationHelper.FileExists(uri))
                        {
                            Trace.TraceInformation("start sync compare check the uri {0}", uri.ToString());
                            tempList.Add(addedSourceItem);
                        }
                    }
                }
            }
            // Each kept item is wrapped with status New, the same status GetDifferentFilesOnLeft
            // gives to items with no sync record.
            addedOnSource = tempList.Select(item => new SyncCompareResultData<SyncOperatingMediaItem> { Data = item, ItemStatus = SyncItemStatus.New }).ToList();
        }

        #region ISyncCompareStrategy Members

        /// <summary>
        /// Compares this instance.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public IEnumerable<SyncCompareResultData<T>> Compare<T>(ISyncDataProvider sourceProvider, ISyncDataProvider targetProvider, IEqualityComparer<T> comparer)
            where T : class
        {
            // Returned, still empty, only when the sync is canceled mid-compare; every other exit
            // returns a merged sequence or null.
            var result = new List<SyncCompareResultData<T>>();
            // Both providers are required, and a null for either throws before EngineData is read.
            if (sourceProvider == null || targetProvider == null)
            {
                throw new ArgumentNullException("sourceProvider");
            }
            //get the files that changed on source for sync
            var changedOnSourceAfterCompare = GetDifferentFilesOnLeft(sourceProvider.GetData<SyncOperatingMediaItem>(), EngineData.SourceDrive, EngineData.TargetDrive, EngineData.DeviceItem);
            //get the files that changed on target for sync
            var changedOnTargetAfterCompare = GetDifferentFilesOnRight(targetProvider.GetData<SyncOperatingMediaItem>(), EngineData.TargetDrive, EngineData.SourceDrive);
            // Starts empty and stays empty if the source list is null; otherwise
            // GetExternalNewOnSourceItems replaces it through the ref parameter.
            IList<SyncCompareResultData<SyncOperatingMediaItem>> addedOnSource = new List<SyncCompareResultData<SyncOperatingMediaItem>>();
            if (changedOnSourceAfterCompare != null)
            {
                GetExternalNewOnSourceItems(sourceProvider.GetData<SyncOperatingMediaItem>(), changedOnSourceAfterCompare, ref addedOnSource, EngineData.DeviceItem as Nero.DeviceManagerLibrary.DeviceItem);
            }
            // The compare helpers return null only for a null item list, so these branches cover a
            // provider with no data. The other side's changes are returned without merging, and
            // the result is null when neither side has data. The as cast yields null whenever T is
            // not SyncOperatingMediaItem.
            if (changedOnSourceAfterCompare != null && changedOnTargetAfterCompare == null)
            {
                return changedOnSourceAfterCompare as IEnumerable<SyncCompareResultData<T>>;
            }
            else if (changedOnTargetAfterCompare != null && changedOnSourceAfterCompare == null)
            {
                return changedOnTargetAfterCompare as IEnumerable<SyncCompareResultData<T>>;
            }
            else if (changedOnTargetAfterCompare == null && changedOnSourceAfterCompare == null)
            {
                return null;
            }

            // Changes that SyncResultDataCompare also finds on the other side are conflicts, and
            // these two sequences hold the changes with no conflict. Both are deferred queries,
            // evaluated again each time they are enumerated.
            IEnumerable<SyncCompareResultData<SyncOperatingMediaItem>> onlyChangedOnSource = changedOnSourceAfterCompare.Except(changedOnTargetAfterCompare, new SyncResultDataCompare());
            IEnumerable<SyncCompareResultData<SyncOperatingMediaItem>> onlyChangedOnTarget = changedOnTargetAfterCompare.Except(changedOnSourceAfterCompare, new SyncResultDataCompare());
            if (SyncEngineHelper.Instance.IsCanceled) { return result; }

            // The user's priority chooses how conflicts are settled. A value other than the three
            // handled cases falls through to the null return at the end.
            SyncReminder reminder = SyncFacade.Instance.SyncSettingData.SyncMediaPriority;
            switch (reminder)
            {
                case SyncReminder.OverwriteSource:
                    {
                        // Target changes win: every target change is kept, while a source change
                        // is kept only where the target has none for the same item.
                        IEnumerable<SyncCompareResultData<SyncOperatingMediaItem>> tempResult = changedOnTargetAfterCompare.Union(onlyChangedOnSource);
                        return tempResult.Union(addedOnSource) as IEnumerable<SyncCompareResultData<T>>;
                    }
                case SyncReminder.OverwriteTarget:
                    {
                        // Source changes win: every source change is kept, while a target change
                        // is kept only where the source has none for the same item.
                        IEnumerable<SyncCompareResultData<SyncOperatingMediaItem>> tempResult = changedOnSourceAfterCompare.Union(onlyChangedOnTarget);
                        return tempResult.Union(addedOnSource) as IEnumerable<SyncCompareResultData<T>>;
                    }
                case SyncReminder.KeepTheNewerOne:
                    {
                        /////only local
                        var sourceOnlyChangedData = changedOnSourceAfterCompare.Except(onlyChangedOnSource, new SyncResultDataCompare()).ToList();
                        /////only remote
                        var targetOnlyChangedData = changedOnTargetAfterCompare.Except(onlyChangedOnTarget, new SyncResultDataCompare()).ToList();

                        // sourceOnlyChangedData and targetOnlyChangedData hold the conflicting
                        // entries, the items changed on both sides, because the one-sided changes
                        // were subtracted from each full list.
                        IEnumerable<SyncCompareResultData<SyncOperatingMediaItem>> tempChangedOnSource = sourceOnlyChangedData;
                        IEnumerable<SyncCompareResultData<SyncOperatingMediaItem>> tempChangedOnTarget = targetOnlyChangedData;

                        #region deleted item handle

                        //get the delete on source, but on target is added or modified item
                        foreach (var item in sourceOnlyChangedData)
                        {
                            // A source deletion beats a target edit of the same file, matched by
                            // FileName and MediaKind, by dropping that target entry.
                            // tempChangedOnTarget becomes a chain of deferred Except calls that
                            // runs only when enumerated.
                            if (item.ItemStatus == SyncItemStatus.Deleted)
                            {
                                var alsoChangedOnTarget = targetOnlyChangedData.Where(temp => temp.Data.FileName == item.Data.FileName
                                    && temp.Data.MediaKind == item.Data.MediaKind);
                                tempChangedOnTarget = tempChangedOnTarget.Except(alsoChangedOnTarget, new SyncResultDataCompare());
                            }
                        }

                        if (SyncEngineHelper.Instance.IsCanceled) { return result; }

                        //get the delete on target, but on source is added or modified item
                        foreach (var item in tempChangedOnTarget)
                        {
                            // This loop walks the already reduced target list. A surviving target
                            // deletion drops same-named source entries, so if both sides deleted a
                            // file, only the source deletion remains.
                            if (item.ItemStatus == SyncItemStatus.DeletedOnTarget)
                            {
                                var alsoChangedOnSource = sourceOnlyChangedData.Where(temp => temp.Data.FileName == item.Data.FileName && temp.Data.MediaKind == item.Data.MediaKind);
                                tempChangedOnSource = tempChangedOnSource.Except(alsoChangedOnSource, new SyncResultDataCompare());
                            }
                        }
                        #endregion

                        if (SyncEngineHelper.Instance.IsCanceled) { return result; }

                        var allChangedOnSource = tempChangedOnSource.ToList();
                        var allChangedOnTarget = tempChangedOnTarget.ToList();
                        // Deletions are passed through unchanged, and only the remaining edits on
                        // both sides go to GetNewerItems for a time comparison.
                        var deletedOnSource = allChangedOnSource.Where(item => item.ItemStatus == SyncItemStatus.Deleted).ToList();
                        var deletedOnTarget = allChangedOnTarget.Where(item => item.ItemStatus == SyncItemStatus.DeletedOnTarget).ToList();
                        var otherChangedOnSource = allChangedOnSource.Except(deletedOnSource, new SyncResultDataCompare()).ToList();
                        var otherChangedOnTarget = allChangedOnTarget.Except(deletedOnTarget, new SyncResultDataCompare()).ToList();
                        var newerItems = GetNewerItems(otherChangedOnSource, otherChangedOnTarget).ToList();
                        // Example: a file edited at 10:05 on the source and 10:03 on the target
                        // gives only its source entry from newerItems. That entry joins the
                        // one-sided changes, the surviving deletions and the items missing on the
                        // device. Union without a comparer uses the default equality of
                        // SyncCompareResultData.
                        return onlyChangedOnSource.Union(onlyChangedOnTarget)
                            .Union(newerItems)
                            .Union(deletedOnSource)
                            .Union(deletedOnTarget)
                            .Union(addedOnSource) as IEnumerable<SyncCompareResultData<T>>;
                    }
            }
            // Reached only for a priority value not handled by the switch.
            return null;
        }

        private static IEnumerable<SyncCompareResultData<SyncOperatingMediaItem>> GetNewerItems(IEnumerable<SyncCompareResultData<SyncOperatingMediaItem>> sourceItems, IEnumerable<SyncCompareResultData<SyncOperatingMediaItem>> targetItems)
        {
            // Each source item is paired with the target items of the same file, as
            // SyncResultDataCompare matches them. Ties go to the source (>=), while the target
            // side below needs strictly newer (>), so an equal-time pair yields only the source
            // item.
            var sameFile = new SyncResultDataCompare();
            var newerOnSource = (from sourceItem in sourceItems
                                 from targetItem in targetItems
                                 where sameFile.Equals(sourceItem, targetItem)
                                 select new { sourceItem = sourceItem, targetItem = targetItem })
                                .Where(d => d.sourceItem.Data.FileModificationTime.CompareTo(d.targetItem.Data.FileModificationTime) >= 0)
                                .Select(d => d.sourceItem);

            var newerOnTarget = (from targetItem in targetItems
                                 from sourceItem in sourceItems
                                 where sameFile.Equals(targetItem, sourceItem)
                                 select new { targetItem = targetItem, sourceItem = sourceItem })
                                .Where(d => d.targetItem.Data.FileModificationTime.CompareTo(d.sourceItem.Data.FileModificationTime) > 0)
                                .Select(d => d.targetItem);
            // A pair can match more than once in the joins above, and Union drops entries repeated
            // under the default equality.
            return newerOnSource.Union(newerOnTarget);
        }


        #endregion ISyncCompareStrategy Members

        #region Helper Methods

        /// <summary>
        /// Compares the current source items with the stored sync records for the sourceId/targetId
        /// pair. It reports New for items with no record, Deleted for records whose item is gone,
        /// and NewFKFile for items whose record matches on keys but has a different FileId. Returns
        /// null only for a null item list.
        /// </summary>
        public static IEnumerable<SyncCompareResultData<SyncOperatingMediaItem>> GetDifferentFilesOnLeft(IEnumerable<SyncOperatingMediaItem> items, long sourceId, long targetId,object deviceItem)
        {
            if (items == null)
                return null;

            IEnumerable<SyncFileItem> syncedItems = null;

            // The records are read inside the adapter's Invoke callback, and the loop below relies
            // on syncedItems having been set there.
            SyncMediaLibraryAdapter.Instance.Invoke(delegate(SyncMediaLibrary syncMediaLibrary)
            {
                syncedItems = Left.GetSyncedFiles(syncMediaLibrary.SyncEntities, sourceId, targetId)
                      .Select(item => new SyncFileItem(item)).ToList();
            });

            var tempSyncedItems = new List<SyncOperatingMediaItem>();
            foreach (var syncedItem in syncedItems)
            {
                var temp = new SyncOperatingMediaItem(syncedItem);
                temp.FKFile = syncedItem.FKFile;
                // A record without a target location is skipped, so it counts as neither synced
                // nor deleted. A matching current item is then reported as New below.
                if (string.IsNullOrEmpty(syncedItem.TargetLocation))
                {
                    Trace.TraceInformation(@"the location is null or empty, item's file name is: {0}, file Key is:{1}", syncedItem.FileName, syncedItem.FKFile);
                    continue;
                }
                temp.ResultFile = new Uri(syncedItem.TargetLocation);
                temp.FKSource = syncedItem.FKSource;
                temp.FKTarget = syncedItem.FKTarget;
                temp.FKList = syncedItem.FKList;
                tempSyncedItems.Add(temp);
            }

            IList<SyncCompareResultData<SyncOperatingMediaItem>> newOnSourceData = items.Except(tempSyncedItems, new SyncFileCompare())
                .Select(item => new SyncCompareResultData<SyncOperatingMediaItem> { Data = item, ItemStatus = SyncItemStatus.New })
                .ToList();

            // Example: a record and a current item that share FKFile, FKSource and FKTarget but
            // carry FileId 3 and 4 give one NewFKFile entry holding the current item.
            IList<SyncCompareResultData<SyncOperatingMediaItem>> changeData = (from storedItem in tempSyncedItems from currentItem in items where (storedItem.FKFile == currentItem.FKFile && storedItem.FKSource == currentItem.FKSource && storedItem.FKTarget == currentItem.FKTarget && storedItem.FileId != currentItem.FileId) select new { storedItem = storedItem, currentItem = currentItem }).Select(d => new SyncCompareResultData<SyncOperatingMediaItem>() { Data = d.currentItem, ItemStatus = SyncItemStatus.NewFKFile }).ToList();
            IList<SyncOperatingMediaItem> realDeletedItems = new List<SyncOperatingMediaItem>();

            // Records that SyncFileCompare no longer finds among the current items are the
            // candidate deletions.
            var deletedItem = tempSyncedItems.Except(items, new SyncFileCompare());

            foreach (var item in deletedItem)
            {
                SyncMediaLibraryAdapter.Instance.Invoke(delegate(SyncMediaLibrary syncMediaLibrary)
                {
                    // Each candidate is looked up again by location, name and keys inside its own
                    // Invoke call, and takes its FKFile from the returned row.
                    var dbItem = Right.GetItemByValue(syncMediaLibrary.SyncEntities, item.ResultFile.OriginalString, item.FileName, item.FKTarget, item.FKSource, item.FKList);
                    item.FKFile = dbItem.FKFile;

                    // The full device path of the copy is rebuilt from the stored location plus
                    // the row's file name and extension, replacing ResultFile, which held only the
                    // location.
                    string filePath = Path.Combine(item.ResultFile.OriginalString, dbItem.FileName + dbItem.Extension);
                    if (string.IsNullOrEmpty(filePath))
                    {
                        Trace.TraceInformation(@"the file path is null or empty, item's file name is: {0}, file Key is:{1}", item.FileName, item.FKFile);
                        return;
                    }
                    item.ResultFile = new Uri(filePath);

                    // The item is tied to the given device and marked deleted before it is
                    // reported with status Deleted.
                    item.Device = deviceItem as Nero.DeviceManagerLibrary.DeviceItem;
                    item.IsDeleted = true;
                    realDeletedItems.Add(item);
                });
            }
            IList<SyncCompareResultData<SyncOperatingMediaItem>> deletedOnSourceData =
                realDeletedItems.Select(item => new SyncCompareResultData<SyncOperatingMediaItem> { Data = item, ItemStatus = SyncItemStatus.Deleted })
                .ToList();
            return newOnSourceData.Union(deletedOnSourceData).Union(changeData);
        }

        /// <summary>
        /// Reports only target items whose size or modification time differs from the stored
        /// record, all with status ModifiedFile; new or removed target files are not reported.
        /// Returns null only for a null item list.
        /// </summary>
        public static IEnumerable<SyncCompareResultData<SyncOperatingMediaItem>> GetDifferentFilesOnRight(IEnumerable<SyncOperatingMediaItem> items, long sourceId, long targetId)
        {
            if (items == null)
                return null;

            IEnumerable<SyncFileItem> syncedItems = null;

            // The generic Invoke overload is used here, and its lambda both returns the records
            // and stores them in syncedItems, which the loop reads.
            SyncMediaLibraryAdapter.Instance.Invoke<IEnumerable<SyncFileItem>>(delegate(SyncMediaLibrary syncMediaLibrary)
            {
                return syncedItems = Right.GetSyncedFiles(syncMediaLibrary.SyncEntities, sourceId, targetId)
                      .Select(item => new SyncFileItem(item)).ToList();
            });

            var tempSyncedItems = new List<SyncOperatingMediaItem>();
            foreach (var syncedItem in syncedItems)
            {
                var temp = new SyncOperatingMediaItem(syncedItem);
                // Records without a target location are dropped, so they can never be matched as
                // modified.
                if (string.IsNullOrEmpty(syncedItem.TargetLocation))
                {
                    Trace.TraceInformation(@"the location is null or empty, item's file name is: {0}, file Key is:{1}", syncedItem.FileName, syncedItem.FKFile);
                    continue;
                }
                temp.ResultFile = new Uri(syncedItem.TargetLocation);
                temp.FKFile = syncedItem.FKFile;
                temp.FKSource = syncedItem.FKSource;
                temp.FKTarget = syncedItem.FKTarget;
                temp.FKList = syncedItem.FKList;
                tempSyncedItems.Add(temp);
            }

            // An item counts as changed on the target if its size differs or its modification time
            // differs by more than one second; ticks divided by 10,000,000 give whole seconds, so
            // a 1.5 s gap truncates to 1 and is ignored, while a 2.3 s gap gives 2 and is
            // reported. The current file (currentItem) is returned as ModifiedFile, with the stored
            // record's result file, the PC folder it is copied back to.
            IList<SyncCompareResultData<SyncOperatingMediaItem>> changeData = (from storedItem in tempSyncedItems from currentItem in items where (storedItem.FKFile == currentItem.FKFile && storedItem.FKSource == currentItem.FKSource && storedItem.FKTarget == currentItem.FKTarget && (storedItem.FileSize != currentItem.FileSize || Math.Abs((storedItem.FileModificationTime - currentItem.FileModificationTime).Ticks / TimeSpan.TicksPerSecond) > 1)) select new { storedItem = storedItem, currentItem = currentItem }).Select(d => { d.currentItem.ResultFile = d.storedItem.ResultFile; return new SyncCompareResultData<SyncOperatingMediaItem>() { Data = d.currentItem, ItemStatus = SyncItemStatus.ModifiedFile }; }).ToList();

            return changeData;
        }
        #endregion Helper Methods
    }
}
