// Stand-in for the sync engine of the desktop program's sync library (not in this repo): the provider of a side that
// has no items.
using System.Collections.Generic;
using System.Linq;

namespace SyncLibrary.Framework
{
    /// <summary>
    /// A side with no items.
    /// </summary>
    public class NullSyncDataProvider : ISyncDataProvider
    {
        /// <summary>
        /// Does nothing.
        /// </summary>
        public void PerformInit(SyncEngineData engineData)
        {
        }

        /// <summary>
        /// Gets no items.
        /// </summary>
        public IEnumerable<T> GetData<T>()
        {
            return Enumerable.Empty<T>();
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public void PerformCleanup()
        {
        }
    }
}
