// Stand-in for the desktop program's media library basics (not in this repo): background work done in chunks by
// a library's task scheduler.

namespace Nero.Framework.SmmBasics
{
    /// <summary>
    /// A piece of background work. The scheduler calls <see cref="ProcessChunk"/> until it returns false.
    /// </summary>
    public abstract class Task
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Task"/> class.
        /// </summary>
        /// <param name="priority">The priority (the scheduler runs tasks in the order they were added).</param>
        protected Task(TaskPriority priority)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Does the next chunk of the work.
        /// </summary>
        /// <returns>True when more chunks follow, false when the task is done.</returns>
        protected abstract bool ProcessChunk();

        /// <summary>
        /// Runs every chunk of the task.
        /// </summary>
        internal void Run()
        {
            while (ProcessChunk())
            {
            }
        }

        #endregion Methods
    }
}
