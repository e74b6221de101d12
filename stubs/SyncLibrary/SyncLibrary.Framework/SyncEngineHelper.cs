// Stand-in for the sync engine of the desktop program's sync library (not in this repo): the state shared by one
// run: the service locator, the cancel flag and the flags the host sets and reads.
namespace SyncLibrary.Framework
{
    /// <summary>
    /// The engine state of the process.
    /// </summary>
    public sealed class SyncEngineHelper
    {
        #region Fields

        private static readonly SyncEngineHelper instance = new SyncEngineHelper();

        #endregion Fields

        #region Constructors

        private SyncEngineHelper()
        {
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the instance of the process.
        /// </summary>
        public static SyncEngineHelper Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Gets or sets the locator that gives the factories.
        /// </summary>
        public ServiceLocator ServiceLocator { get; set; }

        /// <summary>
        /// Gets or sets whether the run is cancelled; the executors and strategies stop when set.
        /// </summary>
        public bool IsCanceled { get; set; }

        /// <summary>
        /// Gets or sets whether contacts are being synced.
        /// </summary>
        public bool IsContactSyncing { get; set; }

        /// <summary>
        /// Gets or sets whether the media part of the run has finished.
        /// </summary>
        public bool IsMediaFinished { get; set; }

        /// <summary>
        /// Gets or sets the error of the last run that could not start.
        /// </summary>
        public string Error { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Gets the service of type T from the service locator.
        /// </summary>
        /// <typeparam name="T">The type of the service.</typeparam>
        /// <returns>The service, or null when the locator has none.</returns>
        public T GetService<T>() where T : class
        {
            return ServiceLocator.GetClientService(typeof(T)) as T;
        }

        #endregion Methods
    }
}
