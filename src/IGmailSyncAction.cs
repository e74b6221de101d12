/*
 * Contract for a Gmail sync action. IniSync takes a callback that picks a merge mode for an
 * Outlook raw contact and its Gmail contact. Sync takes one such pair and returns a
 * GmailPimSyncResult.
 */
using System;
using DesktopClientLib.Services;
using Google.Contacts;


namespace DeviceSync
{
    public interface IGmailSyncAction
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", 
            "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Ini")]
        void IniSync(Func<PSRawContact, Contact, MergeModeItem> mergeCallback);
        GmailPimSyncResult Sync(PSRawContact rawContact, Contact gmailContact);
    }
}
