/*
 * Exposes the Windows and application file deletion task as one lazily created navigation item
 * that carries the task's name and description and uses DelWinProgDataPage as its page.
 */
using QUALERIO.Function;
using QUALERIO.Function.Task;



namespace QUALERIO.NavigationAction
{
    class DeleteWindowsAndAppFiles : NavigationBase
    {
        #region Methods
        static DeleteWindowsAndAppFiles _instance;

        internal static DeleteWindowsAndAppFiles Instance
        {
            get
            {
                if (_instance == null)
                {
                    // The first access fixes every property, and later accesses return this same
                    // object.
                    _instance = new DeleteWindowsAndAppFiles();
                    _instance.Name = DeleteWindowsAndAppFilesTask.Instance.Name;
                    _instance.Description = DeleteWindowsAndAppFilesTask.Instance.Description;
                    _instance.NavigationControlType = typeof(DelWinProgDataPage);
                    _instance.EngineTask = DeleteWindowsAndAppFilesTask.Instance;
                }
                return _instance;
            }
        }
        #endregion
    }
}
