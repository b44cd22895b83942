/*
 * Exposes the file and folder deletion task as one lazily created navigation item that takes its
 * name and description from the task and uses DelFilesPage as its page.
 */
using QUALERIO.Function.Task;
using QUALERIO.Function;

namespace QUALERIO.NavigationAction
{
    class DeleteFilesFolders : NavigationBase
    {
        #region Methods
        static DeleteFilesFolders _instance;

        public static DeleteFilesFolders Instance
        {
            get
            {
                // Name and description are copied once here, so later changes on the task are not
                // seen by this item.
                if (_instance == null)
                {
                    _instance = new DeleteFilesFolders();
                    _instance.Name = DeleteFilesFoldersTask.Instance.Name;
                    _instance.Description = DeleteFilesFoldersTask.Instance.Description;
                    _instance.NavigationControlType = typeof(DelFilesPage);
                    _instance.EngineTask = DeleteFilesFoldersTask.Instance;
                }
                return _instance;
            }
        }
        #endregion
    }
}
