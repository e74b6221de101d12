using System;
using System.Data.SQLite;
using System.IO;
using DeviceSync;
using Nero.Framework.MediaLibrary;
using File = System.IO.File;

namespace DeviceSync.Tests
{
    /// <summary>
    /// Points the stand-ins at the folders of one temporary root for the whole test run (the libraries and
    /// the sync database are process-wide) and creates the sync database from the shipped script, where the
    /// program would load the script through WPF.
    /// </summary>
    internal static class TestEnvironment
    {
        private static readonly object lockObj = new object();

        private static string root;

        /// <summary>
        /// Gets the root folder, setting everything up on first use.
        /// </summary>
        public static string Root
        {
            get
            {
                lock (lockObj)
                {
                    if (root == null)
                    {
                        root = Path.Combine(Path.GetTempPath(), "devicesync-tests-" + Guid.NewGuid().ToString("N"));
                        Directory.CreateDirectory(Path.Combine(root, "media"));
                        Directory.CreateDirectory(Path.Combine(root, "phone", "storage"));
                        Directory.CreateDirectory(Path.Combine(root, "library"));
                        Directory.CreateDirectory(Path.Combine(root, "registry"));
                        Environment.SetEnvironmentVariable("DEVICESYNC_MEDIA_FOLDER", Path.Combine(root, "media"));
                        Environment.SetEnvironmentVariable("DEVICESYNC_PHONE_FOLDER", Path.Combine(root, "phone"));
                        Environment.SetEnvironmentVariable("DEVICESYNC_LIBRARY_FOLDER", Path.Combine(root, "library"));
                        Environment.SetEnvironmentVariable("DEVICESYNC_ADDRESSBOOK_FILE", Path.Combine(root, "addressbook.xml"));
                        Environment.SetEnvironmentVariable("DEVICESYNC_GOOGLE_ACCOUNT_FILE", Path.Combine(root, "google.xml"));
                        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(root, "registry"));
                        CreateDatabase();
                    }

                    return root;
                }
            }
        }

        /// <summary>
        /// Gets the PC media folder.
        /// </summary>
        public static string MediaFolder
        {
            get { return Path.Combine(Root, "media"); }
        }

        /// <summary>
        /// Gets the stand-in phone's folder.
        /// </summary>
        public static string PhoneFolder
        {
            get { return Root == null ? null : Environment.GetEnvironmentVariable("DEVICESYNC_PHONE_FOLDER"); }
        }

        /// <summary>
        /// Gets the stand-in phone's storage folder.
        /// </summary>
        public static string PhoneStorage
        {
            get { return Path.Combine(PhoneFolder, "storage"); }
        }

        /// <summary>
        /// Points the stand-in phone at a new empty folder, so that a test sees no files, playlists or sync
        /// rows (which are kept per phone drive) of the tests before it.
        /// </summary>
        public static void NewPhone()
        {
            string folder = Path.Combine(Root, "phone-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "storage"));
            Environment.SetEnvironmentVariable("DEVICESYNC_PHONE_FOLDER", folder);
        }

        /// <summary>
        /// Writes a file with the given text under the media folder and gives its full path.
        /// </summary>
        public static string AddMediaFile(string relativePath, string content)
        {
            string path = Path.Combine(MediaFolder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Creates the sync database file from the embedded script.
        /// </summary>
        private static void CreateDatabase()
        {
            string path = Path.Combine(MediaLibrary.LibraryFolder, SyncMediaLibraryAdapter.FileNamePrefix + ".1.db");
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
    }
}
