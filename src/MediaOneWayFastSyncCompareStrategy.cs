/*
 * Decides which media files a one-way fast sync must send. The shared left-side difference check
 * flags items whose status is not Normal. Each remaining source item is looked up on the device,
 * through a path cache first, under the name it would carry after any transcoding. Items found in
 * neither place are added to the difference results, and cancellation at either check returns an
 * empty list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Olymp.DeviceOperations;
using DeviceSync.MediaSync;
using DeviceSync.SyncImpl;
using Nero.DeviceManagerLibrary;
using Nero.Framework.SmmContracts.MediaLibrary;
using SyncLibrary;
using SyncLibrary.Framework;
using MediaKind = Nero.Framework.SmmContracts.MediaLibrary.MediaKind;

namespace DeviceSync
{
    public class MediaOneWayFastSyncCompareStrategy : IOlympSyncCompareStrategy
    {
        #region Properties

        public OlympSyncEngineData EngineData { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// SyncCompareResultData&lt;T&gt; is a class, so the final as cast gives a non-null result
        /// only when T is SyncOperatingMediaItem.
        /// </summary>
        public IEnumerable<SyncCompareResultData<T>> Compare<T>(ISyncDataProvider sourceProvider, ISyncDataProvider targetProvider, IEqualityComparer<T> comparer) where T : class
        {
            if (sourceProvider == null)
            {
                throw new ArgumentNullException("sourceProvider");
            }

            if (targetProvider == null)
            {
                throw new ArgumentNullException("targetProvider");
            }

            IEnumerable<SyncCompareResultData<T>> outFiles = new List<SyncCompareResultData<T>>();

            if (SyncEngineHelper.Instance.IsCanceled)
            {
                return outFiles;
            }

            IEnumerable<SyncOperatingMediaItem> sourceData = sourceProvider.GetData<SyncOperatingMediaItem>();

            // Count() enumerates sourceData here, and it is enumerated again by the calls below.
            Trace.TraceInformation("{0}--Start Sync Compare... need compare {1} files", DateTime.Now.ToShortTimeString(), sourceData.Count());

            var different = MediaTwoWayFastSyncCompareStrategy.GetDifferentFilesOnLeft(sourceData, EngineData.SourceDrive, EngineData.TargetDrive, EngineData.DeviceItem);

            var outFilesFromMediaCompare = different.Where(item => item.ItemStatus != SyncItemStatus.Normal).Select(item => item.Data).ToList();

            // Uses SyncFileCompare equality, so a source item matching any flagged item is not
            // checked again; e.g. 10 source items with 3 flagged leave 7 to look up on the device.
            var outFilesFromFileCompare = sourceData.Except(outFilesFromMediaCompare, new SyncFileCompare()).ToList();

            IList<SyncOperatingMediaItem> outFilesFromLocalFileCompare = new List<SyncOperatingMediaItem>();

            foreach (SyncOperatingMediaItem item in outFilesFromFileCompare)
            {
                if (SyncEngineHelper.Instance.IsCanceled)
                {
                    // Cancellation mid-loop discards the work done so far and returns the empty
                    // list.
                    return outFiles;
                }

                var device = EngineData.DeviceItem as DeviceItem;
                var baseExtension = item.Extension;
                // Images keep their extension, audio and video may switch to the transcoder's
                // output extension, and any other kind hits continue, which here moves the foreach
                // to the next item.
                switch (item.MediaKind)
                {
                    case MediaKind.Image:
                        break;
                    case MediaKind.Audio:
                    case MediaKind.Video:
                        // need sync with transcoder
                        device = EngineData.DeviceItem as DeviceItem;
                        // The transcoder info is stored on the item itself, which is what the
                        // result carries.
                        item.TranscoderInfo = DeviceOperationHelper.QueryTranscoderInfo(item, device);
                        var needTranscoder = SyncMediaToDeviceHelper.NeedTranscoder(item, item.TranscoderInfo);
                        if (needTranscoder)
                        {
                            baseExtension = item.TranscoderInfo.DestinationFileExtension;
                        }
                        break;
                    default:
                        continue;
                }

                // Without a DeviceItem no target path is built and the item is left out of the
                // results.
                if (device != null)
                {
                    var root = device == null || device.CurrentVolumeInfo == null ? null : device.CurrentVolumeInfo.Uri;
                    var targetFile = SyncMediaToDeviceHelper.GetTargetFile(item, baseExtension, root, device, false);
                    // The cache is asked first and only a miss goes to the device; a path found on
                    // the device is added to the cache so later lookups of it are answered there.
                    bool existInCache = SyncMediaToDeviceHelper.FileExists(targetFile.ToString());
                    if (!existInCache && !DeviceOperationHelper.FileExists(targetFile))
                    {
                        Trace.TraceInformation("start sync compare check the uri {0}", targetFile.ToString());
                        outFilesFromLocalFileCompare.Add(item);
                    }
                    else
                    {
                        SyncMediaToDeviceHelper.CheckAndAddPathToCache(targetFile.ToString());
                    }
                }
            }

            // Missing files are reported with the default status value, not a status set by the
            // media compare.
            var outFilesFromLocalFileCompareResult = outFilesFromLocalFileCompare.Select(item => new SyncCompareResultData<SyncOperatingMediaItem>() { Data = item, ItemStatus = default(SyncItemStatus) }).ToList();

            // Every difference result is returned, Normal ones included, plus the files missing on
            // the device.
            return different.Union(outFilesFromLocalFileCompareResult) as IEnumerable<SyncCompareResultData<T>>;
        }

        #endregion Methods
    }
}
