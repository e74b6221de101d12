using System.Collections.Generic;
using Nero.Framework.MediaLibrary;
using Nero.DeviceManagerLibrary;
using DeviceSync.MediaSync;

namespace DeviceSync
{
   public interface ISyncFacadeMediaHelperFactory
    {
        /// <summary>
        /// Gives the files to sync for the device under the given settings.
        /// </summary>
        IList<SyncFileItem> GetMediaItems(DeviceItem deviceItem, SyncSettingData syncSettingData);

        /// <summary>
        /// All cached data will be removed
        /// </summary>
        void CleanUp();
    }
}
