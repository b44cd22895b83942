using System;
using System.Windows;
using System.Windows.Controls;
using FunctionCore;
using QUALERIO.Function.Task;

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

            new QUALERIO.MainWindow().Show();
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
