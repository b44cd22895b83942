using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FunctionCore;
using QUALERIO.Controls;
using QUALERIO.Function;
using QUALERIO.Function.Task;
using QUALERIO.Pages;

namespace QUALERIO
{
    /// <summary>
    /// Chooses whole disks, volumes and unpartitioned areas to erase.
    /// </summary>
    public partial class DelDrivesPage : Page
    {
        #region Fields

        /// <summary>
        /// The chosen disks and areas; reload hands them to the new drive list so they stay chosen.
        /// </summary>
        public static ObservableCollection<XmlFileSystemObject> SelectedDrives = new ObservableCollection<XmlFileSystemObject>();

        /// <summary>The page built last.</summary>
        public static DelDrivesPage DrivesPage;

        #endregion

        #region Construction

        /// <summary>Creates the page.</summary>
        public DelDrivesPage()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            this.InitializeComponent();
            DrivesPage = this;
        }

        #endregion

        #region Properties

        /// <summary>Help topic of the page.</summary>
        public static int HelpTopicId
        {
            get { return 4; }
            set { }
        }

        #endregion

        #region Methods

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Helper.ShowTopPanel();
                Helper.SetTitleTB(PageStrings.Del_drives);
                this.DescTB.Text = PageStrings.DescDrives;
                Helper.LoadPageButtons();
                if (MainWindow.ProductName == Properties.Resources.DiskEraseEdition)
                {
                    Helper.FindElement("BackButton", MainWindow.main).Visibility = Visibility.Hidden;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
            }
            Helper.FlushMouseMessages();
        }

        /// <summary>
        /// Replaces the drive list with a rescanned one that keeps <see cref="SelectedDrives"/>.
        /// </summary>
        public void reload()
        {
            this.DrivesGrid.Children.Remove(DriveList.drives);
            var newDrives = new DriveList(true, SelectedDrives);
            this.DrivesGrid.Children.Add(newDrives);
            Grid.SetRow(newDrives, this.DrivesGrid.RowDefinitions.Count - 1);
        }

        /// <summary>
        /// Queues the drive erase with the chosen disks and areas, or takes it out when nothing is chosen.
        /// </summary>
        public bool ApplyChanges()
        {
            DiskEraseTask.Instance.UserSelectedFileSystemObjects.Clear();
            foreach (XmlFileSystemObject fileSystemObject in DriveList.drives.SelectedDrivesAndPartitions)
            {
                DiskEraseTask.Instance.UserSelectedFileSystemObjects.Add(fileSystemObject);
            }
            if (DiskEraseTask.Instance.UserSelectedFileSystemObjects.Count == 0)
            {
                TasksToExecute.Remove(DiskEraseTask.Instance);
                return false;
            }
            if (!TasksToExecute.Add(DiskEraseTask.Instance))
            {
                DiskEraseTask.Instance.UserSelectedFileSystemObjects.Clear();
                return false;
            }
            MainWindow.main.IsDirty = false;
            return true;
        }

        /// <summary>
        /// Queues the choice and goes on to the method.
        /// </summary>
        public void Next_clicked()
        {
            if (this.ApplyChanges())
            {
                Mouse.OverrideCursor = Cursors.Wait;
                MainWindow.main._mainFrame.Navigate(new MethodChooserPage());
            }
        }

        /// <summary>Rescans the drives.</summary>
        public static void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            DriveList.drives.RefreshButton_Click(sender, e);
        }

        #endregion
    }
}
