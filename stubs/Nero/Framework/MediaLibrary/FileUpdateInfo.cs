// Stand-in for the desktop program's media library (not in this repo): what is known about a file being added to
// or updated in a library.

namespace Nero.Framework.MediaLibrary
{
    using System;

    /// <summary>
    /// A file being added or updated: its drive, Uri, metadata and entity.
    /// </summary>
    public class FileUpdateInfo
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FileUpdateInfo"/> class.
        /// </summary>
        public FileUpdateInfo(Drive drive, Uri fileUri)
        {
            Drive = drive;
            FileUri = fileUri;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the drive.
        /// </summary>
        public Drive Drive { get; private set; }

        /// <summary>
        /// Gets the Uri of the file.
        /// </summary>
        public Uri FileUri { get; private set; }

        /// <summary>
        /// Gets or sets the metadata.
        /// </summary>
        public MetadataProvider Metadata { get; set; }

        /// <summary>
        /// Gets or sets the entity.
        /// </summary>
        public File FileEntity { get; set; }

        #endregion Properties
    }
}
