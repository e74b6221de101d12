// Stand-in for the desktop program's file scanner (not in this repo): files by Uri on the PC only.

namespace Nero.FileScannerLib
{
    using System;

    /// <summary>
    /// Access to files on the PC (file: Uris).
    /// </summary>
    public class LocalFileSystem : GenericFileSystem
    {
        #region Fields

        private static readonly LocalFileSystem instance = new LocalFileSystem();

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the instance.
        /// </summary>
        public static new LocalFileSystem Instance
        {
            get { return instance; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Gives the path of a file: Uri (null for any other Uri).
        /// </summary>
        protected override string ToLocalPath(Uri uri)
        {
            return uri.IsFile ? uri.LocalPath : null;
        }

        #endregion Methods
    }
}
