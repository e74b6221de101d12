/*
 * Defines the results a Gmail contact sync can report: login failure or success, and a sync that
 * is canceled, succeeds, is skipped, fails, is merged or completes.
 */
using System.Diagnostics.CodeAnalysis;

namespace DeviceSync
{
    public enum GmailPimSyncResult
    {
        [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", 
            MessageId = "Login")]
        LoginFailed,
        [SuppressMessage("Microsoft.Naming", "CA1726:UsePreferredTerms", 
            MessageId = "Login")]
        LoginSucceed,
        SyncCanceled,
        SyncSucceeded,
        SyncSkipped,
        SyncFailed,
        SyncMerged,
        SyncCompleted
    }
}
