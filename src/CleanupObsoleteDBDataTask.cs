/*
 * Removes orphaned sync-link rows for one device from the sync media library. Its single chunk
 * runs inside the library adapter's Invoke. It first deletes Right and Left rows for the device
 * whose FKFile is 0 and saves. It then compares the device's Left and Right row counts. Only when
 * they differ does it pair rows across both sides by value, delete the rows on each side that have
 * no partner, and save again.
 */
namespace DeviceSync
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using DeviceSync.SyncImpl;

    using Nero.Framework.SmmBasics;

    using Olymp.DeviceOperations;

    /// <summary>
    /// Implements the ListTask to cleanup Stalled and Obsolete DB Data.
    /// </summary>
    internal sealed class CleanupObsoleteDBDataTask : Task
    {
        #region Data Members
        /// <summary>
        /// Set once by the constructor; it is matched as FKSourceDrive on Right rows and as
        /// FKTargetDrive on Left rows.
        /// </summary>
        private long deviceKey;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the CleanupObsoleteDBDataTask class.
        /// </summary>
        /// <param name="deviceKey">The Device PKId</param>
        public CleanupObsoleteDBDataTask(long deviceKey)
            : base(TaskPriority.Lowest)
        {
            this.deviceKey = deviceKey;
        }
        #endregion

        #region Methods

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Suppressed as part of TFS Tracker User story-106.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", Justification = "Suppressed as part of TFS Tracker User story-106.")]
        protected override bool ProcessChunk()
        {
            SyncMediaLibraryAdapter.Instance.Invoke((SyncMediaLibrary syncMediaLibrary) =>
            {
                // Obsolete Right/Sync From Files return FKFile = 0
                var rightItems = syncMediaLibrary.SyncEntities.Right.Where(item => item.FKFile == 0 && item.FKSourceDrive == deviceKey).ToList();
                // ToList above runs the query once, so the loop deletes from a fixed list rather
                // than from the query being filtered.
                foreach (Right right in rightItems)
                {
                    Right.Delete(right);
                }

                // Obsolete Left/Sync To Files return FKFile = 0
                var leftItems = syncMediaLibrary.SyncEntities.Left.Where(item => item.FKFile == 0 && item.FKTargetDrive == deviceKey).ToList();
                foreach (Left left in leftItems)
                {
                    Left.Delete(left);
                }

                // This first save commits the FKFile = 0 deletions before the counts below are
                // taken.
                syncMediaLibrary.Save();

                long countLeftFiles = syncMediaLibrary.SyncEntities.Left.Where(item => item.FKTargetDrive == deviceKey).Count();
                long countRightFiles = syncMediaLibrary.SyncEntities.Right.Where(item => item.FKSourceDrive == deviceKey).Count();
                // Only a count mismatch triggers the pairwise check. For example, 5 Left rows
                // against 4 Right rows runs it, while 4 against 4 skips it even if the rows do not
                // pair up.
                if (countLeftFiles != countRightFiles) 
                {
                    var leftFiles = Left.GetSyncedFiles(syncMediaLibrary.SyncEntities, 0, deviceKey).Select(item => new SyncDBFile(item.FKSourceDrive, item.FKTargetDrive, item.FKFile)).ToList();
                    // Drives are swapped and FKSyncFrom stands in as the file. A Right row
                    // therefore equals a Left row when its target is the Left source, its source
                    // is the Left target, and FKSyncFrom equals the Left FKFile.
                    var rightFiles = Right.GetSyncedFiles(syncMediaLibrary.SyncEntities, deviceKey, 0).Select(item => new SyncDBFile(item.FKTargetDrive, item.FKSourceDrive, item.FKSyncFrom)).ToList();
                    
                    // Except yields distinct triples of the first list that have no equal triple
                    // in the second under FileCompare, so repeated triples are handled once.
                    var itemsNeedToRemoveFromLeft = leftFiles.Except(rightFiles, new FileCompare()).ToList();
                    var itemsNeedToRemoveFromRight = rightFiles.Except(leftFiles, new FileCompare()).ToList();

                    foreach (var removeItem in itemsNeedToRemoveFromLeft)
                    {
                        // The lookup matches on FKFile alone, so only the first such Left row of
                        // the device is deleted for each unmatched triple.
                        var found = syncMediaLibrary.SyncEntities.Left.Where(item => item.FKTargetDrive == deviceKey && item.FKFile == removeItem.FKFile).FirstOrDefault();
                        if (found != null)
                        {
                            Left.Delete(found);
                        }
                    }

                    foreach (var removeItem in itemsNeedToRemoveFromRight)
                    {
                        // FKSyncFrom is compared because the Right projection stored it as FKFile.
                        var found = syncMediaLibrary.SyncEntities.Right.Where(item => item.FKSourceDrive == deviceKey && item.FKSyncFrom == removeItem.FKFile).FirstOrDefault();
                        if (found != null)
                        {
                            Right.Delete(found);
                        }
                    }

                    // Commits the unmatched-row deletions; it is reached only when the counts
                    // differed.
                    syncMediaLibrary.Save();
                }
            });
            // Returns false after the single pass, whatever was deleted.
            return false;
        }

        #endregion

        #region Nested Class
        /// <summary>
        /// An immutable value triple used only for the set comparison above; it has no equality of
        /// its own and relies on FileCompare.
        /// </summary>
        private class SyncDBFile
        {
            #region Constructor
            public SyncDBFile(long sourceDriveId, long targetDriveId, long fileId)
            {
                FKSourceDrive = sourceDriveId;
                FKTargetDrive = targetDriveId;
                FKFile = fileId;
            }
            #endregion

            #region Properties
            public long FKSourceDrive
            {
                get;
                private set;
            }

            public long FKTargetDrive
            {
                get;
                private set;
            }

            public long FKFile
            {
                get;
                private set;
            }
            #endregion
        }

        /// <summary>
        /// Gives SyncDBFile value equality over all three keys, which Except needs to match
        /// separately built instances.
        /// </summary>
        private class FileCompare : IEqualityComparer<SyncDBFile>
        {
            public bool Equals(SyncDBFile x, SyncDBFile y)
            {
                //Check whether the compared objects reference the same data.
                if (Object.ReferenceEquals(x, y)) return true;

                //Check whether any of the compared objects is null.
                if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
                {
                    // A null is never equal to a non-null; two nulls were already equal through
                    // ReferenceEquals.
                    return false;
                }

                //Check whether the files' properties are equal.
                return x.FKFile == y.FKFile && x.FKSourceDrive == y.FKSourceDrive && x.FKTargetDrive == y.FKTargetDrive;
            }

            /// <summary>
            /// Equal triples give equal hashes, as Except requires. XOR ignores order, so (1, 2, 3)
            /// and (3, 2, 1) collide, but Equals still tells them apart.
            /// </summary>
            public int GetHashCode(SyncDBFile obj)
            {
                //Check whether the object is null
                if (Object.ReferenceEquals(obj, null)) return 0;

                //Get hash code for the FKFile field.
                int hashFKFile = obj.FKFile.GetHashCode();

                int hashSourceDrive = obj.FKSourceDrive.GetHashCode();

                int hashTargetDrive = obj.FKTargetDrive.GetHashCode();

                //Calculate the hash code for the file.
                return hashFKFile ^ hashSourceDrive ^ hashTargetDrive;
            }
        }
        #endregion
    }
}
