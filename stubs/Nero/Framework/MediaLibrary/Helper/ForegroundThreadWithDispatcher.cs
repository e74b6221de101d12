// Stand-in for the desktop program's media library helpers (not in this repo): a thread of its own that runs a
// dispatcher loop, so that all work on one database or library happens on that thread.

namespace Nero.Framework.MediaLibrary.Helper
{
    using System;
    using System.Threading;
    using System.Windows.Threading;

    /// <summary>
    /// A named thread running a dispatcher loop until it is closed. It is a background thread, so an open one
    /// does not keep the process alive.
    /// </summary>
    public class ForegroundThreadWithDispatcher : IDisposable
    {
        #region Fields

        private readonly Thread thread;

        private DispatcherFrame frame;

        private bool isClosed;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ForegroundThreadWithDispatcher"/> class and starts the
        /// thread.
        /// </summary>
        /// <param name="threadName">The name of the thread.</param>
        /// <param name="apartmentState">The apartment state of the thread.</param>
        public ForegroundThreadWithDispatcher(string threadName, ApartmentState apartmentState)
        {
            using (ManualResetEvent ready = new ManualResetEvent(false))
            {
                thread = new Thread(() =>
                {
                    Dispatcher = new ThreadDispatcher(System.Windows.Threading.Dispatcher.CurrentDispatcher);
                    frame = new DispatcherFrame();
                    ready.Set();
                    System.Windows.Threading.Dispatcher.PushFrame(frame);
                    Dispatcher.MarkClosed();
                    EventHandler terminated = Terminated;
                    if (terminated != null)
                    {
                        terminated(this, EventArgs.Empty);
                    }
                });
                thread.Name = threadName;
                thread.IsBackground = true;
                thread.SetApartmentState(apartmentState);
                thread.Start();
                ready.WaitOne();
            }
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Raised on the thread when its loop has ended.
        /// </summary>
        public event EventHandler Terminated;

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets the dispatcher of the thread.
        /// </summary>
        public ThreadDispatcher Dispatcher { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Runs the action on the thread and waits for it.
        /// </summary>
        public void Invoke(Action action)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, action);
        }

        /// <summary>
        /// Runs the function on the thread and returns its result.
        /// </summary>
        public TResult Invoke<TResult>(Func<TResult> func)
        {
            TResult result = default(TResult);
            Dispatcher.Invoke(DispatcherPriority.Normal, () => result = func());
            return result;
        }

        /// <summary>
        /// Queues the action on the thread.
        /// </summary>
        public DispatcherOperation BeginInvoke(Action action)
        {
            return Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }

        /// <summary>
        /// Queues the action on the thread at the given priority.
        /// </summary>
        public DispatcherOperation BeginInvoke(DispatcherPriority priority, Action action)
        {
            return Dispatcher.BeginInvoke(priority, action);
        }

        /// <summary>
        /// Ends the loop after the work already queued and waits for the thread (unless called on it).
        /// </summary>
        public void Close()
        {
            if (isClosed)
            {
                return;
            }

            isClosed = true;
            Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, () => frame.Continue = false);
            if (Thread.CurrentThread != thread)
            {
                thread.Join();
            }
        }

        /// <summary>
        /// Closes the thread.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        #endregion Methods
    }
}
