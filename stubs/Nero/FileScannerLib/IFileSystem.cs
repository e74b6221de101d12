// Stand-in for the desktop program's file scanner (not in this repo): access to files by Uri.

namespace Nero.FileScannerLib
{
    using System;

    /// <summary>
    /// Access to files by Uri.
    /// </summary>
    public interface IFileSystem
    {
        #region Methods

        /// <summary>
        /// Gives the times of the file at the Uri (null when there is no such file).
        /// </summary>
        FileSystemItemInfo GetFileInfo(Uri uri);

        /// <summary>
        /// Gives the Uri of the folder that holds the file, ending in a separator.
        /// </summary>
        Uri GetDirectoryName(Uri uri);

        /// <summary>
        /// Gives the name to show for the folder.
        /// </summary>
        string GetLocalizedFolderName(Uri directory);

        #endregion Methods
    }
}
