using SyncLibrary;

namespace DeviceSync
{
    /// <summary>
    /// Send report information from DeviceSyncTask to the upper sync facade.
    /// </summary>
    internal sealed class MediaSyncReportHelper
    {
        /// <summary>
        /// Created eagerly in the static constructor, so a single instance exists for the process.
        /// </summary>
        private static readonly MediaSyncReportHelper instance;

        /// <summary>
        /// Initializes the static instance of <see cref="MediaSyncReportHelper" /> class.
        /// </summary>
        static MediaSyncReportHelper()
        {
            instance = new MediaSyncReportHelper();
            Nero.Library.Diagnostics.Trace.SetMark(typeof(MediaSyncReportHelper).FullName + " (.cctor)");
        }

        private MediaSyncReportHelper()
        {
            Nero.Library.Diagnostics.Trace.SetMark(this.GetType().FullName + " (.ctor)");
        }

        /// <summary>
        /// Instance object.
        /// </summary>
        public static MediaSyncReportHelper Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Internal variable
        /// </summary>
        internal SyncEngineData EngineData
        {
            get;
            set;
        }
    }
}
