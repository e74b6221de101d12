namespace DeviceSync.MediaSync
{
    using System.Collections.Generic;
    using DeviceSync.SyncImpl;
    using SyncLibrary;

    /// <summary>
    /// Compare the sync file data(SyncOperatingMediaItem) based on the file primary key.
    /// </summary>
    public class SyncFileCompare : IEqualityComparer<SyncOperatingMediaItem>
    {
        /// <summary>
        /// Returns a value indicating whether the two instances of type T are equal.
        /// </summary>
        /// <param name="x">The first instance of type T of object to compare.</param>
        /// <param name="y">The second instance of type T of object to compare.</param>
        /// <returns>
        /// True if the specified objects are equal; otherwise, False.
        /// </returns>
        public bool Equals(SyncOperatingMediaItem x, SyncOperatingMediaItem y)
        {
            // Identity is the combination of the file, source, target and list keys; two null
            // items count as equal.
            if (object.ReferenceEquals(x, y))
            {
                return true;
            }

            if (object.ReferenceEquals(x, null) || object.ReferenceEquals(y, null))
            {
                return false;
            }

            return x.FKFile == y.FKFile &&
                   x.FKSource == y.FKSource &&
                   x.FKTarget == y.FKTarget &&
                   x.FKList == y.FKList;
        }

        /// <summary>
        /// The hashing function
        /// </summary>
        /// <param name="obj">An instance or type T, for which to compute the hash value.</param>
        /// <returns>
        /// The hashing code value.
        /// </returns>
        public int GetHashCode(SyncOperatingMediaItem obj)
        {
            if (object.ReferenceEquals(obj, null))
            {
                return 0;
            }

            int hashFileId = obj.FKFile.GetHashCode();
            int hashSourceId = obj.FKSource.GetHashCode();
            int hashTargetId = obj.FKTarget.GetHashCode();
            int hashListId = obj.FKList.GetHashCode();

            // XOR lets equal keys cancel out, for example FKFile 5 with FKSource 5 gives 0, so
            // collisions are more likely, though equality is still correct.
            return hashFileId ^ hashSourceId ^ hashTargetId ^ hashListId;
        }
    }
}
