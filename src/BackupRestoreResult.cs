using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace DeviceSync
{
    /// <summary>
    /// The code of result for backup/restore (the enum value is consistent with SyncLibrary)
    /// </summary>
    public enum BackupRestoreResult
    {
        /// <summary>
        /// Succeeded
        /// </summary>
        Succeeded = 0,
        /// <summary>
        /// Skipped
        /// </summary>
        Skipped = 1,
        /// <summary>
        /// Overwritten
        /// </summary>
        Overwritten = 2,
        /// <summary>
        /// Canceled
        /// </summary>
        Canceled = 3,
        /// <summary>
        /// Failed
        /// </summary>
        Failed = 4,
        /// <summary>
        /// Failed due to access denied
        /// </summary>
        AccessDenied = 5,
        /// <summary>
        /// Failed due to path too long
        /// </summary>
        PathTooLong = 6,
        /// <summary>
        /// File not found
        /// </summary>
        FileNotFound = 7,
        /// <summary>
        /// Failed due to no enough device space
        /// </summary>
        NotEnoughDeviceSpace = 8,
        /// <summary>
        /// Failed due to no enough local disk space
        /// </summary>
        NotEnoughLocalDiskSpace = 9,
        /// <summary>
        /// the system partition space is less than the limitation
        /// </summary>
        LowSystemPartitionSpace = 10,
        /// <summary>
        /// Disconnected
        /// </summary>
        Disconnected = 11,
        /// <summary>
        /// file is invalid
        /// </summary>
        FileInvalid = 12,
        /// <summary>
        /// Canceled, under the name that the operator uses
        /// </summary>
        Cancel = Canceled,
        /// <summary>
        /// Disconnected, under the name that the operator uses
        /// </summary>
        DeviceDisconnected = Disconnected,
    }
}
