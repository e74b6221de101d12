// Stand-in for the client of the service that runs on the phone (not in this repo): the results of the phone's
// backup service (see BackupRestoreService).
using DesktopClientLib.BackupTools;

namespace DesktopClientLib.Services
{
    /// <summary>
    /// The header of a backup file on the phone.
    /// </summary>
    public class BackupFileInfoResult
    {
        /// <summary>
        /// Gets or sets the header.
        /// </summary>
        public BackupInfo value { get; set; }
    }

    /// <summary>
    /// A list of names (backup files or handlers).
    /// </summary>
    public class BackupRestoreStringResult
    {
        /// <summary>
        /// Gets or sets the names.
        /// </summary>
        public string[] value { get; set; }
    }

    /// <summary>
    /// The state of the phone's backup or restore.
    /// </summary>
    public class BackupRestoreStatusResult
    {
        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        public BackupRestoreStatusInfo status { get; set; }
    }

    /// <summary>
    /// The state of the phone's backup or restore: activityStatus is 1 (idle), 2 (backup running), 3 (restore
    /// running), 4 (done), 5 (canceled) or 6 (failed).
    /// </summary>
    public class BackupRestoreStatusInfo
    {
        /// <summary>
        /// Gets or sets the activity.
        /// </summary>
        public int activityStatus { get; set; }

        /// <summary>
        /// Gets or sets the progress of the last backup or restore (null while the phone has run none).
        /// </summary>
        public ProgressStatus progressStatus { get; set; }
    }

    /// <summary>
    /// The progress of a backup or restore.
    /// </summary>
    public class ProgressStatus
    {
        /// <summary>
        /// Gets or sets what the phone is doing.
        /// </summary>
        public string message { get; set; }

        /// <summary>
        /// Gets or sets the handlers done out of all.
        /// </summary>
        public HandlerProgress handler { get; set; }
    }

    /// <summary>
    /// The handlers done out of all.
    /// </summary>
    public class HandlerProgress
    {
        /// <summary>
        /// Gets or sets the number of handlers done.
        /// </summary>
        public int current { get; set; }

        /// <summary>
        /// Gets or sets the number of handlers.
        /// </summary>
        public int max { get; set; }
    }
}
