// SKELETON (part E replaces this file)
using System;
using FunctionCore;

namespace QUALERIO.Function.Task
{
    public class FreeSpaceWipingTask : BaseTask
    {
        public class FreeSpaceParameter { public bool EraseFreeSpace { get; set; } public bool EraseClusterTips { get; set; } public bool EraseMFTRecords { get; set; } }
        private FreeSpaceWipingTask() : base(Guid.NewGuid(), "TODO", "TODO") { throw new NotImplementedException(); }
        public static FreeSpaceWipingTask Instance { get; } = new FreeSpaceWipingTask();
        public static FreeSpaceParameter Parameter { get; } = new FreeSpaceParameter();
    }
}
