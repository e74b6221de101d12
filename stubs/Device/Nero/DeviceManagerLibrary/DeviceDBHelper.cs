// Stand-in for the desktop program's device layer (not in this repo): where a device keeps each kind of media,
// where the program keeps its device data, and the device library's drive of a volume.
using System;
using System.IO;
using System.Windows.Threading;
using Nero.Framework.MediaLibrary;
using Nero.Framework.SmmContracts.MediaLibrary;
using Nero.MediaLibrary;

namespace Nero.DeviceManagerLibrary
{
    /// <summary>
    /// Storage folders of devices and the folder of the program's device data.
    /// </summary>
    public static class DeviceDBHelper
    {
        /// <summary>
        /// Gets the folder of this computer where the program keeps its device data (made when missing).
        /// </summary>
        public static string DeviceFolderPath
        {
            get
            {
                string folder = Path.Combine(Nero.Framework.MediaLibrary.MediaLibrary.LibraryFolder, "Devices");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>
        /// Gets the storage folder of a kind of media on a volume, as a phone has it (Pictures, Music, Movies,
        /// Documents); the folder is made when missing.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="volume">The root Uri of the volume (ends with '/').</param>
        /// <param name="mediaKind">The kind of media.</param>
        /// <returns>The Uri of the folder, with a trailing '/'.</returns>
        /// <exception cref="ArgumentOutOfRangeException">The kind has no storage folder.</exception>
        public static Uri QueryStoragePath(DeviceItem device, Uri volume, MediaKind mediaKind)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            string folderName;
            switch (mediaKind)
            {
                case MediaKind.Picture:
                    folderName = "Pictures/";
                    break;
                case MediaKind.Audio:
                    folderName = "Music/";
                    break;
                case MediaKind.Video:
                    folderName = "Movies/";
                    break;
                case MediaKind.Document:
                    folderName = "Documents/";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("mediaKind", mediaKind, "No storage folder for this kind of media.");
            }

            Uri folder = new Uri(volume, folderName);
            device.CreateFolder(folder);
            return folder;
        }

        /// <summary>
        /// Gets the key of the device library's drive of a volume.
        /// </summary>
        /// <param name="volume">The root Uri of the volume.</param>
        /// <returns>The drive key (0 when the device library has no phone).</returns>
        internal static long GetDriveKey(Uri volume)
        {
            return MediaLibraries.DeviceLibrary.Invoke(
                mediaLibrary =>
                {
                    Drive drive = mediaLibrary.FindConnectedDrive(volume.OriginalString);
                    return drive == null ? 0 : drive.PKDrive;
                },
                DispatcherPriority.Normal);
        }
    }
}
