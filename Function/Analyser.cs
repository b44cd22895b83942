using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FunctionCore;
using QUALERIO.Function.Properties;
using QUALERIO.Function.Task;
using QUALERIO.Function.Xml;

namespace QUALERIO.Function
{
    /// <summary>State of a background operation.</summary>
    public enum OperationState
    {
        /// <summary>Not started yet.</summary>
        NotStarted,
        /// <summary>At work.</summary>
        Running,
        /// <summary>Done.</summary>
        Finished,
        /// <summary>Stopped by the user.</summary>
        Cancelled,
        /// <summary>Ended by an error.</summary>
        Failed
    }

    /// <summary>
    /// Looks, in the background, for traces the deletion tasks would remove: browser data,
    /// Windows and program data, and free space where unsafely deleted data may remain. What it
    /// finds comes back as tasks that can be queued for cleaning, and as an analysis report.
    /// </summary>
    public static class Analyser
    {
        #region Types

        /// <summary>What the analysis looks for and what it does afterwards.</summary>
        public class AnalyserParameter
        {
            /// <summary>Look for browser data.</summary>
            public bool AnalyseForUndeletedInternetFiles { get; set; }
            /// <summary>Look for Windows and program data.</summary>
            public bool AnalyseForUndeletedWindowsAndAppFiles { get; set; }
            /// <summary>Look at the free space of the volumes.</summary>
            public bool AnalyseSettingForUnsafeDeletedFiles { get; set; }
            /// <summary>The report is kept; it is saved in any case, and the pages remove it when it is neither kept nor saved automatically.</summary>
            public bool AutomaticSaveReport { get; set; }
            /// <summary>Folder of the report; the reports folder when empty.</summary>
            public string SaveReportFolder { get; set; }
            /// <summary>Clean what was found right after the analysis, with the standard method.</summary>
            public bool DoCleanAfterAnalyse { get; set; }
        }

        /// <summary>A task that found something, with the number and bytes of its objects.</summary>
        public class AnalyserFinding
        {
            /// <summary>The task that cleans what was found.</summary>
            public BaseTask Task { get; set; }
            /// <summary>Objects found.</summary>
            public int ObjectCount { get; set; }
            /// <summary>Bytes found.</summary>
            public long Size { get; set; }
        }

        /// <summary>Outcome of an analysis.</summary>
        public class AnalyserResult
        {
            /// <summary>State of the analysis.</summary>
            public OperationState State { get; set; }
            /// <summary>The tasks that found something.</summary>
            public List<AnalyserFinding> Findings { get; } = new List<AnalyserFinding>();
            /// <summary>What ended a failed analysis.</summary>
            public Exception Exception { get; set; }
        }

        /// <summary>Arguments of <see cref="AnalyserFinishedWorking"/>.</summary>
        public class AnalyserFinishedEventArgs : EventArgs
        {
            /// <summary>Outcome of the analysis.</summary>
            public AnalyserResult Result { get; set; }
        }

        #endregion

        #region Members

        private static CancellationTokenSource cancellation;
        private static readonly object latest = new object();

        /// <summary>Raised from the analysing thread when the analysis started last ends, however it ends.</summary>
        public static event EventHandler<AnalyserFinishedEventArgs> AnalyserFinishedWorking;

        /// <summary>Outcome of the current or last analysis.</summary>
        public static AnalyserResult _currentAnalyserResult = new AnalyserResult();

        /// <summary>Report of the last analysis, saved in the report folder; null while one runs or when it could not be saved.</summary>
        public static XmlAnalyserReportTask cachedReport;

        /// <summary>
        /// Starts an analysis in the background.
        /// </summary>
        public static void StartAnalysis(AnalyserParameter parameter)
        {
            var source = new CancellationTokenSource();
            cancellation = source;
            var result = new AnalyserResult { State = OperationState.Running };
            lock (latest)
            {
                _currentAnalyserResult = result;
                cachedReport = null;
            }
            new Thread(() => Analyse(parameter, result, source.Token)) { IsBackground = true, Name = "Analyser" }.Start();
        }

        /// <summary>
        /// Stops the running analysis; it ends as cancelled.
        /// </summary>
        public static void CancelAnalyzeProcess()
        {
            cancellation?.Cancel();
        }

        private static void Analyse(AnalyserParameter parameter, AnalyserResult result, CancellationToken token)
        {
            var method = default(NativeMethods.ESafeEraseMethode);
            XmlAnalyserReportTask report = TasksToExecute.NewReport<XmlAnalyserReportTask>(Strings.Analyse, true);
            try
            {
                method = (NativeMethods.ESafeEraseMethode)Enum.Parse(typeof(NativeMethods.ESafeEraseMethode), Settings.Default.StandardMethod);
                var tasks = new List<BaseTask>();
                if (parameter.AnalyseForUndeletedInternetFiles)
                {
                    tasks.AddRange(DeleteInternetFilesTask.Instance.ChildTasks);
                }
                if (parameter.AnalyseForUndeletedWindowsAndAppFiles)
                {
                    tasks.AddRange(DeleteWindowsAndAppFilesTask.Instance.ChildTasks);
                }
                if (parameter.AnalyseSettingForUnsafeDeletedFiles)
                {
                    FreeSpaceWipingTask.Instance.UserSelectedFileSystemObjects.Clear();
                    foreach (XmlFileSystemObject volume in PartitionModel.partitionCollection(true, true, false, false).Where(o => o.ObjectType == XmlFileSystemObjectType.Volume && !o.ObjectIsDisabled))
                    {
                        FreeSpaceWipingTask.Instance.UserSelectedFileSystemObjects.Add(volume);
                    }
                    tasks.Add(FreeSpaceWipingTask.Instance);
                }
                TasksToExecute.Run(report, tasks, method, true, token);
                report.Tasks.RemoveAll(t => t.ObjectCount == 0);
                foreach (XmlReportTask found in report.Tasks)
                {
                    result.Findings.Add(new AnalyserFinding { Task = tasks.First(t => t.Id == found.Id), ObjectCount = found.ObjectCount, Size = found.TotalSize });
                }
                result.State = token.IsCancellationRequested ? OperationState.Cancelled : OperationState.Finished;
            }
            catch (Exception ex)
            {
                Fail(result, ex);
                report.EndTime = DateTime.Now;
                report.Status = XmlReportStatus.Error;
                report.StatusString = Strings.StatusError;
            }
            if (result.State == OperationState.Cancelled)
            {
                report.Status = XmlReportStatus.Cancelled;
                report.StatusString = Strings.StatusCancelled;
            }
            try
            {
                report.Save(parameter.SaveReportFolder);
                lock (latest)
                {
                    if (_currentAnalyserResult != result)
                    {
                        return;
                    }
                    cachedReport = report;
                }
                if (parameter.DoCleanAfterAnalyse && result.State == OperationState.Finished)
                {
                    TasksToExecute.Clear();
                    foreach (AnalyserFinding finding in result.Findings)
                    {
                        TasksToExecute.Add(finding.Task);
                    }
                    TasksToExecute.Execute(method, false, token);
                }
            }
            catch (Exception ex)
            {
                Fail(result, ex);
            }
            if (_currentAnalyserResult == result)
            {
                AnalyserFinishedWorking?.Invoke(null, new AnalyserFinishedEventArgs { Result = result });
            }
        }

        private static void Fail(AnalyserResult result, Exception ex)
        {
            Helper.LogException(ex);
            result.Exception = ex;
            result.State = OperationState.Failed;
        }

        #endregion
    }
}
