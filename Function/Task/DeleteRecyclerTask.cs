using System;
using System.Collections.Generic;
using System.IO;
using FunctionCore;

namespace QUALERIO.Function.Task
{
    /// <summary>
    /// Shreds the entries of the current user's recycle bin, with the freedesktop trash's info files and
    /// its cache of folder sizes, which name the entries.
    /// </summary>
    public class DeleteRecyclerTask : BaseTask
    {
        #region Construction

        internal DeleteRecyclerTask(BaseTask parent)
            : base(new Guid("800C9C46-B418-41A8-8217-D7AC2BF0303D"), Strings.DeleteRecyclerTaskName, Strings.DeleteRecyclerTaskDescription)
        {
            this.Parent = parent;
        }

        /// <summary>The one instance, a child of <see cref="DeleteWindowsAndAppFilesTask"/>.</summary>
        public static DeleteRecyclerTask Instance => DeleteWindowsAndAppFilesTask.Instance.Child<DeleteRecyclerTask>();

        #endregion

        #region Methods

        /// <inheritdoc />
        protected override IEnumerable<XmlFileSystemObject> FindTargets()
        {
            foreach (string entry in ManagedMethods.ListTrashFiles(false))
            {
                yield return XmlFileSystemObject.FromPath(entry);
                string info = Path.Combine(ManagedMethods.TrashFolder("info"), Path.GetFileName(entry) + ".trashinfo");
                if (File.Exists(info))
                {
                    yield return XmlFileSystemObject.FromPath(info);
                }
            }
            string sizes = ManagedMethods.TrashFolder("directorysizes");
            if (File.Exists(sizes))
            {
                yield return XmlFileSystemObject.FromPath(sizes);
            }
        }

        #endregion
    }
}
