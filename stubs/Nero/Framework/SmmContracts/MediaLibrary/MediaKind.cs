// Stand-in for the desktop program's media library contracts (not in this repo): the kinds of media a file can be.

namespace Nero.Framework.SmmContracts.MediaLibrary
{
    /// <summary>
    /// The kind of media of a file, given by its extension.
    /// </summary>
    public enum MediaKind
    {
        /// <summary>
        /// No valid kind (the default).
        /// </summary>
        InvalidKind = 0,

        /// <summary>
        /// A picture.
        /// </summary>
        Picture = 1,

        /// <summary>
        /// A piece of music or other audio.
        /// </summary>
        Audio = 2,

        /// <summary>
        /// A video.
        /// </summary>
        Video = 3,

        /// <summary>
        /// A document.
        /// </summary>
        Document = 4,

        /// <summary>
        /// Any other file.
        /// </summary>
        File = 5,

        /// <summary>
        /// The other spelling of <see cref="Picture"/> (declared after it, so a picture still prints as "Picture").
        /// </summary>
        Image = Picture
    }
}
