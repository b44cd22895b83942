/*
 * Shows a checklist of cleanup tasks for Windows and program data, keeps the chosen task ids in
 * selectedActions, and queues the matching tasks when Next is pressed. The constructor gives each
 * checkbox a task singleton's Name as its label and stores the task's Id in Tag. Each Checked and
 * Unchecked handler adds or removes that Id and keeps the Next button and MainWindow.main.IsDirty
 * in step with whether anything is selected. The CheckAll and UncheckAll buttons take turns being
 * visible, and the UnCheckAll flag decides whether an UncheckAll click clears the boxes or only
 * arms itself. ApplyChanges turns the ids back into tasks.
 */
using FunctionCore;
using QUALERIO.Function.Task;
using QUALERIO.Pages;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QUALERIO
{
    public partial class DelWinProgDataPage : Page
    {
        /// <summary>
        /// Set by CheckAll_Click and by an unarmed UncheckAll click; cleared on load and by every
        /// Unchecked handler. UncheckAll_Click clears the boxes only while it is true.
        /// </summary>
        bool UnCheckAll;
        /// <summary>
        /// Ids of the checked tasks, taken from the checkboxes' Tag values and matched against task
        /// Ids in ApplyChanges.
        /// </summary>
        Collection<Guid> selectedActions = new Collection<Guid>();

        public static int HelpTopicId
        {
            get { return 5; }
            set { }
        }

        /// <summary>
        /// Sets the wait cursor here; Page_Loaded sets it back to the arrow.
        /// </summary>
        public DelWinProgDataPage()
        {
            Mouse.OverrideCursor = Cursors.Wait;

            InitializeComponent();

            this.DelShortcuts.Content = DeleteLastOpenedFilesTask.Instance.Name;
            // Tag must hold a Guid, because the Checked and Unchecked handlers cast it straight
            // back to Guid.
            this.DelShortcuts.Tag = DeleteLastOpenedFilesTask.Instance.Id;

            this.DelImageCache.Content = DeletePicturePreviewCacheTask.Instance.Name;
            this.DelImageCache.Tag = DeletePicturePreviewCacheTask.Instance.Id;

            this.DelTemp.Content = DeleteTempWindowsFilesTask.Instance.Name;
            this.DelTemp.Tag = DeleteTempWindowsFilesTask.Instance.Id;

            this.DelBin.Content = DeleteRecyclerTask.Instance.Name;
            this.DelBin.Tag = DeleteRecyclerTask.Instance.Id;

            this.DelAdobe.Content = DeleteAdobeFlashTask.Instance.Name;
            this.DelAdobe.Tag = DeleteAdobeFlashTask.Instance.Id;

            this.DelDumps.Content = DeleteDumpsTask.Instance.Name;
            this.DelDumps.Tag = DeleteDumpsTask.Instance.Id;

            this.DelChkDisk.Content = DeleteCheckDiskFilesTask.Instance.Name;
            this.DelChkDisk.Tag = DeleteCheckDiskFilesTask.Instance.Id;

            this.DelFTP.Content = DeleteFTPAccountsTask.Instance.Name;
            this.DelFTP.Tag = DeleteFTPAccountsTask.Instance.Id;

            this.selectedActions.Clear();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Helper.ShowTopPanel();
                Helper.SetTitleTB(PageStrings.Del_win_prog_data);

                Header.Text = PageStrings.HeaderDelWinProgData;

                Helper.LoadPageButtons();

            }
            catch (ArgumentOutOfRangeException)
            {

            }

            // Entries already in the shared queue are dropped on load, so ApplyChanges rebuilds
            // the queue only from this page's selection. The page is marked dirty whenever this
            // discards something.
            if (Function.TasksToExecute.Count != 0)
            {
                MainWindow.main.IsDirty = true;
                Function.TasksToExecute.Clear();
            }

            this.UnCheckAll = false;
            Helper.FlushMouseMessages();

            Mouse.OverrideCursor = Cursors.Arrow;
        }

        public bool ApplyChanges()
        {
            Mouse.OverrideCursor = Cursors.Wait;

            bool errorOccured = false;
            string errorString = string.Empty;

            // Tasks are queued in ChildTasks order, not in the order the boxes were checked, and a
            // selected id with no matching child task is skipped. For example, with DelTemp and
            // DelBin checked, exactly those two child tasks are added.
            foreach (BaseTask task in NavigationAction.DeleteWindowsAndAppFiles.Instance.EngineTask.ChildTasks)
            {
                if (this.selectedActions.Contains(task.Id))
                {
                    Function.TasksToExecute.Add(task);
                }
            }

            if (!string.IsNullOrEmpty(errorString) && !errorOccured)
            {
                errorOccured = true;

                ErrorForm errorForm = new ErrorForm(errorString);
                errorForm.Show();
            }

            // Returns true on every path, so Next_clicked always goes on to MethodChooserPage
            // after calling it.
            MainWindow.main.IsDirty = false;
            Mouse.OverrideCursor = Cursors.Arrow;
            return true;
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

        public void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            this.Refresh();
        }

        private void DelShortcuts_Checked(object sender, RoutedEventArgs e)
        {
            // WPF raises Checked only when IsChecked changes to true, so CheckAll_Click setting an
            // already checked box does not add its id a second time.
            this.selectedActions.Add((Guid)this.DelShortcuts.Tag);
            Helper.EnableNextButton();
            MainWindow.main.IsDirty = true;
        }

        private void DelShortcuts_Unchecked(object sender, RoutedEventArgs e)
        {
            // Any manual uncheck puts the toggle back in its initial state: CheckAll shown,
            // UncheckAll hidden and disarmed.
            this.UnCheckAll = false;
            this.CheckAll.Visibility = Visibility.Visible;
            this.UncheckAll.Visibility = Visibility.Hidden;
            this.selectedActions.Remove((Guid)this.DelShortcuts.Tag);
            // Next stays enabled and the page dirty until the last id is removed. For example,
            // with DelShortcuts and DelTemp checked, unchecking DelShortcuts leaves a count of 1,
            // and nothing else changes.
            if (this.selectedActions.Count == 0)
            {
                Helper.DisableNextButton();
                MainWindow.main.IsDirty = false;
            }
        }

        private void DelTemp_Checked(object sender, RoutedEventArgs e)
        {
            this.selectedActions.Add((Guid)this.DelTemp.Tag);
            Helper.EnableNextButton();
            MainWindow.main.IsDirty = true;
        }

        private void DelTemp_Unchecked(object sender, RoutedEventArgs e)
        {
            this.UnCheckAll = false;
            this.CheckAll.Visibility = Visibility.Visible;
            this.UncheckAll.Visibility = Visibility.Hidden;
            // Remove drops only the first matching id, which is enough because each box adds its
            // id once per change to checked.
            this.selectedActions.Remove((Guid)this.DelTemp.Tag);
            if (this.selectedActions.Count == 0)
            {
                Helper.DisableNextButton();
                MainWindow.main.IsDirty = false;
            }
        }

        private void DelImageCache_Checked(object sender, RoutedEventArgs e)
        {
            this.selectedActions.Add((Guid)this.DelImageCache.Tag);
            Helper.EnableNextButton();
            MainWindow.main.IsDirty = true;
        }

        private void DelImageCache_Unchecked(object sender, RoutedEventArgs e)
        {
            this.UnCheckAll = false;
            this.CheckAll.Visibility = Visibility.Visible;
            this.UncheckAll.Visibility = Visibility.Hidden;
            this.selectedActions.Remove((Guid)this.DelImageCache.Tag);
            if (this.selectedActions.Count == 0)
            {
                Helper.DisableNextButton();
                MainWindow.main.IsDirty = false;
            }
        }

        private void DelBin_Checked(object sender, RoutedEventArgs e)
        {
            this.selectedActions.Add((Guid)this.DelBin.Tag);
            Helper.EnableNextButton();
            MainWindow.main.IsDirty = true;
        }

        private void DelBin_Unchecked(object sender, RoutedEventArgs e)
        {
            this.UnCheckAll = false;
            this.CheckAll.Visibility = Visibility.Visible;
            this.UncheckAll.Visibility = Visibility.Hidden;
            this.selectedActions.Remove((Guid)this.DelBin.Tag);
            if (this.selectedActions.Count == 0)
            {
                Helper.DisableNextButton();
                MainWindow.main.IsDirty = false;
            }
        }

        private void DelDumps_Checked(object sender, RoutedEventArgs e)
        {
            this.selectedActions.Add((Guid)this.DelDumps.Tag);
            Helper.EnableNextButton();
            MainWindow.main.IsDirty = true;
        }

        private void DelDumps_Unchecked(object sender, RoutedEventArgs e)
        {
            this.UnCheckAll = false;
            this.CheckAll.Visibility = Visibility.Visible;
            this.UncheckAll.Visibility = Visibility.Hidden;
            this.selectedActions.Remove((Guid)this.DelDumps.Tag);
            if (this.selectedActions.Count == 0)
            {
                Helper.DisableNextButton();
                MainWindow.main.IsDirty = false;
            }
        }

        private void DelChkDisk_Checked(object sender, RoutedEventArgs e)
        {
            this.selectedActions.Add((Guid)this.DelChkDisk.Tag);
            Helper.EnableNextButton();
            MainWindow.main.IsDirty = true;
        }

        private void DelChkDisk_Unchecked(object sender, RoutedEventArgs e)
        {
            this.UnCheckAll = false;
            this.CheckAll.Visibility = Visibility.Visible;
            this.UncheckAll.Visibility = Visibility.Hidden;
            this.selectedActions.Remove((Guid)this.DelChkDisk.Tag);
            if (this.selectedActions.Count == 0)
            {
                Helper.DisableNextButton();
                MainWindow.main.IsDirty = false;
            }
        }

        private void DelFTP_Checked(object sender, RoutedEventArgs e)
        {
            this.selectedActions.Add((Guid)this.DelFTP.Tag);
            Helper.EnableNextButton();
            MainWindow.main.IsDirty = true;
        }

        private void DelFTP_Unchecked(object sender, RoutedEventArgs e)
        {
            this.UnCheckAll = false;
            this.CheckAll.Visibility = Visibility.Visible;
            this.UncheckAll.Visibility = Visibility.Hidden;
            this.selectedActions.Remove((Guid)this.DelFTP.Tag);
            if (this.selectedActions.Count == 0)
            {
                Helper.DisableNextButton();
                MainWindow.main.IsDirty = false;
            }
        }

        private void DelAdobe_Checked(object sender, RoutedEventArgs e)
        {
            this.selectedActions.Add((Guid)this.DelAdobe.Tag);
            Helper.EnableNextButton();
            MainWindow.main.IsDirty = true;
        }

        private void DelAdobe_Unchecked(object sender, RoutedEventArgs e)
        {
            this.UnCheckAll = false;
            this.CheckAll.Visibility = Visibility.Visible;
            this.UncheckAll.Visibility = Visibility.Hidden;
            this.selectedActions.Remove((Guid)this.DelAdobe.Tag);
            if (this.selectedActions.Count == 0)
            {
                Helper.DisableNextButton();
                MainWindow.main.IsDirty = false;
            }
        }

        private void CheckAll_Click(object sender, RoutedEventArgs e)
        {
            // The buttons swap first. Each box checked below then runs its Checked handler, which
            // adds the id, enables Next and marks the page dirty.
            this.CheckAll.Visibility = Visibility.Hidden;
            this.UncheckAll.Visibility = Visibility.Visible;

            this.DelShortcuts.IsChecked = true;
            this.DelTemp.IsChecked = true;
            this.DelImageCache.IsChecked = true;
            this.DelBin.IsChecked = true;
            this.DelDumps.IsChecked = true;
            this.DelChkDisk.IsChecked = true;
            this.DelFTP.IsChecked = true;
            this.DelAdobe.IsChecked = true;

            // Set after all the handlers have run, so the next UncheckAll click clears the boxes
            // at once.
            this.UnCheckAll = true;
        }

        private void UncheckAll_Click(object sender, RoutedEventArgs e)
        {
            // When the flag is not armed, a click only arms it and a second click does the
            // clearing. After CheckAll_Click the flag is already armed, so a single click is
            // enough.
            if (this.UnCheckAll == true)
            {
                // Each uncheck runs its Unchecked handler, which resets UnCheckAll to false and
                // swaps the buttons back. This branch has already been entered, so the remaining
                // lines still run.
                this.DelShortcuts.IsChecked = false;
                this.DelTemp.IsChecked = false;
                this.DelImageCache.IsChecked = false;
                this.DelBin.IsChecked = false;
                this.DelDumps.IsChecked = false;
                this.DelChkDisk.IsChecked = false;
                this.DelFTP.IsChecked = false;
                this.DelAdobe.IsChecked = false;

                this.CheckAll.Visibility = Visibility.Visible;
                this.UncheckAll.Visibility = Visibility.Hidden;

                // These three steps repeat what the last Unchecked handler did when the count
                // reached zero. They also apply when no box was checked at all, because then no
                // handler fires.
                this.selectedActions.Clear();
                Helper.DisableNextButton();
                MainWindow.main.IsDirty = false;
            }
            else
            {
                this.UnCheckAll = true;
            }
        }
    }
}
