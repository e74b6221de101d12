// Stand-in for the desktop program's media components (not in this repo): mapping paths to media object ids.

namespace Nero.MediaLibrary.SmmComponents
{
    using System;

    /// <summary>
    /// Maps media paths to object ids.
    /// </summary>
    public static class PathMapper
    {
        #region Methods

        /// <summary>
        /// Gives the id of the object at the path: its absolute Uri (a folder's ends in '/').
        /// </summary>
        public static MediaObjectId GetObjectId(MediaPath path)
        {
            string text = path.Uri.AbsoluteUri;
            if (path.IsFolder && !text.EndsWith("/", StringComparison.Ordinal))
            {
                text += "/";
            }

            return new MediaObjectId(text);
        }

        #endregion Methods
    }
}
