// Stand-in for the desktop program's media library extensions (not in this repo): path strings.

namespace Nero.Framework.MediaLibrary.Extensions
{
    using System.IO;

    /// <summary>
    /// Extensions of path and Uri strings.
    /// </summary>
    public static class PathStringExtensions
    {
        #region Methods

        /// <summary>
        /// Gives the string ending in '/' (unchanged when it already ends in a separator).
        /// </summary>
        public static string AddTrailingAltDirectorySeparator(this string path)
        {
            if (path.EndsWith(Path.AltDirectorySeparatorChar.ToString()) || path.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                return path;
            }

            return path + Path.AltDirectorySeparatorChar;
        }

        #endregion Methods
    }
}
