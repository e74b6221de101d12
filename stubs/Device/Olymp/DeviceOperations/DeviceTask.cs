// Stand-in for the desktop program's device operation layer (not in this repo): a task the device task manager
// runs on its worker thread, item by item, with its status and progress events.
using System;
using System.Collections.Generic;
using System.Linq;
using Nero.DeviceManagerLibrary;
using NMDataServicesLib;

namespace Olymp.DeviceOperations
{
    /// <summary>
    /// A task on operating items. The task manager runs it once: every item goes through CanProcessItem and
    /// ProcessItem, then OnFinished runs; the task manager then marks it Completed.
    /// </summary>
    public abstract class DeviceTask
    {
        #region Fields

        /// <summary>
        /// Guards the status and the StatusChanged handlers.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// The handlers of StatusChanged.
        /// </summary>
        private EventHandler<StatusEventArgs> statusChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// Makes a task on the given items.
        /// </summary>
        /// <param name="items">The items to work on.</param>
        protected DeviceTask(IEnumerable<IOperatingMediaItem> items)
        {
            OperatingItems = (items ?? Enumerable.Empty<IOperatingMediaItem>()).ToList();
            Progress = new DeviceOperationProgress(this);
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised when the status changes. A handler added after the task completed is called at once with
        /// Completed, so no one misses the end of a task that ran before the handler was added.
        /// </summary>
        public event EventHandler<StatusEventArgs> StatusChanged
        {
            add
            {
                bool completed;
                lock (lockObject)
                {
                    statusChanged += value;
                    completed = Status == TaskStatus.Completed;
                }

                if (completed && value != null)
                {
                    Notify(() => value(this, new StatusEventArgs(TaskStatus.Completed)));
                }
            }

            remove
            {
                lock (lockObject)
                {
                    statusChanged -= value;
                }
            }
        }

        /// <summary>
        /// Raised while an item is copied.
        /// </summary>
        public event EventHandler<ProgressEventArgs> ProgressChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the items of the task.
        /// </summary>
        public IEnumerable<IOperatingMediaItem> OperatingItems { get; private set; }

        /// <summary>
        /// Gets or sets the kind of operation (it names the task manager's transaction of the task).
        /// </summary>
        public OperationType OperationType { get; set; }

        /// <summary>
        /// Gets or sets the kind of target.
        /// </summary>
        public DeviceType TargetDeviceType { get; set; }

        /// <summary>
        /// Gets or sets the target device.
        /// </summary>
        public DeviceItem TargetDevice { get; set; }

        /// <summary>
        /// Gets or sets the Uri of the target volume.
        /// </summary>
        public Uri TargetVolume { get; set; }

        /// <summary>
        /// Gets the status of the task.
        /// </summary>
        public TaskStatus Status { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the task was aborted.
        /// </summary>
        public bool IsAborted { get; private set; }

        /// <summary>
        /// Gets the progress callback that copies of this task report to; it raises ProgressChanged.
        /// </summary>
        public DeviceOperationProgress Progress { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Tells whether an item can be processed.
        /// </summary>
        /// <param name="operatingItem">The item.</param>
        /// <returns>True when the item is there.</returns>
        protected virtual bool CanProcessItem(IOperatingMediaItem operatingItem)
        {
            return operatingItem != null;
        }

        /// <summary>
        /// Does the work on one item and sets its result.
        /// </summary>
        /// <param name="operatingItem">The item.</param>
        protected abstract void ProcessItem(IOperatingMediaItem operatingItem);

        /// <summary>
        /// Runs after the last item.
        /// </summary>
        protected virtual void OnFinished()
        {
        }

        /// <summary>
        /// Runs the task (on the task manager's worker thread).
        /// </summary>
        internal void Run()
        {
            SetStatus(TaskStatus.Running);
            foreach (IOperatingMediaItem item in OperatingItems)
            {
                try
                {
                    if (CanProcessItem(item))
                    {
                        ProcessItem(item);
                    }
                    else if (item != null)
                    {
                        item.Result = ItemResult.Skipped;
                    }
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.TraceError(e.ToString());
                    if (item != null)
                    {
                        item.Result = ItemResult.Error;
                    }
                }
            }

            try
            {
                OnFinished();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError(e.ToString());
            }
        }

        /// <summary>
        /// Marks the task completed and raises StatusChanged; the task manager calls it after the
        /// task's transaction has taken its items.
        /// </summary>
        internal void Complete()
        {
            SetStatus(TaskStatus.Completed);
        }

        /// <summary>
        /// Raises ProgressChanged.
        /// </summary>
        /// <param name="elapsed">The part done.</param>
        /// <param name="total">The whole.</param>
        internal void ReportProgress(double elapsed, double total)
        {
            EventHandler<ProgressEventArgs> handler = ProgressChanged;
            if (handler != null)
            {
                Notify(() => handler(this, new ProgressEventArgs(elapsed, total)));
            }
        }

        /// <summary>
        /// Sets the status and raises StatusChanged.
        /// </summary>
        /// <param name="status">The new status.</param>
        private void SetStatus(TaskStatus status)
        {
            EventHandler<StatusEventArgs> handler;
            lock (lockObject)
            {
                Status = status;
                handler = statusChanged;
            }

            if (handler != null)
            {
                Notify(() => handler(this, new StatusEventArgs(status)));
            }
        }

        /// <summary>
        /// Calls event handlers; a failing handler is traced, so it cannot stop the task manager's worker.
        /// </summary>
        /// <param name="call">The call of the handlers.</param>
        private static void Notify(Action call)
        {
            try
            {
                call();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError(e.ToString());
            }
        }

        #endregion
    }

    /// <summary>
    /// A task that copies items to a device volume. Each item is copied (or transcoded and copied) to the file
    /// that GetTargetFile gives.
    /// </summary>
    public abstract class CopyToDeviceTask : DeviceTask
    {
        #region Constructors

        /// <summary>
        /// Makes a copy task.
        /// </summary>
        /// <param name="items">The items to copy.</param>
        /// <param name="targetDevice">The target device.</param>
        /// <param name="targetVolume">The Uri of the target volume.</param>
        protected CopyToDeviceTask(IEnumerable<IOperatingMediaItem> items, DeviceItem targetDevice, Uri targetVolume)
            : base(items)
        {
            TargetDevice = targetDevice;
            TargetVolume = targetVolume;
            TargetDeviceType = DeviceType.Media;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the free space of the target volume in bytes, read from the disk (0 without a device).
        /// </summary>
        public long FreeSpace
        {
            get { return TargetDevice == null ? 0 : TargetDevice.FreeSpace; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Tells whether an item can be processed: there must be a target device and volume.
        /// </summary>
        /// <param name="operatingItem">The item.</param>
        /// <returns>True when the item can be copied.</returns>
        protected override bool CanProcessItem(IOperatingMediaItem operatingItem)
        {
            return base.CanProcessItem(operatingItem) && TargetDevice != null && TargetVolume != null;
        }

        /// <summary>
        /// Copies one item: transcodes it when the device asks for it, else copies it as it is.
        /// </summary>
        /// <param name="operatingItem">The item.</param>
        protected override void ProcessItem(IOperatingMediaItem operatingItem)
        {
            TranscoderInfo transcoderInfo = DeviceOperationHelper.QueryTranscoderInfo(operatingItem, TargetDevice);
            if (transcoderInfo != null && transcoderInfo.TranscoderProfile != null)
            {
                operatingItem.ResultFile = TranscodeAndCopy(operatingItem, transcoderInfo, false);
                operatingItem.Result = operatingItem.ResultFile != null ? ItemResult.Success : ItemResult.NotSupportOnDevice;
            }
            else
            {
                CopyToDevice(operatingItem, Progress);
            }
        }

        /// <summary>
        /// Transcodes an item and copies the result to the device.
        /// </summary>
        /// <param name="sourceFile">The item.</param>
        /// <param name="transcoderInfo">How to transcode.</param>
        /// <param name="isHardwareAccelerationEnabled">Whether the hardware may help.</param>
        /// <returns>The file on the device, or null.</returns>
        protected abstract Uri TranscodeAndCopy(IOperatingMediaItem sourceFile, TranscoderInfo transcoderInfo, bool isHardwareAccelerationEnabled);

        /// <summary>
        /// Copies an item as it is to its target file on the device.
        /// </summary>
        /// <param name="operatingItem">The item.</param>
        /// <param name="progress">The progress callback of the copy.</param>
        protected virtual void CopyToDevice(IOperatingMediaItem operatingItem, DeviceOperationProgress progress)
        {
            Uri target = GetTargetFile(operatingItem, operatingItem.Extension, TargetVolume);
            if (target == null)
            {
                operatingItem.Result = ItemResult.ErrorOfGetFolder;
                return;
            }

            CopyResult result = DeviceOperationHelper.Copy(TargetDevice, operatingItem.Uri, target, operatingItem.MediaItem, 0, progress);
            operatingItem.Result = result.Result;
            operatingItem.ResultFile = result.ResultFile;
        }

        /// <summary>
        /// Gets the file an item is copied to: the file name in the device's storage folder for its kind.
        /// </summary>
        /// <param name="operatingItem">The item.</param>
        /// <param name="targetFileExtension">The extension of the file on the device.</param>
        /// <param name="targetVolume">The Uri of the target volume.</param>
        /// <returns>The target Uri, or null when the kind has no storage folder.</returns>
        protected virtual Uri GetTargetFile(IOperatingMediaItem operatingItem, string targetFileExtension, Uri targetVolume)
        {
            try
            {
                Uri folder = DeviceDBHelper.QueryStoragePath(TargetDevice, targetVolume, operatingItem.MediaKind);
                return new Uri(folder, Uri.EscapeDataString(StringHelper.SafeString(operatingItem.FileName) + targetFileExtension));
            }
            catch (ArgumentOutOfRangeException)
            {
                return null;
            }
        }

        #endregion
    }

    /// <summary>
    /// The status of a task.
    /// </summary>
    public class StatusEventArgs : EventArgs
    {
        /// <summary>
        /// Makes the event data.
        /// </summary>
        /// <param name="status">The new status.</param>
        public StatusEventArgs(TaskStatus status)
        {
            Status = status;
        }

        /// <summary>
        /// Gets the new status.
        /// </summary>
        public TaskStatus Status { get; private set; }
    }

    /// <summary>
    /// The progress of a copy.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Makes the event data.
        /// </summary>
        /// <param name="elapsed">The part done.</param>
        /// <param name="total">The whole (never 0).</param>
        public ProgressEventArgs(double elapsed, double total)
        {
            Elapsed = elapsed;
            Total = total;
        }

        /// <summary>
        /// Gets the part done.
        /// </summary>
        public double Elapsed { get; private set; }

        /// <summary>
        /// Gets the whole.
        /// </summary>
        public double Total { get; private set; }
    }

    /// <summary>
    /// The progress callback of a task's copies: raises the task's ProgressChanged.
    /// </summary>
    public class DeviceOperationProgress : INMDSProgressCallback
    {
        /// <summary>
        /// The task to report to.
        /// </summary>
        private readonly DeviceTask task;

        /// <summary>
        /// Makes the callback of a task.
        /// </summary>
        /// <param name="task">The task.</param>
        internal DeviceOperationProgress(DeviceTask task)
        {
            this.task = task;
        }

        /// <summary>
        /// Reports the progress of a copy.
        /// </summary>
        /// <param name="lDone">The units copied so far.</param>
        /// <param name="lTotal">The units to copy in all.</param>
        /// <param name="bstrCurrentUri">The Uri being written.</param>
        /// <param name="hrCallbackReason">The reason of the call.</param>
        public void Progress(int lDone, int lTotal, string bstrCurrentUri, int hrCallbackReason)
        {
            // An empty file is reported as done.
            task.ReportProgress(lTotal == 0 ? 1 : lDone, lTotal == 0 ? 1 : lTotal);
        }
    }
}
