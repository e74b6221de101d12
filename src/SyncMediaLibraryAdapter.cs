/*
 * Keeps one process-wide SyncMediaLibrary that is created and used on a dedicated MTA foreground
 * dispatcher thread. The SyncMediaLibrary property builds the library on first read, sending
 * callers on other threads over to the dispatcher thread. A SQLiteException during that build
 * reports a database reset and leads to one more build. The Invoke and BeginInvoke overloads queue
 * delegates on that thread; all but one pass the library to the delegate by reading the property
 * there. When the thread terminates, the library is disposed and both references are cleared, so
 * later reads return null and no new build is tried.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using Nero.Framework.MediaLibrary.Helper;
using System.Diagnostics.CodeAnalysis;

namespace DeviceSync
{
    public class SyncMediaLibraryAdapter : IDisposable
    {
        #region Private field

        /// <summary>
        /// Set when a load fails with a database error, so that the library is built once more
        /// after the reset; cleared when that second build starts.
        /// </summary>
        private static volatile bool isLibraryReset;

        /// <summary>
        /// Guards Dispose so that a second call does nothing.
        /// </summary>
        private bool isDisposed;
        /// <summary>
        /// Volatile because the getter reads it outside the lock, while the build and the
        /// termination handler write it.
        /// </summary>
        private volatile SyncMediaLibrary syncMediaLibrary;

        #endregion

        #region Constructors

        private SyncMediaLibraryAdapter()
        {
            Nero.Library.Diagnostics.Trace.SetMark(GetType().FullName + " (.ctor)");
        }

        /// <summary>
        /// The nested static constructor creates the single instance on the first read of Instance,
        /// not when the outer type is loaded.
        /// </summary>
        private static class Singleton
        {
            public static SyncMediaLibraryAdapter instance;

            static Singleton()
            {
                instance = new SyncMediaLibraryAdapter();
                Nero.Library.Diagnostics.Trace.SetMark(typeof (Singleton).FullName + " (.cctor)");
            }
        }

        public static SyncMediaLibraryAdapter Instance
        {
            get
            {
                return Singleton.instance;
            }
        }

        static SyncMediaLibraryAdapter()
        {
            Nero.Library.Diagnostics.Trace.SetMark(typeof(SyncMediaLibraryAdapter).FullName + " (.cctor)");
        }

        #endregion

        #region Internal object

        /// <summary>
        /// Set to null after termination, a build that yields no library, or Dispose; the getter
        /// and Dispose copy it to a local before using it.
        /// </summary>
        private ForegroundThreadWithDispatcher thread = new ForegroundThreadWithDispatcher("SyncMediaLibraryAdapter.DatabaseDispatcherThread", ApartmentState.MTA);

        #endregion

        #region Instance Properties

        /// <summary>
        /// Reading this starts the lazy build when needed, so it can block while the dispatcher
        /// thread builds the library.
        /// </summary>
        public bool IsSyncLibraryAvailable
        {
            get { return SyncMediaLibrary != null; }
        }

        /// <summary>
        /// Guards the build. Only code running on the dispatcher thread takes this lock, because
        /// callers on other threads are sent there first.
        /// </summary>
        private object lockObj = new object();

        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "ex")]
        public SyncMediaLibrary SyncMediaLibrary
        {
            get
            {
                ForegroundThreadWithDispatcher dispatcherThread = thread;
                if (null == syncMediaLibrary && dispatcherThread != null)
                {
                    // A caller on another thread loads through the dispatcher thread: holding the
                    // lock while waiting for that thread would deadlock with an action there that
                    // reads this property.
                    if (!dispatcherThread.Dispatcher.CheckAccess())
                    {
                        // The delegate re-enters this getter on the dispatcher thread, where
                        // CheckAccess succeeds and the locked build below runs.
                        return (SyncMediaLibrary)dispatcherThread.Dispatcher.Invoke(new Func<SyncMediaLibrary>(() => this.SyncMediaLibrary));
                    }

                    lock (lockObj)
                    {
                        if (null == syncMediaLibrary)
                        {
                            // Subscribed before the build so that a later termination disposes the
                            // library and clears the thread reference.
                            dispatcherThread.Terminated += databaseDispatcherThread_Terminated;

                            // The caller is already on the dispatcher thread, so the library is
                            // constructed on that thread.
                            syncMediaLibrary = (SyncMediaLibrary)dispatcherThread.Dispatcher.Invoke(new Func<SyncMediaLibrary>(() =>
                            {
                                try
                                {
                                    return new SyncMediaLibrary(FileNamePrefix);
                                }
                                catch (SQLiteException)
                                {
                                    // A database error yields null and sets the flag, so the block
                                    // below reports the reset and builds once more. Other
                                    // exceptions are logged and propagate to the caller.
                                    isLibraryReset = true;
                                    return null;
                                }
                                catch (Exception ex)
                                {
                                    Trace.TraceError(ex.ToString());
                                    throw;
                                }
                             }));

                            if (isLibraryReset)
                            {
                                // The flag is cleared before the rebuild. The rebuild has no
                                // separate SQLiteException handler, so a second database failure
                                // propagates to the caller and no further builds follow.
                                isLibraryReset = false;
                                Trace.TraceInformation("trying to recover from sync database corruption");
                                // Order matters: the reset is reported, the current thread is
                                // detached from the library's active context, and only then is a
                                // new instance built.
                                DatabaseErrorEvents.ReportDatabaseResetOnError(this);
                                //Remove relation of SyncMediaLibrary and current thread before the instance is re-created
                                SyncMediaLibrary.RemoveCurrentThreadFromActiveContext();
                                //Refresh databases and re-create SyncMediaLibrary instance
                                syncMediaLibrary = (SyncMediaLibrary)dispatcherThread.Dispatcher.Invoke(new Func<SyncMediaLibrary>(() =>
                                {
                                    try
                                    {
                                        return new SyncMediaLibrary(FileNamePrefix);
                                    }
                                    catch (Exception ex)
                                    {
                                        Trace.TraceError(ex.ToString());
                                        throw;
                                    }
                                 }));
                            }

                            // With no library, the thread reference is swapped out atomically so
                            // later reads skip the build and return null. Disposal is queued on
                            // the current dispatcher rather than run while still inside this call.
                            if (syncMediaLibrary == null)
                            {
                                //Prevent memory leaks
                                dispatcherThread = Interlocked.Exchange(ref thread, null);
                                if (dispatcherThread != null)
                                {
                                    Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() => dispatcherThread.Dispose()));
                                }
                            }
                            else
                            {
                                //Wait until the dispatcher thread has processed the pending operations.
                                Trace.TraceInformation("{0} OnLoaded", this);
                                // An empty synchronous Invoke on the dispatcher thread, made
                                // before the loaded library is returned.
                                dispatcherThread.Dispatcher.Invoke((Action)(() => { }));
                            }
                        }
                    }
                }

                return syncMediaLibrary;
            }
        }
        #endregion

        #region Instance Methods and Functions

        /// <summary>
        /// Runs the action synchronously on the dispatcher thread without reading the library.
        /// </summary>
        public void Invoke(Action action)
        {
            thread.Invoke(action);
        }

        /// <summary>
        /// The library is read on the dispatcher thread inside the delegate, so the first such call
        /// builds it. The action receives null if no library could be built.
        /// </summary>
        public void Invoke(Action<SyncMediaLibrary> action)
        {
            thread.Invoke(() => action(SyncMediaLibrary));
        }

        public void Invoke<TArgs>(TArgs arg, Action<SyncMediaLibrary, TArgs> action)
        {
            thread.Invoke(() => action(SyncMediaLibrary, arg));
        }

        public TResult Invoke<TResult>(Func<SyncMediaLibrary, TResult> func)
        {
            return thread.Invoke(() => func(SyncMediaLibrary));
        }

        public TResult Invoke<TArgs, TResult>(TArgs arg, Func<SyncMediaLibrary, TArgs, TResult> func)
        {
            return thread.Invoke(() => func(SyncMediaLibrary, arg));
        }

        /// <summary>
        /// Queues the action and returns at once. The returned operation can be used to wait for it
        /// or to check its status.
        /// </summary>
        public DispatcherOperation BeginInvoke(Action<SyncMediaLibrary> action)
        {
            return thread.BeginInvoke((Action)(() => action(SyncMediaLibrary)));
        }

        public DispatcherOperation BeginInvoke<TArgs>(TArgs arg, Action<SyncMediaLibrary, TArgs> action)
        {
            return thread.BeginInvoke((Action)(() => action(SyncMediaLibrary, arg)));
        }

        public DispatcherOperation BeginInvoke(DispatcherPriority priority, Action<SyncMediaLibrary> action)
        {
            return thread.BeginInvoke(priority, (Action)(() => action(SyncMediaLibrary)));
        }

        public DispatcherOperation BeginInvoke<TArgs>(DispatcherPriority priority, TArgs arg, Action<SyncMediaLibrary, TArgs> action)
        {
            return thread.BeginInvoke(priority, (Action)(() => action(SyncMediaLibrary, arg)));
        }

        /// <summary>
        /// Runs when the dispatcher thread terminates. It disposes the library, then clears both
        /// references, so IsSyncLibraryAvailable turns false and no rebuild happens.
        /// </summary>
        private void databaseDispatcherThread_Terminated(object sender, EventArgs e)
        {
            if (syncMediaLibrary != null)
            {
                syncMediaLibrary.Dispose();
                syncMediaLibrary = null;
            }
            thread = null;
        }

        #endregion

        #region Implement IDisposable

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closes the dispatcher thread when one is still set. The library itself is not disposed
        /// here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                if (disposing)
                {
                    // The thread may already be cleared by termination or a failed load.
                    ForegroundThreadWithDispatcher dispatcherThread = thread;
                    if (dispatcherThread != null)
                    {
                        dispatcherThread.Close();
                    }

                    thread = null;
                }

                this.isDisposed = true;
            }
        }

        #endregion Implement IDisposable

        #region Properties

        /// <summary>
        /// Passed to each SyncMediaLibrary constructor call, both in the first build and in the
        /// rebuild.
        /// </summary>
        public const string FileNamePrefix = "MediaHub_Sync";

        #endregion
    }
}
