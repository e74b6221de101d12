/*
 * Builds the device-side list of media items for a sync pass. GetData first reads, from the sync
 * media library, the records for the engine's target and source drive pair. It then resolves each
 * record's file in the device library, drops deleted files, and wraps the rest as operating items
 * tagged with the engine's device. PerformInit must run first, since every step reads the stored
 * engine data, which must be an OlympSyncEngineData.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using DeviceSync.MediaSync;
using DeviceSync.SyncImpl;
using Nero.MediaLibrary;
using Nero.Framework.MediaLibrary;
using SyncLibrary;
using SyncLibrary.Framework;

namespace DeviceSync
{
    public class MediaDeviceDataProvider : ISyncDataProvider
    {
        #region Fields

        /// <summary>
        /// Set by PerformInit and null until then, so calling GetData earlier throws
        /// NullReferenceException when a drive is read through the cast.
        /// </summary>
        private SyncEngineData syncEngineData;

        #endregion Fields

        #region Methods

        /// <summary>
        /// Lazy: each File lookup by FKFile happens only as the caller enumerates, and GetData
        /// forces it with ToList inside the device-library callback.
        /// </summary>
        private IEnumerable<File> GetFiles(Entities entities, IList<SyncFileItem> items)
        {
            foreach (SyncFileItem item in items)
            {
                yield return File.GetFile(entities, item.FKFile);
            }
        }

        /// <summary>
        /// Also lazy, so DeviceItem is read at enumeration time; it is cast with as, so a device
        /// object of another type leaves Device null instead of throwing.
        /// </summary>
        private IEnumerable<SyncOperatingMediaItem> GetOperatingMediaItems(IList<SyncFileItem> items)
        {
            foreach (var item in items)
            {
                yield return new SyncOperatingMediaItem(item)
                                 {
                                     Device = ((OlympSyncEngineData)this.syncEngineData).DeviceItem as Nero.DeviceManagerLibrary.DeviceItem,
                                     FKSource = item.FKSource,
                                     FKTarget = item.FKTarget,
                                     FKFile = item.FKFile,
                                     FKList = item.FKList
                                 };
            }
        }

        public void PerformInit(SyncEngineData engineData)
        {
            this.syncEngineData = engineData;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        public IEnumerable<T> GetData<T>()
        {
            IList<SyncFileItem> targetFileItems = null;

            IList<SyncFileItem> fileItemsFromSyncFile = null;

            // This callback fills targetFileItems and the next one reads it, so the second relies
            // on this one having run first; the lookup takes the target drive before the source
            // drive.
            SyncMediaLibraryAdapter.Instance.Invoke((syncMediaLibrary) =>
                                                        {
                                                            targetFileItems =
                                                                Right.GetItemByDriveKey(
                                                                    syncMediaLibrary.SyncEntities,
                                                                    ((OlympSyncEngineData)this.syncEngineData).
                                                                        TargetDrive,
                                                                    ((OlympSyncEngineData)this.syncEngineData).
                                                                        SourceDrive).Select(
                                                                            item => new SyncFileItem(item)).ToList();
                                                        });

            MediaLibraries.DeviceLibrary.Invoke((deviceMediaLibrary) =>
                                                    {
                                                        // Files flagged IsDeleted are dropped; e.g. three
                                                        // records whose files include one deleted yield two
                                                        // items, each rebuilt from its File with the same
                                                        // drive pair.
                                                        fileItemsFromSyncFile =
                                                        this.GetFiles(
                                                            deviceMediaLibrary.Entities,
                                                            targetFileItems).Where(
                                                                file => file.IsDeleted == false).Select(
                                                                    item =>
                                                                    new SyncFileItem(
                                                                        item,
                                                                        ((OlympSyncEngineData)this.syncEngineData).
                                                                            TargetDrive,
                                                                        ((OlympSyncEngineData)this.syncEngineData).
                                                                            SourceDrive)).ToList();
                                                    },
                                                DispatcherPriority.Normal);

            // Not materialised: the wrapping runs only when the caller enumerates the result.
            IEnumerable<SyncOperatingMediaItem> operatingMediaItems = GetOperatingMediaItems(fileItemsFromSyncFile);

            // The as cast yields null when the sequence is not an IEnumerable<T>; T as
            // SyncOperatingMediaItem always converts.
            return operatingMediaItems as IEnumerable<T>;
        }

        public void PerformCleanup()
        {
        }

        #endregion Methods
    }
}
