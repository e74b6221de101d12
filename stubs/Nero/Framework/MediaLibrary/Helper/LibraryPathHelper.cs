// Stand-in for the desktop program's media library helpers (not in this repo): splitting file Uris into the drive,
// folder and file name parts that a library stores. A file: Uri is split as a path ("/" is the drive); another Uri
// (a phone's) is split as text, its folder part staying escaped ("nc://phone/" + "Music/A%20b/" + "x" + ".mp3").

namespace Nero.Framework.MediaLibrary.Helper
{
    using System;
    using System.IO;

    /// <summary>
    /// Splits file Uris into the parts a library stores.
    /// </summary>
    public static class LibraryPathHelper
    {
        #region Methods

        /// <summary>
        /// Gives the drive part of a local path (its root).
        /// </summary>
        public static string GetLocalDriveNamePart(string localPath)
        {
            return Path.GetPathRoot(localPath);
        }

        /// <summary>
        /// Gives the drive part of a Uri: the root of a file: Uri's path, otherwise scheme and authority with "/".
        /// </summary>
        public static string GetDriveNamePart(Uri uri)
        {
            return uri.IsFile ? Path.GetPathRoot(uri.LocalPath) : uri.GetLeftPart(UriPartial.Authority) + "/";
        }

        /// <summary>
        /// Gives the folder part of a local directory Uri (after its root, ending in a separator).
        /// </summary>
        public static string GetFolderNamePart(Uri directory)
        {
            string path = directory.LocalPath;
            return EndWith(path.Substring(Path.GetPathRoot(path).Length), Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Gives the folder part of a directory Uri after the drive name, ending in a separator.
        /// </summary>
        public static string GetFolderNamePart(string driveName, Uri directory)
        {
            if (directory.IsFile)
            {
                return EndWith(directory.LocalPath.Substring(driveName.Length), Path.DirectorySeparatorChar);
            }

            return EndWith(directory.OriginalString.Substring(driveName.Length), '/');
        }

        /// <summary>
        /// Gives the file name of a Uri without its extension (unescaped).
        /// </summary>
        public static string GetFileNamePart(Uri uri)
        {
            return Path.GetFileNameWithoutExtension(GetName(uri));
        }

        /// <summary>
        /// Gives the extension of a Uri's file name, with its dot.
        /// </summary>
        public static string GetExtensionPart(Uri uri)
        {
            return Path.GetExtension(GetName(uri));
        }

        /// <summary>
        /// Gives the unescaped file name (with extension) of a Uri.
        /// </summary>
        private static string GetName(Uri uri)
        {
            if (uri.IsFile)
            {
                return Path.GetFileName(uri.LocalPath);
            }

            string text = uri.OriginalString;
            return Uri.UnescapeDataString(text.Substring(text.LastIndexOf('/') + 1));
        }

        /// <summary>
        /// Gives the text ending in the separator (empty text stays empty).
        /// </summary>
        private static string EndWith(string text, char separator)
        {
            return text.Length == 0 || text[text.Length - 1] == separator ? text : text + separator;
        }

        #endregion Methods
    }
}
