/*
 * Exposes the internet file deletion task as one lazily created navigation item that carries the
 * task's name and description and uses DelBrowserDataPage as its page.
 */
using QUALERIO.Function;
using QUALERIO.Function.Task;



namespace QUALERIO.NavigationAction
{
    class DeleteInternetFiles : NavigationBase
    {
        #region Methods
        static DeleteInternetFiles _instance;

        public static DeleteInternetFiles Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DeleteInternetFiles();
                    _instance.Name = DeleteInternetFilesTask.Instance.Name;
                    _instance.Description = DeleteInternetFilesTask.Instance.Description;
                    _instance.NavigationControlType = typeof(DelBrowserDataPage);
                    // The task object itself is attached as EngineTask, so the item and the task
                    // share one instance.
                    _instance.EngineTask = DeleteInternetFilesTask.Instance;
                }
                return _instance;
            }
        }
        #endregion
    }
}
