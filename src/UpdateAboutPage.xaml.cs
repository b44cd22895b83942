/*
 * Shows the registration state and the current file version when the page loads. Unless
 * FunctionCore.Helper.AmIBlueCon or AmIPE returns true, it also starts an update check in the
 * background. The check runs on a BackgroundWorker that writes its outcome into static fields, and
 * the completed handler then calls setTB on the UI thread to pick the status text and button
 * caption from those fields. The buttons re-run the registration check, launch an external
 * executable with an /ABOUT argument, or run a second update call directly. A wait cursor set in
 * the constructor stays until Page_Loaded sets the arrow back.
 */
using FunctionCore;
using QUALERIO;
using QUALERIO.Controls;
using QUALERIO.Function;
using QUALERIO.Pages;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace QUALERIO
{
    public partial class UpdateAboutPage : Page
    {
        /// <summary>
        /// StartMELREVOThread writes these on the worker thread and setTB reads them after the
        /// worker completes. Because they are static, every instance of this page shares them and
        /// they keep the last check's result.
        /// </summary>
        public static bool updateAvailable;
        public static bool upgradeAvailable;
        public static bool bothAvailable;
        /// <summary>
        /// False means the check call itself failed, and setTB then shows an error and ignores the
        /// three availability flags.
        /// </summary>
        public static bool success;

        /// <summary>
        /// Always returns 13, and the setter discards any value assigned.
        /// </summary>
        public static int HelpTopicId
        {
            get { return 13; }
            set { }
        }

        public UpdateAboutPage()
        {
            // The override cursor is application-wide and stays in place until Page_Loaded sets
            // the arrow back after showing the version.
            Mouse.OverrideCursor = Cursors.Wait;
            InitializeComponent();
        }

        void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // An ArgumentOutOfRangeException from the panel, title or button setup is swallowed so
            // that the registration and version display below still run.
            try
            {
                QUALERIO.Helper.ShowTopPanel();
                Helper.SetTitleTB(PageStrings.Update_Info);
                QUALERIO.Helper.LoadPageButtons();
            }
            catch (ArgumentOutOfRangeException) { }
            //Registrierung
            if (Constants.RegistrationData.pbIsTrial)
            {
                // Trial case: shows the register button and builds the text by concatenation, for
                // example TrialVersion + 12 + " " + DaysLeft when 12 days are left.
                RegisterNowButton.Visibility = Visibility.Visible;
                RegisteredTB.Text =
                    QUALERIO.Pages.PageStrings.TrialVersion + Constants.RegistrationData.lbTrialDaysLeft + " " +
                    QUALERIO.Pages.PageStrings.DaysLeft;
            }
            else if (Constants.RegistrationData.pbCanContinue)
            {
                // Licensed case: only the info button is shown, and the product name is inserted
                // into the Registered format string.
                ShowInfoButton.Visibility = Visibility.Visible;
                RegisteredTB.Text = string.Format(QUALERIO.Pages.PageStrings.Registered, MainWindow.ProductName);
            }
            else
            {
                // Neither trial nor licensed: asks whether to restart. The left button has empty
                // text and result, and NoRestart is the default result.
                ThreeButtonMessageBox tb = new ThreeButtonMessageBox(new MessageChannel.QuestionParameter()
                {
                    Caption = Strings.ExecutionAbortQuestionCaption,
                    MessageText = QUALERIO.Pages.PageStrings.NoLicenseWarning,
                    ButtonRightText = QUALERIO.Pages.PageStrings.NoRestart,
                    ButtonRightResult = QUALERIO.Pages.PageStrings.NoRestart,
                    ButtonMiddleText = QUALERIO.Pages.PageStrings.RestartNow,
                    ButtonMiddleResult = QUALERIO.Pages.PageStrings.RestartNow,
                    ButtonLeftText = "",
                    ButtonLeftResult = "",
                    MessageIcon = QUALERIO.Function.MessageChannel.EIcon.Information,
                    DefaultDialogResult = QUALERIO.Pages.PageStrings.NoRestart
                });
                tb.ShowDialog();
                // The dialog reports the chosen button through the static
                // MessageChannel.PressedButtonResult, not through the return value of ShowDialog.
                string Result = MessageChannel.PressedButtonResult;
                if (Result == QUALERIO.Pages.PageStrings.RestartNow)
                {
                    // Starts a new process from the application's assembly location before
                    // shutting this one down, so a fresh instance runs afterwards.
                    Process.Start(Application.ResourceAssembly.Location);
                    Application.Current.Shutdown();
                }
                else if (Result == QUALERIO.Pages.PageStrings.NoRestart)
                {
                    // Every answer other than restart, including the default NoRestart, closes the
                    // main window.
                    MainWindow.main.Close();
                }
                else
                {
                    MainWindow.main.Close();
                }
            }

            //Versionsnummer
            Version version = new Version(Constants.AssemblyFileVersion);
            CurrentVersionTB.Text = "Version " + version.ToString();

            Helper.FlushMouseMessages();
            // Replaces the wait cursor set in the constructor, after pending mouse messages have
            // been flushed.
            Mouse.OverrideCursor = Cursors.Arrow;

            if (!FunctionCore.Helper.AmIBlueCon() && !FunctionCore.Helper.AmIPE())
            {
                // The worker runs StartMELREVOThread off the UI thread, and its completed handler
                // runs back on the thread that started it, where setTB can touch the controls.
                BackgroundWorker backgroundWorker = new BackgroundWorker();
                backgroundWorker.WorkerReportsProgress = true;
                backgroundWorker.DoWork += StartMELREVOThread;
                if (!backgroundWorker.IsBusy)
                {
                    backgroundWorker.RunWorkerAsync();
                }
                backgroundWorker.RunWorkerCompleted += MELREVOThreadCompleted;
            }
            else
            {
                // In these two environments no update check runs, so the status text and the
                // update button are hidden.
                UpdatesAvailableTB.Visibility = Visibility.Collapsed;
                CheckForUpdatesButton.Visibility = Visibility.Collapsed;
                CheckForUpdatesButton.Refresh();
                UpdatesAvailableTB.Refresh();
            }
        }

        /// <summary>
        /// Runs on the worker thread and only fills the static fields and logs them, leaving every
        /// control update to setTB.
        /// </summary>
        public static void StartMELREVOThread(object sender, DoWorkEventArgs e)
        {
            ServiceInterface.WriteToLog("starte Prüfung nach Updates in Backgroundworker");
            success = ManagedMethods.CheckForUpdates(1, true, out updateAvailable, out upgradeAvailable, out bothAvailable);
            ServiceInterface.WriteToLog($"Prüfung nach Updates ergab {updateAvailable} für updateAvilable und {upgradeAvailable} für upgradeAvailable");
        }

        public void MELREVOThreadCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ServiceInterface.WriteToLog("beende Prüfung nach Updates in Backgroundworker");
            setTB();

        }

        /// <summary>
        /// Branches are tested in order and the first match wins, so with updateAvailable true the
        /// update message is shown whatever the other two flags hold. Example: update=false,
        /// upgrade=true, both=true skips the no-update branch and matches the upgrade-only branch.
        /// The both branch is reached only for update=false, upgrade=false, both=true. With success
        /// true, every combination reaches exactly one branch.
        /// </summary>
        public void setTB()
        {
            if (!success)
            {
                // A failed check shows a modal error and leaves the status text and the button as
                // they were.
                ErrorForm ef = new ErrorForm(QUALERIO.Strings.UpdateFailed);
                ef.ShowDialog();
            }
            else if (success && updateAvailable)
            {
                UpdatesAvailableTB.Text = PageStrings.UpdateAvailable;
                CheckForUpdatesButton.Visibility = Visibility.Visible;
                CheckForUpdatesButton.Refresh();
                UpdatesAvailableTB.Refresh();
            }
            else if (success && (!updateAvailable && !upgradeAvailable && !bothAvailable))
            {
                // SetCurrentValue sets Text without replacing any binding on the property, unlike
                // the plain assignments in the other branches.
                UpdatesAvailableTB.SetCurrentValue(TextBlock.TextProperty, PageStrings.NoUpdateAvailable);
                CheckForUpdatesButton.Visibility = Visibility.Collapsed;
                CheckForUpdatesButton.Refresh();
                UpdatesAvailableTB.Refresh();
            }
            else if (success && (!updateAvailable && upgradeAvailable))
            {
                UpdatesAvailableTB.Text = PageStrings.NoUpdateAvailableButUpgrade;
                // One button serves for update, upgrade and choosing between them, and only the
                // upgrade and both branches change its caption.
                CheckForUpdatesButton.Content = PageStrings.DoUpgrade;
                CheckForUpdatesButton.Visibility = Visibility.Visible;
                CheckForUpdatesButton.Refresh();
                UpdatesAvailableTB.Refresh();
            }
            else if (success && bothAvailable)
            {
                UpdatesAvailableTB.Text = PageStrings.UpdateAndUpgradeAvailable;
                CheckForUpdatesButton.Content = PageStrings.ChooseUpdateOrUpgrade;
                CheckForUpdatesButton.Visibility = Visibility.Visible;
                CheckForUpdatesButton.Refresh();
                UpdatesAvailableTB.Refresh();
            }
        }

        /// <summary>
        /// Re-runs the registration check and then repeats the registration display from
        /// Page_Loaded. It also hides the register button once licensed and shows the info button
        /// only when AmIBlueCon returns false.
        /// </summary>
        private void RegisterNow_Click(object sender, RoutedEventArgs e)
        {
            ServiceInterface.WriteToLog("starte regwizard da registernow clicked");
            ProgramInitAndShutdown.CheckRegistration();
            //Registrierung
            if (Constants.RegistrationData.pbIsTrial)
            {
                RegisterNowButton.Visibility = Visibility.Visible;
                RegisteredTB.Text =
                    QUALERIO.Pages.PageStrings.TrialVersion + Constants.RegistrationData.lbTrialDaysLeft + " " +
                    QUALERIO.Pages.PageStrings.DaysLeft;
            }
            else if (Constants.RegistrationData.pbCanContinue)
            {
                if (!FunctionCore.Helper.AmIBlueCon())
                {
                    ShowInfoButton.Visibility = Visibility.Visible;
                }
                RegisterNowButton.Visibility = Visibility.Collapsed;
                RegisteredTB.Text = string.Format(QUALERIO.Pages.PageStrings.Registered, MainWindow.ProductName);
            }
            else
            {
                ThreeButtonMessageBox tb = new ThreeButtonMessageBox(new MessageChannel.QuestionParameter()
                {
                    Caption = Strings.ExecutionAbortQuestionCaption,
                    MessageText = QUALERIO.Pages.PageStrings.NoLicenseWarning,
                    ButtonRightText = QUALERIO.Pages.PageStrings.NoRestart,
                    ButtonRightResult = QUALERIO.Pages.PageStrings.NoRestart,
                    ButtonMiddleText = QUALERIO.Pages.PageStrings.RestartNow,
                    ButtonMiddleResult = QUALERIO.Pages.PageStrings.RestartNow,
                    ButtonLeftText = "",
                    ButtonLeftResult = "",
                    MessageIcon = QUALERIO.Function.MessageChannel.EIcon.Information,
                    DefaultDialogResult = QUALERIO.Pages.PageStrings.NoRestart
                });
                tb.ShowDialog();
                string Result = MessageChannel.PressedButtonResult;
                if (Result == QUALERIO.Pages.PageStrings.RestartNow)
                {
                    Process.Start(Application.ResourceAssembly.Location);
                    Application.Current.Shutdown();
                    // Returns right after requesting shutdown so nothing else runs in this
                    // handler.
                    return;
                }
                else if (Result == QUALERIO.Pages.PageStrings.NoRestart)
                {
                    MainWindow.main.Close();
                }
                else
                {
                    MainWindow.main.Close();
                }
            }
        }


        public void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            this.Refresh();
        }

        private void ShowInfoButton_Click(object sender, RoutedEventArgs e)
        {
            // hole OKOPath
            ServiceInterface.WriteToLog("showabout");
            try
            {
                // The executable is looked for next to the executing assembly, under the file name
                // stored in the resources.
                string OKOPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), QUALERIO.Properties.Resources.OOSEAExecutableName);
                string Parameter = "/ABOUT " + MainWindow.ProductName;

                using System.Diagnostics.Process p = new System.Diagnostics.Process()
                {
                    StartInfo = {
                            FileName = OKOPath,
                            UseShellExecute = true,
                            Arguments = Parameter
                        }
                };
                p.Start();
                // WaitForExit blocks the UI thread until the launched process ends. Exit code 1 is
                // logged as aborted and any other code as success.
                p.WaitForExit();

                if (p.ExitCode == 1)
                {
                    ServiceInterface.WriteToLog("About was aborted.");
                }
                else
                {
                    ServiceInterface.WriteToLog("About ends successfully.");
                }
            }
            catch (Exception ex)
            {
                // Any exception from building the path, starting the process or waiting for it is
                // logged with its details here and does not propagate.
                ServiceInterface.WriteToLog("User try to start with UAC and no Administration rights.");
                FunctionCore.Helper.LogException(ex);
            }
        }

        private void CheckForUpdatesButton_Click(object sender, RoutedEventArgs e)
        {
            ServiceInterface.WriteToLog("starte MELREVO");
            bool update, upgrade, both;
            // Runs synchronously on the UI thread with arguments different from the background
            // check. The out results are not used, and only a false return shows the error form.
            if(!ManagedMethods.CheckForUpdates(0, false, out update, out upgrade, out both))
            {
                ErrorForm ef = new ErrorForm(QUALERIO.Strings.UpdateFailed);
                ef.ShowDialog();
            }
        }
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Opens the link target with Process.Start and marks the event handled so the hosting
            // navigation does not also follow the link.
            System.Diagnostics.Process.Start(e.Uri.ToString());
            e.Handled = true;
        }

        private void Hyperlink_MouseEnter(object sender, MouseEventArgs e)
        {
            // OverrideCursor is application-wide, and MouseLeave sets the arrow rather than
            // restoring whatever cursor was active before.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void Hyperlink_MouseLeave(object sender, MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }
    }
}
