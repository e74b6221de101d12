using System.Diagnostics.CodeAnalysis;

namespace DeviceSync
{
    /// <summary>
    /// the status for the whole backup/restore process
    /// </summary>
    public enum BackupRestoreStatus
    {
        /// <summary>
        /// None
        /// </summary>
        None,
        /// <summary>
        /// Inactive
        /// </summary>
        Inactive,
        /// <summary>
        /// Triggered
        /// </summary>
        Triggered,
        /// <summary>
        /// Active
        /// </summary>
        Active,
        /// <summary>
        /// Success
        /// </summary>
        Success,
        /// <summary>
        /// Failed
        /// </summary>
        Failed
    }
}
