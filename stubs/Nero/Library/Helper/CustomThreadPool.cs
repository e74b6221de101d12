// Stand-in for the desktop program's library toolkit (not in this repo): the thread pool that runs short
// background work.

namespace Nero.Library.Helper
{
    using System;
    using System.Diagnostics;
    using System.Threading;

    /// <summary>
    /// Runs work items on pool threads.
    /// </summary>
    public static class CustomThreadPool
    {
        #region Methods

        /// <summary>
        /// Queues the action on a pool thread. An exception of the action is traced, so it does not end the
        /// process.
        /// </summary>
        public static void QueueUserWorkItem(Action action)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Trace.TraceError(ex.ToString());
                }
            });
        }

        #endregion Methods
    }
}
