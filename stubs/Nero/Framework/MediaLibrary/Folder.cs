// Stand-in for the desktop program's media library (not in this repo): a folder entity of a library.

namespace Nero.Framework.MediaLibrary
{
    using System;
    using System.Linq;
    using Nero.Framework.MediaLibrary.Helper;

    /// <summary>
    /// A folder of a drive. Its name is the part of the path after the drive name, ending in a separator
    /// ("home/me/Music/" on the PC drive "/", "Music/A%20b/" on the phone drive; the drive root itself is "").
    /// </summary>
    public class Folder
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Folder"/> class.
        /// </summary>
        internal Folder(Entities context, Drive drive, string folderName)
        {
            Context = context;
            Drive = drive;
            FolderName = folderName;
            PKFolder = LibrarySettings.KeyOf("folder|" + drive.PKDrive + "|" + folderName);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the primary key, derived from the drive and the folder name.
        /// </summary>
        public long PKFolder { get; private set; }

        /// <summary>
        /// Gets the folder name (relative to the drive, ending in a separator).
        /// </summary>
        public string FolderName { get; private set; }

        /// <summary>
        /// Gets the drive.
        /// </summary>
        public Drive Drive { get; private set; }

        /// <summary>
        /// Gets the entities the folder belongs to.
        /// </summary>
        internal Entities Context { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Gives the file of this folder with the given Uri that is not deleted (null when none).
        /// </summary>
        public File GetFile(Uri uri)
        {
            long key = File.KeyOf(PKFolder, LibraryPathHelper.GetFileNamePart(uri) + LibraryPathHelper.GetExtensionPart(uri));
            File file = Context.FindFile(key);
            return file == null || file.IsDeleted ? null : file;
        }

        #endregion Methods
    }
}
