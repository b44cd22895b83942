using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FunctionCore;

namespace QUALERIO.Function.Task
{
    /// <summary>
    /// Shreds the contents of the user's and the Windows temporary folders; the folders stay.
    /// </summary>
    public class DeleteTempWindowsFilesTask : BaseTask
    {
        #region Construction

        internal DeleteTempWindowsFilesTask(BaseTask parent)
            : base(new Guid("3FFB3276-6401-41E3-A932-238439C84288"), Strings.DeleteTempWindowsFilesTaskName, Strings.DeleteTempWindowsFilesTaskDescription)
        {
            this.Parent = parent;
        }

        /// <summary>The one instance, a child of <see cref="DeleteWindowsAndAppFilesTask"/>.</summary>
        public static DeleteTempWindowsFilesTask Instance => DeleteWindowsAndAppFilesTask.Instance.Child<DeleteTempWindowsFilesTask>();

        #endregion

        #region Methods

        /// <inheritdoc />
        protected override IEnumerable<XmlFileSystemObject> FindTargets()
        {
            return XmlFileSystemObject.FromExistingPaths(WindowsDataTargets.Entries(Path.GetTempPath())
                .Concat(WindowsDataTargets.Entries(WindowsDataTargets.SpecialFolderPath(Environment.SpecialFolder.Windows, "Temp"))));
        }

        #endregion
    }
}
