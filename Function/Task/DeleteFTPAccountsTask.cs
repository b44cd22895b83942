/*
 * Lists the FileZilla and WinSCP files that hold saved server accounts, for BaseTask's target
 * search. The constructor also names both programs and their process names on the task.
 */
using System;
using System.Collections.Generic;
using FunctionCore;

namespace QUALERIO.Function.Task
{
    /// <summary>
    /// Shreds the server accounts stored by the FTP programs FileZilla and WinSCP.
    /// </summary>
    public class DeleteFTPAccountsTask : BaseTask
    {
        #region Construction

        /// <summary>
        /// Internal, so only this assembly creates it; the fixed Guid goes to BaseTask with the
        /// name and description strings.
        /// </summary>
        internal DeleteFTPAccountsTask(BaseTask parent)
            : base(new Guid("1656DB01-7BF2-4BAA-AE9C-8CAF9156E26C"), Strings.DeleteFTPAccountsTaskName, Strings.DeleteFTPAccountsTaskDescription)
        {
            this.Parent = parent;
            this.ProgramName = "FileZilla, WinSCP";
            // One process name per program in ProgramName, in the same order.
            this.ProcessNames = new[] { "filezilla", "WinSCP" };
        }

        /// <summary>The one instance, a child of <see cref="DeleteWindowsAndAppFilesTask"/>.</summary>
        public static DeleteFTPAccountsTask Instance => DeleteWindowsAndAppFilesTask.Instance.Child<DeleteFTPAccountsTask>();

        #endregion

        #region Methods

        /// <inheritdoc />
        protected override IEnumerable<XmlFileSystemObject> FindTargets()
        {
            // Three fixed file paths rather than folder entries: FileZilla's site manager and
            // recent servers files under its own roaming folder, and WinSCP.ini directly under the
            // roaming application data.
            return XmlFileSystemObject.FromExistingPaths(new[]
            {
                WindowsDataTargets.SpecialFolderPath(Environment.SpecialFolder.ApplicationData, "filezilla", "sitemanager.xml"),
                WindowsDataTargets.SpecialFolderPath(Environment.SpecialFolder.ApplicationData, "filezilla", "recentservers.xml"),
                WindowsDataTargets.SpecialFolderPath(Environment.SpecialFolder.ApplicationData, "WinSCP.ini")
            });
        }

        #endregion
    }
}
