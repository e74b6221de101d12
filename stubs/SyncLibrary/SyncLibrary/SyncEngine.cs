// Stand-in for the sync engine of the desktop program's sync library (not in this repo): holds the
// engine data list of one run; the repo's SyncEngineExtensions runs the executors over it.
using System.Collections.Generic;
using System.Linq;
using SyncLibrary.Framework;

namespace SyncLibrary
{
    /// <summary>
    /// One sync run over a list of engine data, one per category.
    /// </summary>
    public class SyncEngine
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncEngine"/> class.
        /// </summary>
        /// <param name="syncEngineDataList">The engine data of the run.</param>
        public SyncEngine(IList<SyncEngineData> syncEngineDataList)
        {
            SyncEngineDataList = syncEngineDataList;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the engine data of the run.
        /// </summary>
        public IList<SyncEngineData> SyncEngineDataList { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Tells whether a run over the list can start: the list and each of its entries are set,
        /// and a service locator is there to give the factories.
        /// </summary>
        /// <param name="syncEngineDataList">The engine data of the run.</param>
        /// <returns>True when the run can start.</returns>
        public static bool IsValid(IList<SyncEngineData> syncEngineDataList)
        {
            return syncEngineDataList != null
                && syncEngineDataList.All(data => data != null)
                && SyncEngineHelper.Instance.ServiceLocator != null;
        }

        #endregion Methods
    }
}
