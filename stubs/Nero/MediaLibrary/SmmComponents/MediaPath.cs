// Stand-in for the desktop program's media components (not in this repo): the path of a media object.

namespace Nero.MediaLibrary.SmmComponents
{
    using System;

    /// <summary>
    /// The path of a media object.
    /// </summary>
    public class MediaPath
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MediaPath"/> class.
        /// </summary>
        /// <param name="uri">The Uri of the object.</param>
        /// <param name="isFolder">True when the object is a folder.</param>
        public MediaPath(Uri uri, bool isFolder)
        {
            Uri = uri;
            IsFolder = isFolder;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the Uri of the object.
        /// </summary>
        public Uri Uri { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the object is a folder.
        /// </summary>
        public bool IsFolder { get; private set; }

        #endregion Properties
    }
}
