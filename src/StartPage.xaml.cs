/*
 * Builds the start page: a menu whose buttons each lead to one cleanup, analysis, settings, report
 * or update page. When the page loads, it resets a warning flag on the main window and clears the
 * frame's back history, so that every flow begins from this page. It also disables buttons
 * depending on what FunctionCore.Helper.AmIPE and AmIBlueCon report. Before navigating, each
 * button handler clears the shared TasksToExecute list. The drive and free-space handlers first
 * pass a chain of gates: trial licence, then a licence that cannot continue, then administrator
 * rights.
 */
using FunctionCore;
using QUALERIO.Controls;
using QUALERIO.Function;
using QUALERIO.Function.Properties;
using QUALERIO.Pages;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QUALERIO
{
    public partial class StartPage : Page
    {
        #region Construction

        public StartPage()
        {
            // The wait cursor covers XAML initialisation and is put back to the arrow once
            // InitializeComponent returns.
            Mouse.OverrideCursor = Cursors.Wait;
            this.InitializeComponent();
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        #endregion

        #region Constants

        /// <summary>
        /// Reading this property always gives 1, and assignments have no effect.
        /// </summary>
        public static int HelpTopicId
        {
            get
            {
                return 1;
            }
            set
            {
            }
        }

        #endregion

        #region Event Methods

        /// <summary>
        /// Runs each time the page loads, including when the user comes back to it, so the flag
        /// reset and history clearing happen on every return.
        /// </summary>
        private void start_Loaded(object sender, RoutedEventArgs e)
        {
            MainWindow.main.WarningAlreadyShown = false;

            Helper.LoadPageButtons();

            // The start page becomes the root of the history, so Back cannot reach a page from an
            // earlier flow.
            StartPage.clearHistory();

            // The two checks are independent, so both can apply. DelDrivesButton is not disabled
            // in either case.
            if (FunctionCore.Helper.AmIPE())
            {
                this.AnalysisButton.IsEnabled = false;
                this.DelBrowserDataButton.IsEnabled = false;
                this.DelWinProgDataButton.IsEnabled = false;
                this.DelFreeSpaceButton.IsEnabled = false;
                this.DelFilesButton.IsEnabled = false;
                this.SettingsButton.IsEnabled = false;
                this.ReportButton.IsEnabled = false;
                this.UpdateAboutButton.IsEnabled = false;
            }

            if (FunctionCore.Helper.AmIBlueCon())
            {
                this.DelBrowserDataButton.IsEnabled = false;
                this.DelWinProgDataButton.IsEnabled = false;
                this.DelFilesButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Removes back entries one at a time until CanGoBack is false. If the history is already
        /// empty, it does nothing.
        /// </summary>
        public static void clearHistory()
        {
            while (MainWindow.main._mainFrame.NavigationService.CanGoBack)
                MainWindow.main._mainFrame.NavigationService.RemoveBackEntry();
        }

        #endregion

        #region Button Action

        /// <summary>
        /// Requires at least one of the three analysis settings. For example, if
        /// AnalyseBrowserData, AnalyseTempWinData and ScanFreeSpace are all false, a non-modal
        /// notice is shown and no navigation happens.
        /// </summary>
        private void AnalysisButton_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            // Wait until all instances are created
            do { }
            while (App.creatingInstances);

            // This line is reached only after App.creatingInstances has turned false, because the
            // loop above spins on the UI thread until then.
            Mouse.OverrideCursor = Cursors.Arrow;

            if (!Settings.Default.AnalyseBrowserData && !Settings.Default.AnalyseTempWinData && !Settings.Default.ScanFreeSpace)
            {
                CustomMessageWindow msgWindow_Nothing = new CustomMessageWindow(string.Format(PageStrings.NothingSelected, SettingsStrings.AnalysisSettings), false, false, false);

                msgWindow_Nothing.Show();

                return;
            }

            ServiceInterface.WriteToLog("Go to Analyze");

            // Clearing here means the next page starts with an empty task list.
            TasksToExecute.Clear();

            this.NavigationService.Navigate(new ScanPage());
        }

        /// <summary>
        /// Unlike the analysis, browser, program-data and settings handlers, this one does not wait
        /// for App.creatingInstances before navigating.
        /// </summary>
        private void DelFilesButton_Click(object sender, RoutedEventArgs e)
        {
            ServiceInterface.WriteToLog("Go to DelFiles");

            TasksToExecute.Clear();

            this.NavigationService.Navigate(new DelFilesPage());
        }

        /// <summary>
        /// Waits for App.creatingInstances to become false before building the browser-data page.
        /// </summary>
        private void DelBrowserDataButton_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            // Wait until all instances are created
            do { }
            while (App.creatingInstances);

            Mouse.OverrideCursor = Cursors.Arrow;

            ServiceInterface.WriteToLog("Go to DelBrowserData");

            TasksToExecute.Clear();

            this.NavigationService.Navigate(new DelBrowserDataPage());
        }

        /// <summary>
        /// Same waiting pattern as the browser-data handler, but it leads to the Windows
        /// program-data page.
        /// </summary>
        private void DelWinProgDataButton_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            // Wait until all instances are created
            do { }
            while (App.creatingInstances);

            Mouse.OverrideCursor = Cursors.Arrow;

            ServiceInterface.WriteToLog("Go to DelWinProgData");

            TasksToExecute.Clear();

            this.NavigationService.Navigate(new DelWinProgDataPage());
        }

        /// <summary>
        /// The gates are checked in order: trial, licence cannot continue, not administrator, then
        /// navigation. Only the last branch also resets TotalErase.
        /// </summary>
        private void DelDrivesButton_Click(object sender, RoutedEventArgs e)
        {
            if (Constants.RegistrationData.pbIsTrial)
            {
                CustomMessageWindow msgWindow_TrialNoWin = new CustomMessageWindow(PageStrings.NoTrialWarning, true, false, false);

                // A modal dialog is used here because its DialogResult decides what happens next.
                msgWindow_TrialNoWin.ShowDialog();

                // HasValue is true only if the dialog closed with a result set. In that case the
                // registration is checked again and stored in Constants.RegistrationData.
                if (msgWindow_TrialNoWin.DialogResult.HasValue)
                {
                    Constants.RegistrationData = ManagedMethods.CheckForRegistration(true, false, MainWindow.ProductName);

                    // Navigation happens only if the new registration both allows continuing and
                    // is no longer a trial. This path skips the administrator check and the
                    // TotalErase reset.
                    if (Constants.RegistrationData.pbCanContinue && !Constants.RegistrationData.pbIsTrial)
                    {
                        ServiceInterface.WriteToLog("Go to DelDrives");

                        TasksToExecute.Clear();

                        this.NavigationService.Navigate(new DelDrivesPage());
                    }
                }
            }
            else if (!Constants.RegistrationData.pbCanContinue)
            {
                // The left button has empty text and result. If the dialog closes without a press,
                // NoRestart is the result.
                MessageChannel.QuestionParameter qp5 = new MessageChannel.QuestionParameter
                {
                    Caption = Strings.ExecutionAbortQuestionCaption,
                    MessageText = PageStrings.NoLicenseWarning,
                    ButtonRightText = PageStrings.NoRestart,
                    ButtonRightResult = PageStrings.NoRestart,
                    ButtonMiddleText = PageStrings.RestartNow,
                    ButtonMiddleResult = PageStrings.RestartNow,
                    ButtonLeftText = "",
                    ButtonLeftResult = "",
                    MessageIcon = MessageChannel.EIcon.None,
                    DefaultDialogResult = PageStrings.NoRestart
                };

                ThreeButtonMessageBox msgBox5 = new ThreeButtonMessageBox(qp5);

                msgBox5.ShowDialog();

                // The pressed result is read from the static MessageChannel after the modal box
                // closes.
                string strBtnResult5 = MessageChannel.PressedButtonResult;

                // Restart
                if (strBtnResult5 == PageStrings.RestartNow)
                {
                    // Starts a new instance from the application's own assembly path, then shuts
                    // down this one.
                    Process.Start(Application.ResourceAssembly.Location);
                    Application.Current.Shutdown();
                }
                // No restart
                else if (strBtnResult5 == PageStrings.NoRestart)
                    MainWindow.main.Close();
                // Close anyway
                else
                    MainWindow.main.Close();
            }
            else if (!FunctionCore.Helper.UserIsAdministrator)
            {
                // A non-modal notice formatted with MainWindow.ProductName. The user stays on the
                // start page.
                CustomMessageWindow msgWindow_NoAdmin = new CustomMessageWindow(string.Format(PageStrings.NoAdminWarning, MainWindow.ProductName), false, false, false);

                msgWindow_NoAdmin.Show();
            }
            else
            {
                ServiceInterface.WriteToLog("Go to DelDrives");

                // Reset parameters
                TasksToExecute.Clear();
                // TotalErase is saved as false before DelDrivesPage opens.
                Settings.Default.TotalErase = false;
                Settings.Default.Save();

                this.NavigationService.Navigate(new DelDrivesPage());
            }
        }

        private void DelFreeSpaceButton_Click(object sender, RoutedEventArgs e)
        {
            // Passes only if some free-space task can run. EraseFreeSpace counts only for an
            // administrator. For example, EraseFreeSpace true, a non-administrator user, and
            // EraseClusterTips and EraseMFT both false together give the NothingSelected notice.
            if ((!Settings.Default.EraseFreeSpace || !FunctionCore.Helper.UserIsAdministrator) && !Settings.Default.EraseClusterTips && !Settings.Default.EraseMFT)
            {
                CustomMessageWindow msgWindow_Nothing = new CustomMessageWindow(string.Format(PageStrings.NothingSelected, SettingsStrings.Pro), false, false, false);

                msgWindow_Nothing.Show();
            }
            else if (Constants.RegistrationData.pbIsTrial)
            {
                CustomMessageWindow msgWindow_TrialNoWin = new CustomMessageWindow(PageStrings.NoTrialWarning, true, false, false);

                // Same trial upgrade flow as in DelDrivesButton_Click. Navigation happens only
                // once the new registration is a full licence that can continue.
                msgWindow_TrialNoWin.ShowDialog();

                if (msgWindow_TrialNoWin.DialogResult.HasValue)
                {
                    Constants.RegistrationData = ManagedMethods.CheckForRegistration(true, false, MainWindow.ProductName);

                    if (Constants.RegistrationData.pbCanContinue && !Constants.RegistrationData.pbIsTrial)
                    {
                        ServiceInterface.WriteToLog("Go to DelFreeSpace");

                        TasksToExecute.Clear();

                        this.NavigationService.Navigate(new DelFreeSpacePage());
                    }
                }
            }
            else if (!Constants.RegistrationData.pbCanContinue)
            {
                // Same three-button licence prompt as the drive handler. It either restarts the
                // application or closes the main window.
                MessageChannel.QuestionParameter qp5 = new MessageChannel.QuestionParameter
                {
                    Caption = Strings.ExecutionAbortQuestionCaption,
                    MessageText = PageStrings.NoLicenseWarning,
                    ButtonRightText = PageStrings.NoRestart,
                    ButtonRightResult = PageStrings.NoRestart,
                    ButtonMiddleText = PageStrings.RestartNow,
                    ButtonMiddleResult = PageStrings.RestartNow,
                    ButtonLeftText = "",
                    ButtonLeftResult = "",
                    MessageIcon = MessageChannel.EIcon.None,
                    DefaultDialogResult = PageStrings.NoRestart
                };

                ThreeButtonMessageBox msgBox5 = new ThreeButtonMessageBox(qp5);

                msgBox5.ShowDialog();

                string strBtnResult5 = MessageChannel.PressedButtonResult;

                // Restart
                if (strBtnResult5 == PageStrings.RestartNow)
                {
                    Process.Start(Application.ResourceAssembly.Location);
                    Application.Current.Shutdown();
                }
                // No restart
                else if (strBtnResult5 == PageStrings.NoRestart)
                    MainWindow.main.Close();
                // Close anyway
                else
                    MainWindow.main.Close();
            }
            else if (!FunctionCore.Helper.UserIsAdministrator)
            {
                // Can still be reached when EraseClusterTips or EraseMFT passed the first check,
                // because the user needs administrator rights to go any further.
                CustomMessageWindow msgWindow_NoAdmin = new CustomMessageWindow(string.Format(PageStrings.NoAdminWarning, MainWindow.ProductName), false, false, false);

                msgWindow_NoAdmin.Show();
            }
            else
            {
                ServiceInterface.WriteToLog("Go to DelFreeSpace");

                TasksToExecute.Clear();

                this.NavigationService.Navigate(new DelFreeSpacePage());
            }
        }

        /// <summary>
        /// Waits for App.creatingInstances to become false, then opens the settings page with a
        /// cleared task list.
        /// </summary>
        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            // Wait until all instances are created
            do { }
            while (App.creatingInstances);

            Mouse.OverrideCursor = Cursors.Arrow;

            ServiceInterface.WriteToLog("Go to Settings");

            TasksToExecute.Clear();

            this.NavigationService.Navigate(new SettingsPage());
        }

        /// <summary>
        /// No wait or licence check before the report page opens.
        /// </summary>
        private void ReportButton_Click(object sender, RoutedEventArgs e)
        {
            ServiceInterface.WriteToLog("Go to Report");

            TasksToExecute.Clear();

            this.NavigationService.Navigate(new ReportPage());
        }

        /// <summary>
        /// Opens the update and about page directly after logging and clearing the task list.
        /// </summary>
        private void UpdateAboutButton_Click(object sender, RoutedEventArgs e)
        {
            ServiceInterface.WriteToLog("Go to Update");

            TasksToExecute.Clear();

            this.NavigationService.Navigate(new UpdateAboutPage());
        }

        /// <summary>
        /// Public, unlike the other handlers. It passes straight on to this page's Refresh.
        /// </summary>
        public void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            this.Refresh();
        }

        #endregion
    }
}
