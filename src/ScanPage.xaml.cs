/*
 * Runs the analyser once per page instance, shows what it found as checkable rows, and queues the
 * checked tasks before moving to the method chooser. The first Loaded starts AnalyserScan. The
 * analyser's Stopped event, subscribed only while the page is loaded, queues ShowFindings on the
 * dispatcher, which builds the rows from the analyser's current result. Next_clicked copies the
 * checked rows' tasks into TasksToExecute. The static keepReport is reset when each analysis
 * starts and then follows the checkbox.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FunctionCore;
using QUALERIO.Function;
using QUALERIO.NavigationAction;
using QUALERIO.Pages;

namespace QUALERIO
{
    /// <summary>
    /// Analyses the machine for traces, shows what was found and queues what the user keeps checked.
    /// </summary>
    public partial class ScanPage : Page
    {
        #region Fields

        /// <summary>True when the analysis report is to be kept after leaving the analysis.</summary>
        public static bool keepReport;

        /// <summary>
        /// The grid's rows, rebuilt each time the analyser stops.
        /// </summary>
        private readonly List<Finding> findings = new List<Finding>();
        /// <summary>
        /// When the page is loaded again, the analysis is not restarted; only the Next button state
        /// is refreshed.
        /// </summary>
        private bool started;

        #endregion

        #region Construction

        /// <summary>Creates the page.</summary>
        public ScanPage()
        {
            // The wait cursor is reset at the end of Page_Loaded.
            Mouse.OverrideCursor = Cursors.Wait;
            this.InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>Help topic of the page.</summary>
        public static int HelpTopicId
        {
            get { return 9; }
            set { }
        }

        #endregion

        #region Analysis

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Helper.ShowTopPanel();
            Helper.SetTitleTB(PageStrings.Analysis);
            Helper.LoadPageButtons();
            this.DescTB.Text = PageStrings.DescAnalysis;
            // Paired with the removal in Page_Unloaded, so a page that is not shown does not
            // handle Stopped.
            AnalyserScan.Instance.Stopped += this.AnalyserStopped;
            if (!this.started)
            {
                this.started = true;
                // Each new analysis starts with the report not kept until the box is ticked.
                keepReport = false;
                this.StatusTB.Text = PageStrings.Analysing;
                AnalyserScan.Start();
            }
            else
            {
                this.UpdateNextButton();
            }
            Helper.FlushMouseMessages();
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            AnalyserScan.Instance.Stopped -= this.AnalyserStopped;
        }

        private void AnalyserStopped(object sender, EventArgs e)
        {
            // BeginInvoke runs ShowFindings on the page's dispatcher, so the grid and text are
            // touched on the UI thread whichever thread raised Stopped.
            this.Dispatcher.BeginInvoke(new Action(this.ShowFindings));
        }

        private void ShowFindings()
        {
            Analyser.AnalyserResult result = Analyser._currentAnalyserResult;
            this.Progress.Visibility = Visibility.Collapsed;
            this.findings.Clear();
            // Rows are built only for a finished run, so a cancelled or failed run shows an empty
            // grid. Findings without a task are skipped, because Finding reads the task's name.
            if (result.State == OperationState.Finished)
            {
                this.findings.AddRange(result.Findings.Where(f => f.Task != null).Select(f => new Finding(f)));
            }
            // Resetting to null forces the grid to re-read the same list, which sends no change
            // notifications.
            this.FindingsGrid.ItemsSource = null;
            this.FindingsGrid.ItemsSource = this.findings;
            // Status text is checked in this order: cancelled, failed with the base exception's
            // message, nothing found, otherwise the count. For example, 3 rows give FindingsCount
            // formatted with 3.
            this.StatusTB.Text = result.State == OperationState.Cancelled ? PageStrings.AnalysisCancelled
                : result.State == OperationState.Failed ? PageStrings.RunFailed + " " + result.Exception.GetBaseException().Message
                : this.findings.Count == 0 ? PageStrings.NothingFound : string.Format(PageStrings.FindingsCount, this.findings.Count);
            this.UpdateNextButton();
        }

        private void UpdateNextButton()
        {
            // New rows start checked, so any non-empty result enables Next until every row is
            // unchecked.
            if (this.findings.Any(f => f.Selected))
            {
                Helper.EnableNextButton();
            }
            else
            {
                Helper.DisableNextButton();
            }
        }

        #endregion

        #region Buttons

        /// <summary>
        /// Queues the checked findings and goes on to the method.
        /// </summary>
        public void Next_clicked()
        {
            // The queue is rebuilt from the checked rows each time, so earlier choices do not
            // linger.
            TasksToExecute.Clear();
            foreach (Finding finding in this.findings.Where(f => f.Selected))
            {
                TasksToExecute.Add(finding.Task);
            }
            if (TasksToExecute.Count == 0)
            {
                return;
            }
            Mouse.OverrideCursor = Cursors.Wait;
            MainWindow.main._mainFrame.Navigate(new MethodChooserPage());
        }

        /// <summary>Redraws the page.</summary>
        public void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            this.Refresh();
        }

        private void Finding_Click(object sender, RoutedEventArgs e)
        {
            // A click on a row's checkbox re-evaluates Next, because Finding raises no change
            // events.
            this.UpdateNextButton();
        }

        private void KeepReportBox_Changed(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) state counts as not keeping the report.
            keepReport = this.KeepReportBox.IsChecked == true;
        }

        #endregion

        #region Finding

        /// <summary>
        /// A row of the findings: the task that found data, how much, and whether it is queued.
        /// </summary>
        public class Finding
        {
            internal Finding(Analyser.AnalyserFinding finding)
            {
                // The task is kept for queueing, and the size is formatted to text once, here.
                this.Task = finding.Task;
                this.Name = finding.Task.Name;
                this.ObjectCount = finding.ObjectCount;
                this.Size = Helper.FormatSize(finding.Size);
            }

            /// <summary>True to queue the task.</summary>
            public bool Selected { get; set; } = true;

            /// <summary>Name of the task.</summary>
            public string Name { get; }

            /// <summary>Objects found.</summary>
            public int ObjectCount { get; }

            /// <summary>Size found, as text.</summary>
            public string Size { get; }

            /// <summary>
            /// Internal, so it does not show as a grid column, but Next_clicked reads it.
            /// </summary>
            internal BaseTask Task { get; }
        }

        #endregion
    }
}
