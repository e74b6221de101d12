// Stand-in for the desktop program's media library (not in this repo): the files that one save of a library
// added, changed or removed.

namespace Nero.MediaLibrary
{
    using System;
    using System.Collections.Generic;
    using Nero.Framework.MediaLibrary;

    /// <summary>
    /// The files a library save added, changed (see <see cref="File.ChangedProperties"/>) or removed.
    /// </summary>
    public class MediaLibraryFilesChangedEventArgs : EventArgs
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MediaLibraryFilesChangedEventArgs"/> class.
        /// </summary>
        public MediaLibraryFilesChangedEventArgs(IEnumerable<File> added, IEnumerable<File> modified, IEnumerable<File> deleted)
        {
            Added = added;
            Modified = modified;
            Deleted = deleted;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the added files.
        /// </summary>
        public IEnumerable<File> Added { get; private set; }

        /// <summary>
        /// Gets the changed files.
        /// </summary>
        public IEnumerable<File> Modified { get; private set; }

        /// <summary>
        /// Gets the removed files.
        /// </summary>
        public IEnumerable<File> Deleted { get; private set; }

        #endregion Properties
    }
}
