// Stand-in for the client of the service that runs on the phone (not in this repo): the sync-control records and
// result wrappers of the phone's contacts service. The stand-in phone keeps the records in <phone>/synccontrol.xml
// (see ContactsService).
namespace DesktopClientLib.Services
{
    #region Sync control

    /// <summary>
    /// The record of one synced pair: the phone contact (local) and the PC contact (remote) with the versions read
    /// (R) and written (W) on each side at the last sync.
    /// </summary>
    public class SyncControlItem
    {
        #region Properties

        /// <summary>
        /// Gets or sets the phone contact id.
        /// </summary>
        public string localEntryID { get; set; }

        /// <summary>
        /// Gets or sets the PC contact id.
        /// </summary>
        public string remoteEntryID { get; set; }

        /// <summary>
        /// Gets or sets the phone version read.
        /// </summary>
        public long localVersionR { get; set; }

        /// <summary>
        /// Gets or sets whether localVersionR is given.
        /// </summary>
        public bool localVersionRSpecified { get; set; }

        /// <summary>
        /// Gets or sets the phone version written.
        /// </summary>
        public long localVersionW { get; set; }

        /// <summary>
        /// Gets or sets whether localVersionW is given.
        /// </summary>
        public bool localVersionWSpecified { get; set; }

        /// <summary>
        /// Gets or sets the PC version read.
        /// </summary>
        public long remoteVersionR { get; set; }

        /// <summary>
        /// Gets or sets whether remoteVersionR is given.
        /// </summary>
        public bool remoteVersionRSpecified { get; set; }

        /// <summary>
        /// Gets or sets the PC version written.
        /// </summary>
        public long remoteVersionW { get; set; }

        /// <summary>
        /// Gets or sets whether remoteVersionW is given.
        /// </summary>
        public bool remoteVersionWSpecified { get; set; }

        #endregion
    }

    /// <summary>
    /// The sync-control records the phone returns.
    /// </summary>
    public class CollectionOfSyncControlItem
    {
        /// <summary>
        /// Gets or sets the records.
        /// </summary>
        public SyncControlItem[] syncControlItem { get; set; }
    }

    /// <summary>
    /// The sync-control records sent to the phone.
    /// </summary>
    public class ArrayOfSyncControlItem
    {
        /// <summary>
        /// Gets or sets the records.
        /// </summary>
        public SyncControlItem[] SyncControlItem { get; set; }
    }

    /// <summary>
    /// The key of a sync-control record.
    /// </summary>
    public class ControlID
    {
        #region Properties

        /// <summary>
        /// Gets or sets the phone contact id.
        /// </summary>
        public string localEntryID { get; set; }

        /// <summary>
        /// Gets or sets the PC contact id.
        /// </summary>
        public string remoteEntryID { get; set; }

        #endregion
    }

    /// <summary>
    /// The keys of the sync-control records to delete.
    /// </summary>
    public class ArrayOfControlID
    {
        /// <summary>
        /// Gets or sets the keys.
        /// </summary>
        public ControlID[] ControlID { get; set; }
    }

    #endregion

    #region Results

    /// <summary>
    /// The account type under which the phone keeps synced contacts.
    /// </summary>
    public class syncAccountType
    {
        /// <summary>
        /// Gets or sets the account type.
        /// </summary>
        public string Value { get; set; }
    }

    /// <summary>
    /// The metadata of the phone's contacts of one account.
    /// </summary>
    public class CollectionOfPSRawContactMetaData
    {
        /// <summary>
        /// Gets or sets the metadata.
        /// </summary>
        public PSRawContactMetaData[] contactsMetaData { get; set; }
    }

    /// <summary>
    /// The new version of an updated contact, as text.
    /// </summary>
    public class rawContactVersion
    {
        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        public string Value { get; set; }
    }

    #endregion
}
