// Stand-in for the desktop program's file scanner (not in this repo): files by Uri, on the PC (file: Uris) and on
// the stand-in phone (its "nc://phone/" Uris map to its storage folder on this machine).

namespace Nero.FileScannerLib
{
    using System;
    using System.IO;

    /// <summary>
    /// Access to files on the PC and on the phone.
    /// </summary>
    public class GenericFileSystem : IFileSystem
    {
        #region Fields

        private static readonly GenericFileSystem instance = new GenericFileSystem();

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GenericFileSystem"/> class.
        /// </summary>
        protected GenericFileSystem()
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the instance.
        /// </summary>
        public static GenericFileSystem Instance
        {
            get { return instance; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Gives the times of the file at the Uri (null when there is no such file).
        /// </summary>
        public FileSystemItemInfo GetFileInfo(Uri uri)
        {
            string path = ToLocalPath(uri);
            if (path == null || !System.IO.File.Exists(path))
            {
                return null;
            }

            FileInfo info = new FileInfo(path);
            return new FileSystemItemInfo(uri, info.LastWriteTimeUtc, info.CreationTimeUtc);
        }

        /// <summary>
        /// Gives the Uri of the folder that holds the file, ending in a separator.
        /// </summary>
        public Uri GetDirectoryName(Uri uri)
        {
            if (uri.IsFile)
            {
                return new Uri(Path.GetDirectoryName(uri.LocalPath) + Path.DirectorySeparatorChar);
            }

            string text = uri.OriginalString;
            return new Uri(text.Substring(0, text.LastIndexOf('/') + 1));
        }

        /// <summary>
        /// Gives the name to show for the folder: its last segment, unescaped.
        /// </summary>
        public string GetLocalizedFolderName(Uri directory)
        {
            string text = directory.IsFile ? directory.LocalPath.Replace(Path.DirectorySeparatorChar, '/') : directory.OriginalString;
            string[] segments = text.TrimEnd('/').Split('/');
            return Uri.UnescapeDataString(segments[segments.Length - 1]);
        }

        /// <summary>
        /// Gives the path on this machine of the file at the Uri (null when there is none).
        /// </summary>
        protected virtual string ToLocalPath(Uri uri)
        {
            return Nero.Framework.MediaLibrary.LibrarySettings.ToLocalPath(uri);
        }

        #endregion Methods
    }
}
