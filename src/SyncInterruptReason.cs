using System.Diagnostics.CodeAnalysis;

namespace DeviceSync
{
    /// <summary>
    /// Backup/Restore interrupt reason
    /// </summary>
    public enum SyncInterruptReason
    {
        /// <summary>
        /// There is not enough space on the PC
        /// </summary>
        NotEnoughSpaceOnPC,

        /// <summary>
        /// There is not enough space on the device
        /// </summary>
        NotEnoughSpaceOnDevice
    }

}
