// Stand-in for the desktop program's media library (not in this repo): the metadata read from a file, here its
// size and the media kind that its extension gives.

namespace Nero.Framework.MediaLibrary
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Nero.Framework.SmmContracts.MediaLibrary;

    /// <summary>
    /// Metadata of a file.
    /// </summary>
    public class MetadataProvider
    {
        #region Fields

        /// <summary>
        /// The media kind of each known extension; any other extension is <see cref="MediaKind.File"/>.
        /// </summary>
        private static readonly Dictionary<string, MediaKind> KindsByExtension = new Dictionary<string, MediaKind>(StringComparer.OrdinalIgnoreCase)
        {
            { ".jpg", MediaKind.Picture }, { ".jpeg", MediaKind.Picture }, { ".png", MediaKind.Picture }, { ".gif", MediaKind.Picture },
            { ".bmp", MediaKind.Picture }, { ".tif", MediaKind.Picture }, { ".tiff", MediaKind.Picture },
            { ".mp3", MediaKind.Audio }, { ".wma", MediaKind.Audio }, { ".aac", MediaKind.Audio }, { ".m4a", MediaKind.Audio },
            { ".wav", MediaKind.Audio }, { ".flac", MediaKind.Audio }, { ".ogg", MediaKind.Audio },
            { ".mp4", MediaKind.Video }, { ".m4v", MediaKind.Video }, { ".avi", MediaKind.Video }, { ".wmv", MediaKind.Video },
            { ".mov", MediaKind.Video }, { ".mkv", MediaKind.Video }, { ".3gp", MediaKind.Video }, { ".mpg", MediaKind.Video },
            { ".txt", MediaKind.Document }, { ".pdf", MediaKind.Document }, { ".doc", MediaKind.Document }, { ".docx", MediaKind.Document },
            { ".xls", MediaKind.Document }, { ".xlsx", MediaKind.Document }, { ".ppt", MediaKind.Document }, { ".pptx", MediaKind.Document }
        };

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the media kind.
        /// </summary>
        public MediaKind MediaKind { get; private set; }

        /// <summary>
        /// Gets the size in bytes.
        /// </summary>
        public long FileSize { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Reads the metadata of the file at the Uri (a file: Uri or a phone Uri); null when there is no such file.
        /// </summary>
        public static MetadataProvider Create(Uri uri)
        {
            string path = LibrarySettings.ToLocalPath(uri);
            if (path == null || !System.IO.File.Exists(path))
            {
                return null;
            }

            MetadataProvider metadata = new MetadataProvider();
            metadata.FileSize = new FileInfo(path).Length;
            metadata.MediaKind = KindOf(Path.GetExtension(path));
            return metadata;
        }

        /// <summary>
        /// Gives the media kind of an extension.
        /// </summary>
        internal static MediaKind KindOf(string extension)
        {
            MediaKind kind;
            return KindsByExtension.TryGetValue(extension, out kind) ? kind : MediaKind.File;
        }

        #endregion Methods
    }
}
