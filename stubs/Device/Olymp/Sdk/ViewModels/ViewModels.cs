// Stand-in for the desktop program's view models (not in this repo): the iTunes and Windows Media Player playlists
// the host shows for a device sync, and a media item made from a file alone.
using System;
using System.Collections.Generic;
using System.IO;
using Nero.Framework.SmmContracts;
using Nero.Framework.SmmContracts.MediaLibrary;
using Nero.MediaLibrary;
using Olymp.DeviceOperations;

namespace Olymp.Sdk.ViewModels
{
    /// <summary>
    /// The program a playlist comes from.
    /// </summary>
    public enum PlaylistKind
    {
        /// <summary>
        /// An iTunes playlist.
        /// </summary>
        ITunes,

        /// <summary>
        /// A Windows Media Player playlist.
        /// </summary>
        WindowsMediaPlayer
    }

    /// <summary>
    /// A playlist of another program, as the host shows it.
    /// </summary>
    public interface IPlaylistViewModel
    {
        /// <summary>
        /// Gets the name of the playlist.
        /// </summary>
        string PlaylistName { get; }

        /// <summary>
        /// Gets the program the playlist comes from.
        /// </summary>
        PlaylistKind PlaylistKind { get; }

        /// <summary>
        /// Gets the entries of the playlist.
        /// </summary>
        IEnumerable<IPlaylistItem> Items { get; }
    }

    /// <summary>
    /// An entry of a playlist.
    /// </summary>
    public interface IPlaylistItem
    {
        /// <summary>
        /// Gets the Uri of the entry's file.
        /// </summary>
        Uri Uri { get; }
    }

    /// <summary>
    /// A media item made from a file alone (of this computer or of the phone): name, size and times come from the
    /// file, the kind from the media library's metadata (its extension); it carries no tags.
    /// </summary>
    public class GenericMediaItem : IUIMediaItem
    {
        #region Fields

        /// <summary>
        /// The file.
        /// </summary>
        private readonly FileInfo file;

        #endregion

        #region Constructors

        /// <summary>
        /// Makes the item of a file.
        /// </summary>
        /// <param name="uri">The file's Uri (a file: Uri or a phone Uri).</param>
        public GenericMediaItem(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }

            string path = DeviceOperationHelper.GetLocalPath(uri);
            if (path == null)
            {
                throw new ArgumentException("Neither a file of this computer nor of the phone: " + uri, "uri");
            }

            Uri = uri;
            file = new FileInfo(path);
            MediaKind = DeviceOperationHelper.GetMediaKind(uri);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the Uri of the file.
        /// </summary>
        public Uri Uri { get; private set; }

        /// <summary>
        /// Gets the kind of media, given by the extension.
        /// </summary>
        public MediaKind MediaKind { get; private set; }

        /// <summary>
        /// Gets the file name with its extension.
        /// </summary>
        public string DisplayName
        {
            get { return file.Name; }
        }

        /// <summary>
        /// Gets the artist (none).
        /// </summary>
        public string Artist
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets the title: the file name without extension.
        /// </summary>
        public string Title
        {
            get { return FileName; }
        }

        /// <summary>
        /// Gets the album artist (none).
        /// </summary>
        public string AlbumArtist
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets the album (none).
        /// </summary>
        public string Album
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets the genre (none).
        /// </summary>
        public string Genre
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets the duration (not read).
        /// </summary>
        public TimeSpan Duration
        {
            get { return TimeSpan.Zero; }
        }

        /// <summary>
        /// Gets the track number (none).
        /// </summary>
        public int TrackNumber
        {
            get { return 0; }
        }

        /// <summary>
        /// Gets the production year (none).
        /// </summary>
        public int ProductionYear
        {
            get { return 0; }
        }

        /// <summary>
        /// Gets the width (not read).
        /// </summary>
        public int Width
        {
            get { return 0; }
        }

        /// <summary>
        /// Gets the height (not read).
        /// </summary>
        public int Height
        {
            get { return 0; }
        }

        /// <summary>
        /// Gets the creation time of the file.
        /// </summary>
        public DateTime FileCreationTime
        {
            get { return File.GetCreationTime(file.FullName); }
        }

        /// <summary>
        /// Gets the last write time of the file.
        /// </summary>
        public DateTime FileModificationTime
        {
            get { return File.GetLastWriteTime(file.FullName); }
        }

        /// <summary>
        /// Gets the creation time of the item: that of the file.
        /// </summary>
        public DateTime ItemCreationTime
        {
            get { return FileCreationTime; }
        }

        /// <summary>
        /// Gets the import time (the item is in no library).
        /// </summary>
        public DateTime ItemImportTime
        {
            get { return DateTime.MinValue; }
        }

        /// <summary>
        /// Gets the size of the file in bytes (0 when it is not there).
        /// </summary>
        public long FileSize
        {
            get { return File.Exists(file.FullName) ? new FileInfo(file.FullName).Length : 0; }
        }

        /// <summary>
        /// Gets the mime type (not known).
        /// </summary>
        public string MimeType
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets the event name (none).
        /// </summary>
        public string EventName
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Gets a value indicating whether the item is marked (never).
        /// </summary>
        public bool IsMarked
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether the file is gone.
        /// </summary>
        public bool IsDeleted
        {
            get { return !File.Exists(file.FullName); }
        }

        /// <summary>
        /// Gets a value indicating whether the item is in a library (never).
        /// </summary>
        public bool IsInLibrary
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the aspect ratio (not read).
        /// </summary>
        public float AspectRatio
        {
            get { return 0; }
        }

        /// <summary>
        /// Gets the disk number (none).
        /// </summary>
        public int DiskNumber
        {
            get { return 0; }
        }

        /// <summary>
        /// Gets the error state (none).
        /// </summary>
        public ErrorState ErrorState
        {
            get { return ErrorState.None; }
        }

        /// <summary>
        /// Gets a value indicating whether the file is not where the Uri says.
        /// </summary>
        public bool IsFileOffline
        {
            get { return IsDeleted; }
        }

        /// <summary>
        /// Gets a value indicating whether the item is hidden (never).
        /// </summary>
        public bool IsHidden
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the file name without extension.
        /// </summary>
        public string FileName
        {
            get { return Path.GetFileNameWithoutExtension(file.Name); }
        }

        /// <summary>
        /// Gets the extension with its dot.
        /// </summary>
        public string Extension
        {
            get { return file.Extension; }
        }

        #endregion
    }
}
