// Stand-in for the desktop program's media library helpers (not in this repo): the work queue of one dispatcher
// thread. Mono's Dispatcher runs BeginInvoke but not Invoke (a second Invoke from another thread never returns,
// Invoke(Action) is not implemented), so every call here goes through BeginInvoke and waits for its own signal.

namespace Nero.Framework.MediaLibrary.Helper
{
    using System;
    using System.Reflection;
    using System.Runtime.ExceptionServices;
    using System.Threading;
    using System.Windows.Threading;

    /// <summary>
    /// Runs delegates on the thread of one dispatcher; Invoke waits for the result and passes on the exception.
    /// </summary>
    public sealed class ThreadDispatcher
    {
        #region Fields

        private readonly Dispatcher dispatcher;

        private volatile bool isClosed;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ThreadDispatcher"/> class over the dispatcher of a running thread.
        /// </summary>
        internal ThreadDispatcher(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Gets a value indicating whether the calling thread is the dispatcher's thread.
        /// </summary>
        public bool CheckAccess()
        {
            return dispatcher.CheckAccess();
        }

        /// <summary>
        /// Runs the delegate (no arguments) on the dispatcher thread and returns what it returned.
        /// </summary>
        public object Invoke(Delegate method)
        {
            object result = null;
            Invoke(DispatcherPriority.Normal, () =>
            {
                try
                {
                    result = method.DynamicInvoke();
                }
                catch (TargetInvocationException ex)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
            });
            return result;
        }

        /// <summary>
        /// Runs the action on the dispatcher thread and waits for it.
        /// </summary>
        public void Invoke(Action action)
        {
            Invoke(DispatcherPriority.Normal, action);
        }

        /// <summary>
        /// Runs the action on the dispatcher thread at the given priority and waits for it. On the dispatcher thread
        /// itself the action runs at once. An exception of the action is thrown to the caller.
        /// </summary>
        internal void Invoke(DispatcherPriority priority, Action action)
        {
            if (CheckAccess())
            {
                action();
                return;
            }

            if (isClosed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            Exception error = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                dispatcher.BeginInvoke(priority, (Action)(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    finally
                    {
                        done.Set();
                    }
                }));
                done.WaitOne();
            }

            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        /// <summary>
        /// Queues the action on the dispatcher thread at the given priority. An exception of the action is traced.
        /// </summary>
        internal DispatcherOperation BeginInvoke(DispatcherPriority priority, Action action)
        {
            return dispatcher.BeginInvoke(priority, (Action)(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.ToString());
                }
            }));
        }

        /// <summary>
        /// Marks the queue closed; later calls from other threads throw.
        /// </summary>
        internal void MarkClosed()
        {
            isClosed = true;
        }

        #endregion Methods
    }
}
