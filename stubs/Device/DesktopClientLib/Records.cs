// Stand-in for the client of the service that runs on the phone (not in this repo): the records that the
// environment, file and media calls of the stand-in phone exchange.
namespace DesktopClientLib.Services
{
    /// <summary>
    /// The phone's environment.
    /// </summary>
    public class EnvironmentInfo
    {
        /// <summary>
        /// Gets or sets the phone's external storage directory (its storage root).
        /// </summary>
        public string externalStorageDirectory { get; set; }

        /// <summary>
        /// Gets or sets the state of the storage ("mounted" when it is there).
        /// </summary>
        public string storageState { get; set; }
    }

    /// <summary>
    /// The attributes of a path on the phone.
    /// </summary>
    public class FileAttributes
    {
        /// <summary>
        /// Gets or sets whether the path is a file.
        /// </summary>
        public bool isFile { get; set; }

        /// <summary>
        /// Gets or sets whether the path exists.
        /// </summary>
        public bool isExists { get; set; }
    }

    /// <summary>
    /// A list of playlists.
    /// </summary>
    public class CollectionOfMSPlaylist
    {
        /// <summary>
        /// Gets or sets the playlists.
        /// </summary>
        public MSPlaylist[] item { get; set; }
    }

    /// <summary>
    /// A playlist of the phone.
    /// </summary>
    public class MSPlaylist
    {
        /// <summary>
        /// Gets or sets the id of the playlist.
        /// </summary>
        public long? id { get; set; }

        /// <summary>
        /// Gets or sets the name of the playlist.
        /// </summary>
        public string name { get; set; }
    }

    /// <summary>
    /// A list of audio entries.
    /// </summary>
    public class CollectionOfMSAudio
    {
        /// <summary>
        /// Gets or sets the entries.
        /// </summary>
        public MSAudio[] item { get; set; }
    }

    /// <summary>
    /// An audio entry of a playlist.
    /// </summary>
    public class MSAudio
    {
        /// <summary>
        /// Gets or sets the media id.
        /// </summary>
        public long? id { get; set; }

        /// <summary>
        /// Gets or sets the path of the file on the phone.
        /// </summary>
        public string data { get; set; }

        /// <summary>
        /// Gets or sets the file name with its extension.
        /// </summary>
        public string displayName { get; set; }
    }

    /// <summary>
    /// A list of paths to scan.
    /// </summary>
    public class CollectionOfFilenameInfo
    {
        /// <summary>
        /// Gets or sets the paths.
        /// </summary>
        public FilenameInfo[] mediafilename { get; set; }
    }

    /// <summary>
    /// A path to scan.
    /// </summary>
    public class FilenameInfo
    {
        /// <summary>
        /// Gets or sets the path on the phone.
        /// </summary>
        public string filename { get; set; }
    }

    /// <summary>
    /// The result of a scan.
    /// </summary>
    public class CollectionOfMSMediaFileInfo
    {
        /// <summary>
        /// Gets or sets one entry per scanned path.
        /// </summary>
        public MSMediaFileInfo[] mediaFileInfo { get; set; }
    }

    /// <summary>
    /// The result of scanning one path.
    /// </summary>
    public class MSMediaFileInfo
    {
        /// <summary>
        /// Gets or sets the media id.
        /// </summary>
        public long id { get; set; }

        /// <summary>
        /// Gets or sets whether the path is a file and has a media id.
        /// </summary>
        public bool idSpecified { get; set; }
    }
}
