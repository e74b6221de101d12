/*
 * Synchronizes Outlook contacts to a Gmail account one contact at a time and reports progress
 * through an event. A caller sets credentials and a conflict callback with IniSync, then calls
 * StartSync. StartSync logs in, loads the Outlook contacts, obtains the sync action for the chosen
 * mode and pushes each contact through it while counting outcomes. Cancel clears IsSyncing, which
 * the loop checks before each contact. The shared manager instance keeps the credentials, the
 * cached Gmail request and the latest counter between runs.
 */
namespace DeviceSync
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using DeviceSync.PimSync;
    using DesktopClientLib.Services;
    using Google.Contacts;

    /// <summary>
    /// Tallies one sync run. Total is the number of Outlook contacts loaded, Processed rises for
    /// every contact handled, and Succeeded, Skipped and Failed count the matching outcomes, so
    /// merged contacts add to Processed alone.
    /// </summary>
    public class GMailPimSyncCounter
    {
        public int Total { get; set; }

        public int Processed { get; set; }

        public int Failed { get; set; }

        public int Skipped { get; set; }

        public int Succeeded { get; set; }

        public GMailPimSyncCounter()
        {
            Total = 0;
            Processed = 0;
            Failed = 0;
            Skipped = 0;
            Succeeded = 0;
        }
    }

    public class GmailPimSyncProcessEventArgs : EventArgs
    {
        /// <summary>
        /// current step
        /// </summary>
        public GmailPimSyncStep CurrentStep { get; set; }

        /// <summary>
        /// syncing counter
        /// </summary>
        public GMailPimSyncCounter SyncingCounter { get; set; }

        public GmailPimSyncProcessEventArgs(GmailPimSyncStep syncStep, GMailPimSyncCounter syncCounter)
        {
            CurrentStep = syncStep;
            SyncingCounter = syncCounter;
        }
    }

    public class GMailPimSyncManager
    {
        /// <summary>
        /// Used both as the page size and as the maximum number of entries for the Gmail request.
        /// </summary>
        public const int GroupMaxContacts = 10000;

        private static GMailPimSyncManager instance = null;

        /// <summary>
        /// The manager is created on first access, and the same instance is returned afterwards.
        /// </summary>
        public static GMailPimSyncManager Instance
        {
            get
            {
                return instance ?? (instance = new GMailPimSyncManager());
            }
        }

        public event EventHandler<GmailPimSyncProcessEventArgs> SyncStepChanged;

        private Google.Contacts.ContactsRequest gmailContactRequest = null;
        private Google.Contacts.ContactsRequest GMailContactRequest
        {
            get
            {
                // The request stays null until both user and password are non-empty; Login then
                // reports LoginFailed.
                if (gmailContactRequest == null && !string.IsNullOrEmpty(User) && !string.IsNullOrEmpty(Password))
                {
                    // The request built here is cached in gmailContactRequest and reused until
                    // IniSync changes the user or password.
                    var settings = new Google.GData.Client.RequestSettings("Mobile Sync", User, Password) { AutoPaging = true, Maximum = GroupMaxContacts, PageSize = GroupMaxContacts };
                    gmailContactRequest = new Google.Contacts.ContactsRequest(settings);
                }

                return gmailContactRequest;
            }
        }

        private string User { get; set; }

        private string Password { get; set; }

        public bool IsSyncing { get; private set; }

        public bool IsLogOnOrLoading { get; private set; }

        private Func<PSRawContact, Google.Contacts.Contact, MergeModeItem> conflictCallback;

        public GMailPimSyncCounter SyncCounter { get; private set; }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId="Ini")]
        public void IniSync(string user, string password, Func<PSRawContact, Google.Contacts.Contact, MergeModeItem> mergeCallback)
        {
            // Only changed credentials discard the cached request, so repeat calls with the same
            // login reuse it. The merge callback is replaced on every call.
            if (User != user || Password != password)
            {
                User = user;
                Password = password;
                gmailContactRequest = null;
            }

            conflictCallback = mergeCallback;
        }

        private void RaiseSyncStepChanged(GmailPimSyncStep syncStep, GMailPimSyncCounter syncCounter)
        {
            if (SyncStepChanged != null)
            {
                SyncStepChanged(this, new GmailPimSyncProcessEventArgs(syncStep, syncCounter));
            }
        }

        /// <summary>
        /// A missing request, an empty token or a WebException counts as a failed login; other
        /// exceptions propagate to the caller. Each path traces the elapsed time.
        /// </summary>
        private GmailPimSyncResult Login()
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            try
            {
                string token = GMailContactRequest == null ? null : GMailContactRequest.Service.QueryClientLoginToken();
                if (string.IsNullOrEmpty(token))
                {
                    stopWatch.Stop();
                    Trace.TraceInformation(string.Format(CultureInfo.CurrentCulture, "Gmail login spends: {0} ms", stopWatch.ElapsedMilliseconds));

                    IsSyncing = false;
                    return GmailPimSyncResult.LoginFailed;
                }
            }
            catch (System.Net.WebException ex)
            {
                stopWatch.Stop();
                Trace.TraceInformation(string.Format(CultureInfo.CurrentCulture, "Gmail login exception : {0} ", ex.Message));
                Trace.TraceInformation(string.Format(CultureInfo.CurrentCulture, "Gmail login spends: {0} ms", stopWatch.ElapsedMilliseconds));

                IsSyncing = false;
                return GmailPimSyncResult.LoginFailed;
            }

            stopWatch.Stop();
            Trace.TraceInformation(string.Format(CultureInfo.CurrentCulture, "Gmail login spends: {0} ms", stopWatch.ElapsedMilliseconds));

            return GmailPimSyncResult.LoginSucceed;
        }

        public GmailPimSyncResult StartSync(GmailSyncModes syncMode)
        {
            // SyncCounter is cleared first, so the first LoadOutlookContacts event carries a null
            // counter; listeners get a counter only from the second event on.
            IsSyncing = true;
            SyncCounter = null;
            IsLogOnOrLoading = true;
            if (Login() == GmailPimSyncResult.LoginFailed)
            {
                IsSyncing = false;
                IsLogOnOrLoading = false;
                return GmailPimSyncResult.LoginFailed;
            }

            var stopWatch = new Stopwatch();
            stopWatch.Start();

            // The connector is built before the contact set is read from it.
            OutlookConnectorHelper.Instance.ConstructConnector();

            RaiseSyncStepChanged(GmailPimSyncStep.LoadOutlookContacts, SyncCounter);

            var outlookContacts = OutlookConnectorHelper.Instance.ContactConnector.GetContactDataSet(null, false);

            stopWatch.Stop();
            Trace.TraceInformation("Get Outlook contacts spends: {0} ms,Contats:{1}", stopWatch.ElapsedMilliseconds, outlookContacts == null ? 0 : outlookContacts.Count);

            var gmailSyncAction = GmailSyncActionFactory.GetGMailSyncAction(syncMode, GMailContactRequest);

            // With no Outlook contacts the loop is skipped, and the run still returns
            // SyncCompleted, leaving SyncCounter null.
            if (!outlookContacts.IsNullOrEmpty())
            {
                // Start resumes the stopwatch without resetting it, so each later trace reports
                // the time accumulated over all timed phases, not just the latest one.
                stopWatch.Start();

                SyncCounter = new GMailPimSyncCounter { Total = outlookContacts.Count };

                RaiseSyncStepChanged(GmailPimSyncStep.LoadOutlookContacts, SyncCounter);

                // The action is prepared with the conflict callback before any contact is synced,
                // and IsLogOnOrLoading drops to false only after this step.
                gmailSyncAction.IniSync(conflictCallback);

                stopWatch.Stop();
                Trace.TraceInformation("Get Group SyncUP and Gmail contacts spends: {0} ms", stopWatch.ElapsedMilliseconds);

                IsLogOnOrLoading = false;

                stopWatch.Start();

                Trace.TraceInformation("Start syncing Outlook2GMail");


                foreach (var pimRawContact in outlookContacts)
                {
                    // Cancel is seen only between contacts, so a contact already being synced
                    // finishes first. This return leaves the counters as they were and skips the
                    // completion trace.
                    if (!IsSyncing)
                    {
                        stopWatch.Stop();
                        Trace.TraceInformation("Sync Outlook2GMail canceled, spends:{0} s", stopWatch.Elapsed.TotalSeconds);

                        return GmailPimSyncResult.SyncCanceled;
                    }

                    var result = gmailSyncAction.Sync(pimRawContact, null);

                    SyncCounter.Processed++;
                    switch (result)
                    {
                        case GmailPimSyncResult.SyncSucceeded:
                            SyncCounter.Succeeded++;
                            break;
                        case GmailPimSyncResult.SyncSkipped:
                            SyncCounter.Skipped++;
                            break;
                        case GmailPimSyncResult.SyncFailed:
                            SyncCounter.Failed++;
                            break;
                        case GmailPimSyncResult.SyncMerged:
                        default:
                            break;
                    }

                    // Stops the loop if the enumeration yields more contacts than Count reported.
                    // With Total 3, the third contact brings Processed to 3 and still raises the
                    // event; a fourth would stop the loop without one.
                    if (SyncCounter.Processed > SyncCounter.Total)
                    {
                        break;
                    }

                    RaiseSyncStepChanged(GmailPimSyncStep.SyncingToGmail, SyncCounter);
                }
            }

            stopWatch.Stop();
            Trace.TraceInformation("Sync Outlook2GMail completed, spends:{0} s", stopWatch.Elapsed.TotalSeconds);

            IsLogOnOrLoading = false;
            IsSyncing = false;
            return GmailPimSyncResult.SyncCompleted;
        }

        /// <summary>
        /// Only flips the flag under a lock on the manager; StartSync notices it before its next
        /// contact and returns SyncCanceled.
        /// </summary>
        public void Cancel()
        {
            lock (this)
            {
                IsSyncing = false;
            }
        }
    }
}
