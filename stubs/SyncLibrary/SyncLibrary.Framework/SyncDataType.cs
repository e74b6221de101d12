// Stand-in for the sync engine of the desktop program's sync library (not in this repo): the kinds of data.
namespace SyncLibrary.Framework
{
    /// <summary>
    /// The kind of data an engine data syncs.
    /// </summary>
    public enum SyncDataType
    {
        /// <summary>
        /// Media files.
        /// </summary>
        Media,

        /// <summary>
        /// Contacts of an address book account.
        /// </summary>
        Pim,

        /// <summary>
        /// Pim, under the name that SyncEngineExtensions uses.
        /// </summary>
        Contact = Pim,
    }
}
