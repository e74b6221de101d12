using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Data.EntityClient;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using Nero.Framework.MediaLibrary;

[assembly: EdmSchemaAttribute()]
namespace DeviceSync{
    public class SyncEntities : ObjectContext {
        private ObjectSet<Left> _Left;
        private ObjectSet<Right> _Right;
        private ObjectSet<Playlist> _Playlist;
        private ObjectSet<CheckItem> _CheckItem;
    
        public SyncEntities() : 
                base("name=SyncEntities", "SyncEntities") {
        }

        public SyncEntities(string connectionString) : 
                base(connectionString, "SyncEntities") {
        }

        public SyncEntities(EntityConnection connection) : 
                base(connection, "SyncEntities") {
        }
    
        public ObjectSet<Left> Left {
            get {
                if ((_Left == null))
                {
                    _Left = base.CreateObjectSet<Left>("Left");
                }
                return _Left;
            }
        }

        public ObjectSet<Right> Right {
            get {
                if ((_Right == null))
                {
                    _Right = base.CreateObjectSet<Right>("Right");
                }
                return _Right;
            }
        }

        public ObjectSet<Playlist> Playlist {
            get {
                if ((_Playlist == null))
                {
                    _Playlist = base.CreateObjectSet<Playlist>("Playlist");
                }
                return _Playlist;
            }
        }

        public ObjectSet<CheckItem> CheckItem {
            get {
                if ((_CheckItem == null))
                {
                    _CheckItem = base.CreateObjectSet<CheckItem>("CheckItem");
                }
                return _CheckItem;
            }
        }

        public void AddToLeft(Left left) {
            base.AddObject("Left", left);
        }

        public void AddToRight(Right right) {
            base.AddObject("Right", right);
        }

        public void AddToPlaylist(Playlist playlist) {
            base.AddObject("Playlist", playlist);
        }

        public void AddToCheckItem(CheckItem checkItem) {
            base.AddObject("CheckItem", checkItem);
        }

        public SyncMediaLibrary SyncMediaLibrary { get; set; }


        [System.Diagnostics.Conditional("DEBUG")]
        public void VerifyAccess() 
        {
            this.SyncMediaLibrary.VerifyAccess();
        }

        public Boolean CheckAccess() 
        {
            return this.SyncMediaLibrary.CheckAccess();
        }
    }

    public abstract class SyncEntityBase : EntityObject
    {
        private readonly SyncEntities context;

        protected SyncEntityBase()
        {
            context = SyncMediaLibrary.ActiveContext;
        }

        public SyncEntities Context
        {
            get
            {
                if (context == null)
                {
                    throw new InvalidOperationException("Context not set.");
                }
                context.SyncMediaLibrary.VerifyAccess();
                return context;
            }
        }

        public SyncMediaLibrary SyncMediaLibrary
        {
            get 
            {
                return this.Context.SyncMediaLibrary;
            }
        }

        public bool IsObjectAlive
        {
            get
            {
                return this.EntityKey != null && (this.EntityState & (EntityState.Deleted | EntityState.Detached)) == 0;
            }
        }

        protected override void OnPropertyChanging(string property)
        {
            base.OnPropertyChanging(property);
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public void VerifyAccess()
        {
            if (this.Context == null)
            {
                throw new InvalidOperationException("Context not set.");
            }
        }
    }
    
    [EdmEntityTypeAttribute(NamespaceName="SyncMediaLibrary", Name="CheckItem")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class CheckItem : SyncEntityBase {
        /// <summary>
        /// Create a new CheckItem object.
        /// </summary>
        /// <param name="pKCheckItem">Initial value of the PKCheckItem property.</param>
        /// <param name="fKFile">Initial value of the FKFile property.</param>
        /// <param name="fKDrive">Initial value of the FKDrive property.</param>
        /// <param name="status">Initial value of the Status property.</param>
        public static CheckItem CreateCheckItem(System.Int64 pKCheckItem, System.Int64 fKFile, System.Int64 fKDrive, System.Int64 status) {
            CheckItem checkItem = new CheckItem();
            checkItem.PKCheckItem = pKCheckItem;
            checkItem.FKFile = fKFile;
            checkItem.FKDrive = fKDrive;
            checkItem.Status = status;
            return checkItem;
        }
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 PKCheckItem {
            get {
                return _PKCheckItem;
            }
            set {
                if (_PKCheckItem != value) {
                    this.ReportPropertyChanging("PKCheckItem");
                    _PKCheckItem = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("PKCheckItem");
                }
            }
        }
        private global::System.Int64 _PKCheckItem;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 FKFile {
            get {
                return _FKFile;
            }
            set {
                this.ReportPropertyChanging("FKFile");
                _FKFile = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FKFile");
            }
        }
        private global::System.Int64 _FKFile;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 FKDrive {
            get {
                return _FKDrive;
            }
            set {
                this.ReportPropertyChanging("FKDrive");
                _FKDrive = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FKDrive");
            }
        }
        private global::System.Int64 _FKDrive;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 Status {
            get {
                return _Status;
            }
            set {
                this.ReportPropertyChanging("Status");
                _Status = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("Status");
            }
        }
        private global::System.Int64 _Status;

        #region Query
        public static void Delete(CheckItem checkItem)
        {
            if (checkItem == null)
            {
                throw new ArgumentNullException("checkItem");
            }

            var context = checkItem.Context;
            try
            {
                if (checkItem.IsObjectAlive)
                {
                    var objectByKey = context.GetObjectByKey(checkItem.EntityKey);
                    context.DeleteObject(objectByKey);
                }
            }
            catch (ObjectNotFoundException)
            {
            }
        }

        public static void DeleteItems(IEnumerable<CheckItem> checkItems)
        {
            if (checkItems == null)
            {
                throw new ArgumentNullException("checkItems");
            }
            
            foreach (var checkItem in checkItems)
            {
                var context = checkItem.Context;
                try
                {
                    if (checkItem.IsObjectAlive)
                    {
                        var objectByKey = context.GetObjectByKey(checkItem.EntityKey);
                        context.DeleteObject(objectByKey);
                    }
                }
                catch (ObjectNotFoundException)
                {
                }
            }
        }

        #endregion  

    }
    
    [EdmEntityTypeAttribute(NamespaceName="SyncMediaLibrary", Name="Left")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class Left : SyncEntityBase {
        /// <summary>
        /// Create a new Left object.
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
        public static Left CreateLeft(System.Int64 pKSyncFile, System.Int64 fKSourceDrive, System.Int64 fKTargetDrive, System.Int64 fKFile, System.Int64 fKSyncFrom, System.Int64 fKList, global::System.String fileLocation, global::System.String fileName, global::System.String extension, System.Int64 fileSize, System.DateTime lastModify, global::System.String mediaKindString, System.Int64 type) {
            Left left = new Left();
            left.PKSyncFile = pKSyncFile;
            left.FKSourceDrive = fKSourceDrive;
            left.FKTargetDrive = fKTargetDrive;
            left.FKFile = fKFile;
            left.FKSyncFrom = fKSyncFrom;
            left.FKList = fKList;
            left.FileLocation = fileLocation;
            left.FileName = fileName;
            left.Extension = extension;
            left.FileSize = fileSize;
            left.LastModify = lastModify;
            left.MediaKindString = mediaKindString;
            left.Type = type;
            return left;
        }
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 PKSyncFile {
            get {
                return _PKSyncFile;
            }
            set {
                if (_PKSyncFile != value) {
                    this.ReportPropertyChanging("PKSyncFile");
                    _PKSyncFile = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("PKSyncFile");
                }
            }
        }
        private global::System.Int64 _PKSyncFile;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 FKSourceDrive {
            get {
                return _FKSourceDrive;
            }
            set {
                this.ReportPropertyChanging("FKSourceDrive");
                _FKSourceDrive = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FKSourceDrive");
            }
        }
        private global::System.Int64 _FKSourceDrive;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 FKTargetDrive {
            get {
                return _FKTargetDrive;
            }
            set {
                this.ReportPropertyChanging("FKTargetDrive");
                _FKTargetDrive = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FKTargetDrive");
            }
        }
        private global::System.Int64 _FKTargetDrive;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 FKFile {
            get {
                return _FKFile;
            }
            set {
                this.ReportPropertyChanging("FKFile");
                _FKFile = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FKFile");
            }
        }
        private global::System.Int64 _FKFile;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 FKSyncFrom {
            get {
                return _FKSyncFrom;
            }
            set {
                this.ReportPropertyChanging("FKSyncFrom");
                _FKSyncFrom = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FKSyncFrom");
            }
        }
        private global::System.Int64 _FKSyncFrom;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 FKList {
            get {
                return _FKList;
            }
            set {
                this.ReportPropertyChanging("FKList");
                _FKList = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FKList");
            }
        }
        private global::System.Int64 _FKList;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String FileLocation {
            get {
                return _FileLocation;
            }
            set {
                this.ReportPropertyChanging("FileLocation");
                _FileLocation = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("FileLocation");
            }
        }
        private global::System.String _FileLocation;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public global::System.String TargetFileLocation {
            get {
                return _TargetFileLocation;
            }
            set {
                this.ReportPropertyChanging("TargetFileLocation");
                _TargetFileLocation = StructuralObject.SetValidValue(value, true);
                this.ReportPropertyChanged("TargetFileLocation");
            }
        }
        private global::System.String _TargetFileLocation;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String FileName {
            get {
                return _FileName;
            }
            set {
                this.ReportPropertyChanging("FileName");
                _FileName = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("FileName");
            }
        }
        private global::System.String _FileName;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Extension {
            get {
                return _Extension;
            }
            set {
                this.ReportPropertyChanging("Extension");
                _Extension = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Extension");
            }
        }
        private global::System.String _Extension;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 FileSize {
            get {
                return _FileSize;
            }
            set {
                this.ReportPropertyChanging("FileSize");
                _FileSize = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FileSize");
            }
        }
        private global::System.Int64 _FileSize;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime LastModify {
            get {
                return _LastModify;
            }
            set {
                this.ReportPropertyChanging("LastModify");
                _LastModify = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("LastModify");
            }
        }
        private global::System.DateTime _LastModify;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Boolean> IsDeleted {
            get {
                return _IsDeleted;
            }
            set {
                this.ReportPropertyChanging("IsDeleted");
                _IsDeleted = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("IsDeleted");
            }
        }
        private Nullable<global::System.Boolean> _IsDeleted = false;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String MediaKindString {
            get {
                return _MediaKindString;
            }
            set {
                this.ReportPropertyChanging("MediaKindString");
                _MediaKindString = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("MediaKindString");
            }
        }
        private global::System.String _MediaKindString;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 Type {
            get {
                return _Type;
            }
            set {
                this.ReportPropertyChanging("Type");
                _Type = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("Type");
            }
        }
        private global::System.Int64 _Type;

        #region Query
        public static Left CreateNewLeft(SyncEntities syncEntities, long syncFileId, long sourceDriveId, long targetDriveId, long fileId, long syncFromId, long listId, string fileLocation, string fileName, string extension, long fileSize, DateTime lastModify, string mediaKind, long type)
        {
            var left = CreateLeft(syncFileId, sourceDriveId, targetDriveId, fileId, syncFromId, listId, fileLocation, fileName, extension, fileSize, lastModify, mediaKind, type);

            if (syncEntities == null)
            {
                throw new ArgumentNullException("syncEntities");
            }

            syncEntities.AddToLeft(left);
            return left;
        }

        public static void Delete(Left left)
        {
            if (left == null)
            {
                throw new ArgumentNullException("left");
            }

            var context = left.Context;
            try
            {
                if (left.IsObjectAlive)
                {
                    var objectByKey = context.GetObjectByKey(left.EntityKey);
                    context.DeleteObject(objectByKey);
                }
            }
            catch (ObjectNotFoundException)
            {
            }
        }

        private readonly static QueryAdapter2<SyncEntities, long, long, IEnumerable<Left>> SyncFileBy2KeysQuery = 
                        new QueryAdapter2<SyncEntities, long, long, IEnumerable<Left>>(
                            (SyncEntities entities, long sourceDrive, long targetDrive) => entities.Left.Where(item => item.FKSourceDrive == sourceDrive && item.FKTargetDrive == targetDrive)
                            );

        private readonly static QueryAdapter2<SyncEntities, string, string, IEnumerable<Left>> LeftByPathQuery =
                        new QueryAdapter2<SyncEntities, string, string, IEnumerable<Left>>(
                            (SyncEntities syncEntities, string folderPath, string fileName) => syncEntities.Left.Where(item => item.FileLocation == folderPath && item.FileName == fileName)
                            );


        public static Left TryGetItemByValue(SyncEntities syncEntities, string folderPath, string fileName, long source, long target)
        {
            if (syncEntities == null)
            {
                return null;
            }

            var qrySyncFile = LeftByPathQuery.Invoke(syncEntities, folderPath, fileName);
            return qrySyncFile.Where(item => item.FKSourceDrive == source && item.FKTargetDrive == target).FirstOrDefault();
        }
        public static Left GetItemByValue(SyncEntities syncEntities, string folderPath, string fileName, long source, long target, long list)
        {
            if (syncEntities == null)
            {
                return null;
            }

            var qrySyncFile = LeftByPathQuery.Invoke(syncEntities, folderPath, fileName);
            var syncFile = qrySyncFile.Where(item => item.FKSourceDrive == source && item.FKTargetDrive == target && item.FKList == list).FirstOrDefault();
            if(syncFile == null)
            {
                syncFile = CreateLeft(0, source, target, 0, 0, list, folderPath, fileName, string.Empty, 0, DateTime.MinValue, string.Empty, 0);
                syncEntities.AddToLeft(syncFile);
            }
            return syncFile;
        }

        public static IEnumerable<Left> GetDeletedFiles(SyncEntities syncEntities, long sourceDriveId, long targetDriveId)
        {
            return SyncFileBy2KeysQuery.Invoke(syncEntities, sourceDriveId, targetDriveId).Where(item => item.IsDeleted == true);
        }

        public static IEnumerable<Left> GetSyncedFiles(SyncEntities syncEntities, long sourceDriveId, long targetDriveId)
        {
            return SyncFileBy2KeysQuery.Invoke(syncEntities, sourceDriveId, targetDriveId).Where(item => item.IsDeleted == false);
        }
        #endregion  

    }
    
    [EdmEntityTypeAttribute(NamespaceName="SyncMediaLibrary", Name="Playlist")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class Playlist : SyncEntityBase {
        /// <summary>
        /// Create a new Playlist object.
        /// </summary>
        /// <param name="pKPlaylist">Initial value of the PKPlaylist property.</param>
        /// <param name="fKSourceDrive">Initial value of the FKSourceDrive property.</param>
        /// <param name="fKTargetDrive">Initial value of the FKTargetDrive property.</param>
        /// <param name="fKPlaylist">Initial value of the FKPlaylist property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="type">Initial value of the Type property.</param>
        public static Playlist CreatePlaylist(System.Int64 pKPlaylist, System.Int64 fKSourceDrive, System.Int64 fKTargetDrive, System.Int64 fKPlaylist, global::System.String name, System.Int64 type) {
            Playlist playlist = new Playlist();
            playlist.PKPlaylist = pKPlaylist;
            playlist.FKSourceDrive = fKSourceDrive;
            playlist.FKTargetDrive = fKTargetDrive;
            playlist.FKPlaylist = fKPlaylist;
            playlist.Name = name;
            playlist.Type = type;
            return playlist;
        }
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 PKPlaylist {
            get {
                return _PKPlaylist;
            }
            set {
                if (_PKPlaylist != value) {
                    this.ReportPropertyChanging("PKPlaylist");
                    _PKPlaylist = StructuralObject.SetValidValue(value);
                    this.ReportPropertyChanged("PKPlaylist");
                }
            }
        }
        private global::System.Int64 _PKPlaylist;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 FKSourceDrive {
            get {
                return _FKSourceDrive;
            }
            set {
                this.ReportPropertyChanging("FKSourceDrive");
                _FKSourceDrive = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FKSourceDrive");
            }
        }
        private global::System.Int64 _FKSourceDrive;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 FKTargetDrive {
            get {
                return _FKTargetDrive;
            }
            set {
                this.ReportPropertyChanging("FKTargetDrive");
                _FKTargetDrive = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FKTargetDrive");
            }
        }
        private global::System.Int64 _FKTargetDrive;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 FKPlaylist {
            get {
                return _FKPlaylist;
            }
            set {
                this.ReportPropertyChanging("FKPlaylist");
                _FKPlaylist = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("FKPlaylist");
            }
        }
        private global::System.Int64 _FKPlaylist;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Name {
            get {
                return _Name;
            }
            set {
                this.ReportPropertyChanging("Name");
                _Name = StructuralObject.SetValidValue(value, false);
                this.ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Name;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.Int64 Type {
            get {
                return _Type;
            }
            set {
                this.ReportPropertyChanging("Type");
                _Type = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("Type");
            }
        }
        private global::System.Int64 _Type;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<global::System.Int64> TargetPlaylist {
            get {
                return _TargetPlaylist;
            }
            set {
                this.ReportPropertyChanging("TargetPlaylist");
                _TargetPlaylist = StructuralObject.SetValidValue(value);
                this.ReportPropertyChanged("TargetPlaylist");
            }
        }
        private Nullable<global::System.Int64> _TargetPlaylist;

        #region Query
        public static Playlist CreateNewPlaylist(SyncEntities syncEntities, long sourceDrive, long targetDrive, long playlistKeyFromSource, string playlistName, long type = 0)
        {
            var playlist = CreatePlaylist(0, sourceDrive, targetDrive, playlistKeyFromSource, playlistName, type);

            if (syncEntities == null)
            {
                throw new ArgumentNullException("syncEntities");
            }

            syncEntities.AddToPlaylist(playlist);
            return playlist;
        }

        public static void Delete(Playlist playlist)
        {
            if (playlist == null)
            {
                throw new ArgumentNullException("playlist");
            }

            var context = playlist.Context;
            try
            {
                if (playlist.IsObjectAlive)
                {
                    var objectByKey = context.GetObjectByKey(playlist.EntityKey);
                    context.DeleteObject(objectByKey);
                }
            }
            catch (ObjectNotFoundException)
            {
            }
        }
        #endregion  

    }
    
}
