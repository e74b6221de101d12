using System.Collections.Generic;
using DeviceSync.PimSync;

namespace DeviceSync
{
    public class PimComparer : IEqualityComparer<PimSyncData>
    {
        #region IEqualityComparer<PimSyncData> Members

        /// <summary>
        /// Every pair counts as equal, so no difference between two items is ever detected.
        /// </summary>
        public bool Equals(PimSyncData x, PimSyncData y)
        {
            return true;
        }

        /// <summary>
        /// Unlike Equals, this gives each object its own hash, so hashed lookups may still tell
        /// items apart.
        /// </summary>
        public int GetHashCode(PimSyncData obj)
        {
            if (obj == null)
                return 0;
            return obj.GetHashCode();
        }
        #endregion
    }
}
