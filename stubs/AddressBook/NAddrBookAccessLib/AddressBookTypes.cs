// Stand-in for the Windows address-book COM server that Outlook and Outlook Express keep (not in this repo): the
// interfaces and record structs that the library calls. There is no COM here; the classes that implement them keep
// the address book in one XML file on this machine (see AddressBookFile).
using System;

namespace NAddrBookAccessLib
{
    #region Interfaces

    /// <summary>
    /// Lists the mail clients (accounts) of the address book and opens the book of one of them.
    /// </summary>
    public interface INAddrBookManager
    {
        /// <summary>
        /// Gets the names of the mail clients ("Microsoft Outlook", "Outlook Express") that the address book holds.
        /// </summary>
        /// <returns>The client names.</returns>
        string[] GetAllMailClients();

        /// <summary>
        /// Opens the address book of one mail client.
        /// </summary>
        /// <param name="clientName">The client name, as GetAllMailClients gives it.</param>
        /// <returns>The address book, or null when there is no such client.</returns>
        INAddrBook GetAddrBook(string clientName);
    }

    /// <summary>
    /// The address book of one mail client: its contacts and groups.
    /// </summary>
    public interface INAddrBook
    {
        /// <summary>
        /// Reads the book again and moves both the contact and the group cursor to the first entry.
        /// </summary>
        /// <returns>True when the book holds any contact or group.</returns>
        bool LocateToFirstContent();

        /// <summary>
        /// Gives the contact at the cursor and moves the cursor on.
        /// </summary>
        /// <param name="contact">Set to the contact, or null after the last one.</param>
        /// <returns>False after the last contact.</returns>
        bool GetNextContact(ref INContactItem contact);

        /// <summary>
        /// Gives the group at the cursor and moves the cursor on.
        /// </summary>
        /// <param name="group">Set to the group, or null after the last one.</param>
        /// <returns>False after the last group.</returns>
        bool GetNextContactGroup(ref INContactGroup group);

        /// <summary>
        /// Writes a contact over the stored one with the same entry id.
        /// </summary>
        /// <param name="entryId">The entry id of the stored contact.</param>
        /// <param name="contact">The values to write.</param>
        /// <param name="isFully">True: every field is replaced (fields not set are cleared); false: only the fields
        /// that were set are written.</param>
        /// <returns>False when there is no contact with that entry id.</returns>
        bool Update(string entryId, NPropertyContact contact, bool isFully);

        /// <summary>
        /// Reads one contact as it is stored now.
        /// </summary>
        /// <param name="entryId">The entry id.</param>
        /// <returns>The contact, or null when there is none with that entry id.</returns>
        INContactItem GetContact(string entryId);

        /// <summary>
        /// Adds a contact.
        /// </summary>
        /// <param name="contact">The values to write.</param>
        /// <returns>The entry id of the new contact.</returns>
        string NewContact(NPropertyContact contact);

        /// <summary>
        /// Deletes a contact and takes it out of every group.
        /// </summary>
        /// <param name="entryId">The entry id.</param>
        /// <returns>False when there is no contact with that entry id.</returns>
        bool DeleteContact(string entryId);
    }

    /// <summary>
    /// One contact as read from the address book.
    /// </summary>
    public interface INContactItem
    {
        /// <summary>
        /// Gets the entry id, which stays the same for the life of the contact.
        /// </summary>
        string EntryID { get; }

        /// <summary>
        /// Gets the time (UTC) of the last write, which changes on every write.
        /// </summary>
        DateTime LastModificationTime { get; }

        /// <summary>
        /// Gets the nickname.
        /// </summary>
        string NickName { get; }

        /// <summary>
        /// Gets the path of a file that holds the contact's picture, or null when it has none.
        /// </summary>
        string Picture { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <returns>The name.</returns>
        _tagStructuredName Get_StructuredName();

        /// <summary>
        /// Gets the organization.
        /// </summary>
        /// <returns>The organization.</returns>
        _tagOrganization Get_Organization();

        /// <summary>
        /// Gets the e-mail addresses.
        /// </summary>
        /// <returns>The e-mail addresses, or null.</returns>
        _tagEmail[] Get_Emails();

        /// <summary>
        /// Gets the web sites.
        /// </summary>
        /// <returns>The web sites, or null.</returns>
        _tagWebsite[] Get_Websites();

        /// <summary>
        /// Gets the postal addresses.
        /// </summary>
        /// <returns>The postal addresses, or null.</returns>
        _tagStructuredPostal[] Get_StructuredPostals();

        /// <summary>
        /// Gets the events (birthday, anniversary).
        /// </summary>
        /// <returns>The events, or null.</returns>
        _tagEvent[] Get_Events();

        /// <summary>
        /// Gets the phone numbers.
        /// </summary>
        /// <returns>The phone numbers, or null.</returns>
        _tagPhone[] Get_Phones();

        /// <summary>
        /// Gets the instant-messaging addresses.
        /// </summary>
        /// <returns>The addresses, or null.</returns>
        _tagIM[] Get_Ims();

        /// <summary>
        /// Gets the relations.
        /// </summary>
        /// <returns>The relations, or null.</returns>
        _tagRelation[] Get_Relations();

        /// <summary>
        /// Gets the note: the plain note when there is one, otherwise the RTF note.
        /// </summary>
        /// <param name="isRtf">Set to true when the RTF note is given.</param>
        /// <returns>The note, or null.</returns>
        string Get_Note(out bool isRtf);
    }

    /// <summary>
    /// One group of the address book.
    /// </summary>
    public interface INContactGroup
    {
        /// <summary>
        /// Gets the group's name.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Gets the entry ids of the group's members.
        /// </summary>
        /// <returns>The entry ids.</returns>
        string[] GetContacts();
    }

    /// <summary>
    /// A contact to write (NewContact, Update); a field that is not set stays null.
    /// </summary>
    public interface NPropertyContact
    {
        /// <summary>
        /// Gets or sets the nickname.
        /// </summary>
        string NickName { get; set; }

        /// <summary>
        /// Gets or sets the plain note.
        /// </summary>
        string Note { get; set; }

        /// <summary>
        /// Gets or sets the RTF note.
        /// </summary>
        string NoteRTF { get; set; }

        /// <summary>
        /// Gets or sets the path of a picture file; the file is read when the contact is written.
        /// </summary>
        string Picture { get; set; }

        /// <summary>
        /// Sets the name.
        /// </summary>
        /// <param name="name">The name.</param>
        void Set_StructuredName(ref _tagStructuredName name);

        /// <summary>
        /// Sets the organization.
        /// </summary>
        /// <param name="organization">The organization.</param>
        void Set_Organization(ref _tagOrganization organization);

        /// <summary>
        /// Sets the e-mail addresses.
        /// </summary>
        /// <param name="emails">The e-mail addresses.</param>
        void Set_Emails(_tagEmail[] emails);

        /// <summary>
        /// Sets the web sites.
        /// </summary>
        /// <param name="websites">The web sites.</param>
        void Set_Websites(_tagWebsite[] websites);

        /// <summary>
        /// Sets the phone numbers.
        /// </summary>
        /// <param name="phones">The phone numbers.</param>
        void Set_Phones(_tagPhone[] phones);

        /// <summary>
        /// Sets the events.
        /// </summary>
        /// <param name="events">The events.</param>
        void Set_Events(_tagEvent[] events);

        /// <summary>
        /// Sets the postal addresses.
        /// </summary>
        /// <param name="postals">The postal addresses.</param>
        void Set_StructuredPostals(_tagStructuredPostal[] postals);

        /// <summary>
        /// Sets the instant-messaging addresses.
        /// </summary>
        /// <param name="ims">The addresses.</param>
        void Set_Ims(_tagIM[] ims);

        /// <summary>
        /// Sets the relations.
        /// </summary>
        /// <param name="relations">The relations.</param>
        void Set_Relations(_tagRelation[] relations);
    }

    #endregion

    #region Records

    /// <summary>
    /// A contact's name.
    /// </summary>
    public struct _tagStructuredName
    {
        public string sDisplayName;
        public string sFamilyName;
        public string sGivenName;
        public string sMiddleName;
        public string sPhoneticFamilyName;
        public string sPhoneticGivenName;
        public string sPhoneticMiddleName;
        public string sPrefix;
        public string sSuffix;
    }

    /// <summary>
    /// An e-mail address.
    /// </summary>
    public struct _tagEmail
    {
        public string sEmailAddr;
        public string sLabel;
        public int bIsPrimary;
    }

    /// <summary>
    /// A web site.
    /// </summary>
    public struct _tagWebsite
    {
        public int lType;
        public string sLabel;
        public string sUrl;
        public int bIsPrimary;
    }

    /// <summary>
    /// A postal address.
    /// </summary>
    public struct _tagStructuredPostal
    {
        public string sCity;
        public string sCountry;
        public string sFormattedAddress;
        public string sLabel;
        public string sNeighborhood;
        public string sPoBox;
        public string sPostCode;
        public string sRegion;
        public string sStreet;
        public int lType;
    }

    /// <summary>
    /// An event (birthday, anniversary).
    /// </summary>
    public struct _tagEvent
    {
        public int lType;
        public DateTime dtStartDate;
    }

    /// <summary>
    /// A phone number.
    /// </summary>
    public struct _tagPhone
    {
        public int lType;
        public string sNumber;
    }

    /// <summary>
    /// A contact's organization.
    /// </summary>
    public struct _tagOrganization
    {
        public string sCompany;
        public string sDepartment;
        public string sJobDescription;
        public string sLabel;
        public string sOfficeLocation;
        public string sPhoneticName;
        public string sSymbol;
        public string sTitle;
    }

    /// <summary>
    /// An instant-messaging address.
    /// </summary>
    public struct _tagIM
    {
        public int lType;
        public string sData;
        public string sCustomProtocol;
        public string sLabel;
    }

    /// <summary>
    /// A relation (a person's name and how they relate).
    /// </summary>
    public struct _tagRelation
    {
        public int lType;
        public string sName;
        public string sLabel;
    }

    #endregion
}
