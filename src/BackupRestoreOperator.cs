using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using DesktopClientLib.BackupTools;
using DesktopClientLib.ServiceHttpClient;
using DesktopClientLib.Services;
using Nero.DeviceManagerLibrary;
using Nero.Library.Diagnostics;
using Nero.Library.Helper;
using Olymp.DeviceOperations;
using NMDataServicesLib;
using Trace = System.Diagnostics.Trace;

namespace DeviceSync
{
    /// <summary>
    /// There is only one instance, reached through Instance, so every caller shares the same
    /// progress, result, cancel and temp-file state, and SetProgressInfo resets that state at the
    /// start of each new operation.
    /// </summary>
    public sealed class BackupRestoreOperator : System.ComponentModel.INotifyPropertyChanged
    {
        #region Constants

        /// <summary>
        /// Appended to backup paths that lack it and used to pick local backup files; both checks
        /// ignore case.
        /// </summary>
        private const string BackupSuffixName = ".bin";
        /// <summary>
        /// Service calls answer with a string, and only this text, in any casing, counts as
        /// success.
        /// </summary>
        private const string LowerCaseTrue = "true";
        /// <summary>
        /// Handler name dropped from every handler list built for restore.
        /// </summary>
        private const string ApplicationHandler = "Applications";
        /// <summary>
        /// BackupName date pattern: two-digit month, two-digit day and four-digit year, joined by
        /// hyphens.
        /// </summary>
        private const string DateFormat = "MM-dd-yyyy";

        /// <summary>
        /// Progress percentages: every run starts at 5. A device-only run spreads 95 over the
        /// device phase. A run with a PC copy gives 40 to the device phase and 40 to the copy, and
        /// removing the GUID file afterwards sets 100.
        /// </summary>
        private const int StartPointTime = 5;
        private const int BackupRestoreTime = 40;
        private const int CopyFileTime = 40;
        private const int MoveFileTime = 20;
        private const int TotalTime = 100;

        #endregion

        #region Fields

        /// <summary>
        /// Created once, when the type is first used; the constructor is private, so this is the
        /// only instance.
        /// </summary>
        private static readonly BackupRestoreOperator instance = new BackupRestoreOperator();

        private bool isExecuteBackup;
        /// <summary>
        /// Cancel also writes this field with Interlocked.Exchange, which bypasses the property and
        /// raises no change notification.
        /// </summary>
        private int currentTotalProgress;

        /// <summary>
        /// Set true by Cancel, by each worker's finally and by the copy callback; SetProgressInfo
        /// clears the field directly, so clearing it raises no notification.
        /// </summary>
        private bool isBackupRestoreFinished;

        /// <summary>
        /// Normally written through OperatorResult, which ignores writes while IsCanceled; Cancel
        /// writes this field directly so that its own result always lands.
        /// </summary>
        private BackupRestoreResult operatorResult;

        /// <summary>
        /// The device file RemoveDeviceTempFile deletes: the GUID name used by a backup to the
        /// computer or a restore from the PC, and empty for device-only runs, so that removal then
        /// does nothing.
        /// </summary>
        private string deviceTempFileName;

        private bool isBackupRestoreBusy;

        #endregion  

        #region Constructors

        static BackupRestoreOperator()
        {
            // Leaves a trace mark when the type is initialized.
            Nero.Library.Diagnostics.Trace.SetMark(typeof(BackupRestoreOperator).FullName + " (.cctor)");
        }

        private BackupRestoreOperator()
        {
            Nero.Library.Diagnostics.Trace.SetMark(this.GetType().FullName + " (.ctor)");
        }

        #endregion

        #region Events

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region InstanceProperties

        public static BackupRestoreOperator Instance
        {
            get
            {
                return instance;
            }
        }

        public DeviceItem DeviceItem { get; set; }

        public bool IsExecuteBackup
        {
            get
            {
                return this.isExecuteBackup;
            }

            set
            {
                this.isExecuteBackup = value;
                this.ReportPropertyChanged("IsExecuteBackup");
            }
        }

        public int CurrentTotalProgress
        {
            get
            {
                return this.currentTotalProgress;
            }

            set
            {
                this.currentTotalProgress = value;
                this.ReportPropertyChanged("CurrentTotalProgress");
            }
        }

        public bool IsBackupRestoreFinished
        {
            get
            {
                return this.isBackupRestoreFinished;
            }

            set
            {
                this.isBackupRestoreFinished = value;
                this.ReportPropertyChanged("IsBackupRestoreFinished");
            }
        }

        /// <summary>
        /// Set by Cancel and cleared by SetProgressInfo and GetAllRestoreItemInfo; while true it
        /// blocks OperatorResult writes, makes the polling loops send cancel to the device and
        /// makes the restore-item scan return null.
        /// </summary>
        public bool IsCanceled { get; set; }

        public BackupRestoreResult OperatorResult
        {
            get
            {
                return this.operatorResult;
            }

            set
            {
                // A cancel's result stays until the next operation starts.
                if (!this.IsCanceled)
                {
                    this.operatorResult = value;
                }
            }
        }

        /// <summary>
        /// Each read does a full scan over the service and the local folder and clears IsCanceled,
        /// so it can be slow and can return null if Cancel runs during the scan.
        /// </summary>
        public IList<RestoreItemInfo> AllRestoreItemInfo
        {
            get
            {
                return this.GetAllRestoreItemInfo();
            }
        }

        /// <summary>
        /// Each read asks the device service again for its handler list.
        /// </summary>
        public IList<RestoreHandlerInfo> LocalHandlerInfos
        {
            get
            {
                return this.GetHandlerInfosFromPC();
            }
        }

        public bool IsBackupRestoreBusy
        {
            get
            {
                return this.isBackupRestoreBusy;
            }

            set
            {
                this.isBackupRestoreBusy = value;
                this.ReportPropertyChanged("IsBackupRestoreBusy");
            }
        }

        public bool DeviceChangedInOperator { get; set; }

        /// <summary>
        /// Gets the name text to back up with.
        /// </summary>
        public string BackupName
        {
            get
            {
                // With no device or no name the text starts with the separating space; the date
                // comes from the local clock.
                string deviceName = this.DeviceItem == null || this.DeviceItem.Name == null ? string.Empty : this.DeviceItem.Name;
                return deviceName + " " + DateTime.Now.ToString(DateFormat, CultureInfo.CurrentCulture);
            }
        }

        #endregion

        #region Instance Methods

        #region Common

        /// <summary>
        /// Get current DeviceID
        /// </summary>
        /// <returns>DeviceID</returns>
        private string GetDeviceID()
        {
            // A missing device is an error here rather than an empty ID, because the ID is
            // compared with the device ID recorded in each backup.
            if (this.DeviceItem == null)
            {
                throw new InvalidOperationException("DeviceItem");
            }

            // Drops the first four characters; the remainder is what gets compared with the
            // deviceId of each backup. An ID shorter than four characters makes Substring throw.
            return this.DeviceItem.DeviceId.Substring(4);
        }

        /// <summary>
        /// Get RestoreItemInfo list according to the current deviceID
        /// </summary>
        /// <returns>RestoreItemInfo list</returns>
        private IList<RestoreItemInfo> GetAllRestoreItemInfo()
        {
            // Cleared first so that a scan can run after an earlier cancel; a Cancel during the
            // scan then makes it return null instead of a list.
            this.IsCanceled = false;
            IList<RestoreItemInfo> restoreItemInfos = new List<RestoreItemInfo>();

            // Only used to fetch details here; the file-name listing below builds its own client.
            ServiceClient client = GetServiceClient(this.DeviceItem);
            if (client == null)
            {
                throw new InvalidOperationException("client");
            }

            string deviceID = this.GetDeviceID();

            try 
	        {	        
                // Get the file info according to the current device
                IList<string> fileNames = this.GetFileNamesFromDevice();
                foreach (string fileName in fileNames)
                {
                    if (this.IsCanceled)
                    {
                        return null;
                    }

                    BackupFileInfoResult info = null;
                    // A failing detail request skips only that one file: info stays null and the
                    // filter below drops it.
                    try
                    {
                        info = BackupRestoreService.getDetails(client, fileName, null);
                    }
                    catch (ServiceClientException ex)
                    {
                        System.Diagnostics.Trace.TraceInformation(ex.Message);
                    }
                    
                    // Device backups are offered only when their recorded device ID equals the
                    // current one.
                    if (info != null &&
                        info.value != null &&
                        info.value.deviceId != null &&
                        deviceID == info.value.deviceId)
                    {
                        RestoreItemInfo itemInfo = new RestoreItemInfo(
                            false, info.value.title,
                            BackupRestoreHelper.UnixTime2WindowTime(info.value.timestamp),
                            fileName);
                               
                        // Cleared so the item's handlers come only from the file's details, minus
                        // Applications.
                        itemInfo.RestoreHandlerInfos.Clear();
                        foreach (string handlerName in info.value.handlers)
                        {
                            if (handlerName != ApplicationHandler)
                            {
                                itemInfo.RestoreHandlerInfos.Add(new RestoreHandlerInfo(handlerName));
                            }
                        }

                        restoreItemInfos.Add(itemInfo);
                    }
                }

                // Get the file info in Local
                IList<FileInfo> fileinfos = BackupRestoreHelper.GetFilesInDir(BackupRestoreHelper.DefaultDirectory);
                // Local backups are read from their own file info and matched on device ID the
                // same way; their handlers are not filled here, and GetHandlerInfos gets them from
                // the service when asked.
                if (fileinfos != null)
                {
                    foreach (FileInfo file in fileinfos)
                    {
                        if (this.IsCanceled)
                        {
                            return null;
                        }

                        if (file.Name.EndsWith(BackupSuffixName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            BackupInfo info = BackupFile.getBackupInfo(file.FullName);
                            if (info != null && deviceID == info.deviceId)
                            {
                                RestoreItemInfo itemInfo = new RestoreItemInfo(true, info.title, 
                                    BackupRestoreHelper.UnixTime2WindowTime(info.timestamp), file.FullName);
                                restoreItemInfos.Add(itemInfo);
                            }
                        }
                    }                    
                }                
	        }
	        catch (ServiceClientException ex)
	        {
                // A service failure outside the per-file requests, such as listing device file
                // names, ends the scan and returns the items gathered so far.
                System.Diagnostics.Trace.TraceInformation(
                    "Failed in GetAllRestoreItemInfo(): " + ex.Message);
	        }

            return restoreItemInfos;
        }

        /// <summary>
        /// Get Handler list from PC
        /// </summary>
        /// <returns>Handler list</returns>
        private IList<RestoreHandlerInfo> GetHandlerInfosFromPC()
        {
            ServiceClient client = GetServiceClient(this.DeviceItem);
            if (client == null)
            {
                throw new InvalidOperationException("client");
            }

            List<RestoreHandlerInfo> restoreHandlerInfos = new List<RestoreHandlerInfo>();
            try
            {
                // A failed request is only logged, so the caller gets an empty or partial list
                // rather than an exception.
                BackupRestoreStringResult info = BackupRestoreService.getHandlers(client, null);
                foreach (string handlerName in info.value)
                {
                    if (handlerName != ApplicationHandler)
                    {
                        restoreHandlerInfos.Add(new RestoreHandlerInfo(handlerName));
                    }
                }
            }
            catch (ServiceClientException ex)
            {
                System.Diagnostics.Trace.TraceInformation(
                    "Failed in GetHandlerInfosFromPC(): " + ex.Message);
            }

            return restoreHandlerInfos;
        }

        /// <summary>
        /// Get the ServiceClient according to the DeviceItem
        /// </summary>
        /// <returns>The ServiceClient</returns>
        private static ServiceClient GetServiceClient(DeviceItem deviceItem)
        {
            // Builds a new client for the device URL on every call; bad input throws instead of
            // returning null.
            if (deviceItem == null)
            {
                throw new ArgumentNullException("deviceItem");
            }

            if (deviceItem.DeviceUrl == null)
            {
                throw new InvalidOperationException("deviceUrl");
            }

            return new ServiceClient(deviceItem.DeviceUrl);
        }

        /// <summary>
        /// Get all the file name from the current device
        /// </summary>
        /// <returns>file name list</returns>
        private IList<string> GetFileNamesFromDevice()
        {
            ServiceClient client = GetServiceClient(this.DeviceItem);
            if (client == null)
            {
                throw new InvalidOperationException("client");
            }

            // A service error reaches the caller; a null answer or a null list becomes an empty
            // list.
            BackupRestoreStringResult info = BackupRestoreService.getFilenames(client, null);

            if (info != null && info.value != null)
            {
                return info.value;
            }

            return new List<string>();
        }

        /// <summary>
        /// Remove device file
        /// </summary>
        private void RemoveDeviceFile(string fileName)
        {
            try
            {
                // An empty or null name means there is nothing to remove, which is the case after
                // device-only runs.
                if (!string.IsNullOrEmpty(fileName))
                {
                    ServiceClient client = GetServiceClient(this.DeviceItem);
                    if (client == null)
                    {
                        throw new InvalidOperationException("client");
                    }

                    BackupRestoreService.remove(client, fileName, null);
                }
            }
            catch (ServiceClientException ex)
            {
                // Removal failures are only logged and never change the operation's result.
                Trace.TraceInformation("remove failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Joins the names of checked handlers with commas in list order: checked A, unchecked B,
        /// checked C gives "A,C". A null list or no checked item gives null.
        /// </summary>
        private static string GetRestoreHandlers(IList<RestoreHandlerInfo> listRestoreHandlerItems)
        {
            string handlers = null;
            if (listRestoreHandlerItems != null)
            {
                foreach (RestoreHandlerInfo item in listRestoreHandlerItems)
                {
                    if (item.IsChecked)
                    {
                        if (handlers == null)
                        {
                            handlers = item.HandlerName;
                        }
                        else
                        {
                            handlers = handlers + "," + item.HandlerName;
                        }
                    }
                }
            }

            return handlers;
        }

        private void SetProgressInfo(bool isBackup)
        {
            // Written through the field, so it does not raise a finished-changed notification.
            this.isBackupRestoreFinished = false;
            this.IsExecuteBackup = isBackup;
            this.CurrentTotalProgress = StartPointTime;
            // Must come before the result reset: while IsCanceled is still true after an earlier
            // cancel, the OperatorResult setter would ignore the reset to Succeeded.
            this.IsCanceled = false;
            this.OperatorResult = BackupRestoreResult.Succeeded;
        }

        private void ReportPropertyChanged(string propertyName)
        {
            // Copied to a local so that a handler removed between the null check and the call
            // cannot cause a null call.
            System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #region BackupRestore

        /// <summary>
        /// Copy file in PC to device
        /// </summary>
        private void RestoreFromPC(ServiceClient client, string fileFullName, string handlers)
        {
            // The PC file gets a fresh GUID name on the device; storing it lets
            // RemoveDeviceTempFile delete it after a cancel.
            string tempFileName = Guid.NewGuid().ToString();
            this.deviceTempFileName = tempFileName;

            // Destination is the device URI, the service's directory name, a slash and the GUID
            // name.
            string copyFileTo = this.DeviceItem.DeviceUri + BackupRestoreService.getDirectoryName(client, null) + "/" + tempFileName;
            Trace.TraceInformation("Start to copy file to device...");
            if (File.Exists(fileFullName))
            {
                FileInfo info = new FileInfo(fileFullName);
                // A file larger than the device's free space stops the restore before copying; a
                // missing file gives FileInvalid.
                if (info.Length > BackupRestoreHelper.GetFreeSpace(this.DeviceItem))
                {
                    this.OperatorResult = BackupRestoreResult.NotEnoughDeviceSpace;
                    return;
                }
            }
            else
            {
                this.OperatorResult = BackupRestoreResult.FileInvalid;
                return;
            }

            // The callback gets the GUID name and the handler list, so that when the copy
            // completes it can restore that file and then remove it.
            CopyResult result = DeviceOperationHelper.Copy(this.DeviceItem, new Uri(fileFullName), new Uri(copyFileTo),
                null, 4, new CopyProgress(client, tempFileName, false, this, handlers));

            // The callback has set the restore's result; a failed copy replaces it.
            if (result.Result != ItemResult.Succeeded)
            {
                this.OperatorResult = BackupRestoreHelper.GetBackupRestoreResult(result.Result);
            }
        }

        /// <summary>
        /// Restore from device
        /// </summary>
        private void RestoreFromDevice(ServiceClient client, string fileFullName, string handlers)
        {
            // Nothing is copied for this path, so RemoveDeviceTempFile has no file to remove
            // afterwards.
            this.deviceTempFileName = string.Empty;

            // The name is looked up in the service's directory path on the device.
            if (!this.IsBackupFileExist(fileFullName))
            {
                Trace.TraceInformation("restore failed: File is not exist!");
                this.OperatorResult = BackupRestoreResult.FileInvalid;
                return;
            }

            Trace.TraceInformation("Start to restore...");
            string result = BackupRestoreService.restore(client, fileFullName, handlers, null);
            if (string.Equals(result, LowerCaseTrue, StringComparison.OrdinalIgnoreCase))
            {
                // The device phase gets the whole 95 points after the starting 5: for current 2 of
                // max 5, progress is 5 + (int)(95 * 2 / 5) = 43, and current equal to max gives
                // 100.
                int totalTime = 95;
                BackupRestoreStatusResult statusInfo = BackupRestoreService.getStatus(client, null);
                // Polls once a second while the device reports status 2 or 3; after the loop only
                // status 4 counts as success, every other status is Failed.
                while (statusInfo.status.activityStatus == 3 ||
                    statusInfo.status.activityStatus == 2)
                {
                    Thread.Sleep(1000);
                    statusInfo = BackupRestoreService.getStatus(client, null);
                    if (statusInfo.status.progressStatus != null)
                    {
                        Trace.TraceInformation(statusInfo.status.progressStatus.message);
                        int current = statusInfo.status.progressStatus.handler.current;
                        int max = statusInfo.status.progressStatus.handler.max;
                        this.CurrentTotalProgress = StartPointTime + (int)((double)totalTime * current / max);
                    }

                    // Cancel is requested again on every poll until the device leaves the running
                    // states; the result stays as Cancel set it.
                    if (this.IsCanceled)
                    {
                        BackupRestoreService.cancel(client, null);
                    }
                }

                if (statusInfo.status.activityStatus == 4)
                {
                    Trace.TraceInformation("restore successfully");
                    this.OperatorResult = BackupRestoreResult.Succeeded;
                }                
                else
                {
                    Trace.TraceInformation("restore failed in getStatus()");
                    this.OperatorResult = BackupRestoreResult.Failed;
                }
            }
            else
            {
                Trace.TraceInformation("restore failed in restore()");
                this.OperatorResult = BackupRestoreResult.Failed;
            }
        }

        #endregion

        #region Local

        public void ExecuteBackup(bool isBackupToComputer, string fileTitle, string filePath)
        {
            // The work is queued, so the call returns at once; callers follow
            // IsBackupRestoreFinished and OperatorResult, which the finally below always marks
            // finished.
            CustomThreadPool.QueueUserWorkItem(
                (() =>
                {
                    this.SetProgressInfo(true);
                    ServiceClient client = GetServiceClient(this.DeviceItem);
                    if (client == null)
                    {
                        throw new InvalidOperationException("client");
                    }

                    // Case-insensitive: "backup" becomes "backup.bin", while "backup.BIN" stays as
                    // it is.
                    filePath = filePath.EndsWith(BackupSuffixName, StringComparison.CurrentCultureIgnoreCase)
                                   ? filePath
                                   : filePath + BackupSuffixName;

                    // A backup to the computer is written on the device under a GUID name and
                    // copied later; a device backup uses the given path as its device file name.
                    string createFileName = isBackupToComputer ? Guid.NewGuid().ToString() : filePath;

                    // Only the GUID file is recorded, so RemoveDeviceTempFile never deletes a
                    // backup the user asked to keep on the device.
                    this.deviceTempFileName = isBackupToComputer ? createFileName : string.Empty;

                    try
                    {
                        int totalTime = 95;
                        // Zero or negative free space stops the run before anything is created.
                        if (BackupRestoreHelper.GetFreeSpace(this.DeviceItem) <= 0)
                        {
                            this.OperatorResult = BackupRestoreResult.NotEnoughDeviceSpace;
                            return;
                        }

                        if (isBackupToComputer)
                        {
                            // With a copy still to follow, the device phase gets 40 points:
                            // current 2 of max 5 gives 5 + (int)(40 * 2 / 5) = 21, ending at 45.
                            totalTime = BackupRestoreTime;
                            try
                            {
                                // A target folder that cannot be created gives AccessDenied, and a
                                // path that is too long gives PathTooLong, both before the device
                                // starts a backup.
                                if (!BackupRestoreHelper.CreateDirectory(Path.GetDirectoryName(filePath)))
                                {
                                    Trace.TraceInformation("backup failed in CreateDirectory()");
                                    this.OperatorResult = BackupRestoreResult.AccessDenied;
                                    return;
                                }
                            }
                            catch (PathTooLongException)
                            {
                                this.OperatorResult = BackupRestoreResult.PathTooLong;
                                return;
                            }
                        }

                        Trace.TraceInformation("Start to backup...");
                        string result = BackupRestoreService.backup(client, fileTitle, createFileName, null);
                        if (string.Equals(result, LowerCaseTrue, StringComparison.OrdinalIgnoreCase))
                        {
                            // Built before polling from the same directory name and GUID name the
                            // device was asked to write to.
                            string copyFileFrom = this.DeviceItem.DeviceUri + BackupRestoreService.getDirectoryName(client, null) + "/" + createFileName;

                            BackupRestoreStatusResult statusInfo = BackupRestoreService.getStatus(client, null);
                            while (statusInfo.status.activityStatus == 3 ||
                                   statusInfo.status.activityStatus == 2)
                            {
                                Thread.Sleep(1000);
                                statusInfo = BackupRestoreService.getStatus(client, null);
                                if (statusInfo.status.progressStatus != null)
                                {
                                    Trace.TraceInformation(statusInfo.status.progressStatus.message);
                                    int current = statusInfo.status.progressStatus.handler.current;
                                    int max = statusInfo.status.progressStatus.handler.max;
                                    this.CurrentTotalProgress = StartPointTime + (int)((double)totalTime * current / max);
                                }

                                if (this.IsCanceled)
                                {
                                    BackupRestoreService.cancel(client, null);
                                }
                            }

                            if (statusInfo.status.activityStatus == 4)
                            {
                                Trace.TraceInformation("backup successfully");
                                if (isBackupToComputer)
                                {
                                    // A Cancel during polling sets this flag, so a canceled run
                                    // stops here before copying; the finally sets it again.
                                    if (this.IsBackupRestoreFinished)
                                    {
                                        return;
                                    }

                                    // Marks the end of the device phase: 5 + 40 = 45 before the
                                    // copy adds its 40.
                                    this.CurrentTotalProgress = StartPointTime + totalTime;

                                    Uri copyFromUri = new Uri(copyFileFrom);

                                    // Checks that the PC target has room for the device file
                                    // before copying.
                                    BackupRestoreResult checkResult = BackupRestoreHelper.CheckPCDiskSpace(filePath, copyFromUri);
                                    if (checkResult != BackupRestoreResult.Succeeded)
                                    {
                                        this.OperatorResult = checkResult;
                                        return;
                                    }
                                    
                                    Trace.TraceInformation("Start to copy file to PC...");
                                    // The copy callback removes the temp device file when done and
                                    // sets the result, the finished flag and 100 percent; a failed
                                    // copy replaces that result.
                                    CopyResult copyResult = DeviceOperationHelper.Copy(this.DeviceItem, copyFromUri, new Uri(filePath),
                                                                          null, 4, new CopyProgress(client, createFileName, true, this));

                                    if (copyResult.Result != ItemResult.Succeeded)
                                    {
                                        this.OperatorResult = BackupRestoreHelper.GetBackupRestoreResult(copyResult.Result);
                                    }
                                }
                                else
                                {
                                    Trace.TraceInformation("backup successfully");

                                    // After a cancel the finished device backup is deleted and the
                                    // result stays as Cancel set it; otherwise the run is
                                    // Succeeded.
                                    if (this.IsCanceled)
                                    {
                                        this.RemoveDeviceFile(createFileName);
                                    }
                                    else
                                    {
                                        this.OperatorResult = BackupRestoreResult.Succeeded;
                                    }
                                }
                            }
                            else
                            {
                                // Any final status other than 4 counts as a failed backup.
                                Trace.TraceInformation("backup failed in getStatus()");
                                this.OperatorResult = BackupRestoreResult.Failed;
                            }
                        }
                        else
                        {
                            Trace.TraceInformation("backup failed in backup()");
                            this.OperatorResult = BackupRestoreResult.Failed;
                        }
                    }
                    catch (ServiceClientException ex)
                    {
                        Trace.TraceInformation("Backup failed: " + ex.Message);
                        // Only ServiceClientException is turned into Failed; other exceptions
                        // leave the worker, and the finally still marks it finished.
                        this.OperatorResult = BackupRestoreResult.Failed;
                    }
                    finally
                    {
                        this.IsBackupRestoreFinished = true;
                    }
                }));
        }

        /// <summary>
        /// Restore
        /// </summary>
        /// <param name="fileFullName">FileFullName</param>
        /// <param name="isRestoreFromComputer">Restore from device or PC</param>
        /// <param name="listRestoreHandlerItems">the list of the handler to restore</param>
        public void ExecuteRestore(string fileFullName, bool isRestoreFromComputer, IList<RestoreHandlerInfo> listRestoreHandlerItems)
        {
            CustomThreadPool.QueueUserWorkItem(
                (() =>
                {
                    // Runs on the worker before anything else, so the state of a previous
                    // operation is reset here and not when the call is made.
                    this.SetProgressInfo(false);
                    ServiceClient client = GetServiceClient(this.DeviceItem);
                    if (client == null)
                    {
                        throw new InvalidOperationException("client");
                    }

                    // Null when no handler is checked; it is passed to the service as it is.
                    string handlers = BackupRestoreOperator.GetRestoreHandlers(listRestoreHandlerItems);                

                    // SetProgressInfo has just cleared the flag, so it is true here only when a
                    // Cancel came in between, and the run then stops before any device work.
                    if (this.IsBackupRestoreFinished)
                    {
                        return;
                    }

                    try
                    {
                        if (isRestoreFromComputer)
                        {
                            this.RestoreFromPC(client, fileFullName, handlers);
                        }
                        else
                        {
                            this.RestoreFromDevice(client, fileFullName, handlers);
                        }
                    }
                    catch (ServiceClientException ex)
                    {
                        Trace.TraceInformation("restore failed: " + ex.Message);
                        // A service error in either restore path becomes Failed, unless a cancel
                        // holds the result.
                        this.OperatorResult = BackupRestoreResult.Failed;
                    }
                    finally
                    {
                        this.IsBackupRestoreFinished = true;
                    }
                }));
        }

        #endregion // Local

        /// <summary>
        /// Cancel the whole backup or restore
        /// </summary>
        /// <param name="isDisconnected">device is disconnected or not</param>
        public void Cancel(bool isDisconnected)
        {
            // Sets the flag first, so later OperatorResult writes from the worker are ignored and
            // the result chosen here stays; the device itself is told to cancel by the running
            // polling loop.
            this.IsCanceled = true;
            this.operatorResult = isDisconnected ? BackupRestoreResult.DeviceDisconnected : BackupRestoreResult.Cancel;
            // Progress goes back to 0 without a change notification, since the field is written
            // directly.
            Interlocked.Exchange(ref this.currentTotalProgress, 0);
            this.IsBackupRestoreFinished = true;
        }

        /// <summary>
        /// Get RestoreHandlerInfo list
        /// </summary>
        /// <param name="itemInfo">RestoreItemInfo</param>
        /// <returns>RestoreHandlerInfo list</returns>
        public IList<RestoreHandlerInfo> GetHandlerInfos(RestoreItemInfo itemInfo)
        {
            if (itemInfo == null)
            {
                throw new ArgumentNullException("itemInfo");
            }

            ServiceClient client = GetServiceClient(this.DeviceItem);
            if (client == null)
            {
                throw new InvalidOperationException("client");
            }

            IList<RestoreHandlerInfo> newRestoreHandlerInfos = new List<RestoreHandlerInfo>();
            try
            {
                // For a PC file this returns every handler the service reports, not a list read
                // from the file.
                if (itemInfo.IsBackupFileFromComputer)
                {
                    newRestoreHandlerInfos = this.GetHandlerInfosFromPC();
                }
                else
                {
                    if (itemInfo.RestoreHandlerInfos == null || newRestoreHandlerInfos.Count <= 0)
                    {
                        // For a device file the handlers come from the file's details on the
                        // device, minus Applications.
                        BackupFileInfoResult info = BackupRestoreService.getDetails(client, itemInfo.BackupFilePath, null);
                        foreach (string handlerName in info.value.handlers)
                        {
                            if (handlerName != ApplicationHandler)
                            {
                                newRestoreHandlerInfos.Add(new RestoreHandlerInfo(handlerName));
                            }
                        }
                    }
                    else
                    {
                        newRestoreHandlerInfos = itemInfo.RestoreHandlerInfos;
                    }
                }
            }
            catch (ServiceClientException ex)
            {
                // A failed request is only logged and the list built so far is returned.
                System.Diagnostics.Trace.TraceInformation("getDetails failed: " + ex.Message);
            }

            return newRestoreHandlerInfos;
        }

        /// <summary>
        /// Remove device temp file
        /// </summary>
        public void RemoveDeviceTempFile()
        {
            // Does nothing after a device-only run, because the recorded name is empty then.
            this.RemoveDeviceFile(this.deviceTempFileName);
        }

        /// <summary>
        /// Check file is good or not
        /// </summary>
        /// <param name="filePath">file path</param>
        /// <returns>is good or not</returns>
        public bool IsGoodBackupFile(string filePath)
        { 
            try
            {
                // A file counts as good only when its backup info can be read and records the
                // current device's ID; exceptions from reading it reach the caller unchanged.
                BackupInfo info = BackupFile.getBackupInfo(filePath);
                return info != null && this.GetDeviceID() == info.deviceId;
            }
            catch
            {                
                throw;
            }
        }

        /// <summary>
        /// Confirm the file is Exist
        /// </summary>
        /// <param name="fileName">file name</param>
        /// <returns>exists or not</returns>
        public bool IsBackupFileExist(string fileName)
        {
            try
            {
                // The path is the service's directory path on the device, a slash and the name,
                // and it is checked through the device URL; exceptions reach the caller unchanged.
                string fileUri = BackupRestoreService.getDirectoryPath(GetServiceClient(this.DeviceItem), null) + "/" + fileName;
                return DeviceAccessHelper.IsFileExistOnDevice(this.DeviceItem.DeviceUrl, fileUri);
            }
            catch
            {                
                throw;
            }
        }

        #endregion

        #region Private Class: CopyProgress

        /// <summary>
        /// Copy file in PC to device
        /// </summary>
        private class CopyProgress : INMDSProgressCallback
        {
            /// <summary>
            /// The operator whose progress, result and finished flag the callback updates once the
            /// copy completes.
            /// </summary>
            private readonly BackupRestoreOperator backupRestoreOperator;
            /// <summary>
            /// Comma list of handlers for the restore that follows a PC-to-device copy; null for a
            /// backup.
            /// </summary>
            private readonly string handlers;
            /// <summary>
            /// True after copying a backup to the PC, where the callback only removes the device
            /// file; false when the copied file must be restored first.
            /// </summary>
            private readonly bool isBackup;
            private readonly ServiceClient client;
            /// <summary>
            /// The GUID name of the file on the device that the callback restores and then removes.
            /// </summary>
            private readonly string fileName;

            /// <summary>
            /// Used for backups, which need no handler list.
            /// </summary>
            public CopyProgress(ServiceClient client, string fileName, bool isBackup, BackupRestoreOperator backupRestoreOperator)
                : this(client, fileName, isBackup, backupRestoreOperator, null)
            {
            }

            public CopyProgress(ServiceClient client, string fileName, bool isBackup, BackupRestoreOperator backupRestoreOperator, string handlers)
            {
                // Both values are needed later to address the device file; a null operator is not
                // checked here.
                if (client == null)
                {
                    throw new ArgumentNullException("client");
                }

                if (fileName == null)
                {
                    throw new ArgumentNullException("fileName");
                }

                this.client = client;
                this.fileName = fileName;
                this.isBackup = isBackup;
                this.handlers = handlers;
                this.backupRestoreOperator = backupRestoreOperator;
            }

            /// <summary>
            /// Only the call where done equals total does any work, so reports of partial progress
            /// are ignored.
            /// </summary>
            public void Progress(int lDone, int lTotal, string bstrCurrentUri, int hrCallbackReason)
            {
                if (lDone == lTotal)
                {
                    Trace.TraceInformation("Copy file successfully");
                    // Adds the copy's 40 points: a backup goes from 45 to 85, a restore from the
                    // PC goes from 5 to 45.
                    this.backupRestoreOperator.CurrentTotalProgress += CopyFileTime;

                    // if the backup or restore is finish(at the user's cancel), do not go on!
                    if (this.backupRestoreOperator.IsBackupRestoreFinished)
                    {
                        return;
                    }

                    // A restore from the PC runs the device restore on the copied file before that
                    // file is removed.
                    if (!this.isBackup)
                    {
                        this.ExecuteRestore();
                    }

                    // Runs after the restore too, so the GUID copy is removed whatever the
                    // restore's outcome.
                    this.RemoveCopyFile();
                }
            }

            /// <summary>
            /// Remove copy file
            /// </summary>
            private void RemoveCopyFile()
            {
                // Removes the GUID file; a device answer other than "true" or a service error
                // makes the result Failed, unless a cancel holds it.
                try
                {
                    string result = BackupRestoreService.remove(this.client, this.fileName, null);
                    if (string.Equals(result, LowerCaseTrue, StringComparison.OrdinalIgnoreCase))
                    {
                        // Progress reaches 100 when the device answers "true", and a backup is
                        // Succeeded (a restore keeps its own result); the finished flag is set
                        // whatever the outcome.
                        this.backupRestoreOperator.CurrentTotalProgress = TotalTime;
                        if (this.isBackup)
                        {
                            this.backupRestoreOperator.OperatorResult = BackupRestoreResult.Succeeded;
                        }
                    }
                    else
                    {
                        this.backupRestoreOperator.OperatorResult = BackupRestoreResult.Failed;
                    }
                }
                catch (ServiceClientException ex)
                {
                    Trace.TraceInformation("remove failed: " + ex.Message);
                    this.backupRestoreOperator.OperatorResult = BackupRestoreResult.Failed;
                }
                finally
                {
                    this.backupRestoreOperator.IsBackupRestoreFinished = true;
                }
            }

            /// <summary>
            /// Restore the copied file on the device
            /// </summary>
            private void ExecuteRestore()
            {
                // Restores the copied GUID file, setting the result and the finished flag itself;
                // RemoveCopyFile runs after it and sets the flag again.
                try
                {
                    // The copy is looked up under its GUID name; if it is not there, the result is
                    // FileInvalid and no restore is started.
                    if (!this.backupRestoreOperator.IsBackupFileExist(this.fileName))
                    {
                        Trace.TraceInformation("restore failed: File is not exist!");
                        this.backupRestoreOperator.OperatorResult = BackupRestoreResult.FileInvalid;
                        return;
                    }

                    Trace.TraceInformation("Start to restore...");
                    string result = BackupRestoreService.restore(this.client, this.fileName, this.handlers, null);
                    if (string.Equals(result, LowerCaseTrue, StringComparison.OrdinalIgnoreCase))
                    {
                        BackupRestoreStatusResult statusInfo = BackupRestoreService.getStatus(this.client, null);
                        while (statusInfo.status.activityStatus == 3 ||
                               statusInfo.status.activityStatus == 2)
                        {
                            Thread.Sleep(1000);
                            statusInfo = BackupRestoreService.getStatus(this.client, null);
                            if (statusInfo.status.progressStatus != null)
                            {
                                int current = statusInfo.status.progressStatus.handler.current;
                                int max = statusInfo.status.progressStatus.handler.max;
                                // Continues from the 45 reached after the copy: current 3 of max 4
                                // gives 45 + (int)(40.0 * 3 / 4) = 75, and a finished restore
                                // reaches 85 before removal sets 100.
                                this.backupRestoreOperator.CurrentTotalProgress = 45 + (int)(40.0 * current / max);
                            }

                            // As in the other loops, cancel is sent on every poll until the device
                            // leaves states 2 and 3.
                            if (this.backupRestoreOperator.IsCanceled)
                            {
                                BackupRestoreService.cancel(this.client, null);
                            }
                        }

                        // Only status 4 makes the restore Succeeded; any other final status is
                        // Failed.
                        if (statusInfo.status.activityStatus == 4)
                        {
                            Trace.TraceInformation("restore successfully");
                            this.backupRestoreOperator.OperatorResult = BackupRestoreResult.Succeeded;
                        }
                        else
                        {
                            Trace.TraceInformation("restore failed in getStatus()");
                            this.backupRestoreOperator.OperatorResult = BackupRestoreResult.Failed;
                        }
                    }
                    else
                    {
                        Trace.TraceInformation("restore failed in restore()");
                        this.backupRestoreOperator.OperatorResult = BackupRestoreResult.Failed;
                    }
                }
                catch (ServiceClientException ex)
                {
                    Trace.TraceInformation("restore failed: " + ex.Message);
                    this.backupRestoreOperator.OperatorResult = BackupRestoreResult.Failed;
                }
                finally
                {
                    // Marks the run finished even on an error, before RemoveCopyFile removes the
                    // copied file.
                    this.backupRestoreOperator.IsBackupRestoreFinished = true;
                }
            }
        }

        #endregion

        #endregion
    }
}
