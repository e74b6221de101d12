// Stand-in for the desktop program's toolkit (not in this repo): sorting exceptions by their cause.

namespace Nero.Framework.Toolkit
{
    using System;
    using System.IO;
    using System.Security;

    /// <summary>
    /// Tells what kind of failure an exception stands for.
    /// </summary>
    public static class ExceptionExtensions
    {
        #region Methods

        /// <summary>
        /// Gets a value indicating whether the exception comes from file or folder access (IO errors, denied
        /// access, security).
        /// </summary>
        public static bool IsIORelatedException(this Exception exception)
        {
            return exception is IOException || exception is UnauthorizedAccessException || exception is SecurityException;
        }

        #endregion Methods
    }
}
