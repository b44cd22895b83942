using System;
using System.Collections.Generic;
using FunctionCore;

namespace QUALERIO.Function.Task
{
    /// <summary>
    /// Shreds the shortcuts to recently opened items; the Recent folder itself stays.
    /// </summary>
    public class DeleteLastOpenedFilesTask : BaseTask
    {
        #region Construction

        internal DeleteLastOpenedFilesTask(BaseTask parent)
            : base(new Guid("5CE71EC6-2DAF-45F2-8AA5-D547BA9E4359"), Strings.DeleteLastOpenedFilesTaskName, Strings.DeleteLastOpenedFilesTaskDescription)
        {
            this.Parent = parent;
        }

        /// <summary>The one instance, a child of <see cref="DeleteWindowsAndAppFilesTask"/>.</summary>
        public static DeleteLastOpenedFilesTask Instance => DeleteWindowsAndAppFilesTask.Instance.Child<DeleteLastOpenedFilesTask>();

        #endregion

        #region Methods

        /// <inheritdoc />
        protected override IEnumerable<XmlFileSystemObject> FindTargets()
        {
            return XmlFileSystemObject.FromExistingPaths(WindowsDataTargets.Entries(WindowsDataTargets.SpecialFolderPath(Environment.SpecialFolder.ApplicationData, "Microsoft", "Windows", "Recent")));
        }

        #endregion
    }
}
