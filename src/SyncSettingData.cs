using System;
using System.Collections.Generic;

using SyncLibrary.Framework;

namespace DeviceSync
{
    /// <summary>
    /// Every property has a private setter and is set only by the constructors, so the object
    /// cannot be given new lists after it is built, though the lists it holds can still be changed.
    /// </summary>
    public class SyncSettingData
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="syncPIMPriority">Corresonds to SyncReminder enumeration string key</param>
        /// <param name="documentRootPath">indicate the source document category path</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "PIM")]
        public SyncSettingData(String syncMediaPriority, string syncPIMPriority, string documentRootPath, IList<string> externalPlaylistNameList, IList<long> playlistIdList, IList<long> albumIdList, IList<long> personGroupIdList, IList<string> documentNameList, IList<string> accountList, IList<string> syncTypeList)
            :this(SyncSettingHelper.GetSyncReminderByKey(syncMediaPriority), SyncSettingHelper.GetSyncReminderByKey(syncPIMPriority), documentRootPath, externalPlaylistNameList, playlistIdList, albumIdList, personGroupIdList, documentNameList, accountList)
        {
            // Only this constructor sets the sync type list; objects built through the other
            // constructor keep it null.
            PCSyncTypeList = syncTypeList;
        }
        /// <summary>
        /// Stores every list by reference without copying or null checks, so a caller that later
        /// changes a list also changes these settings, and null lists stay null.
        /// </summary>
        public SyncSettingData(SyncReminder syncMediaPriority, SyncReminder syncPimPriority, string documentRootPath, IList<string> externalPlaylistNameList, IList<long> playlistIdList, IList<long> albumIdList, IList<long> personGroupIdList, IList<string> documentNameList, IList<string> accountList)
        {
            // The string-key constructor turns both priority keys into reminders with the same
            // helper before they are stored here, so the media and PIM keys share one set of
            // values.
            SyncMediaPriority = syncMediaPriority;
            SyncPimPriority = syncPimPriority;
            DocumentRootPath = documentRootPath;
            ExternalPlaylistNameList = externalPlaylistNameList;
            PlaylistIdList = playlistIdList;
            AlbumIdList = albumIdList;
            PersonGroupIdList = personGroupIdList;
            DocumentNameList = documentNameList;
            AccountList = accountList;
        }

        /// <summary>
        /// indicate external playlist(holding playlist)
        /// </summary>
        public IList<string> ExternalPlaylistNameList { get; private set; }
        /// <summary>
        /// indicate ID playlists 
        /// </summary>
        public IList<long> PlaylistIdList { get; private set; }
        /// <summary>
        /// indicate a set of IDs of albums.specified picture album.
        /// </summary>
        public IList<long> AlbumIdList{get;private set;}
        /// <summary>
        /// indicate person group ID list
        /// </summary>
        public IList<long> PersonGroupIdList{get;private set;}
        /// <summary>
        /// indicate document name list
        /// </summary>
        public IList<string> DocumentNameList { get; private set; }
        /// <summary>
        /// indicate email account list
        /// </summary>
        public IList<string> AccountList { get; private set; }
        /// <summary>
        /// indicate sync type list
        /// </summary>
        public IList<string> PCSyncTypeList { get; private set; }
        /// <summary>
        /// indicate sync media reminder priority
        /// </summary>
        public SyncReminder SyncMediaPriority { get; private set; }
        
        /// <summary>
        /// indicate sync PIM reminder priority
        /// </summary>
        public SyncReminder SyncPimPriority { get; private set; }
        /// <summary>
        /// indicate document root path
        /// </summary>
        public string DocumentRootPath
        {
            get; private set;
        }
    }
}
