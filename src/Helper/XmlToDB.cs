/*
 * Rebuilds the sync tables `Left` and `Right` from cached XML mapping logs for one pair of
 * devices. `ConvertXmlInfoToDB` runs inside `SyncMediaLibraryAdapter.Invoke`: it deletes every
 * existing `Left` and `Right` row and saves, then finds the local device's cache node. For each
 * collection it picks the mapping whose key is built from the two device ids. `ChangeMappingToDB`
 * looks up each live log entry in the device and local media libraries, then fills one `Left` row
 * (local to remote) and one `Right` row (remote to local), which the final `Save` stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data.Objects;

using Ellemex.MediaLibrary;
using Olymp.DataLibrary.XmlHelp;
using Olymp.DataLibrary;
using System.Linq.Expressions;

using Trace = NMDataServices.Interop.Trace.TraceHelper;

namespace DeviceSync.Helper
{
    public static class XmlToDB
    {
        public static void ConvertXmlInfoToDB(string firstDeviceId, string secondDeviceId)
        {
            // With no cache list nothing is cleared; the returns further down happen only after
            // the old rows are gone.
            if (XmlSyncHelper.Instance.SyncNodeCacheList == null) return;

            SyncMediaLibraryAdapter.Instance.Invoke(
                    delegate(SyncMediaLibrary syncMediaLibrary)
                    {
                        //first, should clear all old data!
                        IList<Left> oldLefts = syncMediaLibrary.SyncEntities.Left.ToList();

                        foreach (var left in oldLefts)
                        {
                            Left.Delete(left);
                        }

                        IList<Right> oldRights = syncMediaLibrary.SyncEntities.Right.ToList();

                        foreach (var right in oldRights)
                        {
                            Right.Delete(right);
                        }

                        // Commits the deletions before any mapping is read, so an early return
                        // below still leaves both tables empty.
                        syncMediaLibrary.Save();

                        // The cache node is chosen by the local device id, not by `firstDeviceId`.
                        var currentDevice = XmlSyncHelper.Instance.SyncNodeCacheList.FirstOrDefault(s => s.DeviceId == XmlOperator.Instance.LocalDeviceId);
                        if (currentDevice == null)
                        {
                            return;
                        }
                        List<CollectionCache> collectionCacheList = currentDevice.CollectionCacheList;
                        if (collectionCacheList == null) return;
                        foreach (var collectionCache in collectionCacheList)
                        {
                            if (collectionCache.MappingCacheList == null)
                            {
                                // An empty list lets the `FirstOrDefault` lookups below run
                                // without a null check.
                                collectionCache.MappingCacheList = new List<MappingCache>();
                            }
                            // One fixed collection key uses a mapping name without the collection
                            // name: ids "A" and "B" give "A_B_sync.xml", while a collection named
                            // "Music" gives "A_B_Music_sync.xml".
                            if (collectionCache.CollectionKey == "588D40BB-D11E-4353-AE82-6E0D9D59224D")
                            {
                                string mappingPath = firstDeviceId + "_" + secondDeviceId + "_sync.xml";
                                MappingCache mappingCache = collectionCache.MappingCacheList.FirstOrDefault(m => m.MappingKey == mappingPath);
                                if (mappingCache != null)
                                {
                                    ChangeMappingToDB(mappingCache, syncMediaLibrary, secondDeviceId);
                                }
                            }
                            else
                            {

                                string mappingPath = firstDeviceId + "_" + secondDeviceId + "_" + collectionCache.Collection.Name + "_sync.xml";
                                MappingCache mappingCache = collectionCache.MappingCacheList.FirstOrDefault(m => m.MappingKey == mappingPath);
                                if (mappingCache != null)
                                {
                                    ChangeMappingToDB(mappingCache, syncMediaLibrary, secondDeviceId);
                                }
                            }
                        }
                        // Persists the rows created or updated by `ChangeMappingToDB` for every
                        // matched collection.
                        syncMediaLibrary.Save();
                    });
        }

        /// <summary>
        /// Builds one `Left` and one `Right` row for each log entry; `secondDeviceId` is needed to
        /// form the device drive name for "nc:" and "usb:" paths.
        /// </summary>
        private static void ChangeMappingToDB(MappingCache mappingCache, SyncMediaLibrary syncMediaLibrary, string secondDeviceId)
        {
            foreach (var log in mappingCache.LogMappingList)
            {
                // Entries marked deleted produce no rows.
                if (log.deleted)
                {
                    continue;
                }
                string localPath = log.localPath;
                string remotePath = log.remotePath;
                // For a remote path "X/dir/a.mp3" this yields "a.mp3", then ".mp3" and "a".
                string remoteFileName = Path.GetFileName(remotePath);//fileName
                string extension = Path.GetExtension(remotePath);
                string fileName = Path.GetFileNameWithoutExtension(remotePath);
                IList<Ellemex.MediaLibrary.File> filesInDB = null;
                Ellemex.MediaLibrary.File localFile = null;

                Drive remoteDrive = null;
                Ellemex.MediaLibrary.File remoteFile = null;
                Folder remoteFolder = null;
                // The lookups write to the outer locals through the closure, and those locals are
                // read after this call.
                MediaLibraries.DeviceLibrary.Invoke(mediaLibrary=>
                {
                    if (localPath.StartsWith("nc:", StringComparison.OrdinalIgnoreCase) || localPath.StartsWith("usb:",StringComparison.OrdinalIgnoreCase))
                    {
                        Uri realLocalPathUri = new Uri(localPath);
                        remoteDrive = mediaLibrary.Entities.Drive.FirstOrDefault(drive => (drive.DriveName == "nc://" + realLocalPathUri.UserInfo + "@" + secondDeviceId.ToLower() + "/"));
                        // The file is matched only by its name without extension, after loading
                        // every file with a non-zero key into memory.
                        remoteFile = mediaLibrary.Entities.File.Where(file => file.PKFile != 0).ToList().FirstOrDefault(f => f.FileName == fileName);
                        remoteFolder = remoteFile == null ? null : mediaLibrary.Entities.Folder.FirstOrDefault(folder => folder.PKFolder == remoteFile.FKFolder);
                    }
                    else
                    {
                        // For other paths, the first drive whose name appears anywhere in the
                        // remote path is taken, and no folder is looked up.
                        remoteDrive = mediaLibrary.Entities.Drive.FirstOrDefault(drive => remotePath.Contains(drive.DriveName));
                        remoteFile = mediaLibrary.Entities.File.Where(file => file.PKFile != 0).ToList().FirstOrDefault(f => f.FileName == fileName);
                    }
                });

                // An entry whose drive, or for a device-style path whose file or folder, is not in
                // the device library has nothing to map to and is skipped.
                if (remoteDrive == null)
                {
                    continue;
                }

                if (localPath.StartsWith("nc:", StringComparison.OrdinalIgnoreCase) || localPath.StartsWith("usb:", StringComparison.OrdinalIgnoreCase))
                {
                    if (remoteFolder == null)
                    {
                        continue;
                    }

                    Uri realLocalPathUri = new Uri(localPath);
                    // For device-style paths the local path becomes the user profile folder plus
                    // the URI's unescaped absolute path, and the remote path is rebuilt from drive,
                    // folder and file name.
                    localPath = Environment.GetEnvironmentVariable("USERPROFILE") + Uri.UnescapeDataString(realLocalPathUri.AbsolutePath);
                    remotePath = remoteDrive.DriveName + remoteFolder.FolderName + remoteFileName;
                }
                // The local path must be absolute here, or the `Uri` constructor fails.
                Uri fileUri = new Uri(localPath);
                MediaLibraries.LocalLibrary.Invoke(mediaLibrary =>
                {
                    filesInDB = mediaLibrary.Entities.File.Where(file => file.PKFile != 0).ToList();
                    // The local file is found by `Uri` equality; when none matches, the file keys
                    // below become 0.
                    localFile = filesInDB.FirstOrDefault(f => f.Uri == fileUri);
                });

                // `Left` is keyed by local directory, name, extension, source drive 0 and the
                // remote drive as target.
                Left left = Left.GetItemByValue(syncMediaLibrary.SyncEntities, Path.GetDirectoryName(localPath), fileName, extension, 0, remoteDrive.PKDrive);
                left.FKSourceDrive = 0;
                left.FKTargetDrive = remoteDrive.PKDrive;
                left.FKFile = localFile == null ? 0 : localFile.PKFile;
                // Cutting the file name from the end of the remote path leaves its folder part,
                // e.g. "X/dir/a.mp3" becomes "X/dir/".
                left.TargetFileLocation = remotePath.Substring(0, remotePath.Length - remoteFileName.Length);
                // Size, version and media kind from the log are copied the same way onto both
                // rows.
                left.FileSize = log.fileSize;
                left.LastModify = log.ver;
                left.MediaKindString = log.mediaKind;
                left.Extension = extension;

                // `Right` mirrors `Left`: it is keyed by the remote folder part, with the remote
                // drive as source and 0 as target, and its target location is the local directory.
                Right right = Right.GetItemByValue(syncMediaLibrary.SyncEntities, remotePath.Substring(0, remotePath.Length - remoteFileName.Length), fileName, extension, remoteDrive.PKDrive, 0);
                right.FKSourceDrive = remoteDrive.PKDrive;
                right.FKTargetDrive = 0;
                right.FKFile = 0;
                right.TargetFileLocation = Path.GetDirectoryName(localPath);
                right.FileSize = log.fileSize;
                right.LastModify = log.ver;
                right.MediaKindString = log.mediaKind;
                right.Extension = extension;
                // `Right` keeps `FKFile` at 0 and carries the local file's key in `FKSyncFrom`
                // instead.
                right.FKSyncFrom = localFile == null ? 0 : localFile.PKFile;
            }
        }
    }
}
