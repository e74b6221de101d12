/*
 * Wraps one call to SyncFacade.UpdatePlaylistOnDevice as a low-priority Task, passing on unchanged
 * the device and playlist id list given at construction when ProcessChunk runs.
 */
using System.Collections.Generic;
using Nero.DeviceManagerLibrary;
using Nero.Framework.SmmBasics;

namespace DeviceSync
{
    internal sealed class UpdateDevicePlaylistTask : Task
    {
        public UpdateDevicePlaylistTask(DeviceItem deviceItem, IList<long> playlistIdList)
            : base(TaskPriority.Low)
        {
            this.deviceItem = deviceItem;
            this.playlistIdList = playlistIdList;
        }

        protected override bool ProcessChunk()
        {
            SyncFacade.UpdatePlaylistOnDevice(deviceItem, playlistIdList);

            return false;
        }

        private DeviceItem deviceItem;
        private IList<long> playlistIdList;
    }
}
