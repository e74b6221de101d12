// Stand-in for the desktop program's media library (not in this repo): an entry of a playlist. Each line of a
// ".m3u" file that is not empty and not a "#" comment names a file, as a full path or relative to the playlist.

namespace Nero.Framework.MediaLibrary
{
    /// <summary>
    /// A file in a playlist.
    /// </summary>
    public class PlaylistFile
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaylistFile"/> class.
        /// </summary>
        internal PlaylistFile(long fkPlaylist, long fkFile)
        {
            FKPlaylist = fkPlaylist;
            FKFile = fkFile;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the key of the playlist.
        /// </summary>
        public long FKPlaylist { get; private set; }

        /// <summary>
        /// Gets the key of the file.
        /// </summary>
        public long FKFile { get; private set; }

        #endregion Properties
    }
}
