using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

using DesktopClientLib.Services;

using Google.Contacts;
using Google.GData.Contacts;
using Google.GData.Client;
using Google.GData.Extensions;

using DeviceSync.PimSync;

using System.Diagnostics;

using System.Globalization;

using System.IO;

using SyncLibrary.Framework;

namespace DeviceSync
{
    /// <summary>
    /// Gmail sync server operation (whether enable group or not)
    /// NOTE: With group, we define the operation is restrictive. Since there are some group restrictions will be the same server contact multi-up gmails.
    ///       That is use can update another non sync up gmail group contact, and then it will be synq up contact.
    ///       To avoid this kind situation, we need to query the sync up group object list to make sure the contact sync up to outlook is limit in the sync group
    ///       If so, we only need to update the cache group sync up contact list. 
    ///       Do not change the interface and log.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1012:AbstractTypesShouldNotHaveConstructors")]
    public abstract class GmailSyncActionBase : IGmailSyncAction
    {
        #region Fields

        /// <summary>
        /// The group is found by a current-culture, case-insensitive title match, so an existing
        /// group named in any letter case is reused rather than a second one created.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Syncup")]
        protected const string SyncupGroupTitle = "SyncUP";

        /// <summary>
        /// Cached after the first successful lookup or insert; a failed lookup leaves it null so
        /// the next access retries against the server.
        /// </summary>
        private Google.Contacts.Group syncUpGroup;

        // contact list based sync up group
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        protected IList<Google.Contacts.Contact> contactList = new List<Google.Contacts.Contact>();

        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        protected Func<PSRawContact, Google.Contacts.Contact, MergeModeItem> conflictCallback;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// The wrapped action is run first by each Sync override, which forms the chain built by
        /// GmailSyncActionFactory; it may be null at the head of the chain.
        /// </summary>
        public GmailSyncActionBase(IGmailSyncAction gmailSyncAction, ContactsRequest gmailContactRequest)
        {
            SyncAction = gmailSyncAction;
            GMailContactRequest = gmailContactRequest;

        }
        #endregion Constructors

        #region Properties

        protected ContactsRequest GMailContactRequest
        {
            get;
            set;
        }

        protected IGmailSyncAction SyncAction
        {
            get;
            set;
        }

        protected string UserName
        {
            get
            {
                if (GMailContactRequest != null)
                {
                    // Contact and group feed URIs are built from this name, so every request
                    // targets the account of the supplied credentials.
                    return GMailContactRequest.Settings.Credentials.Username;
                }
                return string.Empty;

            }
        }

        /// <summary>
        /// Loads the group lazily; every read while it is still null costs a group-feed request
        /// and, when no match is found, an insert.
        /// </summary>
        protected Group SyncUpGroup
        {
            get
            {
                // already load
                if (syncUpGroup != null)
                {
                    return syncUpGroup;
                }

                if (GMailContactRequest == null)
                {
                    return null;
                }

                try
                {
                    // Need to load existed sync up first
                    Feed<Google.Contacts.Group> groupFeed = GMailContactRequest.GetGroups(UserName);
                    foreach (Google.Contacts.Group group in groupFeed.Entries)
                    {
                        if (group.Title.Equals(SyncupGroupTitle, StringComparison.CurrentCultureIgnoreCase))
                        {
                            syncUpGroup = group;
                            break;
                        }
                    }

                    // Need to create new group to put contact into same group
                    if (syncUpGroup == null)
                    {
                        // The server's returned entry replaces the local one so its Id is
                        // available for queries and new contacts.
                        syncUpGroup = new Group { Title = SyncupGroupTitle };
                        Uri feedUri = new Uri(GroupsQuery.CreateGroupsUri(UserName));
                        syncUpGroup = GMailContactRequest.Insert<Google.Contacts.Group>(feedUri, syncUpGroup);
                    }
                }
                catch (GDataRequestException ex)
                {
                    // A request failure is only traced, so callers see null and treat the group as
                    // missing.
                    Trace.TraceInformation(string.Format(CultureInfo.CurrentCulture, "Load or create Gmail group SyncUP:{0}", ex.Message));
                    Trace.TraceInformation(string.Format(CultureInfo.CurrentCulture, "Load or create Gmail group SyncUP:{0}", ex.ResponseString));
                }

                return syncUpGroup;
            }
        }

        /// <summary>
        /// group must exist. Since client cannot decide if this group exist existed on server.
        /// </summary>
        protected bool IsGroupSyncUpExisted
        {
            get
            {
                return null != SyncUpGroup;
            }
        }

        protected MergeModeItem MergeModeItem
        {
            get;
            set;

        }


        #endregion

        #region Methods

        public abstract void IniSync(Func<PSRawContact, Google.Contacts.Contact, MergeModeItem> mergeCallback);

        public abstract GmailPimSyncResult Sync(PSRawContact rawContact, Google.Contacts.Contact gmailContact);

        /// <summary>
        /// Refreshes the cache with the group's members; does nothing when the group cannot be
        /// loaded, and leaves the previous cache intact if the request fails.
        /// </summary>
        protected void LoadContacts()
        {
            if (!IsGroupSyncUpExisted)
            {
                return;
            }

            try
            {
                ContactsQuery cq = new ContactsQuery(ContactsQuery.CreateContactsUri(UserName));

                // set query group, means only queyr the right group related contacts in Sync up group
                // but the more clear solution is to use mapping between two group id, but currently on 
                // server there is no interface for this mapping.

                cq.Group = SyncUpGroup.Id;

                // Update the fetch count
                cq.NumberToRetrieve = GMailPimSyncManager.GroupMaxContacts;

                // Fetch the contacts
                Feed<Google.Contacts.Contact> feed = GMailContactRequest.Get<Google.Contacts.Contact>(cq);

                // Cleared only after the fetch succeeds, so a failed request keeps the old cache
                // instead of emptying it.
                contactList.Clear();
                // cache the contacts, no matter if group sync up contact is existed.
                foreach (Google.Contacts.Contact entry in feed.Entries)
                {
                    contactList.Add(entry);
                }
            }
            catch (GDataRequestException ex)
            {
                Trace.TraceInformation(string.Format(CultureInfo.CurrentCulture, "Load Gmail contacts:{0}", ex.Message));
                Trace.TraceInformation(string.Format(CultureInfo.CurrentCulture, "Load Gmail contacts:{0}", ex.ResponseString));
            }
        }

        /// <summary>
        /// Returns the first cached contact whose full name matches case-insensitively, or null
        /// when either name is empty or the cache is empty; duplicates beyond the first are
        /// ignored.
        /// </summary>
        protected Google.Contacts.Contact GetSameNameContact(Google.Contacts.Contact contact)
        {
            if (contact == null || contact.Name == null || string.IsNullOrEmpty(contact.Name.FullName) || contactList.IsNullOrEmpty<Google.Contacts.Contact>())
            {
                return null;
            }

            var result = from item in contactList
                         where item.Name != null && !string.IsNullOrEmpty(item.Name.FullName) && item.Name.FullName.Equals(contact.Name.FullName, StringComparison.CurrentCultureIgnoreCase)
                         select item;
            if (result.IsNullOrEmpty<Google.Contacts.Contact>())
            {
                return null;
            }
            return result.FirstOrDefault<Google.Contacts.Contact>();
        }

        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        protected MergeModeItem RaiseConflict(PSRawContact rawContact, Google.Contacts.Contact gmailContact)
        {
            if (conflictCallback != null)
            {
                return conflictCallback(rawContact, gmailContact);
            }
            return null;
        }

        /// <summary>
        /// The photo is uploaded to the entry returned by the insert, because the server entry must
        /// exist before a photo can be attached to it.
        /// </summary>
        protected GmailPimSyncResult Insert(PSRawContact rawContact, Google.Contacts.Contact contact)
        {
            try
            {
                if (rawContact == null || contact == null)
                {
                    return GmailPimSyncResult.SyncFailed;
                }
                Uri contactsFeedUri = new Uri(ContactsQuery.CreateContactsUri(UserName));
                Google.Contacts.Contact createdContact = GMailContactRequest.Insert<Google.Contacts.Contact>(contactsFeedUri, contact);

                // set client to server lastname/firstname/nickname, ...
                // Do not change code sequence
                if (rawContact.photo != null && !rawContact.photo.bytePhoto.IsNullOrEmpty<byte>())
                {
                    using (Stream photoStream = new MemoryStream(rawContact.photo.bytePhoto))
                    {
                        GMailContactRequest.SetPhoto(createdContact, photoStream);
                    }
                }
                return GmailPimSyncResult.SyncSucceeded;
            }
            catch (GDataRequestException ex)
            {
                Trace.TraceInformation(string.Format(CultureInfo.CurrentCulture, "Insert Gmail contact:{0}", ex.Message));
                Trace.TraceInformation(string.Format(CultureInfo.CurrentCulture, "Insert Gmail contact:{0}", ex.ResponseString));
                return GmailPimSyncResult.SyncFailed;
            }
        }

        /// <summary>
        /// A null contact or a request error both yield SyncFailed.
        /// </summary>
        protected GmailPimSyncResult Delete(Google.Contacts.Contact contact)
        {
            try
            {
                if (contact != null)
                {
                    GMailContactRequest.Delete<Google.Contacts.Contact>(contact);
                    return GmailPimSyncResult.SyncSucceeded;
                }
            }
            catch (GDataRequestException ex)
            {
                Trace.TraceInformation(string.Format(CultureInfo.CurrentCulture, "Delete Gmail contact:{0}", ex.Message));
                Trace.TraceInformation(string.Format(CultureInfo.CurrentCulture, "Delete Gmail contact:{0}", ex.ResponseString));
            }
            return GmailPimSyncResult.SyncFailed;
        }

        /// <summary>
        /// Deletes before inserting; if the delete fails nothing is inserted and the old entry
        /// stays on the server.
        /// </summary>
        protected GmailPimSyncResult Overwrite(Google.Contacts.Contact oldContact, PSRawContact rawContact, Google.Contacts.Contact newContact)
        {
            try
            {
                if (oldContact != null)
                {
                    GmailPimSyncResult result = Delete(oldContact);
                    if (result == GmailPimSyncResult.SyncSucceeded)
                    {

                        // After overwrite you might overwrite again, so we recheck if oldContact is in the cache of not. 
                        if (contactList.Contains(oldContact))
                        {
                            contactList.Remove(oldContact);
                        }
                        // The newly inserted contact is not added to the cache, so a later
                        // same-named item in this run is inserted again without a conflict.
                        return Insert(rawContact, newContact);
                    }
                }
            }
            catch (GDataRequestException ex)
            {
                Trace.TraceInformation(string.Format(CultureInfo.CurrentCulture, "Overwrite Gmail contact:{0}", ex.Message));
                Trace.TraceInformation(string.Format(CultureInfo.CurrentCulture, "Overwrite Gmail contact:{0}", ex.ResponseString));
            }
            return GmailPimSyncResult.SyncFailed;
        }

        #endregion

    }
}
