/*
 * Two factories turn a device's sync settings into lists of SyncFileItem objects taken from the
 * local media library, each built with the PKDrive key of the device's current volume. The first
 * collects files from chosen albums, playlists and face groups, and records in FKList which list a
 * file came from. The second collects every library file whose media kind is named in the
 * settings' PC sync type list. Both read the library only inside
 * MediaLibraries.LocalLibrary.Invoke and return an empty list when the device has no current
 * volume. Neither keeps cached state, so CleanUp does nothing.
 */
using System;
using System.Collections.Generic;
using Olymp.DeviceOperations;
using Nero.Framework.MediaLibrary;
using Nero.MediaLibrary;
using Nero.DeviceManagerLibrary;
using DeviceSync.MediaSync;
using System.Linq;

namespace DeviceSync
{
    /// <summary>
    /// Factory returns Facade
    /// </summary>
    public partial class SyncFacadeMediaHelperFactory : ISyncFacadeMediaHelperFactory
    {
        #region ISyncFacadeMediaHelperFactory Members

        /// <summary>
        /// Album items come first, then playlist items, then face-group items. The same file can
        /// appear more than once across albums, across sources, or across groups, because only the
        /// playlist pass removes duplicates.
        /// </summary>
        public IList<SyncFileItem> GetMediaItems(DeviceItem deviceItem, SyncSettingData syncSettingData)
        {
            if(deviceItem == null)
            {
                throw new ArgumentNullException("deviceItem");
            }
            if(syncSettingData == null)
            {
                throw new ArgumentNullException ("syncSettingData");
            }
            List<SyncFileItem> items = new List<SyncFileItem>();

            if (deviceItem.CurrentVolumeInfo != null)
            {
                var driveKey = deviceItem.CurrentVolumeInfo.PKDrive;
                MediaLibraries.LocalLibrary.Invoke(delegate(Nero.Framework.MediaLibrary.MediaLibrary mediaLibrary)
                {
                    if (syncSettingData.AlbumIdList != null)
                    {
                        foreach (var fkAlbum in syncSettingData.AlbumIdList)
                        {
                            var fileKeys = FileKeyQuery(mediaLibrary, fkAlbum);
                            foreach (var fileKey in fileKeys)
                            {
                                // Each album file carries its album key in FKList; two files in
                                // album 7 give two items with FKList 7.
                                items.Add(new SyncFileItem(File.GetFile(mediaLibrary.Entities, fileKey), 0, driveKey)
                                { FKList = fkAlbum });
                            }
                        }
                    }
                    if (syncSettingData.PlaylistIdList != null)
                    {
                        var playlistFileItems = new List<SyncFileItem>();
                        foreach (var fkPlaylist in syncSettingData.PlaylistIdList)
                        {
                            var fileKeys = FileKeyQuery(mediaLibrary, fkPlaylist);
                            foreach (var fileKey in fileKeys)
                            {
                                // The linear scan keeps only the first copy of each file. A file
                                // in playlists 3 and 5 yields one item, and its playlist of origin
                                // is not kept.
                                if (!playlistFileItems.Any(item => item.FKFile == fileKey))
                                {
                                    // FKList = 0 means the file is from one (or more) playlist not album
                                    playlistFileItems.Add(new SyncFileItem(File.GetFile(mediaLibrary.Entities, fileKey), 0, driveKey)
                                    { FKList = 0 });
                                }
                            }
                        }
                        items.AddRange(playlistFileItems);
                    }
                    if(syncSettingData.PersonGroupIdList != null)
                    {
                        foreach(var groupId in syncSettingData.PersonGroupIdList)
                        {
                            // get person id list
                            var personIds = mediaLibrary.Entities.FaceGroupPerson.Where(item => item.FKGroup == groupId).Select(item => item.FKPerson).ToList();
                            // Only faces in the Approved state count. A file showing two approved
                            // people of the group yields two items, both with FKList set to the
                            // group key.
                            foreach (var fileKey in mediaLibrary.Entities.Face.Where(item => personIds.Contains(item.FKPerson) && item.StateInternal == (int)FaceState.Approved).Select(item => item.FKFile))
                            {
                                items.Add(new SyncFileItem(File.GetFile(mediaLibrary.Entities, fileKey), 0, driveKey)
                                { FKList = groupId });
                            }
                        }
                    }
                });
            }
            return items;
        }

        public void CleanUp()
        {

        }

        #endregion
    }

    public class SyncUPSyncFacadeMediaHelperFactory : ISyncFacadeMediaHelperFactory
    {

        public void CleanUp()
        {

        }
        /// <summary>
        /// For PC to device include files from all library
        /// </summary>
        public IList<SyncFileItem> GetMediaItems(DeviceItem deviceItem, SyncSettingData syncSettingData)
        {
            if(deviceItem == null)
            {
                throw new ArgumentNullException("deviceItem");
            }

            List<SyncFileItem> items = new List<SyncFileItem>();
            // Unlike the first factory, a null setting object gives an empty list instead of an
            // exception. PCSyncTypeList itself must not be null, since its Count is read.
            if (syncSettingData == null || syncSettingData.PCSyncTypeList.Count <= 0 || deviceItem.CurrentVolumeInfo == null)
            {
                return items;
            }
            var deviceKey = deviceItem.CurrentVolumeInfo.PKDrive;
            MediaLibraries.LocalLibrary.Invoke(delegate(Nero.Framework.MediaLibrary.MediaLibrary mediaLibrary)
            {
                foreach (var mediaKindString in syncSettingData.PCSyncTypeList)
                {
                    // Only the file's kind is lowered before the comparison, so entries in
                    // PCSyncTypeList must already be lower case to match; an entry "Video" never
                    // matches.
                    var files = mediaLibrary.Entities.File.Where(item => item.MediaKindString.ToLower() == mediaKindString);

                    foreach (var file in files)
                    {
                        if (file != null)
                        {
                            // No FKList is set, because these files come from whole media kinds
                            // rather than from a list.
                            items.Add(new SyncFileItem(file, 0, deviceKey));
                        }
                    }
                }
            });

            return items;
        }
    }
}
