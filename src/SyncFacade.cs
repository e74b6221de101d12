#region using

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Objects;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using DesktopClientLib.Services;

using DeviceSync.MediaSync;
using DeviceSync.SyncImpl;

using Nero.DeviceManagerLibrary;
using Nero.Framework.MediaLibrary;
using Nero.MediaLibrary;
using Nero.Library.Helper;

using Olymp.DeviceOperations;
using Olymp.IndexingManager;

using SyncLibrary;
using SyncLibrary.Framework;

using Nero.Library.Diagnostics;
using Nero.Framework.Toolkit;
using System.Collections;
using Nero.Framework.SmmContracts.MediaLibrary;
using Olymp.Sdk.ViewModels;
using Nero.Framework.SmmBasics;

using File = Nero.Framework.MediaLibrary.File;
using ServiceHttpClient = DesktopClientLib.ServiceHttpClient;
using DeviceType = Nero.DeviceManagerLibrary.DeviceType;

#endregion

namespace DeviceSync
{
    /// <summary>
    /// All runs share this single instance's counters, buffers and wait handles, and Execute resets
    /// them at the start of each run.
    /// </summary>
    public sealed class SyncFacade : IDisposable, INotifyPropertyChanged
    {
        #region Nested Types

        /// <summary>
        /// Value snapshot of a library file plus sync keys. The File constructor copies the drive,
        /// folder, name, size, time, extension and kind when it runs. FKSource, FKTarget and FKList
        /// stay 0 unless TransactionFinishedUpdate sets them.
        /// </summary>
        private class SourceFileInfo
        {
            public SourceFileInfo()
            {
            }

            public SourceFileInfo(File file)
            {
                // Reads through file.Folder.Drive, so both Folder and its Drive must be non-null
                // when the snapshot is taken.
                DriveName = file.Folder.Drive.DriveName;
                FolderName = file.Folder.FolderName;
                FileSize = file.FileSize;
                FKFile = file.PKFile;
                FileName = file.FileName;
                FileModificationTime = file.FileModificationTime;
                Extension = file.Extension;
                MediaKindString = file.MediaKindString;
            }

            public long FKSource { get; set; }

            public long FKTarget { get; set; }

            public long FKFile { get; set; }

            public long FKList { get; set; }

            /// <summary>
            /// Folder part of a path up to and including its last separator; see
            /// TransactionFinishedUpdate for how it is cut.
            /// </summary>
            public String TargetFileLocation { get; set; }

            public String DriveName { get; set; }

            public String FolderName { get; set; }

            /// <summary>
            /// RemoveItemsFromPlaylist appends Extension to this to rebuild the file name on the
            /// device.
            /// </summary>
            public String FileName { get; set; }

            public long FileSize { get; set; }

            public DateTime FileModificationTime { get; set; }

            public String MediaKindString { get; set; }

            public String Extension { get; set; }
        }

        /// <summary>
        /// Buffers library changes that arrive while successedCount is still 0.
        /// SyncFacade_TransactionFinished replays them and ResetSyncFlags clears them. The file
        /// handlers fill and read them while holding lockObject.
        /// </summary>
        private class MediaFileCollection
        {
            private IList<SourceFileInfo> addedFiles = new List<SourceFileInfo>();
            private IList<SourceFileInfo> modifiedFiles = new List<SourceFileInfo>();
            private IList<SourceFileInfo> deletedFiles = new List<SourceFileInfo>();

            public IList<SourceFileInfo> AddedFiles
            {
                get { return addedFiles; }
            }

            public IList<SourceFileInfo> ModifiedFiles
            {
                get { return modifiedFiles; }
            }

            public IList<SourceFileInfo> DeletedFiles
            {
                get { return deletedFiles; }
            }

            /// <summary>
            /// Empties the three lists in place and keeps the list instances. Work already queued
            /// from them received ToList copies, so it is unaffected.
            /// </summary>
            public void Clear()
            {
                if (addedFiles != null)
                {
                    addedFiles.Clear();
                }
                if (modifiedFiles != null)
                {
                    modifiedFiles.Clear();
                }
                if (deletedFiles != null)
                {
                    deletedFiles.Clear();
                }
            }
        }

        #endregion Nested Types

        #region Fields

        /// <summary>
        /// Database updates and deletions counted since the transaction finished. When it reaches
        /// successedCount, ResetSyncFlags runs. Increments happen under lockUpdate.
        /// </summary>
        private long updatedInDBCount;
        /// <summary>
        /// Successful items of valid media kind in the finished sync transaction. It is 0 both
        /// before the transaction finishes and after a run without successes, and while it is 0 the
        /// file handlers buffer changes instead of writing them.
        /// </summary>
        private long successedCount;
        private MediaFileCollection deviceMediaFileCollection = new MediaFileCollection();
        private MediaFileCollection localMediaFileCollection = new MediaFileCollection();
        /// <summary>
        /// lockObject guards successedCount and the two buffers, and lockUpdate guards increments
        /// of updatedInDBCount. Both are static, while the fields they guard belong to the single
        /// instance.
        /// </summary>
        private static readonly object lockObject = new object();
        private static readonly object lockUpdate = new object();
        /// <summary>
        /// A modified file is written to the sync database only if its ChangedProperties include at
        /// least one of these names.
        /// </summary>
        private String[] careFileProperties = new string[] { "FileSize", "FileName", "FileModificationTime", "Extension", "MediaKindString", "FKFolder" };

        /// <summary>
        /// Maps a local playlist name to its key. Each GetPlaylistNamesOnPC call clears and
        /// rebuilds it, and UpdatePlaylistOnDevice reads it right after.
        /// </summary>
        private static Dictionary<string, long> playlistDictionaryOnSource = new Dictionary<string, long>();
        /// <summary>
        /// Static field initializers run before the static constructor body, so this instance
        /// exists before the factories are assigned; its constructor uses none of them.
        /// </summary>
        private static readonly SyncFacade instance = new SyncFacade();

        private bool isBusy;
        private SyncMode outlookMode;
        private SyncMode outlookExpressMode;
        private int failItemsCount;
        private bool isSyncFinished;
        /// <summary>
        /// Engine data entries that have not yet reported their total. OnSyncCategoryCountChanged
        /// counts it down, and both completion checks require it to be 0.
        /// </summary>
        private int syncCategoryCount;
        private int successItemsCount;
        private int totalSyncItemCount;
        private int runCompletedItemCount;
        private SyncSettingData syncSettingData;
        /// <summary>
        /// Execute sets this to true. While it is false, OnSyncItemWorking never prompts.
        /// </summary>
        private bool isDeleteConfirm;
        private int currentItemProcessProgress;
        private string currentItemName;
        /// <summary>
        /// The delete prompt is shown at most once per run, and isIgnoreDeleteItem keeps the
        /// negated answer for every later delete.
        /// </summary>
        private bool hasConfirmed;
        private bool isIgnoreDeleteItem;
        /// <summary>
        /// Number of engine data entries. TotalSyncItemCount is announced only once
        /// totalCountChangeTime reaches this number.
        /// </summary>
        private int totalEngineDataCount;
        private int totalCountChangeTime;
        /// <summary>
        /// External playlist tasks queued by StartSyncExternalPlaylists. The first count report
        /// adds them to the item total and sets this back to 0.
        /// </summary>
        private int totalTaskCount;
        /// <summary>
        /// Maps a playlist item to the device file URI chosen for it. Only items for which a task
        /// was queued get an entry, and UpdatePlaylistsOnDevice reads it after the sync.
        /// </summary>
        private IDictionary<IPlaylistItem, Uri> itemToTargetUri;
        private bool isIndeterminate = true;
        private object syncRoot = new object();
        private IList<SyncEngineData> syncEngineDataList = new List<SyncEngineData>();
        /// <summary>
        /// Result args of every item that did not succeed, exposed through Messages.
        /// </summary>
        private IList<SyncItemRunCompletedEventArgs> messages = new List<SyncItemRunCompletedEventArgs>();
        /// <summary>
        /// URIs of items reported as Skipped. They are passed to UpdatePlaylistItemsOnDevice so
        /// they still count as wanted playlist entries.
        /// </summary>
        private IList<Uri> skippedFiles = new List<Uri>();
        /// <summary>
        /// ConfirmDeleteOnDispatcher sets this after DeleteConfirm returns, which releases the
        /// engine thread waiting in it.
        /// </summary>
        private ManualResetEvent deleteConfirmEvent = new ManualResetEvent(false);
        /// <summary>
        /// ResetSyncFlags sets this, or Cleanup itself when there is no media task. Cleanup waits
        /// on it and then resets it for the next run.
        /// </summary>
        private ManualResetEvent syncRowsUpdatedEvent = new ManualResetEvent(false);

        #endregion Fields

        /// <summary>
        /// SyncFacade_TransactionFinished is attached to this on transaction start and removed once
        /// the transaction finishes. Raising it replays the buffered file changes.
        /// </summary>
        private event EventHandler<EventArgs> TransactionFinished;

        /// <summary>
        /// The event starts with an empty handler that subscribers cannot remove, so
        /// ReportPropertyChanged raises it without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        #region Constructors

        /// <summary>
        /// Installs the default service locator and factories. The three factory properties are
        /// public and settable, so they can be replaced before Execute.
        /// </summary>
        static SyncFacade()
        {
            Nero.Library.Diagnostics.Trace.SetMark(typeof(SyncFacade).FullName + " (.cctor)");
            SyncEngineHelper.Instance.ServiceLocator = new OlympSyncServiceLocator();
            DataServiceFactory = new DefaultSyncSettingDataServiceFactory();
            SyncFacadeMediaHelperFactory = new SyncFacadeMediaHelperFactory();
            SyncUPSyncFacadeMediaHelperFactory = new SyncUPSyncFacadeMediaHelperFactory();
        }

        /// <summary>
        /// Private, so Instance is the only way to reach the facade.
        /// </summary>
        private SyncFacade()
        {
            Nero.Library.Diagnostics.Trace.SetMark(GetType().FullName + " (.ctor)");
        }

        #endregion Constructors

        #region Properties

        public static SyncFacade Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                ReportPropertyChanged("IsBusy");
            }
        }

        public IList<SyncItemRunCompletedEventArgs> Messages
        {
            get { return messages; }
        }

        public int HandledItemCount
        {
            get { return runCompletedItemCount; }
            set
            {
                runCompletedItemCount = value;
                ReportPropertyChanged("HandledItemCount");
            }
        }

        public int TotalSyncItemCount
        {
            get { return totalSyncItemCount; }
            set
            {
                totalSyncItemCount = value;
                ReportPropertyChanged("TotalSyncItemCount");
            }
        }

        /// <summary>
        /// Unlike the other notifying properties, it raises PropertyChanged only when the value
        /// actually changes.
        /// </summary>
        public bool IsSyncFinished
        {
            get { return isSyncFinished; }
            set
            {
                if (value != isSyncFinished)
                {
                    isSyncFinished = value;
                    ReportPropertyChanged("IsSyncFinished");
                }
            }
        }

        public Uri SyncUPFolderUri { get; set; }

        public bool IsIndeterminate
        {
            get { return isIndeterminate; }
            set
            {
                isIndeterminate = value;
                ReportPropertyChanged("IsIndeterminate");
            }
        }

        /// <summary>
        /// Raises no notification. OnItemRunCompleted increments it through Interlocked.
        /// </summary>
        public int SuccessItemsCount
        {
            get { return successItemsCount; }
            set { successItemsCount = value; }
        }

        /// <summary>
        /// Raises no notification. Besides failed and skipped items, it absorbs the unhandled
        /// remainder in CleanErrorHandlerDelegate and is set to 1 on an interrupt.
        /// </summary>
        public int FailItemsCount
        {
            get { return failItemsCount; }
            set { failItemsCount = value; }
        }

        /// <summary>
        /// Returns a new empty list on every read. The accounts Execute uses come from
        /// SyncSettingData.AccountList.
        /// </summary>
        public static IList<string> AccountList
        {
            get { return new List<string>(); }
        }

        public int CurrentItemProcessProgress
        {
            get { return currentItemProcessProgress; }
            set
            {
                currentItemProcessProgress = value;
                ReportPropertyChanged("CurrentItemProcessProgress");
            }
        }

        public string CurrentItemName
        {
            get { return currentItemName; }
            set
            {
                currentItemName = value;
                ReportPropertyChanged("CurrentItemName");
            }
        }

        public static ISyncSettingDataServiceFactory DataServiceFactory { get; set; }

        public static ISyncFacadeMediaHelperFactory SyncFacadeMediaHelperFactory { get; set; }

        public static ISyncFacadeMediaHelperFactory SyncUPSyncFacadeMediaHelperFactory { get; set; }

        /// <summary>
        /// Computed on each read. It builds a data service and checks the last sync date, giving
        /// Incremental or Full.
        /// </summary>
        public SyncMode SyncMode
        {
            get { return GetSyncMode(); }
        }

        /// <summary>
        /// Computed on each read: Merge once a last sync date exists, otherwise Overwrite.
        /// </summary>
        public SyncMode SyncOutlookMode
        {
            get { return GetSyncOutlookMode(); }
        }

        public SyncMode SyncOutlookExpressMode
        {
            get { return GetSyncOutlookExpressMode(); }
        }

        /// <summary>
        /// Called on the UI dispatcher with deleteConfirmEvent, and a true result lets deletes
        /// proceed. It must be set whenever the engine can report a delete.
        /// </summary>
        public Func<ManualResetEvent, bool> DeleteConfirm { get; set; }

        /// <summary>
        /// Execute copies this to the media engine data. StartSyncExternalPlaylists reads it back
        /// from there, and null there means every item is accepted.
        /// </summary>
        public Func<object, bool> ItemTransferConfirm { get; set; }

        public SyncEngineData EngineData { get; set; }

        /// <summary>
        /// Execute sets this on the worker thread. Most methods dereference it and its
        /// CurrentVolumeInfo directly, so they require a run to have started.
        /// </summary>
        internal DeviceItem DeviceItem { get; set; }

        internal SyncSettingData SyncSettingData
        {
            get { return syncSettingData; }
            set { syncSettingData = value; }
        }

        /// <summary>
        /// Set in Execute before StartSyncExternalPlaylists and read again by
        /// UpdatePlaylistsOnDevice when the run completes.
        /// </summary>
        private IEnumerable<IPlaylistViewModel> CheckedPlaylists { get; set; }

        private IEnumerable<IPlaylistViewModel> UncheckedPlaylists { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Queues a CleanupObsoleteDBDataTask for the current drive on the local library's
        /// scheduler, only in device modes 4 and 5. Without a device or volume info it does
        /// nothing.
        /// </summary>
        private void CleanupObsoleteDBData()
        {
            if (DeviceItem == null ||
                DeviceItem.CurrentVolumeInfo == null)
            {
                return;
            }

            if (DeviceItem.SyncMode == 4 ||
                DeviceItem.SyncMode == 5)
            {
                CleanupObsoleteDBDataTask cleanupObsoleteDBDataTask = new CleanupObsoleteDBDataTask(
                    DeviceItem.CurrentVolumeInfo.PKDrive);
                MediaLibraries.LocalLibrary.TaskScheduler.Add(cleanupObsoleteDBDataTask);
            }
        }

        private void ResetSyncFlags()
        {
            // Detaches the file handlers first, so no late library event adds to the counters
            // after they are zeroed. Setting syncRowsUpdatedEvent last releases a Cleanup waiting for
            // the database.
            MediaLibraries.DeviceLibrary.FilesChanged -= DeviceFilesChanged;
            MediaLibraries.LocalLibrary.FilesChanged -= PCFilesChanged;

            CleanupObsoleteDBData();
            // Modes 4 and 5 also queue an UpdateDevicePlaylistTask with the selected playlist
            // keys, after the cleanup task.
            if (DeviceItem.SyncMode == 4 ||
                DeviceItem.SyncMode == 5)
            {
                UpdateDevicePlaylistTask task = new UpdateDevicePlaylistTask(DeviceItem, this.SyncSettingData.PlaylistIdList);
                MediaLibraries.LocalLibrary.TaskScheduler.Add(task);
            }

            // Buffers and counters go back to 0, so the next transaction's threshold check starts
            // fresh.
            deviceMediaFileCollection.Clear();
            localMediaFileCollection.Clear();
            updatedInDBCount = 0;
            successedCount = 0;
            IsBusy = false;
            HasMediaTask = false;
            syncRowsUpdatedEvent.Set();
        }

        /// <summary>
        /// Reacts only to the Sync transaction. On Started it arms media tracking for modes 4 and
        /// 5. On Finished it writes sync rows for the finished items, sets successedCount and then
        /// either replays buffered changes or resets at once.
        /// </summary>
        private void SyncFacade_TransactionChanged(object sender, TransactionEventArgs e)
        {
            if (e.Reason == TransactionChangedReason.Finished && e.OperationType == OperationType.Sync)
            {
                if (DeviceItem.SyncMode == 5 ||
                    DeviceItem.SyncMode == 4)
                {
                    // Failed, deleted and invalid-kind items are left out of the database write.
                    // successedCount below filters only on success and kind, so it counts deleted
                    // items too.
                    IEnumerable<SyncOperatingMediaItem> transactionFinishedFiles =
                        e.FinishedItems
                        .OfType<SyncOperatingMediaItem>()
                        .Where((SyncOperatingMediaItem item) =>
                            {
                                return item.IsSuccess && item.MediaKind != MediaKind.InvalidKind &&
                                    !item.IsDeleted;
                            });
                    TransactionFinishedUpdate(transactionFinishedFiles);

                    // Assigned under lockObject, which the file handlers also take. A change is
                    // therefore either buffered before this point or processed directly after it.
                    lock (lockObject)
                    {
                        successedCount = e.FinishedItems.Where(
                            item => item.IsSuccess && item.MediaKind != MediaKind.InvalidKind).Count();
                    }

                    // Raising TransactionFinished replays the file changes buffered while
                    // successedCount was 0. With no successes, nothing will ever reach the target
                    // count. So the flags are reset here instead: the file handlers are detached
                    // and a Cleanup that waits for the database is released.
                    if (successedCount > 0 && TransactionFinished != null)
                    {
                        TransactionFinished(this, null);
                    }

                    if (successedCount == 0)
                    {
                        ResetSyncFlags();
                    }

                    // Detached here so a later Finished does not replay through it again; the next
                    // Started re-attaches it.
                    TransactionFinished -= SyncFacade_TransactionFinished;
                }
                else
                {
                    // Other modes do no database tracking, so the flags reset at once, which also
                    // releases Cleanup.
                    ResetSyncFlags();
                }

                // The handler detaches itself after the first finished Sync transaction, and
                // Execute subscribes it again for the next run.
                SyncEngineHelper.Instance.IsMediaFinished = true;
                DeviceTaskManager.Instance.Transactions[OperationType.Sync].TransactionChanged
                    -= SyncFacade_TransactionChanged;
            }
            if (e.Reason == TransactionChangedReason.Started && e.OperationType == OperationType.Sync)
            {
                if (DeviceItem.SyncMode == 5 ||
                    DeviceItem.SyncMode == 4)
                {
                    // HasMediaTask makes Cleanup wait on syncRowsUpdatedEvent until ResetSyncFlags
                    // runs.
                    HasMediaTask = true;

                    // The library handlers are attached only from transaction start, so changes
                    // made before it are not tracked.
                    MediaLibraries.DeviceLibrary.FilesChanged += DeviceFilesChanged;
                    MediaLibraries.LocalLibrary.FilesChanged += PCFilesChanged;

                    TransactionFinished += SyncFacade_TransactionFinished;
                }
            }
        }

        /// <summary>
        /// Takes deleted device files out of the device playlists whose names match the selected
        /// local playlists. Cloud devices and devices without a service client are skipped.
        /// </summary>
        private void RemoveItemsFromPlaylist(IList<SourceFileInfo> deletedFiles)
        {
            if (DeviceItem.IsCloudDevice)
            {
                return;
            }
            ServiceHttpClient.ServiceClient serviceClient = DeviceItem.DeviceUrl.GetServiceClient();
            if (serviceClient == null)
            {
                return;
            }
            IList<string> playlistNames = new List<string>();
            IList<string> deleteFiles = new List<string>();
            foreach (var item in deletedFiles)
            {
                // Each device path is the external storage directory plus '/', the unescaped
                // folder, the name and the extension. For storage '/sdcard', folder 'Music%20A/',
                // name 'song' and extension '.mp3' this gives '/sdcard/Music A/song.mp3'. The
                // environment query is repeated for every file.
                string externalStoragePath = FileService.getEnvironmentInfo(serviceClient).externalStorageDirectory + Path.AltDirectorySeparatorChar;
                string path = externalStoragePath + Uri.UnescapeDataString(item.FolderName);
                string file = path + item.FileName;
                file = file + item.Extension;
                deleteFiles.Add(file);
            }
            // Fills playlistNames from the selected local playlist keys and rebuilds
            // playlistDictionaryOnSource.
            GetPlaylistNamesOnPC(playlistNames, this.SyncSettingData.PlaylistIdList);

            foreach (var item in playlistNames)
            {
                // Device playlists are matched to local ones by name alone, and a name with no
                // device playlist (-1) is skipped.
                long playListId = GetPlaylistIdFromDeviceByName(DeviceItem, item);
                if (playListId != -1)
                {
                    var audiosFromPlaylist = MediaService.getAudios(serviceClient, playListId);
                    if (audiosFromPlaylist != null && audiosFromPlaylist.item != null)
                    {
                        foreach (var audio in audiosFromPlaylist.item)
                        {
                            // List.Contains uses ordinal string equality, so the rebuilt path must
                            // match the device's data path exactly, including case.
                            if (deleteFiles.Contains(audio.data))
                            {
                                MediaService.removeAudioFromPlaylist(serviceClient, audio.id.Value, playListId, true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replays the changes buffered in both collections while successedCount was 0, all under
        /// lockObject. Adds and modifications are handed to pool work items as ToList copies.
        /// Buffered modifications are replayed without the careFileProperties filter that the live
        /// handlers apply.
        /// </summary>
        private void SyncFacade_TransactionFinished(object sender, EventArgs e)
        {
            lock (lockObject)
            {
                if (deviceMediaFileCollection.AddedFiles.Any())
                {
                    List<SourceFileInfo> addedFiles = deviceMediaFileCollection.AddedFiles.ToList();
                    CustomThreadPool.QueueUserWorkItem(() => FileChangedUpdate(addedFiles, false));
                }

                if (deviceMediaFileCollection.ModifiedFiles.Any())
                {
                    List<SourceFileInfo> modifiedFiles = deviceMediaFileCollection.ModifiedFiles.ToList();
                    CustomThreadPool.QueueUserWorkItem(() => FileModified(modifiedFiles, false));
                }

                if (deviceMediaFileCollection.DeletedFiles.Any())
                {
                    // Deletions are not written to the database; each one counts as one update
                    // toward successedCount.
                    lock (lockUpdate)
                    {
                        updatedInDBCount += deviceMediaFileCollection.DeletedFiles.Count();
                    }
                    if (deviceMediaFileCollection.DeletedFiles.Any())
                    {
                        // In modes 4 and 5, deleted device files are also removed from the
                        // selected playlists on the device, except on a MediaHubDevice.
                        if (DeviceItem.SyncMode == 4 ||
                            DeviceItem.SyncMode == 5)
                        {
                            if (DeviceItem.DeviceType != DeviceType.MediaHubDevice)
                            {
                                RemoveItemsFromPlaylist(deviceMediaFileCollection.DeletedFiles);
                            }
                        }
                    }

                    // Checked after deletions only; the queued add and modify work runs the same
                    // check when it finishes. Example: successedCount 5, two buffered deletions
                    // and three buffered adds. Here updatedInDBCount becomes 2, and the queued
                    // FileChangedUpdate raises it to 5 and resets.
                    if (successedCount != 0 && updatedInDBCount >= successedCount)
                    {
                        ResetSyncFlags();
                    }
                }
                if (localMediaFileCollection.AddedFiles.Any())
                {
                    List<SourceFileInfo> addedFiles = localMediaFileCollection.AddedFiles.ToList();
                    CustomThreadPool.QueueUserWorkItem(() => FileChangedUpdate(addedFiles, true));
                }

                if (localMediaFileCollection.ModifiedFiles.Any())
                {
                    List<SourceFileInfo> modifiedFiles = localMediaFileCollection.ModifiedFiles.ToList();
                    CustomThreadPool.QueueUserWorkItem(() => FileModified(modifiedFiles, true));
                }

                if (localMediaFileCollection.DeletedFiles.Any())
                {
                    lock (lockUpdate)
                    {
                        updatedInDBCount += localMediaFileCollection.DeletedFiles.Count();
                    }

                    if (successedCount != 0 && updatedInDBCount >= successedCount)
                    {
                        ResetSyncFlags();
                    }
                }
            }
        }

        /// <summary>
        /// Writes one sync row per successful item and saves them together, then refreshes those
        /// rows from the libraries through UpdateSyncFile. An item whose ResultFile is a file URI
        /// gets a Left row under key false; any other item gets a Right row under key true. Each
        /// lookup passes FKTarget and then FKSource, and the row's source drive is set from
        /// FKTarget and its target drive from FKSource, in the same order.
        /// </summary>
        internal static void TransactionFinishedUpdate(
            IEnumerable<SyncOperatingMediaItem> finishedItems)
        {
            Dictionary<bool, IList<SourceFileInfo>> fileKeyDictionary = new Dictionary<bool, IList<SourceFileInfo>>();

            SyncMediaLibraryAdapter.Instance.Invoke(syncMediaLibrary =>
            {

                foreach (SyncOperatingMediaItem successItem in finishedItems.Where(item => item.IsSuccess))
                {
                    if (successItem.ResultFile.IsFile)
                    {
                        string resultFile = successItem.ResultFile.LocalPath;
                        // Example: in 'C:\Music\a.mp3' the last '\' is at index 8, so Remove(9)
                        // leaves 'C:\Music\'. With no separator, LastIndexOf gives -1 and
                        // Remove(0) leaves an empty string.
                        int lastIndex = resultFile.LastIndexOf(Path.DirectorySeparatorChar);
                        string fileLocation = resultFile.Remove(lastIndex + 1);

                        Left sourceLeft = Left.GetItemByValue(syncMediaLibrary.SyncEntities, fileLocation,
                            successItem.FileName, successItem.FKTarget, successItem.FKSource, successItem.FKList);

                        sourceLeft.FKSourceDrive = successItem.FKTarget;
                        sourceLeft.FKTargetDrive = successItem.FKSource;
                        sourceLeft.FKSyncFrom = successItem.FKFile;
                        sourceLeft.FKList = successItem.FKList;

                        // Here the target URI is cut at '/' and the result path at the platform
                        // separator; the Right branch below uses the opposite pairing.
                        int targetLastIndex = successItem.Uri.OriginalString.LastIndexOf(Path.AltDirectorySeparatorChar);
                        string targetFileLocation = successItem.Uri.OriginalString.Remove(targetLastIndex + 1);
                        sourceLeft.TargetFileLocation = targetFileLocation;

                        // Keys are created lazily, so a key exists only if at least one item took
                        // that branch.
                        if (!fileKeyDictionary.ContainsKey(false))
                        {
                            fileKeyDictionary.Add(false, new List<SourceFileInfo>());
                        }

                        SourceFileInfo fileItem = new SourceFileInfo()
                        {
                            FKSource = successItem.FKSource,
                            FKTarget = successItem.FKTarget,
                            FKFile = successItem.FKFile,
                            FKList = successItem.FKList,
                            TargetFileLocation = fileLocation
                        };
                        // The snapshot carries the result folder as TargetFileLocation, and
                        // RealUpdateSyncFile writes that value to the row it updates.
                        fileKeyDictionary[false].Add(fileItem);
                    }
                    else
                    {
                        int lastIndex = successItem.ResultFile.OriginalString.LastIndexOf(Path.AltDirectorySeparatorChar);
                        string fileLocation = successItem.ResultFile.OriginalString.Remove(lastIndex + 1);

                        Right sourceRight = Right.GetItemByValue(
                            syncMediaLibrary.SyncEntities, fileLocation,
                            successItem.FileName, successItem.FKTarget, successItem.FKSource, successItem.FKList);

                        sourceRight.FKSourceDrive = successItem.FKTarget;
                        sourceRight.FKTargetDrive = successItem.FKSource;
                        sourceRight.FKSyncFrom = successItem.FKFile;
                        sourceRight.FKList = successItem.FKList;
                        // Right rows also record the extension, taken from the result path.
                        sourceRight.Extension = Path.GetExtension(successItem.ResultFile.OriginalString);

                        string originalUri = successItem.Uri.OriginalString;
                        int targetLastIndex = originalUri.LastIndexOf(Path.DirectorySeparatorChar);
                        string targetFileLocation = originalUri.Remove(targetLastIndex + 1);
                        sourceRight.TargetFileLocation = targetFileLocation;

                        if (!fileKeyDictionary.ContainsKey(true))
                        {
                            fileKeyDictionary.Add(true, new List<SourceFileInfo>());
                        }

                        SourceFileInfo fileItem = new SourceFileInfo()
                        {
                            FKSource = successItem.FKSource,
                            FKTarget = successItem.FKTarget,
                            FKFile = successItem.FKFile,
                            FKList = successItem.FKList,
                            TargetFileLocation = fileLocation
                        };
                        fileKeyDictionary[true].Add(fileItem);
                    }
                }

                syncMediaLibrary.Save();
            });

            UpdateSyncFile(fileKeyDictionary);
        }


        /// <summary>
        /// Key true sends its snapshots to the local library as Left rows, and key false sends them
        /// to the device library as Right rows. Empty lists are skipped.
        /// </summary>
        private static void UpdateSyncFile(Dictionary<bool, IList<SourceFileInfo>> dictionary)
        {
            if (dictionary == null)
            {
                return;
            }
            bool sourceFileIsLocal;
            LibraryAdapter libraryAdapter;
            foreach (var item in dictionary.Keys)
            {
                sourceFileIsLocal = item;
                if (dictionary.ContainsKey(item) && dictionary[item].Count > 0)
                {
                    libraryAdapter = sourceFileIsLocal ? MediaLibraries.LocalLibrary : MediaLibraries.DeviceLibrary;
                    UpdateSyncFilesFromLibrary(dictionary[item], libraryAdapter, sourceFileIsLocal);
                }
            }
        }

        /// <summary>
        /// Refreshes each snapshot from the library File whose PKFile equals its FKFile, then
        /// writes it. A snapshot whose file is not in the library is skipped without a write, and
        /// each write saves on its own.
        /// </summary>
        private static void UpdateSyncFilesFromLibrary(
            IList<SourceFileInfo> sourceFiles, LibraryAdapter libraryAdapter, bool isLeft)
        {
            libraryAdapter.Invoke(mediaLibrary =>
            {
                foreach (SourceFileInfo source in sourceFiles)
                {
                    File file = mediaLibrary.Entities.File.FirstOrDefault(
                        f => f.PKFile == source.FKFile);
                    if (file != null)
                    {
                        source.DriveName = file.Folder.Drive.DriveName;
                        source.FileName = file.FileName;
                        source.FolderName = file.Folder.FolderName;
                        source.FileSize = file.FileSize;
                        source.FileModificationTime = file.FileModificationTime;
                        source.Extension = file.Extension;
                        source.MediaKindString = file.MediaKindString;

                        // The same snapshot supplies both the keys and the file data.
                        RealUpdateSyncFile(source, source, isLeft);

                    }
                }
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Fetches, through GetItemByValue, the row keyed by drive name plus folder, file name,
        /// FKSource, FKTarget and FKList. It then copies the keys and file data onto the row and
        /// saves. Example: DriveName 'C:\' and FolderName 'Music\' give the location 'C:\Music\'.
        /// </summary>
        private static void RealUpdateSyncFile(SourceFileInfo fileSource, SourceFileInfo item, bool isLeft)
        {
            SyncMediaLibraryAdapter.Instance.Invoke(syncMediaLibrary =>
            {
                string folderString = item.DriveName + item.FolderName;
                if (isLeft)
                {
                    Left left = Left.GetItemByValue(syncMediaLibrary.SyncEntities, folderString,
                        item.FileName, fileSource.FKSource, fileSource.FKTarget, fileSource.FKList);

                    left.FKSourceDrive = fileSource.FKSource;
                    left.FKTargetDrive = fileSource.FKTarget;
                    left.FKFile = fileSource.FKFile;
                    left.FKList = fileSource.FKList;
                    left.TargetFileLocation = fileSource.TargetFileLocation;
                    left.FileSize = item.FileSize;
                    left.LastModify = item.FileModificationTime;
                    left.MediaKindString = item.MediaKindString;
                    left.Extension = item.Extension;
                }
                else
                {
                    Right right = Right.GetItemByValue(syncMediaLibrary.SyncEntities, folderString,
                        item.FileName, fileSource.FKSource, fileSource.FKTarget, item.FKList);
                    right.FKSourceDrive = fileSource.FKSource;
                    right.FKTargetDrive = fileSource.FKTarget;
                    right.FKFile = fileSource.FKFile;
                    right.FKList = fileSource.FKList;
                    right.TargetFileLocation = fileSource.TargetFileLocation;
                    right.FileSize = item.FileSize;
                    right.LastModify = item.FileModificationTime;
                    right.MediaKindString = item.MediaKindString;
                    right.Extension = item.Extension;

                }
                syncMediaLibrary.Save();
            });
        }

        /// <summary>
        /// Writes added library files into the sync database. With isLeft true (local files) it
        /// uses Left rows keyed (0, deviceKey); with isLeft false (device files) it uses Right rows
        /// keyed (deviceKey, 0). Each written file adds one to updatedInDBCount. After the single
        /// Save, the threshold check may reset the flags.
        /// </summary>
        private void FileChangedUpdate(List<SourceFileInfo> files, bool isLeft)
        {
            long deviceKey = DeviceItem.CurrentVolumeInfo.PKDrive;
            SyncMediaLibraryAdapter.Instance.Invoke(syncMediaLibrary =>
            {

                foreach (SourceFileInfo file in files)
                {
                    string fileLocation = file.DriveName + file.FolderName;

                    if (isLeft)
                    {
                        Left left = null;
                        // Once successedCount is set, only files that already have a row are
                        // written. A file without a row is skipped and not counted.
                        if (successedCount > 0)
                        {
                            left = Left.TryGetItemByValue(syncMediaLibrary.SyncEntities,
                                fileLocation, file.FileName, 0, deviceKey);
                            if (left == null)
                            {
                                continue;
                            }
                        }

                        // The row is fetched again with FKList for the write itself. While
                        // successedCount is 0, this is the only lookup.
                        left = Left.GetItemByValue(syncMediaLibrary.SyncEntities, fileLocation,
                            file.FileName, 0, deviceKey, file.FKList);

                        left.FKFile = file.FKFile;
                        left.FileSize = file.FileSize;
                        left.LastModify = file.FileModificationTime;
                        left.MediaKindString = file.MediaKindString;
                        left.Extension = file.Extension;

                        lock (lockUpdate)
                        {
                            updatedInDBCount += 1;
                        }
                    }
                    else
                    {
                        Right right = null;
                        if (successedCount > 0)
                        {
                            right = Right.TryGetItemByValue(syncMediaLibrary.SyncEntities,
                                fileLocation, file.FileName, deviceKey, 0);
                            if (right == null)
                            {
                                continue;
                            }
                        }

                        right = Right.GetItemByValue(syncMediaLibrary.SyncEntities, fileLocation,
                            file.FileName, deviceKey, 0, file.FKList);
                        right.FKFile = file.FKFile;
                        right.FileSize = file.FileSize;
                        right.LastModify = file.FileModificationTime;
                        right.MediaKindString = file.MediaKindString;
                        right.Extension = file.Extension;
                        lock (lockUpdate)
                        {
                            updatedInDBCount += 1;
                        }
                    }
                }

                syncMediaLibrary.Save();
            });

            // Example: successedCount 4 and updatedInDBCount 1 from a deletion. Writing three
            // files here makes it 4, so ResetSyncFlags runs and releases Cleanup.
            if (successedCount != 0 && updatedInDBCount >= successedCount)
            {
                ResetSyncFlags();
            }
        }

        /// <summary>
        /// Updates only rows that already exist and never creates one. Each updated row is counted
        /// before its fields are copied, and files without a row are neither written nor counted.
        /// </summary>
        private void FileModified(List<SourceFileInfo> files, bool isLeft)
        {
            long deviceKey = DeviceItem.CurrentVolumeInfo.PKDrive;

            SyncMediaLibraryAdapter.Instance.Invoke(syncMediaLibrary =>
            {
                foreach (SourceFileInfo file in files)
                {
                    string fileLocation = file.DriveName + file.FolderName;

                    if (isLeft)
                    {
                        Left left = Left.TryGetItemByValue(syncMediaLibrary.SyncEntities,
                            fileLocation, file.FileName, 0, deviceKey);
                        if (left != null)
                        {
                            lock (lockUpdate)
                            {
                                updatedInDBCount += 1;
                            }
                            left.FKFile = file.FKFile;
                            left.FileSize = file.FileSize;
                            left.LastModify = file.FileModificationTime;
                            left.MediaKindString = file.MediaKindString;
                            left.Extension = file.Extension;
                        }
                    }
                    else
                    {
                        Right right = Right.TryGetItemByValue(
                            syncMediaLibrary.SyncEntities, fileLocation, file.FileName, deviceKey, 0);
                        if (right != null)
                        {
                            lock (lockUpdate)
                            {
                                updatedInDBCount += 1;
                            }
                            right.FKFile = file.FKFile;
                            right.FileSize = file.FileSize;
                            right.LastModify = file.FileModificationTime;
                            right.MediaKindString = file.MediaKindString;
                            right.Extension = file.Extension;
                        }
                    }
                }

                syncMediaLibrary.Save();
            });

            if (successedCount != 0 && updatedInDBCount >= successedCount)
            {
                ResetSyncFlags();
            }
        }

        /// <summary>
        /// Appends snapshots of the event's added, modified and deleted files to the local or
        /// device buffer. Both file handlers call it only while holding lockObject and only while
        /// successedCount is 0.
        /// </summary>
        private void UpdateMediaFileCollection(MediaLibraryFilesChangedEventArgs e, bool isLocal)
        {
            if (isLocal)
            {
                if (e.Added.Any())
                {
                    foreach (var file in e.Added)
                    {
                        localMediaFileCollection.AddedFiles.Add(new SourceFileInfo(file));
                    }
                }

                if (e.Modified.Any())
                {
                    foreach (var file in e.Modified)
                    {
                        localMediaFileCollection.ModifiedFiles.Add(new SourceFileInfo(file));
                    }
                }

                if (e.Deleted.Any())
                {
                    foreach (var file in e.Deleted)
                    {
                        localMediaFileCollection.DeletedFiles.Add(new SourceFileInfo(file));
                    }
                }
            }
            else
            {
                if (e.Added.Any())
                {
                    foreach (var file in e.Added)
                    {
                        deviceMediaFileCollection.AddedFiles.Add(new SourceFileInfo(file));
                    }
                }

                if (e.Modified.Any())
                {
                    foreach (var file in e.Modified)
                    {
                        deviceMediaFileCollection.ModifiedFiles.Add(new SourceFileInfo(file));
                    }
                }

                if (e.Deleted.Any())
                {
                    foreach (var file in e.Deleted)
                    {
                        deviceMediaFileCollection.DeletedFiles.Add(new SourceFileInfo(file));
                    }
                }
            }
        }

        /// <summary>
        /// Handles device library changes from transaction start until ResetSyncFlags detaches it.
        /// It buffers while successedCount is 0; after that, adds and relevant modifications go to
        /// pool work and deletions are counted.
        /// </summary>
        private void DeviceFilesChanged(object sender, MediaLibraryFilesChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            lock (lockObject)
            {
                if (successedCount == 0)
                {
                    UpdateMediaFileCollection(e, false);
                    return;
                }
            }

            if (e.Added.Any())
            {
                List<SourceFileInfo> itemsAdd =
                    e.Added.Select((File file) =>
                        {
                            return new SourceFileInfo(file);
                        }).ToList();

                CustomThreadPool.QueueUserWorkItem(() => FileChangedUpdate(itemsAdd, false));
            }

            // Only modifications touching a name in careFileProperties are written, and a file
            // with null ChangedProperties is ignored.
            var caredFiles = e.Modified.Where(file => file.ChangedProperties != null && file.ChangedProperties.Intersect(careFileProperties).Any());
            if (caredFiles.Any())
            {
                var fileList = caredFiles.Select(file => new SourceFileInfo(file)).ToList();

                CustomThreadPool.QueueUserWorkItem(
                    () => FileModified(fileList, false));
            }

            if (e.Deleted.Any())
            {
                lock (lockUpdate)
                {
                    // Deletions are counted without a database write, and the threshold is checked
                    // right here.
                    updatedInDBCount += e.Deleted.Count();
                }

                if (successedCount != 0 && updatedInDBCount >= successedCount)
                {
                    ResetSyncFlags();
                }
            }
        }

        /// <summary>
        /// Same rules as DeviceFilesChanged for the local library. isLeft is true, so writes go to
        /// Left rows.
        /// </summary>
        private void PCFilesChanged(object sender, MediaLibraryFilesChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            lock (lockObject)
            {
                if (successedCount == 0)
                {
                    UpdateMediaFileCollection(e, true);
                    return;
                }
            }

            if (e.Added.Any())
            {
                List<SourceFileInfo> itemsAdd =
                   e.Added.Select((File file) =>
                       {
                           return new SourceFileInfo(file);
                       }).ToList();

                CustomThreadPool.QueueUserWorkItem(() => FileChangedUpdate(itemsAdd, true));
            }

            var caredFiles = e.Modified.Where(file => file.ChangedProperties != null && file.ChangedProperties.Intersect(careFileProperties).Any());
            if (caredFiles.Any())
            {
                var fileList = caredFiles.Select(file => new SourceFileInfo(file)).ToList();

                CustomThreadPool.QueueUserWorkItem(
                    () => FileModified(fileList, true));
            }

            if (e.Deleted.Any())
            {
                lock (lockUpdate)
                {
                    updatedInDBCount += e.Deleted.Count();
                }

                if (successedCount != 0 && updatedInDBCount >= successedCount)
                {
                    ResetSyncFlags();
                }
            }
        }

        #endregion Methods

        #region IDisposable Members

        /// <summary>
        /// Closes both wait handles. After this, waiting on or setting either one throws
        /// ObjectDisposedException, so no further run can finish Cleanup on this instance.
        /// </summary>
        public void Dispose()
        {
            deleteConfirmEvent.Close();
            syncRowsUpdatedEvent.Close();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the names of all device playlists. No service client or a ServiceClientException
        /// gives an empty list.
        /// </summary>
        private static IList<string> GetPlaylistNamesOnDevice(DeviceItem deviceItem)
        {
            if (deviceItem == null)
            {
                throw new ArgumentNullException("deviceItem");
            }

            IList<string> playlistNames = new List<string>();
            ServiceHttpClient.ServiceClient serviceClient = deviceItem.DeviceUrl.GetServiceClient();
            if (serviceClient == null)
            {
                return playlistNames;
            }
            CollectionOfMSPlaylist playlists;

            try
            {
                playlists = MediaService.getPlaylists(serviceClient);
            }
            catch (ServiceHttpClient.ServiceClientException)
            {
                return playlistNames;
            }

            if (playlists != null && playlists.item != null)
            {
                foreach (var playlist in playlists.item)
                {
                    playlistNames.Add(playlist.name);
                }
            }

            return playlistNames;
        }

        /// <summary>
        /// Appends the name of each existing local playlist key to playlistNames and records name
        /// to key in playlistDictionaryOnSource, which is cleared first. Keys with no playlist are
        /// skipped. A name met twice appears twice in the list but keeps its first key in the
        /// dictionary.
        /// </summary>
        private static void GetPlaylistNamesOnPC(IList<string> playlistNames,
        IEnumerable<long> playlistKeys)
        {
            playlistDictionaryOnSource.Clear();

            foreach (var playlistKey in playlistKeys)
            {
                MediaLibraries.LocalLibrary.Invoke(mediaLibrary =>
                    {
                        var playlist = mediaLibrary.Entities.Playlist.FirstOrDefault(item => item.PKPlaylist == playlistKey);
                        if (playlist != null)
                        {
                            playlistNames.Add(playlist.Name);
                            if (playlistDictionaryOnSource != null)
                            {
                                if (!playlistDictionaryOnSource.ContainsKey(playlist.Name))
                                {
                                    playlistDictionaryOnSource.Add(playlist.Name, playlistKey);
                                }
                            }
                        }

                    }, DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Returns the device id of the playlist with exactly this name, or -1 when there is no
        /// client or no match. Sorting by id resolves duplicates to the lowest id: with 'Mix' at
        /// ids 7 and 3 the result is 3.
        /// </summary>
        private static long GetPlaylistIdFromDeviceByName(DeviceItem deviceItem, string playlistName)
        {
            if (deviceItem == null)
            {
                throw new ArgumentNullException("deviceItem");
            }

            long playlistId = -1;
            ServiceHttpClient.ServiceClient serviceClient = deviceItem.DeviceUrl.GetServiceClient();
            if (serviceClient == null)
            {
                return playlistId;
            }

            var playlists = MediaService.getPlaylists(serviceClient);
            if (playlists != null && playlists.item != null)
            {
                foreach (var playlist in playlists.item.OrderBy(item => item.id))
                {
                    if (playlist.name == playlistName)
                    {
                        playlistId = (long)playlist.id;
                        break;
                    }
                }
            }

            return playlistId;
        }

        /// <summary>
        /// Maps local file keys to device file keys through Right rows whose FKSyncFrom is the
        /// local key and whose FKSourceDrive is this device. Local files with no such row are
        /// dropped, so the result can be shorter than the input.
        /// </summary>
        private static IList<long> GetAudiosFromDevice(DeviceItem deviceItem, IList<long> audiosFromLocal)
        {
            IList<long> audiosFromDevice = new List<long>();
            long deviceKey = deviceItem.CurrentVolumeInfo.PKDrive;
            SyncMediaLibraryAdapter.Instance.Invoke(syncMediaLibrary =>
            {
                foreach (var localAudio in audiosFromLocal)
                {
                    var right = syncMediaLibrary.SyncEntities.Right.FirstOrDefault(
                        item => item.FKSyncFrom == localAudio && item.FKSourceDrive == deviceKey);
                    if (right != null)
                    {
                        audiosFromDevice.Add(right.FKFile);
                    }
                }
            });

            return audiosFromDevice;
        }

        /// <summary>
        /// Keys of the files in the local playlist with this name, read from its PlaylistFile rows.
        /// </summary>
        private static IList<long> GetAudiosFromLocal(string playlistName)
        {
            IList<long> audiosFromLocal = new List<long>();

            MediaLibraries.LocalLibrary.Invoke(mediaLibrary =>
                {
                    Nero.Framework.MediaLibrary.Playlist playlist = Nero.Framework.MediaLibrary.Playlist.LoadPlaylist(mediaLibrary.Entities,
                        playlistName);

                    var audiosIds = mediaLibrary.Entities.PlaylistFile.Where(
                        item => item.FKPlaylist == playlist.PKPlaylist).Select(item => item.FKFile);

                    foreach (var item in audiosIds)
                    {
                        audiosFromLocal.Add(item);
                    }
                }, DispatcherPriority.Normal);

            return audiosFromLocal;

        }

        /// <summary>
        /// Removes a file's entries from the device playlists that the sync database links to the
        /// given local keys: rows for source 0 and this device that have TargetPlaylist set. An
        /// entry matches when its data is null or when filePath contains its data as a substring.
        /// </summary>
        public static void RemoveItemFromDevicePlaylist(DeviceItem deviceItem, string filePath,
            IEnumerable<long> playlistIds)
        {
            if (deviceItem == null)
            {
                throw new ArgumentNullException("deviceItem");
            }

            if (String.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            ServiceHttpClient.ServiceClient serviceClient = null;
            if (deviceItem.DeviceUrl != null)
            {
                serviceClient = deviceItem.DeviceUrl.GetServiceClient();
            }
            if (serviceClient == null)
            {
                return;
            }

            long deviceKey = deviceItem.CurrentVolumeInfo.PKDrive;
            IEnumerable<long> devicePlaylistIds = null;

            // ToList materializes the device playlist ids inside the Invoke callback.
            SyncMediaLibraryAdapter.Instance.Invoke(syncMediaLibrary =>
            {
                devicePlaylistIds = syncMediaLibrary.SyncEntities.Playlist.Where(
                    playlist => playlist.FKSourceDrive == 0
                        && playlist.FKTargetDrive == deviceKey
                        && playlistIds.Contains(playlist.FKPlaylist)
                        && playlist.TargetPlaylist != null)
                    .Select(playlist => playlist.TargetPlaylist.Value).ToList();
            });

            foreach (var item in devicePlaylistIds)
            {
                var audiosFromPlaylist = MediaService.getAudios(serviceClient, item);
                if (audiosFromPlaylist != null && audiosFromPlaylist.item != null)
                {
                    foreach (var audio in audiosFromPlaylist.item)
                    {
                        if (audio.data == null || filePath.Contains(audio.data))
                        {
                            MediaService.removeAudioFromPlaylist(serviceClient, audio.id.Value, item, true);
                        }
                    }
                }
            }
        }

        private static void AddItemsIntoDevicePlaylist(DeviceItem deviceItem, Uri itemUri, long playlistId)
        {
            if (deviceItem == null)
            {
                throw new ArgumentNullException("deviceItem");
            }

            ServiceHttpClient.ServiceClient serviceClient = deviceItem.DeviceUrl.GetServiceClient();
            if (serviceClient == null)
            {
                return;
            }
            string deviceRootPath = deviceItem.CurrentVolumeInfo.Uri.OriginalString;
            string filePath = String.Empty;
            string relativeFilePath = Uri.UnescapeDataString(
                itemUri.OriginalString.Substring(deviceRootPath.Length));
            string sdCardFolder = FileService.getEnvironmentInfo(serviceClient).externalStorageDirectory + System.IO.Path.AltDirectorySeparatorChar;
            filePath = sdCardFolder + relativeFilePath;

            CollectionOfFilenameInfo filter = new CollectionOfFilenameInfo();
            filter.mediafilename = new FilenameInfo[1];
            filter.mediafilename[0] = new FilenameInfo();
            filter.mediafilename[0].filename = filePath;
            CollectionOfMSMediaFileInfo mediaFileInfo = MediaService.scanMediaFiles(serviceClient, filter);
            // The file is added only when the device scan returns exactly one entry and that entry
            // has an id.
            if (mediaFileInfo.mediaFileInfo.Length == 1 &&
                mediaFileInfo.mediaFileInfo[0].idSpecified == true)
            {
                MediaService.addAudioToPlaylist(serviceClient, mediaFileInfo.mediaFileInfo[0].id,
                    -1, playlistId);
            }
        }

        /// <summary>
        /// For each device file key, rebuilds the device path from its Right row: the folder after
        /// the device root, then the name and the extension. It then scans and adds the file as the
        /// Uri overload does, with one environment query and one scan per file.
        /// </summary>
        private static void AddItemsIntoDevicePlaylist(DeviceItem deviceItem, IList<long> audiosFromDevice, long playlistId)
        {
            if (deviceItem == null)
            {
                throw new ArgumentNullException("deviceItem");
            }

            long deviceKey = deviceItem.CurrentVolumeInfo.PKDrive;
            ServiceHttpClient.ServiceClient serviceClient = deviceItem.DeviceUrl.GetServiceClient();
            if (serviceClient == null)
            {
                return;
            }
            string deviceRootPath = deviceItem.CurrentVolumeInfo.Uri.OriginalString;

            foreach (var playlistFile in audiosFromDevice)
            {
                string filePath = String.Empty;
                SyncMediaLibraryAdapter.Instance.Invoke(syncMediaLibrary =>
                {
                    Right right = syncMediaLibrary.SyncEntities.Right.FirstOrDefault(
                        item => item.FKFile == playlistFile && item.FKSourceDrive == deviceKey);
                    if (right != null)
                    {
                        string folderPath = Uri.UnescapeDataString(
                            right.FileLocation.Substring(deviceRootPath.Length));
                        string sdCardFolder = FileService.getEnvironmentInfo(serviceClient).externalStorageDirectory + System.IO.Path.AltDirectorySeparatorChar;
                        folderPath = sdCardFolder + folderPath;
                        filePath = folderPath + right.FileName;
                        filePath = filePath + right.Extension;
                    }
                });
                CollectionOfFilenameInfo filter = new CollectionOfFilenameInfo();
                filter.mediafilename = new FilenameInfo[1];
                filter.mediafilename[0] = new FilenameInfo();
                filter.mediafilename[0].filename = filePath;
                CollectionOfMSMediaFileInfo mediaFileInfo =
                    MediaService.scanMediaFiles(serviceClient, filter);
                if (mediaFileInfo.mediaFileInfo.Length == 1 &&
                    mediaFileInfo.mediaFileInfo[0].idSpecified == true)
                {
                    MediaService.addAudioToPlaylist(serviceClient, mediaFileInfo.mediaFileInfo[0].id,
                        -1, playlistId);
                }
            }
        }

        /// <summary>
        /// Adds the local playlist's missing files to the device playlist with this name and
        /// removes nothing. The expected device keys come from GetAudiosFromLocal and then
        /// GetAudiosFromDevice. Each current entry's Right row key is struck off that list, and
        /// whatever remains is added.
        /// </summary>
        private static void UpdatePlaylist(DeviceItem deviceItem, string playlistName)
        {
            if (deviceItem == null)
            {
                throw new ArgumentNullException("deviceItem");
            }

            long deviceKey = deviceItem.CurrentVolumeInfo.PKDrive;
            ServiceHttpClient.ServiceClient serviceClient = deviceItem.DeviceUrl.GetServiceClient();
            if (serviceClient == null)
            {
                return;
            }

            IList<long> audiosFromLocal = GetAudiosFromLocal(playlistName);
            IList<long> audiosFromDevice = GetAudiosFromDevice(deviceItem, audiosFromLocal);

            string deviceRootPath = deviceItem.CurrentVolumeInfo.Uri.OriginalString;
            long playlistId = GetPlaylistIdFromDeviceByName(deviceItem, playlistName);
            if (playlistId == -1)
            {
                return;
            }
            CollectionOfMSAudio audiosFromPlaylist =
                MediaService.getAudios(serviceClient, playlistId);
            if (audiosFromPlaylist == null || audiosFromPlaylist.item == null)
            {
                AddItemsIntoDevicePlaylist(deviceItem, audiosFromDevice, playlistId);
                return;
            }

            string sdCardFolder = FileService.getEnvironmentInfo(serviceClient).externalStorageDirectory + System.IO.Path.AltDirectorySeparatorChar;

            foreach (var item in audiosFromPlaylist.item)
            {
                // Example: data '/sdcard/Music/a.mp3' with displayName 'a.mp3' leaves
                // '/sdcard/Music/'. After escaping, the storage prefix is swapped for the device
                // root to form the folder key of the Right rows.
                string filePath = Uri.EscapeUriString(item.data.Substring(0, item.data.Length - item.displayName.Length));
                string folderPath = filePath.Replace(sdCardFolder, deviceRootPath);

                SyncMediaLibraryAdapter.Instance.Invoke(syncMediaLibrary =>
                {
                    // The display name is cut at its last dot ('a.mp3' becomes 'a') to compare
                    // with the row's FileName.
                    var right = Right.TryGetItemByValue(syncMediaLibrary.SyncEntities,
                        folderPath, item.displayName.Substring(
                        0, item.displayName.LastIndexOf('.')), deviceKey, 0);

                    if (right != null)
                    {
                        if (audiosFromDevice.Count > 0)
                        {
                            // List.Remove drops only the first occurrence of the key.
                            audiosFromDevice.Remove(right.FKFile);
                        }
                    }
                });
            }

            if (audiosFromDevice.Count > 0)
            {
                AddItemsIntoDevicePlaylist(deviceItem, audiosFromDevice, playlistId);
            }
        }

        /// <summary>
        /// Makes sure a device playlist named playlistName exists, then adds operatingItem's
        /// ResultFile to it unless it is already there. When the playlist is created here and a
        /// local playlist of that name exists, a sync row for (0, device, local key) is created
        /// too, and TargetPlaylist is not assigned here. Every service failure ends the method
        /// quietly.
        /// </summary>
        public static void UpdatePlaylistOnDevice(DeviceItem deviceItem, string playlistName, IOperatingMediaItem operatingItem)
        {
            if (deviceItem == null)
            {
                throw new ArgumentNullException("deviceItem");
            }

            if (deviceItem.DeviceUrl == null)
            {
                return;
            }

            ServiceHttpClient.ServiceClient serviceClient = null;
            try
            {
                serviceClient = deviceItem.DeviceUrl.GetServiceClient();
            }
            catch (ServiceHttpClient.ServiceClientException)
            {
                return;
            }
            if (serviceClient == null)
            {
                return;
            }

            // Only an OperatingMediaItem supplies ResultFile; other implementations are ignored.
            var item = operatingItem as OperatingMediaItem;
            if (item == null)
            {
                return;
            }

            var devicePlaylistNames = GetPlaylistNamesOnDevice(deviceItem);
            if (!devicePlaylistNames.Contains(playlistName))
            {
                CollectionOfMSPlaylist addingPlaylist = new CollectionOfMSPlaylist();
                addingPlaylist.item = new MSPlaylist[1];
                addingPlaylist.item[0] = new MSPlaylist();
                addingPlaylist.item[0].name = playlistName;

                try
                {
                    MediaService.addPlaylists(serviceClient, addingPlaylist);
                }
                catch (ServiceHttpClient.ServiceClientException)
                {
                    return;
                }

                long deviceKey = deviceItem.CurrentVolumeInfo.PKDrive;
                long localPlaylistKey = -1;
                MediaLibraries.LocalLibrary.Invoke(medialibrary =>
                    {
                        var localPlaylist = medialibrary.Entities.Playlist.FirstOrDefault(
                      playlist => playlist.Name == playlistName);

                        if (localPlaylist != null)
                        {
                            localPlaylistKey = localPlaylist.PKPlaylist;
                        }

                    }, DispatcherPriority.Normal);

                if (localPlaylistKey != -1)
                {
                    SyncMediaLibraryAdapter.Instance.Invoke(syncMediaLibrary =>
                    {
                        Playlist.CreateNewPlaylist(syncMediaLibrary.SyncEntities, 0,
                            deviceKey, localPlaylistKey, playlistName);

                        syncMediaLibrary.Save();
                    });
                }
            }

            string deviceRootPath = deviceItem.CurrentVolumeInfo.Uri.OriginalString;
            long playlistId = GetPlaylistIdFromDeviceByName(deviceItem, playlistName);
            if (playlistId == -1)
            {
                return;
            }

            try
            {
                var audiosFromPlaylist = MediaService.getAudios(serviceClient, playlistId);
                // With no entries on the device, the file cannot be there, so it is added
                // directly.
                if (audiosFromPlaylist == null || audiosFromPlaylist.item == null)
                {
                    AddItemsIntoDevicePlaylist(deviceItem, item.ResultFile, playlistId);
                    return;
                }
                string sdCardFolder = FileService.getEnvironmentInfo(serviceClient).externalStorageDirectory + System.IO.Path.AltDirectorySeparatorChar;
                // isInPlaylist means the file is already in the device playlist. The comparison is
                // exact, so the escaping and case of both paths must agree.
                bool isInPlaylist = false;

                foreach (var audio in audiosFromPlaylist.item)
                {
                    // Device data is escaped and its storage prefix swapped for the device root,
                    // so it can be compared with ResultFile's string form.
                    string compareUrl = Uri.EscapeUriString(audio.data);
                    string currentUri = compareUrl.Replace(sdCardFolder, deviceRootPath);
                    if (item.ResultFile.OriginalString.Equals(currentUri))
                    {
                        isInPlaylist = true;
                        break;
                    }
                }

                if (!isInPlaylist)
                {
                    AddItemsIntoDevicePlaylist(deviceItem, item.ResultFile, playlistId);
                    return;
                }
            }
            catch (ServiceHttpClient.ServiceClientException)
            {
                return;
            }
        }

        /// <summary>
        /// Reconciles the device with the selected local playlist keys in three passes. Keys not
        /// yet recorded for the device are created and filled. Recorded keys are renamed on the
        /// device if needed and filled. Recorded keys no longer selected are removed by
        /// DeletePlaylistOnTarget. A failing addPlaylists call returns at once and skips the
        /// remaining passes.
        /// </summary>
        public static void UpdatePlaylistOnDevice(DeviceItem deviceItem, IList<long> playlistIdList)
        {
            if (deviceItem == null)
            {
                throw new ArgumentNullException("deviceItem");
            }

            if (playlistIdList == null)
            {
                throw new ArgumentNullException("playlistIdList");
            }

            if (deviceItem.DeviceUrl == null)
            {
                return;
            }

            ServiceHttpClient.ServiceClient serviceClient = deviceItem.DeviceUrl.GetServiceClient();
            if (serviceClient == null)
            {
                return;
            }

            IList<long> targetPlaylists = new List<long>();
            long deviceKey = deviceItem.CurrentVolumeInfo.PKDrive;

            // targetPlaylists holds the local playlist keys that already have a row for this
            // device.
            SyncMediaLibraryAdapter.Instance.Invoke(syncMediaLibrary =>
                {
                    targetPlaylists = syncMediaLibrary.SyncEntities.Playlist.Where(
                        item => item.FKSourceDrive == 0 && item.FKTargetDrive == deviceKey).Select(
                        item => item.FKPlaylist).ToList<long>();
                });

            var playlistsAdd = playlistIdList.Except(targetPlaylists);
            var devicePlaylistNames = GetPlaylistNamesOnDevice(deviceItem);
            var playlistNamesToAdd = new List<string>();
            // This call also refills playlistDictionaryOnSource, which the row creation below
            // reads by name.
            GetPlaylistNamesOnPC(playlistNamesToAdd, playlistsAdd);
            foreach (var playlistName in playlistNamesToAdd)
            {
                if (!devicePlaylistNames.Contains(playlistName))
                {
                    CollectionOfMSPlaylist addingPlaylist = new CollectionOfMSPlaylist();
                    addingPlaylist.item = new MSPlaylist[1];
                    addingPlaylist.item[0] = new MSPlaylist();
                    addingPlaylist.item[0].name = playlistName;
                    try
                    {
                        MediaService.addPlaylists(serviceClient, addingPlaylist);
                    }
                    catch (ServiceHttpClient.ServiceClientException)
                    {
                        return;
                    }
                }

                SyncMediaLibraryAdapter.Instance.Invoke(syncMediaLibrary =>
                {
                    // A name missing from the dictionary yields the default pair, whose Value is
                    // 0.
                    KeyValuePair<string, long> sourcePlaylistKeyValue = playlistDictionaryOnSource.Where(item => item.Key == playlistName).FirstOrDefault();
                    Playlist newPlaylist = Playlist.CreateNewPlaylist(syncMediaLibrary.SyncEntities, 0, deviceKey,
                        sourcePlaylistKeyValue.Value, playlistName);
                    // The new row stores the device playlist id found by name, or -1 when none is
                    // found.
                    newPlaylist.TargetPlaylist = GetPlaylistIdFromDeviceByName(deviceItem, playlistName);

                    syncMediaLibrary.Save();
                });

                UpdatePlaylist(deviceItem, playlistName);
            }

            var playlistsModify = playlistIdList.Intersect(targetPlaylists);
            var playlistNamesToModify = new List<string>();
            // The device names are read again because the add pass may have created playlists.
            devicePlaylistNames.Clear();
            devicePlaylistNames = GetPlaylistNamesOnDevice(deviceItem);
            GetPlaylistNamesOnPC(playlistNamesToModify, playlistsModify);
            foreach (var playlistName in playlistNamesToModify)
            {
                // A recorded playlist whose current local name is missing on the device is handled
                // as a rename. A device playlist with the new name is created, the row takes the
                // new name, and the device playlist with the old name is deleted.
                if (!devicePlaylistNames.Contains(playlistName))
                {
                    CollectionOfMSPlaylist addingPlaylist = new CollectionOfMSPlaylist();
                    addingPlaylist.item = new MSPlaylist[1];
                    addingPlaylist.item[0] = new MSPlaylist();
                    addingPlaylist.item[0].name = playlistName;
                    try
                    {
                        MediaService.addPlaylists(serviceClient, addingPlaylist);
                    }
                    catch (ServiceHttpClient.ServiceClientException)
                    {
                        return;
                    }
                    string oldPlaylistName = string.Empty;
                    SyncMediaLibraryAdapter.Instance.Invoke((syncMediaLibrary) =>
                    {
                        KeyValuePair<string, long> sourcePlaylistKeyValue =
                        playlistDictionaryOnSource.Where(item => item.Key == playlistName).FirstOrDefault();
                        Playlist playlist = syncMediaLibrary.SyncEntities.Playlist.FirstOrDefault(
                        item => item.FKSourceDrive == 0 && item.FKTargetDrive == deviceKey &&
                        item.FKPlaylist == sourcePlaylistKeyValue.Value);
                        oldPlaylistName = playlist.Name;
                        playlist.Name = playlistName;

                        syncMediaLibrary.Save();
                    });

                    long playlistId = GetPlaylistIdFromDeviceByName(deviceItem, oldPlaylistName);
                    if (playlistId == -1)
                    {
                        continue;
                    }
                    MediaService.deletePlaylist(serviceClient, playlistId);
                }

                UpdatePlaylist(deviceItem, playlistName);
            }

            DeletePlaylistOnTarget(playlistIdList, targetPlaylists, deviceItem);
        }

        /// <summary>
        /// For each key recorded for the device but absent from sourcePlaylists, deletes the sync
        /// row and then the device playlist found under the row's name.
        /// </summary>
        private static void DeletePlaylistOnTarget(IList<long> sourcePlaylists,
            IList<long> targetPlaylists, DeviceItem deviceItem)
        {
            if (deviceItem == null)
            {
                throw new ArgumentNullException("deviceItem");
            }

            if (sourcePlaylists == null)
            {
                throw new ArgumentNullException("sourcePlaylists");
            }
            if (targetPlaylists == null)
            {
                throw new ArgumentNullException("targetPlaylists");
            }

            ServiceHttpClient.ServiceClient serviceClient = deviceItem.DeviceUrl.GetServiceClient();
            if (serviceClient == null)
            {
                return;
            }

            long deviceKey = deviceItem.CurrentVolumeInfo.PKDrive;

            var deselectedPlaylistIds = targetPlaylists.Except(sourcePlaylists);
            var playlistNamesOnDevice = GetPlaylistNamesOnDevice(deviceItem);

            foreach (var item in deselectedPlaylistIds)
            {
                string playListName = string.Empty;
                SyncMediaLibraryAdapter.Instance.Invoke((syncMediaLibrary) =>
                {
                    Playlist playlist = syncMediaLibrary.SyncEntities.Playlist.FirstOrDefault(
                        temp => temp.FKTargetDrive == deviceKey && temp.FKSourceDrive == 0
                        && temp.FKPlaylist == item);

                    if (playlist != null)
                    {
                        playListName = playlist.Name;
                        Playlist.Delete(playlist);
                        syncMediaLibrary.Save();
                    }
                });

                long playlistId = GetPlaylistIdFromDeviceByName(deviceItem, playListName);
                if (playlistId != -1)
                {
                    MediaService.deletePlaylist(serviceClient, playlistId);
                }
            }
        }

        /// <summary>
        /// Aligns the device's playlist rows with the selection before the sync. Rows whose local
        /// name changed are renamed, along with the device playlist when its recorded id still has
        /// the old name. Newly selected keys get rows and device playlists, and rows for unselected
        /// keys are deleted together with their device playlists. Without a service client only the
        /// database changes, and a single Save runs only if something changed.
        /// </summary>
        private static void CheckAndUpdatePlaylistOnDevice(IList<long> sourceplaylistIdList, DeviceItem deviceItem)
        {
            if (sourceplaylistIdList == null)
            {
                throw new ArgumentNullException("sourceplaylistIdList");
            }
            if (deviceItem == null)
            {
                throw new ArgumentNullException("deviceItem");
            }

            long driveKey = deviceItem.CurrentVolumeInfo.PKDrive;
            ServiceHttpClient.ServiceClient serviceClient = null;
            try
            {
                if (deviceItem.DeviceUrl != null)
                {
                    serviceClient = deviceItem.DeviceUrl.GetServiceClient();
                }
            }
            catch (ServiceHttpClient.ServiceClientException)
            {
                return;
            }

            IEnumerable<Nero.Framework.MediaLibrary.Playlist> localPlaylists = null;

            MediaLibraries.LocalLibrary.Invoke(mediaLibrary =>
                {
                    // ToArray loads the selected local playlists once, and the loop compares
                    // against that in-memory copy.
                    localPlaylists = mediaLibrary.Entities.Playlist.Where(
                    playlist => sourceplaylistIdList.Contains(playlist.PKPlaylist)).ToArray();
                }, DispatcherPriority.Normal);

            SyncMediaLibraryAdapter.Instance.Invoke(syncMediaLibrary =>
            {
                var rightPlaylists = syncMediaLibrary.SyncEntities.Playlist.Where(
                playlist => playlist.FKSourceDrive == 0 && playlist.FKTargetDrive == driveKey);

                bool modified = false;
                foreach (var playlistId in sourceplaylistIdList)
                {
                    Playlist rightPlaylist = rightPlaylists.Where(
                        item => item.FKPlaylist == playlistId).FirstOrDefault();

                    Nero.Framework.MediaLibrary.Playlist localPlaylist = localPlaylists.Where(
                          item => item.PKPlaylist == playlistId).FirstOrDefault();

                    if (rightPlaylist != null && localPlaylist != null)
                    {
                        if (rightPlaylist.Name != localPlaylist.Name)
                        {
                            if (rightPlaylist.TargetPlaylist != null && serviceClient != null)
                            {
                                CollectionOfMSPlaylist playlistsOnDevice = MediaService.getPlaylists(serviceClient);
                                if (playlistsOnDevice != null && playlistsOnDevice.item != null)
                                {
                                    foreach (var item in playlistsOnDevice.item)
                                    {
                                        // Renamed on the device only while the playlist with the
                                        // recorded id still has the old name; otherwise just the
                                        // row is renamed.
                                        if (item.id == rightPlaylist.TargetPlaylist && item.name == rightPlaylist.Name)
                                        {
                                            MediaService.updatePlaylist(serviceClient,
                                                (long)rightPlaylist.TargetPlaylist, localPlaylist.Name);
                                            break;
                                        }
                                    }
                                }
                            }
                            rightPlaylist.Name = localPlaylist.Name;
                            modified = true;
                        }
                    }
                    else if (localPlaylist != null && rightPlaylist == null)
                    {
                        Playlist newRightPlaylist = Playlist.CreateNewPlaylist(syncMediaLibrary.SyncEntities, 0, driveKey,
                            localPlaylist.PKPlaylist, localPlaylist.Name);

                        modified = true;

                        if (serviceClient != null)
                        {
                            CollectionOfMSPlaylist addingPlaylist = new CollectionOfMSPlaylist();
                            addingPlaylist.item = new MSPlaylist[1];
                            addingPlaylist.item[0] = new MSPlaylist();
                            addingPlaylist.item[0].name = localPlaylist.Name;
                            // If the create fails, the new row is kept and its TargetPlaylist is
                            // not assigned here.
                            try
                            {
                                MediaService.addPlaylists(serviceClient, addingPlaylist);
                                newRightPlaylist.TargetPlaylist = GetPlaylistIdFromDeviceByName(deviceItem, localPlaylist.Name);
                            }
                            catch (ServiceHttpClient.ServiceClientException)
                            {
                            }
                        }

                    }
                }

                foreach (var playlist in rightPlaylists)
                {
                    if (!sourceplaylistIdList.Contains(playlist.FKPlaylist))
                    {
                        syncMediaLibrary.SyncEntities.DeleteObject(playlist);
                        modified = true;
                        if(playlist.TargetPlaylist!=null && serviceClient != null)
                        {
                            MediaService.deletePlaylist(serviceClient,(long)playlist.TargetPlaylist);
                        }
                    }
                }

                if (modified)
                {
                    syncMediaLibrary.Save();
                }
            });
        }

        /// <summary>
        /// Makes one device playlist's entries equal a wanted set. That set is the device paths of
        /// the local playlist's files synced to this device, plus skippedUriList. The device
        /// playlist is found through the row's TargetPlaylist. If it is missing on the device, it
        /// is created and the row is replaced. Entries not wanted or without data are removed, and
        /// wanted paths not yet present are added.
        /// </summary>
        public static void UpdatePlaylistItemsOnDevice(DeviceItem deviceItem,
            long playlistId, string playlistName, IList<Uri> skippedUriList)
        {
            if (deviceItem == null)
            {
                throw new ArgumentNullException("deviceItem");
            }

            if (deviceItem.DeviceUrl == null)
            {
                return;
            }

            long driveKey = deviceItem.CurrentVolumeInfo.PKDrive;
            ServiceHttpClient.ServiceClient serviceClient = null;
            try
            {
                if (deviceItem.DeviceUrl != null)
                {
                    serviceClient = deviceItem.DeviceUrl.GetServiceClient();
                }
            }
            catch (ServiceHttpClient.ServiceClientException)
            {
                return;
            }

            if (serviceClient == null)
            {
                return;
            }

            IEnumerable<long> audioIds = null;

            MediaLibraries.LocalLibrary.Invoke(mediaLibrary =>
                {
                    var playlist = mediaLibrary.Entities.PlaylistFile.Where(
                        item => item.FKPlaylist == playlistId).Select(
                        item => item.FKFile);

                    audioIds = playlist.ToArray();

                }, DispatcherPriority.Normal);

            IList<string> audiosFileNames = null;
            if (audioIds != null)
            {
                SyncMediaLibraryAdapter.Instance.Invoke(syncMediaLibrary =>
                {
                    var audios = syncMediaLibrary.SyncEntities.Right.Where(
                    right => right.FKSourceDrive == driveKey
                        && audioIds.Contains(right.FKSyncFrom)).Select(
                        item => item.FileLocation + item.FileName + item.Extension);

                    audiosFileNames = audios.ToList();
                });
            }
            else
            {
                audiosFileNames = new List<string>();
            }

            if (skippedUriList != null)
            {
                foreach (Uri uri in skippedUriList)
                {
                    // Skipped URIs are compared as Uri objects and added only when not already
                    // wanted.
                    if (!audiosFileNames.Any(item => new Uri(item) == uri))
                    {
                        audiosFileNames.Add(uri.OriginalString);
                    }
                }
            }

            Nullable<long> devicePlaylistId = null;
            SyncMediaLibraryAdapter.Instance.Invoke(syncMediaLibrary =>
                {
                    var devicePlaylists = syncMediaLibrary.SyncEntities.Playlist.Where(
                    playlist => playlist.FKSourceDrive == 0
                        && playlist.FKTargetDrive == driveKey
                        && playlist.FKPlaylist == playlistId);

                    // FirstOrDefault gives null when no row exists, which leads to creating the
                    // playlist below.
                    devicePlaylistId = devicePlaylists.Select(
                    playlist => playlist.TargetPlaylist).FirstOrDefault();

                });

            try
            {
                bool foundPlaylist = false;
                if (devicePlaylistId != null)
                {
                    CollectionOfMSPlaylist playlistsOnDevice = null;
                    try
                    {
                        playlistsOnDevice = MediaService.getPlaylists(serviceClient);
                    }
                    catch (ServiceHttpClient.ServiceClientException)
                    {
                        return;
                    }
                    if (playlistsOnDevice != null && playlistsOnDevice.item != null)
                    {
                        var selectedPlaylist = playlistsOnDevice.item.Where(
                            item => item.id == devicePlaylistId).FirstOrDefault();
                        if (selectedPlaylist != null)
                        {
                            foundPlaylist = true;
                        }
                    }
                }
                if (!foundPlaylist)
                {
                    CollectionOfMSPlaylist addingPlaylist = new CollectionOfMSPlaylist();
                    addingPlaylist.item = new MSPlaylist[1];
                    addingPlaylist.item[0] = new MSPlaylist();
                    addingPlaylist.item[0].name = playlistName;
                    try
                    {
                        MediaService.addPlaylists(serviceClient, addingPlaylist);
                    }
                    catch (ServiceHttpClient.ServiceClientException)
                    {
                        return;
                    }
                    devicePlaylistId = GetPlaylistIdFromDeviceByName(deviceItem, playlistName);

                    // The row is deleted and recreated so that its TargetPlaylist points at the
                    // device playlist just created.
                    if (playlistId != -1)
                    {
                        if (devicePlaylistId != -1)
                        {
                            SyncMediaLibraryAdapter.Instance.Invoke(syncMediaLibrary =>
                            {
                                Playlist oldPlaylist = syncMediaLibrary.SyncEntities.Playlist.FirstOrDefault(
                                    item => item.FKTargetDrive == driveKey && item.FKSourceDrive == 0
                                    && item.FKPlaylist == playlistId);
                                Playlist.Delete(oldPlaylist);
                                Playlist newPlaylist = Playlist.CreateNewPlaylist(syncMediaLibrary.SyncEntities, 0, driveKey, playlistId, playlistName);
                                newPlaylist.TargetPlaylist = devicePlaylistId;

                                syncMediaLibrary.Save();
                            });
                        }
                    }
                }

                CollectionOfMSAudio audiosOnDevice = null;
                if (devicePlaylistId != null)
                {
                    audiosOnDevice = MediaService.getAudios(serviceClient, (long)devicePlaylistId);
                }
                IList<long> removeAudioList = new List<long>();
                IList<string> addAudioList = new List<string>();
                if (audiosOnDevice != null && audiosOnDevice.item != null)
                {
                    string deviceRootPath = deviceItem.CurrentVolumeInfo.Uri.OriginalString;
                    string sdCardFolder = FileService.getEnvironmentInfo(serviceClient).externalStorageDirectory + System.IO.Path.AltDirectorySeparatorChar;
                    foreach (var item in audiosOnDevice.item)
                    {
                        if (String.IsNullOrEmpty(item.data))
                        {
                            removeAudioList.Add((long)item.id);
                            continue;
                        }

                        string path = new Uri(item.data.Replace(
                            sdCardFolder, deviceRootPath)).ToString();
                        if (item.id != null && !audiosFileNames.Any((fileName) =>
                                new Uri(fileName).ToString().Equals(path)))
                        {
                            removeAudioList.Add((long)item.id);
                        }
                    }

                    foreach (var item in audiosFileNames)
                    {
                        string name = new Uri(item).ToString();
                        if (!audiosOnDevice.item.Any(
                            (audio) => audio.data != null &&
                                new Uri(audio.data.Replace(sdCardFolder,
                                    deviceRootPath)).ToString().Equals(name)))
                        {
                            addAudioList.Add(name);
                        }
                    }
                }
                else
                {
                    // With no entries on the device, every wanted path is added.
                    addAudioList = audiosFileNames;
                }

                // Additions run first, then removals.
                foreach (var item in addAudioList)
                {
                    AddItemsIntoDevicePlaylist(deviceItem, new Uri(item),
                        (long)devicePlaylistId);
                }
                foreach (var item in removeAudioList)
                {
                    MediaService.removeAudioFromPlaylist(serviceClient, item,
                        (long)devicePlaylistId, true);
                }
            }
            catch (ServiceHttpClient.ServiceClientException)
            {
                return;
            }
        }

        /// <summary>
        /// True from the media transaction's start until ResetSyncFlags. Cleanup waits for the
        /// database updates only while it is true.
        /// </summary>
        public bool HasMediaTask { get; set; }

        #endregion Methods

        #region Sync Execution

        /// <summary>
        /// Starts a run on a pool thread and returns at once; IsCanceled is cleared before the work
        /// is queued. The worker resets state, loads settings, builds the engine data, subscribes
        /// to the sync transaction, reconciles the device playlists, queues the external playlist
        /// tasks and runs the engine.
        /// </summary>
        public void Execute(DeviceItem deviceItem, IEnumerable<IPlaylistViewModel> checkedPlaylists,
            IEnumerable<IPlaylistViewModel> uncheckedPlaylists)
        {
            SyncEngineHelper.Instance.IsCanceled = false;
            CustomThreadPool.QueueUserWorkItem(() =>
            {
                isDeleteConfirm = true;
                HasMediaTask = false;
                hasConfirmed = false;
                isIgnoreDeleteItem = false;
                syncSettingData = null;
                // Reset through the field, so no IsSyncFinished notification is raised for it.
                isSyncFinished = false;
                IsBusy = true;
                messages.Clear();
                skippedFiles.Clear();
                DeviceItem = deviceItem;
                syncEngineDataList.Clear();
                Interlocked.Exchange(ref totalSyncItemCount, 0);
                Interlocked.Exchange(ref runCompletedItemCount, 0);
                Interlocked.Exchange(ref successItemsCount, 0);
                Interlocked.Exchange(ref failItemsCount, 0);
                Interlocked.Exchange(ref syncCategoryCount, 0);

                ISyncSettingDataService dataService = DataServiceFactory.Create(DeviceItem);
                dataService.LoadDataFromXml();
                this.SyncSettingData = dataService.SyncSettingData;
                // Selected playlists, albums or person groups that were deleted locally are
                // dropped from the settings, and the pruned lists are saved.
                if (CheckMediaCollections())
                {
                    dataService.SaveMediaCollections(dataService.SyncSettingData.ExternalPlaylistNameList,
                        dataService.SyncSettingData.PlaylistIdList, dataService.SyncSettingData.AlbumIdList,
                        dataService.SyncSettingData.PersonGroupIdList);
                }

                IndexFolderRemotePCFolderConverter folderConverter = new IndexFolderRemotePCFolderConverter(DeviceItem);
                folderConverter.LoadDataFromXml();
                bool isSyncLibraryAvailable = SyncMediaLibraryAdapter.Instance.IsSyncLibraryAvailable;
                totalEngineDataCount = 0;
                totalCountChangeTime = 0;
                GetSyncMode();
                outlookMode = GetSyncOutlookMode();
                outlookExpressMode = GetSyncOutlookExpressMode();

                // The obsolete data cleanup runs here only in mode 4 and only when the sync
                // library is available.
                if (DeviceItem.SyncMode == 4)
                {
                    if (isSyncLibraryAvailable)
                    {
                        CleanupObsoleteDBData();
                    }
                }

                // A MediaHubDevice uses the separate helper factory and Merge mode; other devices
                // use Incremental.
                IList<SyncFileItem> mediaItems = DeviceItem.DeviceType == DeviceType.MediaHubDevice
                    ? SyncUPSyncFacadeMediaHelperFactory.GetMediaItems(DeviceItem, syncSettingData)
                    : SyncFacadeMediaHelperFactory.GetMediaItems(DeviceItem, syncSettingData);

                OlympSyncEngineData mediaEngineData = new OlympSyncEngineData(mediaItems)
                {
                    SyncMode = DeviceItem.DeviceType == DeviceType.MediaHubDevice ? SyncMode.Merge : SyncMode.Incremental,
                    SyncDirection = SyncDirection.SourceToTarget,
                    SyncReminder = this.SyncSettingData.SyncMediaPriority,
                    SyncDataType = SyncDataType.Media,
                    SourceDrive = 0,
                    TargetDrive = DeviceItem.CurrentVolumeInfo.PKDrive,
                    DeviceItem = DeviceItem
                };
                // Published so StartSyncExternalPlaylists can read ItemTransferConfirm from this
                // engine data.
                MediaSyncReportHelper.Instance.EngineData = mediaEngineData;
                mediaEngineData.SyncItemRunCompleted += OnItemRunCompleted;
                mediaEngineData.SyncItemTotalCountChanged += OnSyncCategoryCountChanged;
                mediaEngineData.SyncItemWorking += OnSyncItemWorking;
                mediaEngineData.SyncInterrupted += mediaEngineData_SyncInterrupted;
                mediaEngineData.ItemTransferConfirm = ItemTransferConfirm;
                syncEngineDataList.Add(mediaEngineData);

                // Subscribed before the engine runs, so the transaction's Started reason reaches
                // the handler.
                DeviceTaskManager.Instance.Transactions[OperationType.Sync].TransactionChanged
                    += SyncFacade_TransactionChanged;
                CheckAndUpdatePlaylistOnDevice(this.SyncSettingData.PlaylistIdList, DeviceItem);

                if (this.SyncSettingData.AccountList.Count != 0)
                {
                    syncCategoryCount++;
                    for (int index = 0; index < this.SyncSettingData.AccountList.Count; index++)
                    {
                        string accountName = this.SyncSettingData.AccountList[index];
                        // Accounts whose name starts with 'Express account - ' (ignoring case) use
                        // the Express mode, and all others use the plain mode. PIM entries get no
                        // SyncInterrupted handler.
                        OlympSyncEngineData pimEngineData = new OlympSyncEngineData(null)
                        {
                            SyncMode = accountName.StartsWith("Express account - ", StringComparison.CurrentCultureIgnoreCase)
                                ? outlookExpressMode : outlookMode,
                            SyncDirection = SyncDirection.SourceToTarget,
                            SyncReminder = this.SyncSettingData.SyncPimPriority,
                            SyncDataType = SyncDataType.Pim,
                            DeviceItem = DeviceItem,
                            PimAccountName = accountName
                        };
                        pimEngineData.SyncItemRunCompleted += OnItemRunCompleted;
                        pimEngineData.SyncItemTotalCountChanged += OnSyncCategoryCountChanged;
                        pimEngineData.SyncItemWorking += OnSyncItemWorking;
                        syncEngineDataList.Add(pimEngineData);
                    }
                }

                if (syncEngineDataList != null)
                {
                    totalEngineDataCount = syncEngineDataList.Count;
                }

                if (syncEngineDataList.Count == 0)
                {
                    IsSyncFinished = true;
                    IsBusy = false;
                    ReportPropertyChanged("TotalSyncItemCount");
                    return;
                }

                SyncEngineHelper.Instance.IsContactSyncing = false;
                SyncEngineHelper.Instance.IsMediaFinished = false;
                // Replaces the earlier increment, so the countdown starts at one per engine data
                // entry: media plus two accounts gives 3.
                syncCategoryCount = syncEngineDataList.Count;
                SyncEngine syncEngine = new SyncEngine(syncEngineDataList);

                if (DeviceItem.DeviceType == DeviceType.MediaHubDevice)
                {
                    // For a MediaHubDevice that is still being scanned, the worker blocks on a new
                    // event until Device_StateChanged reports the scan done or the run canceled.
                    bool isInScan = DeviceMediaLibraryIndexingManager.Instance.CheckIfDeviceIsInScan(DeviceItem.DeviceUri);
                    if (isInScan)
                    {
                        DeviceItem.ManualResetEvent = new ManualResetEvent(false);
                        ((IndexingManagerBase)DeviceMediaLibraryIndexingManager.Instance).StateChanged += Device_StateChanged;
                        DeviceItem.ManualResetEvent.WaitOne();
                        DeviceItem.ManualResetEvent.Reset();
                        DeviceItem.ManualResetEvent.Close();
                    }
                }

                // The playlists are stored before StartSyncExternalPlaylists, which needs them to
                // build tasks and set totalTaskCount.
                CheckedPlaylists = checkedPlaylists;
                UncheckedPlaylists = uncheckedPlaylists;
                StartSyncExternalPlaylists();
                SyncEngineExtensions.ExecutorWithGetItemsFirst(syncEngine);

                // If IsCanceled is set by the time the engine call returns, Cleanup runs from
                // here.
                if (SyncEngineHelper.Instance.IsCanceled)
                {
                    Cleanup();
                }
            });
        }

        /// <summary>
        /// Releases the worker waiting in Execute once the device leaves the scan or the run is
        /// canceled, and detaches itself at the same time.
        /// </summary>
        private void Device_StateChanged(object sender, IndexingStateChangeEventArgs e)
        {
            bool isInScan = DeviceMediaLibraryIndexingManager.Instance.CheckIfDeviceIsInScan(DeviceItem.DeviceUri);
            if (!isInScan || SyncEngineHelper.Instance.IsCanceled)
            {
                DeviceItem.ManualResetEvent.Set();
                ((IndexingManagerBase)DeviceMediaLibraryIndexingManager.Instance).StateChanged -= Device_StateChanged;
            }
        }

        /// <summary>
        /// Only sets flags; the engine and Execute react to IsCanceled.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public void Cancel()
        {
            SyncEngineHelper.Instance.IsContactSyncing = false;
            SyncEngineHelper.Instance.IsCanceled = true;
        }

        /// <summary>
        /// Ignored unless deviceUri equals the current device's URI.
        /// </summary>
        public void Cancel(Uri deviceUri)
        {
            if (DeviceItem != null && DeviceItem.DeviceUri == deviceUri)
            {
                Cancel();
            }
        }

        /// <summary>
        /// Drops every selected playlist, album or person group id that no longer exists in the
        /// local library; album ids are checked against the Playlist table. Returns true if any id
        /// was removed.
        /// </summary>
        private bool CheckMediaCollections()
        {
            bool isChanged = false;
            IList<long> removedPlaylistIds = new List<long>();
            IList<long> removedVirtualAlbums = new List<long>();
            IList<long> removedPersonGroupIds = new List<long>();

            MediaLibraries.LocalLibrary.Invoke(mediaLibrary =>
                {
                    foreach (long playlistId in this.SyncSettingData.PlaylistIdList)
                    {
                        if (!mediaLibrary.Entities.Playlist.Any(item => item.PKPlaylist == playlistId))
                        {
                            removedPlaylistIds.Add(playlistId);
                        }
                    }

                    foreach (long virtualAlbum in this.SyncSettingData.AlbumIdList)
                    {
                        if (!mediaLibrary.Entities.Playlist.Any(item => item.PKPlaylist == virtualAlbum))
                        {
                            removedVirtualAlbums.Add(virtualAlbum);
                        }
                    }

                    foreach (long personGroupId in this.SyncSettingData.PersonGroupIdList)
                    {
                        if (!mediaLibrary.Entities.FaceGroup.Any(item => item.PKGroup == personGroupId))
                        {
                            removedPersonGroupIds.Add(personGroupId);
                        }
                    }
                }, DispatcherPriority.Normal);

            foreach (long playlistId in removedPlaylistIds)
            {
                isChanged = true;
                this.SyncSettingData.PlaylistIdList.Remove(playlistId);
            }

            foreach (long virtualAlbum in removedVirtualAlbums)
            {
                isChanged = true;
                this.SyncSettingData.AlbumIdList.Remove(virtualAlbum);
            }

            foreach (long personGroupId in removedPersonGroupIds)
            {
                isChanged = true;
                this.SyncSettingData.PersonGroupIdList.Remove(personGroupId);
            }

            return isChanged;
        }

        /// <summary>
        /// Incremental once the device has a last sync date, Full for a first sync, which the data
        /// service reports as DateTime.MinValue.
        /// </summary>
        private SyncMode GetSyncMode()
        {
            ISyncSettingDataService dataService = DataServiceFactory.Create(DeviceItem);
            DateTime lastSynced = dataService.GetLastSyncedByDeviceId();
            if (lastSynced != DateTime.MinValue)
            {
                return SyncMode.Incremental;
            }

            return SyncMode.Full;
        }

        /// <summary>
        /// Merge once a last date for this PIM kind is stored, otherwise Overwrite.
        /// </summary>
        private SyncMode GetSyncOutlookMode()
        {
            SyncSettingDataService dataService = new SyncSettingDataService(DeviceItem.DeviceId);
            DateTime lastSynced = dataService.GetLastOutlookSyncedByDeviceId();
            if (lastSynced != DateTime.MinValue)
            {
                return SyncMode.Merge;
            }

            return SyncMode.Overwrite;
        }

        private SyncMode GetSyncOutlookExpressMode()
        {
            SyncSettingDataService dataService = new SyncSettingDataService(DeviceItem.DeviceId);
            DateTime lastSynced = dataService.GetLastOutlookExpressSyncedByDeviceId();
            if (lastSynced != DateTime.MinValue)
            {
                return SyncMode.Merge;
            }

            return SyncMode.Overwrite;
        }

        /// <summary>
        /// Replaces all collected messages with one Interrupted result, clears the skipped files,
        /// sets the fail count to 1 and finishes the run.
        /// </summary>
        private void mediaEngineData_SyncInterrupted(object sender, SyncInterruptEventArgs e)
        {
            messages.Clear();
            messages.Add(new SyncItemRunCompletedEventArgs(SyncItemOperationResult.Interrupted));
            skippedFiles.Clear();
            failItemsCount = 1;
            Cleanup();
        }

        /// <summary>
        /// Affects only DeleteSource and DeleteTarget items. The first one asks the user, and the
        /// answer allows or cancels that item and, through isIgnoreDeleteItem, every later delete
        /// in the run.
        /// </summary>
        private void OnSyncItemWorking(object sender, SyncItemWorkingEventArgs e)
        {
            if (!isDeleteConfirm)
            {
                return;
            }

            if (e.ItemStatus == SyncItemStatus.DeleteSource || e.ItemStatus == SyncItemStatus.DeleteTarget)
            {
                if (!hasConfirmed)
                {
                    bool result = false;
                    deleteConfirmEvent.Reset();
                    // This blocks the sync engine's thread until the user answers on the UI
                    // dispatcher. It must never be raised on the UI thread, because WaitOne would
                    // then block the very dispatcher that has to run the prompt. DeleteConfirm
                    // receives deleteConfirmEvent so the prompt can signal it too.
                    result = ConfirmDeleteOnDispatcher();

                    isIgnoreDeleteItem = !result;
                    hasConfirmed = true;
                    e.IsCancel = isIgnoreDeleteItem;
                    return;
                }

                e.IsCancel = isIgnoreDeleteItem;
            }
        }

        /// <summary>
        /// Runs DeleteConfirm on the UI dispatcher and waits for the answer. Kept apart from
        /// OnSyncItemWorking so that only this method names the WPF Application.
        /// </summary>
        private bool ConfirmDeleteOnDispatcher()
        {
            bool result = false;
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                result = DeleteConfirm(deleteConfirmEvent);
                deleteConfirmEvent.Set();
            }));
            // The queued action writes result before calling Set, so result holds the answer once
            // WaitOne returns.
            deleteConfirmEvent.WaitOne();
            return result;
        }

        /// <summary>
        /// Example: media plus one account, with three external tasks. Reports of 10 and 5 make the
        /// total 13 and then 18. totalCountChangeTime reaches 2, so TotalSyncItemCount is
        /// announced, and syncCategoryCount goes 2, 1, 0.
        /// </summary>
        private void OnSyncCategoryCountChanged(object sender, SyncItemsTotalCountChangedEventArgs e)
        {
            totalCountChangeTime++;
            // Each category adds its own item count, and the first to report adds the external
            // playlist tasks once. StartSyncExternalPlaylists therefore has to set totalTaskCount
            // before the engine starts reporting.
            totalSyncItemCount += e.TotalCount + Interlocked.Exchange(ref totalTaskCount, 0);

            // A category reporting zero items still triggers the playlist item update for each
            // selected playlist in Incremental or Full mode.
            if (e.TotalCount == 0 && this.SyncSettingData.PlaylistIdList.Count() > 0)
            {
                if (Instance.SyncMode == SyncMode.Incremental || Instance.SyncMode == SyncMode.Full)
                {
                    foreach (long playlistId in this.SyncSettingData.PlaylistIdList)
                    {
                        string playlistName = "";
                        MediaLibraries.LocalLibrary.Invoke(mediaLibrary =>
                            {
                                var playlist = mediaLibrary.Entities.Playlist.FirstOrDefault(item => item.PKPlaylist == playlistId);
                                if (playlist != null)
                                {
                                    playlistName = playlist.Name;
                                }
                            }, DispatcherPriority.Normal);

                        UpdatePlaylistItemsOnDevice(DeviceItem, playlistId, playlistName, null);
                    }
                }
            }

            if (totalCountChangeTime >= totalEngineDataCount)
            {
                ReportPropertyChanged("TotalSyncItemCount");
            }

            Interlocked.Decrement(ref syncCategoryCount);
            // If every item was already handled before the last count report, completion happens
            // here instead of in OnItemRunCompleted.
            lock (syncRoot)
            {
                if (syncCategoryCount == 0)
                {
                    ReportPropertyChanged("SyncDeviceCount");
                    if (TotalSyncItemCount == runCompletedItemCount && syncCategoryCount == 0)
                    {
                        Cleanup();
                    }
                }
            }
        }

        /// <summary>
        /// Counts each finished item as success or failure (a skipped item counts as a failure and
        /// keeps its URI) and announces progress. When the handled count equals the total and every
        /// category has reported, it updates device playlists and finishes the run.
        /// </summary>
        private void OnItemRunCompleted(object sender, SyncItemRunCompletedEventArgs e)
        {
            if (e.OutlookResult != SyncOutlookResult.None)
            {
                UpdateOutlookInfo(e.OutlookResult);
            }

            Interlocked.Add(ref runCompletedItemCount, 1);
            if (e.SyncItemOperationResult == SyncItemOperationResult.Success)
            {
                Interlocked.Add(ref successItemsCount, 1);
            }
            else
            {
                if (e.SyncItemOperationResult == SyncItemOperationResult.Skipped)
                {
                    skippedFiles.Add(e.SkippedUri);
                }
                messages.Add(e);
                Interlocked.Add(ref failItemsCount, 1);
            }

            ReportPropertyChanged("HandledItemCount");

            // Equal counts alone are not enough. Until syncCategoryCount is 0, another category
            // can still add items to the total.
            if (HandledItemCount == TotalSyncItemCount && syncCategoryCount == 0)
            {
                if (Instance.SyncMode == SyncMode.Incremental || Instance.SyncMode == SyncMode.Full)
                {
                    foreach (long playlistId in this.SyncSettingData.PlaylistIdList)
                    {
                        string playlistName = "";
                        MediaLibraries.LocalLibrary.Invoke(mediaLibrary =>
                            {
                                var playlist = mediaLibrary.Entities.Playlist.FirstOrDefault(item => item.PKPlaylist == playlistId);
                                if (playlist != null)
                                {
                                    playlistName = playlist.Name;
                                }
                            }, DispatcherPriority.Normal);

                        UpdatePlaylistItemsOnDevice(DeviceItem, playlistId, playlistName, skippedFiles);
                    }
                }

                // Updates the external playlists on the device first, then Cleanup waits for the
                // database rows and finishes.
                UpdatePlaylistsOnDevice();
                Cleanup();
            }
        }

        /// <summary>
        /// Records the current time as the last sync of the given PIM kind, and ignores any other
        /// value.
        /// </summary>
        private void UpdateOutlookInfo(SyncOutlookResult result)
        {
            SyncSettingDataService dataService = new SyncSettingDataService(DeviceItem.DeviceId);
            switch (result)
            {
                case SyncOutlookResult.Outlook:
                    dataService.SetLastOutlookSyncedByDeviceId(DateTime.Now);
                    break;
                case SyncOutlookResult.OutlookExpress:
                    dataService.SetLastOutlookExpressSyncedByDeviceId(DateTime.Now);
                    break;
            }
        }

        /// <summary>
        /// Waits until the media database updates are done, which is immediate when there was no
        /// media task. It then records the sync time, detaches the handlers and clears busy.
        /// syncRowsUpdatedEvent is reset afterwards so the next run waits again.
        /// </summary>
        private void Cleanup()
        {
            if (!HasMediaTask)
            {
                syncRowsUpdatedEvent.Set();
            }

            syncRowsUpdatedEvent.WaitOne();
            syncRowsUpdatedEvent.Reset();

            SyncSettingDataService dataService = new SyncSettingDataService(DeviceItem.DeviceId);
            dataService.SetLastSyncedByDeviceId(DateTime.Now);
            CleanErrorHandlerDelegate();
            IsBusy = false;
        }

        /// <summary>
        /// Counts items never handled as failures, zeroes the progress counts and detaches every
        /// handler this facade attached. Example: total 20 with 17 handled adds 3 to
        /// FailItemsCount.
        /// </summary>
        public void CleanErrorHandlerDelegate()
        {
            int unhandledCount = totalSyncItemCount - HandledItemCount;
            Interlocked.Add(ref failItemsCount, unhandledCount);
            Interlocked.Exchange(ref totalSyncItemCount, 0);
            Interlocked.Exchange(ref runCompletedItemCount, 0);

            foreach (SyncEngineData engineData in syncEngineDataList)
            {
                engineData.SyncItemRunCompleted -= OnItemRunCompleted;
                engineData.SyncItemTotalCountChanged -= OnSyncCategoryCountChanged;
                engineData.SyncItemWorking -= OnSyncItemWorking;

                OlympSyncEngineData mediaEngineData = engineData as OlympSyncEngineData;
                if (mediaEngineData != null)
                {
                    mediaEngineData.SyncInterrupted -= mediaEngineData_SyncInterrupted;
                }

                DeviceTaskManager.Instance.Transactions[OperationType.Sync].TransactionChanged
                    -= SyncFacade_TransactionChanged;
            }

            ISyncSettingDataService dataService = DataServiceFactory.Create(DeviceItem);
            dataService.SetLastSyncedByDeviceId(DateTime.Now);
            IsSyncFinished = true;
        }

        private void ReportPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Builds one device task per external playlist item. For checked playlists these are
        /// transfers of files not yet on the device; for unchecked playlists they are deletions of
        /// files that are on it. It records each item's target URI and queues the tasks on the sync
        /// transaction.
        /// </summary>
        private void StartSyncExternalPlaylists()
        {
            itemToTargetUri = new Dictionary<IPlaylistItem, Uri>();
            IList<Uri> targetUris = new List<Uri>();
            IList<DeviceTask> tasks = new List<DeviceTask>();

            foreach (IPlaylistViewModel checkedPlaylist in CheckedPlaylists.ToList())
            {
                foreach (IPlaylistItem playlistItem in checkedPlaylist.Items.ToList())
                {
                    try
                    {
                        OperatingMediaItem operatingItem = (OperatingMediaItem)DeviceOperationHelper.CreateOperatingItem(
                            playlistItem.Uri, DeviceItem);
                        operatingItem.UpdateMediaKind(true);

                        IList<IOperatingMediaItem> operatingItems = new List<IOperatingMediaItem>();
                        operatingItems.Add(operatingItem);

                        TransferExternalPlaylistToDevice transferTask = new TransferExternalPlaylistToDevice(
                            operatingItems, DeviceItem, checkedPlaylist.PlaylistName,
                            checkedPlaylist.PlaylistKind == PlaylistKind.ITunes
                                ? ExternalPlaylistTypeForTransfer.ITunes
                                : ExternalPlaylistTypeForTransfer.WindowsMediaPlayer);

                        Uri targetUri = transferTask.GetTargetFile(operatingItem);
                        // A checked item gets a task only when no earlier task targets the same
                        // URI and the file is not yet on the device.
                        if (!targetUris.Contains(targetUri) && !DeviceItem.FileExists(targetUri))
                        {
                            if (MediaSyncReportHelper.Instance.EngineData.ItemTransferConfirm == null ||
                                MediaSyncReportHelper.Instance.EngineData.ItemTransferConfirm(operatingItem))
                            {
                                itemToTargetUri[playlistItem] = targetUri;
                                tasks.Add(transferTask);
                                targetUris.Add(targetUri);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // IO-related failures skip just this item, and any other exception
                        // propagates out of the worker.
                        if (!ExceptionExtensions.IsIORelatedException(ex))
                        {
                            throw;
                        }
                    }
                }
            }

            foreach (IPlaylistViewModel uncheckedPlaylist in UncheckedPlaylists.ToList())
            {
                foreach (IPlaylistItem playlistItem in uncheckedPlaylist.Items.ToList())
                {
                    try
                    {
                        OperatingMediaItem operatingItem = (OperatingMediaItem)DeviceOperationHelper.CreateOperatingItem(
                            playlistItem.Uri, DeviceItem);
                        operatingItem.UpdateMediaKind(true);

                        IList<IOperatingMediaItem> operatingItems = new List<IOperatingMediaItem>();
                        operatingItems.Add(operatingItem);

                        DeleteExternalPlaylistOnDevice deleteTask = new DeleteExternalPlaylistOnDevice(
                            operatingItems, DeviceItem, uncheckedPlaylist.PlaylistName,
                            uncheckedPlaylist.PlaylistKind == PlaylistKind.ITunes
                                ? ExternalPlaylistTypeForTransfer.ITunes
                                : ExternalPlaylistTypeForTransfer.WindowsMediaPlayer);

                        Uri targetUri = deleteTask.GetTargetFile(operatingItem);
                        // An unchecked item gets a delete task only when its file is on the device
                        // and no checked item has claimed that URI, so a file shared with a
                        // checked playlist is kept.
                        if (!targetUris.Contains(targetUri) && DeviceItem.FileExists(targetUri))
                        {
                            if (MediaSyncReportHelper.Instance.EngineData.ItemTransferConfirm == null ||
                                MediaSyncReportHelper.Instance.EngineData.ItemTransferConfirm(operatingItem))
                            {
                                itemToTargetUri[playlistItem] = targetUri;
                                tasks.Add(deleteTask);
                                targetUris.Add(targetUri);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (!ExceptionExtensions.IsIORelatedException(ex))
                        {
                            throw;
                        }
                    }
                }
            }

            totalTaskCount = tasks.Count;
            foreach (DeviceTask task in tasks)
            {
                DeviceTaskManagerExtensions.AddSyncTask(DeviceTaskManager.Instance, task, 1);
            }
        }

        /// <summary>
        /// After the sync, adds transferred files to each checked external playlist on the device
        /// and creates the playlist if needed. It removes deleted files from each unchecked one and
        /// deletes that playlist once it is empty.
        /// </summary>
        private void UpdatePlaylistsOnDevice()
        {
            CollectionOfMSPlaylist playlists = null;
            if (DeviceItem.DeviceUrl == null)
            {
                return;
            }

            try
            {
                // Builds a ServiceClient directly from DeviceUrl rather than through
                // GetServiceClient.
                ServiceHttpClient.ServiceClient serviceClient = new ServiceHttpClient.ServiceClient(DeviceItem.DeviceUrl);
                playlists = MediaService.getPlaylists(serviceClient);
                string deviceRootPath = DeviceItem.CurrentVolumeInfo.Uri.OriginalString;
                string sdCardFolder = FileService.getEnvironmentInfo(serviceClient).externalStorageDirectory + System.IO.Path.AltDirectorySeparatorChar;

                foreach (IPlaylistViewModel checkedPlaylist in CheckedPlaylists)
                {
                    MSPlaylist devicePlaylist = (playlists != null && playlists.item != null)
                        ? playlists.item.Where(playlist => playlist.name == checkedPlaylist.PlaylistName).FirstOrDefault()
                        : null;

                    if (devicePlaylist == null || !devicePlaylist.id.HasValue)
                    {
                        devicePlaylist = new MSPlaylist() { name = checkedPlaylist.PlaylistName };
                        CollectionOfMSPlaylist addingPlaylist = new CollectionOfMSPlaylist();
                        addingPlaylist.item = new MSPlaylist[1];
                        addingPlaylist.item[0] = devicePlaylist;
                        MediaService.addPlaylists(serviceClient, addingPlaylist);

                        playlists = MediaService.getPlaylists(serviceClient);
                        // Fetched again after creation to get the id the device assigned.
                        devicePlaylist = playlists.item.Where(
                            playlist => playlist.name == checkedPlaylist.PlaylistName).FirstOrDefault();
                    }

                    if (devicePlaylist != null && devicePlaylist.id.HasValue)
                    {
                        CollectionOfMSAudio audiosOnDevice = MediaService.getAudios(serviceClient, devicePlaylist.id.Value);
                        IList<FilenameInfo> addingFiles = new List<FilenameInfo>();

                        foreach (IPlaylistItem playlistItem in checkedPlaylist.Items)
                        {
                            if (itemToTargetUri.ContainsKey(playlistItem))
                            {
                                Uri targetUri = itemToTargetUri[playlistItem];
                                if (DeviceItem.FileExists(targetUri))
                                {
                                    string filePath = sdCardFolder + Uri.UnescapeDataString(
                                        targetUri.OriginalString.Substring(deviceRootPath.Length));
                                    // Compared as plain strings against the device's data paths.
                                    if (audiosOnDevice == null || audiosOnDevice.item == null ||
                                        !audiosOnDevice.item.Any(audio => audio.data == filePath))
                                    {
                                        FilenameInfo fileInfo = new FilenameInfo();
                                        fileInfo.filename = filePath;
                                        addingFiles.Add(fileInfo);
                                    }
                                }
                            }
                        }

                        if (addingFiles.Count > 0)
                        {
                            // All new files are scanned in one call, and each returned entry with
                            // an id is appended.
                            CollectionOfFilenameInfo filter = new CollectionOfFilenameInfo() { mediafilename = addingFiles.ToArray() };
                            CollectionOfMSMediaFileInfo mediaFileInfo = MediaService.scanMediaFiles(serviceClient, filter);
                            foreach (MSMediaFileInfo fileInfo in mediaFileInfo.mediaFileInfo)
                            {
                                if (fileInfo.idSpecified)
                                {
                                    MediaService.addAudioToPlaylist(serviceClient, fileInfo.id, -1, devicePlaylist.id.Value);
                                }
                            }
                        }
                    }
                }

                foreach (IPlaylistViewModel uncheckedPlaylist in UncheckedPlaylists)
                {
                    MSPlaylist devicePlaylist = (playlists != null && playlists.item != null)
                        ? playlists.item.Where(playlist => playlist.name == uncheckedPlaylist.PlaylistName).FirstOrDefault()
                        : null;

                    if (devicePlaylist != null && devicePlaylist.id.HasValue)
                    {
                        CollectionOfMSAudio audiosOnDevice = MediaService.getAudios(serviceClient, devicePlaylist.id.Value);
                        int removedCount = 0;

                        foreach (IPlaylistItem playlistItem in uncheckedPlaylist.Items)
                        {
                            if (itemToTargetUri.ContainsKey(playlistItem))
                            {
                                Uri targetUri = itemToTargetUri[playlistItem];
                                // Only files now missing from the device, because their delete
                                // task ran, are taken out of the playlist.
                                if (!DeviceItem.FileExists(targetUri))
                                {
                                    string filePath = sdCardFolder + Uri.UnescapeDataString(
                                        targetUri.OriginalString.Substring(deviceRootPath.Length));
                                    if (audiosOnDevice != null && audiosOnDevice.item != null)
                                    {
                                        var matchedAudios = audiosOnDevice.item.Where(audio => audio.data == filePath);
                                        if (matchedAudios.Any())
                                        {
                                            foreach (MSAudio audio in matchedAudios)
                                            {
                                                if (audio.id.HasValue)
                                                {
                                                    MediaService.removeAudioFromPlaylist(serviceClient, audio.id.Value,
                                                        devicePlaylist.id.Value, false);
                                                    removedCount++;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Example: a device playlist with 3 entries loses all 3 here and is
                        // deleted; if only 2 were removed, it stays.
                        if (audiosOnDevice == null || audiosOnDevice.item == null ||
                            audiosOnDevice.item.Length == removedCount)
                        {
                            MediaService.deletePlaylist(serviceClient, devicePlaylist.id.Value);
                        }
                    }
                }
            }
            catch (ServiceHttpClient.ServiceClientException ex)
            {
                // Service errors are traced and end the playlist pass; OnItemRunCompleted still
                // runs Cleanup afterwards.
                System.Diagnostics.Trace.TraceError(ex.Message);
            }
        }

        #endregion Sync Execution
    }
}
