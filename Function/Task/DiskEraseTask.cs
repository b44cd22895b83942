// SKELETON (part F replaces this file)
using System;
using FunctionCore;

namespace QUALERIO.Function.Task
{
    public class DiskEraseTask : BaseTask
    {
        private DiskEraseTask() : base(Guid.NewGuid(), "TODO", "TODO") { throw new NotImplementedException(); }
        public static DiskEraseTask Instance { get; } = new DiskEraseTask();
    }
}
