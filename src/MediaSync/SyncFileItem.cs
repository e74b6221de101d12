using System;
using System.Windows.Media;
using Nero.Framework.MediaLibrary;
using Nero.MediaLibrary.SmmComponents;
using Nero.Framework.SmmContracts;
using Nero.Framework.SmmBasics;
using Nero.MediaLibrary;
using Nero.Framework.SmmContracts.MediaLibrary;
using System.IO;
using System.Diagnostics;
using File = Nero.Framework.MediaLibrary.File;

namespace DeviceSync.MediaSync
{
    /// <summary>
    /// Represent a file item that is left in the library, and correspond to an syncfileitem
    /// of the right. They must be pared together in order to be identified.
    /// </summary>
    public class SyncFileItem : IUIMediaItem
    {
        #region Constructors
        /// <summary>
        /// Builds the item from a Left row. The row's FKList, target location and stored file
        /// details are kept, and tag fields such as Artist or Title stay null.
        /// </summary>
        public SyncFileItem(Left left)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            FKSource = left.FKSourceDrive;
            FKTarget = left.FKTargetDrive;
            FKFile = left.FKFile;
            FKList = left.FKList;
            FileName = left.FileName;
            FileModificationTime = left.LastModify;
            FileSize = left.FileSize;
            TargetLocation = left.TargetFileLocation;
            Extension = left.Extension;

            // Parsing ignores case. A string that names no MediaKind member throws
            // ArgumentException, and an empty string leaves MediaKind at its default.
            if (!string.IsNullOrEmpty(left.MediaKindString))
            {
                MediaKind = (MediaKind)Enum.Parse(typeof(MediaKind), left.MediaKindString, true);
            }

            // The name and extension are joined before combining, so FileLocation must be a rooted
            // path for new Uri to accept it. A relative result throws UriFormatException.
            var uriString = Path.Combine(left.FileLocation, FileName + Extension);
            Uri = new Uri(uriString);
        }

        /// <summary>
        /// Mirrors the Left constructor so that both sides of a pair carry the same keys and can be
        /// matched on them.
        /// </summary>
        public SyncFileItem(Right right)
        {
            if (right == null)
            {
                throw new ArgumentNullException("right");
            }

            FKSource = right.FKSourceDrive;
            FKTarget = right.FKTargetDrive;
            FKFile = right.FKFile;
            FKList = right.FKList;
            FileName = right.FileName;

            FileModificationTime = right.LastModify;
            FileSize = right.FileSize;
            TargetLocation = right.TargetFileLocation;
            Extension = right.Extension;

            if (!string.IsNullOrEmpty(right.MediaKindString))
            {
                MediaKind = (MediaKind)Enum.Parse(typeof(MediaKind), right.MediaKindString, true);
            }

            var uriString = Path.Combine(right.FileLocation, FileName + Extension);
            Uri = new Uri(uriString);
        }

        public SyncFileItem(IUIMediaItem item, long fileId)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // This item has no source or target drive and no list yet. Here -1 marks a key that is
            // not set, and FKList can be assigned later.
            FKSource = -1;
            FKTarget = -1;
            FKFile = fileId;
            FKList = -1;
            InitSyncFileItem(item);
        }

        /// <summary>
        /// Source and target ids come from the caller. The file id is the library record's primary
        /// key.
        /// </summary>
        public SyncFileItem(File file, long sourceId, long targetId)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }

            FKSource = sourceId;
            FKTarget = targetId;
            FKFile = file.PKFile;

            // InitSyncFileItem sets IsDeleted from the same file again, so this assignment has no
            // extra effect.
            IsDeleted = file.IsDeleted;
            FKList = -1;
            InitSyncFileItem(file);
        }

        /// <summary>
        /// Nullable library fields fall back to 0 or false here. A value that is zero or false
        /// therefore looks the same as one that was never stored.
        /// </summary>
        private void InitSyncFileItem(File file)
        {
            Uri = file.Uri;
            MediaKind = file.MediaKind;
            Artist = file.Artist;
            Title = file.Title;
            AlbumArtist = file.AlbumArtist;
            Title = file.Title;
            Album = file.Album;
            Genre = file.Genre;
            TrackNumber = file.TrackNumber ?? 0;
            ProductionYear = file.ProductionYear ?? 0;
            Width = file.Width ?? 0;
            Height = file.Height ?? 0;

            FileCreationTime = file.FileCreationTime;
            FileModificationTime = file.FileModificationTime;
            // When the file has no item creation time, its file creation time is used instead.
            ItemCreationTime = file.ItemCreationTime ?? file.FileCreationTime;
            ItemImportTime = file.RecordAddedTime;
            FileSize = file.FileSize;

            EventName = file.EventName;

            IsMarked = file.IsFavorite ?? false;
            IsDeleted = file.IsDeleted;

            AspectRatio = file.AspectRatio;
            DiskNumber = file.DiskNumber ?? 0;

            IsHidden = file.IsHidden ?? false;

            FileName = file.FileName;
            Extension = file.Extension;
        }

        /// <summary>
        /// Copies the interface values as they are, with no null fallback. DisplayName, Duration,
        /// MimeType and ErrorState are set only on this path.
        /// </summary>
        private void InitSyncFileItem(IUIMediaItem item)
        {
            Uri = item.Uri;
            MediaKind = item.MediaKind;
            DisplayName = item.DisplayName;
            Artist = item.Artist;
            Title = item.Title;
            AlbumArtist = item.AlbumArtist;
            Title = item.Title;
            Album = item.Album;
            Genre = item.Genre;
            Duration = item.Duration;
            TrackNumber = item.TrackNumber;
            ProductionYear = item.ProductionYear;
            Width = item.Width;
            Height = item.Height;

            FileCreationTime = item.FileCreationTime;
            FileModificationTime = item.FileModificationTime;
            ItemCreationTime = item.ItemCreationTime;
            ItemImportTime = item.ItemImportTime;
            FileSize = item.FileSize;
            MimeType = item.MimeType;
            EventName = item.EventName;

            IsMarked = item.IsMarked;
            IsDeleted = item.IsDeleted;

            IsInLibrary = item.IsInLibrary;
            AspectRatio = item.AspectRatio;
            DiskNumber = item.DiskNumber;

            ErrorState = item.ErrorState;
            IsFileOffline = item.IsFileOffline;
            IsHidden = item.IsHidden;

            FileName = item.FileName;
            Extension = item.Extension;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Pairing keys that identify which drives, file and list this item belongs to.
        /// </summary>
        public long FKSource { get; private set; }
        public long FKTarget { get; private set; }
        public long FKFile { get; private set; }
        /// <summary>
        /// The only key with a public setter, so a list can be assigned after the item has been
        /// built.
        /// </summary>
        public long FKList { get; set; }
        public string TargetLocation { get; private set; }

        #region IMediaItem
        public string DisplayName { get; set; }

        public string Artist { get; set; }

        public string AlbumArtist { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Get the Name of the album that is associated with this media item
        /// </summary>
        public string Album { get; set; }

        /// <summary>
        /// Get the Name of genre that is associated with this media item
        /// </summary>
        public string Genre { get; set; }

        /// <summary>
        /// Get the Duration if this media item is a piece of video or music.
        /// This property has no meaning if the item is not video or music.
        /// </summary>
        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Get the TrackNumber if this media item is a piece of video or music.
        /// This property has no meaning if the item is not video or music.
        /// </summary>
        public int TrackNumber { get; set; }

        /// <summary>
        /// Get the ProductionYear if this media item is a piece of video or music.
        /// This property has no meaning if the item is not video or music.
        /// </summary>
        public int ProductionYear { get; set; }

        /// <summary>
        /// Get the Width if this media item is a piece of image or video
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Get the Height if this media item is a piece of image or video.
        /// This property has no meaning if the item is not image or video.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Get the Created time of a file that this media item associates with.
        /// </summary>
        public DateTime FileCreationTime { get; set; }

        /// <summary>
        /// Get the Last modified time of a file that this media item associates with.
        /// </summary>
        public DateTime FileModificationTime { get; set; }

        /// <summary>
        /// Get the Created time of a media item in MediaHub 
        /// </summary>
        public DateTime ItemCreationTime { get; set; }

        /// <summary>
        /// Gets the import time of a media item in MediaHub
        /// </summary>
        public DateTime ItemImportTime { get; set; }

        /// <summary>
        /// Gets a nullable boolean value that specifies if the media item is protected.
        /// A sync file item always returns null.
        /// </summary>
        public bool? IsProtectedContent
        {
            // A sync item carries no protection information.
            get { return null; }
        }

        /// <summary>
        /// This is a method to get the thumbnail (scaled to keep aspect ratio)
        /// which is used for small display, like list item cell
        /// </summary>
        public ImageSource Thumbnail
        {
            get { return null; }
        }

        /// <summary>
        /// This is a method to get the thumbnail (scaled to keep aspect ratio)
        /// which is used for small display, like list item cell
        /// </summary>
        public ImageSource SmallThumbnail
        {
            get { return null; }
        }

        /// <summary>
        /// This is a method to get the thumbnail 
        /// which responds to the file
        /// </summary>
        public ImageSource RealThumbnail
        {
            get { return null; }
        }

        /// <summary>
        /// This is a method to get the thumbnail (stretched to max size)
        /// which is used for big display, like detail image
        /// </summary>
        public ImageSource DefaultThumbnail
        {
            get { return null; }
        }

        /// <summary>
        /// This is a method to get the thumbnail (scaled with max size)
        /// which is used for display, like detail image
        /// respect aspect ratio but not stretched to max size
        /// </summary>
        public ImageSource AutoSizeThumbnail
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the size of the file used by this media item
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        /// Gets the MimeType that the file uses
        /// </summary>
        public string MimeType { get; set; }

        /// <summary>
        /// Gets the EventName that this media item can be associated to
        /// </summary>
        public string EventName { get; set; }

        /// <summary>
        /// Gets a value indicating whether this item is marked
        /// </summary>
        public bool IsMarked { get; set; }

        /// <summary>
        /// Gets a value indicating whether this MediaItem has been deleted from the MediaLibrary
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Gets a value indicating whether this MediaItem is in the MediaLibrary
        /// </summary>
        public bool IsInLibrary { get; set; }

        /// <summary>
        /// Gets a value of aspect ratio
        /// </summary>
        public float AspectRatio { get; set; }

        /// <summary>
        /// Gets a value of volume disk number that a file belong to
        /// </summary>
        public int DiskNumber { get; set; }

        /// <summary>
        /// Gets a value of hide state for this media item
        /// </summary>
        public bool IsHidden { get; set; }

        /// <summary>
        /// Gets a value indicating the media item breaks library out of the normal model.
        /// </summary>
        public ErrorState ErrorState { get; set; }

        /// <summary>
        /// Gets a value indicating whether the associated file may no longer be located on disk 
        /// under the Uri indicated by the MediaItem.
        /// </summary>
        public bool IsFileOffline { get; set; }

        /// <summary>
        /// Get the Name of the file that is associated with this media item
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Get the Extension of the file that is associated with this media item
        /// </summary>
        public string Extension { get; set; }
        #endregion IMediaItem


        #region UI only properties

        /// <summary>
        /// Sync items are read-only snapshots, so every UI mutation hook throws
        /// NotSupportedException. Callers must not route edits to them.
        /// </summary>
        public void SetIsMarked(bool value)
        {
            throw new NotSupportedException();
        }

        public void SetIsHidden(bool value)
        {
            throw new NotSupportedException();
        }

        public void SetPostProcessingRotation(int value)
        {
            throw new NotSupportedException();
        }

        public void SetErrorState(ErrorState value)
        {
            throw new NotSupportedException();
        }

        public void SourceUpdating()
        {
            throw new NotSupportedException();
        }

        public void SourceUpdated(SourceUpdatedOptions options)
        {
            throw new NotSupportedException();
        }
        #endregion UI only properties
        #endregion Properties

        #region IUIMediaItems

        #region UI only properties

        /// <summary>
        /// Get the Tag
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Get the PostProcessingRotation
        /// </summary>
        public int PostProcessingRotation
        {
            get { return 0; }
        }

        #endregion UI only properties

        #region IMediaItemBase

        /// <summary>
        /// Returns the ObjectId of the media item.
        /// </summary>
        private MediaObjectId objectId;
        /// <summary>
        /// Resolved lazily and cached. Setting Uri clears the cache so the next read resolves
        /// again.
        /// </summary>
        public MediaObjectId ObjectId
        {
            get
            {
                if (objectId == null)
                {
                    // Only COM and IO failures are swallowed. Those leave objectId null, so the
                    // lookup is tried again on the next read.
                    try
                    {
                        objectId = PathMapper.GetObjectId(new MediaPath(this.Uri, false));
                    }   // Log if any file operation/io exception.
                    catch (Exception ex)
                    {
                        if (!Nero.Library.Extensions.ExceptionExtensions.IsSmmComException(ex) && !Nero.Framework.Toolkit.ExceptionExtensions.IsIORelatedException(ex))
                        {
                            // Any other exception type is passed on to the caller unchanged.
                            throw;
                        }

                        // Trace.Fail shows an assertion dialog in debug listeners before the
                        // getter returns null.
                        Trace.Fail("Failed to get ObjectId:" + ex.Message);
                    }
                }

                return objectId;
            }
            private set
            {
                objectId = value;
            }
        }

        /// <summary>
        /// Get the Rating
        /// </summary>
        public int Rating
        {
            get { return 0; }
        }

        #endregion IMediaItemBase

        private Uri uri;

        public Uri Uri
        {
            get
            {
                return uri;
            }
            // Clearing objectId keeps it tied to the current Uri.
            private set
            {
                objectId = null;
                uri = value;
            }
        }

        #endregion IUIMediaItems

        #region IMediaItem
        public MediaKind MediaKind { get; set; }
        #endregion IMediaItem
    }
}
