/*
 * Tests run the Outlook-to-account contact sync through the manager from
 * GMailPimSyncManager.Instance, using an account file and an address-book file whose paths come
 * from environment variables. Prepare writes both files. Each test then calls IniSync with
 * credentials and an optional merge callback, runs StartSync in a chosen mode, and reads the
 * account file back through SyncUpContacts to check the members of the "SyncUP" group. Event
 * handlers are removed in finally blocks, so none stays attached to the manager for later runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace DeviceSync.Tests
{
    /// <summary>
    /// J5: the Outlook address book pushed to the online account's "SyncUP" group through
    /// GMailPimSyncManager, as the host runs it, and the rules it rests on: sign-in, the merge prompt and cancel.
    /// </summary>
    public class GmailSyncTests
    {
        private const string User = "gmail-tests@example.com";

        private const string Password = "secret";

        [Fact]
        public void StartSyncFillsSyncUpGroupAndOverwriteReplacesChangedContact()
        {
            Prepare(Member("Old Entry", "old") + "<Contact Id=\"outside\" Content=\"keep\"><Name FullName=\"Outside\" /></Contact>",
                ("Ann Lee", "a"), ("Bob Ray", "b"));
            var manager = GMailPimSyncManager.Instance;
            var steps = new List<GmailPimSyncStep>();
            // Records every step the manager reports, so the test can check that both loading and
            // syncing were announced.
            EventHandler<GmailPimSyncProcessEventArgs> handler = (sender, e) => steps.Add(e.CurrentStep);
            manager.IniSync(User, Password, null);
            manager.SyncStepChanged += handler;
            try
            {
                Assert.Equal(GmailPimSyncResult.SyncCompleted, manager.StartSync(GmailSyncModes.OutlookToGmailOnly));
            }
            finally
            {
                // Removing the handler here keeps it from recording steps of later StartSync
                // calls.
                manager.SyncStepChanged -= handler;
            }

            Assert.False(manager.IsSyncing);
            Assert.False(manager.IsLogOnOrLoading);
            // Both Outlook contacts, Ann and Bob, count as succeeded. Old Entry is not counted.
            Assert.Equal(2, manager.SyncCounter.Succeeded);
            Assert.Contains(GmailPimSyncStep.LoadOutlookContacts, steps);
            Assert.Contains(GmailPimSyncStep.SyncingToGmail, steps);
            // Dictionary equality is exact, so this also proves that no other member, such as Old
            // Entry, stays in the group.
            Assert.Equal(new Dictionary<string, string> { { "Ann Lee", "a" }, { "Bob Ray", "b" } }, SyncUpContacts());
            Assert.Contains("Outside", File.ReadAllText(AccountFile));

            // Only Ann's note changes ("a" to "a2"). The Overwrite run must replace her group
            // entry and leave Bob as "b".
            WriteAddressBook(("Ann Lee", "a2"), ("Bob Ray", "b"));
            Assert.Equal(GmailPimSyncResult.SyncCompleted, manager.StartSync(GmailSyncModes.Overwrite));
            Assert.Equal(new Dictionary<string, string> { { "Ann Lee", "a2" }, { "Bob Ray", "b" } }, SyncUpContacts());
        }

        [Fact]
        public void WrongOrNoPasswordGivesLoginFailedAndNewCredentialsSignInAgain()
        {
            Prepare(string.Empty, ("Ann Lee", "a"));
            var manager = GMailPimSyncManager.Instance;
            // This snapshot lets the test show that a failed sign-in leaves the account file
            // unchanged.
            string before = File.ReadAllText(AccountFile);

            // The account file stores Password, so "wrong" does not match it.
            manager.IniSync(User, "wrong", null);
            Assert.Equal(GmailPimSyncResult.LoginFailed, manager.StartSync(GmailSyncModes.OutlookToGmailOnly));
            Assert.False(manager.IsSyncing);
            Assert.Equal(before, File.ReadAllText(AccountFile));

            // With no password there is no request to sign in with.
            manager.IniSync(User, string.Empty, null);
            Assert.Equal(GmailPimSyncResult.LoginFailed, manager.StartSync(GmailSyncModes.OutlookToGmailOnly));
            Assert.False(manager.IsSyncing);
            Assert.False(manager.IsLogOnOrLoading);

            // The same manager signs in again once IniSync gets the right credentials. Prepare
            // gave an empty group body, so Ann is the only member.
            manager.IniSync(User, Password, null);
            Assert.Equal(GmailPimSyncResult.SyncCompleted, manager.StartSync(GmailSyncModes.OutlookToGmailOnly));
            Assert.Equal(new[] { "Ann Lee" }, SyncUpContacts().Keys);
        }

        [Fact]
        public void MergePromptAsksOnSameNameAndFollowsTheAnswer()
        {
            // Ann and Cid already exist in the group with old notes, and Bob exists only in
            // Outlook. The callback answers Skip for Ann and Overwrite for Cid. Traced: Ann keeps
            // "old a", Cid becomes "c", Bob is added, giving one Skipped and two Succeeded.
            Prepare(Member("Ann Lee", "old a") + Member("Cid Fox", "old c"), ("Ann Lee", "a"), ("Cid Fox", "c"), ("Bob Ray", "b"));
            var manager = GMailPimSyncManager.Instance;
            var asked = new List<string>();
            manager.IniSync(User, Password, (raw, gmail) =>
            {
                asked.Add(raw.structuredName.sDisplayName + "/" + gmail.Name.FullName);
                return new MergeModeItem { MergeMode = raw.structuredName.sDisplayName == "Ann Lee" ? GmailSyncMergeModes.Skip : GmailSyncMergeModes.Overwrite };
            });

            Assert.Equal(GmailPimSyncResult.SyncCompleted, manager.StartSync(GmailSyncModes.MergePrompt));
            // The names are sorted because the test does not fix the order in which prompts come.
            Assert.Equal(new[] { "Ann Lee/Ann Lee", "Cid Fox/Cid Fox" }, asked.OrderBy(item => item));
            Assert.Equal(1, manager.SyncCounter.Skipped);
            Assert.Equal(2, manager.SyncCounter.Succeeded);
            Assert.Equal(new Dictionary<string, string> { { "Ann Lee", "old a" }, { "Bob Ray", "b" }, { "Cid Fox", "c" } }, SyncUpContacts());

            // An answer that is not to be asked again is kept for the rest of the run.
            asked.Clear();
            // After the first run all three names are in the group, so each one collides. The test
            // expects one prompt and three skips.
            manager.IniSync(User, Password, (raw, gmail) =>
            {
                asked.Add(raw.structuredName.sDisplayName);
                return new MergeModeItem { MergeMode = GmailSyncMergeModes.Skip, IsAskMeAgain = false };
            });
            Assert.Equal(GmailPimSyncResult.SyncCompleted, manager.StartSync(GmailSyncModes.MergePrompt));
            Assert.Single(asked);
            Assert.Equal(3, manager.SyncCounter.Skipped);
        }

        [Fact]
        public void CancelStopsBeforeTheNextContact()
        {
            // A null body writes no group at all. SyncUpContacts later uses Single on the group
            // title, so the assertions also need the run to have created the "SyncUP" group.
            Prepare(null, ("Ann Lee", "a"), ("Bob Ray", "b"), ("Cid Fox", "c"));
            var manager = GMailPimSyncManager.Instance;
            // The handler cancels as soon as syncing to the account starts. The test expects
            // exactly one contact to be processed before the cancel takes effect.
            EventHandler<GmailPimSyncProcessEventArgs> handler = (sender, e) =>
            {
                if (e.CurrentStep == GmailPimSyncStep.SyncingToGmail)
                {
                    manager.Cancel();
                }
            };
            manager.IniSync(User, Password, null);
            manager.SyncStepChanged += handler;
            try
            {
                Assert.Equal(GmailPimSyncResult.SyncCanceled, manager.StartSync(GmailSyncModes.OutlookToGmailOnly));
            }
            finally
            {
                manager.SyncStepChanged -= handler;
            }

            Assert.False(manager.IsSyncing);
            Assert.Equal(1, manager.SyncCounter.Processed);
            Assert.Single(SyncUpContacts());
        }

        private static string AccountFile
        {
            // The tests write and read the account file only through this variable's path.
            get { return Environment.GetEnvironmentVariable("DEVICESYNC_GOOGLE_ACCOUNT_FILE"); }
        }

        /// <summary>
        /// Registers Outlook, writes the address book and the account (with a "SyncUP" group holding
        /// <paramref name="syncUpBody"/>, or with no group when it is null).
        /// </summary>
        private static void Prepare(string syncUpBody, params (string Name, string Note)[] outlookContacts)
        {
            string root = TestEnvironment.Root;
            // Registers an App Paths entry for OUTLOOK.EXE under the test root.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE").SetValue(string.Empty, Path.Combine(root, "OUTLOOK.EXE"));
            WriteAddressBook(outlookContacts);
            // Null means no group element. Otherwise the group comes first with Id "group-1",
            // which Member's HRef points to.
            string group = syncUpBody == null ? string.Empty : "<Group Id=\"group-1\" Title=\"SyncUP\" />" + syncUpBody;
            // The stored credentials are the User and Password constants that the IniSync calls
            // use.
            File.WriteAllText(AccountFile, "<Account User=\"" + User + "\" Password=\"" + Password + "\">" + group + "</Account>");
        }

        private static string Member(string name, string note)
        {
            // A fresh Guid gives every member its own Id, and the HRef ties the contact to the
            // "group-1" group.
            return "<Contact Id=\"" + Guid.NewGuid().ToString("N") + "\" Content=\"" + note + "\"><GroupMembership HRef=\"group-1\" /><Name FullName=\"" + name + "\" /></Contact>";
        }

        private static void WriteAddressBook(params (string Name, string Note)[] contacts)
        {
            var client = new XElement("Client", new XAttribute("Name", "Microsoft Outlook"));
            foreach (var contact in contacts)
            {
                // EntryID replaces spaces with dashes: "Ann Lee" becomes "GM-Ann-Lee". The
                // timestamp is the same on every write, and the tests expect the Note to come back
                // as the account contact's Content.
                client.Add(new XElement(
                    "Contact",
                    new XAttribute("EntryID", "GM-" + contact.Name.Replace(' ', '-')),
                    new XAttribute("LastModificationTime", "2024-05-01T10:00:00Z"),
                    new XAttribute("Note", contact.Note),
                    new XElement("StructuredName", new XAttribute("sDisplayName", contact.Name))));
            }

            new XElement("AddressBook", client).Save(Environment.GetEnvironmentVariable("DEVICESYNC_ADDRESSBOOK_FILE"));
        }

        /// <summary>
        /// Gets the members of the account's "SyncUP" group, full name to note (a duplicate name throws).
        /// </summary>
        private static Dictionary<string, string> SyncUpContacts()
        {
            XElement account = XElement.Load(AccountFile);
            // Single throws if there is no "SyncUP" group or if there is more than one.
            string groupId = account.Elements("Group").Single(group => (string)group.Attribute("Title") == "SyncUP").Attribute("Id").Value;
            return account.Elements("Contact")
                .Where(contact => contact.Elements("GroupMembership").Any(membership => (string)membership.Attribute("HRef") == groupId))
                .ToDictionary(contact => (string)contact.Element("Name").Attribute("FullName"), contact => (string)contact.Attribute("Content"));
        }
    }
}
