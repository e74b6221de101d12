/*
 * Copies media items from a device into a local target folder, registers each copy in the local
 * media library and can delete the source afterwards. ProcessItem builds the target path and
 * copies the file, then calls AddOneFile, which reads metadata and, through AddFile, adds or
 * updates the library entry. Newly created entries are collected in syncFiles and stay pending
 * until OnFinished. OnFinished saves the library and tags those files in one pass, so it must run
 * after every item is processed. In DeviceSync operations a copy that matches an existing library
 * file by import hash goes to that file's location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nero.Framework.MediaLibrary;
using Nero.Framework.MediaLibrary.Helper;
using Nero.Framework.SmmContracts.MediaLibrary;
using Nero.Framework.Toolkit;
using Nero.MediaLibrary;
using Olymp.DeviceOperations;
using Nero.DeviceManagerLibrary;
using NMDataServicesLib;
using System.Windows.Threading;
using DeviceType = Olymp.DeviceOperations.DeviceType;
using Nero.FileScannerLib;
using Olymp.IndexingManager;
using SyncLibrary.Framework;

namespace DeviceSync
{
    /// <summary>
    /// Each item's target is the fixed targetFolder plus the item's file name and extension.
    /// </summary>
    internal class SyncMediaToPCTask : DeviceTask
    {
        /// <summary>
        /// Set once by the constructor; when true, ProcessItem deletes each source only after its
        /// copy succeeded and was registered.
        /// </summary>
        public bool ShouldEraseSource
        {
            get;
            private set;
        }

        /// <summary>
        /// Filled by AddFile with files created in the library during this task and consumed in
        /// OnFinished. Files that were already in the library are never added.
        /// </summary>
        IList<FileUpdateInfo> syncFiles = new List<FileUpdateInfo>();

        internal SyncMediaToPCTask(IEnumerable<IOperatingMediaItem> items, string targetFolder, OperationType type, bool shouldErase)
            : base(items)
        {
            OperationType = type;
            TargetDeviceType = DeviceType.Local;
            ShouldEraseSource = shouldErase;
            this.targetFolder = targetFolder;
        }

        protected override bool CanProcessItem(IOperatingMediaItem operatingItem)
        {
            // A null targetFolder rejects every item here, before ProcessItem runs.
            if (!base.CanProcessItem(operatingItem)) return false;
            if (targetFolder == null) return false;
            return true;
        }

        protected override void ProcessItem(IOperatingMediaItem operatingItem)
        {
            if (operatingItem == null) throw new ArgumentNullException("operatingItem");

            // Only the sync engine's cancel flag is checked here, not IsAborted.
            if (SyncEngineHelper.Instance.IsCanceled)
            {
                operatingItem.Result = ItemResult.Canceled;
                return;
            }

            string targetPath = null;

            if (!string.IsNullOrEmpty(targetFolder))
            {
                // The target name is the item's file name plus its extension, e.g. folder C:\Pics
                // with photo and .jpg gives C:\Pics\photo.jpg.
                targetPath = System.IO.Path.Combine(targetFolder, operatingItem.FileName + operatingItem.Extension);
            }            

            // Paths longer than 260 characters are refused as errors rather than passed to the
            // copy. A 250-character folder plus a separator and a 10-character name gives 261 and
            // fails.
            if (string.IsNullOrEmpty(targetPath) || targetPath.Length > maxLength)
            {
                operatingItem.Result = ItemResult.Error;
                return;
            }

            var targetUri = new Uri(targetPath);

            // 0 is used for new files; 4 is used when the file already exists locally or in the
            // library.
            int copyFileOption = 0;
            Nero.Framework.MediaLibrary.File currentFile = null;
            if (OperationType == OperationType.DeviceSync)
            {
                // Because of short-circuiting, GetExistedFile is only queried when no file exists
                // at targetPath, so currentFile stays null whenever that file exists.
                if (System.IO.File.Exists(targetPath) || (currentFile = GetExistedFile(operatingItem)) != null)
                {
                    copyFileOption = 4;
                    // Runs inside the library's Invoke at Normal priority, and it changes
                    // targetUri before the copy below uses it.
                    MediaLibraries.LocalLibrary.Invoke((mediaLibrary) =>
                    {
                        if (currentFile != null)
                        {
                            try
                            {
                                if (System.IO.Directory.Exists(new System.IO.FileInfo(targetPath).DirectoryName))
                                {
                                    // Directory.Delete without recursion only removes an empty
                                    // folder. A non-empty one throws an IO error, which is traced
                                    // and ignored below.
                                    System.IO.Directory.Delete(new System.IO.FileInfo(targetPath).DirectoryName);
                                }
                            }
                            catch (Exception e)
                            {
                                if (e.IsIORelatedException())
                                {
                                    System.Diagnostics.Trace.TraceInformation(e.ToString());
                                }
                                else
                                {
                                    throw;
                                }
                            }
                            // The copy is redirected to where the matching library file already
                            // lives, so the existing entry is replaced rather than duplicated.
                            targetUri = currentFile.Uri;
                        }
                    }, DispatcherPriority.Normal);
                }
            }

            try
            {
                // The copy's returned path becomes ResultFile, while the library entry is built
                // from targetUri.
                var result = operatingItem.Device.CopyFile(operatingItem.Uri, targetUri, operatingItem.MediaItem, copyFileOption, Progress);

                var newMediaItem = new Olymp.Sdk.ViewModels.GenericMediaItem(targetUri);
                AddOneFile(operatingItem.FileId, newMediaItem);
                operatingItem.ResultFile = new Uri(result);
                // The source is deleted only after the copy is made and registered, so a failed
                // delete leaves the item an error but keeps the copy in the library.
                if (ShouldEraseSource)
                {
                    operatingItem.Device.DeleteFile(operatingItem.Uri);
                }
                operatingItem.Result = ItemResult.Success;
            }
            catch (Exception e)
            {
                // Result is set to Error before the type check, so even exceptions that are
                // rethrown leave the item marked as an error.
                operatingItem.Result = ItemResult.Error;
                // Transfer and IO failures are traced as warnings and processing continues with
                // the next item. Any other exception propagates.
                if (e is MediaTransferException || e.IsIORelatedException())
                {
                    System.Diagnostics.Trace.TraceWarning(e.ToString());
                }
                else
                {
                    throw;
                }
            }
        }

        private static Nero.Framework.MediaLibrary.File GetExistedFile(IOperatingMediaItem operatingItem)
        {
            // Returns the first library file whose HashValueAtImport equals the item's FileId,
            // skipping files with no hash. It returns null when none match.
            return MediaLibraries.LocalLibrary.Invoke(
                mediaLibrary =>
                    mediaLibrary.Entities.File.Where(file => !string.IsNullOrEmpty(file.HashValueAtImport))
                        .FirstOrDefault(file => file.HashValueAtImport == operatingItem.FileId), DispatcherPriority.Normal);
        }

        protected override void OnFinished()
        {
            // The base runs first, then the library is saved before tags are added to the files
            // collected in syncFiles.
            base.OnFinished();
            MediaLibraries.LocalLibrary.Invoke(mediaLibrary =>
            {
                // Save the extracted metadata to database
                mediaLibrary.Save();

                var fileMetaPairList = syncFiles.Select(item => new KeyValuePair<File, MetadataProvider>(item.FileEntity, item.Metadata));
                mediaLibrary.AddTagsToFiles(fileMetaPairList);

            }, DispatcherPriority.Normal);
        }

        private void AddOneFile(string hashValueAtImport, Nero.MediaLibrary.IUIMediaItem mediaItem)
        {
            Action<Nero.Framework.MediaLibrary.MediaLibrary> addFileAction = (mediaLibrary) =>
            {
                // The drive is looked up from the drive part of the local path; if that drive is
                // not connected in the library, nothing is added.
                var drive = mediaLibrary.FindConnectedDrive(LibraryPathHelper.GetLocalDriveNamePart(mediaItem.Uri.LocalPath));
                if (drive != null)
                {
                    FileUpdateInfo fileUpdateInfo = new FileUpdateInfo(drive, mediaItem.Uri);
                    MetadataProvider provider = MetadataProvider.Create(fileUpdateInfo.FileUri);
                    // Metadata is kept only for media kinds other than plain File. Without it
                    // AddFile is not called, so plain files are never registered.
                    if (provider.MediaKind != MediaKind.File)
                    {
                        fileUpdateInfo.Metadata = provider;
                    }

                    if (fileUpdateInfo.Metadata != null)
                        AddFile(mediaLibrary, fileUpdateInfo, drive, hashValueAtImport, mediaItem);
                }
            };

            Nero.MediaLibrary.MediaLibraries.LocalLibrary.Invoke(addFileAction, DispatcherPriority.Normal);
        }

        private void AddFile(Nero.Framework.MediaLibrary.MediaLibrary mediaLibrary, FileUpdateInfo fileUpdateInfo, Nero.Framework.MediaLibrary.Drive drive, string hashValueAtImport, Nero.MediaLibrary.IUIMediaItem mediaItem)
        {            
            var fileSystem = LocalFileSystem.Instance;
            var fileInfo = fileSystem.GetFileInfo(fileUpdateInfo.FileUri);
            var directoryName = fileSystem.GetDirectoryName(fileUpdateInfo.FileUri);

            var fileName = LibraryPathHelper.GetFileNamePart(fileUpdateInfo.FileUri);
            var folderName = LibraryPathHelper.GetFolderNamePart(directoryName);

            // The folder is obtained from the library for the drive and folder name, and the file
            // is then looked up inside it.
            Folder folder = mediaLibrary.ForceFolder(drive, folderName);

            var existing = folder.GetFile(fileUpdateInfo.FileUri);
            if (existing == null)
            {
                // Add the file
                var file = File.CreateFile(0, folder.PKFolder, fileName, LibraryPathHelper.GetExtensionPart(fileUpdateInfo.FileUri), fileUpdateInfo.Metadata.FileSize,
                    fileInfo.LastWriteTimeUtc, fileInfo.CreationTimeUtc, mediaItem.MediaKind.ToString(), fileSystem.GetLocalizedFolderName(directoryName),
                    Nero.Framework.MediaLibrary.MediaLibrary.GenerateGuid(), DateTime.Now);

                file.Folder = folder;
                file.Title = fileName;
                // Files that need an explicit thumbnail start as NotChecked; all others are marked
                // Found straight away.
                file.ThumbnailState = file.NeedsExplicitThumbnail ? ThumbnailState.NotChecked : ThumbnailState.Found;
                mediaLibrary.Entities.AddToFile(file);

                fileUpdateInfo.FileEntity = file;
                this.syncFiles.Add(fileUpdateInfo);
                // Assigning the new entry to existing lets the hash and metadata update below
                // apply to new and already-known files alike.
                existing = file;
            }
            //update here for HashValueAtImport, in case the hash is not added for existing files.
            existing.HashValueAtImport = hashValueAtImport;
            existing.UpdateMetadataFrom(fileUpdateInfo.Metadata);
        }

        private const int maxLength = 260;

        private string targetFolder;

    }
}
