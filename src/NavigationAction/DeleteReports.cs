/*
 * Exposes the report deletion task as one lazily created navigation item without a page type, and
 * passes report deletion requests on to that task.
 */
using QUALERIO.Function.Task;
using QUALERIO.Function.Xml;

namespace QUALERIO.NavigationAction
{
    class DeleteReports : NavigationBase
    {
        #region Methods
        static DeleteReports _instance;

        internal static DeleteReports Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DeleteReports();
                    _instance.Name = DeleteReportsTask.Instance.Name;
                    _instance.Description = DeleteReportsTask.Instance.Description;
                    _instance.EngineTask = DeleteReportsTask.Instance;
                }
                return _instance;
            }
        }

        /// <summary>
        /// Hands one report entry to the task and returns the task's bool result unchanged.
        /// </summary>
        internal static bool DeleteReportsList(XmlReportLite  toDelete)
        {
            return DeleteReportsTask.Instance.DeleteReportList(toDelete);
        }

        #endregion
    }
}
