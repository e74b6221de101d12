/*
 * Runs DeviceTaskManager and library-scheduler tasks on real files, then checks the phone folder,
 * the local and device media libraries and the sync database. JoinSync uses reflection to put into
 * SyncFacade and MediaSyncReportHelper the state a sync would have set, and routes each item
 * report into the static reports list. PcItem and PhoneItem build the items the tasks take. Run
 * and Schedule queue a marker task behind the work and block until it runs. Library and SyncDB
 * read the databases through their own Invoke.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using System.Xml.Linq;
using DesktopClientLib.ServiceHttpClient;
using DesktopClientLib.Services;
using DeviceSync.MediaSync;
using DeviceSync.SyncImpl;
using Nero.DeviceManagerLibrary;
using Nero.Framework.MediaLibrary;
using Nero.Framework.SmmBasics;
using Nero.MediaLibrary;
using Olymp.DeviceOperations;
using SyncLibrary.Framework;
using Xunit;
using DeviceType = Nero.DeviceManagerLibrary.DeviceType;
using File = System.IO.File;

namespace DeviceSync.Tests
{
    /// <summary>
    /// The device tasks (J3) on real files: pushes to the stand-in phone and to a remote PC, the pull to the PC,
    /// deletes on both sides, the cleanup of stale sync rows and the playlist refresh. The engine hands items to
    /// the DeviceTaskManager extensions during a sync, so each test first sets what SyncFacade.Execute sets.
    /// </summary>
    public class DeviceTaskTests
    {
        /// <summary>
        /// Gives each test a phone of its own.
        /// </summary>
        public DeviceTaskTests()
        {
            TestEnvironment.NewPhone();
        }

        /// <summary>
        /// Finds the non-public instance properties that JoinSync sets.
        /// </summary>
        private const BindingFlags NonPublic = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>
        /// Static and cleared in JoinSync, so it holds only the current test's reports; xUnit runs
        /// the tests of one class one after another.
        /// </summary>
        private static readonly List<SyncItemOperationResult> reports = new List<SyncItemOperationResult>();

        [Fact]
        public void PushPutsPicturesAndAudioAtTheirTargetsAndInTheDeviceLibrary()
        {
            string id = NewId();
            // Made into an item first and deleted before the push, so its item must end
            // FileNotExist.
            string gone = TestEnvironment.AddMediaFile(id + "/gone.jpg", "soon gone");
            string first = TestEnvironment.AddMediaFile(id + "/a.jpg", "picture one");
            string second = TestEnvironment.AddMediaFile(id + "/b.png", "picture two");
            string song = TestEnvironment.AddMediaFile(id + "/s" + id + ".mp3", "a song");
            string pdf = TestEnvironment.AddMediaFile(id + "/r" + id + ".pdf", "a report");
            string docx = TestEnvironment.AddMediaFile(id + "/l" + id + ".docx", "a letter");
            // The playlist names the two pictures; the library is expected to import it under the
            // file's name, and it becomes their sync list.
            TestEnvironment.AddMediaFile(id + "/Trip" + id + ".m3u", "a.jpg\nb.png\n");
            DeviceItem device = JoinSync(id);
            // The two pictures pass this playlist's key as their list; the other items pass -1 and
            // have none.
            long list = Library(lib => lib.Entities.Playlist.Single(item => item.Name == "Trip" + id).PKPlaylist);
            // Order matters: items 0 to 4 line up with expected below, and the deleted file is
            // last.
            var items = new[] { PcItem(first, device, list), PcItem(second, device, list), PcItem(song, device, -1), PcItem(pdf, device, -1), PcItem(docx, device, -1), PcItem(gone, device, -1) };
            File.Delete(gone);

            Run(() => DeviceTaskManager.Instance.StartSyncToDevice(items, device, false));

            // Pictures go to <Pictures>/<year>/<sync list>/, audio to <Music>/<artist>/<album>/ (no tags here),
            // PDFs and Office files to SyncUP/Documents/PDF and SyncUP/Documents/Office.
            string pictures = Path.Combine("Pictures", File.GetCreationTimeUtc(first).ToString("yyyy"), "Trip" + id);
            string music = Path.Combine("Music", "Unknown Artist", "Unknown Album");
            string documents = Path.Combine("SyncUP", "Documents");
            string[] expected = { Path.Combine(pictures, "a.jpg"), Path.Combine(pictures, "b.png"), Path.Combine(music, "s" + id + ".mp3"),
                Path.Combine(documents, "PDF", "r" + id + ".pdf"), Path.Combine(documents, "Office", "l" + id + ".docx") };
            Assert.Equal(ItemResult.FileNotExist, items[5].Result);
            for (int index = 0; index < expected.Length; index++)
            {
                Assert.Equal(ItemResult.Success, items[index].Result);
                // The phone copy at the expected path must have the PC file's content.
                Assert.Equal(File.ReadAllText(items[index].Uri.LocalPath), File.ReadAllText(Phone(expected[index])));
                Uri resultFile = items[index].ResultFile;
                // The copy must also be in the device library, not deleted, under the item's
                // ResultFile.
                Assert.True(Library(lib => lib.Entities.File.Any(file => file.Uri == resultFile && !file.IsDeleted), true));
            }
        }

        [Fact]
        public void UpdatedPushRemovesTheOldDeviceCopyAndItsSyncRows()
        {
            string id = NewId();
            DeviceItem device = JoinSync(id);
            // The current volume's drive key is the drive of the sync rows below.
            long drive = device.CurrentVolumeInfo.PKDrive;
            string path = TestEnvironment.AddMediaFile(id + "/u" + id + ".jpg", "new");
            SyncOperatingMediaItem item = PcItem(path, device, -1);
            // An older copy at another phone path plays the device copy of an earlier sync.
            IOperatingMediaItem old = PhoneItem("Was" + id + "/u" + id + ".jpg", "old", device);
            SyncDB(sync =>
            {
                // A Left row for the PC file and a Right row synced from the same FKFile point at
                // the old copy's folder; the push must remove both.
                Left.CreateNewLeft(sync.SyncEntities, 0, 0, drive, item.FKFile, 0, -1, "pc/", "u" + id, ".jpg", 3, DateTime.Now, "Picture", 0);
                Right.CreateNewRight(sync.SyncEntities, 0, drive, 0, 1, item.FKFile, -1, "nc://phone/Was" + id + "/", "u" + id, ".jpg", 3, DateTime.Now, "Picture", 0);
                sync.Save();
                return 0;
            });

            // true marks the push as an update of already synced items.
            Run(() => DeviceTaskManager.Instance.StartSyncToDevice(new[] { item }, device, true));

            Assert.Equal(ItemResult.Success, item.Result);
            // With no sync list, the picture goes to Unknown Album under the year folder.
            Assert.Equal("new", File.ReadAllText(Phone("Pictures", File.GetCreationTimeUtc(path).ToString("yyyy"), "Unknown Album", "u" + id + ".jpg")));
            Assert.False(File.Exists(Phone("Was" + id, "u" + id + ".jpg")));
            // No Right row synced from the file and no Left row for it may remain on this drive.
            Assert.False(SyncDB(sync => sync.SyncEntities.Right.Any(row => row.FKSyncFrom == item.FKFile && row.FKSourceDrive == drive)
                || sync.SyncEntities.Left.Any(row => row.FKFile == item.FKFile && row.FKTargetDrive == drive)));
        }

        [Fact]
        public void PushOfAVideoOutsideTheLibraryUsesUnknownFolders()
        {
            string id = NewId();
            DeviceItem device = JoinSync(id);
            // A video from outside the library: no library row gives its date, album or artist.
            string path = Path.Combine(TestEnvironment.Root, "Outside" + id, "v" + id + ".mp4");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "a video");
            // FKFile and FKList of -1: no library row and no list.
            var item = new SyncOperatingMediaItem(new Olymp.Sdk.ViewModels.GenericMediaItem(new Uri(path))) { FKTarget = device.CurrentVolumeInfo.PKDrive, FKFile = -1, FKList = -1 };

            Run(() => DeviceTaskManager.Instance.StartSyncToDevice(new[] { item }, device, false));

            Assert.Equal(ItemResult.Success, item.Result);
            // The missing year and album show as Unknown Year and Unknown Album under Movies.
            Assert.Equal("a video", File.ReadAllText(Phone("Movies", "Unknown Year", "Unknown Album", "v" + id + ".mp4")));
        }

        [Fact]
        public void ExternalPlaylistDeleteWithoutATargetFailsTheItem()
        {
            string id = NewId();
            DeviceItem device = JoinSync(id);
            // A file where the playlist's folder goes keeps it from being made, and a lyrics file has no storage folder.
            Directory.CreateDirectory(Phone("iTunes"));
            File.WriteAllText(Phone("iTunes", "List" + id), "in the way");
            IOperatingMediaItem item = DeviceOperationHelper.CreateOperatingItem(new Uri(TestEnvironment.AddMediaFile(id + "/lyrics.lrc", "words")), device);
            // The task type is internal, so it is found by name and created through Activator with
            // its constructor arguments.
            Type task = typeof(SyncFacade).Assembly.GetType("DeviceSync.DeleteExternalPlaylistOnDevice");

            Run(() => DeviceTaskManager.Instance.CheckAndAddTask((DeviceTask)Activator.CreateInstance(task, new[] { item }, device, "List" + id, ExternalPlaylistTypeForTransfer.ITunes), 1));

            Assert.Equal(ItemResult.ErrorOfGetFolder, item.Result);
        }

        [Fact]
        public void PullCopiesAPhoneFileIntoThePcFolderAndLibraryAndReportsAMissingOneAsFailed()
        {
            string id = NewId();
            DeviceItem device = JoinSync(id);
            IOperatingMediaItem item = PhoneItem("Camera" + id + "/p.jpg", "taken on the phone", device);
            // A phone URI with no file behind it.
            IOperatingMediaItem missing = DeviceOperationHelper.CreateOperatingItem(new Uri("nc://phone/Camera" + id + "/n.jpg"), device);
            string folder = Path.Combine(TestEnvironment.MediaFolder, "Pulled" + id);

            // Two separate runs, so the reports arrive in a known order: the success first, then
            // the failure.
            Run(() => DeviceTaskManager.Instance.StartSyncToLocal(new[] { item }, folder));
            Run(() => DeviceTaskManager.Instance.StartSyncToLocal(new[] { missing }, folder));

            Assert.Equal(ItemResult.Success, item.Result);
            Assert.Equal(ItemResult.Error, missing.Result);
            Assert.Equal(new[] { SyncItemOperationResult.Success, SyncItemOperationResult.Failure }, reports.ToArray());
            Assert.Equal("taken on the phone", File.ReadAllText(Path.Combine(folder, "p.jpg")));
            Uri pulled = new Uri(Path.Combine(folder, "p.jpg"));
            // The pulled file's library row must record the item's FileId as its import hash.
            string hash = item.FileId;
            Assert.True(Library(lib => lib.Entities.File.Any(file => file.Uri == pulled && file.HashValueAtImport == hash)));
        }

        [Fact]
        public void DeleteRemovesTheFileOnEitherSide()
        {
            string id = NewId();
            DeviceItem device = JoinSync(id);
            IOperatingMediaItem onPhone = PhoneItem("Old" + id + "/d.mp3", "old song", device);
            Uri pcUri = new Uri(TestEnvironment.AddMediaFile("Old" + id + "/e.jpg", "old picture"));
            // Both files must be in their libraries before the deletes, so the checks after them
            // show removal.
            Assert.True(Library(lib => lib.Entities.File.Any(file => file.Uri == onPhone.Uri), true) && Library(lib => lib.Entities.File.Any(file => file.Uri == pcUri)));

            Run(() => DeviceTaskManager.Instance.DeleteMediaOnDevice(new[] { onPhone }, device));
            // A PC item is created with no device.
            Run(() => DeviceTaskManager.Instance.DeleteMediaOnPC(new[] { DeviceOperationHelper.CreateOperatingItem(pcUri, null) }));

            Assert.Equal(new[] { SyncItemOperationResult.Success, SyncItemOperationResult.Success }, reports.ToArray());
            Assert.False(File.Exists(Phone("Old" + id, "d.mp3")) || File.Exists(pcUri.LocalPath));
            // A library row may remain, but only marked deleted.
            Assert.False(Library(lib => lib.Entities.File.Any(file => file.Uri == onPhone.Uri && !file.IsDeleted), true));
            Assert.False(Library(lib => lib.Entities.File.Any(file => file.Uri == pcUri && !file.IsDeleted)));
        }

        [Fact]
        public void PushToRemotePCGoesUnderTheMachineFolderAndKeepsTheFolderMapping()
        {
            string id = NewId();
            DeviceItem remote = JoinSync(id, DeviceType.RemotePC);
            // On a remote PC, files go under a folder named after this machine.
            string machine = "nc://phone/" + Environment.MachineName + "/";
            // Another index folder already has the machine's "media" folder, so the media folder gets "media1".
            remote.UpdateLocal2RemoteDictionary("file:///elsewhere/media/", machine + "media/");
            SyncOperatingMediaItem item = PcItem(TestEnvironment.AddMediaFile("Remote" + id + "/r.jpg", "to the other PC"), remote, -1);
            // 40 characters: short as a path, but each one is nine characters when escaped.
            string title = string.Concat(Enumerable.Repeat("旅行", 20));
            SyncOperatingMediaItem named = PcItem(TestEnvironment.AddMediaFile("Remote" + id + "/" + title + ".jpg", "a long title"), remote, -1);

            Run(() => DeviceTaskManager.Instance.StartSyncToDevice(new[] { item, named }, remote, false));

            Assert.Equal(ItemResult.Success, item.Result);
            // The pushed file keeps its own folder below the mapped media1 folder.
            Assert.Equal("to the other PC", File.ReadAllText(Phone(Environment.MachineName, "media1", "Remote" + id, "r.jpg")));
            Assert.Equal(ItemResult.Success, named.Result);
            // Despite its long escaped form, the title must still push and keep its name.
            Assert.Equal("a long title", File.ReadAllText(Phone(Environment.MachineName, "media1", "Remote" + id, title + ".jpg")));
            // The mapping file must hold one RemotePCFolder for this device id: its Path is the
            // media folder as a URI with a trailing separator, and its value is the remote folder.
            XElement mapping = XElement.Load(IndexFolderRemotePCFolderConverter.RemotePCFolderXmlFilePath)
                .Elements("RemotePCFolder").Single(node => (string)node.Element("PCId") == id).Element("RemoteFolder");
            Assert.Equal(new Uri(TestEnvironment.MediaFolder + Path.DirectorySeparatorChar).OriginalString, (string)mapping.Attribute("Path"));
            Assert.Equal(machine + "media1/", mapping.Value);
        }

        [Fact]
        public void CleanupRemovesStaleRowsAndRowsWithoutPartner()
        {
            Assert.NotNull(TestEnvironment.Root);
            // A random drive key between 700000 and 799999 keeps these rows apart from other
            // tests' rows.
            long drive = 700000 + new Random().Next(100000);
            DateTime now = DateTime.Now;
            SyncDB(sync =>
            {
                // A Left row (PC file -> device) pairs with the Right row (device file -> PC) synced from its FKFile.
                Action<long, string> left = (file, name) => Left.CreateNewLeft(sync.SyncEntities, 0, 0, drive, file, 0, 0, "pc/", name, ".jpg", 1, now, "Picture", 0);
                Action<long, long, string> right = (file, from, name) => Right.CreateNewRight(sync.SyncEntities, 0, drive, 0, file, from, 0, "nc://phone/", name, ".jpg", 1, now, "Picture", 0);
                // The rows named stale have a file key of 0 on both sides.
                left(0, "stale");
                right(0, 5, "stale");
                // The Right row synced from 11 pairs with the Left row of file 11; the Left row of
                // 12 and the Right rows from 13 and 14 have no partner.
                left(11, "paired");
                right(21, 11, "paired");
                left(12, "lonely");
                right(23, 13, "lonely");
                right(24, 14, "lonely"); // the unpaired rows are looked for only when the counts differ
                sync.Save();
                return 0;
            });

            // Three Left rows against four Right rows make the counts differ; only the paired rows
            // may survive the cleanup for this drive.
            Schedule("CleanupObsoleteDBDataTask", drive);

            Assert.Equal(new[] { "paired" }, SyncDB(sync => sync.SyncEntities.Left.Where(row => row.FKTargetDrive == drive).Select(row => row.FileName).ToArray()));
            Assert.Equal(new[] { "paired" }, SyncDB(sync => sync.SyncEntities.Right.Where(row => row.FKSourceDrive == drive).Select(row => row.FileName).ToArray()));
        }

        [Fact]
        public void UpdateDevicePlaylistTaskPutsThePcPlaylistOnThePhone()
        {
            string id = NewId();
            DeviceItem device = JoinSync(id);
            TestEnvironment.AddMediaFile(id + "/t.mp3", "track");
            TestEnvironment.AddMediaFile(id + "/Mix" + id + ".m3u", "t.mp3\n");
            long list = Library(lib => lib.Entities.Playlist.Single(item => item.Name == "Mix" + id).PKPlaylist);

            // The task takes the device and the keys of the playlists to update.
            Schedule("UpdateDevicePlaylistTask", device, new List<long> { list });

            Assert.Contains(MediaService.getPlaylists(new ServiceClient(device.DeviceUrl)).item, playlist => playlist.name == "Mix" + id);
            long drive = device.CurrentVolumeInfo.PKDrive;
            // The sync database must record the playlist as pushed to this drive.
            Assert.True(SyncDB(sync => sync.SyncEntities.Playlist.Any(row => row.FKPlaylist == list && row.FKTargetDrive == drive)));
        }

        #region Helpers

        private static string NewId()
        {
            Assert.NotNull(TestEnvironment.Root);
            // Eight hex characters, used in file, folder, playlist and device names so that tests
            // don't collide.
            return Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// Makes the device and sets what SyncFacade.Execute sets before the engine hands items to the tasks; the
        /// reports to the sync go to <see cref="reports"/>.
        /// </summary>
        private static DeviceItem JoinSync(string id, DeviceType type = DeviceType.MediaHubDevice)
        {
            DeviceItem device = new DeviceItem(id, type);
            // Resets the sync engine helper's shared cancel flag.
            SyncEngineHelper.Instance.IsCanceled = false;
            // SyncFacade's DeviceItem is not public, so it is set through reflection.
            typeof(SyncFacade).GetProperty("DeviceItem", NonPublic).SetValue(SyncFacade.Instance, device);
            // The engine data holds no files; it serves only to collect reports.
            var engineData = new OlympSyncEngineData(new List<SyncFileItem>()) { DeviceItem = device };
            engineData.SyncItemRunCompleted += (sender, e) => reports.Add(e.SyncItemOperationResult);
            reports.Clear();
            Type helper = typeof(SyncFacade).Assembly.GetType("DeviceSync.MediaSyncReportHelper");
            // Replaces EngineData on MediaSyncReportHelper.Instance, both reached through
            // reflection, so that the tasks report to this engine data.
            helper.GetProperty("EngineData", NonPublic).SetValue(helper.GetProperty("Instance").GetValue(null), engineData);
            return device;
        }

        /// <summary>
        /// Makes the sync's operating item for a PC file the way MediaPCDataProvider does.
        /// </summary>
        private static SyncOperatingMediaItem PcItem(string path, DeviceItem device, long list)
        {
            Uri uri = new Uri(path);
            long drive = device.CurrentVolumeInfo.PKDrive;
            // Exactly one undeleted library row must match the file's URI, or Single throws.
            var file = Library(lib => lib.Entities.File.Single(item => item.Uri == uri && !item.IsDeleted));
            // The item targets the current volume's drive and carries the file key and the given
            // list.
            return new SyncOperatingMediaItem(new SyncFileItem(file, 0, drive)) { FKTarget = drive, FKFile = file.PKFile, FKList = list };
        }

        private static IOperatingMediaItem PhoneItem(string relativePath, string content, DeviceItem device)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Phone(relativePath)));
            File.WriteAllText(Phone(relativePath), content);
            return DeviceOperationHelper.CreateOperatingItem(new Uri("nc://phone/" + relativePath), device);
        }

        private static string Phone(params string[] parts)
        {
            return Path.Combine(new[] { TestEnvironment.PhoneStorage }.Concat(parts).ToArray());
        }

        /// <summary>
        /// Starts device tasks and waits until the task manager has run them (it runs its queue in order).
        /// </summary>
        private static void Run(Action start)
        {
            start();
            var marker = new TaskMarker();
            // Queued after start has queued its tasks; the queue runs in order, so the marker
            // finishing means the earlier tasks are done.
            DeviceTaskManager.Instance.CheckAndAddTask(marker, 0);
            // Waits at most 30 seconds.
            Assert.True(marker.Ran.Wait(30000));
        }

        /// <summary>
        /// Queues an internal task on the local library's scheduler, as SyncFacade does, and waits until it has run.
        /// </summary>
        private static void Schedule(string typeName, params object[] args)
        {
            var marker = new Marker();
            // Creates the internal task by name with the given constructor arguments; the marker
            // is added after it, at the Lowest priority.
            MediaLibraries.LocalLibrary.TaskScheduler.Add((Task)Activator.CreateInstance(typeof(SyncFacade).Assembly.GetType("DeviceSync." + typeName), args));
            MediaLibraries.LocalLibrary.TaskScheduler.Add(marker);
            Assert.True(marker.Ran.Wait(30000));
        }

        private static T Library<T>(Func<MediaLibrary, T> func, bool device = false)
        {
            // Runs the query through the chosen library's Invoke at Normal dispatcher priority;
            // device picks DeviceLibrary.
            return (device ? MediaLibraries.DeviceLibrary : MediaLibraries.LocalLibrary).Invoke(func, DispatcherPriority.Normal);
        }

        private static T SyncDB<T>(Func<SyncMediaLibrary, T> func)
        {
            return SyncMediaLibraryAdapter.Instance.Invoke(func);
        }

        /// <summary>
        /// A device task that tells that the tasks queued before it have run.
        /// </summary>
        private sealed class TaskMarker : DeviceTask
        {
            public readonly ManualResetEventSlim Ran = new ManualResetEventSlim();

            public TaskMarker()
                : base(null)
            {
            }

            protected override void ProcessItem(IOperatingMediaItem operatingItem)
            {
            }

            protected override void OnFinished()
            {
                // Set once the manager finishes the marker.
                Ran.Set();
            }
        }

        /// <summary>
        /// A scheduler task that tells that the tasks queued before it have run.
        /// </summary>
        private sealed class Marker : Task
        {
            public readonly ManualResetEventSlim Ran = new ManualResetEventSlim();

            public Marker()
                : base(TaskPriority.Lowest)
            {
            }

            protected override bool ProcessChunk()
            {
                // Signals on the first chunk it gets.
                Ran.Set();
                return false;
            }
        }

        #endregion
    }
}
