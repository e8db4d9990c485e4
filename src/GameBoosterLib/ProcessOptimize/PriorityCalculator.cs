using GameBoosterLib.ProcessOptimize;

namespace GameBoosterLib.ProcessOptimize
{
    /// <summary>
    /// Process attributes that can be used to identify a process.
    /// </summary>
    public enum ProcessAttibute
    {
        /// <summary>
        /// process name
        /// </summary>
        Name,
        /// <summary>
        /// process id
        /// </summary>
        PID,
        /// <summary>
        /// parent process id
        /// </summary>
        ParentPID
    }
    
    /// <summary>
    /// The numeric values are significant: -1 means no filter, 0 means user processes, and 1 means
    /// system processes.
    /// </summary>
    public enum SessionFilter
    {
        /// <summary>
        /// no filter,enumerate all processes
        /// </summary>
        All = -1,
        /// <summary>
        /// User process only
        /// </summary>
        User = 0,
        /// <summary>
        /// System process only
        /// </summary>
        System = 1,
    }
}
