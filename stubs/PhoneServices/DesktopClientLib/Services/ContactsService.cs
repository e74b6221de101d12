// Stand-in for the client of the service that runs on the phone (not in this repo): the phone's contacts service.
// The stand-in phone keeps its raw contacts in <phone>/contacts.xml and the sync-control records of each account in
// <phone>/synccontrol.xml; every call reads and writes those files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using DesktopClientLib.ServiceHttpClient;

namespace DesktopClientLib.Services
{
    /// <summary>
    /// The phone's contacts service. contacts.xml is
    /// <c>&lt;contacts accountType="…" nextId="…"&gt;&lt;PSRawContact&gt;…&lt;/PSRawContact&gt;…&lt;/contacts&gt;</c> (each contact as
    /// XmlSerializer writes a PSRawContact); synccontrol.xml is
    /// <c>&lt;syncControl&gt;&lt;account name="…" type="…"&gt;&lt;item localEntryID="…" remoteEntryID="…" localVersionR="…"
    /// localVersionW="…" remoteVersionR="…" remoteVersionW="…"/&gt;…&lt;/account&gt;&lt;/syncControl&gt;</c>.
    /// </summary>
    public static class ContactsService
    {
        #region Constants

        /// <summary>
        /// The file of the raw contacts in the phone folder.
        /// </summary>
        public const string ContactsFileName = "contacts.xml";

        /// <summary>
        /// The file of the sync-control records in the phone folder.
        /// </summary>
        public const string SyncControlFileName = "synccontrol.xml";

        /// <summary>
        /// The account type the phone keeps synced contacts under until contacts.xml names another.
        /// </summary>
        private const string DefaultAccountType = "devicesync.phone.contacts";

        #endregion

        #region Fields

        /// <summary>
        /// Guards the files of the phone folder that the phone's services here read and write.
        /// </summary>
        internal static readonly object fileLock = new object();

        private static readonly XmlSerializer contactSerializer = new XmlSerializer(typeof(PSRawContact));

        #endregion

        #region Accounts

        /// <summary>
        /// Gets the account type under which the phone keeps synced contacts.
        /// </summary>
        public static syncAccountType getSyncAccountType(ServiceClient client, OnReadyStateChangeListener listener)
        {
            lock (fileLock)
            {
                XDocument contacts = LoadContacts(client);
                return new syncAccountType { Value = (string)contacts.Root.Attribute("accountType") };
            }
        }

        /// <summary>
        /// Readies the phone for a sync of one account: contacts made on the phone without an account join it, and
        /// the account gets a (with reset: an empty) set of sync-control records.
        /// </summary>
        public static void prepareForSyncing(ServiceClient client, string accountName, string accountType, bool reset, OnReadyStateChangeListener listener)
        {
            lock (fileLock)
            {
                XDocument contacts = LoadContacts(client);
                List<PSRawContact> all = ReadContacts(contacts);
                foreach (PSRawContact contact in all.Where(c => string.IsNullOrEmpty(c.metadata.sAccountName)))
                {
                    contact.metadata.sAccountName = accountName;
                    contact.metadata.sAccountType = accountType;
                    contact.metadata.iVersion = contact.metadata.iVersion.GetValueOrDefault() + 1;
                }

                SaveContacts(client, contacts, all);

                XDocument control = LoadSyncControl(client);
                XElement account = GetAccount(control, accountName, accountType);
                if (reset)
                {
                    account.RemoveNodes();
                }

                control.Save(Path.Combine(GetPhoneFolder(client), SyncControlFileName));
            }
        }

        #endregion

        #region Contacts

        /// <summary>
        /// Gets the metadata of the account's contacts, deleted ones included.
        /// </summary>
        public static CollectionOfPSRawContactMetaData getMetaDataOfRawContacts(ServiceClient client, string accountName, string accountType, OnReadyStateChangeListener listener)
        {
            lock (fileLock)
            {
                List<PSRawContact> all = ReadContacts(LoadContacts(client));
                return new CollectionOfPSRawContactMetaData
                {
                    contactsMetaData = all.Where(c => c.metadata.sAccountName == accountName && c.metadata.sAccountType == accountType)
                                          .Select(c => c.metadata).ToArray()
                };
            }
        }

        /// <summary>
        /// Gets one contact: with isFull the whole record, otherwise its metadata and name.
        /// </summary>
        public static PSRawContact getRawContact(ServiceClient client, long id, bool isFull, OnReadyStateChangeListener listener)
        {
            lock (fileLock)
            {
                PSRawContact contact = FindContact(ReadContacts(LoadContacts(client)), id);
                return isFull ? contact : new PSRawContact { metadata = contact.metadata, structuredName = contact.structuredName };
            }
        }

        /// <summary>
        /// Stores a new contact under a new id with version 1 and returns the stored record.
        /// </summary>
        public static PSRawContact addRawContact(ServiceClient client, PSRawContact contact, OnReadyStateChangeListener listener)
        {
            lock (fileLock)
            {
                XDocument contacts = LoadContacts(client);
                List<PSRawContact> all = ReadContacts(contacts);
                PSRawContact added = Copy(contact);
                if (added.metadata == null)
                {
                    added.metadata = new PSRawContactMetaData();
                }

                long id = (long)contacts.Root.Attribute("nextId");
                contacts.Root.SetAttributeValue("nextId", id + 1);
                added.metadata.lID = id;
                added.metadata.lIDSpecified = true;
                added.metadata.iVersion = 1;
                added.metadata.iDeleted = 0;
                added.metadata.iDeletedSpecified = true;
                all.Add(added);
                SaveContacts(client, contacts, all);
                return Copy(added);
            }
        }

        /// <summary>
        /// Replaces the contact that has the record's metadata.lID and raises its version; with skipNotes the stored
        /// notes stay. Returns the new version.
        /// </summary>
        public static rawContactVersion updateRawContact(ServiceClient client, bool skipNotes, PSRawContact contact, OnReadyStateChangeListener listener)
        {
            lock (fileLock)
            {
                XDocument contacts = LoadContacts(client);
                List<PSRawContact> all = ReadContacts(contacts);
                PSRawContact old = FindContact(all, contact.metadata.lID);
                PSRawContact updated = Copy(contact);
                if (skipNotes)
                {
                    updated.notes = old.notes;
                }

                updated.metadata.lID = old.metadata.lID;
                updated.metadata.lIDSpecified = true;
                updated.metadata.iVersion = old.metadata.iVersion.GetValueOrDefault() + 1;
                updated.metadata.iDeleted = 0;
                updated.metadata.iDeletedSpecified = true;
                all[all.IndexOf(old)] = updated;
                SaveContacts(client, contacts, all);
                return new rawContactVersion { Value = updated.metadata.iVersion.Value.ToString(CultureInfo.InvariantCulture) };
            }
        }

        /// <summary>
        /// Removes a contact from the phone.
        /// </summary>
        public static void removeRawContact(ServiceClient client, long id, OnReadyStateChangeListener listener)
        {
            lock (fileLock)
            {
                XDocument contacts = LoadContacts(client);
                List<PSRawContact> all = ReadContacts(contacts);
                all.RemoveAll(c => c.metadata.lID == id);
                SaveContacts(client, contacts, all);
            }
        }

        #endregion

        #region Sync control

        /// <summary>
        /// Gets the account's sync-control records.
        /// </summary>
        public static CollectionOfSyncControlItem getSyncControl(ServiceClient client, string accountName, string accountType, OnReadyStateChangeListener listener)
        {
            lock (fileLock)
            {
                XElement account = GetAccount(LoadSyncControl(client), accountName, accountType);
                return new CollectionOfSyncControlItem
                {
                    syncControlItem = account.Elements("item").Select(e => new SyncControlItem
                    {
                        localEntryID = (string)e.Attribute("localEntryID"),
                        remoteEntryID = (string)e.Attribute("remoteEntryID"),
                        localVersionR = (long)e.Attribute("localVersionR"),
                        localVersionRSpecified = true,
                        localVersionW = (long)e.Attribute("localVersionW"),
                        localVersionWSpecified = true,
                        remoteVersionR = (long)e.Attribute("remoteVersionR"),
                        remoteVersionRSpecified = true,
                        remoteVersionW = (long)e.Attribute("remoteVersionW"),
                        remoteVersionWSpecified = true
                    }).ToArray()
                };
            }
        }

        /// <summary>
        /// Deletes the account's sync-control records with the given keys.
        /// </summary>
        public static void deleteSyncControl(ServiceClient client, string accountName, string accountType, ArrayOfControlID ids, OnReadyStateChangeListener listener)
        {
            lock (fileLock)
            {
                XDocument control = LoadSyncControl(client);
                XElement account = GetAccount(control, accountName, accountType);
                foreach (ControlID id in ids.ControlID)
                {
                    FindItems(account, id.localEntryID, id.remoteEntryID).Remove();
                }

                control.Save(Path.Combine(GetPhoneFolder(client), SyncControlFileName));
            }
        }

        /// <summary>
        /// Writes the given records over the account's records with the same keys.
        /// </summary>
        public static void updateSyncControl(ServiceClient client, string accountName, string accountType, ArrayOfSyncControlItem items, OnReadyStateChangeListener listener)
        {
            WriteSyncControl(client, accountName, accountType, items);
        }

        /// <summary>
        /// Adds the given records to the account (a record with the same key is replaced).
        /// </summary>
        public static void addSyncControl(ServiceClient client, string accountName, string accountType, ArrayOfSyncControlItem items, OnReadyStateChangeListener listener)
        {
            WriteSyncControl(client, accountName, accountType, items);
        }

        #endregion

        #region Files

        /// <summary>
        /// Gets the phone folder; a phone whose folder is missing cannot be reached.
        /// </summary>
        internal static string GetPhoneFolder(ServiceClient client)
        {
            if (!Directory.Exists(client.PhoneFolder))
            {
                throw new ServiceClientException("The phone cannot be reached: " + client.PhoneFolder);
            }

            return client.PhoneFolder;
        }

        private static XDocument LoadContacts(ServiceClient client)
        {
            string file = Path.Combine(GetPhoneFolder(client), ContactsFileName);
            XDocument contacts = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("contacts"));
            if (contacts.Root.Attribute("accountType") == null)
            {
                contacts.Root.SetAttributeValue("accountType", DefaultAccountType);
            }

            if (contacts.Root.Attribute("nextId") == null)
            {
                long maxId = ReadContacts(contacts).Select(c => c.metadata.lID).DefaultIfEmpty(0).Max();
                contacts.Root.SetAttributeValue("nextId", maxId + 1);
            }

            return contacts;
        }

        private static List<PSRawContact> ReadContacts(XDocument contacts)
        {
            return contacts.Root.Elements("PSRawContact").Select(e => (PSRawContact)contactSerializer.Deserialize(e.CreateReader())).ToList();
        }

        private static void SaveContacts(ServiceClient client, XDocument contacts, List<PSRawContact> all)
        {
            contacts.Root.RemoveNodes();
            foreach (PSRawContact contact in all)
            {
                contacts.Root.Add(ToElement(contact));
            }

            contacts.Save(Path.Combine(GetPhoneFolder(client), ContactsFileName));
        }

        private static XElement ToElement(PSRawContact contact)
        {
            XDocument doc = new XDocument();
            using (var writer = doc.CreateWriter())
            {
                contactSerializer.Serialize(writer, contact);
            }

            return doc.Root;
        }

        /// <summary>
        /// Copies a record the way it would cross the wire.
        /// </summary>
        private static PSRawContact Copy(PSRawContact contact)
        {
            return (PSRawContact)contactSerializer.Deserialize(ToElement(contact).CreateReader());
        }

        private static PSRawContact FindContact(List<PSRawContact> all, long id)
        {
            PSRawContact contact = all.FirstOrDefault(c => c.metadata.lID == id);
            if (contact == null)
            {
                throw new ServiceClientException("No contact with id " + id.ToString(CultureInfo.InvariantCulture) + " on the phone.");
            }

            return contact;
        }

        private static XDocument LoadSyncControl(ServiceClient client)
        {
            string file = Path.Combine(GetPhoneFolder(client), SyncControlFileName);
            return File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("syncControl"));
        }

        /// <summary>
        /// Gets the account's element, adding it when missing.
        /// </summary>
        private static XElement GetAccount(XDocument control, string accountName, string accountType)
        {
            XElement account = control.Root.Elements("account")
                .FirstOrDefault(e => (string)e.Attribute("name") == accountName && (string)e.Attribute("type") == accountType);
            if (account == null)
            {
                account = new XElement("account", new XAttribute("name", accountName ?? string.Empty), new XAttribute("type", accountType ?? string.Empty));
                control.Root.Add(account);
            }

            return account;
        }

        private static IEnumerable<XElement> FindItems(XElement account, string localEntryID, string remoteEntryID)
        {
            return account.Elements("item").Where(e => (string)e.Attribute("localEntryID") == (localEntryID ?? string.Empty)
                                                    && (string)e.Attribute("remoteEntryID") == (remoteEntryID ?? string.Empty)).ToList();
        }

        private static void WriteSyncControl(ServiceClient client, string accountName, string accountType, ArrayOfSyncControlItem items)
        {
            lock (fileLock)
            {
                XDocument control = LoadSyncControl(client);
                XElement account = GetAccount(control, accountName, accountType);
                foreach (SyncControlItem item in items.SyncControlItem)
                {
                    FindItems(account, item.localEntryID, item.remoteEntryID).Remove();
                    account.Add(new XElement(
                        "item",
                        new XAttribute("localEntryID", item.localEntryID ?? string.Empty),
                        new XAttribute("remoteEntryID", item.remoteEntryID ?? string.Empty),
                        new XAttribute("localVersionR", item.localVersionR),
                        new XAttribute("localVersionW", item.localVersionW),
                        new XAttribute("remoteVersionR", item.remoteVersionR),
                        new XAttribute("remoteVersionW", item.remoteVersionW)));
                }

                control.Save(Path.Combine(GetPhoneFolder(client), SyncControlFileName));
            }
        }

        #endregion
    }
}
