/*
 * Sends new playlist items to a device. PerformInit stores the engine data. TransferNew later
 * reads the device from that engine data, so PerformInit must run first. Updates and deletes do
 * nothing. The factory pairs a null source provider with this class as the target.
 */
using Ellemex.DeviceManagerLibrary;
using Ellemex.MediaLibrary;
using Elnolin.DeviceOperations;
using SyncLibrary.Framework;
using SyncLibrary;

namespace DeviceSync
{
    public class ExternalPlaylistTransferProvider : ISyncTransferProvider
    {
        public ExternalPlaylistTransferProvider()
        {
        }

        public void TransferNew<T>(T data)
        {
            IPlaylistItem item = data as IPlaylistItem;

            ElnolinSyncEngineData engineData = EngineData as ElnolinSyncEngineData;
            // Any missing piece ends the call silently. This covers data that is not an
            // IPlaylistItem, an item with no playlist, a call before PerformInit, engine data of
            // another type, and a missing device.
            if (item == null || item.Playlist == null || engineData == null || engineData.DeviceItem == null)
            {
                return;
            }

            DeviceItem deviceItem = engineData.DeviceItem as DeviceItem;

            // The task manager comes from the item's own playlist, not from the engine.
            IDeviceTaskManager manager = item.Playlist.PlaylistApp;

            // Each call sends a one-element array, so each new item starts its own sync call for
            // its playlist name.
            IOperatingMediaItem[] operatingMediaItem = new[] { DeviceOperationHelper.CreateOperatingItem(item, deviceItem) };
            manager.SyncExternalPlaylistToDevice(operatingMediaItem,
                deviceItem,
                item.Playlist.PlaylistName);
        }

        public void TransferUpdate<T>(T data)
        {
        }

        public void TransferDelete<T>(T data)
        {
        }

        private SyncEngineData EngineData
        {
            get;
            set;
        }

        public void PerformInit(SyncEngineData engineData)
        {
            this.EngineData = engineData;
        }

        public void PerformCleanup()
        {
        }
    }

    public sealed class ExternalPlaylistTransferProviderFactory : SyncTransferProviderAbstractFactory
    {
        public ExternalPlaylistTransferProviderFactory()
        {
        }

        public ExternalPlaylistTransferProviderFactory(SyncDirection direction)
            : base(direction)
        {
        }

        public override ISyncTransferProvider CreateSourceProvider()
        {
            return new NullSyncTransferProvider();
        }

        public override ISyncTransferProvider CreateTargetProvider()
        {
            return new ExternalPlaylistTransferProvider();
        }
    }
}
