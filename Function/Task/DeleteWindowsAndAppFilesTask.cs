using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FunctionCore;

namespace QUALERIO.Function.Task
{
    /// <summary>
    /// Groups the tasks that delete the traces Windows and programs leave behind; it has no
    /// targets of its own.
    /// </summary>
    public class DeleteWindowsAndAppFilesTask : BaseTask
    {
        #region Construction

        private DeleteWindowsAndAppFilesTask()
            : base(new Guid("785C51C1-0E79-4DB8-A24C-10FFB06E2A30"), Strings.DeleteWindowsAndAppFilesTaskName, Strings.DeleteWindowsAndAppFilesTaskDescription)
        {
            this.ChildTasks.Add(new DeleteLastOpenedFilesTask(this));
            this.ChildTasks.Add(new DeletePicturePreviewCacheTask(this));
            this.ChildTasks.Add(new DeleteTempWindowsFilesTask(this));
            this.ChildTasks.Add(new DeleteRecyclerTask(this));
            this.ChildTasks.Add(new DeleteAdobeFlashTask(this));
            this.ChildTasks.Add(new DeleteDumpsTask(this));
            this.ChildTasks.Add(new DeleteCheckDiskFilesTask(this));
            this.ChildTasks.Add(new DeleteFTPAccountsTask(this));
        }

        /// <summary>The one instance.</summary>
        public static DeleteWindowsAndAppFilesTask Instance { get; } = new DeleteWindowsAndAppFilesTask();

        #endregion

        #region Methods

        internal T Child<T>() where T : BaseTask
        {
            return this.ChildTasks.OfType<T>().Single();
        }

        #endregion
    }

    /// <summary>
    /// Finds the files and folders where Windows and programs keep their traces.
    /// </summary>
    internal static class WindowsDataTargets
    {
        /// <summary>
        /// A path below a special folder; null where the system has no such folder.
        /// </summary>
        internal static string SpecialFolderPath(Environment.SpecialFolder folder, params string[] parts)
        {
            string root = Environment.GetFolderPath(folder, Environment.SpecialFolderOption.DoNotVerify);
            return string.IsNullOrEmpty(root) ? null : Path.Combine(new[] { root }.Concat(parts).ToArray());
        }

        /// <summary>
        /// The entries of a folder matching <paramref name="pattern"/>; none when it is missing or unreadable.
        /// </summary>
        internal static IEnumerable<string> Entries(string folder, string pattern = "*")
        {
            try
            {
                return folder != null && Directory.Exists(folder) ? Directory.EnumerateFileSystemEntries(folder, pattern).ToList() : Enumerable.Empty<string>();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Helper.LogException(ex);
                return Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// The root folders of the ready fixed and removable drives.
        /// </summary>
        internal static IEnumerable<string> DriveRoots()
        {
            return DriveInfo.GetDrives()
                .Where(d => (d.DriveType == DriveType.Fixed || d.DriveType == DriveType.Removable) && d.IsReady)
                .Select(d => d.RootDirectory.FullName)
                .Distinct()
                .ToList();
        }
    }
}
