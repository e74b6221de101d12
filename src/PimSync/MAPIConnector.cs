/*
 * Adapts a mail client's address book to IConnector. Connect snapshots the client's contact list
 * into a hashtable keyed by entry id. Reads of the full set, a single contact or the count are
 * served from that snapshot through NContactItemAdapter. Adds, updates and deletes go straight to
 * the address book and never touch the snapshot, so reads reflect the state at the last Connect.
 * Add and update read the written entry back to return its last modification time in milliseconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Principal;
using DesktopClientLib.Services;
using NAddrBookAccessLib;
using System.Diagnostics.CodeAnalysis;

namespace DeviceSync.PimSync
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    internal class MAPIConnector : IConnector
    {

        /// <summary>
        /// Base account names: OutlookName picks one from the mail client's name, and AccountName
        /// appends the Windows user.
        /// </summary>
        private const string PhoneOutlookAccountName = "Outlook Contacts";
        private const string PhoneExpressOutlookAccountName = "Outlook Express Contacts";
        /// <summary>
        /// Set by the constructor. Dispose sets it to null, so writes cannot be made after
        /// disposal.
        /// </summary>
        private MailClient mailClient;
        /// <summary>
        /// Null until Connect. Hashtable.Add throws if the client's list holds two items with the
        /// same EntryID.
        /// </summary>
        private Hashtable contactItems;
        
        #region constructor

        /// <summary>
        /// Only stores the client. A null client is accepted here and makes Connect return false.
        /// </summary>
        public MAPIConnector(MailClient client)
        {
            this.mailClient = client;

        }
        #endregion constructor

        #region IConnector Members

        public void SetLogger(IConnectorLogger logger)
        {

        }

        public string FriendlyName
        {
            get
            {
                return "microsoft_windows_address";
            }
        }

        /// <summary>
        /// Rebuilds the snapshot from scratch on each call, dropping any earlier one. Returns false
        /// only for a null client; errors while reading the list are not caught.
        /// </summary>
        public bool Connect()
        {
            if (null == this.mailClient)
            {
                return false;
            }

            this.contactItems = new Hashtable();
            foreach (INContactItem contactItem in this.mailClient.ContactList)
            {
                this.contactItems.Add(contactItem.EntryID, contactItem);
            }

            return true;
        }

        /// <summary>
        /// Clears the snapshot table but keeps it, so CountOfContacts reads 0 afterwards, and drops
        /// the client reference.
        /// </summary>
        public void Dispose()
        {
            this.mailClient = null;
            if (this.contactItems != null)
            {
                this.contactItems.Clear();
            }
        }

        /// <summary>
        /// Compares the client name to "Outlook Express", ignoring case in the current culture. Any
        /// other name, or a null client, yields the plain Outlook name.
        /// </summary>
        string OutlookName
        {
            get
            {
                if (mailClient != null &&
                    mailClient.ClientName.Equals(
                    "Outlook Express", System.StringComparison.CurrentCultureIgnoreCase))
                {
                    return PhoneExpressOutlookAccountName;
                }

                return PhoneOutlookAccountName;
            }
        }
        public string AccountName
        {
            get
            {
                return OutlookName + " (" +
                  WindowsIdentity.GetCurrent().Name + ")";
            }
        }

        public string AccountType
        {
            get
            {
                return "com.nero.android.motosync";
            }
        }

        /// <summary>
        /// Before Connect this returns an empty list. Entries that are not INContactItem, or that
        /// the adapter turns into null, are skipped. The order follows the hashtable, not the
        /// client's list.
        /// </summary>
        public ICollection<PSRawContact> GetContactDataSet(IContactProcessorCallback callback, bool isMetadataOnly)
        {
            List<PSRawContact> results = new List<PSRawContact>();
            if (null == contactItems)
            {
                return results;
            }

            foreach (DictionaryEntry item in contactItems)
            {
                INContactItem nContactItem = item.Value as INContactItem;
                if (nContactItem == null)
                {
                    continue;
                }

                PSRawContact contact = NContactItemAdapter.ToRawContact(nContactItem, isMetadataOnly);
                if (contact != null)
                {
                    results.Add(contact);
                }
            }

            return results;
        }
        /// <summary>
        /// Null, empty or unknown ids give null. Found entries are converted in full, not as
        /// metadata only. Connect must have run, because the lookup uses the snapshot.
        /// </summary>
        public PSRawContact GetContact(string entryId)
        {
            if (string.IsNullOrEmpty(entryId))
            {
                return null;
            }

            if (contactItems.ContainsKey(entryId))
            {
                INContactItem nContactItem = contactItems[entryId] as INContactItem;
                return NContactItemAdapter.ToRawContact(nContactItem, false);
            }
            return null;
        }

        /// <summary>
        /// Counts the snapshot, not the live address book, and needs Connect to have run first.
        /// </summary>
        public int CountOfContacts
        {
            get
            {
                return contactItems.Count;
            }
        }

        public bool TestAvailability()
        {
            return true;
        }

        /// <summary>
        /// Update contact, return last mod time
        /// </summary>
        /// <param name="rawContact"></param>
        /// <param name="entryId"></param>
        /// <returns>
        /// The method returns 0, which means failure of updating;
        /// otherwise it returns the last modification time in milliseconds, which means success of updating;
        /// </returns>
        public long UpdateContact(PSRawContact rawContact, string entryId, bool isFully)
        {
            // Stays 0 if the contact cannot be converted, the update reports false, or the entry
            // cannot be read back. isFully is passed straight to the address book.
            long newLastModTim = 0;
            NPropertyContact nProContact = NContactItemAdapter.FromRawContact(rawContact);
            if (nProContact != null)
            {
                bool isUpdated = mailClient.AddressBook.Update(entryId, nProContact, isFully);
                if (isUpdated)
                {
                    // The entry is read back because Update only returns a success flag, not the
                    // new modification time.
                    INContactItem updatedInfo = mailClient.AddressBook.GetContact(entryId);
                    if (updatedInfo != null)
                    {
                        newLastModTim = NContactItemAdapter.ToTimeInMillis(updatedInfo.LastModificationTime);
                        // Releases the COM wrapper right away rather than waiting for garbage
                        // collection. Objects that are not COM objects are left alone.
                        if (System.Runtime.InteropServices.Marshal.IsComObject(updatedInfo))
                        {
                            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(updatedInfo);
                        }
                    }
                }
            }

            return newLastModTim;
        }

        /// <summary>
        /// Add contact, return last mod time
        /// </summary>
        /// <param name="rawContact"></param>
        /// <param name="entryId"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "1#", Justification = "No choice.")]
        public long AddContact(PSRawContact rawContact, out string entryId)
        {
            long newLastModTim = 0;
            // Assigned first so the out parameter has a value on every path. An empty id returned
            // by NewContact also leads to a 0 result.
            entryId = string.Empty;
            NPropertyContact nProContact = NContactItemAdapter.FromRawContact(rawContact);
            if (null != nProContact)
            {
                entryId = mailClient.AddressBook.NewContact(nProContact);

                if (!string.IsNullOrEmpty(entryId))
                {
                    INContactItem newInfo = mailClient.AddressBook.GetContact(entryId);
                    if (newInfo != null)
                    {
                        newLastModTim = NContactItemAdapter.ToTimeInMillis(newInfo.LastModificationTime);
                        if (System.Runtime.InteropServices.Marshal.IsComObject(newInfo))
                        {
                            System.Runtime.InteropServices.Marshal.FinalReleaseComObject(newInfo);
                        }
                    }
                }
            }
            return newLastModTim;
        }

        /// <summary>
        /// The deleted entry stays in the snapshot until the next Connect.
        /// </summary>
        public bool DeleteContact(string entryId)
        {
            return mailClient.AddressBook.DeleteContact(entryId);
        }

        #endregion
    }
} //namespace DeviceSync.PimSync
