// Stand-in for the desktop program's media library (not in this repo): the state of a face found in a picture.

namespace Nero.Framework.MediaLibrary
{
    /// <summary>
    /// The state of a face.
    /// </summary>
    public enum FaceState
    {
        /// <summary>
        /// Confirmed as the person.
        /// </summary>
        Approved = 1
    }
}
