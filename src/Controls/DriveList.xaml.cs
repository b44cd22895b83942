/*
 * A WPF control that lists each disk with its partitions in its own data grid and tracks which
 * disks and partitions the user picks. On load, a BackgroundWorker reads the partition list into
 * the view model. When the worker completes, the earlier selection is restored on the dispatcher
 * at ContextIdle priority, either from the current choice or from the first marked task. Grid
 * selection events add to or remove from the shared SelectedDrives collection, which the public
 * properties reduce to whole disks or single partitions. The newest instance is kept in a static
 * field, and the check-all and uncheck-all buttons swap visibility while saving a TotalErase flag
 * to settings.
 */
using FunctionCore;
using QUALERIO.Function;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections;
using System.Windows;
using QUALERIO.Pages;
using System.Windows.Threading;

namespace QUALERIO.Controls
{
    using Properties = QUALERIO.Function.Properties;

    ///<summary>
    /// Interaction logic for DriveList.xaml
    ///</summary>
    public partial class DriveList
    {
        /// <summary>
        /// Every disk and partition object the user has picked, in pick order. The second
        /// constructor stores the caller's collection itself, so adds and removes here show up in
        /// the caller's collection too.
        /// </summary>
        private readonly ObservableCollection<XmlFileSystemObject> SelectedDrives;
        /// <summary>
        /// Set by both constructors and again on Loaded. The grid selection handler and the
        /// completion callback reach the control through this field instead of through this.
        /// </summary>
        public static DriveList drives;
        /// <summary>
        /// Decides what an uncheck-all click does: when true it clears every grid, and when false
        /// it only sets the flag back to true.
        /// </summary>
        private bool UnCheckAll;
        /// <summary>
        /// Runs the partition scan off the UI thread. DoWork fills the data, and RunWorkerCompleted
        /// restores the selection and re-enables the controls.
        /// </summary>
        BackgroundWorker backgroundWorker = new BackgroundWorker();
        /// <summary>
        /// Bound as DataContext; DoWork refreshes it from the scanned partitions, and the grids and
        /// disk rows are generated from its Disks.
        /// </summary>
        DriveCollectionViewModel model;
        /// <summary>
        /// Passed as the worker argument on load and cleared to false at the end of each scan.
        /// </summary>
        private bool forceReRead;

        /// <summary>
        /// Starts with an empty selection of its own.
        /// </summary>
        public DriveList()
        {
            drives = this;
            SelectedDrives = new ObservableCollection<XmlFileSystemObject>();
            forceReRead = false;
            InitializeComponent();
            model = new DriveCollectionViewModel();
            this.DataContext = model;
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += backgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;
        }

        /// <summary>
        /// Reuses an existing selection collection so that, after a rebuild, the restore step can
        /// reselect the same objects.
        /// </summary>
        public DriveList(bool _forceReRead, ObservableCollection<XmlFileSystemObject> selected)
        {
            drives = this;
            SelectedDrives = selected;
            forceReRead = _forceReRead;
            InitializeComponent();
            model = new DriveCollectionViewModel();
            this.DataContext = model;
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += backgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;
        }

        /// <summary>
        /// IamDelDrives must be set before RunWorkerAsync, because DoWork reads it to pick the scan
        /// parameters. The controls stay disabled until RunWorkerCompleted turns them back on.
        /// </summary>
        private void Drivelist_Loaded(object sender, RoutedEventArgs e)
        {
            drives = this;
            Mouse.OverrideCursor = Cursors.Arrow;
            // The frame content's ToString is matched as text; only the delete-drives page shows
            // the unpartitioned-areas box and the check-all button.
            if (MainWindow.main._mainFrame.Content.ToString().Contains("DelDrivesPage"))
            {
                IamDelDrives = true;
                chkShowUnpartitionedAreas.Visibility = Visibility.Visible;
                // Setting IsChecked here raises Checked or Unchecked, but those handlers return at
                // once because the box then matches the setting.
                chkShowUnpartitionedAreas.IsChecked = Properties.Settings.Default.ShowUnpartitionedAreas;
                CheckAll.Visibility = Visibility.Visible;
            }
            else
            {
                IamDelDrives = false;
            }

            // If a scan is already running, no second one starts, and that scan's completion
            // handles the selection.
            if (!backgroundWorker.IsBusy)
            {
                Progressparent.Visibility = Visibility.Visible;
                chkShowUnpartitionedAreas.IsEnabled = false;
                CheckAll.IsEnabled = false;
                RefreshButton.IsEnabled = false;
                backgroundWorker.RunWorkerAsync(forceReRead);
            }

            // With queued tasks in total-erase mode, check all runs right away on whatever grids
            // exist at this moment, before the scan finishes.
            if (TasksToExecute.Count != 0 && Properties.Settings.Default.TotalErase)
            {
                CheckAll_Click(null, null);
            }
        }

        /// <summary>
        /// Gives whole disks where possible and loose partitions otherwise. A disk enters only if
        /// every partition of it from the last scan is selected, and it then drops its partitions
        /// already added; a later partition of an added disk is skipped. Example: disk 1 with
        /// partitions A and B, selection [A, disk 1, B]: A is added, disk 1 replaces A, B is
        /// skipped, result [disk 1]. With [A, disk 1] only, disk 1 fails the check and the result
        /// is [A]. Entries that are neither disk nor partition are never returned.
        /// </summary>
        public Collection<XmlFileSystemObject> SelectedDrivesAndPartitions
        {
            get
            {
                var predef = new Collection<XmlFileSystemObject>();
                foreach (var item in this.SelectedDrives)
                {
                    if (this.SelectedDrives.Count != 0)
                    {
                        // A disk that isn't fully selected falls into the else branch and is
                        // dropped there, since only partitions are added in that branch.
                        if (item.ObjectType.Equals(XmlFileSystemObjectType.XmlDisk) && AllRegionsOfDiskSelected(item.DiskId))
                        {
                            predef.Add(item);
                            List<XmlFileSystemObject> toRemove = new List<XmlFileSystemObject>();
                            foreach (XmlFileSystemObject t in predef)
                            {
                                if (t.ObjectType == XmlFileSystemObjectType.XmlPartition && t.DiskId == item.DiskId)
                                {
                                    toRemove.Add(t);
                                }
                            }
                            // Removal is done after the scan, because removing from predef while
                            // its foreach runs would invalidate the enumerator.
                            for (int j=toRemove.Count-1;j>=0;j--)
                            {
                                predef.Remove(toRemove[j]);
                            }
                        }
                        else
                        {
                            if (item.ObjectType.Equals(XmlFileSystemObjectType.XmlPartition))
                            {
                                bool skip = false;
                                foreach (XmlFileSystemObject t in predef)
                                {
                                    if (t.ObjectType == XmlFileSystemObjectType.XmlDisk && t.DiskId == item.DiskId)
                                    {
                                        skip = true;
                                    }
                                }
                                if (!skip)
                                predef.Add(item);
                            }
                        }
                    }
                }
                return predef;
            }
        }

        /// <summary>
        /// Only the partition entries, in pick order; disks are left out even when fully selected.
        /// </summary>
        public Collection<XmlFileSystemObject> SelectedPartitions
        {
            get
            {
                var predef = new Collection<XmlFileSystemObject>();
                foreach (var item in this.SelectedDrives)
                {
                    if (item.ObjectType == XmlFileSystemObjectType.XmlPartition)
                    {
                        predef.Add(item);
                    }
                }
                return predef;
            }
        }

        /// <summary>
        /// True when hosted by the delete-drives page; picks the scan parameters in DoWork and
        /// which page RefreshMe reloads.
        /// </summary>
        public bool IamDelDrives { get; private set; }

        /// <summary>
        /// Puts a saved selection back into the grids, searching the whole main window. A grid is
        /// matched by the DiskId of its first row. A disk target selects all rows of its grid; a
        /// partition target selects every row of its grid whose object is in the given collection.
        /// An exception, such as an empty grid failing on Items[0], is logged and ends the restore
        /// early.
        /// </summary>
        internal void ReSelect(System.Collections.ObjectModel.Collection<XmlFileSystemObject> predefinedAndUserTargetObjects)
        {
            try
            {
                List<DataGrid> grids = Helper.GetVisualChildCollection<DataGrid>(MainWindow.main);
                foreach (XmlFileSystemObject item in predefinedAndUserTargetObjects)
                {
                    if (item.ObjectType == XmlFileSystemObjectType.XmlDisk)
                    {
                        foreach (DataGrid grid in grids)
                        {
                            if (((DriveCollectionViewModel.Partition)grid.Items[0]).Item.DiskId == item.DiskId)
                            {
                                grid.SelectAll();
                                break;
                            }
                        }
                    }
                    else if (item.ObjectType == XmlFileSystemObjectType.XmlPartition)
                    {
                        foreach (DataGrid grid in grids)
                        {
                            if (((DriveCollectionViewModel.Partition)grid.Items[0]).Item.DiskId == item.DiskId)
                            {
                                foreach (DriveCollectionViewModel.Partition part in grid.Items)
                                {
                                    if (predefinedAndUserTargetObjects.Contains(part.Item))
                                    {
                                        grid.SelectedItems.Add(part);
                                    }
                                }
                            }
                        }
                    }
                }
                // Enabling Next is needed here because selecting rows this way goes through the
                // same path as a user pick, and the button must reflect the restored state.
                Helper.EnableNextButton();
            }
            catch (Exception ex)
            {
                FunctionCore.Helper.LogException(ex);
            }
        }

        /// <summary>
        /// Selects every grid whose disk is not USB, GPT or raw, the same filter check all uses,
        /// but leaves the toggle buttons and the TotalErase setting as they are.
        /// </summary>
        internal void ReSelectAll()
        {
            try
            {
                List<DataGrid> grids = Helper.GetVisualChildCollection<DataGrid>(MainWindow.main);
                XmlFileSystemObject disk;
                foreach (DataGrid grid in grids)
                {
                    disk = ((DriveCollectionViewModel.Partition)grid.Items[0]).Item;
                    if (disk.BusType != XmlBusType.XmlUsb && disk.DiskType != XmlDiskType.XmlGpt && disk.DiskType != XmlDiskType.XmlRaw)
                    {
                        grid.SelectAll();
                    }
                }
                Helper.EnableNextButton();
            }
            catch (Exception ex)
            {
                FunctionCore.Helper.LogException(ex);
            }
        }

        /// <summary>
        /// Result of the last scan; it has no initial value and stays null until the first DoWork
        /// assigns it. AllRegionsOfDiskSelected walks it.
        /// </summary>
        public ObservableCollection<XmlFileSystemObject> partitions { get; private set; }

        /// <summary>
        /// Only ever set to true, when a USB disk grid is met by AddSelectedItems or
        /// CheckAll_Click.
        /// </summary>
        public bool USBDrivesExist { get; private set; }

        /// <summary>
        /// Shows the progress panel and disables the controls, then hands the current selection to
        /// the hosting page and asks that page to reload.
        /// </summary>
        internal void RefreshMe(bool hideSelectionOfDrives, bool hideSelectionOfVolumes)
        {
            //disable selection of preexisting drives
            Progressparent.Visibility = Visibility.Visible;
            chkShowUnpartitionedAreas.IsEnabled = false;
            CheckAll.IsEnabled = false;
            RefreshButton.IsEnabled = false;

            if (IamDelDrives)
            {
                DelDrivesPage.SelectedDrives = SelectedDrives;
                DelDrivesPage.DrivesPage.reload();                                                        
            }
            else
            {
                DelFreeSpacePage.SelectedDrives = SelectedDrives;
                DelFreeSpacePage.FreeSpacePage.reload();
            }
        }

        /// <summary>
        /// Returns false as soon as a partition of the disk from the last scan is missing from the
        /// selection. Other entries of that disk don't count, so a disk with no partitions returns
        /// true.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private bool AllRegionsOfDiskSelected(int diskId)
        {
            foreach (XmlFileSystemObject item in partitions)
            {
                if (item.DiskId == diskId)
                {
                    if (!SelectedDrives.Contains(item))
                    {
                        if (item.ObjectType.Equals(XmlFileSystemObjectType.XmlPartition))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Adds each row's object once, marks the window dirty and enables Next. It then looks for
        /// any grid that is not fully selected and whose disk is not USB, GPT or raw; if one exists
        /// it stops there. Otherwise, on the delete-drives page, picking every eligible disk by
        /// hand has the same effect as check all: the toggle flips to uncheck all and TotalErase is
        /// saved as true.
        /// </summary>
        public void AddSelectedItems(System.Collections.IList AddedItems)
        {
            foreach (DriveCollectionViewModel.Partition item in AddedItems)
            {
                if (!SelectedDrives.Contains(item.Item))
                    SelectedDrives.Add(item.Item);
            }
            MainWindow.main.IsDirty = true;
            Helper.EnableNextButton();

            //check if there are still non usb devices that need checking
            foreach (DataGrid dataGrid in Helper.GetVisualChildCollection<DataGrid>(this))
            {
                // USB disks that aren't fully selected are only noted and don't stop the switch to
                // total erase; GPT and raw disks are skipped the same way.
                if (dataGrid.SelectedItems.Count != dataGrid.Items.Count)
                {
                    var disk = ((DriveCollectionViewModel.Partition)dataGrid.Items[0]).Item;
                    if (disk.BusType == XmlBusType.XmlUsb)
                        USBDrivesExist = true;
                    else if (disk.DiskType != XmlDiskType.XmlGpt && disk.DiskType != XmlDiskType.XmlRaw)
                    {
                        return;
                    }
                }
            }
            if (IamDelDrives)
            {
                UnCheckAll = true;
                CheckAll.Visibility = Visibility.Collapsed;
                UncheckAll.Visibility = Visibility.Visible;
                Properties.Settings.Default.TotalErase = true;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Overload for a whole-disk row: records the disk object itself and skips the total-erase
        /// check.
        /// </summary>
        void AddSelectedItems(DriveCollectionViewModel.Disk item)
        {
            if (!SelectedDrives.Contains(item.Item))
                SelectedDrives.Add(item.Item);
            MainWindow.main.IsDirty = true;
            Helper.EnableNextButton();
        }

        /// <summary>
        /// Removes each row's object. It then puts the toggle back to check all, saves TotalErase
        /// as false and leaves UnCheckAll true, so a later uncheck-all click clears the grids. An
        /// empty selection disables Next and clears the dirty flag.
        /// </summary>
        public void RemoveSelectedItems(System.Collections.IList RemovedItems)
        {
            foreach (DriveCollectionViewModel.Partition item in RemovedItems)
            {
                SelectedDrives.Remove(item.Item);

                if (item.Item.BusType != XmlBusType.XmlUsb || item.Item.DiskType != XmlDiskType.XmlGpt || item.Item.DiskType != XmlDiskType.XmlRaw)
                {
                    UnCheckAll = false;
                    CheckAll.Visibility = Visibility.Visible;
                    UncheckAll.Visibility = Visibility.Collapsed;
                    Properties.Settings.Default.TotalErase = false;
                    Properties.Settings.Default.Save();
                    UnCheckAll = true;
                }
            }
            if (this.SelectedDrives.Count == 0)
            {
                Helper.DisableNextButton();
                MainWindow.main.IsDirty = false;
            }
        }

        /// <summary>
        /// Drops only the disk object and keeps its partitions; called when a grid stops being
        /// fully selected.
        /// </summary>
        public void RemoveSelectedDisk(XmlFileSystemObject item)
        {
            SelectedDrives.Remove(item);
        }

        /// <summary>
        /// For a disk, it clears the matching view-model disk's IsSelected and removes its system
        /// or offline-only partitions by calling itself. It then returns without taking the disk
        /// object out of SelectedDrives. For a partition selected in a grid, it only deselects the
        /// row, and the grid's SelectionChanged handler then does the bookkeeping. Only when
        /// neither case applies is the object removed here directly.
        /// </summary>
        public void RemoveSelectedItems(XmlFileSystemObject item)
        {
            if (item.ObjectType == XmlFileSystemObjectType.XmlDisk)
            {
                List<DataGrid> grids = Helper.GetVisualChildCollection<DataGrid>(this);
                foreach (DriveCollectionViewModel.Disk disk in this.model.Disks)
                {
                    if (item.DiskId == disk.Item.DiskId)
                    {
                        disk.IsSelected = false;
                        foreach (DriveCollectionViewModel.Partition part in disk.Partitions)
                        {
                            // The recursive call passes a partition, so it takes the grid branch
                            // below.
                            if(part.Item.IsSystemDrive || part.Item.IsOnlyDestructableOffline)
                                RemoveSelectedItems(part.Item);
                        }
                        return;
                    }
                }
            }
            else
            {
                foreach (DataGrid grid in Helper.GetVisualChildCollection<DataGrid>(this))
                {
                    foreach (DriveCollectionViewModel.Partition part in grid.Items)
                    {
                        if (part.Item == item && grid.SelectedItems.Contains(part))
                        {
                            grid.SelectedItems.Remove(part);
                            return;
                        }
                    }
                }
            }
            // Reached for a disk with no matching view-model disk, or for a partition with no
            // selected row in any grid.
            SelectedDrives.Remove(item);

            if (item.BusType != XmlBusType.XmlUsb || item.DiskType != XmlDiskType.XmlGpt || item.DiskType != XmlDiskType.XmlRaw)
            {
                UnCheckAll = false;
                CheckAll.Visibility = Visibility.Visible;
                UncheckAll.Visibility = Visibility.Collapsed;
                Properties.Settings.Default.TotalErase = false;
                Properties.Settings.Default.Save();
                UnCheckAll = true;
            }
            if (this.SelectedDrives.Count == 0)
            {
                Helper.DisableNextButton();
                MainWindow.main.IsDirty = false;
            }
        }

        /// <summary>
        /// The wait cursor only lasts while RefreshMe runs; the scan itself ends in
        /// RunWorkerCompleted.
        /// </summary>
        public void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            RefreshMe(!SettingsClass.Policy_AllowDriveErase, !SettingsClass.Policy_AllowVolumeErase);

            Mouse.OverrideCursor = Cursors.Arrow;

        }

        /// <summary>
        /// Returns early when the box already matches the setting, so setting IsChecked from the
        /// setting in Loaded doesn't start a reload.
        /// </summary>
        public void chkShowUnpartitionedAreas_Checked(object sender, RoutedEventArgs e)
        {
            if (chkShowUnpartitionedAreas.IsChecked == Properties.Settings.Default.ShowUnpartitionedAreas) return;

            Mouse.OverrideCursor = Cursors.Wait;

            // Lets show any unpartitioned space on the disk 
            Properties.Settings.Default.ShowUnpartitionedAreas = true;
            Properties.Settings.Default.Save();

            RefreshMe(!SettingsClass.Policy_AllowDriveErase, !SettingsClass.Policy_AllowVolumeErase);

            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Same guard as the Checked handler, for the unchecked state.
        /// </summary>
        public void chkShowUnpartitionedAreas_Unchecked(object sender, RoutedEventArgs e)
        {
            if (chkShowUnpartitionedAreas.IsChecked == Properties.Settings.Default.ShowUnpartitionedAreas) return;

            Mouse.OverrideCursor = Cursors.Wait;

            // Lets hide any unpartitioned space on the disk 
            Properties.Settings.Default.ShowUnpartitionedAreas = false;
            Properties.Settings.Default.Save();

            RefreshMe(!SettingsClass.Policy_AllowDriveErase, !SettingsClass.Policy_AllowVolumeErase);

            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Runs on the UI thread, including after a failed scan, whose error is logged and shown
        /// first. Each restore is queued at ContextIdle so the grids built from the refreshed view
        /// model exist before rows are selected. A dirty window restores the current reduced
        /// selection. Otherwise, queued tasks restore either every eligible disk (total erase) or
        /// the targets of the first marked task.
        /// </summary>
        void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                FunctionCore.Helper.LogException(e.Error);
                new CustomMessageWindow(PageStrings.RunFailed + " " + e.Error.GetBaseException().Message).ShowDialog();
            }
            if (MainWindow.main.IsDirty)
            {
                this.Dispatcher.BeginInvoke(
                DispatcherPriority.ContextIdle,
                new Action(() =>
                {
                    // Read through the static field when the callback runs, not when it is queued.
                    ReSelect(drives.SelectedDrivesAndPartitions);
                }));
            }
            else if (TasksToExecute.Count != 0) 
            {
                if (Properties.Settings.Default.TotalErase)
                {
                    this.Dispatcher.BeginInvoke(
                    DispatcherPriority.ContextIdle,
                    new Action(() =>
                    {
                        ReSelectAll();
                    }));
                }
                else
                {
                    this.Dispatcher.BeginInvoke(
                    DispatcherPriority.ContextIdle,
                    new Action(() =>
                    {
                        ReSelect(TasksToExecute.MarkedForExecution[0].PredefinedAndUserTargetObjects);
                    }));
                }
            }
            // Queued after any restore, at the same priority, so the controls come back only once
            // the selection is in place. In trial mode check all stays disabled and shows a
            // licence tooltip.
            this.Dispatcher.BeginInvoke(
            DispatcherPriority.ContextIdle,
            new Action(() =>
            {
                Progressparent.Visibility = Visibility.Collapsed;
                chkShowUnpartitionedAreas.IsEnabled = true;
                if (!Constants.RegistrationData.pbIsTrial)
                {
                    CheckAll.IsEnabled = true;
                }
                else
                {
                    CheckAll.ToolTip = PageStrings.OnlyAvailableWithLicense;
                }
                RefreshButton.IsEnabled = true;
            }));
        }

        /// <summary>
        /// The delete-drives page passes the negated ShowUnpartitionedAreas setting as the second
        /// argument; the free-space page uses fixed values. An exception here reaches
        /// RunWorkerCompleted as e.Error.
        /// </summary>
        void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            if (IamDelDrives)
            {
                partitions = PartitionModel.partitionCollection(false, !Properties.Settings.Default.ShowUnpartitionedAreas, false, false);
                model.UpdateViewModel(partitions);
            }
            else
            {
                partitions = PartitionModel.partitionCollection(true, true, false, false);
                model.UpdateViewModel(partitions);
            }
            forceReRead = false;
        }

        /// <summary>
        /// Keeps the disk row in step with its grid. When every row is selected, the matching disk
        /// is marked selected, kept expanded and recorded; otherwise it is unmarked and only the
        /// disk object is dropped. Then added rows are recorded, or, if nothing was added, removed
        /// rows are taken out. A change that both adds and removes only records the additions.
        /// </summary>
        private void drivegrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                DataGrid dataGrid = (sender as DataGrid);
                if (dataGrid.SelectedItems.Count == dataGrid.Items.Count)
                {
                    // The nearest ItemsControl above the grid is the disk list, whose items are
                    // the view-model disks.
                    foreach (DriveCollectionViewModel.Disk item in Helper.FindVisualParent<ItemsControl>(sender as DependencyObject).Items)
                    {
                        if (((DriveCollectionViewModel.Partition)dataGrid.Items[0]).Item.DiskId == item.Item.DiskId)
                        {
                            item.IsSelected = true;
                            item.IsCollapsed = false;
                            drives.AddSelectedItems(item);
                        }
                    }
                }
                else
                {
                    foreach (DriveCollectionViewModel.Disk item in Helper.FindVisualParent<ItemsControl>(sender as DependencyObject).Items)
                    {
                        if (((DriveCollectionViewModel.Partition)dataGrid.Items[0]).Item.DiskId == item.Item.DiskId)
                        {
                            item.IsSelected = false;
                            item.IsCollapsed = false;
                            drives.RemoveSelectedDisk(item.Item);
                        }
                    }
                }
                // Example: a pick adding two rows, one of them disabled, records just the enabled
                // one.
                if (e.AddedItems.Count != 0)
                {
                    // Disabled partitions are left out of the rows that are recorded.
                    var addedItems = new List<DriveCollectionViewModel.Partition>();
                    foreach (DriveCollectionViewModel.Partition item in e.AddedItems)
                    {
                        if (!item.Item.ObjectIsDisabled)
                        {
                            addedItems.Add(item);
                        }
                    }
                    drives.AddSelectedItems(addedItems);
                }
                else
                {
                    drives.RemoveSelectedItems(e.RemovedItems);
                }
            }
            catch { }
        }

        /// <summary>
        /// For each disk marked selected, it finds the item container, looks up the grid named "dg"
        /// in its template and selects all rows. The SelectionChanged handler then records them.
        /// </summary>
        private void MyCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                ItemsControl itemsControl = Helper.FindVisualParent<ItemsControl>(sender as DependencyObject);
                foreach (DriveCollectionViewModel.Disk item in itemsControl.Items)
                {
                    if (item.IsSelected)
                    {
                        var cp = (ContentPresenter)itemsControl.ItemContainerGenerator.ContainerFromItem(item);
                        var myDataGrid = cp.ContentTemplate.FindName("dg", cp) as DataGrid;
                        myDataGrid.SelectAll();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Hand cursor while over the button; MouseLeave puts back the arrow.
        /// </summary>
        private void Button_MouseEnter(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void Button_MouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// With UnCheckAll true, it clears every grid, and each grid's SelectionChanged handler
        /// then removes the rows. With it false, the click only re-arms the flag. Either way
        /// TotalErase is saved as false and check all is shown again.
        /// </summary>
        private void UncheckAll_Click(object sender, RoutedEventArgs e)
        {
            if (UnCheckAll)
            {
                foreach (DataGrid dataGrid in Helper.GetVisualChildCollection<DataGrid>(this))
                {
                    dataGrid.UnselectAll();
                }
            }
            else
            {
                UnCheckAll = true;
            }
            Properties.Settings.Default.TotalErase = false;
            Properties.Settings.Default.Save();
            CheckAll.Visibility = Visibility.Visible;
            UncheckAll.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Selects all rows in every grid whose disk is not USB, GPT or raw, saving TotalErase as
        /// true for each one it selects. USB disks only set USBDrivesExist. The buttons swap even
        /// if no grid qualified or the loop stopped on an exception. Loaded calls this with null
        /// arguments, which are not read.
        /// </summary>
        private void CheckAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                XmlFileSystemObject disk;
                foreach (DataGrid dataGrid in Helper.GetVisualChildCollection<DataGrid>(this))
                {
                    disk = ((DriveCollectionViewModel.Partition)dataGrid.Items[0]).Item;
                    if (disk.BusType == XmlBusType.XmlUsb)
                        USBDrivesExist = true;
                    else if (disk.DiskType != XmlDiskType.XmlGpt && disk.DiskType != XmlDiskType.XmlRaw)
                    {
                        dataGrid.SelectAll();
                        UnCheckAll = true;
                        Properties.Settings.Default.TotalErase = true;
                        Properties.Settings.Default.Save();

                    }
                }
            }
            catch { }
            CheckAll.Visibility = Visibility.Collapsed;
            UncheckAll.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Sender is treated as a DataGrid, and its SelectedItem is set to null.
        /// </summary>
        private void DataGridRow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DataGrid myDataGrid = sender as DataGrid;
            myDataGrid.SelectedItem = null;
        }

        /// <summary>
        /// A left press on a row flips that row's selection and is marked handled, so the grid's
        /// own click handling can't replace the selection. Several rows can thus be toggled without
        /// modifier keys. Other buttons are always swallowed, and a left press outside any row goes
        /// through unchanged.
        /// </summary>
        private void DataGridRow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (GetVisualParentByType((DependencyObject)e.OriginalSource, typeof(DataGridRow)) is DataGridRow row)
                {
                    row.IsSelected = !row.IsSelected;
                    e.Handled = true;
                }
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Walks up the visual tree starting with the object itself, and returns the first one of
        /// the type or null at the root.
        /// </summary>
        public static DependencyObject GetVisualParentByType(DependencyObject startObject, Type type)
        {
            DependencyObject parent = startObject;
            while (parent != null)
            {
                if (type.IsInstanceOfType(parent))
                    break;
                else
                    parent = VisualTreeHelper.GetParent(parent);
            }
            return parent;
        }

        /// <summary>
        /// F5 acts as the refresh button. Tab is marked handled so it isn't processed further along
        /// the route.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F5)
            {
                RefreshButton_Click(sender, e);
            }

            if (e.Key == Key.Tab)
            {
                e.Handled = true;
            }
        }
    }
}
