/*
 * Builds a chain of sync actions from a set of mode flags. A GmailSyncNullAction sits at the
 * bottom, and each selected mode wraps the action built so far as its inner SyncAction. The caller
 * gets the outermost action, whose Sync calls the inner Sync before doing its own work.
 */
using System;

using Google.Contacts;
using Google.GData.Contacts;

namespace DeviceSync
{
    /// <summary>
    /// Gmail Sync Action chain
    /// </summary>
    public static class GmailSyncActionFactory
    {
        #region Methods

        public static GmailSyncActionBase GetGMailSyncAction(GmailSyncModes syncMode, ContactsRequest gmailContactRequest)
        {
            // Null action, no sync, just head with input condition.
            GmailSyncActionBase syncAction = new GmailSyncNullAction(null, gmailContactRequest);
            // Without a contacts request no server work is possible, so the bare null action is
            // returned and every Sync on it reports success.
            if (gmailContactRequest == null)
            {
                return syncAction;
            }

            #region main bit

            // Modes are tested as bit flags in a fixed order. For MergePrompt | Overwrite, the
            // result is an OverwriteGmailSyncAction wrapping a MergePromptSyncAction, which in
            // turn wraps the null action.
            if ((syncMode & GmailSyncModes.MergePrompt) == GmailSyncModes.MergePrompt)
            {
                syncAction = new MergePromptSyncAction(syncAction, gmailContactRequest);

            }
            if ((syncMode & GmailSyncModes.Overwrite) == GmailSyncModes.Overwrite)
            {
                syncAction = new OverwriteGmailSyncAction(syncAction, gmailContactRequest);
            }

            if ((syncMode & GmailSyncModes.OutlookToGmailOnly) == GmailSyncModes.OutlookToGmailOnly)
            {
                syncAction = new OutlookToGmailSyncAction(syncAction, gmailContactRequest);
            }


            if ((syncMode & GmailSyncModes.GmailFirst) == GmailSyncModes.GmailFirst)
            {
                throw new NotImplementedException();
            }

            if ((syncMode & GmailSyncModes.GmailToOutlookOnly) == GmailSyncModes.GmailToOutlookOnly)
            {
                throw new NotImplementedException();
            }

            if ((syncMode & GmailSyncModes.OutlookFirst) == GmailSyncModes.OutlookFirst)
            {
                throw new NotImplementedException();
            }
            #endregion

            return syncAction;
        }

        #endregion Methods

    }
}
