// Stand-in for the client of the service that runs on the phone (not in this repo): the phone's backup service.
// The stand-in phone writes its backups into <phone>/storage/Backup (so they are device files too); a backup holds,
// per handler, the files of the phone folder that keep that handler's data (see BackupFile for the format).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using DesktopClientLib.BackupTools;
using DesktopClientLib.ServiceHttpClient;

namespace DesktopClientLib.Services
{
    /// <summary>
    /// The phone's backup service. A backup or restore runs on the phone one handler at a time while the caller polls
    /// getStatus; the phone runs one of them at a time. The phone's id (written into its backups) is the name of the
    /// phone folder; a DeviceItem of this phone carries it after four characters of any kind, which
    /// BackupRestoreOperator drops before it compares.
    /// </summary>
    public static class BackupRestoreService
    {
        #region Constants

        /// <summary>
        /// The phone's backup folder, under its storage root.
        /// </summary>
        public const string BackupDirectoryName = "Backup";

        /// <summary>
        /// activityStatus: nothing has run.
        /// </summary>
        public const int Idle = 1;

        /// <summary>
        /// activityStatus: a backup is running.
        /// </summary>
        public const int BackupRunning = 2;

        /// <summary>
        /// activityStatus: a restore is running.
        /// </summary>
        public const int RestoreRunning = 3;

        /// <summary>
        /// activityStatus: the last backup or restore is done.
        /// </summary>
        public const int Done = 4;

        /// <summary>
        /// activityStatus: the last backup or restore was canceled.
        /// </summary>
        public const int Canceled = 5;

        /// <summary>
        /// activityStatus: the last backup or restore failed.
        /// </summary>
        public const int Failed = 6;

        /// <summary>
        /// The time the phone takes for one handler, in milliseconds (a backup of both handlers outlasts the
        /// caller's first one-second poll, so a cancel can reach it).
        /// </summary>
        private const int StepTime = 750;

        #endregion

        #region Fields

        /// <summary>
        /// The phone's handlers and the files (in the phone folder) that keep their data.
        /// </summary>
        private static readonly Dictionary<string, string[]> handlerFiles = new Dictionary<string, string[]>
        {
            { "Contacts", new[] { ContactsService.ContactsFileName, ContactsService.SyncControlFileName } },
            { "Playlists", new[] { "media.xml" } }
        };

        /// <summary>
        /// The state of the backup service of each phone, by phone folder.
        /// </summary>
        private static readonly Dictionary<string, Activity> activities = new Dictionary<string, Activity>();

        #endregion

        #region Folder

        /// <summary>
        /// Gets the name of the backup folder below the phone's storage root.
        /// </summary>
        public static string getDirectoryName(ServiceClient client, OnReadyStateChangeListener listener)
        {
            ContactsService.GetPhoneFolder(client);
            return BackupDirectoryName;
        }

        /// <summary>
        /// Gets the device path of the backup folder.
        /// </summary>
        public static string getDirectoryPath(ServiceClient client, OnReadyStateChangeListener listener)
        {
            return GetBackupFolder(client).Replace('\\', '/');
        }

        /// <summary>
        /// Gets the names of the files in the backup folder.
        /// </summary>
        public static BackupRestoreStringResult getFilenames(ServiceClient client, OnReadyStateChangeListener listener)
        {
            string folder = GetBackupFolder(client);
            return new BackupRestoreStringResult
            {
                value = Directory.Exists(folder) ? Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(name => name).ToArray() : new string[0]
            };
        }

        /// <summary>
        /// Gets the header of a backup file in the backup folder.
        /// </summary>
        public static BackupFileInfoResult getDetails(ServiceClient client, string fileName, OnReadyStateChangeListener listener)
        {
            BackupInfo info = BackupFile.getBackupInfo(Path.Combine(GetBackupFolder(client), fileName));
            if (info == null)
            {
                throw new ServiceClientException(fileName + " is no backup file.");
            }

            return new BackupFileInfoResult { value = info };
        }

        /// <summary>
        /// Gets the names of the phone's handlers.
        /// </summary>
        public static BackupRestoreStringResult getHandlers(ServiceClient client, OnReadyStateChangeListener listener)
        {
            ContactsService.GetPhoneFolder(client);
            return new BackupRestoreStringResult { value = handlerFiles.Keys.ToArray() };
        }

        /// <summary>
        /// Deletes a file of the backup folder; returns "true" when it was there.
        /// </summary>
        public static string remove(ServiceClient client, string fileName, OnReadyStateChangeListener listener)
        {
            string file = Path.Combine(GetBackupFolder(client), fileName);
            if (!File.Exists(file))
            {
                return "false";
            }

            File.Delete(file);
            return "true";
        }

        #endregion

        #region Backup and restore

        /// <summary>
        /// Starts a backup of all handlers into the backup folder under fileName; returns "true" when it started.
        /// </summary>
        public static string backup(ServiceClient client, string title, string fileName, OnReadyStateChangeListener listener)
        {
            string phoneFolder = ContactsService.GetPhoneFolder(client);
            string target = Path.Combine(GetBackupFolder(client), fileName);
            XElement file = new XElement(
                "backup",
                new XAttribute("deviceId", Path.GetFileName(phoneFolder.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar))),
                new XAttribute("title", title ?? string.Empty),
                new XAttribute("timestamp", (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds));
            return Start(client, BackupRunning, "Backing up", handlerFiles.Keys.ToArray(), handler =>
                {
                    XElement data = new XElement("handler", new XAttribute("name", handler));
                    foreach (string name in handlerFiles[handler].Where(name => File.Exists(Path.Combine(phoneFolder, name))))
                    {
                        data.Add(new XElement("file", new XAttribute("name", name), Convert.ToBase64String(File.ReadAllBytes(Path.Combine(phoneFolder, name)))));
                    }

                    file.Add(data);
                },
                () =>
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    file.Save(target);
                });
        }

        /// <summary>
        /// Starts a restore of the given handlers (comma separated; null: all) from a backup file in the backup folder;
        /// returns "true" when it started. The files of each handler become the ones in the backup.
        /// </summary>
        public static string restore(ServiceClient client, string fileName, string handlers, OnReadyStateChangeListener listener)
        {
            string phoneFolder = ContactsService.GetPhoneFolder(client);
            string source = Path.Combine(GetBackupFolder(client), fileName);
            if (BackupFile.getBackupInfo(source) == null)
            {
                return "false";
            }

            XElement file = XElement.Load(source);
            string[] chosen = file.Elements("handler").Select(h => (string)h.Attribute("name"))
                .Where(name => handlerFiles.ContainsKey(name) && (handlers == null || handlers.Split(',').Contains(name))).ToArray();
            if (chosen.Length == 0)
            {
                return "false";
            }

            return Start(client, RestoreRunning, "Restoring", chosen, handler =>
                {
                    XElement data = file.Elements("handler").First(h => (string)h.Attribute("name") == handler);
                    foreach (string name in handlerFiles[handler])
                    {
                        XElement saved = data.Elements("file").FirstOrDefault(f => (string)f.Attribute("name") == name);
                        if (saved != null)
                        {
                            File.WriteAllBytes(Path.Combine(phoneFolder, name), Convert.FromBase64String(saved.Value));
                        }
                        else
                        {
                            File.Delete(Path.Combine(phoneFolder, name));
                        }
                    }
                },
                () => { });
        }

        /// <summary>
        /// Gets the state of the phone's backup or restore.
        /// </summary>
        public static BackupRestoreStatusResult getStatus(ServiceClient client, OnReadyStateChangeListener listener)
        {
            Activity activity = GetActivity(client);
            lock (activity)
            {
                return new BackupRestoreStatusResult
                {
                    status = new BackupRestoreStatusInfo
                    {
                        activityStatus = activity.Status,
                        progressStatus = activity.Status == Idle ? null : new ProgressStatus
                        {
                            message = activity.Message,
                            handler = new HandlerProgress { current = activity.Current, max = activity.Max }
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Asks the running backup or restore to stop before its next handler; returns "true" when one was running.
        /// A canceled backup writes no file.
        /// </summary>
        public static string cancel(ServiceClient client, OnReadyStateChangeListener listener)
        {
            Activity activity = GetActivity(client);
            lock (activity)
            {
                bool running = activity.Status == BackupRunning || activity.Status == RestoreRunning;
                activity.CancelRequested = running;
                return running ? "true" : "false";
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Gets the local path of the phone's backup folder.
        /// </summary>
        private static string GetBackupFolder(ServiceClient client)
        {
            ContactsService.GetPhoneFolder(client);
            return Path.Combine(client.StorageFolder, BackupDirectoryName);
        }

        private static Activity GetActivity(ServiceClient client)
        {
            string phoneFolder = ContactsService.GetPhoneFolder(client).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            lock (activities)
            {
                Activity activity;
                if (!activities.TryGetValue(phoneFolder, out activity))
                {
                    activity = new Activity();
                    activities.Add(phoneFolder, activity);
                }

                return activity;
            }
        }

        /// <summary>
        /// Starts a backup or restore on a worker thread unless one is running; the worker runs each handler's step
        /// and then the finish, and sets the final state.
        /// </summary>
        private static string Start(ServiceClient client, int status, string verb, string[] handlers, Action<string> step, Action finish)
        {
            Activity activity = GetActivity(client);
            lock (activity)
            {
                if (activity.Status == BackupRunning || activity.Status == RestoreRunning)
                {
                    return "false";
                }

                activity.Status = status;
                activity.Message = verb;
                activity.Current = 0;
                activity.Max = handlers.Length;
                activity.CancelRequested = false;
            }

            Thread worker = new Thread(() =>
                {
                    int result = Done;
                    string message = verb + " done";
                    try
                    {
                        foreach (string handler in handlers)
                        {
                            lock (activity)
                            {
                                activity.Message = verb + " " + handler;
                            }

                            Thread.Sleep(StepTime);
                            bool stop;
                            lock (activity)
                            {
                                stop = activity.CancelRequested;
                            }

                            if (stop)
                            {
                                result = Canceled;
                                message = verb + " canceled";
                                break;
                            }

                            lock (ContactsService.fileLock)
                            {
                                step(handler);
                            }

                            lock (activity)
                            {
                                activity.Current++;
                            }
                        }

                        if (result == Done)
                        {
                            finish();
                        }
                    }
                    catch (Exception e)
                    {
                        result = Failed;
                        message = e.Message;
                    }

                    lock (activity)
                    {
                        activity.Status = result;
                        activity.Message = message;
                    }
                });
            worker.IsBackground = true;
            worker.Start();
            return "true";
        }

        #endregion

        #region Private Class: Activity

        /// <summary>
        /// The state of one phone's backup service.
        /// </summary>
        private class Activity
        {
            public Activity()
            {
                Status = Idle;
            }

            public int Status { get; set; }

            public string Message { get; set; }

            public int Current { get; set; }

            public int Max { get; set; }

            public bool CancelRequested { get; set; }
        }

        #endregion
    }
}
