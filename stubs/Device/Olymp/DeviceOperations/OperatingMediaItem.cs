// Stand-in for the desktop program's device operation layer (not in this repo): the item a device task works on,
// made from a media item, with the result of its work.
using System;
using System.Security.Cryptography;
using System.Text;
using Nero.DeviceManagerLibrary;
using Nero.Framework.SmmContracts.MediaLibrary;
using Nero.MediaLibrary;

namespace Olymp.DeviceOperations
{
    /// <summary>
    /// An item a device task works on.
    /// </summary>
    public interface IOperatingMediaItem
    {
        /// <summary>
        /// Gets the media item the operating item was made from.
        /// </summary>
        IUIMediaItem MediaItem { get; }

        /// <summary>
        /// Gets the Uri of the file.
        /// </summary>
        Uri Uri { get; }

        /// <summary>
        /// Gets the file name without extension.
        /// </summary>
        string FileName { get; }

        /// <summary>
        /// Gets the extension with its dot.
        /// </summary>
        string Extension { get; }

        /// <summary>
        /// Gets the size of the file in bytes.
        /// </summary>
        long FileSize { get; }

        /// <summary>
        /// Gets the kind of media.
        /// </summary>
        MediaKind MediaKind { get; }

        /// <summary>
        /// Gets the id of the file's version (a hash of its size and last write time).
        /// </summary>
        string FileId { get; }

        /// <summary>
        /// Gets the device the file is on (null for a file of this computer).
        /// </summary>
        DeviceItem Device { get; }

        /// <summary>
        /// Gets or sets the result of the work on the item.
        /// </summary>
        ItemResult Result { get; set; }

        /// <summary>
        /// Gets a value indicating whether the work on the item succeeded.
        /// </summary>
        bool IsSuccess { get; }

        /// <summary>
        /// Gets or sets the file the work produced.
        /// </summary>
        Uri ResultFile { get; set; }

        /// <summary>
        /// Gets or sets the existing file the item was skipped for.
        /// </summary>
        Uri SkippedFile { get; set; }

        /// <summary>
        /// Gets or sets the result of transcoding the item.
        /// </summary>
        ItemResult TranscodingResult { get; set; }
    }

    /// <summary>
    /// An item a device task works on, made from a media item. File name, extension, size and time are read
    /// through the media item.
    /// </summary>
    public class OperatingMediaItem : IOperatingMediaItem
    {
        #region Constructors

        /// <summary>
        /// Makes an operating item from a media item.
        /// </summary>
        /// <param name="item">The media item.</param>
        public OperatingMediaItem(IUIMediaItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            MediaItem = item;
            MediaKind = item.MediaKind;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the media item the operating item was made from.
        /// </summary>
        public IUIMediaItem MediaItem { get; private set; }

        /// <summary>
        /// Gets the Uri of the file.
        /// </summary>
        public Uri Uri
        {
            get { return MediaItem.Uri; }
        }

        /// <summary>
        /// Gets the file name without extension.
        /// </summary>
        public string FileName
        {
            get { return MediaItem.FileName; }
        }

        /// <summary>
        /// Gets the extension with its dot.
        /// </summary>
        public string Extension
        {
            get { return MediaItem.Extension; }
        }

        /// <summary>
        /// Gets the size of the file in bytes.
        /// </summary>
        public long FileSize
        {
            get { return MediaItem.FileSize; }
        }

        /// <summary>
        /// Gets the last write time of the file.
        /// </summary>
        public DateTime FileModificationTime
        {
            get { return MediaItem.FileModificationTime; }
        }

        /// <summary>
        /// Gets the kind of media.
        /// </summary>
        public MediaKind MediaKind { get; private set; }

        /// <summary>
        /// Gets the id of the file's version: a hash of the size and the last write time that the media item
        /// gives, so that an item made from a sync record tells whether the file has changed since.
        /// </summary>
        public string FileId
        {
            get
            {
                using (MD5 md5 = MD5.Create())
                {
                    byte[] version = Encoding.UTF8.GetBytes(FileSize + "|" + FileModificationTime.ToUniversalTime().Ticks);
                    return BitConverter.ToString(md5.ComputeHash(version)).Replace("-", string.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the device the file is on (null for a file of this computer).
        /// </summary>
        public DeviceItem Device { get; set; }

        /// <summary>
        /// Gets or sets the key of the source drive (0: this computer).
        /// </summary>
        public long FKSource { get; set; }

        /// <summary>
        /// Gets or sets the key of the target drive (0: this computer).
        /// </summary>
        public long FKTarget { get; set; }

        /// <summary>
        /// Gets or sets the key of the file in its library.
        /// </summary>
        public long FKFile { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the item stands for a deleted file.
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Gets or sets the result of the work on the item.
        /// </summary>
        public ItemResult Result { get; set; }

        /// <summary>
        /// Gets a value indicating whether the work on the item succeeded.
        /// </summary>
        public bool IsSuccess
        {
            get { return Result == ItemResult.Success || Result == ItemResult.SuccessAlreadyExist; }
        }

        /// <summary>
        /// Gets or sets the file the work produced.
        /// </summary>
        public Uri ResultFile { get; set; }

        /// <summary>
        /// Gets or sets the existing file the item was skipped for.
        /// </summary>
        public Uri SkippedFile { get; set; }

        /// <summary>
        /// Gets or sets the result of transcoding the item.
        /// </summary>
        public ItemResult TranscodingResult { get; set; }

        /// <summary>
        /// Gets or sets how the file is to be transcoded for the device.
        /// </summary>
        public TranscoderInfo TranscoderInfo { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the kind of media again.
        /// </summary>
        /// <param name="fromFile">True: the kind is read from the file (its extension); false: taken from the media item.</param>
        public void UpdateMediaKind(bool fromFile)
        {
            MediaKind = fromFile ? DeviceOperationHelper.GetMediaKind(Uri) : MediaItem.MediaKind;
        }

        #endregion
    }

    /// <summary>
    /// How a file is to be transcoded for a device. No profile means the device takes the file as it is.
    /// </summary>
    public class TranscoderInfo
    {
        /// <summary>
        /// Gets or sets the name of the transcoding profile (null: no transcoding).
        /// </summary>
        public string TranscoderProfile { get; set; }

        /// <summary>
        /// Gets or sets the extension of the source file.
        /// </summary>
        public string SourceFileExtension { get; set; }

        /// <summary>
        /// Gets or sets the extension of the file on the device.
        /// </summary>
        public string DestinationFileExtension { get; set; }
    }
}
