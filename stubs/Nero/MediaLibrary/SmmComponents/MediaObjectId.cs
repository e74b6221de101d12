// Stand-in for the desktop program's media components (not in this repo): the id of a media object, given by
// its path.

namespace Nero.MediaLibrary.SmmComponents
{
    /// <summary>
    /// The id of a media object.
    /// </summary>
    public class MediaObjectId
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MediaObjectId"/> class.
        /// </summary>
        public MediaObjectId(string value)
        {
            Value = value;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the id text.
        /// </summary>
        public string Value { get; private set; }

        #endregion Properties
    }
}
