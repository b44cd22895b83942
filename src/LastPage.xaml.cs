/*
 * Runs the marked task queue on a worker thread and mirrors its progress in a 4 by 25 grid of
 * cells, a progress bar and the taskbar. When the run ends, the page shows each task's outcome.
 * Page_Loaded starts a run only when none is going and no report exists. Start subscribes
 * OnProgress to the static TasksToExecute.ProgressChanged event and queues Finished on the
 * dispatcher for when the task ends. Finished unsubscribes, resets the static flags that other
 * pages set before navigating here, clears the queue, and may shut down or close the program. Stop
 * cancels through the token source, and SaveReport writes the report kept from the run.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shell;
using FunctionCore;
using QUALERIO.Controls;
using QUALERIO.Function;
using QUALERIO.Function.Task;
using QUALERIO.Function.Xml;
using QUALERIO.Pages;
using Settings = QUALERIO.Function.Properties.Settings;

namespace QUALERIO
{
    /// <summary>
    /// Runs the queue with the chosen method, shows its progress and the outcome, and saves the report.
    /// </summary>
    public partial class LastPage : Page
    {
        #region Fields

        /// <summary>
        /// The grid holds 4 × 25 = 100 cells, so each percent of progress fills one cell.
        /// </summary>
        private const int ClusterRows = 4;
        private const int ClusterColumns = 25;

        /// <summary>True to list what the queue would erase without erasing it.</summary>
        public static bool AnalyseOnly;

        /// <summary>True to shut the computer down after the run.</summary>
        public static bool _automaticlShutdownAfterExecution;

        /// <summary>True when the user stopped the last run.</summary>
        public static bool UserCancelOperation;

        private readonly ClusterviewViewModel clusters = new ClusterviewViewModel();
        private CancellationTokenSource cancel;
        private XmlReport report;
        /// <summary>
        /// Counts the cells already drawn as done; it only grows, so OnProgress never redraws a
        /// cell.
        /// </summary>
        private int clustersDone;

        #endregion

        #region Construction

        /// <summary>Creates the page.</summary>
        public LastPage()
        {
            // The wait cursor stays until Page_Loaded sets the arrow back.
            Mouse.OverrideCursor = Cursors.Wait;
            this.InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>Help topic of the page.</summary>
        public static int HelpTopicId
        {
            // Always 10; the setter ignores its value.
            get { return 10; }
            set { }
        }

        /// <summary>True while the queue runs.</summary>
        public bool IsRunning { get; private set; }

        /// <summary>True when the run's report exists and is not saved yet.</summary>
        public bool ReportCanBeSaved => this.report != null && this.report.FileNameOfReport == null;

        #endregion

        #region Run

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Helper.ShowTopPanel();
            Helper.SetTitleTB(AnalyseOnly ? PageStrings.Analysing : PageStrings.Deleting);
            Mouse.OverrideCursor = Cursors.Arrow;
            // Loaded is raised again when the user comes back to this page; this check keeps a
            // second run from starting and only refreshes the buttons.
            if (this.IsRunning || this.report != null)
            {
                Helper.LoadPageButtons();
                return;
            }
            // A queue with a disk erase task needs the SecurityForm confirmed; any result other
            // than true goes back a page without running.
            if (!AnalyseOnly && TasksToExecute.MarkedForExecution.OfType<DiskEraseTask>().Any() && new SecurityForm().ShowDialog() != true)
            {
                MainWindow.main._mainFrame.GoBack();
                return;
            }
            this.Start();
            Helper.LoadPageButtons();
            // Drops the clicks made while the wait cursor showed.
            Helper.FlushMouseMessages();
        }

        private void Start()
        {
            NativeMethods.ESafeEraseMethode method = MethodChooserPage.methodchooser.SelectedTMethod.Method;
            // These values are copied now because Finished resets the statics before it reads the
            // shutdown choice.
            bool analyseOnly = AnalyseOnly;
            bool shutdown = _automaticlShutdownAfterExecution;
            UserCancelOperation = false;
            this.IsRunning = true;
            this.DescTB.Text = string.Format(PageStrings.RunDescription, new Constants.TMethod(method).Name);
            var cells = new Cluster[ClusterRows, ClusterColumns];
            for (int i = 0; i < cells.Length; i++)
            {
                // Cell i lies at row i / 25, column i % 25; for example, i = 30 gives row 1,
                // column 5.
                cells[i / ClusterColumns, i % ClusterColumns] = new Cluster { ToBeDeleted = true, Name = "\u25A1" };
            }
            this.clusters.fillDataView(cells);
            this.ClusterGrid.ItemsSource = this.clusters.DataView;
            this.Progress.Visibility = Visibility.Visible;
            MainWindow.main.TaskBarInfo.ProgressState = TaskbarItemProgressState.Normal;
            this.cancel = new CancellationTokenSource();
            TasksToExecute.ProgressChanged += this.OnProgress;
            ServiceInterface.WriteToLog("LastPage: run starts");
            // The continuation runs on a pool thread whether the task succeeded, faulted or was
            // cancelled, so Finished is sent to the dispatcher.
            System.Threading.Tasks.Task.Run(() => TasksToExecute.Execute(method, analyseOnly, this.cancel.Token))
                .ContinueWith(t => this.Dispatcher.BeginInvoke(new Action(() => this.Finished(t, shutdown))));
        }

        private void OnProgress(object sender, TaskProgressEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // done is the number of cells the percent covers; for example, 37% gives 37 × 4 ×
                // 25 / 100 = 37. If the percent falls, the loop does nothing.
                for (int done = e.Percent * ClusterRows * ClusterColumns / 100; this.clustersDone < done; this.clustersDone++)
                {
                    // modifyCluster receives the column first and the row second.
                    this.clusters.modifyCluster(this.clustersDone % ClusterColumns, this.clustersDone / ClusterColumns, new Cluster { Deleted = true, Name = "\u25A0" });
                }
                this.RunProgress.Value = e.Percent;
                this.TaskTB.Text = e.TaskName;
                this.ObjectTB.Text = string.Format(PageStrings.ObjectsDone, e.ObjectsDone, e.ObjectsTotal) + "  " + e.CurrentObject;
                // The taskbar takes a fraction from 0 to 1.
                MainWindow.main.TaskBarInfo.ProgressValue = e.Percent / 100.0;
            }));
        }

        private void Finished(System.Threading.Tasks.Task<XmlReport> run, bool shutdown)
        {
            // The event is static, so unsubscribing stops it from holding this page and feeding it
            // from later runs.
            TasksToExecute.ProgressChanged -= this.OnProgress;
            this.IsRunning = false;
            this.Progress.Visibility = Visibility.Collapsed;
            MainWindow.main.TaskBarInfo.ProgressState = TaskbarItemProgressState.None;
            // Next run starts from the defaults unless another page sets them again.
            AnalyseOnly = false;
            _automaticlShutdownAfterExecution = false;
            if (run.IsFaulted)
            {
                // GetBaseException unwraps the AggregateException of the task to reach the real
                // error.
                FunctionCore.Helper.LogException(run.Exception.GetBaseException());
                this.ResultTB.Text = PageStrings.RunFailed + " " + run.Exception.GetBaseException().Message;
            }
            else
            {
                this.report = run.Result;
                // In the preinstallation environment the report is saved at once when the setting
                // asks for it. ReportCanBeSaved is false once the report has a file name.
                if (FunctionCore.Helper.AmIPE() && ActionSerializable.SaveReport && this.ReportCanBeSaved)
                {
                    this.report.Save();
                }
                // A cancelled run leaves the bar where it stopped.
                this.RunProgress.Value = this.report.Status == XmlReportStatus.Cancelled ? this.RunProgress.Value : 100;
                this.ResultTB.Text = this.report.StatusString + Environment.NewLine + string.Join(Environment.NewLine,
                    this.report.Tasks.Select(t => string.Format(PageStrings.TaskResult, t.Name, t.Status, t.ObjectCount, Helper.FormatSize(t.TotalSize))));
            }
            this.TaskTB.Text = string.Empty;
            this.ObjectTB.Text = string.Empty;
            TasksToExecute.Clear();
            MainWindow.main.IsDirty = false;
            // IsRunning is now false and the report is kept, so the bar shows Finish and, while
            // unsaved, Save.
            Helper.LoadPageButtons();
            ServiceInterface.WriteToLog("LastPage: run ends");

            // A stop by the user skips both the shutdown and the automatic close.
            if (UserCancelOperation)
            {
                return;
            }
            if (shutdown)
            {
                bool pe = FunctionCore.Helper.AmIPE();
                // Outside the preinstallation environment, shutdown.exe /s /t 60 shuts down after
                // 60 seconds.
                Process.Start(pe ? "wpeutil.exe" : "shutdown.exe", pe ? "shutdown" : "/s /t 60");
            }
            if (Settings.Default.AutomaticClose)
            {
                MainWindow.main.Close();
            }
        }

        #endregion

        #region Buttons

        /// <summary>
        /// Asks and then stops the run after the object at work.
        /// </summary>
        public void Stop()
        {
            if (!this.IsRunning)
            {
                return;
            }
            // The modal dialog keeps the dispatcher running, so Finished may end the run while it
            // is open; IsRunning is checked again.
            if (new CustomMessageWindow(PageStrings.AbortQuestion, yesNo: true, CancelVisible: false).ShowDialog() == true && this.IsRunning)
            {
                UserCancelOperation = true;
                // LoadPageButtons enables Abort again after the run.
                MainWindow.main.AbortButton.IsEnabled = false;
                // Finished still runs when the worker stops on the token.
                this.cancel.Cancel();
            }
        }

        /// <summary>
        /// Saves the report of the run in the reports folder.
        /// </summary>
        public void SaveReport()
        {
            if (this.report == null)
            {
                return;
            }
            string path = this.report.Save();
            // Re-reads ReportCanBeSaved to decide whether Save stays shown.
            Helper.LoadPageButtons();
            new CustomMessageWindow(string.Format(PageStrings.ReportSaved, path)).ShowDialog();
        }

        /// <summary>Redraws the page.</summary>
        public void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            this.Refresh();
        }

        private void ClusterGrid_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Binds each generated column to the Name of the row's entry under that column's name;
            // column "3" binds "[3].Name", so the cell symbol shows.
            e.Column = new DataGridTextColumn { Binding = new Binding("[" + e.PropertyName + "].Name") };
        }

        #endregion
    }
}
