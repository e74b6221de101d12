// Stand-in for the desktop program's media library basics (not in this repo): priorities of background tasks.

namespace Nero.Framework.SmmBasics
{
    /// <summary>
    /// The priority of a background task.
    /// </summary>
    public enum TaskPriority
    {
        /// <summary>
        /// Lowest.
        /// </summary>
        Lowest = 0,

        /// <summary>
        /// Low.
        /// </summary>
        Low = 1
    }
}
