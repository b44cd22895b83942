/*
 * Lets the user build the list of files and folders to erase, and hands that list to the deletion
 * task before the erase method is chosen. Rows enter the view model from paths handed over at
 * startup, from drag and drop, and from the file and folder dialogs. The drop and dialog paths
 * disable the controls and pass their input to one shared BackgroundWorker, which adds each path
 * to the model and posts "n of total" progress to the UI thread. On completion DataToUI re-enables
 * the controls. Next_clicked calls ApplyChanges, which copies every row into
 * DeleteFilesFolders.Instance and registers its engine task in Function.TasksToExecute, then opens
 * MethodChooserPage.
 */
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using QUALERIO.NavigationAction;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace QUALERIO
{
    /// <summary>
    /// Interaction logic for DelFilesPage.xaml
    /// </summary>
    public partial class DelFilesPage : Page
    {
        /// <summary>
        /// Bound as DataContext; its Files collection holds the rows the grid shows and is the list
        /// every method here reads and edits.
        /// </summary>
        private FilesCollectionViewModel model;
        /// <summary>
        /// Separate from model.Files; in this class it is only cleared, in DataToUI.
        /// </summary>
        List<FileSystemObjectDataGridViewRow> Files = new List<FileSystemObjectDataGridViewRow>();
        /// <summary>
        /// Shared by the drop, add-file and add-folder handlers, so only one load runs at a time;
        /// IsBusy is checked before each start.
        /// </summary>
        readonly BackgroundWorker backgroundWorker = new BackgroundWorker();

        /// <summary>
        /// The Wait cursor set here stays until the end of Page_Loaded, which resets it to Arrow.
        /// </summary>
        public DelFilesPage()
        {
            //show wait mouse cursor
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            InitializeComponent();
            model = new FilesCollectionViewModel();
            // Set before the prefill below, so the rows added there appear in the grid through the
            // binding.
            this.DataContext = model;
            // Paths handed over by the file shredder without /silent are not queued; they become the rows.
            if (FunctionCore.Constants.CommandLineArgs.StartedFromFileShredder && Function.TasksToExecute.Count == 0)
            {
                // Directory entries go to AddFolderToList and all others to AddFileToList.
                foreach (var target in DeleteFilesFolders.Instance.UserSelectedFileSystemObjects)
                {
                    if (target.ObjectType == FunctionCore.XmlFileSystemObjectType.Directory)
                    {
                        model.AddFolderToList(target.ObjectPath);
                    }
                    else
                    {
                        model.AddFileToList(target.ObjectPath);
                    }
                }
            }

            //Add BackgroundWorker
            this.backgroundWorker.WorkerSupportsCancellation = true;
            this.backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
            this.backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);

        }

        /// <summary>
        /// Sets the top panel, title, description and buttons each time the page loads, then
        /// flushes pending mouse clicks so clicks made while the page was busy are discarded.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // An ArgumentOutOfRangeException from any step is swallowed, and the steps after it
            // are skipped; the cursor reset after the catch still runs.
            try

            {
                //show TopPanel
                Helper.ShowTopPanel();

                //set Title
                Helper.SetTitleTB(QUALERIO.Pages.PageStrings.Del_files);
                // The FileErase edition text ends with a full stop; other editions add the "or go
                // back" sentence, because FileErase hides the back button below.
                if (MainWindow.ProductName == QUALERIO.Properties.Resources.FileEraseEdition)
                {
                    DescTB.Text = QUALERIO.Pages.PageStrings.DescFiles + QUALERIO.Pages.PageStrings.DescChooseMethod + ".";
                }
                else
                {
                    DescTB.Text = QUALERIO.Pages.PageStrings.DescFiles + QUALERIO.Pages.PageStrings.DescChooseMethod + QUALERIO.Pages.PageStrings.DescChooseMethodOrGoBack;
                }

                Helper.LoadPageButtons();
                // Changing the description when started from FileShredder.
                if (FunctionCore.Constants.CommandLineArgs.StartedFromFileShredder == true)
                {
                    // Assigned after the edition-based text above, so the file shredder
                    // description wins when both apply.
                    DescTB.Text = QUALERIO.Pages.PageStrings.DescFileshredder;
                }

                if (MainWindow.ProductName == QUALERIO.Properties.Resources.FileEraseEdition)
                {
                    //hide back button on first page of FileErase
                    (Helper.FindElement("BackButton", MainWindow.main) as Button).Visibility = Visibility.Hidden;
                }
                // Rows prefilled in the constructor make the drag-and-drop hint unneeded.
                if (model.Files.Count != 0)
                {
                    DragDropDesc.Visibility = Visibility.Hidden;
                }

            }
            catch (ArgumentOutOfRangeException)
            {
            }
            //http://stackoverflow.com/questions/5541329/flush-pending-mouse-clicks-in-c-sharp-wpf
            Helper.FlushMouseMessages();
            //show standard mouse cursor
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;

        }
        /// <summary>
        /// Always returns 2; assignments are discarded.
        /// </summary>
        public static int HelpTopicId { get { return 2; } set { } }

        /// <summary>
        /// Returns false only when Function.TasksToExecute rejects the deletion task. In that case
        /// the selection is cleared again and Next_clicked stays on this page.
        /// </summary>
        public bool ApplyChanges()
        {
            //show wait mouse cursor
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            // Cleared first so rows removed from the grid since the last call are not carried into
            // the task.
            DeleteFilesFolders.Instance.ClearUserSelectedItems();

            foreach (FileSystemObjectDataGridViewRow row in model.Files)
            {
                // The full path joins folder and name with a backslash, for example "C:\Docs" and
                // "a.txt" give "C:\Docs\a.txt".
                var t = new FunctionCore.XmlFileSystemObject
                {
                    ObjectType = row.ObjectType,
                    ObjectPath = row.FileSystemObjectPath + "\\" + row.FileSystemObjectName,
                    Size = row.FileSystemObjectSize
                };
                DeleteFilesFolders.Instance.AddUserSelectedFileSystemObject(t);
            }

            // With items selected the task is added; with none it is removed from the queue, so an
            // emptied list leaves no deletion task behind.
            if (DeleteFilesFolders.Instance.UserSelectedItemCount > 0)
            {
                if (!Function.TasksToExecute.Add(DeleteFilesFolders.Instance.EngineTask))
                {
                    DeleteFilesFolders.Instance.ClearUserSelectedItems();
                    //show standard mouse cursor
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
                    return false;
                }
            }
            else if (DeleteFilesFolders.Instance.UserSelectedFileSystemObjects.Count == 0)
            {
                Function.TasksToExecute.Remove(DeleteFilesFolders.Instance.EngineTask);
            }

            // The page counts as saved once its rows are in the deletion task.
            MainWindow.main.IsDirty = false;
            DragDropDesc.Visibility = Visibility.Visible;
            //show standard mouse cursor
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;

            return true;
        }

        #region UI-Methods

        #region DRAGDROP

        //take the full file name as argument when user drag file and drop it on our listbox

        private void StackPanel_Drop(object sender, System.Windows.DragEventArgs e)
        {
            // Non-file drops such as text are ignored.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // FileDrop data is an array of full paths, which may mix files and folders; DoWork
                // tells them apart on disk.
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                AddFileButton.IsEnabled         = false;
                AddFolderButton.IsEnabled       = false;
                RemoveFileButton.IsEnabled      = false;
                CustomProgress.customProgress.Visibility = Visibility.Visible;
                Progressparent.Visibility       = Visibility.Visible;
                FilesList.IsEnabled             = false;
                Helper.DisableNextButton();
                // While a load is running the dropped paths are discarded. The controls disabled
                // above stay disabled until that load's completion calls DataToUI.
                if (backgroundWorker.IsBusy)
                {
                    return;
                }
                DragDropDesc.Visibility         = Visibility.Hidden;
                if (!backgroundWorker.IsBusy)
                {
                    backgroundWorker.RunWorkerAsync(files);
                }
                MainWindow.main.IsDirty         = true;
            }
        }
        

        #endregion DRAGDROP

        #region ADDFILEBUTTON

        // add files to fileselection Tree
        private void AddFileButton_Click(object sender, RoutedEventArgs e)
        {
            // Multiselect lets one dialog return several files; DoWork walks FileNames in order.
            OpenFileDialog FileDialog = new OpenFileDialog
            {
                Multiselect         = true,
                Title               = QUALERIO.Pages.PageStrings.AddFile,
                DereferenceLinks    = false //don't select file a shortcut point to
            };

            var result = FileDialog.ShowDialog();
            if (result == true)
            {
                
                AddFileButton.IsEnabled             = false;
                AddFolderButton.IsEnabled           = false;
                RemoveFileButton.IsEnabled          = false;
                CustomProgress.customProgress.Visibility = Visibility.Visible;
                Progressparent.Visibility           = Visibility.Visible;
                FilesList.IsEnabled                 = false;
                Helper.DisableNextButton();
                if (backgroundWorker.IsBusy)
                {
                    return;
                }
                DragDropDesc.Visibility             = Visibility.Hidden;
                if (!backgroundWorker.IsBusy)
                {
                    // The whole dialog is passed, so DoWork chooses the file branch by the
                    // argument's type and reads FileNames from it.
                    backgroundWorker.RunWorkerAsync(FileDialog);
                }
                MainWindow.main.IsDirty             = true;
            }
        }


        #endregion ADDFILEBUTTON

        #region ADDFOLDERBUTTON

        private void AddFolderButton_Click(object sender, RoutedEventArgs e)
        {
            // As a multiselect folder picker, FileNames holds folder paths, which DoWork sends to
            // AddFolderToList.
            CommonOpenFileDialog FileDialog = new CommonOpenFileDialog
            {
                IsFolderPicker      = true,
                Multiselect         = true,
                NavigateToShortcut  = false // don't select folder a shortcut point to
            };
            // A cancelled dialog returns before any control is disabled, so the page stays as it
            // was.
            if (FileDialog.ShowDialog() != CommonFileDialogResult.Ok)
            {
                return;
            }

            AddFileButton.IsEnabled             = false;
            AddFolderButton.IsEnabled           = false;
            RemoveFileButton.IsEnabled          = false;
            CustomProgress.customProgress.Visibility     = Visibility.Visible;
            Progressparent.Visibility           = Visibility.Visible;
            FilesList.IsEnabled                 = false;
            Helper.DisableNextButton();
            if (backgroundWorker.IsBusy)
            {
                return;
            }
            DragDropDesc.Visibility             = Visibility.Hidden;
            // Unlike the drop and add-file handlers, the busy check above is the only guard before
            // this start.
            backgroundWorker.RunWorkerAsync(FileDialog);
            MainWindow.main.IsDirty             = true;
        }


        #endregion ADDFOLDERBUTTON

        #region DELETE

        // delete selected files and folders in fileselection tree. used not only in this page, but also in FilesFoldersMenu and FileEraseMenu
        public void Delete()
        {
            //show wait mouse cursor
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            // The selection is copied first, because removing rows changes SelectedItems while it
            // would still be enumerated.
            foreach (FileSystemObjectDataGridViewRow row in FilesList.SelectedItems.Cast<object>().ToArray())
            {
                model.Files.Remove(row);
            }
            // An emptied list also clears the dirty flag and shows the drag-and-drop hint again.
            if (FilesList.Items.Count == 0)
            {
                Helper.DisableNextButton();
                MainWindow.main.IsDirty     = false;
                DragDropDesc.Visibility     = Visibility.Visible;
                RemoveFileButton.IsEnabled  = false;
            }
            //show standard mouse cursor
            System.Windows.Input.Mouse.OverrideCursor   = System.Windows.Input.Cursors.Arrow;
        }
        #endregion DELETE

        #region REMOVEFILEFOLDERBUTTON

        // delete items from fileselectiontree
        private void RemoveFileFolderButton_Click(object sender, RoutedEventArgs e)
        {
            //show wait mouse cursor
            System.Windows.Input.Mouse.OverrideCursor   = System.Windows.Input.Cursors.Wait;

            // Same removal as Delete, but emptiness is judged by model.Files rather than by the
            // grid's Items.
            foreach (FileSystemObjectDataGridViewRow item in FilesList.SelectedItems.Cast<object>().ToArray())
            {
                model.Files.Remove(item);
            }

            if (model.Files.Count == 0)
            {
                Helper.DisableNextButton();
                MainWindow.main.IsDirty     = false;
                DragDropDesc.Visibility     = Visibility.Visible;
                RemoveFileButton.IsEnabled  = false;
            }

            //show standard mouse cursor
            System.Windows.Input.Mouse.OverrideCursor   = System.Windows.Input.Cursors.Arrow;
        }
        #endregion REMOVEFILEFOLDERBUTTON

        #region SELECTALLMETHOD

        /// <summary>
        /// Selects every row in the grid, for example before Delete or the remove button.
        /// </summary>
        public void SelectAll()
        {
            //show wait mouse cursor
            System.Windows.Input.Mouse.OverrideCursor   = System.Windows.Input.Cursors.Wait;

            FilesList.SelectAll();

            //show standard mouse cursor
            System.Windows.Input.Mouse.OverrideCursor   = System.Windows.Input.Cursors.Arrow;
        }
        #endregion SELECTALLMETHOD

        #endregion UI-Methods

        #region ASYNC

        /// <summary>
        /// CancelAsync only sets CancellationPending; DoWork checks it before each item, so the
        /// item being added still finishes.
        /// </summary>
        public void cancelBGWorker()
        {
            if (backgroundWorker != null)
            {
                backgroundWorker.CancelAsync();
            }
            else
            {
                backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
            }
        }
        // Re-enables the page when the bw finishes loading
        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled load keeps the rows it added and re-enables the controls at once.
            if (e.Cancelled)
            {
                // Cancelled runs re-enable the controls at once, without posting through the
                // dispatcher.
                DataToUI();
                return;
            }
            if (backgroundWorker != null)
            {
                // Queued at Render priority, the same priority as the progress updates DoWork
                // posts, so those earlier label updates are processed before the controls come
                // back.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (Action)(() =>
                {
                    DataToUI();
                }));
            }
        }

        /// <summary>
        /// Undoes the disabling done before RunWorkerAsync in the drop and add handlers; Remove is
        /// enabled even when the list came back empty, Next only when it holds rows.
        /// </summary>
        private void DataToUI()
        {
            // Next is enabled first and then disabled again when the model holds no rows.
            Helper.EnableNextButton();
            Files.Clear();
            AddFileButton.IsEnabled             = true;
            AddFolderButton.IsEnabled           = true;
            RemoveFileButton.IsEnabled          = true;
            CustomProgress.customProgress.Visibility     = Visibility.Hidden;
            Progressparent.Visibility           = Visibility.Hidden;
            FilesList.IsEnabled                 = true;
            Helper.EnableNextButton();
            if (model.Files.Count == 0)
            {
                Helper.DisableNextButton();
            }
        }

        /// <summary>
        /// Runs on a worker thread. The argument's exact type chooses the branch: OpenFileDialog
        /// for files, CommonOpenFileDialog for folders, a single string for one folder, and a
        /// string array for dropped paths.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The button click leaves the Hand cursor from Button_MouseEnter, so a reset to Arrow
            // is posted to the UI thread.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (Action)(() =>
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }));
            // The comparison is by exact type, so a subclass of these dialogs matches no branch
            // and nothing is added.
            if (e.Argument.GetType() == typeof(OpenFileDialog))
            {
                OpenFileDialog FileDialog = e.Argument as OpenFileDialog;
                // Counts from 1 so the label shows how many items are done. With 3 files the label
                // reads "1 of 3", "2 of 3", then "3 of 3".
                int i =1;
                foreach (var item in FileDialog.FileNames)
                {
                    if (backgroundWorker.CancellationPending == true)
                    {
                        e.Cancel = true;
                        return;
                    }
                    model.AddFileToList(item);
                    // The posted lambda captures a copy of i, so the label shows the count of the
                    // item just added.
                    int done = i;
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (Action)(() =>
                    {
                        this.percentageTB.Text = (done) + " " + QUALERIO.Pages.PageStrings.of + " " + FileDialog.FileNames.Count();
                    }));
                    i++;
                    // Posted after the text update at the same priority, so it runs after the new
                    // text is set.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (Action)(() =>
                    {
                        this.percentageTB.Refresh();
                    }));
                }
                i = 0;
            }
            else if (e.Argument.GetType() == typeof(CommonOpenFileDialog))
            {
                CommonOpenFileDialog FileDialog = e.Argument as CommonOpenFileDialog;
                // Same progress counting as the file branch, for folders chosen in the picker.
                int i = 1;
                foreach (var item in FileDialog.FileNames)
                {
                    if (backgroundWorker.CancellationPending == true)
                    {
                        e.Cancel = true;
                        return;
                    }
                    model.AddFolderToList(item);
                    int done = i;
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (Action)(() =>
                    {
                        this.percentageTB.Text = (done) + " " + QUALERIO.Pages.PageStrings.of + " " + FileDialog.FileNames.Count();
                    }));
                    i++;
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (Action)(() =>
                    {
                        this.percentageTB.Refresh();
                    }));
                }
                i = 0;
            }
            else if (e.Argument.GetType() == typeof(string))
            {
                // The cancel flag is checked both before and after the single add, so a cancel
                // during the add still marks the run as cancelled.
                if (backgroundWorker.CancellationPending == true)
                {
                    e.Cancel = true;
                    return;
                }
                string FileName = e.Argument as string;
                model.AddFolderToList(FileName);
                if (backgroundWorker.CancellationPending == true)
                {
                    e.Cancel = true;
                    return;
                }
            }
            else if (e.Argument.GetType() == typeof(string[]))
            {
                // Dropped paths show no progress text; only the dialog branches update the label.
                foreach (var item in e.Argument as string[])
                {
                    if (backgroundWorker.CancellationPending == true)
                    {
                        e.Cancel = true;
                        return;
                    }
                    // Dropped paths are split by what they are on disk: folders go to
                    // AddFolderToList, everything else to AddFileToList.
                    if (!Directory.Exists(item))
                    {
                        model.AddFileToList(item);
                    }
                    else
                    {
                        model.AddFolderToList(item);
                    }
                }
            }
            // A cancel requested after the last item still marks the run as cancelled; the
            // controls are re-enabled all the same.
            if (backgroundWorker.CancellationPending == true)
            {
                e.Cancel = true;
                return;
            }
            
        }
        #endregion ASYNC

        #region NAVIGATION

        // button Next clicked: write infos into File System Objects Container, switch to method chooser
        public void Next_clicked()
        {
            // On success the Wait cursor is set before navigation to the method chooser.
            if (ApplyChanges())
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                // A new MethodChooserPage is created on each successful Next.
                MainWindow.main._mainFrame.Navigate(new MethodChooserPage());
            }
            else
            {
                //stay on the site and check the options
                MainWindow.main._mainFrame.Navigate(this);
            }
        }
        #endregion NAVIGATION

        #region TOOLSTRIP
        // Refresh clicked: Fileselectiontree update
        public void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            this.Refresh();
        }

        #endregion TOOLSTRIP

        #region OTHERMETHODS
        #region MOUSE METHODS

        // source: http://stackoverflow.com/a/10445538
        private void Button_MouseEnter(object sender, MouseEventArgs e)
        {
            // Set by the button's mouse enter handler and reset to Arrow on mouse leave.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        private void Button_MouseLeave(object sender, MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }
        #endregion MOUSE METHODS

        /// <summary>
        /// Only the left button may change the grid's selection. Every other button press is marked
        /// handled, so a right-click on an unselected row leaves the current selection unchanged.
        /// </summary>
        private void DataGridRow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // If the left-button of the mouse is pressed, allow the setting of the 
            // SelectedItem property of the DataGrid to be set to the current item.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }

            if (e.RightButton == MouseButtonState.Pressed)
            {
                // This will stop the bubbling of the PreviewMouseDown event, to prevent
                // the DataGrid from updating the SelectedItem property to the current item.
                e.Handled = true;
            }
            // Also covers middle and extra buttons, which the right-button branch above does not.
            e.Handled = true;
        }

        /// <summary>
        /// Starts at startObject itself, so a start object of the wanted type is returned
        /// unchanged. Returns null when no ancestor in the visual tree matches.
        /// </summary>
        public static DependencyObject GetVisualParentByType(DependencyObject startObject, Type type)
        {
            DependencyObject parent = startObject;
            // Walks up through VisualTreeHelper.GetParent until a match is found or the root's
            // null parent is reached.
            while (parent != null)
            {
                if (type.IsInstanceOfType(parent))
                    break;
                else
                    parent = VisualTreeHelper.GetParent(parent);
            }
            return parent;
        }
        #endregion OTHERMETHODS
    }
}
