// Stand-in for the desktop program's media indexing (not in this repo): the scan of a device's files into the
// device media library, and which devices are being scanned now.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using Nero.MediaLibrary;

namespace Olymp.IndexingManager
{
    /// <summary>
    /// The base of the indexing managers: tells when a scan starts or ends.
    /// </summary>
    public class IndexingManagerBase
    {
        /// <summary>
        /// Raised when a scan starts and when it ends.
        /// </summary>
        public event EventHandler<IndexingStateChangeEventArgs> StateChanged;

        /// <summary>
        /// Raises StateChanged.
        /// </summary>
        protected void OnStateChanged()
        {
            EventHandler<IndexingStateChangeEventArgs> handler = StateChanged;
            if (handler != null)
            {
                handler(this, new IndexingStateChangeEventArgs());
            }
        }
    }

    /// <summary>
    /// A change of the indexing state.
    /// </summary>
    public class IndexingStateChangeEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Scans devices into the device media library, one scan per device at a time, on a worker thread.
    /// </summary>
    public sealed class DeviceMediaLibraryIndexingManager : IndexingManagerBase
    {
        #region Fields

        /// <summary>
        /// The one indexing manager.
        /// </summary>
        private static readonly DeviceMediaLibraryIndexingManager instance = new DeviceMediaLibraryIndexingManager();

        /// <summary>
        /// The Uris of the devices being scanned.
        /// </summary>
        private readonly HashSet<Uri> devicesInScan = new HashSet<Uri>();

        #endregion

        #region Properties

        /// <summary>
        /// Gets the indexing manager.
        /// </summary>
        public static DeviceMediaLibraryIndexingManager Instance
        {
            get { return instance; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Tells whether a device is being scanned.
        /// </summary>
        /// <param name="deviceUri">The device's Uri.</param>
        /// <returns>True while its scan runs.</returns>
        public bool CheckIfDeviceIsInScan(Uri deviceUri)
        {
            lock (devicesInScan)
            {
                return deviceUri != null && devicesInScan.Contains(deviceUri);
            }
        }

        /// <summary>
        /// Starts a scan of a device's storage into the device media library on a worker thread; StateChanged
        /// is raised when it starts and when it ends. Nothing happens while the device is being scanned.
        /// </summary>
        /// <param name="deviceUri">The device's Uri (the file: Uri of its storage root).</param>
        public void ScanDevice(Uri deviceUri)
        {
            if (deviceUri == null)
            {
                throw new ArgumentNullException("deviceUri");
            }

            lock (devicesInScan)
            {
                if (!devicesInScan.Add(deviceUri))
                {
                    return;
                }
            }

            OnStateChanged();
            new Thread(() =>
            {
                try
                {
                    Scan(deviceUri);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.TraceError(e.ToString());
                }
                finally
                {
                    lock (devicesInScan)
                    {
                        devicesInScan.Remove(deviceUri);
                    }

                    OnStateChanged();
                }
            }) { IsBackground = true, Name = "DeviceScan" }.Start();
        }

        /// <summary>
        /// Indexes the files of a device's storage into the device media library: the library reads its folder
        /// again before each call, so one call on it is the scan.
        /// </summary>
        /// <param name="deviceUri">The device's Uri.</param>
        private static void Scan(Uri deviceUri)
        {
            MediaLibraries.DeviceLibrary.Invoke(mediaLibrary => mediaLibrary.Save(), DispatcherPriority.Normal);
        }

        #endregion
    }
}
