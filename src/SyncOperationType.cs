/*
 * Kinds of file or media operation a sync can perform, with Unknown as the zero default.
 */
namespace DeviceSync
{
    public enum SyncOperationType
    {
        Unknown,
        SyncMediaToDevice,
        SyncFileToDevice,
        DownloadFileFromCloud,
        DeleteFileOnPC
    }
} //namespace DeviceSync
