/*
 * Builds the list of Adobe Flash Player targets to shred. FindTargets, the override of BaseTask's
 * target search, expands two folders under the roaming application data with
 * WindowsDataTargets.Entries. The two results are joined and handed to FromExistingPaths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FunctionCore;

namespace QUALERIO.Function.Task
{
    /// <summary>
    /// Shreds the shared objects (Flash cookies) and per-site settings of Adobe Flash Player.
    /// </summary>
    public class DeleteAdobeFlashTask : BaseTask
    {
        #region Construction

        /// <summary>
        /// Internal, so only this assembly creates the task; the fixed Guid goes to BaseTask with
        /// the name and description strings.
        /// </summary>
        internal DeleteAdobeFlashTask(BaseTask parent)
            : base(new Guid("53F1E58E-3E39-4D9C-96DF-4ED03FBF3029"), Strings.DeleteAdobeFlashTaskName, Strings.DeleteAdobeFlashTaskDescription)
        {
            this.Parent = parent;
        }

        /// <summary>The one instance, a child of <see cref="DeleteWindowsAndAppFilesTask"/>.</summary>
        public static DeleteAdobeFlashTask Instance => DeleteWindowsAndAppFilesTask.Instance.Child<DeleteAdobeFlashTask>();

        #endregion

        #region Methods

        /// <inheritdoc />
        protected override IEnumerable<XmlFileSystemObject> FindTargets()
        {
            // Each folder path goes through Entries before Concat joins #SharedObjects and the sys
            // settings folder into one sequence.
            return XmlFileSystemObject.FromExistingPaths(WindowsDataTargets.Entries(WindowsDataTargets.SpecialFolderPath(Environment.SpecialFolder.ApplicationData, "Macromedia", "Flash Player", "#SharedObjects"))
                .Concat(WindowsDataTargets.Entries(WindowsDataTargets.SpecialFolderPath(Environment.SpecialFolder.ApplicationData, "Macromedia", "Flash Player", "macromedia.com", "support", "flashplayer", "sys"))));
        }

        #endregion
    }
}
