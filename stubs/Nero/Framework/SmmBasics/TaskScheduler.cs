// Stand-in for the desktop program's media library basics (not in this repo): the scheduler of a library's
// background tasks.

namespace Nero.Framework.SmmBasics
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;

    /// <summary>
    /// Runs added tasks one after another, in the order they were added, on a worker thread of its own.
    /// </summary>
    public class TaskScheduler
    {
        #region Fields

        private readonly Queue<Task> tasks = new Queue<Task>();

        private readonly string name;

        private bool isRunning;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TaskScheduler"/> class.
        /// </summary>
        /// <param name="name">The name of the worker thread.</param>
        public TaskScheduler(string name)
        {
            this.name = name;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Queues the task; it runs after the tasks added before it.
        /// </summary>
        public void Add(Task task)
        {
            lock (tasks)
            {
                tasks.Enqueue(task);
                if (isRunning)
                {
                    return;
                }

                isRunning = true;
            }

            Thread worker = new Thread(RunTasks);
            worker.Name = name;
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>
        /// Runs queued tasks until the queue is empty. A failing task is traced and the next one runs.
        /// </summary>
        private void RunTasks()
        {
            while (true)
            {
                Task task;
                lock (tasks)
                {
                    if (tasks.Count == 0)
                    {
                        isRunning = false;
                        return;
                    }

                    task = tasks.Dequeue();
                }

                try
                {
                    task.Run();
                }
                catch (Exception ex)
                {
                    Trace.TraceError(task.GetType().FullName + " failed: " + ex);
                }
            }
        }

        #endregion Methods
    }
}
