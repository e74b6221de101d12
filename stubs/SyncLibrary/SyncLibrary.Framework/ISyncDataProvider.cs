// Stand-in for the sync engine of the desktop program's sync library (not in this repo): the source of the items on
// one side of a sync.
using System.Collections.Generic;

namespace SyncLibrary.Framework
{
    /// <summary>
    /// Gives the items of one side.
    /// </summary>
    public interface ISyncDataProvider
    {
        /// <summary>
        /// Prepares the provider for the given engine data.
        /// </summary>
        void PerformInit(SyncEngineData engineData);

        /// <summary>
        /// Gets the items of this side.
        /// </summary>
        IEnumerable<T> GetData<T>();

        /// <summary>
        /// Frees what the provider holds.
        /// </summary>
        void PerformCleanup();
    }
}
