/*
 * Maps a synced-file record between a source drive and a target drive as an Entity Framework
 * entity, with keys, path, name, size, modification time and a nullable deletion flag. Every
 * property setter wraps its field write in ReportPropertyChanging and ReportPropertyChanged so the
 * owning context's change tracker sees the edit. Static helpers build and attach new rows, delete
 * a tracked row through its own context, and look rows up either by folder and file name or by the
 * source and target drive pair. Path lookups first run the path query and then narrow by drives,
 * and by list where given, in memory. GetItemByValue adds a placeholder row on a miss, so callers
 * must save or detach what they get back.
 */
namespace DeviceSync
{
    using System;
    using System.Data.Objects.DataClasses;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Collections.Generic;
    using Nero.Framework.MediaLibrary;

    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    [EdmEntityTypeAttribute(NamespaceName="SyncMediaLibrary", Name="Right")]
    public class Right : SyncEntityBase
    {
        #region Query adapters

        /// <summary>
        /// The lambda selects every Right whose source and target drive keys both equal the
        /// arguments. GetItemByDriveKey returns this result as is, while GetDeletedFiles and
        /// GetSyncedFiles narrow it by IsDeleted.
        /// </summary>
        private static QueryAdapter2<SyncEntities, long, long, IEnumerable<Right>> SyncFileBy2KeysQuery =
            new QueryAdapter2<SyncEntities, long, long, IEnumerable<Right>>(
                (entities, sourceDrive, targetDrive) =>
                    from item in entities.Right
                    where item.FKSourceDrive == sourceDrive && item.FKTargetDrive == targetDrive
                    select item);

        /// <summary>
        /// Matches on folder and file name only, using exact string equality. Drive and list keys
        /// are filtered afterwards by the callers, so this result may hold rows for several drive
        /// pairs or lists that share one path.
        /// </summary>
        private static QueryAdapter2<SyncEntities, String, String, IEnumerable<Right>> RightByPathQuery =
            new QueryAdapter2<SyncEntities, String, String, IEnumerable<Right>>((syncEntities, folderPath, fileName) =>
                from item in syncEntities.Right
                
                where item.FileLocation == folderPath && item.FileName == fileName
                select item);
        #endregion

        #region Factory Method
    
        /// <summary>
        /// Create a new Right object.
        /// </summary>
        /// <param name="pKSyncFile">Initial value of the PKSyncFile property.</param>
        /// <param name="fKSourceDrive">Initial value of the FKSourceDrive property.</param>
        /// <param name="fKTargetDrive">Initial value of the FKTargetDrive property.</param>
        /// <param name="fKFile">Initial value of the FKFile property.</param>
        /// <param name="fKSyncFrom">Initial value of the FKSyncFrom property.</param>
        /// <param name="fKList">Initial value of the FKList property.</param>
        /// <param name="fileLocation">Initial value of the FileLocation property.</param>
        /// <param name="fileName">Initial value of the FileName property.</param>
        /// <param name="extension">Initial value of the Extension property.</param>
        /// <param name="fileSize">Initial value of the FileSize property.</param>
        /// <param name="lastModify">Initial value of the LastModify property.</param>
        /// <param name="mediaKindString">Initial value of the MediaKindString property.</param>
        /// <param name="type">Initial value of the Type property.</param>
        public static Right CreateRight(long pKSyncFile, long fKSourceDrive, long fKTargetDrive, long fKFile, long fKSyncFrom, long fKList, global::System.String fileLocation, global::System.String fileName, global::System.String extension, long fileSize, global::System.DateTime lastModify, global::System.String mediaKindString, long type)
        {
            // Each assignment goes through its property setter, so a null fileLocation, fileName,
            // extension or mediaKindString throws here because those setters pass false for
            // nullability. TargetFileLocation is not set and stays null, and IsDeleted keeps its
            // field default of false. The new object is not attached to any context.
            Right right = new Right();
            right.PKSyncFile = pKSyncFile;
            right.FKSourceDrive = fKSourceDrive;
            right.FKTargetDrive = fKTargetDrive;
            right.FKFile = fKFile;
            right.FKSyncFrom = fKSyncFrom;
            right.FKList = fKList;
            right.FileLocation = fileLocation;
            right.FileName = fileName;
            right.Extension = extension;
            right.FileSize = fileSize;
            right.LastModify = lastModify;
            right.MediaKindString = mediaKindString;
            right.Type = type;
            return right;
        }
        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public long PKSyncFile
        {
            get
            {
                return this._PKSyncFile;
            }
            set
            {
                // Only the key setter skips unchanged values: assigning the same key raises no
                // change events. The other setters report a change on every assignment, even when
                // the value is equal.
                if (this._PKSyncFile != value)
                {
                    this.ReportPropertyChanging("PKSyncFile");
                    // Changing must be reported before the field is written and Changed after it,
                    // so the context's change tracker sees the update as one edit. For a long,
                    // SetValidValue returns the value unchanged.
                    this._PKSyncFile = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("PKSyncFile");
                }
            }
        }
        private long _PKSyncFile;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public long FKSourceDrive
        {
            get
            {
                return this._FKSourceDrive;
            }
            set
            {
                // There is no equality check here, unlike PKSyncFile. Assigning the current value
                // still raises both notifications.
                this.ReportPropertyChanging("FKSourceDrive");
                this._FKSourceDrive = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FKSourceDrive");
            }
        }
        private long _FKSourceDrive;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public long FKTargetDrive
        {
            get
            {
                return this._FKTargetDrive;
            }
            set
            {
                this.ReportPropertyChanging("FKTargetDrive");
                this._FKTargetDrive = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FKTargetDrive");
            }
        }
        private long _FKTargetDrive;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public long FKFile
        {
            get
            {
                return this._FKFile;
            }
            set
            {
                this.ReportPropertyChanging("FKFile");
                this._FKFile = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FKFile");
            }
        }
        private long _FKFile;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public long FKSyncFrom
        {
            get
            {
                return this._FKSyncFrom;
            }
            set
            {
                this.ReportPropertyChanging("FKSyncFrom");
                this._FKSyncFrom = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FKSyncFrom");
            }
        }
        private long _FKSyncFrom;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public long FKList
        {
            get
            {
                return this._FKList;
            }
            set
            {
                this.ReportPropertyChanging("FKList");
                this._FKList = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FKList");
            }
        }
        private long _FKList;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string FileLocation
        {
            get
            {
                return this._FileLocation;
            }
            set
            {
                this.ReportPropertyChanging("FileLocation");
                // Passing false marks this string as non-nullable, so assigning null throws a
                // ConstraintException instead of storing it. The same rule holds for FileName,
                // Extension and MediaKindString.
                this._FileLocation = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("FileLocation");
            }
        }
        private string _FileLocation;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string TargetFileLocation
        {
            get
            {
                return this._TargetFileLocation;
            }
            set
            {
                this.ReportPropertyChanging("TargetFileLocation");
                // Passing true allows null here, matching IsNullable=true on the attribute.
                // Neither factory sets it, so it stays null until a caller assigns it.
                this._TargetFileLocation = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("TargetFileLocation");
            }
        }
        private string _TargetFileLocation;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string FileName
        {
            get
            {
                return this._FileName;
            }
            set
            {
                this.ReportPropertyChanging("FileName");
                this._FileName = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("FileName");
            }
        }
        private string _FileName;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Extension
        {
            get
            {
                return this._Extension;
            }
            set
            {
                this.ReportPropertyChanging("Extension");
                this._Extension = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Extension");
            }
        }
        private string _Extension;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public long FileSize
        {
            get
            {
                return this._FileSize;
            }
            set
            {
                this.ReportPropertyChanging("FileSize");
                this._FileSize = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FileSize");
            }
        }
        private long _FileSize;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime LastModify
        {
            get
            {
                return this._LastModify;
            }
            set
            {
                this.ReportPropertyChanging("LastModify");
                this._LastModify = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("LastModify");
            }
        }
        private global::System.DateTime _LastModify;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<bool> IsDeleted
        {
            get
            {
                return this._IsDeleted;
            }
            set
            {
                this.ReportPropertyChanging("IsDeleted");
                this._IsDeleted = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("IsDeleted");
            }
        }
        /// <summary>
        /// Starting at false means new rows count as not deleted, so they fall into GetSyncedFiles'
        /// result once the drive-pair query returns them. Null can still arrive through the setter
        /// or from stored data.
        /// </summary>
        private Nullable<bool> _IsDeleted = false;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string MediaKindString
        {
            get
            {
                return this._MediaKindString;
            }
            set
            {
                this.ReportPropertyChanging("MediaKindString");
                this._MediaKindString = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("MediaKindString");
            }
        }
        private string _MediaKindString;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public long Type
        {
            get
            {
                return this._Type;
            }
            set
            {
                this.ReportPropertyChanging("Type");
                this._Type = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("Type");
            }
        }
        private long _Type;

        #endregion

        #region factory

        public static Right CreateNewRight(SyncEntities syncEntities, long syncFileId, long sourceDriveId,
                                           long targetDriveId, long fileId, long syncFromId, long listId,
                                           string fileLocation, string fileName, string extension, long fileSize,
                                           DateTime lastModify, string mediaKind, long type)
        {
            // CreateRight checks the string arguments through the setters before syncEntities is
            // checked. A null string therefore throws ConstraintException even when syncEntities
            // is also null.
            var right = CreateRight(syncFileId, sourceDriveId, targetDriveId, fileId, syncFromId, listId, fileLocation, fileName, extension, fileSize, lastModify, mediaKind, type);
            if (syncEntities == null)
            {
                throw new ArgumentNullException("syncEntities");
            }
            // The row is attached to the context's Right set and is stored only when the caller
            // later saves that context.
            syncEntities.AddToRight(right);

            return right;
        }

        #endregion

        #region Delete

        /// <summary>
        /// A null argument throws. Apart from a missing object, which is caught below, any failure
        /// from the context propagates to the caller.
        /// </summary>
        public static void Delete(Right right)
        {
            if (right == null)
            {
                throw new ArgumentNullException("right");
            }
            // The context comes from the entity itself, so the row is removed from whichever
            // context tracks it rather than from one the caller passes.
            var syncFileEntities = right.Context;
            try
            {
                // The row is fetched again by its EntityKey and that object is deleted.
                // GetObjectByKey throws ObjectNotFoundException when neither the context nor the
                // store holds the key, and the catch below turns that into a no-op. The deletion
                // is written on the next save of that context.
                if (right.IsObjectAlive)
                {
                    Object item = syncFileEntities.GetObjectByKey(right.EntityKey);
                    syncFileEntities.DeleteObject(item);
                }
            }
            catch (System.Data.ObjectNotFoundException)
            {
                // concurrency conflict if the record does not exist
            }
        }

        #endregion

        /// <summary>
        /// Returns null rather than throwing when syncEntities is null, and also when no row
        /// matches; nothing is added to the context. Example: rows for one folder and name exist
        /// for drive pairs (1,2) and (1,3); source 1 with target 3 yields the second row. FKList is
        /// ignored, so when one pair has several lists, the first row returned wins.
        /// </summary>
        public static Right TryGetItemByValue(SyncEntities syncEntities, string folderPath, string fileName, long source, long target)
        {
            if (syncEntities == null)
            {
                return null;
            }

            var extResult = RightByPathQuery.Invoke(syncEntities, folderPath, fileName);

            // The query result is typed as IEnumerable, so this Where binds to LINQ to Objects. It
            // runs in memory over the rows the path query already returned, not in the store.
            return extResult.Where(entry => (entry.FKSourceDrive == source && entry.FKTargetDrive == target)).FirstOrDefault();
        }

        /// <summary>
        /// Works like TryGetItemByValue but also matches FKList, and on a miss it creates a row
        /// instead of returning null. Only a null syncEntities gives null.
        /// </summary>
        public static Right GetItemByValue(SyncEntities syncEntities, string folderPath, string fileName, long source, long target, long list)
        {
            if (syncEntities == null)
            {
                return null;
            }

            var extResult = RightByPathQuery.Invoke(syncEntities, folderPath, fileName);

            // A row for the same path whose drives or list differ is skipped. A path shared by two
            // lists on one drive pair therefore gets a separate row per list.
            var item = extResult.Where(entry => (entry.FKSourceDrive == source && entry.FKTargetDrive == target && entry.FKList == list)).FirstOrDefault();

            if (item == null)
            {
                // When no record matches, this creates a placeholder with PKSyncFile 0, the given
                // drives and list, the other foreign keys set to 0, empty Extension and MediaKindString,
                // and DateTime.MinValue for LastModify. It is attached as Added, so it is stored
                // on the next SaveChanges unless the caller fills it in or detaches it. Callers
                // always get a non-null Right back when syncEntities is not null.
                item = CreateRight(0, source, target, 0, 0, list, folderPath, fileName, string.Empty, 0, new DateTime(),
                                   string.Empty, 0);
                syncEntities.AddToRight(item);
            }

            return item;
        }

        /// <summary>
        /// Returns every Right for the drive pair regardless of IsDeleted, including rows where it
        /// is null.
        /// </summary>
        public static IEnumerable<Right> GetItemByDriveKey(SyncEntities syncEntities, long sourceDriveId, long targetDriveId)
        {
            return SyncFileBy2KeysQuery.Invoke(syncEntities, sourceDriveId, targetDriveId);
        }

        public static IEnumerable<Right> GetDeletedFiles(SyncEntities syncEntities, long sourceDriveId, long targetDriveId)
        {
            var extResult = SyncFileBy2KeysQuery.Invoke(syncEntities, sourceDriveId, targetDriveId);
            // With Nullable<bool>, == true is false for null, so rows with IsDeleted null are left
            // out. Example: for rows flagged true, false and null, only the first appears here,
            // only the second appears in GetSyncedFiles, and the third appears in neither.
            return extResult.Where(item => item.IsDeleted == true);
        }

        public static IEnumerable<Right> GetSyncedFiles(SyncEntities syncEntities, long sourceDriveId, long targetDriveId)
        {
            var extResult = SyncFileBy2KeysQuery.Invoke(syncEntities, sourceDriveId, targetDriveId);
            // The same lifted comparison applies: null does not equal false, so rows with an unset
            // flag are excluded. The filter runs in memory over the drive-pair result.
            return extResult.Where(item => item.IsDeleted == false);
        }
    }
}
