// Stand-in for the desktop program's media library (not in this repo): a playlist (or virtual album) entity. Each
// ".m3u" file under a library's folder is one playlist, named after the file.

namespace Nero.Framework.MediaLibrary
{
    using System.Linq;

    /// <summary>
    /// A playlist; albums are playlists too.
    /// </summary>
    public class Playlist
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Playlist"/> class.
        /// </summary>
        /// <param name="path">The full path of the playlist file.</param>
        /// <param name="name">The name.</param>
        internal Playlist(string path, string name)
        {
            PKPlaylist = LibrarySettings.KeyOf("playlist|" + path);
            Name = name;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the primary key, derived from the path of the playlist file.
        /// </summary>
        public long PKPlaylist { get; private set; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Gives the playlist with the name (null when none).
        /// </summary>
        public static Playlist LoadPlaylist(Entities entities, string name)
        {
            return entities.Playlist.FirstOrDefault(item => item.Name == name);
        }

        #endregion Methods
    }
}
