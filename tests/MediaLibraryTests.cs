/*
 * Tests seed files with TestEnvironment.AddMediaFile under a random eight-character folder id.
 * They build SyncSettingData with Settings and ask a helper factory which SyncFileItems a
 * DeviceItem gets. Library runs queries on MediaLibraries.LocalLibrary through Invoke to look up
 * playlist and face-group keys by name. Putting the id into every file, playlist and group name
 * keeps each Single lookup and each result filter to this test's own entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using DeviceSync.MediaSync;
using Nero.DeviceManagerLibrary;
using Nero.Framework.MediaLibrary;
using Nero.MediaLibrary;
using Xunit;

namespace DeviceSync.Tests
{
    /// <summary>
    /// The files a device sync takes from the PC media library, as SyncFacade.Execute asks its two factories for
    /// them: a phone gets the files of its chosen albums, playlists and person groups, a MediaHub device the files
    /// of its chosen media kinds; and a file added to the library reaches the library's FilesChanged handlers.
    /// </summary>
    public class MediaLibraryTests
    {
        [Fact]
        public void PhoneGetsItsAlbumsThenItsPlaylistsOnceEachThenItsPersonGroups()
        {
            string id = Guid.NewGuid().ToString("N").Substring(0, 8);
            foreach (string name in new[] { "a.mp3", "b.mp3", "c.mp3", "p.jpg", "q.jpg" })
            {
                TestEnvironment.AddMediaFile(Path.Combine(id, name), name);
            }

            TestEnvironment.AddMediaFile(Path.Combine(id, "One" + id + ".m3u"), "#EXTM3U\na.mp3\nb.mp3\n");
            TestEnvironment.AddMediaFile(Path.Combine(id, "Two" + id + ".m3u"), "b.mp3\nc.mp3\n");
            // This .m3u is passed in the album list, so its files are tagged with the album's key.
            TestEnvironment.AddMediaFile(Path.Combine(id, "Album" + id + ".m3u"), "p.jpg\na.mp3\n");
            // The .group file gives a face group named "Family" plus the id, holding q.jpg under
            // "[Ann]".
            TestEnvironment.AddMediaFile(Path.Combine(id, "Family" + id + ".group"), "[Ann]\nq.jpg\n");
            var device = new DeviceItem("media-" + id, DeviceType.Phone);
            long one = PlaylistKey("One" + id);
            long two = PlaylistKey("Two" + id);
            long album = PlaylistKey("Album" + id);
            long group = Library(lib => lib.Entities.FaceGroup.Single(item => item.GroupName == "Family" + id).PKGroup);
            // The arguments are playlists, albums, person groups, then media kinds.
            var settings = Settings(new List<long> { one, two }, new List<long> { album }, new List<long> { group }, new List<string>());

            IList<SyncFileItem> items = SyncFacade.SyncFacadeMediaHelperFactory.GetMediaItems(device, settings);

            // Playlist items are expected to carry FKList 0 whatever list they came from, while
            // album and group items carry their own keys. The expected order is album files, then
            // playlist files, then group files.
            var names = new Dictionary<long, string> { { album, "album" }, { group, "group" }, { 0, "playlist" } };
            Assert.Equal(
                new[] { "p.jpg@album", "a.mp3@album", "a.mp3@playlist", "b.mp3@playlist", "c.mp3@playlist", "q.jpg@group" },
                items.Select(item => item.FileName + item.Extension + "@" + names[item.FKList]));
            // Every item targets the drive of the device's current volume.
            Assert.All(items, item => Assert.Equal(device.CurrentVolumeInfo.PKDrive, item.FKTarget));
        }

        [Fact]
        public void MediaHubGetsTheFilesOfItsKindsAndSeesAFileAddedLater()
        {
            string id = Guid.NewGuid().ToString("N").Substring(0, 8);
            string song = TestEnvironment.AddMediaFile(Path.Combine(id, "s.mp3"), "song");
            string text = TestEnvironment.AddMediaFile(Path.Combine(id, "t.txt"), "text");
            string picture = TestEnvironment.AddMediaFile(Path.Combine(id, "p.jpg"), "picture");
            var device = new DeviceItem("media-" + id, DeviceType.MediaHubDevice);
            // Only audio and document kinds are chosen, so s.mp3 and t.txt are expected and p.jpg
            // is not.
            var settings = Settings(new List<long>(), new List<long>(), new List<long>(), new List<string> { "audio", "document" });
            ISyncFacadeMediaHelperFactory factory = SyncFacade.SyncUPSyncFacadeMediaHelperFactory;

            // Mine drops files outside this test's folder, so other tests' library files don't
            // change the result.
            Assert.Equal(new[] { song, text }, Mine(factory.GetMediaItems(device, settings), id));
            // With null lists and no kinds chosen, nothing is returned.
            Assert.Empty(factory.GetMediaItems(device, Settings(null, null, null, new List<string>())));

            // A phone whose storage is not there has no current volume.
            TestEnvironment.NewPhone();
            // With its storage deleted the phone has no current volume, and the factory returns
            // nothing. The next NewPhone restores a phone for the rest of the test.
            Directory.Delete(TestEnvironment.PhoneStorage);
            Assert.Empty(factory.GetMediaItems(device, settings));
            TestEnvironment.NewPhone();

            var added = new List<string>();
            EventHandler<MediaLibraryFilesChangedEventArgs> handler = (sender, e) => added.AddRange(e.Added.Select(file => file.Uri.LocalPath));
            MediaLibraries.LocalLibrary.FilesChanged += handler;
            try
            {
                string later = TestEnvironment.AddMediaFile(Path.Combine(id, "later.mp3"), "later");
                // Ordinal sorting puts "later.mp3" before "s.mp3" and "t.txt".
                Assert.Equal(new[] { later, song, text }, Mine(factory.GetMediaItems(device, settings), id));
                Assert.Contains(later, added);
                // The picture was added before the handler was attached, so it must not appear
                // among the added files.
                Assert.DoesNotContain(picture, added);
            }
            finally
            {
                MediaLibraries.LocalLibrary.FilesChanged -= handler;
            }
        }

        /// <summary>
        /// Gives the sync settings with the given choices, built as the settings service builds them.
        /// </summary>
        private static SyncSettingData Settings(IList<long> playlists, IList<long> albums, IList<long> groups, IList<string> kinds)
        {
            // The last argument carries the media kinds. The other lists the tests don't vary are
            // passed empty.
            return new SyncSettingData("KeepTheNewerOne", "KeepTheNewerOne", string.Empty, new List<string>(), playlists, albums,
                groups, new List<string>(), new List<string>(), kinds);
        }

        /// <summary>
        /// Gives the paths of the items under this test's folder, sorted.
        /// </summary>
        private static IEnumerable<string> Mine(IList<SyncFileItem> items, string id)
        {
            // The trailing separator keeps a sibling folder whose name starts with the same id
            // from matching the prefix.
            string folder = Path.Combine(TestEnvironment.MediaFolder, id) + Path.DirectorySeparatorChar;
            return items.Select(item => item.Uri.LocalPath).Where(path => path.StartsWith(folder, StringComparison.Ordinal)).OrderBy(path => path, StringComparer.Ordinal);
        }

        private static long PlaylistKey(string name)
        {
            return Library(lib => lib.Entities.Playlist.Single(item => item.Name == name).PKPlaylist);
        }

        private static T Library<T>(Func<MediaLibrary, T> func)
        {
            // Runs func through the library's Invoke at Normal priority and returns its value.
            return MediaLibraries.LocalLibrary.Invoke(func, DispatcherPriority.Normal);
        }
    }
}
