// Stand-in for the desktop program's library toolkit (not in this repo): marks in the trace that show when a
// part of the program started.

namespace Nero.Library.Diagnostics
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Writes timing marks to the trace.
    /// </summary>
    public static class Trace
    {
        #region Methods

        /// <summary>
        /// Writes the mark with the current time to the trace listeners.
        /// </summary>
        public static void SetMark(string mark)
        {
            System.Diagnostics.Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + mark, "Mark");
        }

        #endregion Methods
    }
}
