// Stand-in for the desktop program's media library (not in this repo): a folder whose media the PC library
// holds.

namespace Nero.Framework.MediaLibrary.FolderManagement
{
    /// <summary>
    /// A folder that the library indexes.
    /// </summary>
    public class IndexedFolder
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="IndexedFolder"/> class.
        /// </summary>
        /// <param name="folderPath">The full path of the folder, ending in a separator.</param>
        public IndexedFolder(string folderPath)
        {
            FolderPath = folderPath;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the full path of the folder, ending in a separator.
        /// </summary>
        public string FolderPath { get; private set; }

        #endregion Properties
    }
}
