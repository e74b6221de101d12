using System.Collections.Generic;

namespace DeviceSync
{
    /// <summary>
    /// This class will be binded to the RestoreFolderControl item. It has 3 properties. The Bool 
    /// value IsBackupFileFromComputer decides the restore source item display
    /// </summary>
    public class RestoreItemInfo
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RestoreItemInfo"/> class.
        /// </summary>
        /// <param name="isBackupFileFromComputer">If set to <c>true</c> the backup file is imported from computer; otherwise the 
        /// backup is imported from device.</param>
        /// <param name="backupFileName">Name of the backup folder.</param>
        /// <param name="backupFileDate">The backup file date.</param>
        public RestoreItemInfo(bool isBackupFileFromComputer, string backupFileName, string backupFileDate, string backupFilePath)
        {
            // Values are stored as given. The date stays a string, and nulls are not checked.
            IsBackupFileFromComputer = isBackupFileFromComputer;
            BackupFileDate = backupFileDate;
            BackupFileName = backupFileName;
            BackupFilePath = backupFilePath;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the backup file is imported from computer.
        /// </summary>
        public bool IsBackupFileFromComputer { get; set; }

        /// <summary>
        /// Gets the name of the backup folder.
        /// </summary>
        public string BackupFileName { get; set; }

        /// <summary>
        /// The backup file date.
        /// </summary>
        public string BackupFileDate { get; set; }

        /// <summary>
        /// Gets the name of the backup file path.
        /// </summary>
        public string BackupFilePath { get; set; }

        /// <summary>
        /// Collection of restore handler information.
        /// </summary>
        private IList<RestoreHandlerInfo> restoreHandlerInfos = new List<RestoreHandlerInfo>();

        /// <summary>
        /// Gets the restore handler information collection.
        /// </summary>
        /// <value>The restore handler infos.</value>
        public IList<RestoreHandlerInfo> RestoreHandlerInfos
        {
            get { return restoreHandlerInfos; }
        }

        #endregion
    }
}
