// Stand-in for the desktop program's device layer (not in this repo): a connected device. The device is the
// stand-in phone: the folder named by the environment variable DEVICESYNC_PHONE_FOLDER (read when needed). Its one
// volume is the folder <phone folder>/storage, whose Uri is "nc://phone/" (the device library's drive name); the
// file "<phone folder>/storage/Music/A b/x.mp3" has the Uri "nc://phone/Music/A%20b/x.mp3".
using System;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DesktopClientLib.ServiceHttpClient;
using Olymp.DeviceOperations;
using Nero.MediaLibrary;

namespace Nero.DeviceManagerLibrary
{
    /// <summary>
    /// The kind of a device.
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// A phone that the program syncs with (media hub device).
        /// </summary>
        MediaHubDevice,

        /// <summary>
        /// A phone whose media follow the PC's playlists, albums and person groups.
        /// </summary>
        Phone,

        /// <summary>
        /// Another computer.
        /// </summary>
        RemotePC,

        /// <summary>
        /// A drive of this computer.
        /// </summary>
        Local
    }

    /// <summary>
    /// A device: the stand-in phone in the folder named by DEVICESYNC_PHONE_FOLDER.
    /// </summary>
    public class DeviceItem
    {
        #region Fields

        /// <summary>
        /// Remote folders of this computer's index folders (for a remote computer).
        /// </summary>
        private readonly IDictionary<string, string> local2Remote = new Dictionary<string, string>();

        /// <summary>
        /// The volume, once its storage folder was found.
        /// </summary>
        private VolumeInfo volume;

        #endregion

        #region Constructors

        /// <summary>
        /// Makes a device and registers it with the device manager.
        /// </summary>
        /// <param name="deviceId">The id of the device.</param>
        /// <param name="deviceType">The kind of the device.</param>
        public DeviceItem(string deviceId, DeviceType deviceType)
        {
            DeviceId = deviceId;
            Name = deviceId;
            DeviceType = deviceType;
            DeviceManager.Instance.Register(this);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the id of the device.
        /// </summary>
        public string DeviceId { get; private set; }

        /// <summary>
        /// Gets or sets the name to show.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the kind of the device.
        /// </summary>
        public DeviceType DeviceType { get; set; }

        /// <summary>
        /// Gets or sets the sync mode of the device (4 and 5 keep the sync rows up to date while files change).
        /// </summary>
        public int SyncMode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the device is a cloud device.
        /// </summary>
        public bool IsCloudDevice { get; set; }

        /// <summary>
        /// Gets or sets the event a caller waits on while the device is scanned.
        /// </summary>
        public ManualResetEvent ManualResetEvent { get; set; }

        /// <summary>
        /// Gets the full path of the phone folder (null when DEVICESYNC_PHONE_FOLDER is not set).
        /// </summary>
        private string PhoneFolder
        {
            get { return ServiceClient.DefaultPhoneFolder; }
        }

        /// <summary>
        /// Gets the address of the phone's service: the file: Uri of the phone folder.
        /// </summary>
        public Uri DeviceUrl
        {
            get { return PhoneFolder == null ? null : new Uri(PhoneFolder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar); }
        }

        /// <summary>
        /// Gets the Uri of the device: the Uri of its volume, "nc://phone/" (null when no phone folder is set).
        /// </summary>
        public Uri DeviceUri
        {
            get { return PhoneFolder == null ? null : new Uri(DeviceOperationHelper.PhoneVolume); }
        }

        /// <summary>
        /// Gets the current volume (null while the phone's storage folder is not there).
        /// </summary>
        public VolumeInfo CurrentVolumeInfo
        {
            get
            {
                if (PhoneFolder == null || !Directory.Exists(StorageFolder))
                {
                    return null;
                }

                if (volume == null || volume.LocalRoot != StorageFolder)
                {
                    volume = new VolumeInfo(DeviceUri, StorageFolder);
                }

                return volume;
            }
        }

        /// <summary>
        /// Gets the number of volumes (1 while the storage folder is there, else 0).
        /// </summary>
        public int VolumeCount
        {
            get { return CurrentVolumeInfo == null ? 0 : 1; }
        }

        /// <summary>
        /// Gets the free space of the current volume in bytes, read from the disk (0 without a volume).
        /// </summary>
        public long FreeSpace
        {
            get { return CurrentVolumeInfo == null ? 0 : CurrentVolumeInfo.FreeSpace; }
        }

        /// <summary>
        /// Gets a value indicating whether a copy may get another name than asked for (never on the stand-in).
        /// </summary>
        public bool ResultNameMayDiffer
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the storage root of the phone.
        /// </summary>
        private string StorageFolder
        {
            get { return Path.Combine(PhoneFolder, "storage"); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Tells whether a file exists on the device.
        /// </summary>
        /// <param name="uri">The file's Uri.</param>
        /// <returns>True when the file is there.</returns>
        public bool FileExists(Uri uri)
        {
            return DeviceOperationHelper.FileExists(uri);
        }

        /// <summary>
        /// Tells whether a folder exists on the device.
        /// </summary>
        /// <param name="uri">The folder's Uri.</param>
        /// <returns>True when the folder is there.</returns>
        public bool FolderExists(Uri uri)
        {
            string path = uri == null ? null : DeviceOperationHelper.GetLocalPath(uri);
            return path != null && Directory.Exists(path);
        }

        /// <summary>
        /// Creates a folder (and its parents) on the device.
        /// </summary>
        /// <param name="uri">The folder's Uri.</param>
        /// <returns>True when the folder is there afterwards.</returns>
        public bool CreateFolder(Uri uri)
        {
            string path = DeviceOperationHelper.GetLocalPath(uri);
            if (path == null)
            {
                return false;
            }

            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes a file on the device.
        /// </summary>
        /// <param name="uri">The file's Uri.</param>
        /// <exception cref="MediaTransferException">The file is not there or cannot be deleted.</exception>
        public void DeleteFile(Uri uri)
        {
            string path = DeviceOperationHelper.GetLocalPath(uri);
            if (path == null || !File.Exists(path))
            {
                throw new MediaTransferException(MediaTransferErrorCode.ObjectIdNotFound, "No file " + uri);
            }

            try
            {
                File.Delete(path);
            }
            catch (UnauthorizedAccessException e)
            {
                throw new MediaTransferException(MediaTransferErrorCode.OpenFailed, e.Message);
            }
            catch (IOException e)
            {
                throw new MediaTransferException(MediaTransferErrorCode.DeleteFailed, e.Message);
            }
        }

        /// <summary>
        /// Copies a file of the device (or to it).
        /// </summary>
        /// <param name="source">The source file.</param>
        /// <param name="target">The target file.</param>
        /// <param name="mediaItem">The media item of the source.</param>
        /// <param name="option">4: an existing target is overwritten.</param>
        /// <param name="progress">The progress callback, or null.</param>
        /// <returns>The Uri string of the file written.</returns>
        /// <exception cref="MediaTransferException">The copy failed.</exception>
        public string CopyFile(Uri source, Uri target, IUIMediaItem mediaItem, int option, DeviceOperationProgress progress)
        {
            CopyResult result = DeviceOperationHelper.Copy(this, source, target, mediaItem, option, progress);
            if (result.Result != ItemResult.Success)
            {
                throw new MediaTransferException(MediaTransferErrorCode.CopyFailed, "Copy of " + source + " failed: " + result.Result);
            }

            return result.ResultFile.AbsoluteUri;
        }

        /// <summary>
        /// Gets the remote folder of one of this computer's index folders (for a remote computer).
        /// </summary>
        /// <param name="localIndexFolder">The index folder.</param>
        /// <returns>The remote folder, or null when none was stored.</returns>
        public string GetTargetPath(string localIndexFolder)
        {
            lock (local2Remote)
            {
                string remote;
                return local2Remote.TryGetValue(localIndexFolder, out remote) ? remote : null;
            }
        }

        /// <summary>
        /// Tells whether a remote folder is already taken by an index folder.
        /// </summary>
        /// <param name="remotePath">The remote folder.</param>
        /// <returns>True when it is taken.</returns>
        public bool TargetPathExists(string remotePath)
        {
            lock (local2Remote)
            {
                return local2Remote.Values.Contains(remotePath);
            }
        }

        /// <summary>
        /// Stores the remote folder of an index folder.
        /// </summary>
        /// <param name="localIndexFolder">The index folder.</param>
        /// <param name="remotePath">The remote folder.</param>
        public void UpdateLocal2RemoteDictionary(string localIndexFolder, string remotePath)
        {
            lock (local2Remote)
            {
                local2Remote[localIndexFolder] = remotePath;
            }
        }

        #endregion
    }

    /// <summary>
    /// A volume of a device.
    /// </summary>
    public class VolumeInfo
    {
        /// <summary>
        /// Makes the volume with the given root Uri; its drive key is the device library's drive of that root.
        /// </summary>
        /// <param name="uri">The root Uri of the volume.</param>
        /// <param name="localRoot">The folder on this machine that the volume is.</param>
        internal VolumeInfo(Uri uri, string localRoot)
        {
            Uri = uri;
            LocalRoot = localRoot;
            PKDrive = DeviceDBHelper.GetDriveKey(uri);
        }

        /// <summary>
        /// Gets the root Uri of the volume (ends with '/').
        /// </summary>
        public Uri Uri { get; private set; }

        /// <summary>
        /// Gets the folder on this machine that the volume is.
        /// </summary>
        internal string LocalRoot { get; private set; }

        /// <summary>
        /// Gets the key of the volume's drive in the device library.
        /// </summary>
        public long PKDrive { get; private set; }

        /// <summary>
        /// Gets the free space of the volume in bytes: read from the disk, or, when DEVICESYNC_PHONE_CAPACITY
        /// gives the phone's size in bytes, that size less what its storage holds.
        /// </summary>
        public long FreeSpace
        {
            get
            {
                string capacity = Environment.GetEnvironmentVariable("DEVICESYNC_PHONE_CAPACITY");
                if (string.IsNullOrEmpty(capacity))
                {
                    return new DriveInfo(LocalRoot).AvailableFreeSpace;
                }

                return long.Parse(capacity, CultureInfo.InvariantCulture)
                    - Directory.GetFiles(LocalRoot, "*", SearchOption.AllDirectories).Sum(path => new FileInfo(path).Length);
            }
        }
    }

    /// <summary>
    /// The devices of the program.
    /// </summary>
    public sealed class DeviceManager
    {
        /// <summary>
        /// The one device manager.
        /// </summary>
        private static readonly DeviceManager instance = new DeviceManager();

        /// <summary>
        /// The devices made so far.
        /// </summary>
        private readonly IList<DeviceItem> devices = new List<DeviceItem>();

        /// <summary>
        /// Gets the device manager.
        /// </summary>
        public static DeviceManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Gets the devices whose storage is there now.
        /// </summary>
        public IEnumerable<DeviceItem> ConnectedDevices
        {
            get
            {
                lock (devices)
                {
                    return devices.Where(device => device.CurrentVolumeInfo != null).ToList();
                }
            }
        }

        /// <summary>
        /// Registers a device.
        /// </summary>
        /// <param name="device">The device.</param>
        internal void Register(DeviceItem device)
        {
            lock (devices)
            {
                devices.Add(device);
            }
        }
    }
}
