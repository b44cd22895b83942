// SKELETON (part C replaces this file)
using System;
using FunctionCore;

namespace QUALERIO.Function.Task
{
    public class DeleteInternetFilesTask : BaseTask
    {
        private DeleteInternetFilesTask() : base(new Guid("9A1C2B3D-4E5F-4A6B-8C7D-0E1F2A3B4C5D"), "TODO", "TODO") { throw new NotImplementedException(); }
        public static DeleteInternetFilesTask Instance { get; } = new DeleteInternetFilesTask();
    }
}
