// Stand-in for the desktop program's media library (not in this repo): the entity sets of one library, kept in
// memory and filled from the files in the library's folder (see MediaLibrary).

namespace Nero.Framework.MediaLibrary
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The entity sets of a library. Each set gives a snapshot that can be queried; files added or deleted here
    /// count as changes until the library saves.
    /// </summary>
    public class Entities
    {
        #region Fields

        private readonly List<Drive> drives = new List<Drive>();

        private readonly List<Folder> folders = new List<Folder>();

        private readonly Dictionary<long, File> files = new Dictionary<long, File>();

        private readonly List<File> addedFiles = new List<File>();

        private readonly List<File> deletedFiles = new List<File>();

        private List<Playlist> playlists = new List<Playlist>();

        private List<PlaylistFile> playlistFiles = new List<PlaylistFile>();

        private List<FaceGroup> faceGroups = new List<FaceGroup>();

        private List<FaceGroupPerson> faceGroupPersons = new List<FaceGroupPerson>();

        private List<Face> faces = new List<Face>();

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the files, the deleted ones too (see <see cref="global::Nero.Framework.MediaLibrary.File.IsDeleted"/>).
        /// </summary>
        public IQueryable<File> File
        {
            get { return files.Values.ToList().AsQueryable(); }
        }

        /// <summary>
        /// Gets the playlists (albums are playlists too).
        /// </summary>
        public IQueryable<Playlist> Playlist
        {
            get { return playlists.AsQueryable(); }
        }

        /// <summary>
        /// Gets the playlist entries.
        /// </summary>
        public IQueryable<PlaylistFile> PlaylistFile
        {
            get { return playlistFiles.AsQueryable(); }
        }

        /// <summary>
        /// Gets the person groups.
        /// </summary>
        public IQueryable<FaceGroup> FaceGroup
        {
            get { return faceGroups.AsQueryable(); }
        }

        /// <summary>
        /// Gets the persons of the groups.
        /// </summary>
        public IQueryable<FaceGroupPerson> FaceGroupPerson
        {
            get { return faceGroupPersons.AsQueryable(); }
        }

        /// <summary>
        /// Gets the faces.
        /// </summary>
        public IQueryable<Face> Face
        {
            get { return faces.AsQueryable(); }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Adds a file; a file of the same key (a deleted one) is replaced. Its key is derived from its folder and
        /// name when it has none.
        /// </summary>
        public void AddToFile(File file)
        {
            if (file.Folder == null)
            {
                file.Folder = folders.First(item => item.PKFolder == file.FKFolder);
            }

            if (file.PKFile == 0)
            {
                file.PKFile = global::Nero.Framework.MediaLibrary.File.KeyOf(file.FKFolder, file.FileName + file.Extension);
            }

            files[file.PKFile] = file;
            file.Context = this;
            addedFiles.Add(file);
        }

        /// <summary>
        /// Removes an entity; a removed file counts as deleted at the next save.
        /// </summary>
        public void DeleteObject(object entity)
        {
            File file = entity as File;
            if (file != null && files.Remove(file.PKFile))
            {
                file.Context = null;
                addedFiles.Remove(file);
                deletedFiles.Add(file);
            }
        }

        /// <summary>
        /// Gives the file with the key (also a deleted one; null when none).
        /// </summary>
        internal File FindFile(long pkFile)
        {
            File file;
            return files.TryGetValue(pkFile, out file) ? file : null;
        }

        /// <summary>
        /// Gives the drive with the name, adding it when missing.
        /// </summary>
        internal Drive ForceDrive(string driveName, string localRoot)
        {
            Drive drive = drives.FirstOrDefault(item => item.DriveName == driveName);
            if (drive == null)
            {
                drive = new Drive(driveName, localRoot);
                drives.Add(drive);
            }

            return drive;
        }

        /// <summary>
        /// Gives the folder of the drive with the name, adding it when missing.
        /// </summary>
        internal Folder ForceFolder(Drive drive, string folderName)
        {
            Folder folder = folders.FirstOrDefault(item => item.Drive == drive && item.FolderName == folderName);
            if (folder == null)
            {
                folder = new Folder(this, drive, folderName);
                folders.Add(folder);
            }

            return folder;
        }

        /// <summary>
        /// Marks an attached file deleted (it stays in the set) and counts it as deleted at the next save.
        /// </summary>
        internal void MarkDeleted(File file)
        {
            file.IsDeleted = true;
            deletedFiles.Add(file);
        }

        /// <summary>
        /// Marks a deleted file present again and counts it as added at the next save.
        /// </summary>
        internal void MarkAdded(File file)
        {
            file.IsDeleted = false;
            addedFiles.Add(file);
        }

        /// <summary>
        /// Replaces the playlists and person groups.
        /// </summary>
        internal void SetCollections(List<Playlist> newPlaylists, List<PlaylistFile> newPlaylistFiles, List<FaceGroup> newFaceGroups, List<FaceGroupPerson> newFaceGroupPersons, List<Face> newFaces)
        {
            playlists = newPlaylists;
            playlistFiles = newPlaylistFiles;
            faceGroups = newFaceGroups;
            faceGroupPersons = newFaceGroupPersons;
            faces = newFaces;
        }

        /// <summary>
        /// Ends the changes since the last save and gives them.
        /// </summary>
        /// <returns>The changes, or null when there were none.</returns>
        internal Nero.MediaLibrary.MediaLibraryFilesChangedEventArgs AcceptChanges()
        {
            List<File> added = addedFiles.Distinct().ToList();
            List<File> deleted = deletedFiles.Distinct().ToList();
            List<File> modified = files.Values.Where(item => item.HasChanges && !added.Contains(item) && !deleted.Contains(item)).ToList();
            addedFiles.Clear();
            deletedFiles.Clear();
            added.ForEach(item => item.AcceptChanges(true));
            deleted.ForEach(item => item.AcceptChanges(false));
            modified.ForEach(item => item.AcceptChanges(false));
            if (added.Count == 0 && modified.Count == 0 && deleted.Count == 0)
            {
                return null;
            }

            return new Nero.MediaLibrary.MediaLibraryFilesChangedEventArgs(added, modified, deleted);
        }

        #endregion Methods
    }
}
