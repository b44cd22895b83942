using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using FunctionCore;
using QUALERIO.Function.Properties;
using QUALERIO.Function.Xml;

namespace QUALERIO.Function
{
    /// <summary>
    /// The queue of tasks the user chose, and its run.
    /// </summary>
    public static class TasksToExecute
    {
        #region Queue

        /// <summary>The queued tasks in the order they run.</summary>
        public static Collection<BaseTask> MarkedForExecution { get; } = new Collection<BaseTask>();

        /// <summary>Number of queued tasks.</summary>
        public static int Count => MarkedForExecution.Count;

        /// <summary>Raised from the running thread while the queue runs.</summary>
        public static event EventHandler<TaskProgressEventArgs> ProgressChanged;

        /// <summary>Empties the queue.</summary>
        public static void Clear()
        {
            MarkedForExecution.Clear();
        }

        /// <summary>
        /// Queues a task once; false when there is no task to queue.
        /// </summary>
        public static bool Add(BaseTask task)
        {
            if (task == null)
            {
                return false;
            }
            if (!MarkedForExecution.Contains(task))
            {
                MarkedForExecution.Add(task);
            }
            return true;
        }

        /// <summary>Takes a task out of the queue.</summary>
        public static void Remove(BaseTask task)
        {
            MarkedForExecution.Remove(task);
        }

        #endregion

        #region Run

        /// <summary>
        /// Runs every queued task with <paramref name="method"/>, or, when <paramref name="analyseOnly"/>,
        /// lists what they would erase. A stop through <paramref name="token"/> ends the run after the
        /// file at work (a drive or free-space wipe stops at once and is reported not completed),
        /// marks the task it cut short cancelled and leaves the rest untouched. Returns the report,
        /// which is saved in the reports folder when the settings ask for it.
        /// </summary>
        public static XmlReport Execute(NativeMethods.ESafeEraseMethode method, bool analyseOnly, CancellationToken token)
        {
            XmlReport report = NewReport<XmlReport>(new Constants.TMethod(method).Name, analyseOnly);
            Run(report, MarkedForExecution.ToList(), method, analyseOnly, token);
            if (Settings.Default.AutomaticSaveReports)
            {
                report.Save();
            }
            return report;
        }

        /// <summary>
        /// A report of this machine and user, starting now.
        /// </summary>
        internal static T NewReport<T>(string method, bool analyseOnly) where T : XmlReport, new()
        {
            return new T
            {
                ProductVersion = Constants.AssemblyFileVersion,
                ComputerName = Environment.MachineName,
                Username = Settings.Default.AnonymizeReports ? Strings.AnonymousUser : Environment.UserName,
                DeleteMethod = method,
                AnalyseOnly = analyseOnly,
                StartTime = DateTime.Now
            };
        }

        /// <summary>
        /// Runs <paramref name="tasks"/> into <paramref name="report"/> and concludes it with its end
        /// time and outcome.
        /// </summary>
        internal static void Run(XmlReport report, IList<BaseTask> tasks, NativeMethods.ESafeEraseMethode method, bool analyseOnly, CancellationToken token)
        {
            ServiceInterface.WriteToLog("Run starts: " + report.DeleteMethod + (analyseOnly ? ", analyse only" : string.Empty));
            var work = tasks.Select(t => new KeyValuePair<BaseTask, IList<XmlFileSystemObject>>(t, t.PredefinedAndUserTargetObjects)).ToList();
            var run = new TaskRun(method, analyseOnly, token, report, work.Sum(w => w.Value.Count), e => ProgressChanged?.Invoke(null, e));
            bool cancelled = false;
            foreach (var item in work)
            {
                if (token.IsCancellationRequested)
                {
                    cancelled = true;
                    break;
                }
                run.BeginTask(item.Key);
                try
                {
                    item.Key.Execute(run, item.Value);
                }
                catch (OperationCanceledException)
                {
                    report.Tasks.Last().Status = XmlReportStatus.Cancelled;
                    cancelled = true;
                    break;
                }
                catch (Exception ex)
                {
                    Helper.LogException(ex);
                    run.Record(item.Key.Name, 0, XmlObjectResult.Failed, ex.Message);
                }
            }
            report.EndTime = DateTime.Now;
            if (cancelled)
            {
                report.Status = XmlReportStatus.Cancelled;
                report.StatusString = Strings.StatusCancelled;
            }
            else if (report.Tasks.Any(t => t.Status == XmlReportStatus.Error))
            {
                report.Status = XmlReportStatus.Error;
                report.StatusString = Strings.StatusError;
            }
            else if (report.Tasks.Any(t => t.Status == XmlReportStatus.Warning))
            {
                report.Status = XmlReportStatus.Warning;
                report.StatusString = Strings.StatusWarning;
            }
            else
            {
                report.Status = XmlReportStatus.Success;
                report.StatusString = analyseOnly ? Strings.StatusAnalysed : Strings.StatusSuccess;
            }
            ServiceInterface.WriteToLog("Run ends: " + report.StatusString);
        }

        #endregion
    }
}
