// Stand-in for the sync engine of the desktop program's sync library (not in this repo): the sync directions.
namespace SyncLibrary.Framework
{
    /// <summary>
    /// Which way a sync goes.
    /// </summary>
    public enum SyncDirection
    {
        /// <summary>
        /// From the source to the target.
        /// </summary>
        SourceToTarget,
    }
}
