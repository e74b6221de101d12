/*
 * Contract for holding one SyncSettingData object. It loads and saves that object as XML, saves
 * chosen media collections, and reads or writes a last-synced date.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace DeviceSync
{
    public interface ISyncSettingDataService
    {
        SyncSettingData SyncSettingData { get; set; }

        void LoadDataFromXml();
        void SaveDataToXml();
        void SaveMediaCollections(IList<string> externalPlaylists, IList<long> playlists, IList<long> albums, IList<long> personGroups);

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        DateTime GetLastSyncedByDeviceId();
        void SetLastSyncedByDeviceId(DateTime date);
    }

}
