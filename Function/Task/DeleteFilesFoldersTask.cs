using System;
using FunctionCore;

namespace QUALERIO.Function.Task
{
    /// <summary>
    /// Shreds the files and folders the user chose.
    /// </summary>
    public class DeleteFilesFoldersTask : BaseTask
    {
        private DeleteFilesFoldersTask()
            : base(new Guid("0F3C5B52-7E1A-4B7C-9C43-3D2E8F1A6B10"), Strings.DeleteFilesFoldersTaskName, Strings.DeleteFilesFoldersTaskDescription)
        {
        }

        /// <summary>The one instance.</summary>
        public static DeleteFilesFoldersTask Instance { get; } = new DeleteFilesFoldersTask();
    }
}
