namespace DeviceSync.SyncImpl
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows.Threading;

    using SyncLibrary.Framework;

    using Nero.DeviceManagerLibrary;
    using Nero.Framework.MediaLibrary;
    using Nero.Framework.MediaLibrary.Extensions;
    using Nero.Framework.MediaLibrary.FolderManagement;
    using Nero.MediaLibrary;
    using Nero.SmmMediaBasic;

    using NMDataServicesLib;

    using Olymp.DeviceOperations;

    /// <summary>
    /// A DeviceTask implementation to copy the files on the Local System to remote PC.
    /// </summary>
    /// <remarks><see cref="DeviceTaskManagerExtensions"/> defines the extension method that starts this task for a remote PC target device.</remarks>
    internal class SyncToRemotePCTask : CopyToDeviceTask
    {
        #region Const
        /// <summary>
        /// Windows platform is limiting the path length to 260, so making this rule here avoiding the copy issue due to long path.
        /// The device might support more, so if this is an issue, we can add devcie capability for path lenght.
        /// </summary>
        private const int maxLength = 260;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether this instance is file updated.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is file updated; otherwise, <c>false</c>.
        /// </value>
        public bool IsFileUpdated { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the SyncToRemotePCTask class.
        /// </summary>
        /// <param name="items">The collections of Operating Media Items.</param>
        /// <param name="targetDevice">The Target Device.</param>
        internal SyncToRemotePCTask(IEnumerable<IOperatingMediaItem> items, DeviceItem targetDevice)
            : base(items, targetDevice, targetDevice == null ? null : targetDevice.CurrentVolumeInfo == null ? null : targetDevice.CurrentVolumeInfo.Uri)
        {
            // Marks the copy as a sync copy for the base task and for whatever reads
            // OperationType.
            OperationType = OperationType.CopyToSync;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Validates if the given operating item is valid for processing.
        /// </summary>
        /// <param name="operatingItem">An operating file to be processed.</param>
        /// <returns>
        /// True if item is valid for processing; otherwise false.
        /// </returns>
        /// <remarks>Needs to be overridden by the derived classes.</remarks>
        protected override bool CanProcessItem(IOperatingMediaItem operatingItem)
        {
            if (!base.CanProcessItem(operatingItem))
            {
                return false;
            }

            return true;
        }       

        /// <summary>
        /// Method to process the Item.
        /// </summary>
        /// <param name="operatingItem">The Operating Media Item instance.</param>        
        /// <exception cref="ArgumentNullException">encapsulates the argument exception.</exception>
        protected override void ProcessItem(IOperatingMediaItem operatingItem)
        {
            if (operatingItem == null)
            {
                throw new ArgumentNullException("operatingItem");
            }

            // check cancellation by checking the cancellation token
            if (SyncEngineHelper.Instance.IsCanceled || IsAborted)
            {
                operatingItem.Result = ItemResult.Cancelled;
                return;
            }

            try
            {
                string destinationItem = string.Empty;

                string targetPath = GetTargetFolder(operatingItem, TargetVolume, TargetDevice);

                if (!string.IsNullOrEmpty(targetPath))
                {
                    string fileName = StringHelper.SafeString(operatingItem.FileName);

                    if (string.IsNullOrEmpty(fileName))
                    {
                        fileName = "Unknown File";
                    }

                    // The name is percent-escaped before the extension is appended, so a name like
                    // "a b" becomes "a%20b"; the length checked below is that of the unescaped path.
                    destinationItem = Path.Combine(targetPath, Uri.EscapeDataString(fileName) + operatingItem.Extension);
                }

                // A missing target folder and an over-long path are both reported as MemoryFull
                // rather than as a separate error.
                if (string.IsNullOrEmpty(destinationItem) || Uri.UnescapeDataString(destinationItem).Length > maxLength)
                {
                    operatingItem.Result = ItemResult.MemoryFull;
                    return;
                }

                Uri destUri = new Uri(destinationItem);

                if (null != destUri)
                {
                    // When the name cannot change and the file is already there, the copy is made
                    // with mode 4 instead of 0; the free-space check still runs first.
                    if (!TargetDevice.ResultNameMayDiffer && DeviceOperationHelper.FileExists(destUri))
                    {
                        // Comparison is >=, so a file exactly as large as the free space is
                        // rejected.
                        if (operatingItem.FileSize >= FreeSpace)
                        {
                            operatingItem.Result = ItemResult.NotEnoughFreeSpace;
                        }
                        else
                        {
                            CopyResult copyResult = DeviceOperationHelper.Copy(TargetDevice, operatingItem.Uri, destUri, operatingItem.MediaItem, 4, Progress);

                            operatingItem.Result = copyResult.Result;
                            operatingItem.ResultFile = copyResult.ResultFile;
                        }
                    }
                    else
                    {
                        // check sufficient space not to echo on final copy
                        if (operatingItem.FileSize >= FreeSpace)
                        {
                            operatingItem.Result = ItemResult.NotEnoughFreeSpace;
                        }
                        else
                        {
                            // Delete the exisiting file if any operation done on the destination file.
                            if (IsFileUpdated)
                            {
                                SyncMediaToDeviceHelper.RemoveObsoleteFileFromDevice(TargetDevice, operatingItem);
                            }

                            CopyResult copyResult = DeviceOperationHelper.Copy(TargetDevice, operatingItem.Uri, destUri, operatingItem.MediaItem, 0, Progress);

                            operatingItem.Result = copyResult.Result;
                            operatingItem.ResultFile = copyResult.ResultFile;
                        }
                    }
                }
                else
                {
                    operatingItem.Result = ItemResult.MemoryFull;
                }

                if (operatingItem.IsSuccess)
                {
                    SyncMediaToDeviceHelper.UpdateToMediaLibrary(operatingItem);
                    // The path cache and transaction updates apply only to the two remote-PC sync
                    // modes; other modes only update the media library.
                    if (SyncFacade.Instance.SyncMode == SyncMode.BackupSyncToRemotePC || SyncFacade.Instance.SyncMode == SyncMode.SyncToRemote)
                    {
                        SyncOperatingMediaItem mediaItem = operatingItem as SyncOperatingMediaItem;

                        if (null != mediaItem)
                        {
                            SyncMediaToDeviceHelper.CheckAndAddPathToCache(mediaItem.ResultFile.ToString());

                            MoveitDeviceItem.UpdatePathDictionary(mediaItem.ResultFile.ToString(), true);

                            IList<SyncOperatingMediaItem> mediaItemCollection = new List<SyncOperatingMediaItem>();

                            mediaItemCollection.Add(mediaItem);

                            SyncFacade.TransactionFinishedUpdate(mediaItemCollection);
                        }
                    }
                }
            }
            catch (MediaTransferException ex)
            {
                Trace.TraceInformation(ex.Message);

                // A failed transfer is traced and marked MemoryFull, so the task carries on with
                // the next item instead of failing.
                operatingItem.Result = ItemResult.MemoryFull;
            }
        }        

        /// <summary>
        /// Method to get the target folder path for the PC file.
        /// </summary>
        /// <param name="operatingItem">The Media Item instance.</param>
        /// <param name="targetVolume">The Target volume.</param>
        /// <param name="targetDeviceItem">The Target Device.</param>
        /// <returns>The target path for PC Files</returns>
        /// <exception cref="ArgumentNullException">encapsulates the argument exception.</exception>
        public static string GetTargetFolder(IOperatingMediaItem operatingItem, Uri targetVolume, DeviceItem targetDeviceItem)
        {
            if (operatingItem == null)
            {
                throw new ArgumentNullException("operatingItem");
            }

            if (targetDeviceItem == null)
            {
                throw new ArgumentNullException("targetDeviceItem");
            }

            if (targetDeviceItem.VolumeCount <= 0)
            {
                // Returns null for a device with no volumes, while an item outside every indexed
                // folder gets an empty string; callers treat both as empty.
                return null;
            }

            ////Need to store in the path <INDEX FOLDER>/<MachineUri>/<Remaining hierarchy of Source folder>
            Uri machineUri = new Uri(targetVolume, new Uri(Environment.MachineName, UriKind.Relative));
            // A trailing separator makes later relative Uris resolve inside the machine folder
            // instead of replacing its last segment.
            Uri machineTree = new Uri(machineUri.OriginalString.AddTrailingAltDirectorySeparator());
            
            IList<Uri> indexFolders = new List<Uri>();
            // The indexed folder list is read through the local library's Invoke at Normal
            // dispatcher priority.
            MediaLibraries.LocalLibrary.Invoke(mediaLibrary =>
            {
                foreach (IndexedFolder indexFolder in mediaLibrary.IndexedFolders)
                {
                    indexFolders.Add(new Uri(indexFolder.FolderPath));
                }
            }, DispatcherPriority.Normal);

            Uri indexFolder2Sync = null;
            var matchIndexFolder = indexFolders.Where(indexfolder => indexfolder.IsBaseOf(operatingItem.Uri));

            if (matchIndexFolder != null && matchIndexFolder.Count() > 0)
            {
                // If indexed folders nest, the first one in library order wins, which need not be
                // the deepest match.
                indexFolder2Sync = matchIndexFolder.FirstOrDefault();
            }

            if (indexFolder2Sync == null)
            {
                return string.Empty;
            }

            Uri diskTree = null;
            // Check whether this Sync Folder is scanned before, can access the cache, 
            // if it is not string.empty then the same path will be sent back to sync to the same drive
            // if yes just retrive from the cache rather computing the path.
            string existingRemotePath = targetDeviceItem.GetTargetPath(indexFolder2Sync.OriginalString);
            // An index folder already mapped for this device reuses its stored remote folder, so
            // later syncs keep the same layout.
            if (string.IsNullOrEmpty(existingRemotePath))
            {
                string lastSegment = indexFolder2Sync.Segments[indexFolder2Sync.Segments.Length - 1];
                // The suffix is inserted before the final character, the trailing slash: "Music/"
                // gives the first fallback "Music1/".
                string segment2Insert = lastSegment.Insert(lastSegment.Length - 1, "1");
                diskTree = CheckAndChangePath(machineTree, lastSegment, lastSegment, segment2Insert, 2, targetDeviceItem);

                // The new mapping is stored both on the device item and through the converter so
                // later calls find it.
                targetDeviceItem.UpdateLocal2RemoteDictionary(indexFolder2Sync.OriginalString, diskTree.OriginalString);
                IndexFolderRemotePCFolderConverter.UpdateRemotePCFolderNode(targetDeviceItem.DeviceId, indexFolder2Sync.OriginalString, diskTree.OriginalString);
            }
            else 
            {
                diskTree = new Uri(existingRemotePath);
            }


            // Appends the item's folder segments below the index folder, excluding the file name;
            // for index "C:/M/" and file "C:/M/a/b/x.mp3" the tree gains "a/b/".
            for (int count = indexFolder2Sync.Segments.Length; count < operatingItem.Uri.Segments.Length - 1; ++count)
            {
                diskTree = new Uri(diskTree, new Uri(operatingItem.Uri.Segments[count], UriKind.Relative));
            }

            Uri destinationUri = diskTree;

            if (!targetDeviceItem.FolderExists(diskTree))
            {
                if (!targetDeviceItem.CreateFolder(diskTree))
                {
                    try
                    {
                        // If the folder cannot be created, the device's storage path for the media
                        // kind is used instead; a range error there yields null.
                        destinationUri = DeviceDBHelper.QueryStoragePath(targetDeviceItem, targetVolume, operatingItem.MediaKind);
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        return null;
                    }
                }
            }

            return destinationUri.OriginalString;           
        }

        /// <summary>
        /// Tries machineUri/currentSegment and, while that target path is taken, moves to the next
        /// numbered name: "Music/", "Music1/", "Music2/" and so on. Each collision adds one level
        /// of recursion.
        /// </summary>
        public static Uri CheckAndChangePath(Uri machineUri, string originalSegment, string currentSegment, string nextSegment, int postfix, DeviceItem targetDeviceItem)
        {
            if (targetDeviceItem == null)
            {
                throw new ArgumentNullException("targetDeviceItem");
            }

            Uri diskTree = new Uri(machineUri, new Uri(currentSegment, UriKind.Relative));
            if (targetDeviceItem.TargetPathExists(diskTree.OriginalString))
            {
                string postFixString = postfix.ToString(CultureInfo.CurrentCulture);
                currentSegment = nextSegment;
                // The next name always comes from the original segment, so numbers replace one
                // another rather than piling up as "Music12/".
                nextSegment = originalSegment.Insert(originalSegment.Length - 1, postFixString);
                postfix += 1;
                return CheckAndChangePath(machineUri, originalSegment, currentSegment, nextSegment, postfix, targetDeviceItem);
            }
            return diskTree;
        }

        /// <summary>
        /// Transcode the media item and copy onto the TargetDevice
        /// </summary>        
        /// <param name="sourceFile">The Source file Uri.</param>
        /// <param name="transcoderInfo">The transcoder information instance.</param>
        /// <param name="isHardwareAccelerationEnabled">Whether hardware acceleration enabled.</param>
        /// <returns>
        /// The destination Uri
        /// </returns>
        /// <exception cref="ArgumentNullException">encapsulates the argument exception.</exception>
        protected override Uri TranscodeAndCopy(IOperatingMediaItem sourceFile, TranscoderInfo transcoderInfo, bool isHardwareAccelerationEnabled)
        {
            // This condition should never arise but this task is used directly from device extension so there it could happened by mistake for non-media items.
            return null;
        }
        #endregion
    }
}
