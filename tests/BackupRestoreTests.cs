/*
 * Drives backup and restore through the shared BackupRestoreOperator.Instance, one operation at a
 * time. Connect points the singleton at the current phone, and Run starts an operation and blocks
 * until a worker thread reports it finished. PhoneRuns and WaitFor poll the phone's own status so
 * that a cancel or a disconnect lands while the phone is busy. The operator is a singleton, so
 * each test calls Connect to replace whatever device an earlier test left on it. The tests then
 * check OperatorResult, progress, which backup files are accepted and the handler lists offered
 * for a restore.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using DesktopClientLib.ServiceHttpClient;
using DesktopClientLib.Services;
using Nero.DeviceManagerLibrary;
using Xunit;

namespace DeviceSync.Tests
{
    /// <summary>
    /// Backup and restore of the phone as the host runs it through BackupRestoreOperator.Instance, and the rules it
    /// rests on: which backup files belong to the phone, and the results of a cancel and a disconnect.
    /// </summary>
    public class BackupRestoreTests
    {
        /// <summary>
        /// Gives each test a phone of its own.
        /// </summary>
        public BackupRestoreTests()
        {
            TestEnvironment.NewPhone();
        }

        [Fact]
        public void BackupToComputerAndRestoreBringBackARemovedPlaylistAndABackupStaysOnThePhone()
        {
            BackupRestoreOperator op = Connect();
            ServiceClient client = new ServiceClient(op.DeviceItem.DeviceUrl);
            // A random suffix keeps the name unique, so the Single lookup below finds only this
            // playlist.
            string playlist = "Kept " + Guid.NewGuid().ToString("N");
            MediaService.addPlaylists(client, new CollectionOfMSPlaylist { item = new[] { new MSPlaylist { name = playlist } } });
            // The path has no extension; the checks below expect the backup under this path with
            // ".bin" appended.
            string file = Path.Combine(TestEnvironment.Root, "backups", Guid.NewGuid().ToString("N"));

            // true asks for a backup to the computer; it must end Succeeded with progress at 100.
            Run(op, () => op.ExecuteBackup(true, "Before removal", file));
            Assert.Equal(BackupRestoreResult.Succeeded, op.OperatorResult);
            Assert.Equal(100, op.CurrentTotalProgress);
            Assert.True(op.IsGoodBackupFile(file + ".bin"));

            long id = MediaService.getPlaylists(client).item.Single(p => p.name == playlist).id.Value;
            MediaService.deletePlaylist(client, id);
            var handlers = op.LocalHandlerInfos;
            Assert.Equal(new[] { "Contacts", "Playlists" }, handlers.Select(h => h.HandlerName).OrderBy(n => n));
            // Unchecking Contacts leaves only Playlists to restore, so the deleted playlist coming
            // back shows that the checked handler ran.
            handlers.Single(h => h.HandlerName == "Contacts").IsChecked = false;
            Run(op, () => op.ExecuteRestore(file + ".bin", true, handlers));
            Assert.Equal(BackupRestoreResult.Succeeded, op.OperatorResult);
            Assert.Contains(MediaService.getPlaylists(client).item, p => p.name == playlist);

            string onPhone = "kept-" + Guid.NewGuid().ToString("N");
            // false keeps this backup on the phone; it is then expected in AllRestoreItemInfo with
            // its description as BackupFileName.
            Run(op, () => op.ExecuteBackup(false, "On the phone", onPhone));
            Assert.Equal(BackupRestoreResult.Succeeded, op.OperatorResult);
            Assert.True(op.IsBackupFileExist(onPhone + ".bin"));
            RestoreItemInfo item = op.AllRestoreItemInfo.Single(i => i.BackupFilePath == onPhone + ".bin");
            Assert.Equal("On the phone", item.BackupFileName);
            Assert.False(item.IsBackupFileFromComputer);
            // The handlers read from the phone-side backup must match those the computer-side
            // restore offered.
            Assert.Equal(new[] { "Contacts", "Playlists" }, op.GetHandlerInfos(item).Select(h => h.HandlerName).OrderBy(n => n));
        }

        [Fact]
        public void OnlyThisPhonesBackupsAreGoodAndFailuresAroundTheCopiesToAndFromTheComputerAreReported()
        {
            BackupRestoreOperator op = Connect();
            string file = Path.Combine(TestEnvironment.Root, "backups", Guid.NewGuid().ToString("N") + ".bin");
            // The phone's temp file is gone when the copy to the computer is done, so its removal fails.
            PropertyChangedEventHandler tempGone = (sender, e) =>
                {
                    if (e.PropertyName == "CurrentTotalProgress" && op.CurrentTotalProgress == 85)
                    {
                        op.RemoveDeviceTempFile();
                    }
                };
            op.PropertyChanged += tempGone;
            Run(op, () => op.ExecuteBackup(true, "Rules", file));
            // Unhooked so that later operations on the shared operator keep their temp file.
            op.PropertyChanged -= tempGone;
            Assert.Equal(BackupRestoreResult.Failed, op.OperatorResult);
            string notBackup = Path.Combine(TestEnvironment.Root, "backups", Guid.NewGuid().ToString("N") + ".bin");
            File.WriteAllText(notBackup, "no backup");

            // The file written before the failure still counts as a good backup.
            Assert.True(op.IsGoodBackupFile(file));
            Assert.False(op.IsGoodBackupFile(notBackup));
            Assert.False(op.IsGoodBackupFile(notBackup + ".missing"));
            // The same file is rejected once the operator's device has another id, so the check
            // depends on the connected phone as well as the file.
            op.DeviceItem = new DeviceItem("tst_other-phone", DeviceType.MediaHubDevice);
            Assert.False(op.IsGoodBackupFile(file));

            // Puts this phone back as the operator's device before the restore.
            op = Connect();
            Run(op, () => op.ExecuteRestore(notBackup, true, op.LocalHandlerInfos));
            Assert.Equal(BackupRestoreResult.Failed, op.OperatorResult);
        }

        [Fact]
        public void CancelAndDisconnectKeepTheirResults()
        {
            BackupRestoreOperator op = Connect();
            ServiceClient client = new ServiceClient(op.DeviceItem.DeviceUrl);
            string name = "canceled-" + Guid.NewGuid().ToString("N");
            // The cancel comes from the test thread inside start; Run's thread check ignores the
            // finished report this raises at once and waits for the worker's.
            Run(op, () =>
                {
                    op.ExecuteBackup(false, "Canceled", name);
                    // Waiting until the phone reports a running backup makes the cancel hit work
                    // in progress.
                    WaitFor(() => PhoneRuns(client));
                    op.Cancel(false);
                });
            Assert.Equal(BackupRestoreResult.Cancel, op.OperatorResult);
            Assert.False(op.IsBackupFileExist(name + ".bin"));

            string kept = "restored-" + Guid.NewGuid().ToString("N");
            Run(op, () => op.ExecuteBackup(false, "Restored", kept));
            // Moving the phone folder aside makes the phone unreachable partway through the
            // restore.
            string away = TestEnvironment.PhoneFolder + ".away";
            try
            {
                Run(op, () =>
                    {
                        op.ExecuteRestore(kept + ".bin", false, null);
                        WaitFor(() => PhoneRuns(client));
                        Directory.Move(TestEnvironment.PhoneFolder, away);
                        // After the phone has gone, the result is expected to stay
                        // DeviceDisconnected even though Cancel is called.
                        op.Cancel(true);
                    });
            }
            finally
            {
                // Moved back in finally, so later tests have their phone even if Run's assertion
                // fails; the wait lets the phone's restore stop first.
                Directory.Move(away, TestEnvironment.PhoneFolder);
                WaitFor(() => !PhoneRuns(client));
            }

            Assert.Equal(BackupRestoreResult.DeviceDisconnected, op.OperatorResult);
        }

        /// <summary>
        /// Gives the operator with the stand-in phone as its device: the phone's id is its folder's name, and the
        /// device id has four characters before it.
        /// </summary>
        private static BackupRestoreOperator Connect()
        {
            // The folder name is the phone id, and "tst_" is put before it to form the device id.
            string phoneId = Path.GetFileName(TestEnvironment.PhoneFolder);
            BackupRestoreOperator.Instance.DeviceItem = new DeviceItem("tst_" + phoneId, DeviceType.MediaHubDevice);
            return BackupRestoreOperator.Instance;
        }

        /// <summary>
        /// Starts an operation and waits until its worker has finished it (a cancel from this thread marks it
        /// finished at once) and no more changes follow.
        /// </summary>
        private static void Run(BackupRestoreOperator op, Action start)
        {
            // Kept so that the handler can tell the worker's report from one raised synchronously
            // on this thread.
            Thread host = Thread.CurrentThread;
            var over = new ManualResetEventSlim();
            PropertyChangedEventHandler handler = (sender, e) =>
                {
                    if (e.PropertyName == "IsBackupRestoreFinished" && op.IsBackupRestoreFinished && Thread.CurrentThread != host)
                    {
                        over.Set();
                    }
                };
            op.PropertyChanged += handler;
            try
            {
                start();
                // Fails the test if no report from a worker arrives within 60 seconds.
                Assert.True(over.Wait(TimeSpan.FromSeconds(60)));
                // Lets the property changes that follow the finished report settle before
                // OperatorResult is read.
                Thread.Sleep(300);
            }
            finally
            {
                op.PropertyChanged -= handler;
            }
        }

        private static bool PhoneRuns(ServiceClient client)
        {
            try
            {
                int status = BackupRestoreService.getStatus(client, null).status.activityStatus;
                return status == BackupRestoreService.BackupRunning || status == BackupRestoreService.RestoreRunning;
            }
            catch (ServiceClientException)
            {
                // An unreachable phone, such as one whose folder was moved away, counts as not
                // running.
                return false;
            }
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls every 20 ms up to 250 times, about five seconds, and returns without error on
            // timeout; the caller's next assertions catch a condition that stayed false.
            for (int i = 0; i < 250 && !condition(); i++)
            {
                Thread.Sleep(20);
            }
        }
    }
}
