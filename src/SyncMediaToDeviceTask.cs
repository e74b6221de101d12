using System.Collections.Generic;
using Nero.DeviceManagerLibrary;
using Olymp.DeviceOperations;

namespace DeviceSync
{
    /// <summary>
    /// Copies audio and video items to a connected device the way SyncImageToDeviceTask copies
    /// pictures: the same existing-file, free-space and update handling, with the target folders
    /// that SyncMediaToDeviceHelper.GetTargetFile gives audio (artist/album) and video
    /// (month.year/album).
    /// </summary>
    internal class SyncMediaToDeviceTask : SyncImageToDeviceTask
    {
        internal SyncMediaToDeviceTask(IEnumerable<IOperatingMediaItem> items, DeviceItem targetDevice)
            : base(items, targetDevice)
        {
        }
    }
}
