using System;
using System.Linq;

namespace DeviceSync.PimSync
{
    public class PimSyncData : IEquatable<PimSyncData>
    {
        #region properties

        /// <summary>
        /// id of the item in the left server
        /// </summary>
        public String LeftId { get; set; }

        /// <summary>
        /// last modified time of the item in left server
        /// </summary>
        public Int64 LeftLastModifiedTime { get; set; }

        /// <summary>
        /// Specifies whether the item is deleted on the left server
        /// </summary>
        public Boolean IsLeftDeleted { get; set; }

        /// <summary>
        /// Specifies whether the data is mapped from the left server to right server
        /// </summary>
        public Boolean IsLeftToRight { get; set; }

        /// <summary>
        /// id of the version object of  the left server
        /// </summary>
        public String VersionLeftId { get; set; }

        /// <summary>
        /// id of the version object of the right server
        /// </summary>
        public String VersionRightId { get; set; }

        /// <summary>
        /// version number of read by the left server
        /// </summary>
        public Int64 LeftVersionR { get; set; }

        /// <summary>
        /// version number of written by the right server
        /// </summary>
        public Int64 RightVersionW { get; set; }

        /// <summary>
        /// verion number of written by the left server
        /// </summary>
        public Int64 LeftVersionW { get; set; }

        /// <summary>
        /// version number of read by the right server
        /// </summary>
        public Int64 RightVersionR { get; set; }

        /// <summary>
        /// id of the item in the right server
        /// </summary>
        public String RightId { get; set; }

        /// <summary>
        /// last modified time of the item in right server
        /// </summary>
        public Int64 RightLastModifiedTime { get; set; }

        /// <summary>
        /// Specifies whether the item is deleted on the right server
        /// </summary>
        public Boolean IsRightDeleted { get; set; }
        #endregion Properties

        #region Methods

        public bool Equals(PimSyncData other)
        {
            if (Object.ReferenceEquals(other, null))
            {
                return false;
            }

            if (Object.ReferenceEquals(this, other))
            {
                return true;
            }

            // Both ids must agree; a null id counts as empty, as in the hash.
            return (LeftId ?? String.Empty) == (other.LeftId ?? String.Empty)
                && (RightId ?? String.Empty) == (other.RightId ?? String.Empty);
        }

        public override int GetHashCode()
        {
            var hashLeftId = String.IsNullOrEmpty(LeftId) ? 0 : LeftId.GetHashCode();
            var hashRightId = String.IsNullOrEmpty(RightId) ? 0 : RightId.GetHashCode();

            // Example: an item with equal left and right ids hashes to 0, since XOR of equal
            // values cancels.
            return hashLeftId ^ hashRightId;
        }
        #endregion Methods
    }
}
