/*
 * Syncs each contact to the Gmail SyncUP group without asking the user. A converted contact whose
 * full name matches one cached by IniSync replaces that server contact, and any other is inserted.
 * Without IniSync the cache stays empty, so every converted contact is inserted.
 */
using System;

using Google.Contacts;
using Google.GData.Contacts;
using Google.GData.Client;

using DesktopClientLib.Services;
using DeviceSync.PimSync;

namespace DeviceSync
{
    public class OverwriteGmailSyncAction : GmailSyncActionBase
    {
        #region Constructors

        public OverwriteGmailSyncAction(IGmailSyncAction gmailSyncAction, ContactsRequest gmailContactRequest)
            : base(gmailSyncAction, gmailContactRequest)
        {
        }
        #endregion Constructors

        #region Methods

        public override void IniSync(Func<PSRawContact, Google.Contacts.Contact, MergeModeItem> mergeCallback)
        {
            // Reading the flag loads or creates the SyncUP group; if it is unavailable, the cache
            // is not filled.
            if (!IsGroupSyncUpExisted)
            {
                return;
            }

            // performance tunning: only need to load the group one here, but every contacts to load cache/reload
            // and not need to consider download all icon for all contacts
            LoadContacts();
        }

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
            if (contact != null)
            {
                Google.Contacts.Contact sameNameContact = GetSameNameContact(contact);
                if (sameNameContact == null)
                {
                    return Insert(rawContact, contact);
                }
                // The old contact is deleted and removed from the cache before the new one is
                // inserted; if the delete fails, nothing is inserted and SyncFailed is returned.
                return Overwrite(sameNameContact, rawContact, contact);
            }
            return GmailPimSyncResult.SyncFailed;
        }
        #endregion Methods


    }
}
