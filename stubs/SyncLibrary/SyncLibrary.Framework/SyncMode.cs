// Stand-in for the sync engine of the desktop program's sync library (not in this repo): the sync modes. The host and
// the strategy factories name some modes two ways; each such pair is one value.
namespace SyncLibrary.Framework
{
    /// <summary>
    /// How a sync runs.
    /// </summary>
    public enum SyncMode
    {
        /// <summary>
        /// One way, only what changed since the last sync (media on other devices).
        /// </summary>
        Incremental,

        /// <summary>
        /// Incremental, under the name that the media factories use (the engine data goes from the
        /// PC, the source, to the device).
        /// </summary>
        FastSyncPCToDevice = Incremental,

        /// <summary>
        /// Incremental, under the name that the PIM factories use (one way, source to target).
        /// </summary>
        OneWayFast = Incremental,

        /// <summary>
        /// Two ways, keeping the changes of both sides (media on MediaHub devices, contacts after
        /// the first sync).
        /// </summary>
        Merge,

        /// <summary>
        /// Merge, under the name that the media factories use.
        /// </summary>
        FastSyncTwoWay = Merge,

        /// <summary>
        /// Merge, under the name that the PIM factories use.
        /// </summary>
        TwoWayFast = Merge,

        /// <summary>
        /// Two ways from a fresh read of both sides (contacts on the first sync).
        /// </summary>
        Overwrite,

        /// <summary>
        /// Overwrite, under the name that the media factories use.
        /// </summary>
        SlowSyncTwoWay = Overwrite,

        /// <summary>
        /// Overwrite, under the name that the PIM factories use.
        /// </summary>
        TwoWaySlow = Overwrite,

        /// <summary>
        /// Everything, as on the first sync of a device.
        /// </summary>
        Full,

        /// <summary>
        /// One way from the device to the PC, only what changed.
        /// </summary>
        FastSyncDeviceToPC,

        /// <summary>
        /// One way from a fresh read of both sides.
        /// </summary>
        OneWaySlow,

        /// <summary>
        /// Copy to the device, keeping files already there unless updated.
        /// </summary>
        SyncToDeviceUpdate,

        /// <summary>
        /// Copy to the device, overriding files already there when updated.
        /// </summary>
        SyncToDeviceOverride,

        /// <summary>
        /// Back up to a remote PC.
        /// </summary>
        BackupSyncToRemotePC,

        /// <summary>
        /// Sync to a remote PC.
        /// </summary>
        SyncToRemote,
    }
}
