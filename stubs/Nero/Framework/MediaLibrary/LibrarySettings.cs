// Stand-in for the desktop program's media library (not in this repo): where the libraries find their content.
// Settings are environment variables, read each time they are needed:
//   DEVICESYNC_MEDIA_FOLDER   the PC's media folder (LocalLibrary),
//   DEVICESYNC_PHONE_FOLDER   the stand-in phone's folder; its storage root "<folder>/storage" is the DeviceLibrary,
//   DEVICESYNC_LIBRARY_FOLDER the folder of the library's own files (MediaLibrary.LibraryFolder).
// The phone's storage root is the drive "nc://phone/": a file "<phone>/storage/Music/A b/x.mp3" has the Uri
// "nc://phone/Music/A%20b/x.mp3" (each path segment escaped with Uri.EscapeDataString).

namespace Nero.Framework.MediaLibrary
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// The settings of the libraries and the mapping between device Uris and files on this machine.
    /// </summary>
    internal static class LibrarySettings
    {
        #region Constants

        /// <summary>
        /// The environment variable naming the PC's media folder.
        /// </summary>
        internal const string MediaFolderVariable = "DEVICESYNC_MEDIA_FOLDER";

        /// <summary>
        /// The environment variable naming the stand-in phone's folder.
        /// </summary>
        internal const string PhoneFolderVariable = "DEVICESYNC_PHONE_FOLDER";

        /// <summary>
        /// The environment variable naming the library's own folder.
        /// </summary>
        internal const string LibraryFolderVariable = "DEVICESYNC_LIBRARY_FOLDER";

        /// <summary>
        /// The drive name (Uri of the storage root) of the phone.
        /// </summary>
        internal const string DeviceDriveName = "nc://phone/";

        #endregion Constants

        #region Properties

        /// <summary>
        /// Gets the full path of the PC's media folder, ending in a separator (null when not set).
        /// </summary>
        internal static string MediaFolder
        {
            get { return FullFolder(Environment.GetEnvironmentVariable(MediaFolderVariable)); }
        }

        /// <summary>
        /// Gets the full path of the phone's storage root, ending in a separator (null when not set).
        /// </summary>
        internal static string PhoneStorageFolder
        {
            get
            {
                string phoneFolder = Environment.GetEnvironmentVariable(PhoneFolderVariable);
                return string.IsNullOrEmpty(phoneFolder) ? null : FullFolder(Path.Combine(phoneFolder, "storage"));
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Gives the path on this machine of a file: or phone Uri (null for any other Uri or when no phone is set).
        /// </summary>
        internal static string ToLocalPath(Uri uri)
        {
            if (uri.IsFile)
            {
                return uri.LocalPath;
            }

            string storage = PhoneStorageFolder;
            if (storage == null || !uri.OriginalString.StartsWith(DeviceDriveName, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            string relative = Uri.UnescapeDataString(uri.OriginalString.Substring(DeviceDriveName.Length));
            return storage + relative.Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Gives the primary key for a text: the first 63 bits of its MD5 hash (never 0), so the same path gives the
        /// same key in every library and every process.
        /// </summary>
        internal static long KeyOf(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                long key = BitConverter.ToInt64(md5.ComputeHash(Encoding.UTF8.GetBytes(text)), 0) & long.MaxValue;
                return key == 0 ? 1 : key;
            }
        }

        /// <summary>
        /// Gives the full path of a folder with a trailing separator (null for null or empty).
        /// </summary>
        private static string FullFolder(string folder)
        {
            if (string.IsNullOrEmpty(folder))
            {
                return null;
            }

            string fullPath = Path.GetFullPath(folder);
            return fullPath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) ? fullPath : fullPath + Path.DirectorySeparatorChar;
        }

        #endregion Methods
    }
}
