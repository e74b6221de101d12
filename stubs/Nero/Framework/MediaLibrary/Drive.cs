// Stand-in for the desktop program's media library (not in this repo): a drive entity of a library.

namespace Nero.Framework.MediaLibrary
{
    /// <summary>
    /// A drive: the root that folders are named from. A PC drive's name is its root path ("/" here); the phone's
    /// is the Uri of its storage root ("nc://phone/").
    /// </summary>
    public class Drive
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Drive"/> class.
        /// </summary>
        /// <param name="driveName">The drive name.</param>
        /// <param name="localRoot">The folder on this machine that the drive stands for (null when none).</param>
        internal Drive(string driveName, string localRoot)
        {
            DriveName = driveName;
            LocalRoot = localRoot;
            PKDrive = LibrarySettings.KeyOf("drive|" + driveName + "|" + localRoot);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the primary key, derived from the drive name and the folder it stands for.
        /// </summary>
        public long PKDrive { get; private set; }

        /// <summary>
        /// Gets the drive name.
        /// </summary>
        public string DriveName { get; private set; }

        /// <summary>
        /// Gets the folder on this machine that the drive stands for (null when none).
        /// </summary>
        internal string LocalRoot { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the drive is a device's (its name is a Uri, not a path).
        /// </summary>
        internal bool IsDevice
        {
            get { return DriveName.Contains("://"); }
        }

        #endregion Properties
    }
}
