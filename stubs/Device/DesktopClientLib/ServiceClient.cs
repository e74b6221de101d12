// Stand-in for the client of the service that runs on the phone (not in this repo): the "phone" is one folder on
// this machine. ServiceClient(Uri) opens it; no network is used.
using System;
using System.IO;

namespace DesktopClientLib.ServiceHttpClient
{
    /// <summary>
    /// Connection to the stand-in phone. The phone is a folder on this machine: the device Uri given to the
    /// constructor is the file: Uri of that folder; any other Uri leads to the folder named by the environment
    /// variable DEVICESYNC_PHONE_FOLDER.
    /// </summary>
    public class ServiceClient
    {
        #region Constants

        /// <summary>
        /// The environment variable that names the phone folder.
        /// </summary>
        public const string PhoneFolderVariable = "DEVICESYNC_PHONE_FOLDER";

        #endregion

        #region Constructors

        /// <summary>
        /// Opens the phone at the given device Uri.
        /// </summary>
        /// <param name="deviceUrl">The device Uri (file: Uri of the phone folder).</param>
        public ServiceClient(Uri deviceUrl)
        {
            if (deviceUrl == null)
            {
                throw new ServiceClientException("No device address.");
            }

            string folder = deviceUrl.IsFile ? deviceUrl.LocalPath : DefaultPhoneFolder;
            if (string.IsNullOrEmpty(folder))
            {
                throw new ServiceClientException("No phone folder is set (" + PhoneFolderVariable + ").");
            }

            PhoneFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the full path of the phone folder named by the environment variable DEVICESYNC_PHONE_FOLDER (null
        /// when it is not set).
        /// </summary>
        public static string DefaultPhoneFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable(PhoneFolderVariable);
                return string.IsNullOrEmpty(folder) ? null : Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            }
        }

        /// <summary>
        /// Gets the full path of the phone folder on this machine.
        /// </summary>
        public string PhoneFolder { get; private set; }

        /// <summary>
        /// Gets the phone's storage root (the folder "storage" inside the phone folder).
        /// </summary>
        public string StorageFolder
        {
            get { return Path.Combine(PhoneFolder, "storage"); }
        }

        #endregion
    }

    /// <summary>
    /// Raised when the phone cannot be reached or a call on it fails.
    /// </summary>
    [Serializable]
    public class ServiceClientException : Exception
    {
        /// <summary>
        /// Creates the exception with a message.
        /// </summary>
        /// <param name="message">The message.</param>
        public ServiceClientException(string message)
            : base(message)
        {
        }
    }
}
