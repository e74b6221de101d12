// Stand-in for the sync engine of the desktop program's sync library (not in this repo): the status of an item that
// the compare found, and of an item being handled.
namespace SyncLibrary.Framework
{
    /// <summary>
    /// What happened to an item, or what is to be done with it.
    /// </summary>
    public enum SyncItemStatus
    {
        /// <summary>
        /// New on the source (the default value).
        /// </summary>
        New,

        /// <summary>
        /// Unchanged.
        /// </summary>
        Normal,

        /// <summary>
        /// Changed on the source: the same key now has another file.
        /// </summary>
        NewFKFile,

        /// <summary>
        /// Changed on the target.
        /// </summary>
        ModifiedFile,

        /// <summary>
        /// Deleted on the source.
        /// </summary>
        Deleted,

        /// <summary>
        /// Deleted on the target.
        /// </summary>
        DeletedOnTarget,

        /// <summary>
        /// To be deleted on the source.
        /// </summary>
        DeleteSource,

        /// <summary>
        /// To be deleted on the target.
        /// </summary>
        DeleteTarget,

        /// <summary>
        /// Being deleted.
        /// </summary>
        Deleting,

        /// <summary>
        /// To be created on the other side.
        /// </summary>
        Create,

        /// <summary>
        /// To be updated on the source.
        /// </summary>
        UpdateSource,

        /// <summary>
        /// To be updated on the target.
        /// </summary>
        UpdateTarget,

        /// <summary>
        /// The source to be overwritten with the target's state.
        /// </summary>
        OverwriteSource,

        /// <summary>
        /// The target to be overwritten with the source's state.
        /// </summary>
        OverwriteTarget,

        /// <summary>
        /// New on either side or on both.
        /// </summary>
        NewOnEitherOrBoth,

        /// <summary>
        /// Updated on either side.
        /// </summary>
        UpdatedOnEither,

        /// <summary>
        /// Deleted on either side.
        /// </summary>
        DeletedOnEither,
    }
}
