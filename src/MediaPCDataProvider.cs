/*
 * Turns the engine's own item list into operating items for the PC side, pairing each with the
 * engine's source and target drives instead of the item's own. PerformInit must run first with an
 * OlympSyncEngineData.
 */
using System.Collections.Generic;
using System.Linq;
using DeviceSync.MediaSync;
using DeviceSync.SyncImpl;
using SyncLibrary;
using SyncLibrary.Framework;

namespace DeviceSync
{
    public class MediaPCDataProvider : ISyncDataProvider
    {
        #region Fields

        private SyncEngineData syncEngineData;

        #endregion Fields

        #region Methods

        public void PerformInit(SyncEngineData engineData)
        {
            syncEngineData = engineData;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        public IEnumerable<T> GetData<T>()
        {
            var items = ((OlympSyncEngineData)syncEngineData).Items;

            var operItems = new List<SyncOperatingMediaItem>();

            // OfType skips null entries; Items is null when the engine data came from the
            // parameterless constructor, and OfType then throws ArgumentNullException.
            IEnumerable<SyncFileItem> syncFileItems = items.OfType<SyncFileItem>();

            foreach (SyncFileItem syncItem in syncFileItems)
            {
                SyncOperatingMediaItem operItem = new SyncOperatingMediaItem(syncItem)
                {
                    FKSource = ((OlympSyncEngineData)syncEngineData).SourceDrive,
                    FKTarget = ((OlympSyncEngineData)syncEngineData).TargetDrive,
                    FKFile = syncItem.FKFile,
                    FKList = syncItem.FKList
                };
                operItems.Add(operItem);
            }
            // A List is built, so callers may enumerate the result repeatedly; the as cast yields
            // null unless that list is an IEnumerable<T>.
            return operItems as IEnumerable<T>;
        }

        public void PerformCleanup()
        {
        }

        #endregion Methods
    }
}
