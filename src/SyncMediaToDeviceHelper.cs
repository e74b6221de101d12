/*
 * Plans and records copies of media from the local library to a device. It turns a sync item into
 * a target path on the device, copies a device-side file to a local temp file when needed, decides
 * whether transcoding is needed, and keeps the device and sync databases in step after a copy or a
 * removal. Target paths start from the storage path given by DeviceDBHelper and add folders named
 * after the album, artist, playlist or face group and the creation date, with each segment
 * escaped. Database work runs in delegates passed to the local, device and sync library Invoke
 * methods, and the variables those delegates set are read after Invoke returns. A static path
 * list, shared by all callers, records paths already seen.
 */
namespace DeviceSync
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Objects;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using DeviceSync.SyncImpl;
    using Microsoft.Win32.SafeHandles;
    using Nero.DeviceManagerLibrary;
    using Nero.FileScannerLib;
    using Nero.Framework.MediaLibrary;
    using Nero.Framework.MediaLibrary.Extensions;
    using Nero.Framework.MediaLibrary.Helper;
    using Nero.Framework.Toolkit;
    using Nero.Library.Extensions;
    using Nero.MediaLibrary;
    using Olymp.DeviceOperations;
    using Olymp.IndexingManager;
    using File = Nero.Framework.MediaLibrary.File;

    /// <summary>
    /// Every member is static, and the only state is the shared path list.
    /// </summary>
    internal class SyncMediaToDeviceHelper
    {
        /// <summary>
        /// Shared by all callers for the life of the process. Only CheckAndAddPathToCache adds to
        /// it, and only when the path is absent, so each path appears at most once and
        /// RemoveFilePath clears it fully.
        /// </summary>
        private static IList<string> filePaths = new List<string>();

        /// <summary>
        /// Gets the virtual album name.
        /// </summary>
        /// <param name="fkList">The key of the sync list: a playlist or a face group.</param>
        /// <returns>The album name.</returns>
        public static string GetVirtualAlbumName(long fkList)
        {
            string virtualAlbumName = string.Empty;

            // The delegate runs against the local library. virtualAlbumName is read after Invoke
            // returns, so the result is whatever the delegate assigned.
            Nero.MediaLibrary.MediaLibraries.LocalLibrary.Invoke(
                mediaLibrary =>
                {
                    // The key is first looked up as a playlist; FirstOrDefault yields null when no
                    // playlist matches.
                    virtualAlbumName = mediaLibrary.Entities.Playlist
                                                    .Where(item => item.PKPlaylist == fkList)
                                                    .Select(item => item.Name).FirstOrDefault();
                    // The same key is tried as a face group only when no playlist name was found
                    // or it is empty, so a playlist wins when both tables hold the key.
                    if (string.IsNullOrEmpty(virtualAlbumName))
                    {
                        virtualAlbumName = mediaLibrary.Entities.FaceGroup
                                                        .Where(item => item.PKGroup == fkList)
                                                        .Select(item => item.GroupName).FirstOrDefault();
                    }
                },
                System.Windows.Threading.DispatcherPriority.Normal);

            // May be null or empty when neither table matches; callers test it with IsNullOrEmpty
            // and use "Unknown Album" instead.
            return virtualAlbumName;
        }

        /// <summary>
        /// Gets the local source file.
        /// </summary>
        /// <param name="operatingItem">The operating item.</param>
        /// <returns>Operating item on local.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Need it")]
        public static IOperatingMediaItem GetLocalSourceFile(IOperatingMediaItem operatingItem)
        {
            if (operatingItem == null)
            {
                throw new ArgumentNullException("operatingItem");
            }

            // An item already addressed by a file URI is local and is returned unchanged, with no
            // copy made.
            if (operatingItem.Uri.IsFile)
            {
                return operatingItem;
            }

            // Otherwise the device file is copied into a newly generated temp folder under its own
            // name plus extension; for example, FileName "song" with Extension ".mp3" gives
            // song.mp3 inside that folder.
            string tempFolder = DeviceOperationHelper.GenerateTempFolder();
            string tempLocalFilePath = Path.Combine(tempFolder, operatingItem.FileName + operatingItem.Extension);
            Uri tempUri = new Uri(tempLocalFilePath);
            CopyResult result = DeviceOperationHelper.Copy(operatingItem.Device, operatingItem.Uri, tempUri, null, 4, null);
            if (result.Result == ItemResult.Succeed)
            {
                // On success a new item is built from the copied file for the same device, and the
                // caller gets this item, not the one passed in.
                return DeviceOperationHelper.CreateOperatingItem(result.ResultFile, true, operatingItem.Device);
            }

            // On failure the copy result is written back onto the passed item so the caller can
            // read why, and null is returned.
            operatingItem.Result = result.Result;
            return null;
        }

        /// <summary>
        /// Deletes the file on the device and mtp.db.
        /// </summary>
        /// <param name="deviceItem">The device item.</param>
        /// <param name="operatingItem">The operating item.</param>
        public static void RemoveObsoleteFileFromDevice(DeviceItem deviceItem, IOperatingMediaItem operatingItem)
        {
            if (deviceItem == null)
            {
                throw new ArgumentNullException("deviceItem");
            }

            if (operatingItem == null)
            {
                throw new ArgumentNullException("operatingItem");
            }

            string filePath = string.Empty;
            string deviceFilePath = string.Empty;
            long fkFile = 0;
            // Stays null when the device has no URL, and that turns off the device path and
            // playlist cleanup further down.
            DesktopClientLib.ServiceHttpClient.ServiceClient serviceClient = null;
            if (deviceItem.DeviceUrl != null)
            {
                serviceClient = DeviceExtensions.GetServiceClient(deviceItem.DeviceUrl);
            }

            // Used to cut the device root off stored file locations, so each audio record's
            // location must start with this root or the Substring below throws.
            string deviceRootPath = deviceItem.CurrentVolumeInfo.Uri.OriginalString;
            // Both sync records for the item are removed and saved before anything is touched on
            // the device, so the records are gone even if the device delete is later skipped.
            SyncMediaLibraryAdapter.Instance.Invoke(
                syncMediaLibrary =>
                {
                    // Matches the record whose source and target drives are swapped relative to
                    // the item and whose FKSyncFrom equals the item's file key; that record's
                    // FKFile is the device library key removed at the end.
                    Right rightEntity = syncMediaLibrary.SyncEntities.Right
                                                        .Where(item => item.FKSourceDrive == ((OperatingMediaItem)operatingItem).FKTarget &&
                                                            item.FKTargetDrive == ((OperatingMediaItem)operatingItem).FKSource &&
                                                            item.FKSyncFrom == ((OperatingMediaItem)operatingItem).FKFile)
                                                        .FirstOrDefault();

                    // The context check means DeleteObject is only called on an entity tracked by
                    // this same context, which Entity Framework requires.
                    if (rightEntity != null && rightEntity.Context == syncMediaLibrary.SyncEntities)
                    {
                        // The device path escapes the file name; for example, location "X/Music/"
                        // with name "My Song" and ".mp3" gives "X/Music/My%20Song.mp3".
                        filePath = Path.Combine(rightEntity.FileLocation, Uri.EscapeDataString(rightEntity.FileName) + rightEntity.Extension);
                        fkFile = rightEntity.FKFile;
                        if (operatingItem.MediaKind == Nero.Framework.SmmContracts.MediaLibrary.MediaKind.Audio && serviceClient != null)
                        {
                            // For audio with a service client, a second path in the device's own
                            // terms is built. Example: root "X/" and location "X/Music/A%20B/"
                            // give "Music/A B/"; with storage directory "S" this becomes
                            // "S/Music/A B/", and the unescaped name and extension follow.
                            var audioFileRelativeLocation = Uri.UnescapeDataString(rightEntity.FileLocation.Substring(deviceRootPath.Length));
                            var rootPath = DesktopClientLib.Services.FileService.getEnvironmentInfo(serviceClient, null).externalStorageDirectory + Path.AltDirectorySeparatorChar;
                            audioFileRelativeLocation = rootPath + audioFileRelativeLocation;
                            deviceFilePath = audioFileRelativeLocation + rightEntity.FileName;
                            deviceFilePath += rightEntity.Extension;
                        }

                        syncMediaLibrary.SyncEntities.DeleteObject(rightEntity);
                    }

                    // This record is matched with the drives in the item's own order and with the
                    // item's file key.
                    var leftEntity = syncMediaLibrary.SyncEntities.Left
                                                        .Where(item => item.FKSourceDrive == ((OperatingMediaItem)operatingItem).FKSource &&
                                                            item.FKTargetDrive == ((OperatingMediaItem)operatingItem).FKTarget &&
                                                            item.FKFile == ((OperatingMediaItem)operatingItem).FKFile)
                                                        .FirstOrDefault();
                    if (leftEntity != null && leftEntity.Context == syncMediaLibrary.SyncEntities)
                    {
                        syncMediaLibrary.SyncEntities.DeleteObject(leftEntity);
                    }

                    // Save runs even when neither record was found.
                    syncMediaLibrary.Save();
                });

            // filePath is set only when the swapped record existed; without that record nothing on
            // the device is deleted.
            if (!string.IsNullOrEmpty(filePath))
            {
                if (deviceItem != null && DeviceOperationHelper.FileExists(new Uri(filePath)))
                {
                    deviceItem.DeleteFile(new Uri(filePath));

                    // Playlist cleanup runs only for audio with a service client, which is exactly
                    // when deviceFilePath was filled in above.
                    if (operatingItem.MediaKind == Nero.Framework.SmmContracts.MediaLibrary.MediaKind.Audio && serviceClient != null)
                    {
                        IList<long> playlistIds = new List<long>();
                        // Collects every local playlist that holds the item's file, so the device
                        // copy is taken out of each of them.
                        Nero.MediaLibrary.MediaLibraries.LocalLibrary.Invoke(
                            mediaLibrary =>
                            {
                                    playlistIds = mediaLibrary.Entities.PlaylistFile
                                                  .Where(item => item.FKFile ==  ((OperatingMediaItem)operatingItem).FKFile)
                                                  .Select(item => item.FKPlaylist)
                                                  .ToList();
                            }, System.Windows.Threading.DispatcherPriority.Normal);

                        SyncFacade.RemoveItemFromDevicePlaylist(deviceItem, deviceFilePath, playlistIds);
                    }
                }
            }

            // fkFile stays 0 when no swapped record was found, and then the device library entry
            // is left alone.
            if (fkFile > 0)
            {
                Nero.MediaLibrary.MediaLibraries.DeviceLibrary.Invoke(
                    mediaLibrary =>
                    {
                        File file = File.GetFile(mediaLibrary.Entities, fkFile);
                        // Files already flagged as deleted, or tracked by another context, are
                        // skipped; Save still runs.
                        if (file != null && file.Context == mediaLibrary.Entities && !file.IsDeleted)
                        {
                            mediaLibrary.Entities.DeleteObject(file);
                        }

                        mediaLibrary.Save();
                    }, System.Windows.Threading.DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// Updates to media library.
        /// </summary>
        /// <param name="operatingItem">The operating item.</param>
        public static void UpdateToMediaLibrary(IOperatingMediaItem operatingItem)
        {
            // The same file system instance serves the directory and file lookups here and in
            // AddFile and UpdateFile.
            GenericFileSystem fileSystem = GenericFileSystem.Instance;
            MediaLibraries.DeviceLibrary.Invoke(
                mediaLibrary =>
                {
                    try
                    {
                        // A null drive name skips all entity work; only a trace message and the
                        // save remain.
                        string driveName = LibraryPathHelper.GetDriveNamePart(operatingItem.ResultFile);

                        if (driveName != null)
                        {
                            // The drive and the folder that hold the result file are taken from
                            // the device library by name before the file itself is looked up in
                            // that folder.
                            Drive drive = mediaLibrary.ForceDrive(driveName);
                            FileUpdateInfo fileUpdateInfo = new FileUpdateInfo(drive, operatingItem.ResultFile);
                            string folderRelativePath = LibraryPathHelper.GetFolderNamePart(drive.DriveName, fileSystem.GetDirectoryName(fileUpdateInfo.FileUri));
                            var folder = mediaLibrary.ForceFolder(drive, folderRelativePath);
                            MetadataProvider metadata = MetadataProvider.Create(fileUpdateInfo.FileUri);
                            fileUpdateInfo.Metadata = metadata;
                            // Without metadata nothing is added or changed, and the file is only
                            // traced.
                            if (fileUpdateInfo.Metadata != null)
                            {
                                // Looks for an existing entity for this URI in the folder: if
                                // there is none, a new entity is added; if there is one, it is
                                // refreshed in place.
                                fileUpdateInfo.FileEntity = folder.GetFile(fileUpdateInfo.FileUri);
                                if (fileUpdateInfo.FileEntity == null)
                                {
                                    AddFile(fileSystem, mediaLibrary, folder, fileUpdateInfo);
                                }
                                else
                                {
                                    UpdateFile(fileSystem, fileUpdateInfo);
                                }
                            }
                            else
                            {
                                Trace.TraceInformation(String.Format(CultureInfo.CurrentCulture, "CopyToDeviceTask-UpdateToMediaLibrary: file '{0}' Metadata == null", fileUpdateInfo.FileUri));
                            }
                        }
                        else
                        {
                            Trace.TraceInformation("driveName is null!");
                        }

                        // This is inside the try, so any exception skips the save and this call's
                        // pending changes are not written.
                        mediaLibrary.Save();
                    }
                    catch (ArgumentException ae)
                    {
                        // An ArgumentException is logged as a failed metadata extraction and
                        // swallowed.
                        Trace.TraceInformation("Metadata extraction failed: " + operatingItem.ResultFile + "\n" + ae.ToString());
                    }
                    catch (Exception ex)
                    {
                        // COM errors from the media layer and IO errors are reported through
                        // Trace.Fail and swallowed; every other exception is rethrown out of the
                        // delegate.
                        if (ex.IsSmmComException() || ex.IsIORelatedException())
                        {
                            Trace.Fail("UpdateToMediaLibrary: " + operatingItem.ResultFile + "\n" + ex.ToString());
                        }
                        else
                        {
                            throw;
                        }
                    }
                }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Adds the file.
        /// </summary>
        /// <param name="fileSystem">The file system to use.</param>
        /// <param name="mediaLibrary">The source media library.</param>
        /// <param name="folder">Parent folder of the file.</param>
        /// <param name="fileUpdateInfo">The file update info.</param>
        private static void AddFile(IFileSystem fileSystem, MediaLibrary mediaLibrary, Folder folder, FileUpdateInfo fileUpdateInfo)
        {
            var fileInfo = fileSystem.GetFileInfo(fileUpdateInfo.FileUri);
            // If the file can no longer be read from the file system, nothing is added.
            if (fileInfo == null)
            {
                return;
            }

            Uri parentUri = fileSystem.GetDirectoryName(fileInfo.Uri);
            string filename = LibraryPathHelper.GetFileNamePart(fileInfo.Uri);

            // Passes 0 as the key. Size and media kind come from the extracted metadata, the times
            // from the file system in UTC, plus the localized parent folder name, a fresh Guid and
            // the current local time.
            File file = File.CreateFile(
                0L,
                folder.PKFolder,
                LibraryPathHelper.GetFileNamePart(fileUpdateInfo.FileUri),
                LibraryPathHelper.GetExtensionPart(fileUpdateInfo.FileUri),
                fileUpdateInfo.Metadata.FileSize,
                fileInfo.LastWriteTimeUtc,
                fileInfo.CreationTimeUtc,
                fileUpdateInfo.Metadata.MediaKind.ToString(),
                fileSystem.GetLocalizedFolderName(parentUri),
                MediaLibrary.GenerateGuid(),
                DateTime.Now);

            file.Folder = folder;
            file.Title = filename;
            // Only files that need an explicit thumbnail are queued for one; all others are marked
            // complete at once.
            file.ThumbnailState = file.NeedsExplicitThumbnail ? ThumbnailState.Waiting : ThumbnailState.Complete;
            file.UpdateMetadataFrom(fileUpdateInfo.Metadata);
            // This only adds the entity to the context; it is written when UpdateToMediaLibrary
            // saves.
            mediaLibrary.Entities.AddToFile(file);
        }

        /// <summary>
        /// Updates the file.
        /// </summary>
        /// <param name="fileSystem">The file system to use.</param>
        /// <param name="fileUpdateInfo">The file to update.</param>
        private static void UpdateFile(IFileSystem fileSystem, FileUpdateInfo fileUpdateInfo)
        {
            var fileInfo = fileSystem.GetFileInfo(fileUpdateInfo.FileUri);
            // If the file is gone from disk, the entity is left unchanged.
            if (fileInfo == null)
            {
                return;
            }

            File file = fileUpdateInfo.FileEntity;
            // Every refresh queues a new thumbnail and assigns a new Guid, whether or not the
            // content changed.
            file.ThumbnailState = ThumbnailState.Waiting;
            file.FileModificationTime = fileInfo.LastWriteTimeUtc;
            file.UpdateMetadataFrom(fileUpdateInfo.Metadata);
            file.Guid = MediaLibrary.GenerateGuid();
            // The hidden flag and the error state are reset only when an error is recorded.
            if (file.ErrorState != (int)DatabaseFileErrorState.None)
            {
                // A null IsHidden counts as not hidden.
                if (file.IsHidden == true)
                {
                    // Unhide these files as they might be hidden by background error detection.
                    file.IsHidden = false;
                }

                // Clear current error
                file.ErrorState = (int)DatabaseFileErrorState.None;
            }
        }

        /// <summary>
        /// Gets the target file.
        /// </summary>
        /// <param name="operatingItem">The operating item.</param>
        /// <param name="targetFileExtension">The target file extension.</param>
        /// <param name="targetVolume">The target volume.</param>
        /// <param name="targetDeviceItem">The target device item.</param>
        /// <param name="isCheckAndCreate">If setting checked, if not exists, will not create the folder you pnly get the path.</param>
        /// <returns>The target file uri.</returns>
        public static Uri GetTargetFile(IOperatingMediaItem operatingItem, string targetFileExtension, Uri targetVolume, DeviceItem targetDeviceItem, bool isCheckAndCreate)
        {
            if (operatingItem == null)
            {
                throw new ArgumentNullException("operatingItem");
            }

            // With no device, or a device with no volumes, the result is null rather than an
            // exception.
            if (targetDeviceItem == null || targetDeviceItem.VolumeCount <= 0)
            {
                return null;
            }

            Uri uri = null;

            // Audio and video share one path builder and pictures use another; any other kind
            // falls to default and returns null.
            switch (operatingItem.MediaKind)
            {
                case Nero.Framework.SmmContracts.MediaLibrary.MediaKind.Audio:
                case Nero.Framework.SmmContracts.MediaLibrary.MediaKind.Video:
                    uri = GetTargetMediaFile(operatingItem, targetFileExtension, targetVolume, targetDeviceItem, isCheckAndCreate);

                    break;

                case Nero.Framework.SmmContracts.MediaLibrary.MediaKind.Picture:

                    uri = GetTargetImageFile(operatingItem, targetFileExtension, targetVolume, targetDeviceItem, isCheckAndCreate);
                    break;

                default:
                    break;
            }

            return uri;
        }

        /// <summary>
        /// Builds the picture path as storage path, then year folder, then album folder, then file
        /// name and extension. The album is the name of the sync list's playlist or face group, and
        /// each segment is escaped.
        /// </summary>
        private static Uri GetTargetImageFile(IOperatingMediaItem operatingItem, string targetFileExtension, Uri targetVolume, DeviceItem targetDeviceItem, bool isCheckAndCreate)
        {
            if (operatingItem == null)
            {
                throw new ArgumentNullException("operatingItem");
            }

            if (targetDeviceItem == null || targetDeviceItem.VolumeCount <= 0)
            {
                return null;
            }

            // This is the base storage path for this volume and media kind. With isCheckAndCreate
            // a missing base folder gives null; without it the device is never queried for folders
            // and only the path is computed.
            var baseUri = DeviceDBHelper.QueryStoragePath(targetDeviceItem, targetVolume, operatingItem.MediaKind);
            if (isCheckAndCreate)
            {
                if (!targetDeviceItem.FolderExists(baseUri))
                {
                    return null;
                }
            }

            var uri = new Uri(baseUri.OriginalString.AddTrailingAltDirectorySeparator());
            Uri folderUri = null;
            // FKList and FKFile are read from the item as a SyncOperatingMediaItem.
            var opItem = operatingItem as SyncOperatingMediaItem;
            File sourceFile = null;

            var album = GetVirtualAlbumName(opItem.FKList);
            MediaLibraries.LocalLibrary.Invoke(
                mediaLibrary =>
                {
                    sourceFile = mediaLibrary.Entities.File
                                            .Where(file => file.PKFile == opItem.FKFile).FirstOrDefault();
                },
                System.Windows.Threading.DispatcherPriority.Normal);

            // The year comes from the item creation time when set, otherwise from the file
            // creation time; if the file is not in the local library, MinValue marks the date as
            // unknown.
            var createDate = sourceFile == null ? DateTime.MinValue : (sourceFile.ItemCreationTime ?? sourceFile.FileCreationTime);
            album = string.IsNullOrEmpty(album) ? "Unknown Album" : album;
            // For example, an item created in 2013 gives "2013", and no date gives "Unknown Year".
            var yearString = createDate.Equals(DateTime.MinValue) ? "Unknown Year" : createDate.ToString("yyyy", CultureInfo.CurrentCulture);
            album = StringHelper.SafeString(album);
            // The album is cleaned by SafeString and then escaped, so "My Trip" becomes
            // "My%20Trip".
            album = Uri.EscapeDataString(album);
            // Example: base "B/", year 2013 and album "My Trip" give the folder
            // "B/2013/My%20Trip/".
            Uri yearFolderUri = new Uri(uri.OriginalString + yearString);
            Uri yearFolderUriWithTailingSlash = new Uri(yearFolderUri.OriginalString.AddTrailingAltDirectorySeparator());
            Uri albumUri = new Uri(yearFolderUriWithTailingSlash.OriginalString + album);
            folderUri = new Uri(albumUri.OriginalString.AddTrailingAltDirectorySeparator());

            if (isCheckAndCreate)
            {
                if (!targetDeviceItem.FolderExists(folderUri))
                {
                    // If the album folder cannot be created, the file goes straight into the base
                    // storage folder; an ArgumentOutOfRangeException while querying that path
                    // again gives null.
                    if (!targetDeviceItem.CreateFolder(folderUri))
                    {
                        // So when creating album with ms local id exists fails, for phone.
                        // I don't know why, but if catch that exception only use the basePath.
                        try
                        {
                            folderUri = new Uri(DeviceDBHelper.QueryStoragePath(targetDeviceItem, targetVolume, operatingItem.MediaKind).OriginalString.AddTrailingAltDirectorySeparator());
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            return null;
                        }
                    }
                }
            }

            // The file name is cleaned by SafeString, and an empty result becomes "Unknown File".
            var fileName = StringHelper.SafeString(operatingItem.FileName);
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = "Unknown File";
            }

            // The name and extension are escaped together and appended; for example, "IMG 1" with
            // ".jpg" in the folder above gives "B/2013/My%20Trip/IMG%201.jpg".
            var fileNameUri = new Uri(Uri.EscapeDataString(fileName + targetFileExtension), UriKind.Relative);
            Uri targetUri = new Uri(folderUri.OriginalString + fileNameUri.OriginalString);
            return targetUri;
        }

        /// <summary>
        /// Gets the target media file.
        /// </summary>
        /// <param name="operatingItem">The operation item.</param>
        /// <param name="targetFileExtension">The target file extension.</param>
        /// <param name="targetVolume">The target volume.</param>
        /// <param name="targetDeviceItem">The target device item.</param>
        /// <param name="isCheckAndCreate">If setting checked, if not exists, will not create the folder you pnly get the path.</param>
        /// <returns>The base path.</returns>
        private static Uri GetTargetMediaFile(IOperatingMediaItem operatingItem, string targetFileExtension, Uri targetVolume, DeviceItem targetDeviceItem, bool isCheckAndCreate)
        {
            if (operatingItem == null)
            {
                throw new ArgumentNullException("operatingItem");
            }

            if (targetDeviceItem == null || targetDeviceItem.VolumeCount <= 0)
            {
                return null;
            }

            // This is the same base-path step and existence check as for pictures.
            var baseUri = DeviceDBHelper.QueryStoragePath(targetDeviceItem, targetVolume, operatingItem.MediaKind);
            if (isCheckAndCreate)
            {
                if (!targetDeviceItem.FolderExists(baseUri))
                {
                    return null;
                }
            }

            var uri = new Uri(baseUri.OriginalString.AddTrailingAltDirectorySeparator());
            Uri folderUri = null;
            var opItem = operatingItem as SyncOperatingMediaItem;
            File sourceFile = null;

            MediaLibraries.LocalLibrary.Invoke(
                mediaLibrary =>
                {
                    sourceFile = mediaLibrary.Entities.File
                                            .Where(file => file.PKFile == opItem.FKFile).FirstOrDefault();
                },
                System.Windows.Threading.DispatcherPriority.Normal);

            string album = string.Empty;
            // Videos are grouped under the sync list's playlist or face group name; audio is
            // grouped under the album tag of the source file.
            if (operatingItem.MediaKind == Nero.Framework.SmmContracts.MediaLibrary.MediaKind.Video)
            {
                var virtualAlbum = GetVirtualAlbumName(opItem.FKList);
                album = string.IsNullOrEmpty(virtualAlbum) ? "Unknown Album" : virtualAlbum;
            }
            else
            {
                // A missing source file or empty tag gives "Unknown Album". An album containing
                // any character that is invalid in a file name is replaced whole by that fallback
                // rather than stripped.
                album = sourceFile == null ? "Unknown Album" : string.IsNullOrEmpty(sourceFile.Album) ? "Unknown Album" : sourceFile.Album;
                var invalidChars = Path.GetInvalidFileNameChars();
                if (invalidChars.Any(item => album.Contains(item)))
                {
                    album = "Unknown Album";
                }
            }
            
            album = Uri.EscapeDataString(album);

            // The artist follows the same rule; for example, "AC/DC" contains '/', which is an
            // invalid file-name character, so it becomes "Unknown Artist", escaped to
            // "Unknown%20Artist".
            var artist = sourceFile == null ? "Unknown Artist" : string.IsNullOrEmpty(sourceFile.Artist) ? "Unknown Artist" : sourceFile.Artist;
            var invalid = Path.GetInvalidFileNameChars();
            if (invalid.Any(item => artist.Contains(item)))
            {
                artist = "Unknown Artist";
            }

            artist = Uri.EscapeDataString(artist);
            // A missing source file gives "Unknown Year", as for pictures.
            var createDate = sourceFile == null ? DateTime.MinValue : (sourceFile.ItemCreationTime ?? sourceFile.FileCreationTime);
            // Videos use a month and year folder; for example, a file created in March 2014 gives
            // "03.2014".
            string monthAndYearString = createDate.Equals(DateTime.MinValue) ? "Unknown Year" : createDate.ToString("MM.yyyy", CultureInfo.CurrentCulture);
            Uri artistUri = null;
            Uri artistUriWithTailingSlash = null;
            Uri albumUri = null;
            // Only GetTargetFile calls this, and only for Audio and Video, the two cases handled
            // here. Audio builds base/artist/album/; for example, artist "Band" and album "Live"
            // give "B/Band/Live/". Video builds base/date/album/ and reuses the artist variables
            // for the date folder.
            switch (operatingItem.MediaKind)
            {
                case Nero.Framework.SmmContracts.MediaLibrary.MediaKind.Audio:
                    artistUri = new Uri(uri.OriginalString.AddTrailingAltDirectorySeparator() + artist);
                    artistUriWithTailingSlash = new Uri(artistUri.OriginalString.AddTrailingAltDirectorySeparator());
                    albumUri = new Uri(artistUriWithTailingSlash.OriginalString + album);
                    folderUri = new Uri(albumUri.OriginalString.AddTrailingAltDirectorySeparator());
                    break;
                case Nero.Framework.SmmContracts.MediaLibrary.MediaKind.Video:
                    artistUri = new Uri(uri.OriginalString.AddTrailingAltDirectorySeparator() + monthAndYearString);
                    artistUriWithTailingSlash = new Uri(artistUri.OriginalString.AddTrailingAltDirectorySeparator());
                    albumUri = new Uri(artistUriWithTailingSlash.OriginalString + album);
                    folderUri = new Uri(albumUri.OriginalString.AddTrailingAltDirectorySeparator());
                    break;
            }

            if (isCheckAndCreate)
            {
                if (!targetDeviceItem.FolderExists(folderUri))
                {
                    // As for pictures, a failed folder creation falls back to the base storage
                    // folder, and an ArgumentOutOfRangeException gives null.
                    if (!targetDeviceItem.CreateFolder(folderUri))
                    {
                        // So when creating album with ms local id exists fails, for phone.
                        // I don't know why, but if catch that exception only use the basePath.
                        try
                        {
                            folderUri = new Uri(DeviceDBHelper.QueryStoragePath(targetDeviceItem, targetVolume, operatingItem.MediaKind).OriginalString.AddTrailingAltDirectorySeparator());
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            return null;
                        }
                    }
                }
            }

            var fileName = StringHelper.SafeString(operatingItem.FileName);
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = "Unknown File";
            }

            // The file name is added as for pictures, with the escaped name and extension appended
            // to the folder.
            var fileNameUri = new Uri(Uri.EscapeDataString(fileName + targetFileExtension), UriKind.Relative);
            Uri targetUri = new Uri(folderUri.OriginalString + fileNameUri.OriginalString);
            return targetUri;
        }

        /// <summary>
        /// Check if need transcoding for the source file.
        /// </summary>
        /// <param name="sourceFile">The source file.</param>
        /// <param name="transcoderInfo">The transcoder info.</param>
        /// <returns>if needed, return true; otherwise; return false.</returns>
        public static bool NeedTranscoder(IOperatingMediaItem sourceFile, TranscoderInfo transcoderInfo)
        {
            if (sourceFile == null)
            {
                throw new ArgumentNullException("sourceFile");
            }

            // Requires transcoder info with a profile and a non-empty destination extension. After
            // that, every non-audio item needs transcoding, and audio needs it unless the source
            // and destination are both .mp3, compared without regard to case. Examples: audio .mp3
            // to .MP3 gives false, audio .wav to .mp3 gives true, video .mp4 to .mp4 gives true,
            // and null info gives false.
            return (transcoderInfo != null) &&
                    (transcoderInfo.TranscoderProfile != null) &&
                    (!string.IsNullOrEmpty(transcoderInfo.DestinationFileExtension) &&
                    ((sourceFile.MediaKind != Nero.Framework.SmmContracts.MediaLibrary.MediaKind.Audio) ||
                        (!string.Equals(transcoderInfo.SourceFileExtension, ".mp3", StringComparison.CurrentCultureIgnoreCase)) ||
                        (!string.Equals(transcoderInfo.DestinationFileExtension, ".mp3", StringComparison.CurrentCultureIgnoreCase))));
        }

        /// <summary>
        /// This is an exact, case-sensitive match against the cached paths and never checks the
        /// device.
        /// </summary>
        public static bool FileExists(string filePath)
        {
            return filePaths.Contains(filePath);
        }

        /// <summary>
        /// Returns true when the path is already cached; otherwise it records the path and returns
        /// false. So the first call for a path sees false and later calls see true until
        /// RemoveFilePath.
        /// </summary>
        public static bool CheckAndAddPathToCache(string filePath)
        {
            if (filePaths.Contains(filePath))
            {
                return true;
            }

            filePaths.Add(filePath);
            return false;
        }

        /// <summary>
        /// Removes the single cached entry if present; unknown paths are ignored.
        /// </summary>
        public static void RemoveFilePath(string filePath)
        {
            if (filePaths.Contains(filePath))
            {
                filePaths.Remove(filePath);
            }
        }
    }
}
