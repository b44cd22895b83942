// SKELETON (part D replaces this file)
using System;
using FunctionCore;

namespace QUALERIO.Function.Task
{
    public class DeleteWindowsAndAppFilesTask : BaseTask
    {
        private DeleteWindowsAndAppFilesTask() : base(Guid.NewGuid(), "TODO", "TODO") { throw new NotImplementedException(); }
        public static DeleteWindowsAndAppFilesTask Instance { get; } = new DeleteWindowsAndAppFilesTask();
    }
    public class DeleteLastOpenedFilesTask : BaseTask { private DeleteLastOpenedFilesTask() : base(Guid.NewGuid(), "TODO", "TODO") { throw new NotImplementedException(); } public static DeleteLastOpenedFilesTask Instance { get; } = new DeleteLastOpenedFilesTask(); }
    public class DeletePicturePreviewCacheTask : BaseTask { private DeletePicturePreviewCacheTask() : base(Guid.NewGuid(), "TODO", "TODO") { throw new NotImplementedException(); } public static DeletePicturePreviewCacheTask Instance { get; } = new DeletePicturePreviewCacheTask(); }
    public class DeleteTempWindowsFilesTask : BaseTask { private DeleteTempWindowsFilesTask() : base(Guid.NewGuid(), "TODO", "TODO") { throw new NotImplementedException(); } public static DeleteTempWindowsFilesTask Instance { get; } = new DeleteTempWindowsFilesTask(); }
    public class DeleteRecyclerTask : BaseTask { private DeleteRecyclerTask() : base(Guid.NewGuid(), "TODO", "TODO") { throw new NotImplementedException(); } public static DeleteRecyclerTask Instance { get; } = new DeleteRecyclerTask(); }
    public class DeleteAdobeFlashTask : BaseTask { private DeleteAdobeFlashTask() : base(Guid.NewGuid(), "TODO", "TODO") { throw new NotImplementedException(); } public static DeleteAdobeFlashTask Instance { get; } = new DeleteAdobeFlashTask(); }
    public class DeleteDumpsTask : BaseTask { private DeleteDumpsTask() : base(Guid.NewGuid(), "TODO", "TODO") { throw new NotImplementedException(); } public static DeleteDumpsTask Instance { get; } = new DeleteDumpsTask(); }
    public class DeleteCheckDiskFilesTask : BaseTask { private DeleteCheckDiskFilesTask() : base(Guid.NewGuid(), "TODO", "TODO") { throw new NotImplementedException(); } public static DeleteCheckDiskFilesTask Instance { get; } = new DeleteCheckDiskFilesTask(); }
    public class DeleteFTPAccountsTask : BaseTask { private DeleteFTPAccountsTask() : base(Guid.NewGuid(), "TODO", "TODO") { throw new NotImplementedException(); } public static DeleteFTPAccountsTask Instance { get; } = new DeleteFTPAccountsTask(); }
}
