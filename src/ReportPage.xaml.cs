/*
 * Lists the saved reports on a background worker, lets the user open one in a report window, and
 * deletes the selected reports after asking for confirmation. Page_Loaded starts LoadReports.
 * BackgroundWorker_DoWork then reads the list off the UI thread, and
 * BackgroundWorker_RunWorkerCompleted swaps the result into the bound collection on the UI thread.
 * Delete and OpenSelected work on the list's selection and remove rows from the same collection.
 * The wait cursor set in the constructor stays until the end of Page_Loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QUALERIO.Controls;
using QUALERIO.Function.Xml;
using QUALERIO.Pages;

namespace QUALERIO
{
    /// <summary>
    /// Lists the saved reports, opens them and shreds those the user deletes.
    /// </summary>
    public partial class ReportPage : Page
    {
        #region Fields

        /// <summary>
        /// One worker serves every listing. Cancellation support lets cancelBGWorker set
        /// CancellationPending, which DoWork reads.
        /// </summary>
        private readonly BackgroundWorker backgroundWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
        /// <summary>
        /// This collection is bound as the list's ItemsSource, so adding or removing a report
        /// changes the visible rows. It is changed in the completion handler and in Delete, both on
        /// the UI thread.
        /// </summary>
        private readonly ObservableCollection<XmlReportLite> reports = new ObservableCollection<XmlReportLite>();

        #endregion

        #region Construction

        /// <summary>Creates the page.</summary>
        public ReportPage()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            this.InitializeComponent();
            // The binding is set once. Later loads change the collection's contents, not the
            // source.
            this.ReportsList.ItemsSource = this.reports;
            this.backgroundWorker.DoWork += this.BackgroundWorker_DoWork;
            this.backgroundWorker.RunWorkerCompleted += this.BackgroundWorker_RunWorkerCompleted;
        }

        #endregion

        #region Properties

        /// <summary>Help topic of the page.</summary>
        public static int HelpTopicId
        {
            get { return 11; }
            set { }
        }

        #endregion

        #region Listing

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Helper.ShowTopPanel();
            Helper.SetTitleTB(PageStrings.Reports);
            Helper.LoadPageButtons();
            this.DescTB.Text = string.Format(PageStrings.DescReports, XmlReport.ReportsFolder);
            this.LoadReports();
            Helper.FlushMouseMessages();
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void LoadReports()
        {
            // A request that arrives while a listing runs is dropped, not queued, so Refresh
            // clicks during a load have no effect.
            if (this.backgroundWorker.IsBusy)
            {
                return;
            }
            this.LoadingBar.Visibility = Visibility.Visible;
            this.backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a worker thread, so it touches no controls and hands the list back through
        /// e.Result.
        /// </summary>
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            List<XmlReportLite> found = XmlReportLite.ListReports();
            // Cancellation is read only after the listing returns, so it discards a finished
            // listing rather than cutting it short.
            e.Cancel = this.backgroundWorker.CancellationPending;
            e.Result = found;
        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The loading bar is hidden on every path. After a cancel or an error, the previous
            // rows stay as they were.
            this.LoadingBar.Visibility = Visibility.Collapsed;
            if (e.Cancelled)
            {
                return;
            }
            // Cancelled and Error are checked before e.Result is read, because reading Result in
            // either case throws.
            if (e.Error != null)
            {
                FunctionCore.Helper.LogException(e.Error);
                return;
            }
            // The rows are replaced, not merged, so reports that are gone disappear and new ones
            // show up.
            this.reports.Clear();
            foreach (XmlReportLite report in (List<XmlReportLite>)e.Result)
            {
                this.reports.Add(report);
            }
        }

        /// <summary>Stops listing the reports.</summary>
        public void cancelBGWorker()
        {
            this.backgroundWorker.CancelAsync();
        }

        /// <summary>Lists the reports again.</summary>
        public void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            this.LoadReports();
        }

        #endregion

        #region Reports

        /// <summary>Selects every report.</summary>
        public void SelectAll()
        {
            this.ReportsList.SelectAll();
        }

        /// <summary>
        /// Asks and then shreds the selected reports.
        /// </summary>
        public void Delete()
        {
            // The selection is copied first, because removing rows from the bound collection
            // changes SelectedItems during the loop.
            List<XmlReportLite> selected = this.ReportsList.SelectedItems.Cast<XmlReportLite>().ToList();
            // An empty selection returns before any dialog. Only an explicit true from the dialog
            // goes on.
            if (selected.Count == 0
                || new CustomMessageWindow(string.Format(PageStrings.DeleteReportsQuestion, selected.Count), yesNo: true, CancelVisible: false).ShowDialog() != true)
            {
                return;
            }
            Mouse.OverrideCursor = Cursors.Wait;
            int failed = 0;
            foreach (XmlReportLite report in selected)
            {
                // Each report is handled on its own, so one failure does not stop the rest, and
                // failed rows stay listed. For example, with 5 selected and 2 failing, 3 rows go
                // and the message reports 2.
                if (NavigationAction.DeleteReports.DeleteReportsList(report))
                {
                    this.reports.Remove(report);
                }
                else
                {
                    failed++;
                }
            }
            Mouse.OverrideCursor = Cursors.Arrow;
            if (failed > 0)
            {
                new CustomMessageWindow(string.Format(PageStrings.DeleteReportsFailed, failed)).ShowDialog();
            }
        }

        private void OpenSelected()
        {
            // Uses only SelectedItem, which is the first selected row. A double-click can reach
            // here even when several rows are selected.
            if (!(this.ReportsList.SelectedItem is XmlReportLite report))
            {
                return;
            }
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // Reports are opened with templates from the folder of the running assembly.
                string templateFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                new QUALERIOReport.ReportWindow(report.FullPath, templateFolder).Show();
            }
            catch (Exception ex)
            {
                // The cursor is reset before the modal message, so the message is not shown under
                // a wait cursor.
                Mouse.OverrideCursor = Cursors.Arrow;
                FunctionCore.Helper.LogException(ex);
                new CustomMessageWindow(PageStrings.ReportOpenFailed).ShowDialog();
            }
        }

        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            this.OpenSelected();
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            this.Delete();
        }

        private void ReportsList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.OpenSelected();
        }

        private void ReportsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Open needs exactly one selected report; Delete needs at least one.
            this.OpenButton.IsEnabled = this.ReportsList.SelectedItems.Count == 1;
            this.DeleteButton.IsEnabled = this.ReportsList.SelectedItems.Count > 0;
        }

        #endregion
    }
}
