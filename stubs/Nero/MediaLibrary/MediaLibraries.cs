// Stand-in for the desktop program's media library (not in this repo): the two libraries of the program. The PC's
// library reads the folder named by DEVICESYNC_MEDIA_FOLDER; the phone's reads "<DEVICESYNC_PHONE_FOLDER>/storage",
// whose drive is "nc://phone/" (see LibrarySettings).

namespace Nero.MediaLibrary
{
    using System;

    /// <summary>
    /// The PC's and the phone's media libraries.
    /// </summary>
    public static class MediaLibraries
    {
        #region Fields

        private static readonly Lazy<LibraryAdapter> localLibrary = new Lazy<LibraryAdapter>(() => new LibraryAdapter("MediaLibraries.LocalLibrary", false));

        private static readonly Lazy<LibraryAdapter> deviceLibrary = new Lazy<LibraryAdapter>(() => new LibraryAdapter("MediaLibraries.DeviceLibrary", true));

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the library of the PC's media.
        /// </summary>
        public static LibraryAdapter LocalLibrary
        {
            get { return localLibrary.Value; }
        }

        /// <summary>
        /// Gets the library of what is on the phone.
        /// </summary>
        public static LibraryAdapter DeviceLibrary
        {
            get { return deviceLibrary.Value; }
        }

        #endregion Properties
    }
}
