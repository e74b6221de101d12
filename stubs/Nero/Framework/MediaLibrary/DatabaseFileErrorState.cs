// Stand-in for the desktop program's media library (not in this repo): the error state stored with a file.

namespace Nero.Framework.MediaLibrary
{
    /// <summary>
    /// The error state stored with a file.
    /// </summary>
    public enum DatabaseFileErrorState
    {
        /// <summary>
        /// No error.
        /// </summary>
        None = 0
    }
}
