// Stand-in for the sync engine of the desktop program's sync library (not in this repo): which side wins a conflict.
// The settings and the PIM compare name them two ways; each is one value.
namespace SyncLibrary.Framework
{
    /// <summary>
    /// Which side wins when both changed.
    /// </summary>
    public enum SyncReminder
    {
        /// <summary>
        /// Not set.
        /// </summary>
        None,

        /// <summary>
        /// The target wins: its changes overwrite the source.
        /// </summary>
        OverwriteSource,

        /// <summary>
        /// The source wins: its changes overwrite the target.
        /// </summary>
        OverwriteTarget,

        /// <summary>
        /// The newer change wins.
        /// </summary>
        KeepTheNewerOne,

        /// <summary>
        /// KeepTheNewerOne, under the name that the PIM code uses (last modified wins).
        /// </summary>
        Always = KeepTheNewerOne,

        /// <summary>
        /// OverwriteTarget, under the name that the PIM code uses (Outlook, the source, wins).
        /// </summary>
        Outlook = OverwriteTarget,

        /// <summary>
        /// OverwriteSource, under the name that the PIM code uses (the phone, the target, wins).
        /// </summary>
        Device = OverwriteSource,
    }
}
