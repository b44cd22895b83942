using System;
using FunctionCore;

namespace QUALERIO.Function.Task
{
    /// <summary>
    /// Moving files and shredding the originals. The method chooser only asks whether it is queued.
    /// </summary>
    public class SecureMoveTask : BaseTask
    {
        private SecureMoveTask()
            : base(new Guid("6E0B7F0D-1C2A-4E44-8B0B-54C1A9F3D2E7"), Strings.SecureMoveTaskName, Strings.SecureMoveTaskName)
        {
        }

        /// <summary>The one instance.</summary>
        public static SecureMoveTask Instance { get; } = new SecureMoveTask();
    }
}
