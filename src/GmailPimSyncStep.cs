/*
 * Names the stages of a Gmail contact sync, from login through loading both contact sets to
 * syncing to Gmail.
 */
using System.Diagnostics.CodeAnalysis;

namespace DeviceSync
{
    public enum GmailPimSyncStep
    {
        [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms",
            MessageId = "Login")]
        Login,
        LoadOutlookContacts,
        LoadGmailContacts,
        SyncingToGmail
    }
}
