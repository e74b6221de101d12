// Stand-in for the desktop program's device operation layer (not in this repo): the task manager that runs the
// queued device tasks one after the other on a worker thread and keeps one transaction per kind of operation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Olymp.DeviceOperations
{
    /// <summary>
    /// Runs device tasks on a worker thread, in the order they were added. The tasks of one kind of operation
    /// that overlap form a transaction: it starts when its first task is added and finishes when its last task
    /// has completed.
    /// </summary>
    public sealed class DeviceTaskManager
    {
        #region Fields

        /// <summary>
        /// The one task manager.
        /// </summary>
        private static readonly DeviceTaskManager instance = new DeviceTaskManager();

        /// <summary>
        /// The tasks waiting for the worker; also guards the worker.
        /// </summary>
        private readonly Queue<DeviceTask> queue = new Queue<DeviceTask>();

        /// <summary>
        /// Guards the transactions and orders their events.
        /// </summary>
        private readonly object transactionLock = new object();

        /// <summary>
        /// The worker thread, once started.
        /// </summary>
        private Thread worker;

        #endregion

        #region Constructors

        /// <summary>
        /// Makes the task manager with one transaction per kind of operation.
        /// </summary>
        private DeviceTaskManager()
        {
            Transactions = Enum.GetValues(typeof(OperationType)).Cast<OperationType>().Distinct()
                .ToDictionary(type => type, type => new Transaction(type));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the task manager.
        /// </summary>
        public static DeviceTaskManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Gets the transaction of each kind of operation.
        /// </summary>
        public IDictionary<OperationType, Transaction> Transactions { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a task to the queue; the worker runs it after the tasks queued before it. The task joins the
        /// transaction of its kind of operation (and starts it when it is idle).
        /// </summary>
        /// <param name="task">The task.</param>
        /// <param name="newItemsCount">The number of items the task brings (not used by the stand-in).</param>
        public void CheckAndAddTask(DeviceTask task, int newItemsCount)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }

            lock (transactionLock)
            {
                Transactions[task.OperationType].Add(task);
            }

            lock (queue)
            {
                queue.Enqueue(task);
                if (worker == null)
                {
                    worker = new Thread(RunTasks) { IsBackground = true, Name = "DeviceTaskManager" };
                    worker.Start();
                }

                Monitor.Pulse(queue);
            }
        }

        /// <summary>
        /// The worker: runs the queued tasks one after the other and finishes their transactions.
        /// </summary>
        private void RunTasks()
        {
            while (true)
            {
                DeviceTask task;
                lock (queue)
                {
                    while (queue.Count == 0)
                    {
                        Monitor.Wait(queue);
                    }

                    task = queue.Dequeue();
                }

                task.Run();
                lock (transactionLock)
                {
                    Transactions[task.OperationType].Complete(task);
                }

                task.Complete();
            }
        }

        #endregion
    }

    /// <summary>
    /// The tasks of one kind of operation that overlap in time.
    /// </summary>
    public class Transaction
    {
        #region Fields

        /// <summary>
        /// The tasks of the running transaction that have not completed.
        /// </summary>
        private readonly IList<DeviceTask> pendingTasks = new List<DeviceTask>();

        /// <summary>
        /// The items of the completed tasks of the running transaction.
        /// </summary>
        private readonly IList<IOperatingMediaItem> finishedItems = new List<IOperatingMediaItem>();

        #endregion

        #region Constructors

        /// <summary>
        /// Makes the transaction of a kind of operation.
        /// </summary>
        /// <param name="operationType">The kind of operation.</param>
        internal Transaction(OperationType operationType)
        {
            OperationType = operationType;
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised when the transaction starts and when it finishes (with the items of its tasks).
        /// </summary>
        public event EventHandler<TransactionEventArgs> TransactionChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the kind of operation.
        /// </summary>
        public OperationType OperationType { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a task; raises Started when it is the first one.
        /// </summary>
        /// <param name="task">The task.</param>
        internal void Add(DeviceTask task)
        {
            pendingTasks.Add(task);
            if (pendingTasks.Count == 1)
            {
                Raise(TransactionChangedReason.Started, new IOperatingMediaItem[0]);
            }
        }

        /// <summary>
        /// Marks a task completed; raises Finished with all items when it was the last one.
        /// </summary>
        /// <param name="task">The task.</param>
        internal void Complete(DeviceTask task)
        {
            pendingTasks.Remove(task);
            foreach (IOperatingMediaItem item in task.OperatingItems)
            {
                finishedItems.Add(item);
            }

            if (pendingTasks.Count == 0)
            {
                IOperatingMediaItem[] items = finishedItems.ToArray();
                finishedItems.Clear();
                Raise(TransactionChangedReason.Finished, items);
            }
        }

        /// <summary>
        /// Raises TransactionChanged; a failing handler is traced.
        /// </summary>
        /// <param name="reason">Why.</param>
        /// <param name="items">The finished items.</param>
        private void Raise(TransactionChangedReason reason, IEnumerable<IOperatingMediaItem> items)
        {
            EventHandler<TransactionEventArgs> handler = TransactionChanged;
            if (handler != null)
            {
                try
                {
                    handler(this, new TransactionEventArgs(reason, OperationType, items));
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.TraceError(e.ToString());
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// The change of a transaction.
    /// </summary>
    public class TransactionEventArgs : EventArgs
    {
        /// <summary>
        /// Makes the event data.
        /// </summary>
        /// <param name="reason">Why the transaction changed.</param>
        /// <param name="operationType">The kind of operation of the transaction.</param>
        /// <param name="finishedItems">The items of its tasks (empty when it starts).</param>
        public TransactionEventArgs(TransactionChangedReason reason, OperationType operationType, IEnumerable<IOperatingMediaItem> finishedItems)
        {
            Reason = reason;
            OperationType = operationType;
            FinishedItems = finishedItems;
        }

        /// <summary>
        /// Gets why the transaction changed.
        /// </summary>
        public TransactionChangedReason Reason { get; private set; }

        /// <summary>
        /// Gets the kind of operation of the transaction.
        /// </summary>
        public OperationType OperationType { get; private set; }

        /// <summary>
        /// Gets the items of the transaction's tasks.
        /// </summary>
        public IEnumerable<IOperatingMediaItem> FinishedItems { get; private set; }
    }
}
