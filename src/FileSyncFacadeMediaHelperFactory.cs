/*
 * Lists plain files from the local media library as sync items for a device. It keeps library
 * entries whose media kind is "file" in any casing and whose local path exists on disk. Each kept
 * entry is wrapped in a SyncFileItem with 0 and the drive key of the device's current volume. A
 * device with no current volume gets an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DeviceSync.MediaSync;
using Ellemex.DeviceManagerLibrary;
using Ellemex.MediaLibrary;
using SyncLibrary;

namespace DeviceSync
{
    public class FileSyncFacadeMediaHelperFactory : ISyncFacadeMediaHelperFactory
    {
        public void CleanUp()
        {
        }

        public IList<IMediaItem> GetMediaItems(DeviceItem deviceItem, SyncSettingData syncSettingData)
        {
            if (deviceItem == null)
            {
                throw new ArgumentNullException("deviceItem");
            }

            var items = new List<IMediaItem>();
            if (deviceItem.CurrentVolumeInfo == null)
            {
                return items;
            }

            var deviceKey = deviceItem.CurrentVolumeInfo.PKDrive;
            // The list is filled inside this callback; only what it added before Invoke returns is
            // in the result.
            MediaLibraries.LocalLibrary.Invoke(mediaLibrary =>
            {
                // Lower-casing makes "File" and "FILE" match too.
                var fileItems = from item in mediaLibrary.Entities.File where item.MediaKindString.ToLower() == "file" select item;

                List<Ellemex.MediaLibrary.File> existingFiles = new List<Ellemex.MediaLibrary.File>();
                foreach (Ellemex.MediaLibrary.File item in fileItems)
                {
                    // This touches the disk for each entry, so files that were moved or deleted
                    // since they were indexed are left out.
                    if (item.Uri != null && System.IO.File.Exists(item.Uri.LocalPath))
                    {
                        existingFiles.Add(item);
                    }
                }

                foreach (var item in existingFiles)
                {
                    if (item == null)
                    {
                        continue;
                    }

                    items.Add(new SyncFileItem(item, 0, deviceKey));
                }
            });

            return items;
        }
    }
}
