// Stand-in for the desktop program's file scanner (not in this repo): what the file system tells about a file.

namespace Nero.FileScannerLib
{
    using System;

    /// <summary>
    /// A file's Uri and times.
    /// </summary>
    public class FileSystemItemInfo
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FileSystemItemInfo"/> class.
        /// </summary>
        public FileSystemItemInfo(Uri uri, DateTime lastWriteTimeUtc, DateTime creationTimeUtc)
        {
            Uri = uri;
            LastWriteTimeUtc = lastWriteTimeUtc;
            CreationTimeUtc = creationTimeUtc;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the Uri.
        /// </summary>
        public Uri Uri { get; private set; }

        /// <summary>
        /// Gets the last write time (UTC).
        /// </summary>
        public DateTime LastWriteTimeUtc { get; private set; }

        /// <summary>
        /// Gets the creation time (UTC).
        /// </summary>
        public DateTime CreationTimeUtc { get; private set; }

        #endregion Properties
    }
}
