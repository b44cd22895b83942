/*
 * Exposes the temporary Windows file deletion task as one lazily created navigation item that
 * carries the task's name and description; unlike most sibling items, it sets no page type.
 */
using QUALERIO.Function.Task;
using QUALERIO.Function;

namespace QUALERIO.NavigationAction
{
    class DeleteTempWindowsFiles : NavigationBase
    {
        #region Methods
        static DeleteTempWindowsFiles _instance;

        internal static DeleteTempWindowsFiles Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DeleteTempWindowsFiles();
                    _instance.Name = DeleteTempWindowsFilesTask.Instance.Name;
                    _instance.Description = DeleteTempWindowsFilesTask.Instance.Description;
                    // Name and description are copied once, on first access.
                    _instance.EngineTask = DeleteTempWindowsFilesTask.Instance;
                }
                return _instance;
            }
        }
        #endregion
    }
}
