// Stand-in for the desktop program's media library contracts (not in this repo): the error state of a media item.

namespace Nero.Framework.SmmContracts
{
    /// <summary>
    /// Tells whether a media item breaks the library's normal model.
    /// </summary>
    public enum ErrorState
    {
        /// <summary>
        /// No error.
        /// </summary>
        None = 0
    }
}
