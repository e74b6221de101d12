using System;
using Nero.DeviceManagerLibrary;
using Nero.Framework.SmmBasics;
using Olymp.DeviceOperations;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Runtime.InteropServices;
using Nero.Framework.SmmContracts;



namespace DeviceSync
{
    /// <summary>
    /// Disk-space checks and shared helpers used by backup and restore.
    /// </summary>
    public static class BackupRestoreHelper
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        #region Disk operation

        /// <summary>
        /// 10 MB, reserved space of the system partition
        /// </summary>
        private const long systemPartitionWarningSpace = 10485760;

        /// <summary>
        /// 10 MB used for the retain the operation of backup and restore
        /// </summary>
        public const long RetainSpace = 10485760;

        /// <summary>
        /// The backup directory.
        /// </summary>
        private const string BackupRelativePath = @"MediaHub\Backup data";

        /// <summary>
        /// The drive letter of the system partition.
        /// </summary>
        private static readonly string systemDriveLetter = GetDriveLetter(Environment.SystemDirectory);

        /// <summary>
        /// Gets the default directory.
        /// </summary>
        /// <value>The default directory.</value>
        public static string DefaultDirectory
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), BackupRelativePath); }
        }

        /// <summary>
        /// Check backup file path and Device File Uri
        /// </summary>
        /// <param name="pcFilePath"> backup file path</param>
        /// <param name="deviceFileUri">Device file Uri</param>
        /// <returns>BRResult</returns>
        public static BackupRestoreResult CheckPCDiskSpace(string pcFilePath, Uri deviceFileUri)
        {
            // Maps the drive state to a result. An exception from the drive or device query is
            // passed to the caller.
            BackupRestoreResult result = BackupRestoreResult.Succeeded;
            try
            {
                LocalDiskSpaceState localDiskSpaceState = CheckDiskSpace(pcFilePath, GetDeviceFileSize(deviceFileUri));
                if (LocalDiskSpaceState.SystemPartitionNotEnough == localDiskSpaceState)
                {
                    result = BackupRestoreResult.LowSystemPartitionSpace;
                }
                else if (LocalDiskSpaceState.NormalPartitionNotEnough == localDiskSpaceState)
                {
                    result = BackupRestoreResult.NotEnoughLocalDiskSpace;
                }
                return result;
            }
            catch
            {
                // Indicate an error while retrive the drive information
                throw;
            }
        }

        /// <summary>
        /// The drive letter to check.
        /// </summary>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <returns> The Drive letter of path </returns>
        private static string GetDriveLetter(string path)
        {
            // Assumes a path that starts with a drive letter. A UNC path gives "\", which is not a
            // valid DriveInfo name.
            if (!string.IsNullOrEmpty(path))
            {
                return path.Substring(0, 1).ToUpper(CultureInfo.InvariantCulture);
            }

            // A single space is returned for an empty path, and DriveInfo rejects it with
            // ArgumentException.
            return " ";
        }

        /// <summary>
        /// Checks if the given local disk drive has enough disk space for backup.
        /// </summary>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <param name="fileSize">
        /// Size of the file.
        /// </param>
        /// <returns>True if there is enough disk space. </returns>
        private static LocalDiskSpaceState CheckDiskSpace(string path, long fileSize)
        {
            // The constructor never returns null, so the null branch below never runs.
            DriveInfo drive = new DriveInfo(GetDriveLetter(path));
            if (null == drive)
            {
                return LocalDiskSpaceState.DiskSpaceEnough;
            }

            // If the backup partition is same with the system partition(C:), then should retain enough space. 
            if (string.Compare(GetDriveLetter(path), systemDriveLetter, StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Example: with 50 MB free and a 45 MB file, 5 MB would remain. That is under 10
                // MB, so the system partition is reported as short.
                if ((drive.TotalFreeSpace - fileSize) < systemPartitionWarningSpace)
                {
                    return LocalDiskSpaceState.SystemPartitionNotEnough;
                }
            }
            else
            {
                // for other partition we just calcuator the file size and free space.
                if ((drive.TotalFreeSpace - fileSize) <= 0)
                {
                    return LocalDiskSpaceState.NormalPartitionNotEnough;
                }
            }

            return LocalDiskSpaceState.DiskSpaceEnough;
        }

        /// <summary>
        /// Gets the size of the file from device.
        /// </summary>
        /// <param name="fileUri">The file URI.</param>
        /// <returns>File size</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId = "System.Runtime.InteropServices.Marshal.FinalReleaseComObject(System.Object)")]
        private static long GetDeviceFileSize(Uri fileUri)
        {
            // The COM object is released in finally whether the size read succeeds or throws.
            NMDataServicesLib.INMDSDirEntryBasicInfo item = null;
            try
            {
                item = UriAccessFactory.OpenUriAs<NMDataServicesLib.INMDSDirEntryBasicInfo>(fileUri);
                if (null != item)
                {
                    var fileSize = item.GetFileSize();
                    // The high and low 32-bit parts are combined into one 64-bit size.
                    return ((long)fileSize.lHigh << 32) | (uint)fileSize.lLow;
                }
            }
            finally
            {
                if (null != item)
                {
                    if (Marshal.IsComObject(item))
                    {
                        Marshal.FinalReleaseComObject(item);
                    }
                }
            }

            // An unopenable uri yields size 0, so the space check then passes on free space alone.
            return 0;
        }

        #endregion

        #region Common

        /// <summary>
        /// Convert Unix time stamp to Window time stamp
        /// </summary>
        /// <param name="timestamp">unix time stamp</param>
        /// <returns>Date time strin</returns>
        public static string UnixTime2WindowTime(long timestamp)
        {
            // get begin date time
            DateTime dtStart = new DateTime(1970, 01, 01);
            //add the milliseconds since 1970.1.1
            long lTime = dtStart.Ticks + timestamp * 10000;
            // Example: a timestamp of 86400000 ms is 1970-01-02 00:00, which is then shifted to
            // local time.
            DateTime dt = new DateTime(lTime);

            dt = dt.ToLocalTime();
            return dt.ToString(DateFormat, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Create this directory if it's non-existent.
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        public static bool CreateDirectory(string dir)
        {
            if (!Directory.Exists(dir))
            {
                try
                {
                    Directory.CreateDirectory(dir);
                }
                catch
                {
                    throw;
                }
            }

            // Reports existence after the attempt. Create errors are rethrown, not turned into
            // false.
            return Directory.Exists(dir);
        }

        /// <summary>
        /// Recursively get an exist directory for specifeid directory.
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        public static string GetExistDirectory(string dir)
        {
            // Walks up parent directories. Example: if only C:\a exists, C:\a\b\c returns C:\a. If
            // nothing exists, an empty string is returned.
            while (!string.IsNullOrEmpty(dir))
            {
                if (Directory.Exists(dir))
                {
                    return dir;
                }

                dir = Path.GetDirectoryName(dir);
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the files under director
        /// </summary>
        /// <param name="dir">The directory</param>
        /// <returns></returns>
        public static IList<FileInfo> GetFilesInDir(string dir)
        {
            FileInfo[] fileInfos = null;
            if (Directory.Exists(dir))
            {
                DirectoryInfo folder = new DirectoryInfo(dir);
                fileInfos = folder.GetFiles();
            }

            // Null when the directory does not exist, not an empty list.
            return fileInfos;
        }

        #endregion

        #region BackupRestoreResult

        /// <summary>
        /// Maps the ItemResult to BackupRestoreResult.
        /// </summary>
        /// <param name="itemResult">The item result.</param>
        /// <returns></returns>
        public static BackupRestoreResult GetBackupRestoreResult(ItemResult itemResult)
        {
            // Unlisted ItemResult values map to Failed.
            BackupRestoreResult result = BackupRestoreResult.Failed;
            switch (itemResult)
            {
                case ItemResult.AccessDenied:
                    result = BackupRestoreResult.AccessDenied;
                    break;
                case ItemResult.Canceled:
                    result = BackupRestoreResult.Canceled;
                    break;
                case ItemResult.Failed:
                    result = BackupRestoreResult.Failed;
                    break;
                case ItemResult.FileNotFound:
                    result = BackupRestoreResult.FileNotFound;
                    break;
                case ItemResult.LowSystemPartitionSpace:
                    result = BackupRestoreResult.LowSystemPartitionSpace;
                    break;
                case ItemResult.NotEnoughDeviceSpace:
                    result = BackupRestoreResult.NotEnoughDeviceSpace;
                    break;
                case ItemResult.NotEnoughDiskSpace:
                    // The names differ here: NotEnoughDiskSpace maps to NotEnoughLocalDiskSpace.
                    result = BackupRestoreResult.NotEnoughLocalDiskSpace;
                    break;
                case ItemResult.Overwritten:
                    result = BackupRestoreResult.Overwritten;
                    break;
                case ItemResult.Skipped:
                    result = BackupRestoreResult.Skipped;
                    break;
                case ItemResult.Succeeded:
                    result = BackupRestoreResult.Succeeded;
                    break;
                default:
                    result = BackupRestoreResult.Failed;
                    break;
            }

            return result;
        }

        #endregion

        public static long GetFreeSpace(DeviceItem targetItem)
        {
            if (targetItem != null)
            {
                // Keeps the 10 MB margin. The result goes negative when the device has less than
                // 10 MB free.
                return targetItem.FreeSpace - RetainSpace;
            }

            // A missing device reports no free space.
            return 0;
        }
    }
}
