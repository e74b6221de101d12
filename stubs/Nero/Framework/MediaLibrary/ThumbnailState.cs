// Stand-in for the desktop program's media library (not in this repo): the state of a file's thumbnail.

namespace Nero.Framework.MediaLibrary
{
    /// <summary>
    /// The state of a file's thumbnail.
    /// </summary>
    public enum ThumbnailState
    {
        /// <summary>
        /// Not looked at yet.
        /// </summary>
        NotChecked = 0,

        /// <summary>
        /// Found in the file.
        /// </summary>
        Found = 1,

        /// <summary>
        /// Waiting to be made.
        /// </summary>
        Waiting = 2,

        /// <summary>
        /// Made.
        /// </summary>
        Complete = 3
    }
}
