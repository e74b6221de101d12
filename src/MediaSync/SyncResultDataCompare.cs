namespace DeviceSync.MediaSync
{
    using System.Collections.Generic;
    using DeviceSync.SyncImpl;
    using SyncLibrary;
    using SyncLibrary.Framework;

    /// <summary>
    /// Compare the sync compare result data based on the file name and file type.
    /// </summary>
    public class SyncResultDataCompare : IEqualityComparer<SyncCompareResultData<SyncOperatingMediaItem>>
    {
        #region IEqualityComparer<SyncCompareResultData<SyncOperatingMediaItem>> Members

        /// <summary>
        /// Returns a value indicating whether the two instances of type T are equal.
        /// </summary>
        /// <param name="x">The first instance of type T of object to compare.</param>
        /// <param name="y">The second instance of type T of object to compare.</param>
        /// <returns>
        /// True if the specified objects are equal; otherwise, False.
        /// </returns>
        public bool Equals(SyncLibrary.Framework.SyncCompareResultData<SyncImpl.SyncOperatingMediaItem> x, SyncLibrary.Framework.SyncCompareResultData<SyncImpl.SyncOperatingMediaItem> y)
        {
            if (object.ReferenceEquals(x, y))
            {
                return true;
            }

            if (object.ReferenceEquals(x, null) || object.ReferenceEquals(y, null))
            {
                return false;
            }

            // Matching items must have opposite statuses: the same file with different ItemStatus
            // counts as equal, while the same status counts as different.
            return x.Data.FileName == y.Data.FileName &&
                   x.Data.MediaKind == y.Data.MediaKind &&
                   x.Data.Extension == y.Data.Extension &&
                   x.ItemStatus != y.ItemStatus;
        }

        /// <summary>
        /// The hashing function
        /// </summary>
        /// <param name="obj">An instance or type T, for which to compute the hash value.</param>
        /// <returns>
        /// The hashing code value.
        /// </returns>
        public int GetHashCode(SyncLibrary.Framework.SyncCompareResultData<SyncImpl.SyncOperatingMediaItem> obj)
        {
            if (object.ReferenceEquals(obj, null))
            {
                return 0;
            }

            // Throws if Data or its FileName, MediaKind or Extension is null.
            int fileNameHash = obj.Data.FileName.GetHashCode();
            int mediaKindHash = obj.Data.MediaKind.GetHashCode();
            int extensionTypeHash = obj.Data.Extension.GetHashCode();

            // The status stays out of the hash: Equals pairs items whose statuses differ, so
            // equal items must hash alike.
            return fileNameHash ^ mediaKindHash ^ extensionTypeHash;
        }

        #endregion
    }
}
