using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using FunctionCore;
using QUALERIO.Controls;
using QUALERIO.Function.Task;
using QUALERIO.Pages;

namespace QUALERIO
{
    /// <summary>
    /// The program: shows the splash, sets up logging, reads the arguments and the licence state,
    /// builds the engine's tasks in the background and opens the main window.
    /// </summary>
    public partial class App : Application
    {
        #region Fields

        /// <summary>The splash window, closed once the main window has loaded.</summary>
        public static Window splash;

        /// <summary>True while the engine's task instances are built in the background.</summary>
        public static volatile bool creatingInstances;

        #endregion

        #region Start

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            splash = new Window
            {
                Content = new TextBlock { Text = QUALERIO.MainWindow.ProductName, FontSize = 24, Margin = new Thickness(40) },
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = false,
                Topmost = true
            };
            splash.Show();

            ServiceInterface.SetLogging(SettingsClass.LogGui, SettingsClass.LogDirectory, QUALERIO.MainWindow.ProductName);
            if (SettingsClass.LogGui)
            {
                ServiceInterface.InitQUALERIOEngineLog();
                ServiceInterface.InitDiskImageBaseLog();
            }
            ServiceInterface.WriteToLog("Program starts");

            ProgramInitAndShutdown.ReadArguments(e.Args);
            ProgramInitAndShutdown.CheckRegistration();

            creatingInstances = true;
            System.Threading.Tasks.Task.Run(() => CreateInstances());

            var mainWindow = new QUALERIO.MainWindow();
            // Like the update page, no check in BlueCon or Windows PE; it starts once the splash is closed.
            if (QUALERIO.Function.Properties.Settings.Default.StartLiveUpdateOnStart && !FunctionCore.Helper.AmIBlueCon() && !FunctionCore.Helper.AmIPE())
            {
                mainWindow.Loaded += (s, a) => CheckForUpdatesOnStart();
            }
            mainWindow.Show();
        }

        /// <summary>
        /// Runs the update page's check in the background and tells the user, with the update page's
        /// texts, only when an update or an upgrade is on offer.
        /// </summary>
        private static void CheckForUpdatesOnStart()
        {
            var worker = new BackgroundWorker();
            worker.DoWork += UpdateAboutPage.StartMELREVOThread;
            worker.RunWorkerCompleted += (sender, e) =>
            {
                string offer = !UpdateAboutPage.success ? null
                    : UpdateAboutPage.updateAvailable ? PageStrings.UpdateAvailable
                    : UpdateAboutPage.upgradeAvailable ? PageStrings.NoUpdateAvailableButUpgrade
                    : UpdateAboutPage.bothAvailable ? PageStrings.UpdateAndUpgradeAvailable : null;
                if (offer != null)
                {
                    new CustomMessageWindow(offer).ShowDialog();
                }
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Builds the engine's task instances, which look for their programs and data on this machine.
        /// </summary>
        private static void CreateInstances()
        {
            try
            {
                BaseTask[] tasks =
                {
                    DeleteInternetFilesTask.Instance, DeleteWindowsAndAppFilesTask.Instance, DeleteLastOpenedFilesTask.Instance,
                    DeletePicturePreviewCacheTask.Instance, DeleteTempWindowsFilesTask.Instance, DeleteRecyclerTask.Instance,
                    DeleteAdobeFlashTask.Instance, DeleteDumpsTask.Instance, DeleteCheckDiskFilesTask.Instance,
                    DeleteFTPAccountsTask.Instance, DeleteFilesFoldersTask.Instance, FreeSpaceWipingTask.Instance,
                    DiskEraseTask.Instance, DeleteReportsTask.Instance
                };
                ServiceInterface.WriteToLog(tasks.Length + " tasks ready");
            }
            catch (Exception ex)
            {
                FunctionCore.Helper.LogException(ex);
            }
            finally
            {
                creatingInstances = false;
            }
        }

        #endregion
    }
}
