/*
 * Builds the wizard page where the user picks an erase method and sees what will be erased,
 * roughly how long it will take, and which warnings must be confirmed before moving on. When the
 * page loads, one background worker gathers the partitions and the size of the marked tasks, and a
 * second worker estimates the time from that size, the method's pass count and a measured speed
 * per gigabyte. Both workers share ToDeleteAmountInByte, cycles and partitions with the UI thread
 * and send every text change back through the Dispatcher. A change of method while the estimate is
 * running cancels it and starts it again. Confirming the page either skips the warnings in
 * analysis-only mode or shows them in order before it navigates to LastPage.
 */
using FunctionCore;
using Microsoft.WindowsAPICodePack.Dialogs;
using QUALERIO.Controls;
using QUALERIO.Function;
using QUALERIO.Function.Task;
using QUALERIO.Pages;
using QUALERIO.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using Settings = QUALERIO.Function.Properties.Settings;

namespace QUALERIO
{
#pragma warning disable IDE1006 // Benennungsstile
    public partial class MethodChooserPage : Page
    {
        /// <summary>
        /// Running byte total used by the time estimate: showInformations and ShowObjectsToDelete
        /// add to it, and only the constructor sets it back to 0.
        /// </summary>
        public long ToDeleteAmountInByte;
        /// <summary>
        /// The selected method's pass count as a digit-only string, written on the UI thread and
        /// parsed by the estimate worker.
        /// </summary>
        private string cycles = null;
        private BackgroundWorker backgroundWorkerCalculateTime = new BackgroundWorker();
        private BackgroundWorker backgroundWorkerShowInformation = new BackgroundWorker();
        private DispatcherTimer dispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// True when the objects of the last task that sets it sit on solid-state disks; in some
        /// editions and settings it hides the method list in favour of the solid-erase text.
        /// </summary>
        private bool IsSSD;


        /// <summary>
        /// Returns the constant 6 whatever is assigned, because the setter throws the value away.
        /// </summary>
        public static int HelpTopicId
        {
            get
            {
                return 6;
            }
            set { }
        }

        /// <summary>
        /// The field initializer builds one page when the type is first used, and every constructor
        /// then overwrites the field, so it points to the page built most recently.
        /// </summary>
        public static MethodChooserPage methodchooser = new MethodChooserPage();

        public MethodChooserPage()
        {
            // The wait cursor stays on until the end of Page_Loaded, which sets it back to the
            // arrow.
            Mouse.OverrideCursor = Cursors.Wait;
            methodchooser = this;
            InitializeComponent();
            // The list must be filled before SetMethod, which can only select an item that is
            // already in the ComboBox.
            InitMethodList();
            // StandardMethod is stored as an enum member name; Enum.Parse throws ArgumentException
            // if the stored text matches no member.
            SetMethod((NativeMethods.ESafeEraseMethode)Enum.Parse(typeof(NativeMethods.ESafeEraseMethode), Settings.Default.StandardMethod));
            backgroundWorkerCalculateTime.WorkerSupportsCancellation = true;
            // DoWork and RunWorkerCompleted together make up the cancel-and-restart cycle that
            // keeps the estimate matched to the current method.
            backgroundWorkerCalculateTime.DoWork += new DoWorkEventHandler(backgroundWorkerCalculateTime_DoWork);
            backgroundWorkerCalculateTime.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorkerCalculateTime_RunWorkerCompleted);
            backgroundWorkerShowInformation.WorkerSupportsCancellation = true;
            backgroundWorkerShowInformation.DoWork += new DoWorkEventHandler(backgroundWorkerShowInformation_DoWork);
            // Starts the byte total at zero for this page, since later code only ever adds to it.
            ToDeleteAmountInByte = 0;
        }

        /// <summary>
        /// Stellt die ausgewählte Methode ein
        /// </summary>
        public NativeMethods.ESafeEraseMethode SelectedMethod
        {
            set
            {
                SetMethod(value);
            }
        }

        /// <summary>
        /// Reads the ComboBox directly, so it must be called on the UI thread; the worker code
        /// reaches it only inside Dispatcher callbacks.
        /// </summary>
        public Constants.TMethod SelectedTMethod
        {
            get
            {
                return (Constants.TMethod)SetCurrentMethod.SelectedItem;
            }
            // Assignments are ignored; SelectedMethod is the way to change the selection.
            set { }
        }

        /// <summary>
        /// Filled on the information worker's thread and read afterwards by isOnSSD,
        /// ShowObjectsToDelete and the estimate worker; until then it is null.
        /// </summary>
        public ObservableCollection<XmlFileSystemObject> partitions { get; private set; }

        /// <summary>
        /// Initialisiert die mögliche Löschmethode
        /// </summary>
        private void InitMethodList()
        {
            // Outside the three named editions, and only when UseSolid is off, an extra SolidMode
            // item called "SolidErase" goes first in the list, so that SolidMode then appears
            // twice.
            if (!Settings.Default.UseSolid &&
            MainWindow.ProductName != QUALERIO.Properties.Resources.DiskEraseEdition &&
            MainWindow.ProductName != QUALERIO.Properties.Resources.FileEraseEdition &&
            MainWindow.ProductName != QUALERIO.Properties.Resources.BrowserPrivacyEdition)
            {
                Constants.TMethod SolidMode = new Constants.TMethod(NativeMethods.ESafeEraseMethode.SolidMode);
                SolidMode.Name = "SolidErase";
                SetCurrentMethod.Items.Add(SolidMode);
            }

            SetCurrentMethod.Items.Add(new Constants.TMethod(NativeMethods.ESafeEraseMethode.SevenWipePass));
            SetCurrentMethod.Items.Add(new Constants.TMethod(NativeMethods.ESafeEraseMethode.SolidMode));
            SetCurrentMethod.Items.Add(new Constants.TMethod(NativeMethods.ESafeEraseMethode.SingleZeroPass));
            SetCurrentMethod.Items.Add(new Constants.TMethod(NativeMethods.ESafeEraseMethode.BSIPass));
            SetCurrentMethod.Items.Add(new Constants.TMethod(NativeMethods.ESafeEraseMethode.SingleRandomPass));
            SetCurrentMethod.Items.Add(new Constants.TMethod(NativeMethods.ESafeEraseMethode.BSIEnhanced));

        }

        /// <summary>
        /// Stellt eine Methode in der Combobox als aktuelle Methode ein
        /// </summary>
        /// <param name="method"></param>
        private void SetMethod(NativeMethods.ESafeEraseMethode? method)
        {
            // No break, so the last matching item wins; leaving out the "SolidErase" entry means
            // SolidMode selects the plain item added below it.
            foreach (Constants.TMethod item in SetCurrentMethod.Items)
            {
                if (item.Method == method && item.Name != "SolidErase")
                {
                    SetCurrentMethod.SelectedItem = item;
                }
            }
        }

        /// <summary>
        /// Wird ausgeführt, wenn die Seite geladen wird
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Any ArgumentOutOfRangeException raised while setting up the shared header is
            // swallowed, so the page still loads.
            try
            {
                Helper.ShowTopPanel();
                Helper.SetTitleTB(PageStrings.MethodChooser);
                Helper.LoadPageButtons();
            }
            catch (ArgumentOutOfRangeException)
            {
            }

            // The three named editions never get the SolidErase entry, so their description leaves
            // out the DescMethods1 part.
            if (MainWindow.ProductName == QUALERIO.Properties.Resources.DiskEraseEdition || MainWindow.ProductName == QUALERIO.Properties.Resources.FileEraseEdition || MainWindow.ProductName == QUALERIO.Properties.Resources.BrowserPrivacyEdition)
            {
                DescTB.Text = PageStrings.DescMethods + PageStrings.DescMethods2;
            }
            else
            {
                DescTB.Text = PageStrings.DescMethods + PageStrings.DescMethods1 + PageStrings.DescMethods2;
            }

            // In silent mode the back button is hidden and analysis-only is cleared, so the run
            // goes on to the real erase.
            if (Constants.CommandLineArgs.StartInSilentMode)
            {
                try
                {
                    (Helper.FindElement("BackButton", MainWindow.main) as Button).Visibility = Visibility.Hidden;
                    chkAnalyzeOnly.IsChecked = false;
                }
                catch (ArgumentOutOfRangeException) { }
            }

            // Analysis-only is offered only under the rules in EnableAnalyzeButton.
            chkAnalyzeOnly.IsEnabled = EnableAnalyzeButton();

            // The last match wins here as well: for SolidMode the "SolidErase" item comes first
            // and the plain SolidMode item after it, so the plain one ends up selected.
            foreach (Constants.TMethod method in SetCurrentMethod.Items)
            {
                if (method.Method == (FunctionCore.NativeMethods.ESafeEraseMethode)Enum.Parse(typeof(FunctionCore.NativeMethods.ESafeEraseMethode), Settings.Default.StandardMethod))
                {
                    SetCurrentMethod.SelectedItem = method;
                }
            }

            if (FunctionCore.Helper.AmIPE() || FunctionCore.Helper.AmIBlueCon() || MainWindow.ProductName == QUALERIO.Properties.Resources.BrowserPrivacyEdition || MainWindow.ProductName == QUALERIO.Properties.Resources.DiskEraseEdition || MainWindow.ProductName == QUALERIO.Properties.Resources.FileEraseEdition)
            {
                chkOptions.Content = QUALERIO.Pages.PageStrings.ShutDownNoSave;
            }

            // RunWorkerAsync throws InvalidOperationException on a busy worker, so a page that
            // loads again while the earlier gathering still runs does not start a second run.
            if (!backgroundWorkerShowInformation.IsBusy)
            {
                backgroundWorkerShowInformation.RunWorkerAsync();
            }

            // The Next button is switched on by the first tick, five seconds after loading.
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            dispatcherTimer.Interval = new TimeSpan(0, 0, 5);
            dispatcherTimer.Start();

            // Puts the cursor back after the wait cursor that the constructor set.
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Wird ausgeführt, wenn die Seite neu geladen wird
        /// </summary>
        public void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            this.Refresh();
        }

        /// <summary>
        /// If the Next button can't be found, the exception is swallowed before Stop, so the timer
        /// keeps ticking and tries again every five seconds.
        /// </summary>
        void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                (Helper.FindElement("NextButton", MainWindow.main) as Button).IsEnabled = true;
                dispatcherTimer.Stop();
            }
            catch { }

            Helper.FlushMouseMessages();
        }

        /// <summary>
        /// The worker has no completed handler, so a failure in the gathering is swallowed and the
        /// texts keep whatever they showed before.
        /// </summary>
        private void backgroundWorkerShowInformation_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {

                showInformations();
            }
            catch { }
        }

        private void showInformations()
        {
            // Runs on the worker thread; every UI change below is therefore queued through the
            // Dispatcher.
            partitions = PartitionModel.partitionCollection(false, !Settings.Default.ShowUnpartitionedAreas, false, false);

            // For a total erase, only the disks of the first marked task count, and USB, floppy
            // and CD drives are left out.
            if (Settings.Default.TotalErase)
            {
                decimal dataVolume = 0;
                foreach (XmlFileSystemObject element in TasksToExecute.MarkedForExecution[0].PredefinedAndUserTargetObjects)
                {
                    if (element.ObjectType == XmlFileSystemObjectType.Disk && element.BusType != XmlBusType.USB && element.DiskType != XmlDiskType.Floppy && element.DiskType != XmlDiskType.CD)
                    {
                        dataVolume = dataVolume + element.Size;
                    }
                }

                // The total-erase branch does not start the time worker here; the update queued
                // below does.
                ToDeleteAmountInByte = ToDeleteAmountInByte + (long)dataVolume;

                // Uses the size in GB rounded up; for example 1.2 GB of disks shows as "(2 GB)".
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (Action)delegate { ToDeleteTB.Text = Strings.TotalEraseTaskName + " (" + Math.Ceiling(Helper.ConvertSize((double)dataVolume, "GB")) + " GB)"; });
            }
            else
            {
                string toDelete = ShowObjectsToDelete();
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (Action)delegate { ToDeleteTB.Text = toDelete + " " + PageStrings.ToDeleteChosen; });
            }

            // Render is a higher priority than ContextIdle, so this block can run before the size
            // texts queued above appear.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (Action)delegate
            {
                MethodTB.Text = PageStrings.Chosenmethod + SelectedTMethod.Cycles + ":";
                estTimeTB.Text = PageStrings.CalculatingEstimatedTime;
                // Keeps only the digit characters of the Cycles text, so a text with one number
                // such as "x 7" gives "7".
                cycles = new string(SelectedTMethod.Cycles.Where(char.IsDigit).ToArray());
                // An estimate that finished before this update is made again, so the text above
                // does not stay.
                if (!backgroundWorkerCalculateTime.IsBusy)
                {
                    backgroundWorkerCalculateTime.RunWorkerAsync();
                }
            });
        }

        /// <summary>
        /// Estimates the erase time on a worker thread from the byte total, the pass count and a
        /// speed measured on an internal system-area partition.
        /// </summary>
        private void backgroundWorkerCalculateTime_DoWork(object sender, DoWorkEventArgs e)
        {
            // Collects the mnemonic names of system areas on disks that are not USB, floppy or CD;
            // these are the folders where the speed test writes temp.dat.
            List<string> tmpList = new List<string>();
            if (partitions != null)
            {
                foreach (XmlFileSystemObject element in partitions)
                {
                    if (element.ObjectType == XmlFileSystemObjectType.SystemArea && element.BusType != XmlBusType.USB && element.DiskType != XmlDiskType.Floppy && element.DiskType != XmlDiskType.CD)
                    {
                        if (element.ObjectMnemonicName != string.Empty)
                        {
                            tmpList.Add(element.ObjectMnemonicName);
                        }
                    }
                }
            }
            string readableTime;

            // Measures only above 1,000,000,000 byte-passes; for example 400 MB with 3 passes is
            // 1.2 billion and is measured, while smaller jobs get the fixed "less than 5 minutes"
            // text.
            if ((ToDeleteAmountInByte * int.Parse(cycles)) > 1000000000)
            {
                // Creates an empty temporary file whose path is never used afterwards, so it is
                // removed at once.
                string tmpPath = Path.GetTempFileName();
                File.Delete(tmpPath);
                Int64 timeForDeletion = -1;
                foreach (string path in tmpList)
                {
                    // Tries the system areas in order and stops at the first one that returns a
                    // value other than -1.
                    timeForDeletion = ServiceInterface.GetMillisecondsForGigabyteDeletion(Path.Combine(path, "temp.dat"));

                    if (timeForDeletion != -1)
                        break;
                }

                // If there are no system areas or every measurement returned -1, only the failure
                // text is shown and the cancel flag is not set.
                if (timeForDeletion == -1)
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (Action)delegate
                    {
                        estTimeTB.Text = Pages.PageStrings.CalculatingEstimatedTimeFailed;
                    });
                    return;
                }

                // Milliseconds are the size in GB times the pass count times the milliseconds per
                // GB; for example 20 GB × 3 × 10,000 ms makes 600,000 ms, which is 10 minutes.
                TimeSpan calc = TimeSpan.FromMilliseconds(Helper.ConvertSize(ToDeleteAmountInByte, "GB") * int.Parse(cycles) * timeForDeletion);

                // Shows only the two largest units, taking the first nonzero one; 1 day, 3 hours
                // and 20 minutes shows as "1 days 3 hours".
                if (calc.Days != 0)
                {
                    readableTime = calc.Days + " " + PageStrings.days + " " + calc.Hours + " " + PageStrings.hours + " ";
                }
                else if (calc.Hours != 0)
                {
                    readableTime = calc.Hours + " " + PageStrings.hours + " " + calc.Minutes + " " + PageStrings.minutes + " ";
                }
                else if (calc.Minutes != 0)
                {
                    readableTime = calc.Minutes + " " + PageStrings.minutes + " " + calc.Seconds + " " + PageStrings.seconds + " ";
                }
                else
                {
                    // Below one minute the estimate shows at least 1 second, so a result of 0
                    // never appears.
                    readableTime = (calc.Seconds > 0 ? calc.Seconds : 1) + " " + PageStrings.seconds + " ";
                }

                this.Dispatcher.BeginInvoke(DispatcherPriority.Render, (Action)delegate
                {
                    estTimeTB.Text = PageStrings.estTime + " " + readableTime;
                });
            }
            else
            {
                // The small-job text is always five minutes, built from a TimeSpan so that it uses
                // the same minutes wording.
                var time = TimeSpan.FromMinutes(5);
                readableTime = time.Minutes + " " + PageStrings.minutes;
                this.Dispatcher.BeginInvoke(DispatcherPriority.Render, (Action)delegate
                {
                    estTimeTB.Text = PageStrings.LessThan + readableTime;
                });
            }
            // A cancel asked for while this ran, such as a change of method, makes the worker run
            // again once it has ended.
            e.Cancel = backgroundWorkerCalculateTime.CancellationPending;
        }

        /// <summary>
        /// A cancelled run is started again straight away, so the estimate is made afresh with the
        /// newest cycles and byte total.
        /// </summary>
        private void backgroundWorkerCalculateTime_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                backgroundWorkerCalculateTime.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Gibt zurück ob nach dem Report der Button aktiviert werden darf.
        /// </summary>
        /// <returns></returns>
        private static bool EnableAnalyzeButton()
        {
            // Analysis-only is refused when there is nothing to run, for a total erase, when the
            // secure-move task is marked, or when a disk-erase task holds an object that can only
            // be destroyed offline.
            if (TasksToExecute.Count == 0)
            {
                return false;
            }

            if (Settings.Default.TotalErase)
            {
                return false;
            }

            if (TasksToExecute.MarkedForExecution.Contains(SecureMoveTask.Instance))
            {
                return false;
            }

            foreach (BaseTask task in TasksToExecute.MarkedForExecution)
            {
                foreach (XmlFileSystemObject element in task.PredefinedAndUserTargetObjects)
                {
                    if (element.IsOnlyDestructableOffline)
                    {
                        if (task is DiskEraseTask)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Stellt eine Warnung dar, wenn die freie Speicherplatzlöschung ausgewählt wird.
        /// </summary>
        /// <returns></returns>
        private static bool ShowVistaFreeSpaceWipeWarning()
        {
            // No dialog is shown when there are no free-space tasks or when each one has exactly
            // one user-selected object and ContainsUserSelectedObjectOfType(Disk, Floppy) holds
            // for it; any other free-space task brings up the warning.
            if (!TasksToExecute.MarkedForExecution.OfType<FreeSpaceWipingTask>().Any(action => !action.ContainsUserSelectedObjectOfType(XmlFileSystemObjectType.Disk, XmlDiskType.Floppy) || action.UserSelectedFileSystemObjects.Count != 1))
            {
                return true;
            }

            ErrorForm errorDialog = new ErrorForm(Strings.FreeSpaceWipingWarningVista);
            // The result of the dialog decides whether ShowWarnings goes on.
            return errorDialog.ShowDialog().Value;
        }

        /// <summary>
        /// Wenn Disk als Löschaufgabe ausgewählt wurde, wird eine Abfrage angezeigt.
        /// </summary>
        /// <returns></returns>
        private static bool ShowEraseDiskWarning()
        {
            // Only the first disk-erase task that lists at least one disk is asked about; its
            // answer is returned and later tasks are not looked at.
            foreach (BaseTask task in TasksToExecute.MarkedForExecution)
            {
                if (task is DiskEraseTask && !Settings.Default.TotalErase)
                {
                    string diskNumbers = "";
                    int counter = 0;
                    foreach (XmlFileSystemObject element in task.PredefinedAndUserTargetObjects)
                    {
                        if (element.ObjectType == XmlFileSystemObjectType.Disk)
                        {
                            // Puts each disk on its own line, for example "Disk A (Disk 0)" and
                            // then "Disk B (Disk 1)" below it.
                            if (counter >= 1)
                                diskNumbers = diskNumbers + Environment.NewLine + element.ObjectName.Trim() + " (Disk " + element.DriveNumber + ")";
                            else
                                diskNumbers = diskNumbers + element.ObjectName.Trim() + " (Disk " + element.DriveNumber + ")";

                            counter = counter + 1;
                        }
                    }

                    // One disk uses the singular warning and several disks use the plural one; a
                    // task with no Disk objects shows nothing.
                    if (counter == 1)
                    {
                        CustomMessageWindow customWindow = new CustomMessageWindow(String.Format(PageStrings.WarningDriveWillBeDeleted, diskNumbers), false, true, false);
                        customWindow.ShowDialog();
                        return customWindow.DialogResult.Value;
                    }
                    else if (counter > 1)
                    {
                        CustomMessageWindow customWindow = new CustomMessageWindow(String.Format(PageStrings.WarningDrivesWillBeDeleted, diskNumbers), false, true, false);
                        customWindow.ShowDialog();
                        return customWindow.DialogResult.Value;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Zeigt eine Warnung an, falls ein Prozess, der in den Tasks definiert wurde, läuft.
        /// </summary>
        /// <returns></returns>
        private static bool ShowRunningProcessWarning()
        {
            // Process names the user has already confirmed, so that a later task sharing one of
            // them does not ask a second time.
            List<string> checkedProcesses = new List<string>();
            foreach (BaseTask action in TasksToExecute.MarkedForExecution)
            {
                bool found = false;
                foreach (string processName in checkedProcesses)
                {
                    // A task with null ProcessNames counts as covered once any process has been
                    // confirmed.
                    if (action.ProcessNames == null || action.ProcessNames.Contains(processName))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found && FunctionCore.Helper.ProcessesFound(action.ProcessNames))
                {
                    CustomMessageWindow customWindow = new CustomMessageWindow(string.Format(Strings.ProcessIsRunningWarning, action.ProgramName), false, true, false);
                    customWindow.ShowDialog();
                    // A dialog closed without an answer counts as a refusal, like an explicit No.
                    if (!customWindow.DialogResult.HasValue || !customWindow.DialogResult.Value)
                    {
                        return false;
                    }

                    checkedProcesses.AddRange(action.ProcessNames);
                }
            }

            return true;
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so the warnings appear in this order: disk, running
        /// process, free space; the first refusal stops the ones after it and returns false.
        /// </summary>
        public static bool ShowWarnings()
        {
            return ShowEraseDiskWarning() &&
                   ShowRunningProcessWarning() &&
                   ShowVistaFreeSpaceWipeWarning();
        }

        /// <summary>
        /// Runs on the information worker: adds the size of every marked task to
        /// ToDeleteAmountInByte, works out IsSSD, and builds the text for the objects to delete.
        /// Disk, free-space and file tasks each overwrite toDelete, so the last of them wins; other
        /// tasks are only counted, and that count is used when no such task exists.
        /// </summary>
        private string ShowObjectsToDelete()
        {
            string toDelete = string.Empty;
            decimal dataVolume = 0;
            int counter = 0;
            IsSSD = false;
            string s;

            foreach (BaseTask action in TasksToExecute.MarkedForExecution)
            {
                if (action is DiskEraseTask)
                {
                    // Reset for each disk task, so the text shows this task's size alone while
                    // ToDeleteAmountInByte keeps the sum.
                    dataVolume = 0;
                    List<XmlFileSystemObject> disks = new List<XmlFileSystemObject>();
                    List<XmlFileSystemObject> systemAreas = new List<XmlFileSystemObject>();
                    foreach (XmlFileSystemObject element in action.PredefinedAndUserTargetObjects)
                    {
                        if (element.ObjectType == XmlFileSystemObjectType.Disk)
                        {
                            // System areas counted before their disk are taken off again, so that
                            // space is not counted both alone and inside the disk; a 500 MB area
                            // followed by its 100 GB disk adds up to 100 GB.
                            if (systemAreas.Count != 0)
                            {
                                foreach (var item in systemAreas)
                                {
                                    if (item.DiskId == element.DiskId && action.PredefinedAndUserTargetObjects.Contains(item))
                                    {
                                        dataVolume -= item.Size;
                                    }
                                }
                            }

                            dataVolume = dataVolume + element.Size;
                            disks.Add(element);
                        }
                        // A system area met before any disk is counted at once and remembered for
                        // the subtraction above.
                        if (element.ObjectType == XmlFileSystemObjectType.SystemArea)
                        {
                            if (disks.Count != 0)
                            {
                                foreach (var item in disks)
                                {
                                    if (item.DiskId == element.DiskId && !action.PredefinedAndUserTargetObjects.Contains(item))
                                    {
                                        dataVolume = dataVolume + element.Size;
                                        systemAreas.Add(element);
                                    }
                                }
                            }
                            else
                            {
                                dataVolume = dataVolume + element.Size;
                                systemAreas.Add(element);
                            }
                        }
                    }

                    ToDeleteAmountInByte = ToDeleteAmountInByte + (long)dataVolume;

                    //Wenn der Wert mindestens 1 GB ist, wird der Wert in GB gesetzt
                    if ((int)(dataVolume / 1024 / 1024 / 1024) != 0)
                    {
                        var sizeInGb = Math.Ceiling(Helper.ConvertSize((double)dataVolume, "GB"));
                        toDelete = sizeInGb.ToString() + " GB";
                    }
                    //Wenn der Wert größer als 1 MB hat der Wert die Einheit MB angehängt
                    else if ((int)(dataVolume / 1024 / 1024) != 0)
                    {
                        var sizeInMb = Math.Ceiling(Helper.ConvertSize((double)dataVolume, "MB"));
                        toDelete = sizeInMb.ToString() + " MB";
                    }
                    //Wenn der Wert größer als 1 kB hat, wird die Einheit kB angehängt
                    else if ((int)(dataVolume / 1024) != 0)
                    {
                        var sizeInKb = Math.Ceiling(Helper.ConvertSize((double)dataVolume, "KB"));
                        toDelete = sizeInKb.ToString() + " KB";
                    }
                    else
                    {
                        int valueInByteRemainer = (int)Math.Ceiling(dataVolume);
                        toDelete = valueInByteRemainer.ToString() + " B";
                    }

                    // All on an empty list is true, so a task without objects counts as solid
                    // state.
                    IsSSD = action.PredefinedAndUserTargetObjects.All(o => o.DiskType == XmlDiskType.SolidState);
                }
                else if (action is FreeSpaceWipingTask)
                {
                    dataVolume = 0;
                    foreach (XmlFileSystemObject element in action.PredefinedAndUserTargetObjects)
                    {
                        // Free space is added for each drive whose root name equals the object's
                        // mnemonic name exactly.
                        foreach (DriveInfo drive in DriveInfo.GetDrives())
                        {
                            if (drive.Name == element.ObjectMnemonicName)
                            {
                                dataVolume += drive.TotalFreeSpace;
                            }
                        }
                    }

                    // dataVolume is reset at the start of each disk or free-space task, so this
                    // counts the free space alone.
                    ToDeleteAmountInByte = ToDeleteAmountInByte + (long)dataVolume;

                    //Wenn der Wert mindestens 1 GB ist, wird der Wert in GB gesetzt
                    if ((int)(dataVolume / 1024 / 1024 / 1024) != 0)
                    {
                        var sizeInGb = Math.Ceiling(Helper.ConvertSize((double)dataVolume, "GB"));
                        toDelete = sizeInGb.ToString() + " GB " + PageStrings.Kachel_Del_free_space_Header;
                    }
                    //Wenn der Wert größer als 1 MB hat der Wert die Einheit MB angehängt
                    else if ((int)(dataVolume / 1024 / 1024) != 0)
                    {
                        var sizeInMb = Math.Ceiling(Helper.ConvertSize((double)dataVolume, "MB"));
                        toDelete = sizeInMb.ToString() + " MB " + PageStrings.Kachel_Del_free_space_Header;
                    }
                    //Wenn der Wert größer als 1 kB hat, wird die Einheit kB angehängt
                    else if ((int)(dataVolume / 1024) != 0)
                    {
                        var sizeInKb = Math.Ceiling(Helper.ConvertSize((double)dataVolume, "KB"));
                        toDelete = sizeInKb.ToString() + " KB " + PageStrings.Kachel_Del_free_space_Header;
                    }
                    else
                    {
                        int valueInByteRemainder = (int)Math.Ceiling(dataVolume);
                        toDelete = valueInByteRemainder.ToString() + " B " + PageStrings.Kachel_Del_free_space_Header;
                    }

                    IsSSD = action.PredefinedAndUserTargetObjects.All(o => o.DiskType == XmlDiskType.SolidState);

                }
                else if (action is DeleteFilesFoldersTask)
                {
                    // For file and folder tasks, the sizes of all listed objects are added up.
                    double tmpSize = 0;
                    foreach (XmlFileSystemObject item in action.PredefinedAndUserTargetObjects)
                    {
                        tmpSize += item.Size;
                    }
                    string toDeleteFilesFol;
                    if ((int)(tmpSize / 1024 / 1024 / 1024) != 0)
                    {
                        toDeleteFilesFol = Math.Ceiling(Helper.ConvertSize(tmpSize, "GB")) + " GB";
                    }
                    else if ((int)(tmpSize / 1024 / 1024) != 0)
                    {
                        toDeleteFilesFol = Math.Ceiling(Helper.ConvertSize(tmpSize, "MB")) + " MB";
                    }
                    else if ((int)(tmpSize / 1024) != 0)
                    {
                        toDeleteFilesFol = Math.Ceiling(Helper.ConvertSize(tmpSize, "KB")) + " KB";
                    }
                    else
                    {
                        toDeleteFilesFol = Math.Ceiling(tmpSize) + " B";
                    }

                    ToDeleteAmountInByte = ToDeleteAmountInByte + (long)tmpSize;
                    toDelete = action.PredefinedAndUserTargetObjects.Count + " " + PageStrings.FilesFolders + " (" + toDeleteFilesFol + ")";

                    List<bool> ssdList = new List<bool>();

                    // Directories are skipped; each file is judged by the folder that contains it.
                    foreach (XmlFileSystemObject element in action.PredefinedAndUserTargetObjects)
                    {
                        if (element.ObjectType != XmlFileSystemObjectType.Directory)
                        {
                            FileInfo tmpFile = new FileInfo(element.ObjectPath);
                            ssdList.Add(isOnSSD(tmpFile.DirectoryName));
                        }
                    }

                    // A task that lists only directories counts as not solid state.
                    if (ssdList.Count == 0)
                    {
                        IsSSD = false;
                    }
                    else
                    {
                        IsSSD = ssdList.All(o => o);
                    }
                }
                else if (action.Parent is DeleteInternetFilesTask || action.Parent is DeleteWindowsAndAppFilesTask)
                {
                    // Tasks under the internet or Windows-and-apps groups only add to the action
                    // count and the byte total, and never set toDelete.
                    counter++;
                    List<bool> ssdList = new List<bool>();
                    if (action is DeleteRecyclerTask)
                    {
                        // Recycler sizes are read from the current trash listing; entries that are
                        // not files are measured as directories.
                        string[] trashfiles = ManagedMethods.ListTrashFiles(false);
                        if (trashfiles.Length != 0)
                        {
                            foreach (var path in trashfiles)
                            {
                                if (File.Exists(path))
                                {
                                    ToDeleteAmountInByte += new FileInfo(path).Length;
                                    ssdList.Add(isOnSSD(path));
                                }
                                else
                                {
                                    ToDeleteAmountInByte += FunctionCore.Helper.GetDirectorySize(path, false);
                                    ssdList.Add(isOnSSD(path));
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (XmlFileSystemObject element in action.PredefinedAndUserTargetObjects)
                        {
                            // When all objects are on the same disk, one sample file is enough;
                            // sizes are still added for every object.
                            if (!action.AllDeletableObjectsContainedOnSameDisk || ssdList.Count == 0)
                            {
                                if (element.ObjectType != XmlFileSystemObjectType.Directory)
                                {
                                    ssdList.Add(isOnSSD(element.ObjectPath));
                                }
                            }

                            ToDeleteAmountInByte += element.Size;
                        }
                    }

                    // With no file path to test, the result depends on whether any partition is a
                    // solid-state system drive; continue skips the All check below.
                    if (ssdList.Count == 0)
                    {
                        foreach (XmlFileSystemObject element in partitions)
                        {
                            if (element.DiskType == XmlDiskType.SolidState && element.IsSystemDrive)
                            {
                                IsSSD = true;
                                break;
                            }
                            else
                            {
                                IsSSD = false;
                            }
                        }
                        continue;
                    }

                    IsSSD = ssdList.All(o => o);
                }
                else
                {
                    // Other tasks are counted and tested for solid state, but add nothing to
                    // ToDeleteAmountInByte.
                    counter++;
                    List<bool> ssdList = new List<bool>();

                    foreach (XmlFileSystemObject element in action.PredefinedAndUserTargetObjects)
                    {
                        // When all objects are on one disk, one sampled file decides for the whole
                        // task.
                        if (action.AllDeletableObjectsContainedOnSameDisk && ssdList.Count != 0)
                        {
                            break;
                        }
                        if (element.ObjectType != XmlFileSystemObjectType.Directory)
                        {
                            ssdList.Add(isOnSSD(element.ObjectPath));
                        }
                    }

                    if (ssdList.Count == 0)
                    {
                        IsSSD = false;
                    }
                    else
                    {
                        IsSSD = ssdList.All(o => o);
                    }
                }
            }

            // The bracketed size uses the same unit rule on the total across all tasks.
            if ((int)((decimal)ToDeleteAmountInByte / 1024 / 1024 / 1024) != 0)
            {
                s = "(" + Math.Ceiling(Helper.ConvertSize(ToDeleteAmountInByte, "GB")) + " GB)";
            }
            else if ((int)((decimal)ToDeleteAmountInByte / 1024 / 1024) != 0)
            {
                s = "(" + Math.Ceiling(Helper.ConvertSize(ToDeleteAmountInByte, "MB")) + " MB)";
            }
            else if ((int)((decimal)ToDeleteAmountInByte / 1024) != 0)
            {
                s = "(" + Math.Ceiling(Helper.ConvertSize(ToDeleteAmountInByte, "KB")) + " KB)";
            }
            else
            {
                s = "(" + Math.Ceiling((decimal)ToDeleteAmountInByte) + " B)";
            }

            // The action count is used only when no disk, free-space or file task has filled
            // toDelete; for example two browser tasks with 3 MB give "2" followed by
            // PageStrings.Action or Actions filled with "(3 MB)".
            if (toDelete == string.Empty && counter == 1)
            {
                toDelete = counter + string.Format(" " + PageStrings.Action, s);
            }
            else if (toDelete == string.Empty && counter >= 1)
            {
                toDelete = counter + string.Format(" " + PageStrings.Actions, s);
            }

            // Nothing to describe hides the line instead of showing an empty text.
            if (toDelete == string.Empty)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (Action)delegate { ToDeleteTB.Visibility = Visibility.Collapsed; });
            }

            // Both branches run only when the "SolidErase" item was not added, so index 1 is the
            // plain SolidMode entry that is selected behind the hidden list.
            if (IsSSD)
            {
                if (MainWindow.ProductName == QUALERIO.Properties.Resources.DiskEraseEdition || MainWindow.ProductName == QUALERIO.Properties.Resources.FileEraseEdition || MainWindow.ProductName == QUALERIO.Properties.Resources.BrowserPrivacyEdition)
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (Action)delegate
                    {
                        SetCurrentMethod.Visibility = Visibility.Collapsed;
                        SetCurrentMethod.SelectedIndex = 1;
                        SolidEraseTB.Visibility = Visibility.Visible;
                    });
                }
                else
                {
                    if (Settings.Default.UseSolid)
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (Action)delegate
                        {
                            SetCurrentMethod.Visibility = Visibility.Collapsed;
                            SetCurrentMethod.SelectedIndex = 1;
                            SolidEraseTB.Visibility = Visibility.Visible;
                        });
                    }
                }
            }

            // If the worker is busy, it is asked to cancel, and it runs again once it has ended.
            if (!backgroundWorkerCalculateTime.IsBusy)
            {
                backgroundWorkerCalculateTime.RunWorkerAsync();
            }
            else
            {
                backgroundWorkerCalculateTime.CancelAsync();
            }

            return toDelete;
        }

        /// <summary>
        /// Prüft, ob sich der Pfad eines Elements auf einer SSD befindet.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private bool isOnSSD(string filePath)
        {
            foreach (XmlFileSystemObject element in partitions)
            {
                try
                {
                    if (filePath.Contains(element.ObjectName.Substring(0, 3)))
                    {
                        if (element.DiskType == XmlDiskType.SolidState)
                        {
                            return true;
                        }
                    }
                }
                catch
                {
                    // Any exception, for example from a name shorter than three characters, ends
                    // the whole search with false.
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Zeigt die nächste Seite an, wenn auf den Button "Weiter" gedrückt wird.
        /// </summary>
        public void DelNowButton_Click()
        {
            // Analysis-only skips every warning and goes straight to LastPage.
            if (chkAnalyzeOnly.IsChecked.Value)
            {
                MainWindow.main._mainFrame.Navigate(new LastPage());
            }
            else
            {
                if (ShowWarnings())
                {
                    // The cached report is deleted only when the back stack shows the user came
                    // through ScanPage and the report is neither kept nor saved automatically.
                    if (MainWindow.main._mainFrame.BackStack != null && MainWindow.main._mainFrame.BackStack.OfType<JournalEntry>().Any(o => o.Name.Contains(nameof(ScanPage))))
                    {
                        if (!ScanPage.keepReport && !Settings.Default.AutomaticSaveReports)
                        {
                            File.Delete(Settings.Default.ReportsFolder + @"\" + Analyser.cachedReport.FileNameOfReport);
                        }
                    }
                    // Navigation happens only after every warning has been accepted; a refusal
                    // keeps the user on this page.
                    MainWindow.main._mainFrame.Navigate(new LastPage());
                }
            }
        }

        /// <summary>
        /// Event-Handler, der den reinen Analysemodus einschaltet.
        /// </summary>
        private void chkAnalyzeOnly_Checked(object sender, RoutedEventArgs e)
        {
            // A static flag that LastPage reads to run the analysis without erasing.
            LastPage.AnalyseOnly = true;
        }

        /// <summary>
        /// Event-Handler, der den reinen Analysemodus ausschaltet.
        /// </summary>

        private void chkAnalyzeOnly_Unchecked(object sender, RoutedEventArgs e)
        {
            LastPage.AnalyseOnly = false;
        }

        /// <summary>
        /// Aktualisiert die Anzeige, wenn eine andere Löschmethode gewählt wird.
        /// </summary>
        private void MethodChooser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Runs on the UI thread, so it can read SelectedTMethod and update cycles before the
            // worker picks them up again.
            MethodTB.Text = PageStrings.Chosenmethod + SelectedTMethod.Cycles + ":";
            cycles = new string(SelectedTMethod.Cycles.Where(char.IsDigit).ToArray());
            estTimeTB.Text = PageStrings.CalculatingEstimatedTime;

            // Same busy rule as in ShowObjectsToDelete: a busy worker is asked to cancel and runs
            // again once it has ended.
            if (!backgroundWorkerCalculateTime.IsBusy)
            {
                backgroundWorkerCalculateTime.RunWorkerAsync();
            }
            else
            {
                backgroundWorkerCalculateTime.CancelAsync();
            }
        }

        private void chkOptions_Checked(object sender, RoutedEventArgs e)
        {
            // A static flag that tells LastPage to shut down after the run; the checkbox text
            // depends on the edition and environment, as set in Page_Loaded.
            LastPage._automaticlShutdownAfterExecution = true;
        }

        private void chkOptions_Unchecked(object sender, RoutedEventArgs e)
        {
            LastPage._automaticlShutdownAfterExecution = false;
        }

        private void ShowDeletionList_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor is turned on before the modal window opens and is not reset in this
            // method.
            Mouse.OverrideCursor = Cursors.Wait;
            Controls.MarkedForDeletionWindow MarkForDel = new Controls.MarkedForDeletionWindow();
            MarkForDel.ShowDialog();
        }
    }
#pragma warning restore IDE1006 // Benennungsstile
}
