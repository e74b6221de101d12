// Stand-in for the desktop program's media library (not in this repo): a file entity of a library. Changes made
// to an attached file are remembered until the library saves; then their names are in ChangedProperties.

namespace Nero.Framework.MediaLibrary
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Nero.Framework.SmmContracts.MediaLibrary;

    /// <summary>
    /// A media file known to a library.
    /// </summary>
    public class File
    {
        #region Fields

        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        private readonly HashSet<string> changes = new HashSet<string>();

        private Folder folder;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the primary key, derived from the folder and the file name.
        /// </summary>
        public long PKFile { get; internal set; }

        /// <summary>
        /// Gets the key of the folder.
        /// </summary>
        public long FKFolder
        {
            get { return Get<long>(); }
            private set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the folder.
        /// </summary>
        public Folder Folder
        {
            get
            {
                return folder;
            }

            set
            {
                folder = value;
                FKFolder = value.PKFolder;
            }
        }

        /// <summary>
        /// Gets or sets the file name without extension.
        /// </summary>
        public string FileName
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the extension with its dot.
        /// </summary>
        public string Extension
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the size in bytes.
        /// </summary>
        public long FileSize
        {
            get { return Get<long>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the last write time (UTC).
        /// </summary>
        public DateTime FileModificationTime
        {
            get { return Get<DateTime>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the creation time of the file (UTC).
        /// </summary>
        public DateTime FileCreationTime
        {
            get { return Get<DateTime>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the creation time of the item (from its tags; null when unknown).
        /// </summary>
        public DateTime? ItemCreationTime
        {
            get { return Get<DateTime?>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the time the file came into the library.
        /// </summary>
        public DateTime RecordAddedTime
        {
            get { return Get<DateTime>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the name of the media kind ("Picture", "Audio", "Video", "Document").
        /// </summary>
        public string MediaKindString
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets the media kind named by <see cref="MediaKindString"/>.
        /// </summary>
        public MediaKind MediaKind
        {
            get
            {
                MediaKind kind;
                return Enum.TryParse(MediaKindString, true, out kind) ? kind : MediaKind.InvalidKind;
            }
        }

        /// <summary>
        /// Gets or sets the localized name of the file's folder.
        /// </summary>
        public string LocalizedFolderName
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the artist.
        /// </summary>
        public string Artist
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the album artist.
        /// </summary>
        public string AlbumArtist
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the album.
        /// </summary>
        public string Album
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the genre.
        /// </summary>
        public string Genre
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the event name.
        /// </summary>
        public string EventName
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the track number.
        /// </summary>
        public int? TrackNumber
        {
            get { return Get<int?>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the production year.
        /// </summary>
        public int? ProductionYear
        {
            get { return Get<int?>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        public int? Width
        {
            get { return Get<int?>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        public int? Height
        {
            get { return Get<int?>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the disk number.
        /// </summary>
        public int? DiskNumber
        {
            get { return Get<int?>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the aspect ratio.
        /// </summary>
        public float AspectRatio
        {
            get { return Get<float>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the file is a favourite.
        /// </summary>
        public bool? IsFavorite
        {
            get { return Get<bool?>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the file is hidden.
        /// </summary>
        public bool? IsHidden
        {
            get { return Get<bool?>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the file is gone from its place.
        /// </summary>
        public bool IsDeleted
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the thumbnail state.
        /// </summary>
        public ThumbnailState ThumbnailState
        {
            get { return Get<ThumbnailState>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets a value indicating whether the file needs a thumbnail made for it (videos).
        /// </summary>
        public bool NeedsExplicitThumbnail
        {
            get { return MediaKind == MediaKind.Video; }
        }

        /// <summary>
        /// Gets or sets the hash of the file on the device it was imported from.
        /// </summary>
        public string HashValueAtImport
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the Guid of the file's content.
        /// </summary>
        public Guid Guid
        {
            get { return Get<Guid>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets or sets the error state (a <see cref="DatabaseFileErrorState"/>).
        /// </summary>
        public int ErrorState
        {
            get { return Get<int>(); }
            set { Set(value); }
        }

        /// <summary>
        /// Gets the Uri: the file path on a PC drive, the escaped drive-relative Uri on the phone.
        /// </summary>
        public Uri Uri
        {
            get
            {
                Drive drive = Folder.Drive;
                string name = drive.IsDevice ? Uri.EscapeDataString(FileName + Extension) : FileName + Extension;
                return new Uri(drive.DriveName + Folder.FolderName + name);
            }
        }

        /// <summary>
        /// Gets the entities the file is attached to (null when detached).
        /// </summary>
        public Entities Context { get; internal set; }

        /// <summary>
        /// Gets the names of the properties changed by the last save (null when the save added the file).
        /// </summary>
        public IEnumerable<string> ChangedProperties { get; private set; }

        /// <summary>
        /// Gets the path of the file on this machine (null when its drive stands for no folder here).
        /// </summary>
        internal string LocalPath
        {
            get
            {
                Drive drive = Folder.Drive;
                if (drive.LocalRoot == null)
                {
                    return null;
                }

                string folderName = drive.IsDevice ? Uri.UnescapeDataString(Folder.FolderName).Replace('/', Path.DirectorySeparatorChar) : Folder.FolderName;
                return drive.LocalRoot + folderName + FileName + Extension;
            }
        }

        /// <summary>
        /// Gets a value indicating whether properties changed since the last save.
        /// </summary>
        internal bool HasChanges
        {
            get { return changes.Count > 0; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Creates a detached file.
        /// </summary>
        public static File CreateFile(long pkFile, long fkFolder, string fileName, string extension, long fileSize, DateTime fileModificationTime, DateTime fileCreationTime, string mediaKindString, string localizedFolderName, Guid guid, DateTime recordAddedTime)
        {
            File file = new File();
            file.PKFile = pkFile;
            file.FKFolder = fkFolder;
            file.FileName = fileName;
            file.Extension = extension;
            file.FileSize = fileSize;
            file.FileModificationTime = fileModificationTime;
            file.FileCreationTime = fileCreationTime;
            file.MediaKindString = mediaKindString;
            file.LocalizedFolderName = localizedFolderName;
            file.Guid = guid;
            file.RecordAddedTime = recordAddedTime;
            file.IsFavorite = false;
            file.IsHidden = false;
            return file;
        }

        /// <summary>
        /// Gives the file with the key (also a deleted one; null when none).
        /// </summary>
        public static File GetFile(Entities entities, long pkFile)
        {
            return entities.FindFile(pkFile);
        }

        /// <summary>
        /// Takes the size and media kind from the metadata.
        /// </summary>
        public void UpdateMetadataFrom(MetadataProvider metadata)
        {
            FileSize = metadata.FileSize;
            MediaKindString = metadata.MediaKind.ToString();
        }

        /// <summary>
        /// Gives the key of the file with the name (and extension) in the folder.
        /// </summary>
        internal static long KeyOf(long pkFolder, string fileNameWithExtension)
        {
            return LibrarySettings.KeyOf("file|" + pkFolder + "|" + fileNameWithExtension);
        }

        /// <summary>
        /// Ends the changes of a save: their names go to ChangedProperties (null when the file was added).
        /// </summary>
        internal void AcceptChanges(bool wasAdded)
        {
            ChangedProperties = wasAdded ? null : changes.ToArray();
            changes.Clear();
        }

        private T Get<T>([CallerMemberName] string name = null)
        {
            object value;
            lock (values)
            {
                return values.TryGetValue(name, out value) ? (T)value : default(T);
            }
        }

        private void Set<T>(T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(Get<T>(name), value))
            {
                return;
            }

            lock (values)
            {
                values[name] = value;
                if (Context != null)
                {
                    changes.Add(name);
                }
            }
        }

        #endregion Methods
    }
}
