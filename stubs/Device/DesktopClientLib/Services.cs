// Stand-in for the client of the service that runs on the phone (not in this repo): the diverse, file and media
// services of the stand-in phone. Each call reads or changes the state of the phone folder (see PhoneStore).
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DesktopClientLib.ServiceHttpClient;

namespace DesktopClientLib.Services
{
    /// <summary>
    /// Listener of the state of a service call.
    /// </summary>
    public interface OnReadyStateChangeListener
    {
    }

    /// <summary>
    /// Diverse calls of the phone.
    /// </summary>
    public static class DiverseService
    {
        /// <summary>
        /// Checks that the phone answers; throws a ServiceClientException when it does not.
        /// </summary>
        /// <param name="client">The connection to the phone.</param>
        /// <param name="listener">Not used.</param>
        public static void alive(ServiceClient client, OnReadyStateChangeListener listener)
        {
            PhoneStore.CheckAlive(client);
        }
    }

    /// <summary>
    /// File calls of the phone.
    /// </summary>
    public static class FileService
    {
        /// <summary>
        /// Gets the phone's environment: its external storage directory and whether the storage is mounted.
        /// </summary>
        /// <param name="client">The connection to the phone.</param>
        /// <param name="listener">Not used.</param>
        /// <returns>The environment info.</returns>
        public static EnvironmentInfo getEnvironmentInfo(ServiceClient client, OnReadyStateChangeListener listener = null)
        {
            PhoneStore.CheckAlive(client);
            return new EnvironmentInfo()
            {
                externalStorageDirectory = PhoneStore.GetExternalStorageDirectory(client),
                storageState = Directory.Exists(client.StorageFolder) ? "mounted" : "removed"
            };
        }

        /// <summary>
        /// Gets whether a path exists on the phone and whether it is a file.
        /// </summary>
        /// <param name="client">The connection to the phone.</param>
        /// <param name="devicePath">The path on the phone.</param>
        /// <param name="listener">Not used.</param>
        /// <returns>The attributes of the path.</returns>
        public static FileAttributes getFileAttibutes(ServiceClient client, string devicePath, OnReadyStateChangeListener listener = null)
        {
            PhoneStore.CheckAlive(client);
            string localPath = PhoneStore.GetLocalPath(client, devicePath);
            bool isFile = localPath != null && File.Exists(localPath);
            return new FileAttributes()
            {
                isFile = isFile,
                isExists = isFile || (localPath != null && Directory.Exists(localPath))
            };
        }
    }

    /// <summary>
    /// Media calls of the phone: its media ids and its playlists of audio entries.
    /// </summary>
    public static class MediaService
    {
        /// <summary>
        /// Gets the playlists of the phone.
        /// </summary>
        /// <param name="client">The connection to the phone.</param>
        /// <param name="listener">Not used.</param>
        /// <returns>The playlists, with their ids and names.</returns>
        public static CollectionOfMSPlaylist getPlaylists(ServiceClient client, OnReadyStateChangeListener listener = null)
        {
            return PhoneStore.Use(client, root => Tuple.Create(new CollectionOfMSPlaylist()
            {
                item = root.Elements("playlist")
                    .Select(playlist => new MSPlaylist() { id = (long)playlist.Attribute("id"), name = (string)playlist.Attribute("name") })
                    .ToArray()
            }, false));
        }

        /// <summary>
        /// Adds playlists to the phone; each gets a new id.
        /// </summary>
        /// <param name="client">The connection to the phone.</param>
        /// <param name="playlists">The playlists to add (their names are used).</param>
        /// <param name="listener">Not used.</param>
        public static void addPlaylists(ServiceClient client, CollectionOfMSPlaylist playlists, OnReadyStateChangeListener listener = null)
        {
            PhoneStore.Use(client, root =>
            {
                foreach (MSPlaylist playlist in playlists.item)
                {
                    root.Add(new XElement("playlist", new XAttribute("id", PhoneStore.NewId(root)), new XAttribute("name", playlist.name ?? string.Empty)));
                }

                return Tuple.Create(0, true);
            });
        }

        /// <summary>
        /// Renames a playlist of the phone.
        /// </summary>
        /// <param name="client">The connection to the phone.</param>
        /// <param name="playlistId">The id of the playlist.</param>
        /// <param name="name">The new name.</param>
        /// <param name="listener">Not used.</param>
        public static void updatePlaylist(ServiceClient client, long playlistId, string name, OnReadyStateChangeListener listener = null)
        {
            PhoneStore.Use(client, root =>
            {
                PhoneStore.GetPlaylist(root, playlistId).SetAttributeValue("name", name ?? string.Empty);
                return Tuple.Create(0, true);
            });
        }

        /// <summary>
        /// Deletes a playlist of the phone (the audio files stay).
        /// </summary>
        /// <param name="client">The connection to the phone.</param>
        /// <param name="playlistId">The id of the playlist.</param>
        /// <param name="listener">Not used.</param>
        public static void deletePlaylist(ServiceClient client, long playlistId, OnReadyStateChangeListener listener = null)
        {
            PhoneStore.Use(client, root =>
            {
                PhoneStore.GetPlaylist(root, playlistId).Remove();
                return Tuple.Create(0, true);
            });
        }

        /// <summary>
        /// Gets the audio entries of a playlist, in their order.
        /// </summary>
        /// <param name="client">The connection to the phone.</param>
        /// <param name="playlistId">The id of the playlist.</param>
        /// <param name="listener">Not used.</param>
        /// <returns>The entries: media id, path on the phone and file name.</returns>
        public static CollectionOfMSAudio getAudios(ServiceClient client, long playlistId, OnReadyStateChangeListener listener = null)
        {
            return PhoneStore.Use(client, root => Tuple.Create(new CollectionOfMSAudio()
            {
                item = PhoneStore.GetPlaylist(root, playlistId).Elements("entry")
                    .Select(entry => root.Elements("media").First(media => (long)media.Attribute("id") == (long)entry.Attribute("media")))
                    .Select(media => new MSAudio()
                    {
                        id = (long)media.Attribute("id"),
                        data = (string)media.Attribute("path"),
                        displayName = Path.GetFileName((string)media.Attribute("path"))
                    })
                    .ToArray()
            }, false));
        }

        /// <summary>
        /// Adds a media entry to a playlist.
        /// </summary>
        /// <param name="client">The connection to the phone.</param>
        /// <param name="mediaId">The media id (from scanMediaFiles).</param>
        /// <param name="position">The position in the playlist; -1 or a position past the end appends.</param>
        /// <param name="playlistId">The id of the playlist.</param>
        /// <param name="listener">Not used.</param>
        public static void addAudioToPlaylist(ServiceClient client, long mediaId, long position, long playlistId, OnReadyStateChangeListener listener = null)
        {
            PhoneStore.Use(client, root =>
            {
                XElement playlist = PhoneStore.GetPlaylist(root, playlistId);
                if (!root.Elements("media").Any(media => (long)media.Attribute("id") == mediaId))
                {
                    throw new ServiceClientException("The phone has no media " + mediaId + ".");
                }

                XElement entry = new XElement("entry", new XAttribute("media", mediaId));
                XElement[] entries = playlist.Elements("entry").ToArray();
                if (position < 0 || position >= entries.Length)
                {
                    playlist.Add(entry);
                }
                else
                {
                    entries[position].AddBeforeSelf(entry);
                }

                return Tuple.Create(0, true);
            });
        }

        /// <summary>
        /// Removes the entries of a media id from a playlist.
        /// </summary>
        /// <param name="client">The connection to the phone.</param>
        /// <param name="audioId">The media id of the entries.</param>
        /// <param name="playlistId">The id of the playlist.</param>
        /// <param name="notify">Not used: the stand-in phone has no media store to tell.</param>
        /// <param name="listener">Not used.</param>
        public static void removeAudioFromPlaylist(ServiceClient client, long audioId, long playlistId, bool notify, OnReadyStateChangeListener listener = null)
        {
            PhoneStore.Use(client, root =>
            {
                PhoneStore.GetPlaylist(root, playlistId).Elements("entry")
                    .Where(entry => (long)entry.Attribute("media") == audioId)
                    .Remove();
                return Tuple.Create(0, true);
            });
        }

        /// <summary>
        /// Scans files on the phone: each file that exists gets its media id (a new one on its first scan).
        /// </summary>
        /// <param name="client">The connection to the phone.</param>
        /// <param name="files">The paths on the phone.</param>
        /// <param name="listener">Not used.</param>
        /// <returns>One entry per path, in the same order; idSpecified is false for a path that is no file.</returns>
        public static CollectionOfMSMediaFileInfo scanMediaFiles(ServiceClient client, CollectionOfFilenameInfo files, OnReadyStateChangeListener listener = null)
        {
            return PhoneStore.Use(client, root =>
            {
                bool changed = false;
                MSMediaFileInfo[] result = (files.mediafilename ?? new FilenameInfo[0]).Select(file =>
                {
                    string localPath = PhoneStore.GetLocalPath(client, file.filename);
                    if (localPath == null || !File.Exists(localPath))
                    {
                        return new MSMediaFileInfo();
                    }

                    string devicePath = localPath.Replace('\\', '/');
                    XElement media = root.Elements("media").FirstOrDefault(item => (string)item.Attribute("path") == devicePath);
                    if (media == null)
                    {
                        media = new XElement("media", new XAttribute("id", PhoneStore.NewId(root)), new XAttribute("path", devicePath));
                        root.Add(media);
                        changed = true;
                    }

                    return new MSMediaFileInfo() { id = (long)media.Attribute("id"), idSpecified = true };
                }).ToArray();
                return Tuple.Create(new CollectionOfMSMediaFileInfo() { mediaFileInfo = result }, changed);
            });
        }
    }
}
