/*
 * Runs device syncs through SyncFacade.Execute the way the host program calls it. NewPhone saves
 * settings under a device id before any run. RunSync listens to PropertyChanged, keeps the highest
 * handled and total counts, waits until the run is finished and not busy, and then queues a Marker
 * on the PC library's scheduler so that the playlist refresh left behind by the run has been
 * reached. The phone is checked through the files under TestEnvironment.PhoneStorage and through
 * its media service client. The tests cover a first and a repeat run, a contacts account,
 * newer-wins on a media hub, a capacity interrupt and a cancel, and the calls that change the
 * phone's playlists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using DesktopClientLib.ServiceHttpClient;
using DesktopClientLib.Services;
using Nero.DeviceManagerLibrary;
using Nero.MediaLibrary;
using Olymp.DeviceOperations;
using Olymp.Sdk.ViewModels;
using SyncLibrary.Framework;
using Xunit;
using DeviceType = Nero.DeviceManagerLibrary.DeviceType;
using File = System.IO.File;

namespace DeviceSync.Tests
{
    /// <summary>
    /// Device sync (J1), the phone's playlists (J2) and the settings it records (J7), run through SyncFacade as
    /// the desktop program runs them, against the stand-in phone.
    /// </summary>
    public class SyncFacadeTests
    {
        /// <summary>
        /// Gives each test a phone of its own.
        /// </summary>
        public SyncFacadeTests()
        {
            TestEnvironment.NewPhone();
        }

        #region Nested Types

        /// <summary>
        /// An iTunes or Windows Media Player playlist as the host shows it.
        /// </summary>
        private class PlaylistViewModel : IPlaylistViewModel
        {
            public string PlaylistName { get; set; }

            public PlaylistKind PlaylistKind { get; set; }

            public IEnumerable<IPlaylistItem> Items { get; set; }
        }

        /// <summary>
        /// An entry of a host playlist.
        /// </summary>
        private class PlaylistItem : IPlaylistItem
        {
            public Uri Uri { get; set; }
        }

        /// <summary>
        /// A library task that only tells when the scheduler reached it.
        /// </summary>
        private class Marker : Nero.Framework.SmmBasics.Task
        {
            /// <summary>
            /// The marker is queued at low priority.
            /// </summary>
            public Marker()
                : base(Nero.Framework.SmmBasics.TaskPriority.Low)
            {
            }

            public ManualResetEvent Done { get; } = new ManualResetEvent(false);

            protected override bool ProcessChunk()
            {
                // Done is set the first time the scheduler gives the task a chunk. It returns
                // false right after that, because the test only needs that first chunk.
                Done.Set();
                return false;
            }
        }

        #endregion

        [Fact]
        public void ExecuteCopiesTheSelectionOnceAndAgainWhenAPcFileChanges()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            string folder = "facade-" + tag;
            TestEnvironment.AddMediaFile(folder + "/Pictures/Sea" + tag + ".jpg", "sea");
            TestEnvironment.AddMediaFile(folder + "/Videos/Clip" + tag + ".mp4", "clip");
            string one = TestEnvironment.AddMediaFile(folder + "/Music/One" + tag + ".mp3", "one");
            string two = TestEnvironment.AddMediaFile(folder + "/Music/Two" + tag + ".mp3", "two");
            // Both songs are listed by their bare file names, relative to the playlist's own
            // folder.
            TestEnvironment.AddMediaFile(folder + "/Music/Mix" + tag + ".m3u", "One" + tag + ".mp3\nTwo" + tag + ".mp3");
            // The second entry climbs to a sibling folder, so this playlist mixes a picture and a
            // video.
            TestEnvironment.AddMediaFile(folder + "/Pictures/Trip" + tag + ".m3u", "Sea" + tag + ".jpg\n../Videos/Clip" + tag + ".mp4");
            // Mix is passed as a selected playlist and Trip goes in the album list, following
            // NewPhone's parameter order.
            DeviceItem device = NewPhone(tag, new[] { PcPlaylistKey("Mix" + tag) }, new[] { PcPlaylistKey("Trip" + tag) });
            // A checked host playlist holding one of the songs that Mix already holds. It is
            // copied again under its own folder.
            var road = new PlaylistViewModel
            {
                PlaylistName = "Road" + tag,
                PlaylistKind = PlaylistKind.ITunes,
                Items = new[] { new PlaylistItem { Uri = new Uri(one) } }
            };
            // An unchecked host playlist with no entries.
            var old = new PlaylistViewModel { PlaylistName = "Old" + tag, PlaylistKind = PlaylistKind.WindowsMediaPlayer, Items = new IPlaylistItem[0] };

            int[] counts = RunSync(device, new[] { road }, new[] { old });

            // Five items in total: the two songs of Mix, the picture and video of Trip, and the
            // host playlist's own copy of the first song.
            Assert.Equal(5, counts[1]);
            Assert.Equal(counts[1], counts[0]);
            Assert.False(SyncFacade.Instance.IsBusy);
            string storage = TestEnvironment.PhoneStorage;
            // Songs without tags end up under the unknown artist and album folders.
            string music = Path.Combine(storage, "Music", "Unknown Artist", "Unknown Album");
            // Pictures go under a year folder and videos under a month.year folder, each followed
            // by the album's name.
            Assert.True(File.Exists(Path.Combine(storage, "Pictures", DateTime.Now.ToString("yyyy"), "Trip" + tag, "Sea" + tag + ".jpg")));
            Assert.True(File.Exists(Path.Combine(storage, "Movies", DateTime.Now.ToString("MM.yyyy"), "Trip" + tag, "Clip" + tag + ".mp4")));
            Assert.Equal("two", File.ReadAllText(Path.Combine(music, "Two" + tag + ".mp3")));
            Assert.True(File.Exists(Path.Combine(storage, "iTunes", "Road" + tag, "One" + tag + ".mp3")));
            Assert.Equal(2, PhonePlaylistTracks(device, "Mix" + tag).Length);
            Assert.Single(PhonePlaylistTracks(device, "Road" + tag));
            Assert.NotEqual(DateTime.MinValue, new SyncSettingDataService(device.DeviceId).GetLastSyncedByDeviceId());
            long driveKey = device.CurrentVolumeInfo.PKDrive;
            // The sync row stores the PC folder with a trailing slash and the file name without
            // its extension, on PC drive 0 and the phone's drive.
            string pcFolder = Path.GetDirectoryName(one) + "/";
            Assert.NotNull(SyncMediaLibraryAdapter.Instance.Invoke(library => Left.TryGetItemByValue(library.SyncEntities, pcFolder, "One" + tag, 0, driveKey)));

            // A repeat run with nothing changed on the PC has a total of 0.
            Assert.Equal(0, RunSync(device, new[] { road }, new PlaylistViewModel[0])[1]);

            File.WriteAllText(two, "two, longer");
            // The write time is moved a minute ahead, so it is later than anything the earlier run
            // saw for this file.
            File.SetLastWriteTime(two, DateTime.Now.AddMinutes(1));
            // Only the changed file is counted and copied again.
            Assert.Equal(1, RunSync(device, new[] { road }, new PlaylistViewModel[0])[1]);
            Assert.Equal("two, longer", File.ReadAllText(Path.Combine(music, "Two" + tag + ".mp3")));
        }

        [Fact]
        public void ARunWithAContactsAccountAndAnExternalPlaylistFinishes()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            string song = TestEnvironment.AddMediaFile("facade-" + tag + "/Song" + tag + ".mp3", "song");
            // The account name is passed as the only account in the settings.
            DeviceItem device = NewPhone(tag, new long[0], new long[0], @"Outlook account - DOMAIN\user" + tag);
            // Creating a key under LocalMachine writes the App Paths entry for that executable
            // before the run.
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE"))
            {
                key.SetValue(string.Empty, @"C:\Program Files\Microsoft Office\OUTLOOK.EXE");
            }

            var road = new PlaylistViewModel
            {
                PlaylistName = "Road" + tag,
                PlaylistKind = PlaylistKind.ITunes,
                Items = new[] { new PlaylistItem { Uri = new Uri(song) } }
            };

            // The media and the contacts category both report their counts; the playlist copy counts once.
            int[] counts = RunSync(device, new[] { road }, new PlaylistViewModel[0]);

            // This passes only if the handled count reached the total across both categories.
            Assert.Equal(counts[1], counts[0]);
            Assert.True(File.Exists(Path.Combine(TestEnvironment.PhoneStorage, "iTunes", "Road" + tag, "Song" + tag + ".mp3")));
        }

        [Fact]
        public void AMediaHubRunKeepsTheNewerSideOfEachFileChangedOnBoth()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            string older = TestEnvironment.AddMediaFile("facade-" + tag + "/A" + tag + ".pdf", "a");
            string newer = TestEnvironment.AddMediaFile("facade-" + tag + "/B" + tag + ".pdf", "b");
            // A media hub device with the same SyncMode value that the phone helper uses.
            var device = new DeviceItem("facade-" + tag, DeviceType.MediaHubDevice) { SyncMode = 4 };
            new SyncSettingDataService(device.DeviceId)
            {
                // Newer-wins priority, with only documents from the media folder selected.
                SyncSettingData = new SyncSettingData("KeepTheNewerOne", string.Empty, TestEnvironment.MediaFolder, new List<string>(), new List<long>(),
                    new List<long>(), new List<long>(), new List<string>(), new List<string>(), new List<string> { "document" })
            }.SaveDataToXml();
            // The first run puts one copy of each PDF on the phone, so each search that follows
            // finds exactly one.
            RunSync(device, new PlaylistViewModel[0], new PlaylistViewModel[0]);
            string olderOnPhone = Directory.GetFiles(TestEnvironment.PhoneStorage, "A" + tag + ".pdf", SearchOption.AllDirectories).Single();
            string newerOnPhone = Directory.GetFiles(TestEnvironment.PhoneStorage, "B" + tag + ".pdf", SearchOption.AllDirectories).Single();

            // A is edited last on the PC, B last on the phone: the phone keeps the newer edit of each.
            Edit(olderOnPhone, "a, phone", 1);
            // The edit minutes order the writes: the A edits at 1 on the phone and 2 on the PC,
            // and the B edits at 3 on the PC and 4 on the phone.
            Edit(older, "a, pc", 2);
            Edit(newer, "b, pc", 3);
            Edit(newerOnPhone, "b, phone", 4);
            RunSync(device, new PlaylistViewModel[0], new PlaylistViewModel[0]);

            // Per file, the side with the later edit wins: A's PC text reaches the phone, and the
            // phone's B text stays there. The PC copy of B is not checked.
            Assert.Equal(new[] { "a, pc", "a, pc", "b, phone" }, new[] { older, olderOnPhone, newerOnPhone }.Select(File.ReadAllText));
        }

        [Fact]
        public void AFileThatDoesNotFitInterruptsTheRunAndCancelStopsOne()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            // The song is exactly 100 bytes.
            TestEnvironment.AddMediaFile("facade-" + tag + "/Big" + tag + ".mp3", new string('x', 100));
            TestEnvironment.AddMediaFile("facade-" + tag + "/Fit" + tag + ".m3u", "Big" + tag + ".mp3");
            DeviceItem device = NewPhone(tag, new[] { PcPlaylistKey("Fit" + tag) }, new long[0]);
            // This adds up the bytes already on the phone, so the capacity below is relative to
            // what is stored now.
            long used = Directory.GetFiles(TestEnvironment.PhoneStorage, "*", SearchOption.AllDirectories).Sum(path => new FileInfo(path).Length);
            // The capacity is what is stored plus a fixed amount plus 50 bytes, which the 100-byte
            // song is expected not to fit into. The variable is cleared in finally so that later
            // runs have no limit.
            Environment.SetEnvironmentVariable("DEVICESYNC_PHONE_CAPACITY", (used + 10485760 + 50).ToString());
            try
            {
                RunSync(device, new PlaylistViewModel[0], new PlaylistViewModel[0]);
            }
            finally
            {
                Environment.SetEnvironmentVariable("DEVICESYNC_PHONE_CAPACITY", null);
            }

            // The run leaves exactly one message, and its result is Interrupted.
            Assert.Equal(SyncItemOperationResult.Interrupted, SyncFacade.Instance.Messages.Single().SyncItemOperationResult);
            Assert.False(PhoneHas("Big" + tag + ".mp3"));

            // The interrupt finishes the run from inside the engine's compare; let the engine's thread unwind
            // before the next run starts.
            Thread.Sleep(1000);

            // Cancel is called right after Execute returns. The song still does not arrive and the
            // facade ends not busy.
            RunSync(device, new PlaylistViewModel[0], new PlaylistViewModel[0], true);
            Assert.False(PhoneHas("Big" + tag + ".mp3"));
            Assert.False(SyncFacade.Instance.IsBusy);
        }

        [Fact]
        public void PlaylistCallsChangeThePhonesPlaylists()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            string song = TestEnvironment.AddMediaFile("facade-" + tag + "/Song" + tag + ".mp3", "song");
            TestEnvironment.AddMediaFile("facade-" + tag + "/List" + tag + ".m3u", "Song" + tag + ".mp3");
            long listKey = PcPlaylistKey("List" + tag);
            DeviceItem device = NewPhone(tag, new[] { listKey }, new long[0]);
            RunSync(device, new PlaylistViewModel[0], new PlaylistViewModel[0]);
            string onPhone = PhonePlaylistTracks(device, "List" + tag).Single();

            // An empty selection removes the playlist from the phone, so the lookup gives null.
            SyncFacade.UpdatePlaylistOnDevice(device, new List<long>());
            Assert.Null(PhonePlaylistTracks(device, "List" + tag));
            // Selecting the key again puts the playlist back with the same track.
            SyncFacade.UpdatePlaylistOnDevice(device, new List<long> { listKey });
            Assert.Equal(onPhone, PhonePlaylistTracks(device, "List" + tag).Single());

            // The playlist put back keeps its phone id: the track comes out of it and the refresh fills the same one.
            SyncFacade.RemoveItemFromDevicePlaylist(device, onPhone, new[] { listKey });
            Assert.Empty(PhonePlaylistTracks(device, "List" + tag));
            // Refreshing by the PC key and name fills the phone playlist again.
            SyncFacade.UpdatePlaylistItemsOnDevice(device, listKey, "List" + tag, null);
            Assert.Equal(onPhone, PhonePlaylistTracks(device, "List" + tag).Single());
            // The refresh refilled the existing playlist, so only one playlist on the phone has
            // this name.
            Assert.Single(MediaService.getPlaylists(new ServiceClient(device.DeviceUrl)).item, item => item.name == "List" + tag);

            // An operating item for the PC song whose result file points to where the first run
            // placed it on the phone. %20 stands for the spaces in the folder names.
            var transferred = (OperatingMediaItem)DeviceOperationHelper.CreateOperatingItem(new Uri(song), device);
            transferred.ResultFile = new Uri(device.CurrentVolumeInfo.Uri, "Music/Unknown%20Artist/Unknown%20Album/Song" + tag + ".mp3");
            SyncFacade.UpdatePlaylistOnDevice(device, "Extra" + tag, transferred);
            // This is called twice with the same item. The tracks are read as distinct values, so
            // the check shows which file is in the playlist, not how many entries it has.
            SyncFacade.UpdatePlaylistOnDevice(device, "Extra" + tag, transferred);
            Assert.Equal(onPhone, PhonePlaylistTracks(device, "Extra" + tag).Single());
        }

        /// <summary>
        /// Makes a phone whose stored settings select the given PC playlists, albums and contacts accounts.
        /// </summary>
        private static DeviceItem NewPhone(string tag, IList<long> playlists, IList<long> albums, params string[] accounts)
        {
            // SyncMode 4 is used for every device in these tests.
            var device = new DeviceItem("facade-" + tag, DeviceType.Phone) { SyncMode = 4 };
            new SyncSettingDataService(device.DeviceId)
            {
                // The arguments are media priority OverwriteTarget and contacts priority
                // KeepTheNewerOne, with the media folder as the document root. The given
                // playlists, albums and accounts are the only lists filled.
                SyncSettingData = new SyncSettingData("OverwriteTarget", "KeepTheNewerOne", TestEnvironment.MediaFolder, new List<string>(),
                    playlists, albums, new List<long>(), new List<string>(), accounts.ToList(), new List<string>())
            }.SaveDataToXml();
            return device;
        }

        /// <summary>
        /// Runs one sync as the host does, until it is finished and no longer busy, and gives the highest
        /// handled and total counts it showed.
        /// </summary>
        private static int[] RunSync(DeviceItem device, IEnumerable<IPlaylistViewModel> checkedLists, IEnumerable<IPlaylistViewModel> uncheckedLists, bool cancel = false)
        {
            SyncFacade facade = SyncFacade.Instance;
            // Every transfer is confirmed, so no item waits for an answer.
            facade.ItemTransferConfirm = item => true;
            var counts = new int[2];
            var finished = new ManualResetEvent(false);
            // The handler runs on every property change and keeps only the maximum of each count,
            // so a later reset to zero does not hide what the run showed.
            System.ComponentModel.PropertyChangedEventHandler handler = (sender, e) =>
            {
                counts[0] = Math.Max(counts[0], facade.HandledItemCount);
                counts[1] = Math.Max(counts[1], facade.TotalSyncItemCount);
                // A run is counted as over only when it is both finished and no longer busy.
                if (facade.IsSyncFinished && !facade.IsBusy)
                {
                    finished.Set();
                }
            };
            facade.PropertyChanged += handler;
            facade.Execute(device, checkedLists, uncheckedLists);
            // Execute has already returned here, so the cancel reaches a run that is still in
            // progress.
            if (cancel)
            {
                facade.Cancel();
            }

            bool done = finished.WaitOne(TimeSpan.FromSeconds(60));
            // The handler is removed before the assertion, so a timed-out run does not leave it
            // attached to the shared facade.
            facade.PropertyChanged -= handler;
            Assert.True(done, "the sync did not finish");

            // The run leaves the playlist refresh on the PC library's scheduler; a last task marks its end.
            var marker = new Marker();
            // The marker is added after the run, so it reaches the scheduler after the refresh
            // that the run queued there.
            MediaLibraries.LocalLibrary.TaskScheduler.Add(marker);
            Assert.True(marker.Done.WaitOne(TimeSpan.FromSeconds(30)));
            return counts;
        }

        /// <summary>
        /// Gets the key of the PC library's playlist of the given name.
        /// </summary>
        private static long PcPlaylistKey(string name)
        {
            // Single throws unless the PC library holds exactly one playlist with that name.
            return MediaLibraries.LocalLibrary.Invoke(library => library.Entities.Playlist.Single(item => item.Name == name).PKPlaylist, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Gets the distinct tracks of the phone's playlist of the given name; null when there is no such playlist.
        /// </summary>
        private static string[] PhonePlaylistTracks(DeviceItem device, string name)
        {
            var client = new ServiceClient(device.DeviceUrl);
            // A missing item list counts as empty, and a missing playlist gives null, not an empty
            // array.
            MSPlaylist playlist = (MediaService.getPlaylists(client).item ?? new MSPlaylist[0]).FirstOrDefault(item => item.name == name);
            // Tracks are identified by their data value, and repeats are merged.
            return playlist == null ? null : (MediaService.getAudios(client, playlist.id.Value).item ?? new MSAudio[0]).Select(audio => audio.data).Distinct().ToArray();
        }

        /// <summary>
        /// Writes a file as its user would, the given number of minutes from now.
        /// </summary>
        private static void Edit(string path, string text, int minutes)
        {
            File.WriteAllText(path, text);
            // The write time is set after the write, because writing would otherwise stamp the
            // current time.
            File.SetLastWriteTime(path, DateTime.Now.AddMinutes(minutes));
        }

        /// <summary>
        /// Tells whether a file of the given name is anywhere on the phone.
        /// </summary>
        private static bool PhoneHas(string fileName)
        {
            // The name is matched anywhere under the phone storage, in every subfolder.
            return Directory.GetFiles(TestEnvironment.PhoneStorage, fileName, SearchOption.AllDirectories).Any();
        }
    }
}
