/*
 * Gathers the crash dump targets for a run: the entries of the local CrashDumps folder, the
 * entries of the Windows Minidump folder and the single MEMORY.DMP file in the Windows folder. All
 * three are joined into one sequence for FromExistingPaths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FunctionCore;

namespace QUALERIO.Function.Task
{
    /// <summary>
    /// Shreds the memory dumps written when programs or Windows crash.
    /// </summary>
    public class DeleteDumpsTask : BaseTask
    {
        #region Construction

        /// <summary>
        /// Internal construction under a parent; Instance looks it up by type among the children of
        /// DeleteWindowsAndAppFilesTask.Instance.
        /// </summary>
        internal DeleteDumpsTask(BaseTask parent)
            : base(new Guid("ED16538D-6185-4A54-93D2-5ABF4D987F4E"), Strings.DeleteDumpsTaskName, Strings.DeleteDumpsTaskDescription)
        {
            this.Parent = parent;
        }

        /// <summary>The one instance, a child of <see cref="DeleteWindowsAndAppFilesTask"/>.</summary>
        public static DeleteDumpsTask Instance => DeleteWindowsAndAppFilesTask.Instance.Child<DeleteDumpsTask>();

        #endregion

        #region Methods

        /// <inheritdoc />
        protected override IEnumerable<XmlFileSystemObject> FindTargets()
        {
            // MEMORY.DMP is one file, so it is wrapped in a one-element array instead of going
            // through Entries like the two folders.
            return XmlFileSystemObject.FromExistingPaths(WindowsDataTargets.Entries(WindowsDataTargets.SpecialFolderPath(Environment.SpecialFolder.LocalApplicationData, "CrashDumps"))
                .Concat(WindowsDataTargets.Entries(WindowsDataTargets.SpecialFolderPath(Environment.SpecialFolder.Windows, "Minidump")))
                .Concat(new[] { WindowsDataTargets.SpecialFolderPath(Environment.SpecialFolder.Windows, "MEMORY.DMP") }));
        }

        #endregion
    }
}
