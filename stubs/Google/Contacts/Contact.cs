// Stand-in for the client library of the online contacts service (not served): a contact and a contact group, plain
// data stored in the account file on this machine (see GoogleAccount).
using System.Collections.Generic;
using Google.GData.Contacts;
using Google.GData.Extensions;

namespace Google.Contacts
{
    /// <summary>
    /// A contact of the account.
    /// </summary>
    public class Contact
    {
        #region Constructors

        /// <summary>
        /// Creates an empty contact (no id until it is inserted).
        /// </summary>
        public Contact()
        {
            GroupMembership = new List<GroupMembership>();
            ContactEntry = new ContactEntry();
            Organizations = new List<Organization>();
            Emails = new List<EMail>();
            IMs = new List<IMAddress>();
            Phonenumbers = new List<PhoneNumber>();
            PostalAddresses = new List<StructuredPostalAddress>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the groups the contact belongs to.
        /// </summary>
        public List<GroupMembership> GroupMembership { get; private set; }

        /// <summary>
        /// Gets or sets the text of the entry (the note).
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public Name Name { get; set; }

        /// <summary>
        /// Gets the contact-specific parts (nickname, web sites, relations).
        /// </summary>
        public ContactEntry ContactEntry { get; private set; }

        /// <summary>
        /// Gets the organizations.
        /// </summary>
        public List<Organization> Organizations { get; private set; }

        /// <summary>
        /// Gets the e-mail addresses.
        /// </summary>
        public List<EMail> Emails { get; private set; }

        /// <summary>
        /// Gets the instant-messaging addresses.
        /// </summary>
        public List<IMAddress> IMs { get; private set; }

        /// <summary>
        /// Gets the phone numbers.
        /// </summary>
        public List<PhoneNumber> Phonenumbers { get; private set; }

        /// <summary>
        /// Gets the postal addresses.
        /// </summary>
        public List<StructuredPostalAddress> PostalAddresses { get; private set; }

        /// <summary>
        /// Gets or sets the id the account gave the contact when it was inserted.
        /// </summary>
        internal string Id { get; set; }

        /// <summary>
        /// Gets or sets the photo (null: none).
        /// </summary>
        internal byte[] Photo { get; set; }

        #endregion
    }

    /// <summary>
    /// A contact group of the account.
    /// </summary>
    public class Group
    {
        #region Properties

        /// <summary>
        /// Gets the id the account gave the group when it was inserted.
        /// </summary>
        public string Id { get; internal set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title { get; set; }

        #endregion
    }
}
