/*
 * Checks the sync engine as SyncFacade wires it up. Each test gets a new phone from the
 * constructor, and NewDevice touches the facade so that its static constructor plugs the factories
 * into the locator, then clears the shared cancel flag. MediaData and PimData build engine data
 * the way the facade does, and PlaylistItems makes PC files and a playlist and asks the facade's
 * media helper for the items to sync. JoinFacade uses reflection to set the facade's device and
 * the report helper's engine data before the engine runs. The tests cover the types the factories
 * return, a full two-pass run with its reports, a cancel between executors and the rule that maps
 * setting keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using DeviceSync.MediaSync;
using Nero.DeviceManagerLibrary;
using Nero.MediaLibrary;
using SyncLibrary;
using SyncLibrary.Framework;
using Xunit;

namespace DeviceSync.Tests
{
    /// <summary>
    /// The sync engine as SyncFacade plugs the repo into it: what the service locator's factories hand out for the
    /// engine data that SyncFacade.Execute builds, the repo's two-pass run (ExecutorWithGetItemsFirst) with its
    /// reports, a cancel between the executors, and the settings key rule that picks which side wins.
    /// </summary>
    public class SyncEngineTests
    {
        /// <summary>
        /// Gives each test a phone of its own.
        /// </summary>
        public SyncEngineTests()
        {
            TestEnvironment.NewPhone();
        }

        /// <summary>
        /// These flags let reflection reach the non-public instance properties that JoinFacade
        /// sets.
        /// </summary>
        private const BindingFlags NonPublic = BindingFlags.Instance | BindingFlags.NonPublic;

        [Fact]
        public void LocatorGivesTheRepoExecutorAndRealStrategiesForEachEngineDataOfTheFacade()
        {
            DeviceItem device = NewDevice();
            SyncEngineHelper engine = SyncEngineHelper.Instance;
            // Each row holds the engine data followed by the expected executor, compare strategy
            // and transfer strategy types. Both media rows differ only in their compare strategy,
            // and so do both contacts rows.
            var cases = new[]
            {
                new object[] { MediaData(device, SyncMode.Incremental, new List<SyncFileItem>()), typeof(MediaSyncExecutor), typeof(MediaOneWayFastSyncCompareStrategy), typeof(MediaOneWaySlowSyncTransferStrategy) },
                new object[] { MediaData(device, SyncMode.Merge, new List<SyncFileItem>()), typeof(MediaSyncExecutor), typeof(MediaTwoWayFastSyncCompareStrategy), typeof(MediaOneWaySlowSyncTransferStrategy) },
                new object[] { PimData(device, SyncMode.Merge), typeof(PimSyncExecutor), typeof(PimTwoWayFastSyncCompareStrategy), typeof(TwoWayPimSyncTransferStrategy) },
                new object[] { PimData(device, SyncMode.Overwrite), typeof(PimSyncExecutor), typeof(PimTwoWaySlowSyncCompareStrategy), typeof(TwoWayPimSyncTransferStrategy) },
            };

            foreach (object[] row in cases)
            {
                var data = (SyncEngineData)row[0];
                SyncExecutor executor = engine.GetService<SyncExecutorFactory>().CreateInstance(data);
                // The compare strategy is asked for before the CompareStrategy property is read,
                // by reflection, from the executor's runtime type.
                executor.GetSyncCompareStrategy();
                object compare = executor.GetType().GetProperty("CompareStrategy").GetValue(executor);
                // The provider factory is chosen by data type and direction. Its source and target
                // providers then go to the transfer factory together with the mode.
                SyncTransferProviderAbstractFactory providers = engine.GetService<SyncTransferProviderFactory>().CreateProvider(data.SyncDataType, data.SyncDirection);
                SyncTransferStrategy transfer = engine.GetService<SyncTransferStrategyFactory>()
                    .CreateInstance(data.SyncDataType, data.SyncMode, providers.CreateSourceProvider(), providers.CreateTargetProvider());
                Assert.Equal(new[] { row[1], row[2], row[3] }, new object[] { executor.GetType(), compare.GetType(), transfer.GetType() });
            }
        }

        [Fact]
        public void EngineRunReportsTheTotalAndEachItemCopiedToThePhone()
        {
            DeviceItem device = NewDevice();
            string id = device.DeviceId;
            // PlaylistItems gives two items, a picture and a song, which is why the total and the
            // countdown are both 2.
            OlympSyncEngineData data = MediaData(device, SyncMode.Incremental, PlaylistItems(device, id));
            int total = -1;
            var results = new List<SyncItemOperationResult>();
            // There is one signal per item. Results may arrive on other threads, which is why the
            // list is locked and the test waits on the countdown instead of reading the list right
            // away.
            var done = new CountdownEvent(2);
            data.SyncItemTotalCountChanged += (sender, e) => total = e.TotalCount;
            data.SyncItemRunCompleted += (sender, e) =>
            {
                lock (results)
                {
                    results.Add(e.SyncItemOperationResult);
                }

                done.Signal();
            };
            // The device tasks report to the facade's engine data, so this has to be set before
            // the engine starts.
            JoinFacade(device, data);

            new SyncEngine(new List<SyncEngineData> { data }).ExecutorWithGetItemsFirst();

            Assert.Equal(2, total);
            Assert.True(done.Wait(30000), "Not every item reported its result.");
            Assert.Equal(new[] { SyncItemOperationResult.Success, SyncItemOperationResult.Success }, results.ToArray());
            // Files are found by the id in their names, and their contents are sorted, so the
            // order in which the engine copies them does not matter.
            string[] copies = Directory.GetFiles(TestEnvironment.PhoneStorage, "*" + id + ".*", SearchOption.AllDirectories);
            Assert.Equal(new[] { "picture " + id, "song " + id }, copies.Select(File.ReadAllText).OrderBy(text => text));
        }

        [Fact]
        public void CancelWhileTheFirstExecutorReportsStopsEveryTransfer()
        {
            DeviceItem device = NewDevice();
            OlympSyncEngineData first = MediaData(device, SyncMode.Incremental, PlaylistItems(device, device.DeviceId + "a"));
            OlympSyncEngineData second = MediaData(device, SyncMode.Incremental, PlaylistItems(device, device.DeviceId + "b"));
            int reported = 0;
            int handled = 0;
            // Cancelling inside the first executor's total count report falls after its items are
            // gathered and before any of them is handled.
            first.SyncItemTotalCountChanged += (sender, e) =>
            {
                reported = e.TotalCount;
                SyncFacade.Instance.Cancel();
            };
            foreach (OlympSyncEngineData data in new[] { first, second })
            {
                // Both working and completed events of both executors count, so 0 means no item of
                // either was started.
                data.SyncItemWorking += (sender, e) => handled++;
                data.SyncItemRunCompleted += (sender, e) => handled++;
            }

            JoinFacade(device, first);
            try
            {
                new SyncEngine(new List<SyncEngineData> { first, second }).ExecutorWithGetItemsFirst();
            }
            finally
            {
                // The cancel flag lives on the shared helper instance, so it is cleared even on
                // failure so that later tests can run.
                SyncEngineHelper.Instance.IsCanceled = false;
            }

            // The first executor still reported its 2 items before the cancel took effect.
            Assert.Equal(2, reported);
            Assert.Equal(0, handled);
        }

        [Fact]
        public void SettingKeysAreCaseSensitiveAnUnknownOneLetsThePcWinAndNoneIsNone()
        {
            Assert.Equal(SyncReminder.KeepTheNewerOne, SyncSettingHelper.GetSyncReminderByKey("KeepTheNewerOne"));
            Assert.Equal(SyncReminder.OverwriteSource, SyncSettingHelper.GetSyncReminderByKey("OverwriteSource"));
            // Matching is case sensitive: the lower-case key is not recognised and falls back to
            // OverwriteTarget.
            Assert.Equal(SyncReminder.OverwriteTarget, SyncSettingHelper.GetSyncReminderByKey("keepthenewerone"));
            Assert.Equal(SyncReminder.None, SyncSettingHelper.GetSyncReminderByKey(string.Empty));
            Assert.Equal(SyncReminder.None, SyncSettingHelper.GetSyncReminderByKey(null));
        }

        #region Helpers

        /// <summary>
        /// Makes a phone after the host has touched the facade, whose static constructor plugs in the locator.
        /// </summary>
        private static DeviceItem NewDevice()
        {
            // Root is touched for its setup, and the facade instance is touched so that its static
            // constructor has run before any factory is asked for.
            Assert.NotNull(TestEnvironment.Root);
            Assert.NotNull(SyncFacade.Instance);
            // An earlier test may have cancelled, and the engine helper shares that flag across
            // tests.
            SyncEngineHelper.Instance.IsCanceled = false;
            return new DeviceItem("engine" + Guid.NewGuid().ToString("N").Substring(0, 8), DeviceType.Phone);
        }

        /// <summary>
        /// Builds the media engine data as SyncFacade.Execute does.
        /// </summary>
        private static OlympSyncEngineData MediaData(DeviceItem device, SyncMode mode, IList<SyncFileItem> items)
        {
            // Source drive 0 is the PC and the target is the phone volume's drive key. Confirming
            // every transfer means no item waits for an answer.
            return new OlympSyncEngineData(items)
            {
                SyncMode = mode,
                SyncDirection = SyncDirection.SourceToTarget,
                SyncReminder = SyncReminder.OverwriteTarget,
                SyncDataType = SyncDataType.Media,
                SourceDrive = 0,
                TargetDrive = device.CurrentVolumeInfo.PKDrive,
                DeviceItem = device,
                ItemTransferConfirm = item => true
            };
        }

        /// <summary>
        /// Builds the contacts engine data of one account as SyncFacade.Execute does.
        /// </summary>
        private static OlympSyncEngineData PimData(DeviceItem device, SyncMode mode)
        {
            // Contacts data carries no file items, so null is passed for them.
            return new OlympSyncEngineData(null)
            {
                SyncMode = mode,
                SyncDirection = SyncDirection.SourceToTarget,
                SyncReminder = SyncReminder.KeepTheNewerOne,
                SyncDataType = SyncDataType.Pim,
                DeviceItem = device,
                PimAccountName = @"Outlook account - DOMAIN\user"
            };
        }

        /// <summary>
        /// Puts a picture and a song in a new PC playlist and gives the items that the facade syncs to a phone
        /// whose settings name that playlist.
        /// </summary>
        private static IList<SyncFileItem> PlaylistItems(DeviceItem device, string id)
        {
            // The playlist file below lists both media files by their bare names, and both sit in
            // the same folder as it.
            TestEnvironment.AddMediaFile(id + "/" + id + ".jpg", "picture " + id);
            TestEnvironment.AddMediaFile(id + "/" + id + ".mp3", "song " + id);
            TestEnvironment.AddMediaFile(id + "/List" + id + ".m3u", id + ".jpg\n" + id + ".mp3\n");
            // Single fails unless the PC library holds exactly one playlist with that name.
            long list = MediaLibraries.LocalLibrary.Invoke(lib => lib.Entities.Playlist.Single(item => item.Name == "List" + id).PKPlaylist, DispatcherPriority.Normal);
            // The settings select only this playlist's id, and its root is the media folder that
            // the files were added to.
            var settings = new SyncSettingData("OverwriteTarget", string.Empty, TestEnvironment.MediaFolder, new List<string>(), new List<long> { list },
                new List<long>(), new List<long>(), new List<string>(), new List<string>(), new List<string>());
            return SyncFacade.SyncFacadeMediaHelperFactory.GetMediaItems(device, settings);
        }

        /// <summary>
        /// Sets what SyncFacade.Execute sets before the engine runs: the device and the engine data to which the
        /// device tasks report.
        /// </summary>
        private static void JoinFacade(DeviceItem device, OlympSyncEngineData data)
        {
            // DeviceItem is non-public, so it is set by reflection on the facade's single
            // instance.
            typeof(SyncFacade).GetProperty("DeviceItem", NonPublic).SetValue(SyncFacade.Instance, device);
            // The report helper type is found by its name in the facade's assembly.
            Type helper = typeof(SyncFacade).Assembly.GetType("DeviceSync.MediaSyncReportHelper");
            // The helper's public static Instance is read first, and then its non-public
            // EngineData is set on that instance.
            helper.GetProperty("EngineData", NonPublic).SetValue(helper.GetProperty("Instance").GetValue(null), data);
        }

        #endregion
    }
}
