using System;
using System.IO;
using System.Threading;
using FunctionCore;
using QUALERIO.Function.Properties;
using QUALERIO.Function.Xml;

namespace QUALERIO.Function.Task
{
    /// <summary>
    /// Shreds saved reports.
    /// </summary>
    public class DeleteReportsTask : BaseTask
    {
        #region Construction

        private DeleteReportsTask()
            : base(new Guid("6D2B8E41-5C07-4F3A-A1E9-8B54C2D7F03E"), Strings.DeleteReportsTaskName, Strings.DeleteReportsTaskDescription)
        {
        }

        /// <summary>The one instance.</summary>
        public static DeleteReportsTask Instance { get; } = new DeleteReportsTask();

        #endregion

        #region Methods

        /// <summary>
        /// Shreds the file of <paramref name="report"/> with the standard method of the settings;
        /// true when it is gone.
        /// </summary>
        public bool DeleteReportList(XmlReportLite report)
        {
            if (report == null || string.IsNullOrEmpty(report.FullPath))
            {
                return false;
            }
            var method = (NativeMethods.ESafeEraseMethode)Enum.Parse(typeof(NativeMethods.ESafeEraseMethode), Settings.Default.StandardMethod);
            var run = new TaskRun(method, false, CancellationToken.None, new XmlReport { StartTime = DateTime.Now }, 1, null);
            run.BeginTask(this);
            run.ShredFile(report.FullPath);
            return !File.Exists(report.FullPath);
        }

        #endregion
    }
}
