// Stand-in for the client of the service that runs on the phone (not in this repo): the records of the phone's
// contacts service. The stand-in phone keeps them in <phone>/contacts.xml (see ContactsService).
namespace DesktopClientLib.Services
{
    #region Contact

    /// <summary>
    /// One raw contact of the phone: its metadata and its data rows.
    /// </summary>
    public class PSRawContact
    {
        #region Properties

        /// <summary>
        /// Gets or sets the id, version, account and sync fields.
        /// </summary>
        public PSRawContactMetaData metadata { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public PSStructuredName structuredName { get; set; }

        /// <summary>
        /// Gets or sets the e-mail addresses.
        /// </summary>
        public PSEmail[] emails { get; set; }

        /// <summary>
        /// Gets or sets the web sites.
        /// </summary>
        public PSWebsite[] websites { get; set; }

        /// <summary>
        /// Gets or sets the postal addresses.
        /// </summary>
        public PSStructuredPostal[] structuredPostals { get; set; }

        /// <summary>
        /// Gets or sets the nickname.
        /// </summary>
        public PSNickname nickname { get; set; }

        /// <summary>
        /// Gets or sets the notes.
        /// </summary>
        public PSNote[] notes { get; set; }

        /// <summary>
        /// Gets or sets the events (birthday, anniversary).
        /// </summary>
        public PSEvent[] events { get; set; }

        /// <summary>
        /// Gets or sets the phone numbers.
        /// </summary>
        public PSPhone[] phones { get; set; }

        /// <summary>
        /// Gets or sets the photo.
        /// </summary>
        public PSPhoto photo { get; set; }

        /// <summary>
        /// Gets or sets the organizations.
        /// </summary>
        public PSOrganization[] organizations { get; set; }

        /// <summary>
        /// Gets or sets the instant messaging addresses.
        /// </summary>
        public PSIm[] ims { get; set; }

        /// <summary>
        /// Gets or sets the relations.
        /// </summary>
        public PSRelation[] relations { get; set; }

        #endregion
    }

    /// <summary>
    /// Metadata of a raw contact. The phone sets lID on add and raises iVersion on every write.
    /// </summary>
    public class PSRawContactMetaData
    {
        #region Properties

        /// <summary>
        /// Gets or sets the account type the contact belongs to.
        /// </summary>
        public string sAccountType { get; set; }

        /// <summary>
        /// Gets or sets the account name the contact belongs to.
        /// </summary>
        public string sAccountName { get; set; }

        /// <summary>
        /// Gets or sets the first sync field (the PC entry id).
        /// </summary>
        public string sSync1 { get; set; }

        /// <summary>
        /// Gets or sets the second sync field (the PC modification time).
        /// </summary>
        public string sSync2 { get; set; }

        /// <summary>
        /// Gets or sets the deleted flag (0 = present).
        /// </summary>
        public int? iDeleted { get; set; }

        /// <summary>
        /// Gets or sets whether iDeleted is given.
        /// </summary>
        public bool iDeletedSpecified { get; set; }

        /// <summary>
        /// Gets or sets the version; the phone raises it on every write.
        /// </summary>
        public long? iVersion { get; set; }

        /// <summary>
        /// Gets or sets the phone's id of the contact.
        /// </summary>
        public long lID { get; set; }

        /// <summary>
        /// Gets or sets whether lID is given.
        /// </summary>
        public bool lIDSpecified { get; set; }

        #endregion
    }

    #endregion

    #region Data rows

    /// <summary>
    /// The name of a contact.
    /// </summary>
    public class PSStructuredName
    {
        #region Properties

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        public string sDisplayName { get; set; }

        /// <summary>
        /// Gets or sets the family name.
        /// </summary>
        public string sFamilyName { get; set; }

        /// <summary>
        /// Gets or sets the given name.
        /// </summary>
        public string sGivenName { get; set; }

        /// <summary>
        /// Gets or sets the middle name.
        /// </summary>
        public string sMiddleName { get; set; }

        /// <summary>
        /// Gets or sets the phonetic family name.
        /// </summary>
        public string sPhoneticFamilyName { get; set; }

        /// <summary>
        /// Gets or sets the phonetic given name.
        /// </summary>
        public string sPhoneticGivenName { get; set; }

        /// <summary>
        /// Gets or sets the phonetic middle name.
        /// </summary>
        public string sPhoneticMiddleName { get; set; }

        /// <summary>
        /// Gets or sets the prefix.
        /// </summary>
        public string sPrefix { get; set; }

        /// <summary>
        /// Gets or sets the suffix.
        /// </summary>
        public string sSuffix { get; set; }

        #endregion
    }

    /// <summary>
    /// An e-mail address.
    /// </summary>
    public class PSEmail
    {
        #region Properties

        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        public string sEmailAddr { get; set; }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        public string sLabel { get; set; }

        /// <summary>
        /// Gets or sets the primary flag (1 = primary).
        /// </summary>
        public int? iIsPrimary { get; set; }

        /// <summary>
        /// Gets or sets whether iIsPrimary is given.
        /// </summary>
        public bool iIsPrimarySpecified { get; set; }

        /// <summary>
        /// Gets or sets the e-mail type.
        /// </summary>
        public int? iEmailType { get; set; }

        /// <summary>
        /// Gets or sets whether iEmailType is given.
        /// </summary>
        public bool iEmailTypeSpecified { get; set; }

        #endregion
    }

    /// <summary>
    /// A web site.
    /// </summary>
    public class PSWebsite
    {
        #region Properties

        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        public string sUrl { get; set; }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        public string sLabel { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public int? iType { get; set; }

        /// <summary>
        /// Gets or sets whether iType is given.
        /// </summary>
        public bool iTypeSpecified { get; set; }

        /// <summary>
        /// Gets or sets the primary flag (1 = primary).
        /// </summary>
        public int? iIsPrimary { get; set; }

        /// <summary>
        /// Gets or sets whether iIsPrimary is given.
        /// </summary>
        public bool iIsPrimarySpecified { get; set; }

        #endregion
    }

    /// <summary>
    /// A postal address.
    /// </summary>
    public class PSStructuredPostal
    {
        #region Properties

        /// <summary>
        /// Gets or sets the city.
        /// </summary>
        public string sCity { get; set; }

        /// <summary>
        /// Gets or sets the country.
        /// </summary>
        public string sCountry { get; set; }

        /// <summary>
        /// Gets or sets the whole address as text.
        /// </summary>
        public string sFormattedAddress { get; set; }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        public string sLabel { get; set; }

        /// <summary>
        /// Gets or sets the neighborhood.
        /// </summary>
        public string sNeighborhood { get; set; }

        /// <summary>
        /// Gets or sets the post office box.
        /// </summary>
        public string sPoBox { get; set; }

        /// <summary>
        /// Gets or sets the post code.
        /// </summary>
        public string sPostCode { get; set; }

        /// <summary>
        /// Gets or sets the region.
        /// </summary>
        public string sRegion { get; set; }

        /// <summary>
        /// Gets or sets the street.
        /// </summary>
        public string sStreet { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public int? iType { get; set; }

        /// <summary>
        /// Gets or sets whether iType is given.
        /// </summary>
        public bool iTypeSpecified { get; set; }

        /// <summary>
        /// Gets or sets the primary flag.
        /// </summary>
        public bool iIsPrimarySpecified { get; set; }

        #endregion
    }

    /// <summary>
    /// A nickname.
    /// </summary>
    public class PSNickname
    {
        #region Properties

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string sName { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public int? iType { get; set; }

        #endregion
    }

    /// <summary>
    /// A note.
    /// </summary>
    public class PSNote
    {
        #region Properties

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        public string sNote { get; set; }

        #endregion
    }

    /// <summary>
    /// An event (birthday, anniversary).
    /// </summary>
    public class PSEvent
    {
        #region Properties

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public int? iType { get; set; }

        /// <summary>
        /// Gets or sets whether iType is given.
        /// </summary>
        public bool iTypeSpecified { get; set; }

        /// <summary>
        /// Gets or sets the date as text.
        /// </summary>
        public string sStartDate { get; set; }

        #endregion
    }

    /// <summary>
    /// A phone number.
    /// </summary>
    public class PSPhone
    {
        #region Properties

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public int? iType { get; set; }

        /// <summary>
        /// Gets or sets whether iType is given.
        /// </summary>
        public bool iTypeSpecified { get; set; }

        /// <summary>
        /// Gets or sets the number.
        /// </summary>
        public string sNumber { get; set; }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        public string sLabel { get; set; }

        /// <summary>
        /// Gets or sets the primary flag (1 = primary).
        /// </summary>
        public int? iIsPrimary { get; set; }

        /// <summary>
        /// Gets or sets whether iIsPrimary is given.
        /// </summary>
        public bool iIsPrimarySpecified { get; set; }

        /// <summary>
        /// Gets or sets whether the row id is given.
        /// </summary>
        public bool _IDSpecified { get; set; }

        #endregion
    }

    /// <summary>
    /// A photo.
    /// </summary>
    public class PSPhoto
    {
        #region Properties

        /// <summary>
        /// Gets or sets the picture bytes.
        /// </summary>
        public byte[] bytePhoto { get; set; }

        #endregion
    }

    /// <summary>
    /// An organization.
    /// </summary>
    public class PSOrganization
    {
        #region Properties

        /// <summary>
        /// Gets or sets the company.
        /// </summary>
        public string sCompany { get; set; }

        /// <summary>
        /// Gets or sets the department.
        /// </summary>
        public string sDepartment { get; set; }

        /// <summary>
        /// Gets or sets the job description.
        /// </summary>
        public string sJobDescription { get; set; }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        public string sLabel { get; set; }

        /// <summary>
        /// Gets or sets the office location.
        /// </summary>
        public string sOfficeLocation { get; set; }

        /// <summary>
        /// Gets or sets the phonetic name.
        /// </summary>
        public string sPhoneticName { get; set; }

        /// <summary>
        /// Gets or sets the ticker symbol.
        /// </summary>
        public string sSymbol { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string sTitle { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public int? iType { get; set; }

        /// <summary>
        /// Gets or sets whether iType is given.
        /// </summary>
        public bool iTypeSpecified { get; set; }

        /// <summary>
        /// Gets or sets the primary flag.
        /// </summary>
        public bool iIsPrimarySpecified { get; set; }

        #endregion
    }

    /// <summary>
    /// An instant messaging address.
    /// </summary>
    public class PSIm
    {
        #region Properties

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public int? iType { get; set; }

        /// <summary>
        /// Gets or sets whether iType is given.
        /// </summary>
        public bool iTypeSpecified { get; set; }

        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        public string sData { get; set; }

        /// <summary>
        /// Gets or sets the protocol name when iProtocol is custom.
        /// </summary>
        public string sCustomProtocol { get; set; }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        public string sLabel { get; set; }

        /// <summary>
        /// Gets or sets the protocol.
        /// </summary>
        public int? iProtocol { get; set; }

        /// <summary>
        /// Gets or sets the primary flag.
        /// </summary>
        public bool iIsPrimarySpecified { get; set; }

        /// <summary>
        /// Gets or sets whether the row id is given.
        /// </summary>
        public bool _IDSpecified { get; set; }

        #endregion
    }

    /// <summary>
    /// A relation (spouse, child, ...).
    /// </summary>
    public class PSRelation
    {
        #region Properties

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public int? iType { get; set; }

        /// <summary>
        /// Gets or sets whether iType is given.
        /// </summary>
        public bool iTypeSpecified { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string sName { get; set; }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        public string sLabel { get; set; }

        /// <summary>
        /// Gets or sets whether the row id is given.
        /// </summary>
        public bool _IDSpecified { get; set; }

        #endregion
    }

    #endregion
}
