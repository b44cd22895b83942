/*
 * Gathers the Explorer's thumbnail and icon cache files under the local application data folder as
 * targets to shred; the task is built by its parent group and reached through that group's Child
 * lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FunctionCore;

namespace QUALERIO.Function.Task
{
    /// <summary>
    /// Shreds the thumbnail and icon caches of the Explorer.
    /// </summary>
    public class DeletePicturePreviewCacheTask : BaseTask
    {
        #region Construction

        internal DeletePicturePreviewCacheTask(BaseTask parent)
            : base(new Guid("FC3FCA80-6E00-40FF-90B5-2399D637EFDB"), Strings.DeletePicturePreviewCacheTaskName, Strings.DeletePicturePreviewCacheTaskDescription)
        {
            this.Parent = parent;
        }

        /// <summary>The one instance, a child of <see cref="DeleteWindowsAndAppFilesTask"/>.</summary>
        public static DeletePicturePreviewCacheTask Instance => DeleteWindowsAndAppFilesTask.Instance.Child<DeletePicturePreviewCacheTask>();

        #endregion

        #region Methods

        /// <inheritdoc />
        protected override IEnumerable<XmlFileSystemObject> FindTargets()
        {
            string explorer = WindowsDataTargets.SpecialFolderPath(Environment.SpecialFolder.LocalApplicationData, "Microsoft", "Windows", "Explorer");
            // The patterns match names such as thumbcache_256.db or iconcache_32.db; IconCache.db
            // sits directly in local application data and is added as a single path.
            return XmlFileSystemObject.FromExistingPaths(WindowsDataTargets.Entries(explorer, "thumbcache_*.db")
                .Concat(WindowsDataTargets.Entries(explorer, "iconcache_*.db"))
                .Concat(new[] { WindowsDataTargets.SpecialFolderPath(Environment.SpecialFolder.LocalApplicationData, "IconCache.db") }));
        }

        #endregion
    }
}
