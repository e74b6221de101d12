using Olymp.DeviceOperations;
using Nero.MediaLibrary;namespace DeviceSync.SyncImpl
{
    /// <summary>
    /// Used to be contained in SyncEngineData.SrcItems, to tell the source item according index in SyncCompareStrategy.SrcPaidPathList, in order to get update playlist fkitems
    /// </summary>
    public class SyncOperatingMediaItem : OperatingMediaItem
    {
        public SyncOperatingMediaItem(IUIMediaItem item) :base(item)
        { }

        //key of the sync list (a playlist or a face group)
        public long FKList { get; set; }
    }
}
