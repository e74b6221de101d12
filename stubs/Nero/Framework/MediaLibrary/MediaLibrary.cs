// Stand-in for the desktop program's media library (not in this repo): one library (the PC's or the phone's)
// over a folder on this machine. Its entities come from the files there: every file whose extension gives a
// media kind (picture, audio, video, document) is a File, in a Folder of a Drive; each ".m3u" file is a Playlist
// and each ".group" file a person group (see Playlist and FaceGroup). Before each use the library looks at the
// folder again: new files are added, changed ones updated, vanished ones marked deleted, and these changes are
// saved (raising FilesChanged) like the changes made through the library.

namespace Nero.Framework.MediaLibrary
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Nero.Framework.MediaLibrary.FolderManagement;
    using Nero.Framework.SmmContracts.MediaLibrary;
    using Nero.MediaLibrary;

    /// <summary>
    /// A media library over a folder.
    /// </summary>
    public class MediaLibrary
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MediaLibrary"/> class and reads the folder (without raising
        /// changes).
        /// </summary>
        /// <param name="rootFolder">The full path of the folder, ending in a separator (null for an empty library).</param>
        /// <param name="isDevice">True for the phone's library (drive "nc://phone/"), false for the PC's.</param>
        internal MediaLibrary(string rootFolder, bool isDevice)
        {
            RootFolder = rootFolder;
            IsDevice = isDevice;
            Entities = new Entities();
            if (rootFolder != null)
            {
                RootDrive = isDevice ? Entities.ForceDrive(LibrarySettings.DeviceDriveName, rootFolder) : ForceDrive(Path.GetPathRoot(rootFolder));
                Refresh();
                Entities.AcceptChanges();
            }
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// Raised on the library thread by each save that added, changed or removed files.
        /// </summary>
        internal event EventHandler<MediaLibraryFilesChangedEventArgs> FilesChanged;

        #endregion Events

        #region Properties

        /// <summary>
        /// Gets the folder of the library's own files (the sync database lives there): DEVICESYNC_LIBRARY_FOLDER, or
        /// "DeviceSync" in the local application data folder when that is not set. The folder is created when
        /// missing.
        /// </summary>
        public static string LibraryFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable(LibrarySettings.LibraryFolderVariable);
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DeviceSync");
                }

                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>
        /// Gets the entity sets.
        /// </summary>
        public Entities Entities { get; private set; }

        /// <summary>
        /// Gets the folders the library indexes: the PC's media folder (none for the phone's library).
        /// </summary>
        public IEnumerable<IndexedFolder> IndexedFolders
        {
            get
            {
                if (IsDevice || RootFolder == null)
                {
                    return new IndexedFolder[0];
                }

                return new[] { new IndexedFolder(RootFolder) };
            }
        }

        /// <summary>
        /// Gets the folder the library reads (null for an empty library).
        /// </summary>
        internal string RootFolder { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this is the phone's library.
        /// </summary>
        internal bool IsDevice { get; private set; }

        /// <summary>
        /// Gets the drive of the folder the library reads.
        /// </summary>
        internal Drive RootDrive { get; private set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Gives a new Guid for a file's content.
        /// </summary>
        public static Guid GenerateGuid()
        {
            return Guid.NewGuid();
        }

        /// <summary>
        /// Saves the changes: raises FilesChanged with the files added, changed and removed since the last save.
        /// </summary>
        public void Save()
        {
            MediaLibraryFilesChangedEventArgs changes = Entities.AcceptChanges();
            EventHandler<MediaLibraryFilesChangedEventArgs> filesChanged = FilesChanged;
            if (changes != null && filesChanged != null)
            {
                filesChanged(this, changes);
            }
        }

        /// <summary>
        /// Takes the metadata of each file and saves.
        /// </summary>
        public void AddTagsToFiles(IEnumerable<KeyValuePair<File, MetadataProvider>> filesAndMetadata)
        {
            foreach (KeyValuePair<File, MetadataProvider> pair in filesAndMetadata)
            {
                if (pair.Key != null && pair.Value != null)
                {
                    pair.Key.UpdateMetadataFrom(pair.Value);
                }
            }

            Save();
        }

        /// <summary>
        /// Gives the drive with the name when it is connected: a root path on this machine, or the phone's drive in
        /// the phone's library (null otherwise).
        /// </summary>
        public Drive FindConnectedDrive(string driveName)
        {
            if (string.IsNullOrEmpty(driveName))
            {
                return null;
            }

            if (IsDevice ? driveName == LibrarySettings.DeviceDriveName && RootFolder != null : Directory.Exists(driveName))
            {
                return ForceDrive(driveName);
            }

            return null;
        }

        /// <summary>
        /// Gives the drive with the name, adding it when missing.
        /// </summary>
        public Drive ForceDrive(string driveName)
        {
            string localRoot = null;
            if (!driveName.Contains("://"))
            {
                localRoot = driveName;
            }
            else if (IsDevice && driveName == LibrarySettings.DeviceDriveName)
            {
                localRoot = RootFolder;
            }

            return Entities.ForceDrive(driveName, localRoot);
        }

        /// <summary>
        /// Gives the folder of the drive with the name (relative to the drive, ending in a separator), adding it
        /// when missing.
        /// </summary>
        public Folder ForceFolder(Drive drive, string folderName)
        {
            return Entities.ForceFolder(drive, folderName);
        }

        /// <summary>
        /// Reads the folder again and saves what changed there.
        /// </summary>
        internal void Update()
        {
            if (RootFolder != null)
            {
                Refresh();
                Save();
            }
        }

        /// <summary>
        /// Brings the entities in line with the folder: new media files are added, changed ones get their size and
        /// time, vanished ones are marked deleted (files outside the folder that the library was given are checked
        /// one by one); the playlists and person groups are read again.
        /// </summary>
        private void Refresh()
        {
            Dictionary<string, FileInfo> found = new Dictionary<string, FileInfo>();
            List<string> playlistPaths = new List<string>();
            List<string> groupPaths = new List<string>();
            if (Directory.Exists(RootFolder))
            {
                foreach (string path in Directory.EnumerateFiles(RootFolder, "*", SearchOption.AllDirectories))
                {
                    string extension = Path.GetExtension(path).ToLowerInvariant();
                    if (extension == ".m3u")
                    {
                        playlistPaths.Add(path);
                    }
                    else if (extension == ".group")
                    {
                        groupPaths.Add(path);
                    }
                    else if (MetadataProvider.KindOf(extension) != MediaKind.File)
                    {
                        found.Add(path, new FileInfo(path));
                    }
                }
            }

            Dictionary<string, File> filesByPath = new Dictionary<string, File>();
            foreach (File file in Entities.File)
            {
                string path = file.LocalPath;
                FileInfo info;
                if (path == null)
                {
                    continue;
                }

                if (found.TryGetValue(path, out info))
                {
                    found.Remove(path);
                    if (file.IsDeleted)
                    {
                        Entities.MarkAdded(file);
                    }

                    file.FileSize = info.Length;
                    file.FileModificationTime = info.LastWriteTimeUtc;
                }
                else if (!file.IsDeleted && !System.IO.File.Exists(path))
                {
                    Entities.MarkDeleted(file);
                }

                if (!file.IsDeleted)
                {
                    filesByPath[path] = file;
                }
            }

            foreach (FileInfo info in found.Values)
            {
                filesByPath[info.FullName] = AddScannedFile(info);
            }

            ReadCollections(playlistPaths, groupPaths, filesByPath);
        }

        /// <summary>
        /// Adds a media file found in the folder.
        /// </summary>
        private File AddScannedFile(FileInfo info)
        {
            string folderName = info.DirectoryName + Path.DirectorySeparatorChar;
            if (IsDevice)
            {
                string relative = folderName.Substring(RootFolder.Length);
                folderName = string.Concat(relative.Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries).Select(item => Uri.EscapeDataString(item) + "/"));
            }
            else
            {
                folderName = folderName.Substring(RootDrive.DriveName.Length);
            }

            Folder folder = ForceFolder(RootDrive, folderName);
            string fileName = Path.GetFileNameWithoutExtension(info.Name);
            File file = File.CreateFile(0, folder.PKFolder, fileName, info.Extension, info.Length, info.LastWriteTimeUtc, info.CreationTimeUtc, MetadataProvider.KindOf(info.Extension).ToString(), info.Directory.Name, GenerateGuid(), DateTime.Now);
            file.Folder = folder;
            file.Title = fileName;
            file.ThumbnailState = ThumbnailState.Complete;
            Entities.AddToFile(file);
            return file;
        }

        /// <summary>
        /// Reads the playlists and person groups from their files.
        /// </summary>
        private void ReadCollections(List<string> playlistPaths, List<string> groupPaths, Dictionary<string, File> filesByPath)
        {
            List<Playlist> playlists = new List<Playlist>();
            List<PlaylistFile> playlistFiles = new List<PlaylistFile>();
            foreach (string path in playlistPaths)
            {
                Playlist playlist = new Playlist(path, Path.GetFileNameWithoutExtension(path));
                playlists.Add(playlist);
                foreach (string line in ReadEntries(path))
                {
                    File file;
                    if (filesByPath.TryGetValue(EntryPath(path, line), out file))
                    {
                        playlistFiles.Add(new PlaylistFile(playlist.PKPlaylist, file.PKFile));
                    }
                }
            }

            List<FaceGroup> faceGroups = new List<FaceGroup>();
            List<FaceGroupPerson> faceGroupPersons = new List<FaceGroupPerson>();
            List<Face> faces = new List<Face>();
            foreach (string path in groupPaths)
            {
                FaceGroup group = new FaceGroup(path, Path.GetFileNameWithoutExtension(path));
                faceGroups.Add(group);
                string person = group.GroupName;
                foreach (string line in ReadEntries(path))
                {
                    if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                    {
                        person = line.Substring(1, line.Length - 2).Trim();
                        continue;
                    }

                    long fkPerson = LibrarySettings.KeyOf("person|" + person);
                    File file;
                    if (!faceGroupPersons.Any(item => item.FKGroup == group.PKGroup && item.FKPerson == fkPerson))
                    {
                        faceGroupPersons.Add(new FaceGroupPerson(group.PKGroup, fkPerson));
                    }

                    if (filesByPath.TryGetValue(EntryPath(path, line), out file) && !faces.Any(item => item.FKPerson == fkPerson && item.FKFile == file.PKFile))
                    {
                        faces.Add(new Face(fkPerson, file.PKFile, FaceState.Approved));
                    }
                }
            }

            Entities.SetCollections(playlists, playlistFiles, faceGroups, faceGroupPersons, faces);
        }

        /// <summary>
        /// Gives the lines of a list file that are not empty and not "#" comments, trimmed.
        /// </summary>
        private static IEnumerable<string> ReadEntries(string path)
        {
            return System.IO.File.ReadAllLines(path).Select(line => line.Trim()).Where(line => line.Length > 0 && !line.StartsWith("#", StringComparison.Ordinal));
        }

        /// <summary>
        /// Gives the full path of a list entry (a full path, or one relative to the list file's folder).
        /// </summary>
        private static string EntryPath(string listPath, string entry)
        {
            entry = entry.Replace('\\', Path.DirectorySeparatorChar);
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(listPath), entry));
        }

        #endregion Methods
    }
}
