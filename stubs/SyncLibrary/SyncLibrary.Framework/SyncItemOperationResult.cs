// Stand-in for the sync engine of the desktop program's sync library (not in this repo): the result of one handled
// item. The media and the PIM code name success and failure two ways; each is one value.
namespace SyncLibrary.Framework
{
    /// <summary>
    /// The result of one handled item.
    /// </summary>
    public enum SyncItemOperationResult
    {
        /// <summary>
        /// Done.
        /// </summary>
        Success,

        /// <summary>
        /// Left alone because the file exists.
        /// </summary>
        Skipped,

        /// <summary>
        /// Cancelled.
        /// </summary>
        Cancelled,

        /// <summary>
        /// Failed.
        /// </summary>
        Failure,

        /// <summary>
        /// The task ended with no item.
        /// </summary>
        Abort,

        /// <summary>
        /// The run was interrupted.
        /// </summary>
        Interrupted,

        /// <summary>
        /// Not handled before the run ended.
        /// </summary>
        NotCompleted,

        /// <summary>
        /// A file of that name exists.
        /// </summary>
        DuplicateFileExisted,

        /// <summary>
        /// The delete failed.
        /// </summary>
        ErrorOfDelete,

        /// <summary>
        /// The file does not exist.
        /// </summary>
        FileNotExisted,

        /// <summary>
        /// The file could not be accessed.
        /// </summary>
        FailedToAccessFile,

        /// <summary>
        /// The file could not be opened.
        /// </summary>
        FailedToOpenFile,

        /// <summary>
        /// The folder could not be got.
        /// </summary>
        ErrorOfGetFolder,

        /// <summary>
        /// Not enough space.
        /// </summary>
        ErrorOfNotEnoughSpace,

        /// <summary>
        /// The file is write protected.
        /// </summary>
        CanNotWriteProtectedFile,

        /// <summary>
        /// The device does not support it.
        /// </summary>
        NotSupportOnDevice,

        /// <summary>
        /// Success, under the name that the PIM code uses.
        /// </summary>
        SyncItemOperationSucceeded = Success,

        /// <summary>
        /// Failure, under the name that the PIM code uses.
        /// </summary>
        SyncItemOperationFailed = Failure,
    }
}
