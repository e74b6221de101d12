// Stand-in for the Windows address-book COM server that Outlook and Outlook Express keep (not in this repo): the
// manager and the address book of one mail client, over the file of AddressBookFile. Created with new, as the code
// creates the COM class.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace NAddrBookAccessLib
{
    /// <summary>
    /// Lists the mail clients that the address-book file holds and opens their books.
    /// </summary>
    public class NAddrBookManagerClass : INAddrBookManager
    {
        #region Methods

        /// <inheritdoc />
        public string[] GetAllMailClients()
        {
            return AddressBookFile.Load().Root.Elements("Client").Select(client => (string)client.Attribute("Name")).ToArray();
        }

        /// <inheritdoc />
        public INAddrBook GetAddrBook(string clientName)
        {
            return AddressBookFile.FindClient(AddressBookFile.Load(), clientName) == null ? null : new NAddrBook(clientName);
        }

        #endregion
    }

    /// <summary>
    /// The address book of one mail client; every call reads the file, every change writes it.
    /// </summary>
    internal class NAddrBook : INAddrBook
    {
        #region Fields

        private readonly string clientName;
        private List<INContactItem> contacts = new List<INContactItem>();
        private List<INContactGroup> groups = new List<INContactGroup>();
        private int contactIndex;
        private int groupIndex;

        #endregion

        #region Constructors

        /// <summary>
        /// Opens the book of a mail client.
        /// </summary>
        /// <param name="clientName">The client name.</param>
        public NAddrBook(string clientName)
        {
            this.clientName = clientName;
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        public bool LocateToFirstContent()
        {
            XElement client = AddressBookFile.FindClient(AddressBookFile.Load(), clientName);
            contacts = client == null ? new List<INContactItem>() : client.Elements("Contact").Select(contact => (INContactItem)new NContactItem(ReadContact(contact))).ToList();
            groups = client == null ? new List<INContactGroup>() : client.Elements("Group").Select(group => (INContactGroup)new NContactGroup(group)).ToList();
            contactIndex = 0;
            groupIndex = 0;
            return contacts.Count + groups.Count > 0;
        }

        /// <inheritdoc />
        public bool GetNextContact(ref INContactItem contact)
        {
            contact = contactIndex < contacts.Count ? contacts[contactIndex++] : null;
            return contact != null;
        }

        /// <inheritdoc />
        public bool GetNextContactGroup(ref INContactGroup group)
        {
            group = groupIndex < groups.Count ? groups[groupIndex++] : null;
            return group != null;
        }

        /// <inheritdoc />
        public bool Update(string entryId, NPropertyContact contact, bool isFully)
        {
            XDocument document = AddressBookFile.Load();
            XElement element = FindContact(document, entryId);
            if (element == null)
            {
                return false;
            }

            ContactRecord stored = ReadContact(element);
            ContactRecord written = ((NPropertyContactClass)contact).ToRecord();
            if (!isFully)
            {
                foreach (FieldInfo field in typeof(ContactRecord).GetFields())
                {
                    if (field.GetValue(written) == null)
                    {
                        field.SetValue(written, field.GetValue(stored));
                    }
                }
            }

            written.EntryID = entryId;
            written.LastModificationTime = ContactRecord.NextModificationTime(stored.LastModificationTime);
            element.ReplaceWith(AddressBookFile.ToElement("Contact", written));
            AddressBookFile.Save(document);
            return true;
        }

        /// <inheritdoc />
        public INContactItem GetContact(string entryId)
        {
            XElement element = FindContact(AddressBookFile.Load(), entryId);
            return element == null ? null : new NContactItem(ReadContact(element));
        }

        /// <inheritdoc />
        public string NewContact(NPropertyContact contact)
        {
            XDocument document = AddressBookFile.Load();
            ContactRecord written = ((NPropertyContactClass)contact).ToRecord();
            written.EntryID = Guid.NewGuid().ToString("N").ToUpperInvariant();
            written.LastModificationTime = ContactRecord.NextModificationTime(default(DateTime));
            AddressBookFile.FindClient(document, clientName).Add(AddressBookFile.ToElement("Contact", written));
            AddressBookFile.Save(document);
            return written.EntryID;
        }

        /// <inheritdoc />
        public bool DeleteContact(string entryId)
        {
            XDocument document = AddressBookFile.Load();
            XElement element = FindContact(document, entryId);
            if (element == null)
            {
                return false;
            }

            element.Remove();
            AddressBookFile.FindClient(document, clientName).Elements("Group").Elements("Member").Where(member => (string)member.Attribute("EntryID") == entryId).Remove();
            AddressBookFile.Save(document);
            return true;
        }

        /// <summary>
        /// Finds a contact of this book in a document.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="entryId">The entry id.</param>
        /// <returns>The element, or null.</returns>
        private XElement FindContact(XDocument document, string entryId)
        {
            XElement client = AddressBookFile.FindClient(document, clientName);
            return client == null ? null : AddressBookFile.FindContact(client, entryId);
        }

        /// <summary>
        /// Reads a contact element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The record.</returns>
        private static ContactRecord ReadContact(XElement element)
        {
            return (ContactRecord)AddressBookFile.FromElement(element, typeof(ContactRecord));
        }

        #endregion
    }
}
