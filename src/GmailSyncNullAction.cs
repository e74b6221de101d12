/*
 * Ends the chain of sync actions: IniSync does nothing and Sync always reports success without any
 * server call. The factory returns it alone when there is no contacts request, and otherwise uses
 * it as the innermost action.
 */
using System;

using Google.Contacts;
using Google.GData.Contacts;

using DesktopClientLib.Services;

namespace DeviceSync
{
    public class GmailSyncNullAction : GmailSyncActionBase
    {

        public GmailSyncNullAction(IGmailSyncAction gmailSyncAction, ContactsRequest gmailContactRequest)
            : base(gmailSyncAction, gmailContactRequest)
        {
        }

        #region Methods

        public override void IniSync(Func<PSRawContact, Google.Contacts.Contact, MergeModeItem> mergeCallback)
        {
            // do nothing
        }

        public override GmailPimSyncResult Sync(PSRawContact rawContact, Google.Contacts.Contact gmailContact)
        {
            return GmailPimSyncResult.SyncSucceeded;
        }

        #endregion


    }
}
