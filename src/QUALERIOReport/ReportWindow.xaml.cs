/*
 * Shows a saved report in a window bound to a ReportViewModel built from the report path, and lets
 * the user search, print or export it to Excel. Print and export share one BackgroundWorker: the
 * buttons set printItNow and disable the UI through IsNotProcessing, DoWork picks the print or
 * export path, and RunWorkerCompleted restores opacity, re-enables the buttons and clears
 * printItNow. Export fills a ClosedXML template with the header rows and the current report, then
 * asks for a target file on the UI thread before saving. The static helpers act on the most
 * recently constructed window, held in reportwindow.
 */
using QUALERIO.Function;
using QUALERIO.Function.Task;
using QUALERIO.Function.Xml;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using FunctionCore;
using System.IO;

using Helper = FunctionCore.Helper;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MessageBox = System.Windows.MessageBox;

namespace QUALERIO.QUALERIOReport
{
    /// <summary>
    /// Interaction logic for ReportWindow.xaml
    /// </summary>
    public partial class ReportWindow
    {
        #region Methods

        /// <summary>
        /// Source report path; export reuses only its file name without extension as the default,
        /// so scan1.xml suggests scan1.
        /// </summary>
        private string _pathToReport;
        /// <summary>
        /// Folder that holds the Excel template; DoWork appends \ReportTemplate.xlsx to it.
        /// </summary>
        private string _pathToTemplate;
        private readonly ReportViewModel _vm;
        /// <summary>
        /// ToggleFindBox flips this flag and sets the find panel's visibility from it.
        /// </summary>
        private bool _findBoxShown;
        /// <summary>
        /// Every constructor overwrites this with the newest window; FindButton and
        /// TransformToPixels read it, so with several windows open they act on the last one
        /// created.
        /// </summary>
        public static ReportWindow reportwindow;
        public Point LastPosition { get; set; }
        public Size LastSize { get; set; }
        /// <summary>
        /// Replaced on each FindButton call by a fresh scan of the window tree.
        /// </summary>
        private static List<Button> Allbuttons;
        /// <summary>
        /// Chooses the DoWork branch, true to print and false to export; Print sets it,
        /// RunWorkerCompleted clears it, and Save leaves it alone.
        /// </summary>
        bool printItNow;

        StreamReader reader;
        string strToPrint;

        /// <summary>
        /// The view model is built from the report before it becomes the DataContext. The worker
        /// handlers are attached only here, and cancellation support must be on, or CancelAsync
        /// from BtnCancel throws.
        /// </summary>
        public ReportWindow(string pathToReport, string templatePath)
        {
            InitializeComponent();
            _vm = new ReportViewModel(pathToReport);
            DataContext = _vm;
            _pathToReport = pathToReport;
            _pathToTemplate = templatePath;
            printItNow = false;
            reportwindow = this;
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += backgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;
            ShowFindBox = new RelayCommand(ToggleFindBox);
        }

        /// <summary>
        /// Field initializers run before the constructor body, so the worker already exists when
        /// the constructor wires its events.
        /// </summary>
        private BackgroundWorker backgroundWorker = new BackgroundWorker();



        private void Mwnd_Loaded(object sender, RoutedEventArgs e)
        {
            Helper.LoadWindowButtonsAndTitle(this, true, true);

            // Opens 30 units right of and below the main window, at the main window's size; any
            // failure here is ignored and the layout from markup stays.
            try
            {
                Mwnd.Top = MainWindow.main.Top + 30;
                Mwnd.Left = MainWindow.main.Left + 30;

                Mwnd.Height = MainWindow.main.Height;
                Mwnd.Width = MainWindow.main.Width;
            }
            catch { }
            SetInfoRows();

            // Replaces any application-wide cursor override with the arrow once the window has
            // loaded.
            Mouse.OverrideCursor = Cursors.Arrow;


        }

        /// <summary>
        /// sets the values from the reportfile to the report window
        /// </summary>
        private void SetInfoRows()
        {

            // Matches header rows to their text blocks by label; unknown labels are skipped, and a
            // repeated label leaves its last value shown.
            foreach (var row in _vm.InfoRows)
            {
                if (row.Label == "ProductVersion")
                {
                    Version.Text = row.Data;
                }
                else if (row.Label == "ComputerName")
                {
                    PCName.Text = row.Data;
                }
                else if (row.Label == "Username")
                {
                    User.Text = row.Data;
                }
                else if (row.Label == "DeleteMethod")
                {
                    Method.Text = row.Data;
                }
                else if (row.Label == "StartTime")
                {
                    StartTime.Text = row.Data;
                }
                else if (row.Label == "EndTime")
                {
                    EndTime.Text = row.Data;
                }
                else if (row.Label == "StatusString")
                {
                    Status.Text = row.Data;
                }
                else if (row.Label == "Status")
                {
                    // The Status row only sets the colour: any status other than Error, Success or
                    // Warning turns the status text black, and those three keep their current
                    // brush.
                    if (row.Data != XmlReportStatus.Error.ToString() && row.Data != XmlReportStatus.Success.ToString() && row.Data != XmlReportStatus.Warning.ToString())
                    {
                        Status.Foreground =new SolidColorBrush(Colors.Black);
                    }
                   
                }
            }
        }

        /// <summary>
        /// Command that shows or hides the find box; the constructor sets it to a RelayCommand over
        /// ToggleFindBox, and as a dependency property it can be bound from markup.
        /// </summary>
        public ICommand ShowFindBox
        {
            get { return (ICommand)GetValue(ShowFindBoxProperty); }
            set { SetValue(ShowFindBoxProperty, value); }
        }
        public static readonly DependencyProperty ShowFindBoxProperty =
            DependencyProperty.Register("ShowFindBox", typeof(ICommand), typeof(ReportWindow), new PropertyMetadata(null));



        private void TbFind_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each text change reruns the view model search with the full text of the box.
            _vm.Find(TbFind.Text);
        }

        private void ToggleFindBox()
        {
            _findBoxShown = !_findBoxShown;
            FindBox.Visibility = _findBoxShown ? Visibility.Visible : Visibility.Collapsed;
            // Showing the box focuses it; hiding it clears it, which raises TextChanged and so
            // runs Find with an empty string.
            if (_findBoxShown)
                TbFind.Focus();
            else
                TbFind.Text = "";
        }

        private void DataGrid_OnAutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            if (e.PropertyName == "IsShown")
                e.Cancel = true;
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            // first cancel the print
            if (backgroundWorker.IsBusy)
            {
                // CancelAsync only sets CancellationPending; DoWork stops at its next check, so
                // work already inside Generate or the save dialog runs on until that point.
                backgroundWorker.CancelAsync();
            }


            // Re-enables the buttons at once instead of waiting for RunWorkerCompleted.
            _vm.IsNotProcessing = true;
        }

        private void BtnClear_OnClick(object sender, RoutedEventArgs e)
        {
            TbFind.Text = "";
        }

        private void BtnPrint_OnClick(object sender, RoutedEventArgs e)
        {

            // Must be true before RunWorkerAsync so that DoWork takes the print branch.
            printItNow = true;

            if (!backgroundWorker.IsBusy)
            {
                // Disables the UI through the view model before the worker starts; a click while
                // the worker is busy does nothing.
                _vm.IsNotProcessing = false;
                if (!backgroundWorker.IsBusy)
                {
                    backgroundWorker.RunWorkerAsync();
                }
            }
            

        }

        private void BtnSave_OnClick(object sender, RoutedEventArgs e)
        {
            // For analyser reports, ScanPage.keepReport is set before the export starts.
            if(_vm.CurrentReport.Type == "XmlAnalyserReportTask")
            {
                ScanPage.keepReport = true;
            }
            if (!backgroundWorker.IsBusy)
            {
                // printItNow stays false here, so DoWork exports; a click while the worker is busy
                // does nothing.
                _vm.IsNotProcessing = false;
                backgroundWorker.RunWorkerAsync();
            }
           
        }


        /// <summary>
        /// Runs on the UI thread once DoWork returns, including early returns on cancel, so the
        /// content opacity and the buttons are always restored; an error that ended the work is
        /// logged and shown.
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                FunctionCore.Helper.LogException(e.Error);
                new ErrorForm(ReportStrings.ErrorOccured + " " + e.Error.GetBaseException().Message).Show();
            }
            // This handler already runs on the UI thread; the restore is queued at Render
            // priority, behind work the worker queued earlier at that priority.
            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
            {
                MainContent.Opacity = 1.0;
            }));


            // Clearing printItNow makes the next Save export rather than print.
            _vm.IsNotProcessing = true;
            printItNow = false;
            
        }

        /// <summary>
        /// Runs on a worker thread, so every UI change goes through the Dispatcher. The template is
        /// disposed on every way out, early returns on cancel included.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            
            // The worker can be cancelled before its first step, and returning still leads to
            // RunWorkerCompleted.
            if (backgroundWorker.CancellationPending)
            {
                return;
            }
            // Dims the content while work runs; BeginInvoke does not wait, so the worker carries
            // on at once.
            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
            {
                MainContent.Opacity = 0.1;
            }));



            // if the print button is pressed
            if (printItNow)
            {
                if (backgroundWorker.CancellationPending)
                {
                    return;
                }
                // Printing needs the UI thread for its dialog and visuals, so it is queued there
                // and DoWork returns without waiting for it.
                Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
                {
                    this.PrintFile();
                }));
                    
            }
            // else: the other button is pressed
            else if(!printItNow)
            {
                // reads template
                ClosedXML.Report.XLTemplate report = null;
                try
                {

                    // The template is expected as ReportTemplate.xlsx directly under the template
                    // folder. If loading fails, the error ends the export.
                    report = new ClosedXML.Report.XLTemplate(_pathToTemplate + "\\ReportTemplate.xlsx");
                }
                catch (Exception ex)
                {
                    FunctionCore.Helper.LogException(ex);
                    throw;
                }
                using var template = report;
                // go to report generating
                Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
                {
                    ProgressText.Text = ReportStrings.GeneratingFile;
                }));
                // fills tilte rows
                foreach (var row in _vm.InfoRows)
                {
                    if (backgroundWorker.CancellationPending)
                    {
                        return;
                    }
                    // Each header row sets two template variables, its value and a localized
                    // caption: for example, the Username row sets User and UserTitle. The Status
                    // row is skipped here, and StatusString fills Status.
                    if (row.Label == "ProductVersion")
                    {
                        report.AddVariable("Version", row.Data);
                        report.AddVariable("VersionTitle", ReportStrings.Version);
                    }
                    else if (row.Label == "Username")
                    {
                        report.AddVariable("User", row.Data);
                        report.AddVariable("UserTitle", ReportStrings.User);
                    }
                    else if (row.Label == "ComputerName")
                    {
                        report.AddVariable("PCName", row.Data);
                        report.AddVariable("PCNameTitle", ReportStrings.PCName);
                    }
                    else if (row.Label == "StartTime")
                    {
                        report.AddVariable("StartTime", row.Data);
                        report.AddVariable("StartTimeTitle", ReportStrings.StartTime);
                    }
                    else if (row.Label == "EndTime")
                    {
                        report.AddVariable("EndTime", row.Data);
                        report.AddVariable("EndTimeTitle", ReportStrings.EndTime);
                    }
                    else if (row.Label == "DeleteMethod")
                    {
                        report.AddVariable("Method", row.Data);
                        report.AddVariable("MethodTitle", ReportStrings.Method);
                    }
                    else if (row.Label == "StatusString")
                    {
                        report.AddVariable("Status", row.Data);
                        report.AddVariable("StatusTitle", ReportStrings.Status);
                    }
                }
                // add data to the report
                if(backgroundWorker.CancellationPending)
                {
                    return;
                }
                // Adds the whole current report as one variable object, so the template can reach
                // its properties.
                report.AddVariable(_vm.CurrentReport);
                try
                {

                    // Parsing errors are only logged, and the file is still offered for saving; an
                    // exception stops the export without saving and is shown.
                    var generateResult = report.Generate();
                    // show errors but continue
                    if (generateResult.HasErrors)
                    {
                        // here we log errors if it has any
                        // loops and prints
                        foreach (var resultError in generateResult.ParsingErrors)
                        {
                            ServiceInterface.WriteToLog("XLSX Report could not be created:" + resultError.Message);
                        }
                    }                  
                }
                catch (Exception exception)
                {
                    FunctionCore.Helper.LogException(exception);
                    
                    throw;
                }
                
                if (backgroundWorker.CancellationPending)
                {
                    return;
                }


                // result stays false unless the user confirms a file, and only then is the
                // workbook written.
                bool result = false;
                string file = "";
                // PE and BlueCon use the Windows Forms save dialog with AutoUpgradeEnabled off;
                // elsewhere the WPF dialog owned by this window is used. Both dialogs start in the
                // configured reports folder with the .xlsx filter and the report's name.
                if ((FunctionCore.Helper.AmIPE() || FunctionCore.Helper.AmIBlueCon()))
                {
                    var outputFile = new System.Windows.Forms.SaveFileDialog();
                    outputFile.DefaultExt = "*.xlsx";
                    outputFile.Filter = "Excel 2010 |*.xlsx";
                    outputFile.AddExtension = true;
                    outputFile.InitialDirectory = QUALERIO.Function.Properties.Settings.Default.ReportsFolder;
                    outputFile.FileName = Path.GetFileNameWithoutExtension(_pathToReport);
                    outputFile.AutoUpgradeEnabled = false;
                    // to make the main part not tobe in the backgroundworker, this write it to the main thread 
                    try
                    {
                        // Invoke blocks the worker until the dialog closes; if it throws, the
                        // error is logged, result stays false and nothing is saved.
                        Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                        {
                            result = (outputFile.ShowDialog() != System.Windows.Forms.DialogResult.Cancel);

                        }));
                    }
                    catch(Exception exep)
                    {
                        FunctionCore.Helper.LogException(exep);
                    }

                    // Read after Invoke has returned, so it holds the user's choice.
                    file = outputFile.FileName;
                }
                else
                {
                    var outputFile = new Microsoft.Win32.SaveFileDialog();
                    outputFile.DefaultExt = "*.xlsx";
                    outputFile.Filter = "Excel 2010 |*.xlsx";
                    outputFile.AddExtension = true;
                    outputFile.InitialDirectory = QUALERIO.Function.Properties.Settings.Default.ReportsFolder;
                    outputFile.FileName = Path.GetFileNameWithoutExtension(_pathToReport);
                    // A cast to bool is required because ShowDialog returns bool?. Invoke shows the
                    // dialog on the UI thread and blocks until it closes.
                    Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                    {
                        result = (bool)outputFile.ShowDialog(this);
                    }));

                    file = outputFile.FileName;                  
                }

                if (result)
                {
                    // Only the status text goes through the dispatcher; SaveAs then runs on the
                    // worker and writes the generated workbook to the chosen path.
                    Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
                    {
                        ProgressText.Text = ReportStrings.SavingFile;
                    }));

                    // save the report
                    report.SaveAs(file);
                }
            }
            else
            {
                var errorWindow = new ErrorForm(ReportStrings.ErrorOccured);
                errorWindow.Show();
            }
        }



        /// <summary>
        /// Runs on the UI thread. If the user confirms the print dialog, it lays out the header
        /// rows and all groups as text blocks on fixed pages of the printable size and prints them,
        /// and it logs any error instead of throwing. Cancelling the dialog prints nothing.
        /// </summary>
        private void PrintFile()
        {
            PrintDialog printDialog = new PrintDialog();           
            if (printDialog.ShowDialog() == true)
            {
                try
                {
                    FixedDocument fd = new FixedDocument();
                    fd.DocumentPaginator.PageSize = new Size(printDialog.PrintableAreaWidth, printDialog.PrintableAreaHeight);
                    List<FixedPage> pageController = new List<FixedPage>();
                    TextBlock tbBlock = new TextBlock();
                    var style = FindResource("TBPrintStyle") as Style;
                    tbBlock.Style = style;
                    // Each block is 80 units narrower than the printable width, which leaves a
                    // margin for wrapped text.
                    tbBlock.Width = printDialog.PrintableAreaWidth - 80;
                    // infopanel
                    foreach (var row in _vm.InfoRows)
                    {
                        // Only these seven labels print, each with its raw label text; unlike the
                        // export, this uses the Status row rather than StatusString.
                        if (row.Label == "ProductVersion"
                            || row.Label == "Username"
                            || row.Label == "ComputerName"
                            || row.Label == "StartTime"
                            || row.Label == "EndTime"
                            || row.Label == "DeleteMethod"
                            || row.Label == "Status")
                        {
                            tbBlock.Inlines.Add(row.Label + "   ");
                            tbBlock.Inlines.Add(row.Data + Environment.NewLine);
                        }
                    }
                    tbBlock.Inlines.Add(Environment.NewLine);
                    foreach (var group in _vm.Groups)
                    {
                        string groupTitle = Environment.NewLine + group.Title;
                        var titleRun = new Run() { FontWeight = FontWeights.Regular, Text = groupTitle };
                        tbBlock.Inlines.Add(titleRun);
                        tbBlock.Inlines.Add(Environment.NewLine);

                        foreach (var dataitem in group.DataItems)
                        {
                            // Each added string becomes one inline, so an item adds one inline, or
                            // two when it has a result banner.
                            tbBlock.Inlines.Add(dataitem.DataValue + Environment.NewLine);

                            if (dataitem.Result != null && dataitem.Result != "")
                            {

                                tbBlock.Inlines.Add("******************* " + dataitem.Result + " *******************" + Environment.NewLine);

                            }


                            // Pages are cut by inline count, not by measured height: once an item
                            // brings the count to 55 or more, the block becomes a page. Because
                            // the check follows a whole item, a page can hold 56, for example 54
                            // inlines plus an item with a result.
                            if (tbBlock.Inlines.Count >= 55)
                            {
                                var newPage = new FixedPage();
                                newPage.Children.Add(tbBlock);
                                newPage.Width = fd.DocumentPaginator.PageSize.Width;
                                newPage.Height = fd.DocumentPaginator.PageSize.Height;
                                var tmpPageContent = new PageContent();
                                ((System.Windows.Markup.IAddChild)tmpPageContent).AddChild(newPage);
                                fd.Pages.Add(tmpPageContent);
                                // A fresh block is needed because the old one is now a child of
                                // the finished page.
                                tbBlock = new TextBlock();
                                tbBlock.Style = style;
                                tbBlock.Width = printDialog.PrintableAreaWidth - 80;

                            }
                        }

                    }


                    // The leftover block becomes the last page only if it has text, so no empty
                    // trailing page is added.
                    if (tbBlock.Text != "" && tbBlock.Text != null)
                    {
                        var newPage = new FixedPage();
                        newPage.Width = fd.DocumentPaginator.PageSize.Width;
                        newPage.Height = fd.DocumentPaginator.PageSize.Height;
                        newPage.Children.Add(tbBlock);
                        var tmpPageContent = new PageContent();
                        ((System.Windows.Markup.IAddChild)tmpPageContent).AddChild(newPage);
                        fd.Pages.Add(tmpPageContent);

                    }
                    printDialog.PrintDocument(fd.DocumentPaginator, "test");
                }
                catch (Exception exc)
                {
                    FunctionCore.Helper.LogException(exc);
                }
            }
        }



        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be down, so other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }


        /// <summary>
        /// The 30, 32 and 40 offsets reserve room for the title bar, the find row and the button
        /// row around the scroll area.
        /// </summary>
        private void Mwnd_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // When maximized, the window is fitted to the work area less 20 units of width, and
            // the content gets the work area height minus the info panel and 62 units.
            if (Mwnd.WindowState == WindowState.Maximized)
            {
                try
                {
                    MainContent.Height = System.Windows.SystemParameters.WorkArea.Height - GeneralInfoPanel.ActualHeight - 30 - 32 ;                 
                    
                    Mwnd.Height = System.Windows.SystemParameters.WorkArea.Height;
                    Mwnd.Width = System.Windows.SystemParameters.WorkArea.Width - 20;
                }
                catch { }
            }
            else if (Mwnd.Height - 30 - 40 - GeneralInfoPanel.ActualHeight - 30 - 32 > 0)
            {
                try
                {
                    // For a height of 800 and an info panel of 120, the content gets 800 - 30 - 40
                    // - 120 - 30 - 32 = 548; the guard skips heights that would give zero or less.
                    MainContent.Height = Mwnd.Height - 30 - 40 - GeneralInfoPanel.ActualHeight - 30 - 32;
                }
                catch { }
            }
        }

        /// <summary>
        /// Scans the newest window's tree for buttons on every call, which also raises ready, and
        /// returns the button that findButton locates; any exception returns null.
        /// </summary>
        public static Button FindButton(string Name)
        {
            try
            {
                Allbuttons = GetVisualChildCollection<Button>(reportwindow);
                return Allbuttons[findButton(Name, Allbuttons)];
            }
            catch { return null; }
        }


        /// <summary>
        /// Builds an Image of the given size from a file under Resources beside the executing
        /// assembly. A device scale that maps 96 units above 96 pixels picks the 144dpi folder: at
        /// 120 DPI, 96 becomes 120 and picks 144dpi, while at 96 DPI the 96dpi folder is used.
        /// </summary>
        public static Image SetImage(string ResourceName, int height, int width)
        {
            var image = new Image();
            image.Height = height;
            image.Width = width;
            int x;
            int y;
            TransformToPixels(96.0, 96.0, out x, out y);
            if (x > 96)
            {
                image.Source = new BitmapImage(new Uri(Directory.GetParent(Assembly.GetExecutingAssembly().Location) + @"\Resources\144dpi\" + ResourceName, UriKind.Absolute));
            }
            else
            {
                image.Source = new BitmapImage(new Uri(Directory.GetParent(Assembly.GetExecutingAssembly().Location) + @"\Resources\96dpi\" + ResourceName, UriKind.Absolute));
            }

            return image;
        }
        /// <summary>
        /// Returns the zero-based position of the first button whose Name matches exactly, or 404
        /// when none matches.
        /// </summary>
        public static int findButton(string name, List<Button> buttons)
        {
            int counter = -1;
            foreach (var button in buttons)
            {
                counter++;
                if (name == button.Name)
                {
                    return counter;
                }
            }
            return 404; //Returns 404 if value is not found,

        }

        #region Event+Delegate

        /// <summary>
        /// Raised at the end of every GetVisualChildCollection(object) call, so each FindButton
        /// raises it.
        /// </summary>
        public static event ReadyEventHandler ready;

        public static void OnReady()
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot leave a null to invoke.
            var handler = ready;
            if (handler != null)
                handler();

        }


        #endregion

        /// <summary>
        /// Collects every descendant of type T and then raises ready; the list is created here, so
        /// ready fires on every call.
        /// </summary>
        public static List<T> GetVisualChildCollection<T>(object parent) where T : DependencyObject
        {
            List<T> visualCollection = new List<T>();
            GetVisualChildCollection<T>(parent as DependencyObject, visualCollection);
            if (visualCollection != null)
            {

                OnReady();

            }
            return visualCollection;
        }

        /// <summary>
        /// Pre-order walk: children are visited in index order, and a matching child is added
        /// before its own descendants. Matches are searched further, so nested matches are found
        /// too.
        /// </summary>
        public static void GetVisualChildCollection<T>(DependencyObject parent, List<T> visualCollection) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                if (child != null)
                {
                    if (child is T)
                    {
                        visualCollection.Add(child as T);
                    }
                    GetVisualChildCollection<T>(child, visualCollection);
                }
            }

        }

        public static void TransformToPixels(double unitX, double unitY, out int pixelX, out int pixelY)
        {
            Visual visual = null;

            if (reportwindow != null)
                visual = reportwindow;

            // If there is no window, or it has no presentation source yet, a temporary HwndSource
            // supplies the device transform and is disposed at once.
            PresentationSource source = PresentationSource.FromVisual(visual);

            Matrix matrix;
            if (source != null)
            {
                matrix = source.CompositionTarget.TransformToDevice;
            }
            else
            {
                using (var s = new HwndSource(new HwndSourceParameters()))
                {
                    matrix = s.CompositionTarget.TransformToDevice;
                }
            }

            // The device matrix scales units to pixels, so an M11 of 1.5 at 144 DPI turns 96 into
            // 144; the cast truncates any fraction.
            pixelX = (int)(matrix.M11 * unitX);
            pixelY = (int)(matrix.M22 * unitY);
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

    }
}
