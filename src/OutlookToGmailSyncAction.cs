using System;

using Google.Contacts;
using Google.GData.Contacts;
using Google.GData.Client;

using DesktopClientLib.Services;
using DeviceSync.PimSync;
using System.Globalization;
using System.Diagnostics;

namespace DeviceSync
{
   public class OutlookToGmailSyncAction : GmailSyncActionBase
    {
         #region Constructors

        public OutlookToGmailSyncAction(IGmailSyncAction gmailSyncAction, ContactsRequest gmailContactRequest)
            : base(gmailSyncAction, gmailContactRequest)
        {
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Replace mode: empties the sync group on the server before contacts are pushed.
        /// </summary>
        public override void IniSync(Func<PSRawContact, Google.Contacts.Contact, MergeModeItem> mergeCallback)
        {
            if (!IsGroupSyncUpExisted)
            {
                return;
            }

            // Stored only for consistency with the other actions; this action never raises
            // conflicts.
            conflictCallback = mergeCallback;

            // performance tunning: only need to load the group one here, but every contacts to load cache/reload
            // and not need to consider download all icon for all contacts
            try
            {
                // First to retrieve group sync up related contacts
                LoadContacts();

                // since Outlook to Gmail only one sync up, so we need to remove all existed gmail sync up contact
                if (contactList.Count > 0)
                {
                    foreach (Google.Contacts.Contact contact in contactList)
                    {
                        // A failure partway through leaves the remaining contacts both on the
                        // server and in the cache.
                        GMailContactRequest.Delete<Google.Contacts.Contact>(contact);
                    }
                    // Make sure to update the cached contact list
                    contactList.Clear();
                }
            }
            catch (GDataRequestException ex)
            {
                Trace.TraceInformation(string.Format(CultureInfo.CurrentCulture, "IniSync Gmail contact:{0}", ex.Message));
            }
        }

        /// <summary>
        /// Every item is inserted without a name check, because IniSync removed the group's
        /// previous members.
        /// </summary>
        public override GmailPimSyncResult Sync(PSRawContact rawContact, Google.Contacts.Contact gmailContact)
        {
            if (!IsGroupSyncUpExisted || rawContact == null)
            {
                return GmailPimSyncResult.SyncFailed;
            }

            // convert rawConatct and insert into syn up group
            if (SyncAction != null)
            {
                SyncAction.Sync(rawContact, gmailContact);
            }

            Google.Contacts.Contact contact = NContactItemAdapter.ToGMailContact(rawContact, SyncUpGroup);
            return Insert(rawContact, contact);
        }
        #endregion Methods


   }

}
