// Stand-in for the sync engine of the desktop program's sync library (not in this repo): which address book a
// contact result belongs to. Unknown and None are one value.
namespace SyncLibrary.Framework
{
    /// <summary>
    /// The address book that a result belongs to.
    /// </summary>
    public enum SyncOutlookResult
    {
        /// <summary>
        /// None (the default value).
        /// </summary>
        Unknown,

        /// <summary>
        /// Unknown, under the name that SyncFacade uses.
        /// </summary>
        None = Unknown,

        /// <summary>
        /// Outlook.
        /// </summary>
        Outlook,

        /// <summary>
        /// Outlook Express.
        /// </summary>
        OutlookExpress,
    }
}
