using System.Collections.Generic;
using DeviceSync.PimSync;

namespace DeviceSync
{
    public class PimComparer : IEqualityComparer<PimSyncData>
    {
        #region IEqualityComparer<PimSyncData> Members

        /// <summary>
        /// Two items are equal when PimSyncData.Equals says so; two nulls are equal.
        /// </summary>
        public bool Equals(PimSyncData x, PimSyncData y)
        {
            return EqualityComparer<PimSyncData>.Default.Equals(x, y);
        }

        /// <summary>
        /// The hash that PimSyncData itself gives.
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
