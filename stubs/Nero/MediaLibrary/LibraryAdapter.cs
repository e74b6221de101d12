// Stand-in for the desktop program's media library (not in this repo): the access to one library (the PC's or the
// phone's). All work on the library runs on the library's own dispatcher thread; before each call the library
// looks at its folder again (the folder is read from the settings each time; when it changes, a new library is
// made for the new folder).

namespace Nero.MediaLibrary
{
    using System;
    using System.Threading;
    using System.Windows.Threading;
    using Nero.Framework.MediaLibrary;
    using Nero.Framework.MediaLibrary.Helper;
    using Nero.Framework.SmmBasics;

    /// <summary>
    /// Access to a library on its dispatcher thread.
    /// </summary>
    public class LibraryAdapter
    {
        #region Fields

        private readonly ForegroundThreadWithDispatcher thread;

        private readonly bool isDevice;

        private MediaLibrary library;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LibraryAdapter"/> class.
        /// </summary>
        /// <param name="name">The name of the library (used for its threads).</param>
        /// <param name="isDevice">True for the phone's library, false for the PC's.</param>
        internal LibraryAdapter(string name, bool isDevice)
        {
            this.isDevice = isDevice;
            thread = new ForegroundThreadWithDispatcher(name, ApartmentState.MTA);
            TaskScheduler = new TaskScheduler(name + ".Tasks");
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Raised on the library thread when a save added, changed or removed files.
        /// </summary>
        public event EventHandler<MediaLibraryFilesChangedEventArgs> FilesChanged;

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets the scheduler of the library's background tasks.
        /// </summary>
        public TaskScheduler TaskScheduler { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Runs the action with the library on the library thread and waits for it.
        /// </summary>
        public void Invoke(Action<MediaLibrary> action)
        {
            Invoke(action, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Runs the action with the library on the library thread at the given priority and waits for it.
        /// </summary>
        public void Invoke(Action<MediaLibrary> action, DispatcherPriority priority)
        {
            thread.Dispatcher.Invoke(priority, () => action(GetLibrary()));
        }

        /// <summary>
        /// Runs the function with the library on the library thread at the given priority and returns its result.
        /// </summary>
        public TResult Invoke<TResult>(Func<MediaLibrary, TResult> func, DispatcherPriority priority)
        {
            TResult result = default(TResult);
            Invoke(mediaLibrary => { result = func(mediaLibrary); }, priority);
            return result;
        }

        /// <summary>
        /// Gives the library of the folder named by the settings, brought up to date with the folder.
        /// </summary>
        private MediaLibrary GetLibrary()
        {
            string rootFolder = isDevice ? LibrarySettings.PhoneStorageFolder : LibrarySettings.MediaFolder;
            if (library == null || library.RootFolder != rootFolder)
            {
                library = new MediaLibrary(rootFolder, isDevice);
                library.FilesChanged += OnFilesChanged;
            }
            else
            {
                library.Update();
            }

            return library;
        }

        private void OnFilesChanged(object sender, MediaLibraryFilesChangedEventArgs e)
        {
            EventHandler<MediaLibraryFilesChangedEventArgs> filesChanged = FilesChanged;
            if (filesChanged != null)
            {
                filesChanged(this, e);
            }
        }

        #endregion Methods
    }
}
