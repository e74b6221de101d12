// Stand-in for the desktop program's device operation layer (not in this repo): the values its tasks and copies
// report. Where callers spell one meaning two ways, one value carries both names.
namespace Olymp.DeviceOperations
{
    /// <summary>
    /// The result of one operating item.
    /// </summary>
    public enum ItemResult
    {
        /// <summary>
        /// Not processed yet.
        /// </summary>
        None = 0,

        /// <summary>
        /// Done.
        /// </summary>
        Success,

        /// <summary>
        /// Same as <see cref="Success"/>.
        /// </summary>
        Succeed = Success,

        /// <summary>
        /// Same as <see cref="Success"/>.
        /// </summary>
        Succeeded = Success,

        /// <summary>
        /// Done: the target already held the same file.
        /// </summary>
        SuccessAlreadyExist,

        /// <summary>
        /// An existing target was overwritten.
        /// </summary>
        Overwritten,

        /// <summary>
        /// Left out.
        /// </summary>
        Skipped,

        /// <summary>
        /// Left out because the target exists (see SkippedFile).
        /// </summary>
        Skipped_FileExists,

        /// <summary>
        /// Left out because the target is protected.
        /// </summary>
        SkippedProtected,

        /// <summary>
        /// The copy was dropped by the target.
        /// </summary>
        Discarded,

        /// <summary>
        /// The target file exists and may not be overwritten.
        /// </summary>
        FileExist,

        /// <summary>
        /// The file does not exist.
        /// </summary>
        FileNotExist,

        /// <summary>
        /// Same as <see cref="FileNotExist"/>.
        /// </summary>
        FileNotFound = FileNotExist,

        /// <summary>
        /// The source file was removed before it was processed.
        /// </summary>
        FileRemoved,

        /// <summary>
        /// Failed.
        /// </summary>
        Error,

        /// <summary>
        /// Same as <see cref="Error"/>.
        /// </summary>
        Failure = Error,

        /// <summary>
        /// Same as <see cref="Error"/>.
        /// </summary>
        Failed = Error,

        /// <summary>
        /// The delete failed.
        /// </summary>
        ErrorOfDelete,

        /// <summary>
        /// The target folder could not be had.
        /// </summary>
        ErrorOfGetFolder,

        /// <summary>
        /// Cancelled by the user.
        /// </summary>
        Cancelled,

        /// <summary>
        /// Same as <see cref="Cancelled"/>.
        /// </summary>
        Canceled = Cancelled,

        /// <summary>
        /// The file could not be accessed.
        /// </summary>
        FailedToAccessFile,

        /// <summary>
        /// Same as <see cref="FailedToAccessFile"/>.
        /// </summary>
        AccessDenied = FailedToAccessFile,

        /// <summary>
        /// The file could not be opened.
        /// </summary>
        FailedToOpenFile,

        /// <summary>
        /// The device has not enough free space.
        /// </summary>
        DeviceNotEnoughFreeSpace,

        /// <summary>
        /// Same as <see cref="DeviceNotEnoughFreeSpace"/>.
        /// </summary>
        NotEnoughFreeSpace = DeviceNotEnoughFreeSpace,

        /// <summary>
        /// Same as <see cref="DeviceNotEnoughFreeSpace"/>.
        /// </summary>
        NotEnoughDeviceSpace = DeviceNotEnoughFreeSpace,

        /// <summary>
        /// Same as <see cref="DeviceNotEnoughFreeSpace"/>.
        /// </summary>
        SpaceWasIsNotEnough = DeviceNotEnoughFreeSpace,

        /// <summary>
        /// The computer's disk has not enough free space.
        /// </summary>
        NotEnoughDiskSpace,

        /// <summary>
        /// The computer's system partition would run low.
        /// </summary>
        LowSystemPartitionSpace,

        /// <summary>
        /// The target has no room for the file (or its path).
        /// </summary>
        MemoryFull,

        /// <summary>
        /// A protected file cannot be written.
        /// </summary>
        CanNotWriteProtectedFile,

        /// <summary>
        /// The device does not support the file.
        /// </summary>
        NotSupportOnDevice,

        /// <summary>
        /// The device is no longer connected.
        /// </summary>
        DeviceRemoved
    }

    /// <summary>
    /// The kind of operation a device task does; the task manager keeps one transaction per kind.
    /// </summary>
    public enum OperationType
    {
        /// <summary>
        /// Copies of a device sync to the device.
        /// </summary>
        DeviceSync,

        /// <summary>
        /// Same as <see cref="DeviceSync"/>.
        /// </summary>
        Sync = DeviceSync,

        /// <summary>
        /// Deletes on the device (and the other work of a sync that is reported item by item).
        /// </summary>
        DeleteFromDevice,

        /// <summary>
        /// Copies of a sync to a remote computer.
        /// </summary>
        CopyToSync
    }

    /// <summary>
    /// The state of a device task.
    /// </summary>
    public enum TaskStatus
    {
        /// <summary>
        /// Queued.
        /// </summary>
        Pending,

        /// <summary>
        /// Running on the task manager's worker.
        /// </summary>
        Running,

        /// <summary>
        /// All items processed.
        /// </summary>
        Completed
    }

    /// <summary>
    /// The kind of target of a device task.
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// A media device (the phone).
        /// </summary>
        Media,

        /// <summary>
        /// This computer.
        /// </summary>
        Local
    }

    /// <summary>
    /// Why a transaction raised TransactionChanged.
    /// </summary>
    public enum TransactionChangedReason
    {
        /// <summary>
        /// The first task of the transaction was queued.
        /// </summary>
        Started,

        /// <summary>
        /// The last task of the transaction completed.
        /// </summary>
        Finished
    }

    /// <summary>
    /// The error of a failed transfer.
    /// </summary>
    public enum MediaTransferErrorCode
    {
        /// <summary>
        /// The object does not exist.
        /// </summary>
        ObjectIdNotFound,

        /// <summary>
        /// The object could not be opened.
        /// </summary>
        OpenFailed,

        /// <summary>
        /// The object could not be deleted.
        /// </summary>
        DeleteFailed,

        /// <summary>
        /// The copy failed.
        /// </summary>
        CopyFailed
    }
}
