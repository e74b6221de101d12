/*
 * Checks what the sync database and the per-device settings keep between runs. The first test
 * makes Left, Right and Playlist rows inside the process-wide adapter's Invoke, saves them and
 * looks them up again by value. It then reads them back on a new thread through ReadBack, which
 * opens its own SyncMediaLibrary on the same file prefix. The second test puts a non-database file
 * under a unique prefix and checks that it is moved aside and that a proper file then opens on the
 * same thread. The third holds an adapter's thread inside an action while another thread asks
 * whether the library is available. The fourth saves settings and dates for one device and checks
 * that a second device sees only defaults.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using Nero.DeviceManagerLibrary;
using Nero.Framework.MediaLibrary;
using Xunit;
using File = System.IO.File;

namespace DeviceSync.Tests
{
    /// <summary>
    /// What a sync keeps between runs: the Left, Right and Playlist rows of the sync database (J8), written
    /// through SyncMediaLibraryAdapter.Instance as SyncFacade writes them and read back from the database file,
    /// and the per-device settings and last-synced dates (J7).
    /// </summary>
    public class SyncDatabaseTests
    {
        [Fact]
        public void RowsFoundOrMadeByValueAreSavedAndFoundAgainAfterTheDatabaseIsOpenedAgain()
        {
            // The value is discarded; the property is read only so that whatever its getter sets
            // up happens before the database is touched.
            _ = TestEnvironment.Root;
            // Eight random characters keep this run's folder, phone path and playlist name apart
            // from rows that other runs leave in the same database file.
            string id = Guid.NewGuid().ToString("N").Substring(0, 8);
            string folder = "file:///pc/" + id + "/";
            // Ticks is positive, so the remainder is 0 to 99999 and the drive falls in 1000 to
            // 100999; for example, ticks ending in 12345 give 13345.
            long drive = 1000 + DateTime.Now.Ticks % 100000;
            // The lambda's return value comes back out of Invoke, so the keys are taken on the
            // adapter's side and used by the test thread afterwards.
            long[] keys = SyncMediaLibraryAdapter.Instance.Invoke(sync =>
            {
                // Filled in as SyncFacade.RealUpdateSyncFile fills the rows it finds or makes.
                Left first = Left.GetItemByValue(sync.SyncEntities, folder, "song", 0, drive, 1);
                first.FKFile = 11;
                first.FKList = 1;
                first.Extension = ".mp3";
                first.MediaKindString = "Audio";
                // This uses the same folder, name and drive as the first row and differs only in
                // the last argument, so it must be a separate row; the assertion below checks that
                // the two keys differ.
                Left second = Left.GetItemByValue(sync.SyncEntities, folder, "song", 0, drive, 2);
                second.FKFile = 11;
                second.FKList = 2;
                // Right takes the drive before the zero, which is the reverse of Left's order;
                // ReadBack depends on a Left lookup with the swapped order finding nothing.
                Right right = Right.GetItemByValue(sync.SyncEntities, "nc://phone/" + id + "/", "song", drive, 0, 1);
                right.FKFile = 12;
                right.FKList = 1;
                // Source drive 0, the test's drive and 77 come back unchanged as the last text in
                // ReadBack.
                Playlist.CreateNewPlaylist(sync.SyncEntities, 0, drive, 77, "Mix" + id);
                // These rows sit under a list/ subfolder with a last argument of 3. They are found
                // again below, and ReadBack's count of rows at the folder leaves them out.
                Left listed = Left.GetItemByValue(sync.SyncEntities, folder + "list/", "song", 0, drive, 3);
                Right listedRight = Right.GetItemByValue(sync.SyncEntities, "nc://phone/" + id + "/list/", "song", drive, 0, 3);
                // Save comes before the keys are read, and the check below that every key is
                // positive relies on that order.
                sync.Save();
                // The key order is first, second, right, listed and listedRight, which is index 0
                // to 4 in the checks that follow.
                return new[] { first.PKSyncFile, second.PKSyncFile, right.PKSyncFile, listed.PKSyncFile, listedRight.PKSyncFile };
            });

            Assert.True(keys.All(key => key > 0) && keys[0] != keys[1]);
            // Looking up the same values again returns the saved row instead of making another
            // one, as the equal key shows.
            Assert.Equal(keys[0], SyncMediaLibraryAdapter.Instance.Invoke(sync => Left.GetItemByValue(sync.SyncEntities, folder, "song", 0, drive, 1).PKSyncFile));
            Assert.Equal(keys[3], SyncMediaLibraryAdapter.Instance.Invoke(sync => Left.GetItemByValue(sync.SyncEntities, folder + "list/", "song", 0, drive, 3).PKSyncFile));
            Assert.Equal(keys[4], SyncMediaLibraryAdapter.Instance.Invoke(sync => Right.GetItemByValue(sync.SyncEntities, "nc://phone/" + id + "/list/", "song", drive, 0, 3).PKSyncFile));
            string[] found = null;
            Exception error = null;
            // ReadBack's library belongs to the thread that makes it, so the read runs on a thread
            // apart from the test thread and the adapter's thread.
            var reader = new Thread(() =>
            {
                try
                {
                    found = ReadBack(folder, id, drive);
                }
                catch (Exception ex)
                {
                    // The exception is kept and checked by Assert.Null on the test thread, so a
                    // failed read fails this test instead of ending the worker.
                    error = ex;
                }
            });
            reader.Start();
            // A read that hangs fails after 30 seconds instead of blocking the run.
            Assert.True(reader.Join(30000));

            Assert.Null(error);
            // The expected values trace back to the rows above: the first Left row's key with 11,
            // .mp3 and Audio; the Right row's key with 12 and 1; True for the swapped Left lookup;
            // 2 Left rows at the exact folder; and the playlist's 0, drive and 77.
            Assert.Equal(
                new[] { keys[0] + " 11 .mp3 Audio", keys[2] + " 12 1", "True", "2", "0 " + drive + " 77" },
                found);
        }

        [Fact]
        public void ABrokenDatabaseIsMovedAsideAndANewOneOpensOnTheSameThread()
        {
            _ = TestEnvironment.Root;
            // A GUID in the prefix keeps this broken file apart from every real database file and
            // from other runs.
            string prefix = "Broken" + Guid.NewGuid().ToString("N");
            string path = Path.Combine(MediaLibrary.LibraryFolder, prefix + ".1.db");
            // Plain text is not a SQLite file, so opening it has to fail.
            File.WriteAllText(path, "no database");
            string found = null;
            var worker = new Thread(() =>
            {
                try
                {
                    // Opening is expected to throw SQLiteException, and only then is the state of
                    // both files recorded.
                    new SyncMediaLibrary(prefix);
                }
                catch (SQLiteException)
                {
                    // ChangeExtension turns "prefix.1.db" into "prefix.1.bk". The result "True
                    // False" means the broken file now exists only under the new name.
                    found = File.Exists(Path.ChangeExtension(path, ".bk")) + " " + File.Exists(path);
                }

                try
                {
                    // A new database in its place, where the program would create it from its script.
                    File.Copy(Path.Combine(MediaLibrary.LibraryFolder, SyncMediaLibraryAdapter.FileNamePrefix + ".1.db"), path);
                    // The second open is on the same thread as the failed one. Dispose releases
                    // the file once it has opened.
                    new SyncMediaLibrary(prefix).Dispose();
                    found += " opened";
                }
                catch (Exception ex)
                {
                    // Any failure's message is appended, so it shows up in the final equality
                    // check.
                    found += " " + ex.Message;
                }
            });
            worker.Start();
            Assert.True(worker.Join(30000));
            Assert.Equal("True False opened", found);
        }

        [Fact]
        public void AFirstLoadFromAnotherThreadWaitsWithoutBlockingTheDatabaseThread()
        {
            _ = TestEnvironment.Root;
            // An adapter of its own: the process-wide one has been loaded by the tests before.
            var adapter = (SyncMediaLibraryAdapter)Activator.CreateInstance(typeof(SyncMediaLibraryAdapter), true);
            var started = new ManualResetEventSlim();
            var go = new ManualResetEventSlim();
            bool inAction = false, fromCaller = false;
            // The action runs through the adapter's Invoke and then waits on go, so the adapter's
            // thread stays busy until the test releases it.
            var action = new Thread(() => adapter.Invoke(() =>
            {
                started.Set();
                go.Wait();
                // Here availability is asked from inside the action that the adapter is running.
                inAction = adapter.IsSyncLibraryAvailable;
            })) { IsBackground = true };
            // This asks from a thread of its own while the adapter's thread is held. Both threads
            // are background threads, so a hang does not keep the process alive.
            var caller = new Thread(() => fromCaller = adapter.IsSyncLibraryAvailable) { IsBackground = true };
            action.Start();
            // The caller starts only after the action has signalled, so its question always
            // arrives while the adapter's thread is held.
            started.Wait();
            caller.Start();
            // The pause gives the caller time to start waiting for the first load before the
            // action is released.
            Thread.Sleep(300);
            go.Set();

            // If the caller's wait for the load and the held action blocked each other, the joins
            // would time out and fail here.
            Assert.True(action.Join(20000) && caller.Join(20000));
            Assert.True(inAction && fromCaller);
            adapter.Dispose();
        }

        [Fact]
        public void SettingsAndLastSyncedDatesAreKeptPerDevice()
        {
            _ = TestEnvironment.Root;
            string id = Guid.NewGuid().ToString("N").Substring(0, 8);
            var device = new DeviceItem("settings-" + id, DeviceType.MediaHubDevice);
            var other = new DeviceItem("settings-other-" + id, DeviceType.MediaHubDevice);
            // The factory's service and the SyncSettingDataService created directly share the
            // device id. The later reads through new instances show that the dates are stored per
            // id.
            ISyncSettingDataService service = SyncFacade.DataServiceFactory.Create(device);
            var outlook = new SyncSettingDataService(device.DeviceId);
            DateTime synced = new DateTime(2024, 5, 1, 10, 30, 15, DateTimeKind.Local);
            // A device with nothing stored yet reports DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, service.GetLastSyncedByDeviceId());
            service.SetLastSyncedByDeviceId(synced);
            // Each kind of date is set one or two days apart, so a mix-up between them would fail
            // the equality checks.
            outlook.SetLastOutlookSyncedByDeviceId(synced.AddDays(1));
            outlook.SetLastOutlookExpressSyncedByDeviceId(synced.AddDays(2));

            // The arguments are the media priority, the contacts priority, the document root, and
            // then the lists of external playlist names, playlist ids, album ids, person group
            // ids, document names, accounts and PC sync types.
            service.SyncSettingData = new SyncSettingData("OverwriteSource", "KeepTheNewerOne", "/docs", new List<string> { "Mix" },
                new List<long> { 1, 2 }, new List<long> { 3 }, new List<long> { 4 }, new List<string> { "doc" },
                new List<string> { "Outlook" }, new List<string> { "audio", "picture" });
            service.SaveDataToXml();
            // Called after the XML save, this replaces the four media lists with an empty names
            // list, {5}, an empty albums list and {6, 7}. That is why the expected text reads
            // "|5||6,7|" and not the values given in the constructor.
            service.SaveMediaCollections(new List<string>(), new List<long> { 5 }, new List<long>(), new List<long> { 6, 7 });

            // A new service instance has to load from what was saved; nothing is shared in memory
            // with the first one.
            ISyncSettingDataService loaded = SyncFacade.DataServiceFactory.Create(device);
            loaded.LoadDataFromXml();
            Assert.Equal("OverwriteSource KeepTheNewerOne /docs |5||6,7|doc|Outlook|audio,picture", Describe(loaded.SyncSettingData));
            Assert.Equal(synced, loaded.GetLastSyncedByDeviceId());
            Assert.Equal(synced.AddDays(1), new SyncSettingDataService(device.DeviceId).GetLastOutlookSyncedByDeviceId());
            Assert.Equal(synced.AddDays(2), new SyncSettingDataService(device.DeviceId).GetLastOutlookExpressSyncedByDeviceId());

            ISyncSettingDataService others = SyncFacade.DataServiceFactory.Create(other);
            others.LoadDataFromXml();
            // A device with no saved settings loads None for both priorities and an empty path.
            // The two spaces come from that empty path, and the six pipes separate seven empty
            // lists.
            Assert.Equal("None None  ||||||", Describe(others.SyncSettingData));
            Assert.Equal(DateTime.MinValue, others.GetLastSyncedByDeviceId());
        }

        /// <summary>
        /// Opens the database file again in a library of this thread's own and gives what it holds of the test's
        /// rows, as text.
        /// </summary>
        private static string[] ReadBack(string folder, string id, long drive)
        {
            // The same prefix as the adapter opens the same database file that the adapter wrote.
            var library = new SyncMediaLibrary(SyncMediaLibraryAdapter.FileNamePrefix);
            SyncEntities entities = library.SyncEntities;
            // With the last argument left out, this finds the row made first. The expected text
            // holds keys[0], not keys[1].
            Left left = Left.TryGetItemByValue(entities, folder, "song", 0, drive);
            Right right = Right.TryGetItemByValue(entities, "nc://phone/" + id + "/", "song", drive, 0);
            // Single throws if the name is missing or repeated. The random id makes it unique
            // among runs.
            Playlist playlist = entities.Playlist.Single(item => item.Name == "Mix" + id);
            string[] found =
            {
                left.PKSyncFile + " " + left.FKFile + " " + left.Extension + " " + left.MediaKindString,
                right.PKSyncFile + " " + right.FKFile + " " + right.FKList,
                Convert.ToString(Left.TryGetItemByValue(entities, folder, "song", drive, 0) == null),
                Convert.ToString(entities.Left.Count(item => item.FileLocation == folder)),
                playlist.FKSourceDrive + " " + playlist.FKTargetDrive + " " + playlist.FKPlaylist
            };
            // Every value is already copied into text, so the library can release the file before
            // the strings are returned.
            library.Dispose();
            return found;
        }

        /// <summary>
        /// Gives the priorities, the document path and every list of the settings as one text.
        /// </summary>
        private static string Describe(SyncSettingData data)
        {
            // The two priorities and the path are joined by spaces, followed by the seven lists.
            // Each list is joined by commas and the lists by pipes, so empty settings give "None
            // None  ||||||".
            return string.Join(" ", data.SyncMediaPriority, data.SyncPimPriority, data.DocumentRootPath) + " " + string.Join("|",
                string.Join(",", data.ExternalPlaylistNameList), string.Join(",", data.PlaylistIdList), string.Join(",", data.AlbumIdList),
                string.Join(",", data.PersonGroupIdList), string.Join(",", data.DocumentNameList), string.Join(",", data.AccountList),
                string.Join(",", data.PCSyncTypeList));
        }
    }
}
