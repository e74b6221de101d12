// Stand-in for the desktop program's media indexing (not in this repo): the scan of a device's files into the
// device media library, and which devices are being scanned now.
using System;
using System.Collections.Generic;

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
    }

    /// <summary>
    /// A change of the indexing state.
    /// </summary>
    public class IndexingStateChangeEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The device media library's indexing manager: tells which devices are being scanned.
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

        #endregion
    }
}
