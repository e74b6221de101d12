/*
 * Converts each contact with the SyncUP group and inserts it on Gmail; when a contact of the same
 * full name is already cached, it asks the caller, through the callback given to IniSync, what to
 * do. IniSync must run first, because it stores the callback and fills the cached contact list
 * that the name lookup searches. The answer is kept in MergeModeItem across calls, so one reply
 * can settle every later conflict on this instance.
 */
using System;

using Google.Contacts;
using Google.GData.Contacts;
using Google.GData.Client;

using DesktopClientLib.Services;
using DeviceSync.PimSync;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;

namespace DeviceSync
{
    public class MergePromptSyncAction : GmailSyncActionBase
    {
        #region Constructors

        public MergePromptSyncAction(IGmailSyncAction gmailSyncAction, ContactsRequest gmailContactRequest)
            : base(gmailSyncAction, gmailContactRequest)
        {
        }
        #endregion Constructors

        #region Methods

        public override void IniSync(Func<PSRawContact, Google.Contacts.Contact, MergeModeItem> mergeCallback)
        {
            // Reading IsGroupSyncUpExisted loads or creates the SyncUP group on the server; if
            // that fails, the callback is not stored and no contacts are cached.
            if (!IsGroupSyncUpExisted)
            {
                return;
            }

            //////////////////////////////////////////////////////////////////////////
            // Perforamance tuning: only need to load the group one here, 
            // we need to load the group matched on Gmail Server to asssure the contact 
            // is on the server
            //////////////////////////////////////////////////////////////////////////

            conflictCallback = mergeCallback;

            LoadContacts();
        }

        public override GmailPimSyncResult Sync(PSRawContact rawContact, Google.Contacts.Contact gmailContact)
        {

            // Failure is returned without calling the inner action when the group is unavailable
            // or there is no contact to convert.
            if (!IsGroupSyncUpExisted || rawContact == null)
            {
                return GmailPimSyncResult.SyncFailed;
            }

            // convert rawConatct and insert into syn up group

            if (SyncAction != null)
            {
                // The inner action in the chain runs first and its result is ignored; only this
                // action's outcome is returned.
                SyncAction.Sync(rawContact, gmailContact);
            }

            Google.Contacts.Contact contact = NContactItemAdapter.ToGMailContact(rawContact, SyncUpGroup);

            if (contact != null)
            {

                // Matching is by full name, ignoring case, against the contacts cached by
                // LoadContacts; a converted contact with no full name never matches and is
                // inserted.
                Google.Contacts.Contact sameNameContact = GetSameNameContact(contact);
                if (sameNameContact == null)
                {
                    return Insert(rawContact, contact);
                }
                else
                {
                    // The user is asked only before the first answer or when the last answer set
                    // IsAskMeAgain. For example, replying Skip with IsAskMeAgain false makes every
                    // later same-name contact on this instance skip without a prompt.
                    if (MergeModeItem == null || MergeModeItem.IsAskMeAgain)
                    {
                        MergeModeItem = RaiseConflict(rawContact, sameNameContact);
                        if (MergeModeItem != null)
                        {
                            Trace.TraceInformation("Outlook2Gmail current conflict Mode:{0},IsAskMeAgain:{1}", MergeModeItem.MergeMode, MergeModeItem.IsAskMeAgain);
                        }
                    }

                    // A missing callback or a null answer leaves MergeModeItem null, and the
                    // conflict ends as SyncFailed.
                    if (MergeModeItem != null)
                    {
                        switch (MergeModeItem.MergeMode)
                        {
                            case GmailSyncMergeModes.Overwrite:
                                // Deletes the matched server contact, drops it from the cache and
                                // inserts the converted one; if the delete fails, nothing is
                                // inserted.
                                return Overwrite(sameNameContact, rawContact, contact);

                            case GmailSyncMergeModes.Skip:
                                return Skip(contact);

                            case GmailSyncMergeModes.Merge:
                                return Merge(rawContact, contact);
                        }
                    }
                }
            }
            return GmailPimSyncResult.SyncFailed;
        }

        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "rawContact")]
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "contact")]
        private GmailPimSyncResult Merge(PSRawContact rawContact, Google.Contacts.Contact contact)
        {
            throw new NotImplementedException();
        }

        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "contact")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        private GmailPimSyncResult Skip(Google.Contacts.Contact contact)
        {
            // Nothing is sent to the server, and the existing same-name contact is left as it is.
            return GmailPimSyncResult.SyncSkipped;
        }
        #endregion Methods

    }
}
