// Stand-in for the desktop program's media library (not in this repo): a media item as the program's views and
// device operations see it.

namespace Nero.MediaLibrary
{
    using System;
    using Nero.Framework.SmmContracts;
    using Nero.Framework.SmmContracts.MediaLibrary;

    /// <summary>
    /// A media item: a file with its kind and tags.
    /// </summary>
    public interface IUIMediaItem
    {
        #region Properties

        /// <summary>
        /// Gets the Uri of the file.
        /// </summary>
        Uri Uri { get; }

        /// <summary>
        /// Gets the kind of media.
        /// </summary>
        MediaKind MediaKind { get; }

        /// <summary>
        /// Gets the name to show.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Gets the artist.
        /// </summary>
        string Artist { get; }

        /// <summary>
        /// Gets the title.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Gets the album artist.
        /// </summary>
        string AlbumArtist { get; }

        /// <summary>
        /// Gets the album.
        /// </summary>
        string Album { get; }

        /// <summary>
        /// Gets the genre.
        /// </summary>
        string Genre { get; }

        /// <summary>
        /// Gets the duration of music or video.
        /// </summary>
        TimeSpan Duration { get; }

        /// <summary>
        /// Gets the track number.
        /// </summary>
        int TrackNumber { get; }

        /// <summary>
        /// Gets the production year.
        /// </summary>
        int ProductionYear { get; }

        /// <summary>
        /// Gets the width of a picture or video.
        /// </summary>
        int Width { get; }

        /// <summary>
        /// Gets the height of a picture or video.
        /// </summary>
        int Height { get; }

        /// <summary>
        /// Gets the creation time of the file.
        /// </summary>
        DateTime FileCreationTime { get; }

        /// <summary>
        /// Gets the last write time of the file.
        /// </summary>
        DateTime FileModificationTime { get; }

        /// <summary>
        /// Gets the creation time of the item.
        /// </summary>
        DateTime ItemCreationTime { get; }

        /// <summary>
        /// Gets the time the item came into the library.
        /// </summary>
        DateTime ItemImportTime { get; }

        /// <summary>
        /// Gets the size of the file in bytes.
        /// </summary>
        long FileSize { get; }

        /// <summary>
        /// Gets the mime type of the file.
        /// </summary>
        string MimeType { get; }

        /// <summary>
        /// Gets the event name of the item.
        /// </summary>
        string EventName { get; }

        /// <summary>
        /// Gets a value indicating whether the item is marked.
        /// </summary>
        bool IsMarked { get; }

        /// <summary>
        /// Gets a value indicating whether the item has been deleted from the library.
        /// </summary>
        bool IsDeleted { get; }

        /// <summary>
        /// Gets a value indicating whether the item is in the library.
        /// </summary>
        bool IsInLibrary { get; }

        /// <summary>
        /// Gets the aspect ratio.
        /// </summary>
        float AspectRatio { get; }

        /// <summary>
        /// Gets the disk number.
        /// </summary>
        int DiskNumber { get; }

        /// <summary>
        /// Gets the error state.
        /// </summary>
        ErrorState ErrorState { get; }

        /// <summary>
        /// Gets a value indicating whether the file is no longer where the Uri says.
        /// </summary>
        bool IsFileOffline { get; }

        /// <summary>
        /// Gets a value indicating whether the item is hidden.
        /// </summary>
        bool IsHidden { get; }

        /// <summary>
        /// Gets the file name without extension.
        /// </summary>
        string FileName { get; }

        /// <summary>
        /// Gets the extension with its dot.
        /// </summary>
        string Extension { get; }

        #endregion Properties
    }
}
