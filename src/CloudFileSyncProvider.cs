/*
 * Supplies the item lists that the cloud-file comparison reads. The PC-side provider returns an
 * empty list. The device-side provider keeps the engine data given in PerformInit and, when asked,
 * turns the engine data's media items into operating items with their foreign keys set. That
 * conversion is lazy, so items are built only as the caller enumerates them.
 */
namespace DeviceSync
{
    using System.Collections.Generic;

    using Ellemex.MediaLibrary;
    using Ellemex.DeviceManagerLibrary;
    using Olymp.DeviceOperations;
    using SyncLibrary;
    using SyncLibrary.Framework;
    using MediaSync;


    public class CloudFilePCDataProvider : ISyncDataProvider
    {
        #region ISyncDataProvider Members
        public void PerformInit(SyncEngineData engineData)
        {
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        public IEnumerable<T> GetData<T>()
        {
            IList<OperatingMediaItem> itemList = new List<OperatingMediaItem>();

            return itemList as IEnumerable<T>;
        }

        public void PerformCleanup()
        {
        }
        #endregion
    }

    public class CloudFileDeviceDataProvider : ISyncDataProvider
    {
        private SyncEngineData syncEngineData;

        #region ISyncDataProvider Members

        /// <summary>
        /// Each media item becomes an operating item. For a SyncFileItem, its FKTarget becomes the
        /// new FKSource, FKTarget is reset to 0 and FKFile is kept; any other item gets all three
        /// keys set to 0. CreateOperatingItem must return an OperatingMediaItem, or the as-cast
        /// leaves opItem null.
        /// </summary>
        private IEnumerable<OperatingMediaItem> GetOperatingMediaItems(IList<IMediaItem> items)
        {
            foreach (IMediaItem item in items)
            {
                OperatingMediaItem opItem =
                    DeviceOperationHelper.CreateOperatingItem(item, null) as OperatingMediaItem;

                SyncFileItem syncItem = item as SyncFileItem;

                if (syncItem != null)
                {
                    opItem.FKSource = syncItem.FKTarget;
                    opItem.FKTarget = 0;
                    opItem.FKFile = syncItem.FKFile;
                }
                else
                {
                    opItem.FKSource = 0;
                    opItem.FKTarget = 0;
                    opItem.FKFile = 0;
                }

                yield return opItem;
            }
        }

        public void PerformInit(SyncEngineData engineData)
        {
            this.syncEngineData = engineData;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        public IEnumerable<T> GetData<T>()
        {
            // PerformInit must run first, and the engine data must be OlympSyncEngineData. The
            // items list is read here, but no item is converted until the returned sequence is
            // enumerated.
            IList<IMediaItem> mediaList = (this.syncEngineData as OlympSyncEngineData).Items;
            IEnumerable<OperatingMediaItem> itemList = this.GetOperatingMediaItems(mediaList);

            return itemList as IEnumerable<T>;
        }

        public void PerformCleanup() { }
        #endregion
    }
}
