// Stand-in for the sync engine of the desktop program's sync library (not in this repo): the steps of syncing one
// engine data, which the repo's SyncEngineExtensions runs in order.
namespace SyncLibrary.Framework
{
    /// <summary>
    /// Syncs one engine data, step by step.
    /// </summary>
    public abstract class SyncExecutor
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncExecutor"/> class.
        /// </summary>
        protected SyncExecutor()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncExecutor"/> class.
        /// </summary>
        /// <param name="engineData">The engine data to sync.</param>
        protected SyncExecutor(SyncEngineData engineData)
        {
            EngineData = engineData;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the engine data to sync.
        /// </summary>
        public SyncEngineData EngineData { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Clears what an earlier run left.
        /// </summary>
        public abstract void InitializeBeforeCreateProviders();

        /// <summary>
        /// Creates the data and transfer providers, keeping data providers the engine data already has.
        /// </summary>
        public abstract void CreateOrAttachProviders();

        /// <summary>
        /// Gives the engine data to the providers.
        /// </summary>
        public abstract void InitializeAfterCreateProviders();

        /// <summary>
        /// Gets the compare strategy for the mode and the kind of data.
        /// </summary>
        public abstract void GetSyncCompareStrategy();

        /// <summary>
        /// Compares the two sides.
        /// </summary>
        public abstract void PerformCompare();

        /// <summary>
        /// Reports how many items are to be synced.
        /// </summary>
        public abstract void ReportCompareResult();

        /// <summary>
        /// Carries the items across.
        /// </summary>
        public abstract void Transfer();

        /// <summary>
        /// Cleans up the providers and the strategies.
        /// </summary>
        public abstract void DisposeService();

        #endregion Methods
    }
}
