// Stand-in for the desktop program's library toolkit (not in this repo): telling failures of the media COM
// components from others.

namespace Nero.Library.Extensions
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Tells what kind of failure an exception stands for.
    /// </summary>
    public static class ExceptionExtensions
    {
        #region Methods

        /// <summary>
        /// Gets a value indicating whether the exception comes from a COM component.
        /// </summary>
        public static bool IsSmmComException(this Exception exception)
        {
            return exception is COMException;
        }

        #endregion Methods
    }
}
