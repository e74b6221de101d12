/*
 * Sets up folders and inputs for one phone sync, runs the sync, waits for it and reports the
 * result. It writes sample media and the sync database only when they are missing, so a rerun
 * reuses earlier files. It then reads two playlist keys from the local library, saves them as the
 * device's settings and passes two host playlists to SyncFacade.Execute. Main polls the facade
 * until it finishes or two minutes pass. It then prints the counts, messages, phone files and
 * phone playlists, and returns 0 only when the sync finished.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using DeviceSync;
using Nero.DeviceManagerLibrary;
using Nero.Framework.MediaLibrary;
using Nero.MediaLibrary;
using Olymp.Sdk.ViewModels;
using File = System.IO.File;

namespace DeviceSync.Example
{
    /// <summary>
    /// Does the desktop program's part of one device sync: points the media library and the stand-in phone at
    /// folders, creates the device, calls SyncFacade.Execute and prints what came back.
    /// </summary>
    public static class Program
    {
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

        #endregion

        #region Methods

        /// <summary>
        /// Runs one sync. The only argument, optional, is the folder that holds the PC media ("media"), the phone
        /// ("phone") and the library data ("library"); input is made there when the media folder is missing.
        /// </summary>
        public static int Main(string[] args)
        {
            // GetFullPath makes a relative argument absolute, which the Uri built from the media
            // path below needs, because new Uri throws UriFormatException on a relative path.
            string root = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "DeviceSyncExample"));
            string media = Path.Combine(root, "media");
            string phone = Path.Combine(root, "phone");
            string library = Path.Combine(root, "library");
            Environment.SetEnvironmentVariable("DEVICESYNC_MEDIA_FOLDER", media);
            Environment.SetEnvironmentVariable("DEVICESYNC_PHONE_FOLDER", phone);
            Environment.SetEnvironmentVariable("DEVICESYNC_LIBRARY_FOLDER", library);
            if (!Directory.Exists(media))
            {
                MakeInput(media);
            }

            // GetFiles below throws DirectoryNotFoundException when the storage folder is missing,
            // and CreateDirectory does nothing when it already exists.
            Directory.CreateDirectory(Path.Combine(phone, "storage"));
            CreateDatabase();

            var device = new DeviceItem("example-phone", DeviceType.Phone) { SyncMode = 4 };
            long playlistId = 0;
            long albumId = 0;
            MediaLibraries.LocalLibrary.Invoke(mediaLibrary =>
            {
                // First throws InvalidOperationException when the library has no playlist with
                // this name, so both "Favourites" and "Holiday" must be present.
                playlistId = mediaLibrary.Entities.Playlist.First(item => item.Name == "Favourites").PKPlaylist;
                albumId = mediaLibrary.Entities.Playlist.First(item => item.Name == "Holiday").PKPlaylist;
            }, DispatcherPriority.Normal);
            var settings = new SyncSettingDataService(device.DeviceId);
            // "Road trip" in the external playlist names matches roadTrip.PlaylistName below. The
            // playlist key goes to the playlist list and the album key to the album list.
            // SaveDataToXml keeps the device's Last* dates.
            settings.SyncSettingData = new SyncSettingData("OverwriteTarget", string.Empty, media, new List<string> { "Road trip" },
                new List<long> { playlistId }, new List<long> { albumId }, new List<long>(), new List<string>(), new List<string>(),
                new List<string> { "picture", "audio", "video" });
            settings.SaveDataToXml();

            var roadTrip = new PlaylistViewModel
            {
                PlaylistName = "Road trip",
                PlaylistKind = PlaylistKind.ITunes,
                Items = new[] { new PlaylistItem { Uri = new Uri(Path.Combine(media, "Music", "Drive.mp3")) } }
            };
            var oldList = new PlaylistViewModel { PlaylistName = "Old list", PlaylistKind = PlaylistKind.WindowsMediaPlayer, Items = new IPlaylistItem[0] };

            SyncFacade facade = SyncFacade.Instance;
            // Answers yes for every item the facade asks about.
            facade.ItemTransferConfirm = item => true;
            int handled = 0;
            int total = 0;
            // Math.Max keeps the highest value seen, so a count that reaches 3 and is later reset
            // to 0 is still printed as 3.
            facade.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "HandledItemCount" || e.PropertyName == "TotalSyncItemCount")
                {
                    handled = Math.Max(handled, facade.HandledItemCount);
                    total = Math.Max(total, facade.TotalSyncItemCount);
                }
            };
            facade.Execute(device, new[] { roadTrip }, new[] { oldList });
            // Checks every 200 ms for up to two minutes, about 600 checks. If the sync is still
            // unfinished, the report is printed anyway and Main returns 1.
            DateTime deadline = DateTime.Now.AddMinutes(2);
            while (!facade.IsSyncFinished && DateTime.Now < deadline)
            {
                Thread.Sleep(200);
            }

            Console.WriteLine("Finished: {0}, busy: {1}", facade.IsSyncFinished, facade.IsBusy);
            Console.WriteLine("Items: {0} of {1} handled, {2} succeeded, {3} failed", handled, total,
                facade.SuccessItemsCount, facade.FailItemsCount);
            foreach (var message in facade.Messages)
            {
                Console.WriteLine("Message: {0} {1}", message.SyncItemOperationResult, message.SkippedUri);
            }

            string storage = Path.Combine(phone, "storage");
            // Sorting gives a stable order. The Substring drops the storage folder and its
            // separator, so "<phone>/storage/Music/Drive.mp3" prints as "Music/Drive.mp3".
            foreach (string file in Directory.GetFiles(storage, "*", SearchOption.AllDirectories).OrderBy(path => path))
            {
                Console.WriteLine("On the phone: {0}", file.Substring(storage.Length + 1));
            }

            // ReadAllText throws FileNotFoundException when the phone has no media.xml.
            Console.WriteLine("Phone playlists: {0}", File.ReadAllText(Path.Combine(phone, "media.xml")));
            // A new service rereads the settings file, and gives DateTime.MinValue when no
            // LastSynced date is stored.
            Console.WriteLine("Last synced: {0}", new SyncSettingDataService(device.DeviceId).GetLastSyncedByDeviceId());
            return facade.IsSyncFinished ? 0 : 1;
        }

        /// <summary>
        /// Writes the PC media: pictures, audio, a video, a playlist of the audio and an album of the pictures and the video.
        /// </summary>
        private static void MakeInput(string media)
        {
            // Each of the six files holds only the text "content of " plus its name, not real
            // media data.
            string[] files = { "Pictures/Beach.jpg", "Pictures/Hills.png", "Music/Drive.mp3", "Music/Night.mp3", "Music/Rain.mp3", "Videos/Party.mp4" };
            foreach (string name in files)
            {
                string path = Path.Combine(media, name);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, "content of " + name);
            }

            // Playlist entries are relative to the playlist's own folder, so Holiday reaches the
            // video through "../Videos".
            File.WriteAllLines(Path.Combine(media, "Music", "Favourites.m3u"), new[] { "Night.mp3", "Rain.mp3" });
            File.WriteAllLines(Path.Combine(media, "Pictures", "Holiday.m3u"), new[] { "Beach.jpg", "Hills.png", "../Videos/Party.mp4" });
        }

        /// <summary>
        /// Creates the sync database from the shipped script where the program would load it through WPF.
        /// </summary>
        private static void CreateDatabase()
        {
            // An existing database is kept as it is, so a rerun does not run the script again.
            string path = Path.Combine(MediaLibrary.LibraryFolder, SyncMediaLibraryAdapter.FileNamePrefix + ".1.db");
            if (File.Exists(path))
            {
                return;
            }

            // GetManifestResourceStream gives null when the resource is missing, and the
            // StreamReader then throws ArgumentNullException. The whole script runs as one command
            // on the newly opened file.
            using (var stream = typeof(SyncEntities).Assembly.GetManifestResourceStream("DeviceSync.MediaSync.Resources.SyncDBScheme.sql"))
            using (var reader = new StreamReader(stream))
            using (var connection = new SQLiteConnection("data source=\"" + path + "\""))
            {
                connection.Open();
                using (var command = new SQLiteCommand(reader.ReadToEnd(), connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        #endregion
    }
}
