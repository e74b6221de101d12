// Stand-in for the service that runs on the phone (not in this repo): the state of the stand-in phone, kept in
// the phone folder. The phone's storage is <phone folder>/storage; its media ids and playlists are kept in the
// plain file <phone folder>/media.xml.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DesktopClientLib.ServiceHttpClient;

namespace DesktopClientLib.Services
{
    /// <summary>
    /// Reads and writes the state of the stand-in phone. Paths on the phone ("device paths") are the full paths
    /// of the files in the phone folder, written with '/'; the phone's external storage directory is its storage
    /// root.
    /// </summary>
    internal static class PhoneStore
    {
        #region Fields

        /// <summary>
        /// Guards the state file.
        /// </summary>
        private static readonly object lockObject = new object();

        #endregion

        #region Methods

        /// <summary>
        /// Throws a ServiceClientException when the phone folder is not there.
        /// </summary>
        /// <param name="client">The connection to the phone.</param>
        public static void CheckAlive(ServiceClient client)
        {
            if (client == null)
            {
                throw new ArgumentNullException("client");
            }

            if (!Directory.Exists(client.PhoneFolder))
            {
                throw new ServiceClientException("The phone at " + client.PhoneFolder + " does not answer.");
            }
        }

        /// <summary>
        /// Gets the phone's external storage directory (its storage root, written with '/').
        /// </summary>
        /// <param name="client">The connection to the phone.</param>
        /// <returns>The directory, without a trailing '/'.</returns>
        public static string GetExternalStorageDirectory(ServiceClient client)
        {
            return client.StorageFolder.Replace('\\', '/');
        }

        /// <summary>
        /// Gets the local path of a device path, or null when the path is not in the phone folder.
        /// </summary>
        /// <param name="client">The connection to the phone.</param>
        /// <param name="devicePath">The path on the phone.</param>
        /// <returns>The local path.</returns>
        public static string GetLocalPath(ServiceClient client, string devicePath)
        {
            if (string.IsNullOrEmpty(devicePath))
            {
                return null;
            }

            string localPath = Path.GetFullPath(devicePath);
            return localPath.StartsWith(client.PhoneFolder, StringComparison.Ordinal) ? localPath : null;
        }

        /// <summary>
        /// Runs a read or change of the phone's state: loads the state file, calls the action and saves the file
        /// when the action returns true.
        /// </summary>
        /// <typeparam name="T">The type of the result.</typeparam>
        /// <param name="client">The connection to the phone.</param>
        /// <param name="action">Gets the root element; returns the result and whether the state changed.</param>
        /// <returns>The result of the action.</returns>
        public static T Use<T>(ServiceClient client, Func<XElement, Tuple<T, bool>> action)
        {
            CheckAlive(client);
            string stateFile = Path.Combine(client.PhoneFolder, "media.xml");
            lock (lockObject)
            {
                XElement root = File.Exists(stateFile) ? XElement.Load(stateFile) : new XElement("phone", new XAttribute("nextId", 1));
                Tuple<T, bool> result = action(root);
                if (result.Item2)
                {
                    root.Save(stateFile);
                }

                return result.Item1;
            }
        }

        /// <summary>
        /// Takes the next free id of the state.
        /// </summary>
        /// <param name="root">The root element of the state.</param>
        /// <returns>The new id.</returns>
        public static long NewId(XElement root)
        {
            long id = (long)root.Attribute("nextId");
            root.SetAttributeValue("nextId", id + 1);
            return id;
        }

        /// <summary>
        /// Finds a playlist by id, or throws a ServiceClientException when the phone has no such playlist.
        /// </summary>
        /// <param name="root">The root element of the state.</param>
        /// <param name="playlistId">The id of the playlist.</param>
        /// <returns>The playlist element.</returns>
        public static XElement GetPlaylist(XElement root, long playlistId)
        {
            XElement playlist = root.Elements("playlist").FirstOrDefault(item => (long)item.Attribute("id") == playlistId);
            if (playlist == null)
            {
                throw new ServiceClientException("The phone has no playlist " + playlistId + ".");
            }

            return playlist;
        }

        #endregion
    }
}
