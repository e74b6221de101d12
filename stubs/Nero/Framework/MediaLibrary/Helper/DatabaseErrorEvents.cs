// Stand-in for the desktop program's media library helpers (not in this repo): the report that a database was
// found broken and was reset.

namespace Nero.Framework.MediaLibrary.Helper
{
    using System.Diagnostics;

    /// <summary>
    /// Reports database resets.
    /// </summary>
    public static class DatabaseErrorEvents
    {
        #region Methods

        /// <summary>
        /// Reports that the database of the sender was reset after an error.
        /// </summary>
        public static void ReportDatabaseResetOnError(object sender)
        {
            Trace.TraceWarning("Database reset after an error: " + sender);
        }

        #endregion Methods
    }
}
