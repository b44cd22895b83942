/*
 * Backs a WPF settings page: on load it copies stored values from Settings.Default and
 * SettingsClass.LogGui into checkboxes and combo boxes, and most handlers write a changed value
 * back to Settings.Default and save at once. Assigning IsChecked or SelectedItem in code raises
 * those same events, so loading also runs the handlers; LoggingChangedFromUser keeps the logging
 * dialog from opening during load. One rule, repeated in Page_Loaded and in the wipe and scan
 * handlers, derives the state of ScanFreeSpace from three wipe checkboxes. A logging change is
 * confirmed by dialog, then applied on a BackgroundWorker that also starts a helper executable to
 * restart.
 */
using FunctionCore;
using QUALERIO.Controls;
using QUALERIO.Function;
using QUALERIO.Function.Properties;
using QUALERIO.Function.Task;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QUALERIO
{
    public partial class SettingsPage : Page
    {
        #region Membervariablen

        /// <summary>
        /// Static and fixed: the getter returns the same number on every call and the setter
        /// discards whatever is assigned, so writing it has no effect.
        /// </summary>
        public static int HelpTopicId { get { return 8; } set { } }

        /// <summary>
        /// False while Page_Loaded assigns Logging.IsChecked, so the Checked or Unchecked handler
        /// this triggers skips the confirmation dialog and the restart. True afterwards, which
        /// marks later changes as coming from the user. It is also false before the first load,
        /// because bool defaults to false.
        /// </summary>
        public bool LoggingChangedFromUser { get; private set; }

        /// <summary>
        /// Single worker shared by both logging handlers; its IsBusy flag stops a second restart
        /// from starting while one runs. DoWork runs on a pool thread, and RunWorkerCompleted runs
        /// back on the UI thread because both handlers start the worker from there.
        /// </summary>
        private readonly BackgroundWorker backgroundWorkerRestartService = new BackgroundWorker();

        #endregion //Membervariablen

        #region Konstruktoren

        /// <summary>
        /// Konstruktor der GUI-Klasse für die Einstellungen
        /// </summary>
        public SettingsPage()
        {
            // The wait cursor stays until Page_Loaded sets the arrow back at its very end.
            Mouse.OverrideCursor = Cursors.Wait;
            backgroundWorkerRestartService.WorkerSupportsCancellation = true;
            // Attached once here, so the same handlers serve every later RunWorkerAsync call on
            // this worker.
            backgroundWorkerRestartService.DoWork += backgroundWorkerRestartService_DoWork;
            backgroundWorkerRestartService.RunWorkerCompleted += backgroundWorkerRestartService_RunWorkerCompleted;
            InitializeComponent();
        }

        #endregion //Konstruktoren

        #region Methoden

        /// <summary>
        /// Sets the available erasure methods
        /// </summary>
        private void InitMethodList()
        {
            // Adds the six erase methods in a fixed order, which is the order the combo box lists
            // them. Each TMethod wraps one enum member, and Page_Loaded matches the saved value
            // against its Method property.
            SetStandardMethod.Items.Add(new Constants.TMethod(NativeMethods.ESafeEraseMethode.BIT1));
            SetStandardMethod.Items.Add(new Constants.TMethod(NativeMethods.ESafeEraseMethode.BIT32));
            SetStandardMethod.Items.Add(new Constants.TMethod(NativeMethods.ESafeEraseMethode.DISTURB));
            SetStandardMethod.Items.Add(new Constants.TMethod(NativeMethods.ESafeEraseMethode.DELEVEN));
            SetStandardMethod.Items.Add(new Constants.TMethod(NativeMethods.ESafeEraseMethode.NJSZ));
            SetStandardMethod.Items.Add(new Constants.TMethod(NativeMethods.ESafeEraseMethode.BSI));
        }
        #endregion

        #region Events

        // Initializes settings page with persisted values
        // Not using default dependency properties from Xaml since UI
        // must be consistent with application and user settings (c.p. MainWindow)
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Header setup for the top panel, the title and the page buttons. An
            // ArgumentOutOfRangeException from any of these helpers is swallowed, so the settings
            // below still load.
            try
            {
                Helper.ShowTopPanel();
                Helper.SetTitleTB(QUALERIO.Pages.PageStrings.Settings);
                Helper.LoadPageButtons();
            }
            catch (ArgumentOutOfRangeException)
            {
                ;
            }

            // When AmIBlueCon returns false, the full set of settings is loaded. When it returns
            // true, only the pro view is set up, and the controls filled in this branch keep their
            // XAML state.
            if (!FunctionCore.Helper.AmIBlueCon())
            {
                // An assignment that changes a checkbox's state raises its Checked or Unchecked
                // event. The matching handler then writes the same value back to Settings.Default
                // and saves.
                AutoUpdate.IsChecked = Settings.Default.StartLiveUpdateOnStart;
                TrayMinimize.IsChecked = Settings.Default.MinimizedToTray;
                AutoClose.IsChecked = Settings.Default.AutomaticClose;
                AutoSave.IsChecked = Settings.Default.AutomaticSaveReports;
                Anonymize.IsChecked = Settings.Default.AnonymizeReports;
                Sign.IsChecked = Settings.Default.ShowLocationAndSignatureOnReports;
                Max1000Files.IsChecked = Settings.Default.Max10000Files;
                DelBrowserdata.IsChecked = Settings.Default.AnalyseBrowserData;
                DelTempWinData.IsChecked = Settings.Default.AnalyseTempWinData;

                // Guard around the one assignment whose handler opens a dialog. With the flag
                // false, Logging_Checked and Logging_Unchecked do nothing, so loading the stored
                // logging value neither asks the user nor restarts anything. Setting it back to
                // true right after re-arms the dialog for user clicks.
                LoggingChangedFromUser = false;
                Logging.IsChecked = SettingsClass.LogGui;
                LoggingChangedFromUser = true;

                // Loads the three browser checkboxes and disables each one whose browser has no
                // installed task.
                PrepareBrowserToDelete();
                // For non-administrators the free-space scan option is disabled, and its hint
                // gives the reason.
                if (!FunctionCore.Helper.UserIsAdministrator)
                {
                    ScanFreeSpace.IsEnabled = false;
                    FreeSpaceHint.Text = QUALERIO.Pages.SettingsStrings.NoFreeSpaceScanWarningAdmin;
                }

                // Fills the method combo box before the loop below searches its Items for the
                // stored method.
                InitMethodList();
                // Selects the item whose enum member equals the stored string, the text
                // SetStandardMethod_SelectionChanged saves via Method.ToString(). With no match,
                // nothing is selected. A string Enum.Parse cannot convert makes it throw
                // ArgumentException, which this method does not catch. Changing the selection
                // raises SelectionChanged, which saves the same name again.
                foreach (Constants.TMethod TItem in SetStandardMethod.Items)
                {
                    if (TItem.Method == (NativeMethods.ESafeEraseMethode)Enum.Parse(typeof(NativeMethods.ESafeEraseMethode), Settings.Default.StandardMethod))
                    {
                        SetStandardMethod.SelectedItem = TItem;
                    }
                }

                // Three fixed choices. The Name of each item is the value stored in
                // Settings.Default.CbLockVolume, while Content holds the localized text shown to
                // the user.
                SetUnlockDrive.ItemsSource = new List<ComboBoxItem>()
                                             {
                                                 new ComboBoxItem() { Content = QUALERIO.Pages.SettingsStrings.Ask, Name = "AlwaysAsk" },
                                                 new ComboBoxItem() { Content = QUALERIO.Pages.SettingsStrings.Ignore, Name = "AlwaysIgnore" },
                                                 new ComboBoxItem() { Content = QUALERIO.Pages.SettingsStrings.Unlock, Name = "AlwaysUnlock" }
                                             };
                // Selects the item whose Name equals the stored string; with no match, the combo
                // box stays without a selection.
                foreach (ComboBoxItem comboBoxItem in SetUnlockDrive.Items)
                {
                    if (comboBoxItem.Name == Settings.Default.CbLockVolume)
                    {
                        SetUnlockDrive.SelectedItem = comboBoxItem;
                    }
                }
            }
            else
            {
                // Pro-only layout. It matches the visibility set by ProSettings_Click, except that
                // StandardSettingsBtn stays collapsed too, so this view has no button to switch to
                // the standard settings.
                GeneralSettings.Visibility = Visibility.Collapsed;
                ReportSettings.Visibility = Visibility.Collapsed;
                AnalysisSettings.Visibility = Visibility.Collapsed;
                StandardSettings.Visibility = Visibility.Collapsed;
                FreeSpaceSettings.Visibility = Visibility.Visible;
                SolidSettings.Visibility = Visibility.Visible;

                StandardSettingsBtn.Visibility = Visibility.Collapsed;
                StandardSettingsTab.Visibility = Visibility.Collapsed;
                StandardSettingsBorder.Visibility = Visibility.Collapsed;
                SettingsBorder1.Visibility = Visibility.Collapsed;

                ProSettingsBtn.Visibility = Visibility.Collapsed;
                ProSettingsTab.Visibility = Visibility.Visible;
                ProSettingsBorder.Visibility = Visibility.Visible;
                SettingsBorder2.Visibility = Visibility.Visible;

                DescTB.Visibility = Visibility.Collapsed;
                ProDescTB.Visibility = Visibility.Visible;
            }

            // Runs in both branches: the solid and free-space wipe options are always loaded from
            // settings.
            UseSolid.IsChecked = Settings.Default.UseSolid;
            DelFreeSpace.IsChecked = Settings.Default.EraseFreeSpace;
            DelClusterTips.IsChecked = Settings.Default.EraseClusterTips;
            DelMFT.IsChecked = Settings.Default.EraseMFT;

            // show records that a branch below has already set up the scan option. It replaces the
            // early returns the handlers use, because this method must go on to the solid warning
            // and the cursor reset afterwards.
            bool show = false;
            // IsChecked is bool?, so !IsChecked maps true to false, false to true and null to
            // null, and the comparison != false is then true for both false and null. Each test
            // therefore means "not checked". Trace: checked gives false != false, which is false;
            // unchecked gives true != false, which is true.
            if (!DelMFT.IsChecked != false)
            {
                if (!DelClusterTips.IsChecked != false)
                {
                    if (!DelFreeSpace.IsChecked != false)
                    {
                        // All three wipe options are off: the scan is forced unchecked and
                        // disabled, and the warning shows the all-disabled hint.
                        ScanFreeSpace.IsChecked = false;
                        ScanFreeSpace.IsEnabled = false;
                        FreeSpaceHint.Text = QUALERIO.Pages.SettingsStrings.NoFreeSpaceScanWarningAllDisabled;
                        FreeSpaceWarning.Visibility = Visibility.Visible;
                        show = true;
                    }
                }
            }
            // Reached when at least one option is off but not all three. Example: DelMFT checked,
            // DelClusterTips unchecked and DelFreeSpace checked make the second test true. The
            // scan option is then enabled with its stored value, and the warning stays visible
            // with the general hint.
            if (!show && (!DelMFT.IsChecked != false || !DelClusterTips.IsChecked != false || !DelFreeSpace.IsChecked != false))
            {
                ScanFreeSpace.IsChecked = Settings.Default.ScanFreeSpace;
                ScanFreeSpace.IsEnabled = true;
                FreeSpaceHint.Text = QUALERIO.Pages.SettingsStrings.ScanFreeSpaceHint;
                FreeSpaceWarning.Visibility = Visibility.Visible;
                show = true;
            }
            // All three options are checked: the scan is enabled with its stored value and the
            // warning is hidden.
            if (!show)
            {
                ScanFreeSpace.IsChecked = Settings.Default.ScanFreeSpace;
                ScanFreeSpace.IsEnabled = true;
                FreeSpaceHint.Text = QUALERIO.Pages.SettingsStrings.ScanFreeSpaceHint;
                FreeSpaceWarning.Visibility = Visibility.Hidden;
            }

            // The warning shows only when UseSolid is unchecked; null counts as checked here,
            // because null != false is true.
            if (UseSolid.IsChecked != false)
            {
                SolidWarning.Visibility = Visibility.Hidden;
            }
            else
            {
                SolidWarning.Visibility = Visibility.Visible;
            }

            // Neccessary due to setting controls dynamically in binding properties
            this.Refresh();
            Helper.FlushMouseMessages();
            // Ends the wait cursor set in the constructor.
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Prepare settings for internet file deletion, disables all checkboxes
        /// for not installed browsers so as the user cannot select them
        /// </summary>
        private void PrepareBrowserToDelete()
        {
            // Each flag becomes true once any installed child task matches that browser. A flag
            // still false after the loop means that checkbox gets marked and disabled.
            bool ChromeHandled = false;
            bool FirefoxHandled = false;
            bool EdgeHandled = false;
            // States are loaded from settings before the install check, so a disabled checkbox
            // still shows its stored state.
            DelEdge.IsChecked = Settings.Default.DelEdge;
            DelChrome.IsChecked = Settings.Default.DelChrome;
            DelFirefox.IsChecked = Settings.Default.DelFirefox;

            // Scans the child tasks of the internet-file deletion task. Only tasks with
            // ProgramIsInstalled set count, and matching is by substring on ProgramName, so one
            // task name can satisfy more than one of the tests.
            foreach (BaseTask task in NavigationAction.DeleteInternetFiles.Instance.EngineTask.ChildTasks)
            {
                if (task.ProgramIsInstalled && (task.ProgramName.Contains("Chrome") && !ChromeHandled))
                {
                    ChromeHandled = true;
                }

                if (task.ProgramIsInstalled && (task.ProgramName.Contains("Firefox") && !FirefoxHandled))
                {
                    FirefoxHandled = true;
                }

                // DelEdge depends on either of two substrings, so one installed task matching
                // either of them keeps that checkbox enabled.
                if (task.ProgramIsInstalled && (task.ProgramName.Contains("Internet Explorer") || task.ProgramName.Contains("Edge")))
                {
                    if (!EdgeHandled)
                    {
                        EdgeHandled = true;
                    }
                }
            }

            if (!ChromeHandled)
            {
                ChromeHandled = true;
                // Content is an object, so += turns it into a string with a space and the
                // localized not-installed suffix appended. The box is then disabled so it cannot
                // be toggled.
                DelChrome.Content += " " + QUALERIO.Pages.PageStrings.NotInstalled;
                DelChrome.IsEnabled = false;
            }

            if (!FirefoxHandled)
            {
                FirefoxHandled = true;
                DelFirefox.Content += " " + QUALERIO.Pages.PageStrings.NotInstalled;
                DelFirefox.IsEnabled = false;
            }

            if (!EdgeHandled)
            {
                EdgeHandled = true;
                DelEdge.Content += " " + QUALERIO.Pages.PageStrings.NotInstalled;
                DelEdge.IsEnabled = false;
            }
        }

        /*
         * Caller: header
         * Manually refreshs page. Necessary due to GUI behaviuor wehen manully resizing page
         */

        public void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            this.Refresh();
        }

        // For documentation see appropriate dependency properties in Page_Loaded
        private void AutoUpdate_Checked(object sender, RoutedEventArgs e)
        {
            // Each handler pair from here down to DelTempWinData writes its new state into the
            // matching Settings.Default property and calls Save at once. Every click is therefore
            // stored immediately, with no separate apply step.
            Settings.Default.StartLiveUpdateOnStart = true;
            Settings.Default.Save();
        }

        private void TrayMinimize_Checked(object sender, RoutedEventArgs e)
        {
            Settings.Default.MinimizedToTray = true;
            Settings.Default.Save();
        }

        private void AutoUpdate_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.StartLiveUpdateOnStart = false;
            Settings.Default.Save();
        }

        private void TrayMinimize_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.MinimizedToTray = false;
            Settings.Default.Save();
        }

        private void AutoClose_Checked(object sender, RoutedEventArgs e)
        {
            Settings.Default.AutomaticClose = true;
            Settings.Default.Save();
        }

        private void AutoClose_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.AutomaticClose = false;
            Settings.Default.Save();
        }

        private void AutoSave_Checked(object sender, RoutedEventArgs e)
        {
            Settings.Default.AutomaticSaveReports = true;
            Settings.Default.Save();
        }

        private void Anonymize_Checked(object sender, RoutedEventArgs e)
        {
            Settings.Default.AnonymizeReports = true;
            Settings.Default.Save();
        }


        private void AutoSave_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.AutomaticSaveReports = false;
            Settings.Default.Save();
        }

        private void Anonymize_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.AnonymizeReports = false;
            Settings.Default.Save();
        }

        private void Sign_Checked(object sender, RoutedEventArgs e)
        {
            Settings.Default.ShowLocationAndSignatureOnReports = true;
            Settings.Default.Save();
        }

        /// <summary>
        /// Writes the Max10000Files setting, the same one Page_Loaded reads into this checkbox.
        /// </summary>
        private void Max1000Files_Checked(object sender, RoutedEventArgs e)
        {
            Settings.Default.Max10000Files = true;
            Settings.Default.Save();
        }

        private void Max1000Files_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.Max10000Files = false;
            Settings.Default.Save();
        }

        private void Sign_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.ShowLocationAndSignatureOnReports = false;
            Settings.Default.Save();
        }

        private void DelBrowserdata_Checked(object sender, RoutedEventArgs e)
        {
            Settings.Default.AnalyseBrowserData = true;
            Settings.Default.Save();
        }

        private void DelBrowserdata_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.AnalyseBrowserData = false;
            Settings.Default.Save();
        }


        private void DelTempWinData_Checked(object sender, RoutedEventArgs e)
        {
            Settings.Default.AnalyseTempWinData = true;
            Settings.Default.Save();
        }

        private void DelTempWinData_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.AnalyseTempWinData = false;
            Settings.Default.Save();
        }

        // For documentation see appropriate dependency properties in Page_Loaded
        private void ScanFreeSpace_Checked(object sender, RoutedEventArgs e)
        {
            // Saves the user's choice first. Any ScanFreeSpace.IsChecked assignment from
            // Settings.Default below then writes back the value just saved, which leaves the
            // checkbox unchanged.
            Settings.Default.ScanFreeSpace = true;
            Settings.Default.Save();
            bool show = false;
            // Same three-way rule as in Page_Loaded, but each branch returns instead of setting
            // show, so show stays false throughout.
            if (!DelMFT.IsChecked != false)
            {
                if (!DelClusterTips.IsChecked != false)
                {
                    if (!DelFreeSpace.IsChecked != false)
                    {
                        // If the user checks the scan option while all three wipe options are off,
                        // it is unchecked again here. That raises Unchecked, whose handler stores
                        // false, so the saved value ends up false.
                        ScanFreeSpace.IsChecked = false;
                        ScanFreeSpace.IsEnabled = false;
                        FreeSpaceHint.Text = QUALERIO.Pages.SettingsStrings.NoFreeSpaceScanWarningAllDisabled;
                        FreeSpaceWarning.Visibility = Visibility.Visible;
                        return;
                    }
                }
            }
            if (!show && (!DelMFT.IsChecked != false || !DelClusterTips.IsChecked != false || !DelFreeSpace.IsChecked != false))
            {
                ScanFreeSpace.IsChecked = Settings.Default.ScanFreeSpace;
                ScanFreeSpace.IsEnabled = true;
                FreeSpaceHint.Text = QUALERIO.Pages.SettingsStrings.ScanFreeSpaceHint;
                FreeSpaceWarning.Visibility = Visibility.Visible;
                return;
            }
            if (!show)
            {
                ScanFreeSpace.IsChecked = Settings.Default.ScanFreeSpace;
                ScanFreeSpace.IsEnabled = true;
                FreeSpaceHint.Text = QUALERIO.Pages.SettingsStrings.ScanFreeSpaceHint;
                FreeSpaceWarning.Visibility = Visibility.Hidden;
            }
        }

        // For documentation see appropriate dependency properties in Page_Loaded
        private void ScanFreeSpace_Unchecked(object sender, RoutedEventArgs e)
        {
            // Saves false, then reapplies the shared rule. The later assignments from
            // Settings.Default write that false back, so the checkbox stays unchecked.
            Settings.Default.ScanFreeSpace = false;
            Settings.Default.Save();
            bool show = false;
            if (!DelMFT.IsChecked != false)
            {
                if (!DelClusterTips.IsChecked != false)
                {
                    if (!DelFreeSpace.IsChecked != false)
                    {
                        ScanFreeSpace.IsChecked = false;
                        ScanFreeSpace.IsEnabled = false;
                        FreeSpaceHint.Text = QUALERIO.Pages.SettingsStrings.NoFreeSpaceScanWarningAllDisabled;
                        FreeSpaceWarning.Visibility = Visibility.Visible;
                        return;
                    }
                }
            }
            // At least one wipe option is off: the scan stays enabled and the warning stays
            // visible with the general hint.
            if (!show && (!DelMFT.IsChecked != false || !DelClusterTips.IsChecked != false || !DelFreeSpace.IsChecked != false))
            {
                ScanFreeSpace.IsChecked = Settings.Default.ScanFreeSpace;
                ScanFreeSpace.IsEnabled = true;
                FreeSpaceHint.Text = QUALERIO.Pages.SettingsStrings.ScanFreeSpaceHint;
                FreeSpaceWarning.Visibility = Visibility.Visible;
                return;
            }
            if (!show)
            {
                ScanFreeSpace.IsChecked = Settings.Default.ScanFreeSpace;
                ScanFreeSpace.IsEnabled = true;
                FreeSpaceHint.Text = QUALERIO.Pages.SettingsStrings.ScanFreeSpaceHint;
                FreeSpaceWarning.Visibility = Visibility.Hidden;
            }
        }

        // For documentation see appropriate dependency properties in Page_Loaded
        private void DelChrome_Checked(object sender, RoutedEventArgs e)
        {
            // Stores the flag that PrepareBrowserToDelete reads into DelChrome on the next load.
            Settings.Default.DelChrome = true;
            Settings.Default.Save();
        }

        // For documentation see appropriate dependency properties in Page_Loaded
        private void DelChrome_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.DelChrome = false;
            Settings.Default.Save();
        }

        // For documentation see appropriate dependency properties in Page_Loaded
        private void DelFirefox_Checked(object sender, RoutedEventArgs e)
        {
            Settings.Default.DelFirefox = true;
            Settings.Default.Save();
        }

        // For documentation see appropriate dependency properties in Page_Loaded
        private void DelFirefox_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.DelFirefox = false;
            Settings.Default.Save();
        }

        // For documentation see appropriate dependency properties in Page_Loaded
        private void DelEdge_Checked(object sender, RoutedEventArgs e)
        {
            Settings.Default.DelEdge = true;
            Settings.Default.Save();
        }

        // For documentation see appropriate dependency properties in Page_Loaded
        private void DelEdge_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.DelEdge = false;
            Settings.Default.Save();
        }

        #endregion

        #region SetStandardMethod

        private void SetStandardMethod_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Expects a TMethod to be selected. The stored value is the enum member name from
            // ToString, the form Page_Loaded parses back with Enum.Parse.
            Constants.TMethod thisTMethod = (Constants.TMethod)SetStandardMethod.SelectedItem;
            Settings.Default.StandardMethod = thisTMethod.Method.ToString();
            Settings.Default.Save();
        }
        #endregion

        #region Logging

        private void Logging_Checked(object sender, RoutedEventArgs e)
        {
            // YesNo is compared with the dialog result, so only a true result counts as
            // confirmation.
            const bool YesNo = true;

            // Skipped while Page_Loaded sets the stored value; see LoggingChangedFromUser.
            if (LoggingChangedFromUser)
            {
                CustomMessageWindow CMW = new CustomMessageWindow(Strings.ActivateLogging_Message, false, true, false);

                // ShowDialog blocks until the window closes and returns a bool?. A null or false
                // result leaves both LogGui and the worker untouched.
                bool? result = CMW.ShowDialog();

                if (result != null)
                {
                    bool restartNow = (bool)result;

                    if (restartNow == YesNo)
                    {
                        if (!backgroundWorkerRestartService.IsBusy)
                        {
                            // Disables the page and shows the progress panel until
                            // RunWorkerCompleted reverses both. LogGui is written before the
                            // worker starts because DoWork reads it.
                            mainGrid.IsEnabled = false;
                            Progressparent.Visibility = Visibility.Visible;
                            SettingsClass.LogGui = (bool)Logging.IsChecked;
                            // RunWorkerAsync returns at once, so this handler ends while DoWork
                            // continues in the background.
                            backgroundWorkerRestartService.RunWorkerAsync();
                        }
                        else
                        {
                            // A restart is already running, so the checkbox is reverted instead of
                            // starting a second one.
                            Logging.IsChecked = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of Logging_Checked with the same message. LogGui takes the checkbox value, now
        /// false, and a busy worker makes the box checked again.
        /// </summary>
        private void Logging_Unchecked(object sender, RoutedEventArgs e)
        {
            const bool YesNo = true;

            if (LoggingChangedFromUser)
            {
                CustomMessageWindow CMW = new CustomMessageWindow(Strings.ActivateLogging_Message, false, true, false);

                bool? result = CMW.ShowDialog();

                if (result != null)
                {
                    bool restartNow = (bool)result;

                    if (restartNow == YesNo)
                    {
                        if (!backgroundWorkerRestartService.IsBusy)
                        {
                            mainGrid.IsEnabled = false;
                            Progressparent.Visibility = Visibility.Visible;
                            SettingsClass.LogGui = (bool)Logging.IsChecked;
                            backgroundWorkerRestartService.RunWorkerAsync();
                        }
                        else
                        {
                            Logging.IsChecked = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread. It picks a program name from the entry executable's file name,
        /// passes the new logging state to ServiceInterface, opens or closes two engine logs, then
        /// starts a helper executable with a restart argument and waits for it to exit. Any
        /// exception thrown here arrives in RunWorkerCompleted as e.Error.
        /// </summary>
        private void backgroundWorkerRestartService_DoWork(object sender, DoWorkEventArgs e)
        {
            //Dies ist nur notwendig, weil der QUALERIO-Daemon den logging button per registry abfragt
            string assemblyFile = Assembly.GetEntryAssembly().Location;
            // Set by a case-insensitive suffix match on the entry assembly path. The four suffixes
            // differ, so at most one branch assigns; with no match, the initial value is passed
            // on.
            string ProgramName = "";

            if (assemblyFile.ToUpper().EndsWith("MIVETRO.EXE"))
            {
                ProgramName = "MIVETRO";
            }
            if (assemblyFile.ToUpper().EndsWith("QUALERIO.EXE"))
            {
                ProgramName = "QUALERIO";
            }
            if (assemblyFile.ToUpper().EndsWith("ELVOLIX.EXE"))
            {
                ProgramName = "ELVOLIX";
            }
            if (assemblyFile.ToUpper().EndsWith("WELTEMEX.EXE"))
            {
                ProgramName = "WELTEMEX";
            }

            // Reads SettingsClass.LogGui, which the UI handler set before starting the worker.
            ServiceInterface.SetLogging(SettingsClass.LogGui, SettingsClass.LogDirectory, ProgramName);
            // The log calls follow the new state: true initializes both logs, false deinitializes
            // both.
            if (SettingsClass.LogGui)
            {
                ServiceInterface.InitDiskImageBaseLog();
                ServiceInterface.InitQUALERIOEngineLog();
            }
            else
            {
                ServiceInterface.DeInitDiskImageBaseLog();
                ServiceInterface.DeInitQUALERIOEngineLog();
            }

            // The helper's file name comes from resources and is looked up in the directory of the
            // executing assembly. Its argument is /RESTART followed by MainWindow.ProductName.
            string oosea = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Properties.Resources.OOSEAExecutableName);
            string arg = "/RESTART " + MainWindow.ProductName;

            // UseShellExecute true launches through the shell. The using declaration disposes the
            // Process object when the method ends, after WaitForExit returns.
            using var p = new Process
            {
                StartInfo =
                {
                    FileName = oosea,
                    UseShellExecute = true,
                    Arguments = arg
                }
            };
            // Start throws if the helper cannot be launched. That exception ends DoWork and
            // arrives as e.Error.
            p.Start();
            // Blocks the worker thread, not the UI thread, until the helper ends, so
            // RunWorkerCompleted fires only after the helper has finished.
            p.WaitForExit();
        }

        private void backgroundWorkerRestartService_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The UI reset is queued at Render priority rather than run inline, and the error
            // handling below runs right after queuing it.
            Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Render, new Action(
                    () =>
                    {
                        // Undoes the disabled grid and the visible progress panel set by the
                        // logging handlers before the worker started.
                        Progressparent.Visibility = Visibility.Hidden;
                        mainGrid.IsEnabled = true;
                    }));
            // A failure anywhere in DoWork, including the process start, is logged and then shown
            // with the message of the innermost exception.
            if (e.Error != null)
            {
                FunctionCore.Helper.LogException(e.Error);
                new CustomMessageWindow(QUALERIO.Pages.PageStrings.RunFailed + " " + e.Error.GetBaseException().Message).ShowDialog();
            }
        }

        #endregion

        #region SetUnlockDrive

        private void SetUnlockDrive_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores the Name of the selected item. If none is selected, the previous value is
            // kept, but Save is still called.
            foreach (ComboBoxItem comboBoxItem in SetUnlockDrive.Items)
            {
                if (comboBoxItem.IsSelected)
                {
                    Settings.Default.CbLockVolume = comboBoxItem.Name;
                }
            }
            Settings.Default.Save();
        }

        #endregion

        #region DelFreeSpace

        /// <summary>
        /// Unlike the other wipe handlers, this one gives the task parameter the administrator
        /// status rather than true. For non-administrators, free-space wiping therefore stays off
        /// in FreeSpaceWipingTask.Parameter even though the setting saves true.
        /// </summary>
        private void DelFreeSpace_Checked(object sender, RoutedEventArgs e)
        {
            Settings.Default.EraseFreeSpace = true;
            Settings.Default.Save();
            FreeSpaceWipingTask.Parameter.EraseFreeSpace = FunctionCore.Helper.UserIsAdministrator;

            // Re-evaluates the scan option from the current state of the three checkboxes, using
            // the rule traced in Page_Loaded.
            bool show = false;
            if (!DelMFT.IsChecked != false)
            {
                if (!DelClusterTips.IsChecked != false)
                {
                    if (!DelFreeSpace.IsChecked != false)
                    {
                        ScanFreeSpace.IsChecked = false;
                        ScanFreeSpace.IsEnabled = false;
                        FreeSpaceHint.Text = QUALERIO.Pages.SettingsStrings.NoFreeSpaceScanWarningAllDisabled;
                        FreeSpaceWarning.Visibility = Visibility.Visible;
                        return;
                    }
                }
            }
            if (!show && (!DelMFT.IsChecked != false || !DelClusterTips.IsChecked != false || !DelFreeSpace.IsChecked != false))
            {
                ScanFreeSpace.IsChecked = Settings.Default.ScanFreeSpace;
                ScanFreeSpace.IsEnabled = true;
                FreeSpaceHint.Text = QUALERIO.Pages.SettingsStrings.ScanFreeSpaceHint;
                FreeSpaceWarning.Visibility = Visibility.Visible;
                return;
            }
            if (!show)
            {
                ScanFreeSpace.IsChecked = Settings.Default.ScanFreeSpace;
                ScanFreeSpace.IsEnabled = true;
                FreeSpaceHint.Text = QUALERIO.Pages.SettingsStrings.ScanFreeSpaceHint;
                FreeSpaceWarning.Visibility = Visibility.Hidden;
            }
        }

        private void DelFreeSpace_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.EraseFreeSpace = false;
            Settings.Default.Save();
            // The setting, its saved value and the task parameter all become false.
            FreeSpaceWipingTask.Parameter.EraseFreeSpace = false;

            bool show = false;
            if (!DelMFT.IsChecked != false)
            {
                if (!DelClusterTips.IsChecked != false)
                {
                    if (!DelFreeSpace.IsChecked != false)
                    {
                        // Reached when this uncheck leaves all three options off. Forcing the scan
                        // box unchecked raises ScanFreeSpace_Unchecked, which saves ScanFreeSpace
                        // as false, so checking a wipe option later shows the scan box unchecked.
                        ScanFreeSpace.IsChecked = false;
                        ScanFreeSpace.IsEnabled = false;
                        FreeSpaceHint.Text = QUALERIO.Pages.SettingsStrings.NoFreeSpaceScanWarningAllDisabled;
                        FreeSpaceWarning.Visibility = Visibility.Visible;
                        return;
                    }
                }
            }
            if (!show && (!DelMFT.IsChecked != false || !DelClusterTips.IsChecked != false || !DelFreeSpace.IsChecked != false))
            {
                ScanFreeSpace.IsChecked = Settings.Default.ScanFreeSpace;
                ScanFreeSpace.IsEnabled = true;
                FreeSpaceHint.Text = QUALERIO.Pages.SettingsStrings.ScanFreeSpaceHint;
                FreeSpaceWarning.Visibility = Visibility.Visible;
                return;
            }
            if (!show)
            {
                ScanFreeSpace.IsChecked = Settings.Default.ScanFreeSpace;
                ScanFreeSpace.IsEnabled = true;
                FreeSpaceHint.Text = QUALERIO.Pages.SettingsStrings.ScanFreeSpaceHint;
                FreeSpaceWarning.Visibility = Visibility.Hidden;
            }
        }

        #endregion

        #region DelClusterTips

        private void DelClusterTips_Checked(object sender, RoutedEventArgs e)
        {
            Settings.Default.EraseClusterTips = true;
            Settings.Default.Save();
            // Settings and the static task parameter are updated together, so
            // FreeSpaceWipingTask.Parameter matches the checkbox without waiting for a reload.
            FreeSpaceWipingTask.Parameter.EraseClusterTips = true;

            bool show = false;
            if (!DelMFT.IsChecked != false)
            {
                if (!DelClusterTips.IsChecked != false)
                {
                    if (!DelFreeSpace.IsChecked != false)
                    {
                        ScanFreeSpace.IsChecked = false;
                        ScanFreeSpace.IsEnabled = false;
                        FreeSpaceHint.Text = QUALERIO.Pages.SettingsStrings.NoFreeSpaceScanWarningAllDisabled;
                        FreeSpaceWarning.Visibility = Visibility.Visible;
                        return;
                    }
                }
            }
            if (!show && (!DelMFT.IsChecked != false || !DelClusterTips.IsChecked != false || !DelFreeSpace.IsChecked != false))
            {
                ScanFreeSpace.IsChecked = Settings.Default.ScanFreeSpace;
                ScanFreeSpace.IsEnabled = true;
                FreeSpaceHint.Text = QUALERIO.Pages.SettingsStrings.ScanFreeSpaceHint;
                FreeSpaceWarning.Visibility = Visibility.Visible;
                return;
            }
            if (!show)
            {
                ScanFreeSpace.IsChecked = Settings.Default.ScanFreeSpace;
                ScanFreeSpace.IsEnabled = true;
                FreeSpaceHint.Text = QUALERIO.Pages.SettingsStrings.ScanFreeSpaceHint;
                FreeSpaceWarning.Visibility = Visibility.Hidden;
            }
        }

        private void DelClusterTips_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.EraseClusterTips = false;
            Settings.Default.Save();
            // Clearing this option can leave all three off, which then disables the scan option
            // below.
            FreeSpaceWipingTask.Parameter.EraseClusterTips = false;
            bool show = false;
            if (!DelMFT.IsChecked != false)
            {
                if (!DelClusterTips.IsChecked != false)
                {
                    if (!DelFreeSpace.IsChecked != false)
                    {
                        ScanFreeSpace.IsChecked = false;
                        ScanFreeSpace.IsEnabled = false;
                        FreeSpaceHint.Text = QUALERIO.Pages.SettingsStrings.NoFreeSpaceScanWarningAllDisabled;
                        FreeSpaceWarning.Visibility = Visibility.Visible;
                        return;
                    }
                }
            }
            if (!show && (!DelMFT.IsChecked != false || !DelClusterTips.IsChecked != false || !DelFreeSpace.IsChecked != false))
            {
                ScanFreeSpace.IsChecked = Settings.Default.ScanFreeSpace;
                ScanFreeSpace.IsEnabled = true;
                FreeSpaceHint.Text = QUALERIO.Pages.SettingsStrings.ScanFreeSpaceHint;
                FreeSpaceWarning.Visibility = Visibility.Visible;
                return;
            }
            if (!show)
            {
                ScanFreeSpace.IsChecked = Settings.Default.ScanFreeSpace;
                ScanFreeSpace.IsEnabled = true;
                FreeSpaceHint.Text = QUALERIO.Pages.SettingsStrings.ScanFreeSpaceHint;
                FreeSpaceWarning.Visibility = Visibility.Hidden;
            }
        }

        #endregion

        #region DelMFT

        private void DelMFT_Checked(object sender, RoutedEventArgs e)
        {
            Settings.Default.EraseMFT = true;
            Settings.Default.Save();
            // The setting is named EraseMFT and the task parameter EraseMFTRecords; both get the
            // same value here.
            FreeSpaceWipingTask.Parameter.EraseMFTRecords = true;

            bool show = false;
            if (!DelMFT.IsChecked != false)
            {
                if (!DelClusterTips.IsChecked != false)
                {
                    if (!DelFreeSpace.IsChecked != false)
                    {
                        ScanFreeSpace.IsChecked = false;
                        ScanFreeSpace.IsEnabled = false;
                        FreeSpaceHint.Text = QUALERIO.Pages.SettingsStrings.NoFreeSpaceScanWarningAllDisabled;
                        FreeSpaceWarning.Visibility = Visibility.Visible;
                        return;
                    }
                }
            }
            if (!show && (!DelMFT.IsChecked != false || !DelClusterTips.IsChecked != false || !DelFreeSpace.IsChecked != false))
            {
                ScanFreeSpace.IsChecked = Settings.Default.ScanFreeSpace;
                ScanFreeSpace.IsEnabled = true;
                FreeSpaceHint.Text = QUALERIO.Pages.SettingsStrings.ScanFreeSpaceHint;
                FreeSpaceWarning.Visibility = Visibility.Visible;
                return;
            }
            if (!show)
            {
                ScanFreeSpace.IsChecked = Settings.Default.ScanFreeSpace;
                ScanFreeSpace.IsEnabled = true;
                FreeSpaceHint.Text = QUALERIO.Pages.SettingsStrings.ScanFreeSpaceHint;
                FreeSpaceWarning.Visibility = Visibility.Hidden;
            }
        }

        private void DelMFT_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.EraseMFT = false;
            Settings.Default.Save();
            // Cleared in the settings and in the task parameter at once; the shared rule below
            // then updates the scan option.
            FreeSpaceWipingTask.Parameter.EraseMFTRecords = false;

            bool show = false;
            if (!DelMFT.IsChecked != false)
            {
                if (!DelClusterTips.IsChecked != false)
                {
                    if (!DelFreeSpace.IsChecked != false)
                    {
                        ScanFreeSpace.IsChecked = false;
                        ScanFreeSpace.IsEnabled = false;
                        FreeSpaceHint.Text = QUALERIO.Pages.SettingsStrings.NoFreeSpaceScanWarningAllDisabled;
                        FreeSpaceWarning.Visibility = Visibility.Visible;
                        return;
                    }
                }
            }
            if (!show && (!DelMFT.IsChecked != false || !DelClusterTips.IsChecked != false || !DelFreeSpace.IsChecked != false))
            {
                ScanFreeSpace.IsChecked = Settings.Default.ScanFreeSpace;
                ScanFreeSpace.IsEnabled = true;
                FreeSpaceHint.Text = QUALERIO.Pages.SettingsStrings.ScanFreeSpaceHint;
                FreeSpaceWarning.Visibility = Visibility.Visible;
                return;
            }
            if (!show)
            {
                ScanFreeSpace.IsChecked = Settings.Default.ScanFreeSpace;
                ScanFreeSpace.IsEnabled = true;
                FreeSpaceHint.Text = QUALERIO.Pages.SettingsStrings.ScanFreeSpaceHint;
                FreeSpaceWarning.Visibility = Visibility.Hidden;
            }
        }

        #endregion

        #region UseSolid

        /// <summary>
        /// SolidWarning visibility is always the inverse of this checkbox, matching the choice made
        /// in Page_Loaded.
        /// </summary>
        private void UseSolid_Checked(object sender, RoutedEventArgs e)
        {
            SolidWarning.Visibility = Visibility.Hidden;
            Settings.Default.UseSolid = true;
            Settings.Default.Save();
        }

        private void UseSolid_Unchecked(object sender, RoutedEventArgs e)
        {
            SolidWarning.Visibility = Visibility.Visible;
            Settings.Default.UseSolid = false;
            Settings.Default.Save();
        }

        #endregion

        #region ButtonClick

        /// <summary>
        /// Shows the standard groups and hides the pro ones. Every element here is set to the
        /// opposite of its value in ProSettings_Click, so the two handlers swap the views
        /// completely.
        /// </summary>
        private void StandardSettings_Click(object sender, RoutedEventArgs e)
        {
            GeneralSettings.Visibility = Visibility.Visible;
            ReportSettings.Visibility = Visibility.Visible;
            AnalysisSettings.Visibility = Visibility.Visible;
            StandardSettings.Visibility = Visibility.Visible;
            FreeSpaceSettings.Visibility = Visibility.Collapsed;
            SolidSettings.Visibility = Visibility.Collapsed;

            StandardSettingsBtn.Visibility = Visibility.Collapsed;
            StandardSettingsTab.Visibility = Visibility.Visible;
            StandardSettingsBorder.Visibility = Visibility.Visible;
            SettingsBorder1.Visibility = Visibility.Visible;

            ProSettingsBtn.Visibility = Visibility.Visible;
            ProSettingsTab.Visibility = Visibility.Collapsed;
            ProSettingsBorder.Visibility = Visibility.Collapsed;
            SettingsBorder2.Visibility = Visibility.Collapsed;

            DescTB.Visibility = Visibility.Visible;
            ProDescTB.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Switches to the pro view. It leaves StandardSettingsBtn visible so the user can switch
        /// back, unlike the pro-only layout in Page_Loaded.
        /// </summary>
        private void ProSettings_Click(object sender, RoutedEventArgs e)
        {
            GeneralSettings.Visibility = Visibility.Collapsed;
            ReportSettings.Visibility = Visibility.Collapsed;
            AnalysisSettings.Visibility = Visibility.Collapsed;
            StandardSettings.Visibility = Visibility.Collapsed;
            FreeSpaceSettings.Visibility = Visibility.Visible;
            SolidSettings.Visibility = Visibility.Visible;

            StandardSettingsBtn.Visibility = Visibility.Visible;
            StandardSettingsTab.Visibility = Visibility.Collapsed;
            StandardSettingsBorder.Visibility = Visibility.Collapsed;
            SettingsBorder1.Visibility = Visibility.Collapsed;

            ProSettingsBtn.Visibility = Visibility.Collapsed;
            ProSettingsTab.Visibility = Visibility.Visible;
            ProSettingsBorder.Visibility = Visibility.Visible;
            SettingsBorder2.Visibility = Visibility.Visible;

            DescTB.Visibility = Visibility.Collapsed;
            ProDescTB.Visibility = Visibility.Visible;
        }

        #endregion

    }
}
