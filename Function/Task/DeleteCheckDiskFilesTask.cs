using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FunctionCore;

namespace QUALERIO.Function.Task
{
    /// <summary>
    /// Shreds what check disk leaves on the drive roots: FOUND.nnn folders and .chk files.
    /// </summary>
    public class DeleteCheckDiskFilesTask : BaseTask
    {
        #region Construction

        internal DeleteCheckDiskFilesTask(BaseTask parent)
            : base(new Guid("54CD8949-8D18-476F-9462-3D12E9A4A83F"), Strings.DeleteCheckDiskFilesTaskName, Strings.DeleteCheckDiskFilesTaskDescription)
        {
            this.Parent = parent;
        }

        /// <summary>The one instance, a child of <see cref="DeleteWindowsAndAppFilesTask"/>.</summary>
        public static DeleteCheckDiskFilesTask Instance => DeleteWindowsAndAppFilesTask.Instance.Child<DeleteCheckDiskFilesTask>();

        #endregion

        #region Methods

        /// <inheritdoc />
        protected override IEnumerable<XmlFileSystemObject> FindTargets()
        {
            return XmlFileSystemObject.FromExistingPaths(WindowsDataTargets.DriveRoots().SelectMany(root => WindowsDataTargets.Entries(root)).Where(IsCheckDiskFragment));
        }

        /// <summary>
        /// True for a folder named FOUND. and three digits, or a file with the extension .chk.
        /// </summary>
        private static bool IsCheckDiskFragment(string path)
        {
            string name = Path.GetFileName(path);
            if (Directory.Exists(path))
            {
                return name.Length == 9 && name.StartsWith("FOUND.", StringComparison.OrdinalIgnoreCase) && name.Substring(6).All(char.IsDigit);
            }
            return string.Equals(Path.GetExtension(name), ".chk", StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
