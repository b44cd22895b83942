/*
 * Lets the user pick drive partitions whose free space is to be wiped, and queues the shared
 * free-space wiping task with that selection. The partition list is the static DriveList.drives
 * control. reload swaps it for a fresh one built from SelectedDrives, and
 * UserSelectedFileSystemObjects reads its current selection. Next_clicked runs ApplyChanges, which
 * copies the selection into FreeSpaceWipingTask.Instance, adds or removes that task in
 * Function.TasksToExecute, and then moves on to MethodChooserPage.
 */
using FunctionCore;
using QUALERIO.Controls;
using QUALERIO.Function.Task;
using QUALERIO.Pages;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace QUALERIO
{
    public partial class DelFreeSpacePage : Page
    {
        public static ObservableCollection<XmlFileSystemObject> SelectedDrives = new ObservableCollection<XmlFileSystemObject>();

        public static int HelpTopicId
        {
            get { return 7; }
            set { }
        }

        public DataGrid datagrid1 = new DataGrid();

        /// <summary>
        /// Points at the most recently constructed page, because every constructor call overwrites
        /// it.
        /// </summary>
        public static DelFreeSpacePage FreeSpacePage ;

        public DelFreeSpacePage()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            InitializeComponent();

            FreeSpacePage = this;
        }


        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // An ArgumentOutOfRangeException from these helper calls is swallowed, so the
            // mouse-message flush below still runs.
            try
            {
                Helper.ShowTopPanel();
                Helper.SetTitleTB(PageStrings.Del_free_space);

                Helper.LoadPageButtons();

            }
            catch (ArgumentOutOfRangeException)
            {

            }

            Helper.FlushMouseMessages();
        }

        public void reload()
        {
            // DriveList.drives must currently be a child of DrivesGrid, because IndexOf returns -1
            // otherwise and RemoveAt(-1) throws.
            int p = DrivesGrid.Children.IndexOf(DriveList.drives);

            DrivesGrid.Children.RemoveAt(p);

            // The replacement list is built from the static SelectedDrives collection and placed
            // in the grid's last row.
            DriveList newDrives = new DriveList(true, SelectedDrives);
            DrivesGrid.Children.Add(newDrives);
            Grid.SetRow(newDrives, DrivesGrid.RowDefinitions.Count - 1);

        }

        public bool ApplyChanges()
        {
            Mouse.OverrideCursor = Cursors.Wait;

            // The task's selection is replaced rather than merged, so partitions chosen on an
            // earlier pass do not linger.
            FreeSpaceWipingTask.Instance.UserSelectedFileSystemObjects.Clear();
            foreach (XmlFileSystemObject fileSystemObject in this.UserSelectedFileSystemObjects)
                FreeSpaceWipingTask.Instance.UserSelectedFileSystemObjects.Add(fileSystemObject);

            if (FreeSpaceWipingTask.Instance.UserSelectedFileSystemObjects.Count > 0)
            {
                // If the queue refuses the task, the copied selection is emptied again so the
                // singleton holds no partitions that were not queued, and Next_clicked stays on
                // this page.
                if (!Function.TasksToExecute.Add(FreeSpaceWipingTask.Instance))
                {
                    FreeSpaceWipingTask.Instance.UserSelectedFileSystemObjects.Clear();

                    Mouse.OverrideCursor = Cursors.Arrow;
                    return false;
                }
            }
            else if (FreeSpaceWipingTask.Instance.UserSelectedFileSystemObjects.Count == 0)
            {
                Function.TasksToExecute.Remove(FreeSpaceWipingTask.Instance);
            }

            MainWindow.main.IsDirty = false;
            
            Mouse.OverrideCursor = Cursors.Arrow;
            return true;
        }


        public Collection<XmlFileSystemObject> UserSelectedFileSystemObjects
        {
            get { return DriveList.drives.SelectedPartitions; }
        }

        public void Next_clicked()
        {
            if (ApplyChanges())
            {
                Mouse.OverrideCursor = Cursors.Wait;
                MainWindow.main._mainFrame.Navigate(new MethodChooserPage());
            }
            else
            {
                MainWindow.main._mainFrame.Navigate(this);
                return;
            }
        }

        public static void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            DriveList.drives.RefreshButton_Click(sender, e);
        }

    }
}
