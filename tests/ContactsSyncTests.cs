/*
 * Runs contact sync end to end through SyncFacade.Instance.Execute between two sides. One side is
 * the phone, reached through its service client and its contacts file; the other is a mail
 * client's address book kept as an XML file named by the DEVICESYNC_ADDRESSBOOK_FILE environment
 * variable. NewDevice saves settings naming one contacts account, and AddPcContact and
 * AddPhoneContact seed each side. RunSync waits for the sync and the contact work after it, and
 * PhoneContact and PcContact read the results back. The remaining tests call PimSyncHelper's
 * compare on prepared data, a handler's contact cache and the NContactItemAdapter round trip
 * directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using DesktopClientLib.ServiceHttpClient;
using DesktopClientLib.Services;
using DeviceSync.PimSync;
using NAddrBookAccessLib;
using Nero.DeviceManagerLibrary;
using SyncLibrary.Framework;
using Xunit;

namespace DeviceSync.Tests
{
    /// <summary>
    /// J4: contacts between the phone and the Outlook / Outlook Express address book, two-way, as the host runs them
    /// (a device sync whose settings name a contacts account), and the rules it rests on: deletes, the compare of the
    /// two sides and the conversion of a contact.
    /// </summary>
    public class ContactsSyncTests
    {
        /// <summary>
        /// Gives each test a phone of its own.
        /// </summary>
        public ContactsSyncTests()
        {
            TestEnvironment.NewPhone();
        }

        /// <summary>
        /// Account names as stored in the saved sync settings; which one is named decides which
        /// client's book takes part, as the Express test checks.
        /// </summary>
        private const string OutlookAccountName = @"Outlook account - DOMAIN\user";

        private const string ExpressAccountName = @"Express account - DOMAIN\user";

        /// <summary>
        /// Client names that key the Client elements of the address book file and the book opened
        /// by GetAddrBook.
        /// </summary>
        private const string OutlookClient = "Microsoft Outlook";

        private const string ExpressClient = "Outlook Express";

        [Fact]
        public void DeviceSyncCarriesContactsBothWaysAndThenTheirChanges()
        {
            // Eight hex characters make the display names unique per test, so lookups by name find
            // only this test's contacts.
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            DeviceItem device = NewDevice(tag, OutlookAccountName);
            string pcEntryId = AddPcContact("PC " + tag, "111", OutlookClient);
            long phoneId = AddPhoneContact(device, "Phone " + tag, "222");

            // The first sync must carry each contact to the other side and record a last-sync time
            // for the device.
            RunSync(device);

            PSRawContact pcOnPhone = PhoneContact(device, "PC " + tag);
            Assert.NotNull(pcOnPhone);
            Assert.Equal("111", pcOnPhone.phones[0].sNumber);
            XElement phoneOnPc = PcContact("Phone " + tag, OutlookClient);
            Assert.NotNull(phoneOnPc);
            // The phone contact's number reaches the PC contact as the sNumber attribute of its
            // Phone element.
            Assert.Equal("222", (string)phoneOnPc.Element("Phone").Attribute("sNumber"));
            Assert.NotEqual(DateTime.MinValue, new SyncSettingDataService(device.DeviceId).GetLastOutlookSyncedByDeviceId());

            // A change on either side reaches the other on the next (merge) sync.
            EditAddressBook(OutlookClient, client =>
            {
                XElement contact = client.Elements("Contact").Single(c => (string)c.Attribute("EntryID") == pcEntryId);
                // A modification time later than the one AddPcContact writes is what marks the PC
                // contact as changed.
                contact.SetAttributeValue("LastModificationTime", "2025-05-01T10:00:00.000Z");
                contact.Element("StructuredName").SetAttributeValue("sDisplayName", "PC2 " + tag);
            });
            PSRawContact phoneContact = ContactsService.getRawContact(Phone(device), phoneId, true, null);
            phoneContact.structuredName.sDisplayName = "Phone2 " + tag;
            ContactsService.updateRawContact(Phone(device), false, phoneContact, null);

            // The second sync merges: each rename replaces the old name, so both old names must be
            // gone.
            RunSync(device);

            Assert.NotNull(PhoneContact(device, "PC2 " + tag));
            Assert.Null(PhoneContact(device, "PC " + tag));
            Assert.NotNull(PcContact("Phone2 " + tag, OutlookClient));
            Assert.Null(PcContact("Phone " + tag, OutlookClient));
        }

        [Fact]
        public void ExpressAccountSyncDeletesOnEachSideWhatWasDeletedOnTheOther()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            DeviceItem device = NewDevice(tag, ExpressAccountName);
            string pcEntryId = AddPcContact("PC " + tag, "333", ExpressClient);
            long phoneId = AddPhoneContact(device, "Phone " + tag, "444");

            RunSync(device);

            // The phone contact must land only in the ExpressClient book read below, not in the
            // OutlookClient book.
            Assert.Null(PcContact("Phone " + tag, OutlookClient));
            PSRawContact pcOnPhone = PhoneContact(device, "PC " + tag);
            // Contacts from this account are expected on the phone under an account name with this
            // prefix.
            Assert.StartsWith("Outlook Express Contacts (", pcOnPhone.metadata.sAccountName);
            Assert.NotEqual(DateTime.MinValue, new SyncSettingDataService(device.DeviceId).GetLastOutlookExpressSyncedByDeviceId());
            // Kept so that the check below can show that the PC-side copy of the phone contact
            // left the sync-control file.
            string phoneOnPcId = (string)PcContact("Phone " + tag, ExpressClient).Attribute("EntryID");

            // Deleted on the PC and on the phone: the next (merge) sync deletes each on the other side and drops
            // both pairs' sync-control records.
            EditAddressBook(ExpressClient, client => client.Elements("Contact").Single(c => (string)c.Attribute("EntryID") == pcEntryId).Remove());
            ContactsService.removeRawContact(Phone(device), phoneId, null);

            RunSync(device);

            Assert.Null(PhoneContact(device, "PC " + tag));
            Assert.Null(PcContact("Phone " + tag, ExpressClient));
            // The sync-control file in the phone folder holds ids of both sides; after both
            // deletes neither entry id may remain.
            string control = File.ReadAllText(Path.Combine(TestEnvironment.PhoneFolder, ContactsService.SyncControlFileName));
            Assert.DoesNotContain(pcEntryId, control);
            Assert.DoesNotContain(phoneOnPcId, control);
        }

        [Fact]
        public void CompareFindsNewChangedAndDeletedContactsOnEachSide()
        {
            // The value is discarded; only the read of Root matters here.
            _ = TestEnvironment.Root;
            // Both directions with AggressivelySync; the refresh compare below adds the Refresh
            // bit to the same flags.
            ulong fast = (ulong)(SyncPolicies.R2LSync | SyncPolicies.L2RSync | SyncPolicies.AggressivelySync);
            // The data added through PimSyncWidget sits between PreparePimSync and ClearPimSync;
            // the finally clears it even when an assertion fails.
            PimSyncHelper.PreparePimSync();
            try
            {
                // Phone (left): 1 changed, 2 as synced, 3 new, 5 deleted, 6 as synced. PC (right): A as synced,
                // B changed, C new, E as synced, F deleted.
                PimSyncWidget.AddData(true, "1", false, 5);
                PimSyncWidget.AddData(true, "2", false, 7);
                PimSyncWidget.AddData(true, "3", false, 1);
                PimSyncWidget.AddData(true, "6", false, 8);
                PimSyncWidget.AddData(false, "A", false, 100);
                PimSyncWidget.AddData(false, "B", false, 300);
                PimSyncWidget.AddData(false, "C", false, 50);
                PimSyncWidget.AddData(false, "E", false, 500);
                // Each tracking row pairs a phone id with a PC id and their last synced versions;
                // for example phone 1 is now at 5 against a tracked 4, so it changed, while A is
                // still at 100.
                PimSyncWidget.AddVersionTracking("1", "A", 4, 100, 4, 100);
                PimSyncWidget.AddVersionTracking("2", "B", 7, 200, 7, 200);
                // A tracked pair with a missing side is a delete: phone 5 is gone while E is
                // unchanged at 500, and F is gone while phone 6 is unchanged at 8.
                PimSyncWidget.AddVersionTracking("5", "E", 9, 500, 9, 500);
                PimSyncWidget.AddVersionTracking("6", "F", 8, 600, 8, 600);

                // Each result is reduced to its direction, the left and right ids (the tracked ids
                // where a side is missing) and the status, then sorted so that order doesn't
                // matter.
                var found = PimSyncHelper.ComparePimSyncData(fast)
                    .Select(r => (r.Data.IsLeftToRight ? "L2R " : "R2L ") + (r.Data.LeftId ?? r.Data.VersionLeftId) + "/"
                        + (r.Data.RightId ?? r.Data.VersionRightId) + " " + r.ItemStatus).OrderBy(x => x);
                // Trace: changed 1 against unchanged A updates the PC; B at 300 against 200
                // updates the phone; 3 and C have no tracking row and are created; missing 5
                // overwrites E and missing F overwrites 6.
                Assert.Equal(
                    new[] { "L2R 1/A UpdateTarget", "L2R 3/ Create", "L2R 5/E OverwriteTarget", "R2L 2/B UpdateSource", "R2L 6/F OverwriteSource", "R2L /C Create" }.OrderBy(x => x),
                    found);

                // The first (overwrite) sync refreshes every pair and deletes nothing on the phone.
                var refresh = PimSyncHelper.ComparePimSyncData(fast | (ulong)SyncPolicies.Refresh).ToList();
                // With Refresh, no result may overwrite the phone; the pair whose PC side F is
                // missing is pushed from phone 6 instead.
                Assert.DoesNotContain(refresh, r => r.ItemStatus == SyncItemStatus.OverwriteSource);
                Assert.Contains(refresh, r => r.Data.VersionLeftId == "6" && r.ItemStatus == SyncItemStatus.UpdateTarget);
            }
            finally
            {
                PimSyncHelper.ClearPimSync();
            }
        }

        [Fact]
        public void ContactOfAnUpdateIsCachedWhereItsHandlerAndMessageLookItUp()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            DeviceItem device = NewDevice(tag, OutlookAccountName);
            string pcEntryId = AddPcContact("PC " + tag, "555", OutlookClient);
            long phoneId = AddPhoneContact(device, "Phone " + tag, "666");
            // Opens the address book for this account; it is disposed at the end of the test.
            IConnector connector = PimSyncHelper.ContactConnector(OutlookAccountName);
            var information = new ContactInformation { IsEnable = true };
            // Only the phone client, connector and information are given; the evaluation below
            // uses the handler to read contacts.
            var handler = new ContactsSyncHandler(Phone(device), connector, information, null, null, new HashSet<string>(), null, 0, 0, null);

            // Updated on either side and going from the phone to the PC: the phone's copy is the one to write and name.
            var data = new PimSyncData { LeftId = phoneId.ToString(), RightId = pcEntryId, IsLeftToRight = true };
            // One compare result, of status UpdatedOnEither, is evaluated.
            information.EvaluateContactInformation(new[] { new SyncCompareResultData<PimSyncData> { Data = data, ItemStatus = SyncItemStatus.UpdatedOnEither } }, handler);

            // The cache, keyed by the same PimSyncData, must hold the phone's copy because the
            // data goes left to right; when nothing is cached, ?. yields null and the check fails.
            Assert.Equal("Phone " + tag, information.GetContactInformation(data)?.structuredName.sDisplayName);
            connector.Dispose();
        }

        [Fact]
        public void ContactConvertsToTheAddressBookAndBack()
        {
            _ = TestEnvironment.Root;
            // A no-op edit makes sure the file has an OutlookClient element before the book is
            // opened.
            EditAddressBook(OutlookClient, client => { });
            INAddrBook book = new NAddrBookManagerClass().GetAddrBook(OutlookClient);
            // The birthday travels as milliseconds in text, the form ToTimeInMillis gives.
            long birthday = NContactItemAdapter.ToTimeInMillis(new DateTime(1980, 2, 3, 0, 0, 0, DateTimeKind.Utc));
            var raw = new PSRawContact
            {
                structuredName = new PSStructuredName { sDisplayName = "Ann Lee", sGivenName = "Ann", sFamilyName = "Lee" },
                emails = new[] { new PSEmail { sEmailAddr = "ann@example.org", sLabel = "home", iIsPrimary = 1 } },
                phones = new[] { new PSPhone { iType = 3, sNumber = "555" } },
                structuredPostals = new[] { new PSStructuredPostal { iType = 1, sStreet = "1 Main St", sCity = "Springfield" } },
                events = new[] { new PSEvent { iType = 3, sStartDate = birthday.ToString() } },
                nickname = new PSNickname { sName = "Annie" },
                organizations = new[] { new PSOrganization { sCompany = "Acme", sTitle = "CEO" } },
                ims = new[] { new PSIm { iType = 1, sData = "ann.im" } },
                websites = new[] { new PSWebsite { iType = 2, sUrl = "http://ann.example.org" } },
                photo = new PSPhoto { bytePhoto = new byte[] { 1, 2, 3 } }
            };

            // The contact enters the book through FromRawContact and comes back through
            // ToRawContact, so both directions are checked.
            string entryId = book.NewContact(NContactItemAdapter.FromRawContact(raw));
            INContactItem item = book.GetContact(entryId);
            PSRawContact back = NContactItemAdapter.ToRawContact(item, false);

            // The contact read back carries the book's entry id and its modification time in
            // milliseconds as its two sync values.
            Assert.Equal(entryId, back.metadata.sSync1);
            Assert.Equal(NContactItemAdapter.ToTimeInMillis(item.LastModificationTime).ToString(), back.metadata.sSync2);
            Assert.Equal(Fields(raw), Fields(back));
            book.DeleteContact(entryId);
        }

        /// <summary>
        /// Gives the fields that the conversion carries, as one text.
        /// </summary>
        private static string Fields(PSRawContact c)
        {
            // Only the first element of each list is read, so both contacts need at least one of
            // each; the photo is Base64-encoded so that its bytes compare by value.
            return string.Join("|", c.structuredName.sDisplayName, c.structuredName.sGivenName, c.structuredName.sFamilyName,
                c.emails[0].sEmailAddr, c.emails[0].sLabel, c.emails[0].iIsPrimary, c.phones[0].iType, c.phones[0].sNumber,
                c.structuredPostals[0].iType, c.structuredPostals[0].sStreet, c.structuredPostals[0].sCity, c.events[0].iType,
                c.events[0].sStartDate, c.nickname.sName, c.organizations[0].sCompany, c.organizations[0].sTitle, c.ims[0].iType,
                c.ims[0].sData, c.websites[0].iType, c.websites[0].sUrl, Convert.ToBase64String(c.photo.bytePhoto));
        }

        /// <summary>
        /// Makes a device whose settings name the account and no media, with Outlook installed.
        /// </summary>
        private static DeviceItem NewDevice(string tag, string account)
        {
            _ = TestEnvironment.Root;
            // Writes the mail client's App Paths entry under HKEY_LOCAL_MACHINE so that it counts
            // as installed; this needs write access to that hive.
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE"))
            {
                key.SetValue(string.Empty, @"C:\Program Files\Microsoft Office\OUTLOOK.EXE");
            }

            // The prefix and the tag give each test its own device id, and so its own saved
            // settings.
            var device = new DeviceItem("contacts-" + tag, DeviceType.MediaHubDevice);
            var settings = new SyncSettingDataService(device.DeviceId);
            // Every list but the one holding the account is empty.
            settings.SyncSettingData = new SyncSettingData("KeepTheNewerOne", "KeepTheNewerOne", string.Empty, new List<string>(),
                new List<long>(), new List<long>(), new List<long>(), new List<string>(), new List<string> { account }, new List<string>());
            // Saved under the device id; the tests read the last-sync times back through a new
            // SyncSettingDataService for the same id.
            settings.SaveDataToXml();
            return device;
        }

        /// <summary>
        /// Runs a device sync the way the host does and waits until it and its contact work are done.
        /// </summary>
        private static void RunSync(DeviceItem device)
        {
            var finished = new ManualResetEvent(false);
            PropertyChangedEventHandler handler = (sender, e) =>
            {
                // Only a change that reads IsSyncFinished as true releases the wait.
                if (e.PropertyName == "IsSyncFinished" && SyncFacade.Instance.IsSyncFinished)
                {
                    finished.Set();
                }
            };
            SyncFacade.Instance.PropertyChanged += handler;
            try
            {
                SyncFacade.Instance.Execute(device, Enumerable.Empty<Olymp.Sdk.ViewModels.IPlaylistViewModel>(), Enumerable.Empty<Olymp.Sdk.ViewModels.IPlaylistViewModel>());
                Assert.True(finished.WaitOne(TimeSpan.FromSeconds(60)), "The sync did not finish.");
                Stopwatch watch = Stopwatch.StartNew();
                // Contact work is polled every 50 ms after the sync reports finished, for up to 30
                // seconds, and the method then returns without failing.
                while (SyncEngineHelper.Instance.IsContactSyncing && watch.Elapsed < TimeSpan.FromSeconds(30))
                {
                    Thread.Sleep(50);
                }
            }
            finally
            {
                // Unhooked so that the singleton facade doesn't keep this handler for the next
                // sync.
                SyncFacade.Instance.PropertyChanged -= handler;
            }
        }

        private static ServiceClient Phone(DeviceItem device)
        {
            return new ServiceClient(device.DeviceUrl);
        }

        private static long AddPhoneContact(DeviceItem device, string name, string number)
        {
            var contact = new PSRawContact
            {
                structuredName = new PSStructuredName { sDisplayName = name },
                phones = new[] { new PSPhone { iType = 2, iTypeSpecified = true, sNumber = number } }
            };
            // The phone's answer carries the new contact's id in metadata.lID, used later to
            // fetch, change or remove it.
            return ContactsService.addRawContact(Phone(device), contact, null).metadata.lID;
        }

        private static PSRawContact PhoneContact(DeviceItem device, string name)
        {
            // The phone's contacts file gives the ids; each contact is fetched through the
            // service, and the first whose display name matches is returned, or null.
            XDocument contacts = XDocument.Load(Path.Combine(TestEnvironment.PhoneFolder, ContactsService.ContactsFileName));
            return contacts.Root.Elements("PSRawContact")
                .Select(e => ContactsService.getRawContact(Phone(device), (long)e.Element("metadata").Element("lID"), true, null))
                .FirstOrDefault(c => c.structuredName != null && c.structuredName.sDisplayName == name);
        }

        private static XDocument LoadAddressBook()
        {
            // With the variable unset or the file absent, an empty AddressBook document is used;
            // File.Exists returns false for null.
            string file = Environment.GetEnvironmentVariable("DEVICESYNC_ADDRESSBOOK_FILE");
            return File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("AddressBook"));
        }

        /// <summary>
        /// Changes the address book file as the mail client's user would.
        /// </summary>
        private static void EditAddressBook(string clientName, Action<XElement> edit)
        {
            XDocument book = LoadAddressBook();
            edit(Client(book, clientName));
            // The whole document is saved back, so the contacts of other clients are kept.
            book.Save(Environment.GetEnvironmentVariable("DEVICESYNC_ADDRESSBOOK_FILE"));
        }

        private static XElement Client(XDocument book, string name)
        {
            // Finds the Client element by Name and adds an empty one when none exists, so callers
            // always get an element to edit.
            XElement client = book.Root.Elements("Client").FirstOrDefault(c => (string)c.Attribute("Name") == name);
            if (client == null)
            {
                client = new XElement("Client", new XAttribute("Name", name));
                book.Root.Add(client);
            }

            return client;
        }

        private static string AddPcContact(string name, string number, string clientName)
        {
            // A new GUID serves as the entry id and is returned so that the test can find the
            // contact again.
            string entryId = Guid.NewGuid().ToString("N");
            EditAddressBook(clientName, client => client.Add(new XElement(
                "Contact",
                new XAttribute("EntryID", entryId),
                new XAttribute("LastModificationTime", "2024-05-01T10:00:00.000Z"),
                new XElement("StructuredName", new XAttribute("sDisplayName", name)),
                new XElement("Phone", new XAttribute("lType", 2), new XAttribute("sNumber", number)))));
            return entryId;
        }

        private static XElement PcContact(string name, string clientName)
        {
            // Searches only the named client's book by display name and returns null when none
            // matches.
            return Client(LoadAddressBook(), clientName).Elements("Contact")
                .FirstOrDefault(c => (string)c.Element("StructuredName").Attribute("sDisplayName") == name);
        }
    }
}
