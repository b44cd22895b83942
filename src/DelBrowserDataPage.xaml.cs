/*
 * Shows a wizard page where the user picks browsers and kinds of browsing data to delete, and
 * turns those picks into engine tasks. On load, ShowToDeleteBrowser groups the child tasks of
 * DeleteInternetFiles by program and version, then shows and labels one checkbox per detected
 * browser family. Each category's Checked and Unchecked handlers add or remove fixed task GUIDs in
 * selectedActions for every browser box that is checked and enabled. ApplyChanges copies the
 * matching child tasks into TasksToExecute, and the shared MainWindow.main.IsDirty flag decides
 * whether a later load restores or rebuilds choices.
 */
namespace QUALERIO
{
    using FunctionCore;
    using QUALERIO.Function;
    using QUALERIO.NavigationAction;
    using QUALERIO.Pages;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Microsoft.Win32;
    using Function.Properties;

    public partial class DelBrowserDataPage : Page
    {
        /// <summary>
        /// Help Topic
        /// </summary>
        public static int HelpTopicId
        {
            // The setter discards any assigned value, so the topic id is the same for every
            // instance.
            get { return 3; }
            set { }
        }

        /// <summary>
        /// page variable of the deletebrowserdatapage.
        /// </summary>
        public static DelBrowserDataPage page;
        /// <summary>
        /// Variable which defines if CheckAll or UncheckAll Button was pressed
        /// </summary>
        bool UnCheckAll = false;

        public string notSupportedWarning;
        /// <summary>
        /// Dictionary key for one detected program. As a struct it compares by value, so two groups
        /// with the same name, version and supported flag are the same key.
        /// </summary>
        struct Browser
        {
            public string Name;
            public string DisplayVersion;
            /// <summary>
            /// Copied from the last task of its group in ShowToDeleteBrowser, so it reflects that
            /// task's support status.
            /// </summary>
            public bool InstalledProgramMajorVersionIsSupported;
        }

        /// <summary>
        /// GUIDs of chosen engine child tasks, filled by the category Checked handlers and matched
        /// against each child task's Id in ApplyChanges. The same GUID can be added more than once,
        /// and each Remove call takes out one occurrence.
        /// </summary>
        Collection<Guid> selectedActions = new Collection<Guid>();

        /// <summary>
        /// Constructor
        /// </summary>
        public DelBrowserDataPage()
        {
            // The wait cursor set here stays until Page_Loaded resets it to the arrow at its end.
            Mouse.OverrideCursor = Cursors.Wait;
            // Each new instance replaces the static reference, so it points to the most recently
            // constructed page.
            DelBrowserDataPage.page = this;
            InitializeComponent();
            selectedActions.Clear();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Only ArgumentOutOfRangeException is caught. The setup steps after the throwing call
            // are skipped, but the task reset and cursor restore below still run.
            try
            {
                Helper.ShowTopPanel();
                Helper.SetTitleTB(PageStrings.Del_Browserdata);
                /* Change Descriptiontext depending on which product */
                if (MainWindow.ProductName == Properties.Resources.BrowserPrivacyEdition)
                    DescTB.Text = PageStrings.DescBrowser + PageStrings.DescBrowser2 + PageStrings.DescChooseMethod + ".";
                else
                    DescTB.Text = PageStrings.DescBrowser + PageStrings.DescBrowser1 + PageStrings.DescBrowser2 + PageStrings.DescChooseMethod + PageStrings.DescChooseMethodOrGoBack;
                Helper.LoadPageButtons();
                ToDeleteBrowser.Text = PageStrings.ToDeleteBrowser;
                ToDeleteObjects.Text = PageStrings.ToDeleteObjects;
                // Runs before the TasksToExecute reset below, because it restores checkbox states
                // from Settings only while TasksToExecute is empty or IsDirty is set. Coming back
                // from a later page with tasks queued and IsDirty false leaves the boxes as they
                // were.
                ShowToDeleteBrowser();
                // Same edition test as the description text above; for that edition the main
                // window's BackButton is collapsed.
                if (MainWindow.ProductName == Properties.Resources.BrowserPrivacyEdition)
                    (Helper.FindElement("BackButton", MainWindow.main) as Button).Visibility = Visibility.Collapsed;
            }
            catch (ArgumentOutOfRangeException)
            {
            }

            // Tasks queued by an earlier ApplyChanges are dropped and IsDirty is set, so the next
            // ApplyChanges fills TasksToExecute afresh from selectedActions instead of appending
            // to the old list.
            if (TasksToExecute.Count != 0)
            {
                MainWindow.main.IsDirty = true;
                TasksToExecute.Clear();
            }
            Helper.FlushMouseMessages();
            Mouse.OverrideCursor = Cursors.Arrow;

        }
        /// <summary>
        /// Builds a map from each detected program and version to its supported tasks, then shows
        /// and labels the checkbox for each browser family found. If none of the three boxes ends
        /// up visible, it shows an error and navigates back.
        /// </summary>
        private void ShowToDeleteBrowser()
        {
            var childTasks = DeleteInternetFiles.Instance.EngineTask.ChildTasks;
            // Starts with an empty name so the first task never closes a group.
            Browser browser = new Browser() { Name = string.Empty, DisplayVersion = string.Empty, InstalledProgramMajorVersionIsSupported = false };
            Dictionary<Browser, List<BaseTask>> Browser_Action = new Dictionary<Browser, List<BaseTask>>();
            List<BaseTask> list = new List<BaseTask>();
            foreach (BaseTask t in childTasks)
            {
                // A change of name or version ends the current run. Tasks of one program must be
                // contiguous in ChildTasks, because an identical key seen again in a later run
                // would make Dictionary.Add throw ArgumentException.
                if (!(t.ProgramName.Equals(browser.Name) && t.DisplayProgramVersion.Equals(browser.DisplayVersion)))
                {
                    // Skipped for the first task, where the empty starting key has collected
                    // nothing yet.
                    if (browser.Name != string.Empty)
                    {
                        Browser_Action.Add(browser, list);
                        list = new List<BaseTask>();
                    }
                }
                browser.DisplayVersion = t.DisplayProgramVersion;
                browser.Name = t.ProgramName;
                browser.InstalledProgramMajorVersionIsSupported = t.InstalledProgramMajorVersionIsSupported;
                // Tasks of an unsupported program are not listed, so such a key maps to an empty
                // list. The loop below uses only the keys.
                if (browser.InstalledProgramMajorVersionIsSupported)
                    list.Add(t);
            }
            // Closes the final run. Example: tasks A1, A1, B2 give key A1 with two tasks and key
            // B2 with one. With no child tasks, a single key with empty name and version is added.
            Browser_Action.Add(browser, list);
            var e = Browser_Action.GetEnumerator();
            while(e.MoveNext())
            {
                // Matching is by substring of the program name. A later entry of the same family
                // overwrites the label and enabled state set by an earlier one.
                if (e.Current.Key.Name.Contains("Google"))
                {
                    /* Show Chrome Checkbox in panel */
                    DelChrome.Visibility = Visibility.Visible;
                    /* Restore State by Settings - no new tasks are loaded */
                    if (TasksToExecute.Count == 0 || MainWindow.main.IsDirty)
                        DelChrome.IsChecked = Settings.Default.DelChrome;

                    /* Add displayversion to content */
                    DelChrome.Content = e.Current.Key.Name + " " + e.Current.Key.DisplayVersion;
                    /* add notsupported if we are in a not supported version */
                    if (!e.Current.Key.InstalledProgramMajorVersionIsSupported)
                    {
                        DelChrome.Content += " " + PageStrings.NotSupported;
                        DelChrome.IsEnabled = false;
                    }
                }
                // Runs after every entry: until some entry has set DelChrome's label, the box is
                // kept unchecked and collapsed, even if a later entry shows it again.
                if (DelChrome.Content == null)
                {
                    DelChrome.IsChecked = false;
                    DelChrome.Visibility = Visibility.Collapsed;
                }
                if (e.Current.Key.Name.Contains("Mozilla"))
                {
                    DelFirefox.Visibility = Visibility.Visible;
                    if (TasksToExecute.Count == 0 || MainWindow.main.IsDirty)
                        DelFirefox.IsChecked = Settings.Default.DelFirefox;
                    DelFirefox.Content = e.Current.Key.Name + " " + e.Current.Key.DisplayVersion;
                    if (!e.Current.Key.InstalledProgramMajorVersionIsSupported)
                    {
                        DelFirefox.Content += " " + PageStrings.NotSupported;                            
                        DelFirefox.IsEnabled = false;
                    }
                }
                // Same rule for DelFirefox: it stays unchecked and collapsed until an entry has
                // given it a label.
                if (DelFirefox.Content == null)
                {
                    DelFirefox.IsChecked = false;
                    DelFirefox.Visibility = Visibility.Collapsed;
                }
                // Either name test feeds the same DelEdge box. Its label goes into the separate
                // DelEdgeContent text element, and no collapse step follows as it does for the
                // other two boxes.
                if (e.Current.Key.Name.Contains("Internet Explorer") || e.Current.Key.Name.Contains("Edge"))
                {
                    DelEdge.Visibility = Visibility.Visible;
                    if (TasksToExecute.Count == 0 || MainWindow.main.IsDirty)
                        DelEdge.IsChecked = Settings.Default.DelEdge;

                    DelEdgeContent.Text = e.Current.Key.Name + " " + e.Current.Key.DisplayVersion;
                    if (!e.Current.Key.InstalledProgramMajorVersionIsSupported)
                    {
                        DelEdgeContent.Text += " " + PageStrings.NotSupported;
                        DelEdge.IsEnabled = false;
                    }
                }
                // One log line per map key, including keys that matched no checkbox.
                ServiceInterface.WriteToLog("DelBrowserDataPage: add " + e.Current.Key.Name + " " + e.Current.Key.DisplayVersion + " " + (e.Current.Key.InstalledProgramMajorVersionIsSupported ? "supported" : "not supported"));
            }

            /* No supported browser shown: report it and go back */
            if (DelFirefox.Visibility != Visibility.Visible && DelChrome.Visibility != Visibility.Visible && DelEdge.Visibility != Visibility.Visible)
            {
                // String.Format inserts the product name into the localized message.
                ErrorForm errorForm = new ErrorForm(String.Format(PageStrings.NoSupportedBrowser, MainWindow.ProductName));
                errorForm.Show();
                ServiceInterface.WriteToLog("No supported Browser found");
                MainWindow.main._mainFrame.GoBack();
                return;
            }
        }
        /// <summary>
        /// Adds the selected tasks to the tasks to execute.
        /// </summary>
        /// <returns>whenever or whenever not the apply-clicked-method was successful or not</returns>
        public bool ApplyChanges()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            bool tasknotsupported = false;
            string standardmessage = string.Empty;

            // Iterates ChildTasks rather than selectedActions, so each task is added at most once
            // per call, in engine order. Example: selectedActions {X, Y, X} with ChildTasks
            // ordered Y, X adds Y then X.
            foreach (BaseTask child_task in DeleteInternetFiles.Instance.EngineTask.ChildTasks)
            {
                if (selectedActions.Contains(child_task.Id))
                {
                    TasksToExecute.Add(child_task);
                }
            }
            /* if we got tasks that are not supported, we show the errorform here */
            if (!string.IsNullOrEmpty(standardmessage) && !tasknotsupported)
            {
                tasknotsupported = true;
                ErrorForm errorForm = new ErrorForm(standardmessage);
                errorForm.Show();
            }
            // Clearing IsDirty lets Page_Loaded spot a return visit: if tasks are still queued
            // then, it sets IsDirty again and empties TasksToExecute.
            MainWindow.main.IsDirty = false;
            Mouse.OverrideCursor = Cursors.Arrow;
            return true;
        }

        public void Next_clicked()
        {
            if (this.ApplyChanges())
            {
                // The wait cursor is set before navigating and is not reset in this method.
                Mouse.OverrideCursor = Cursors.Wait;
                MainWindow.main._mainFrame.Navigate(new MethodChooserPage());
            }
            else
                MainWindow.main._mainFrame.Navigate(this);
        }

        /// <summary>
        /// Adds this category's task GUIDs for each browser box that is checked and enabled, then
        /// enables Next. The casts of IsChecked assume two-state boxes; a null IsChecked would
        /// throw InvalidOperationException.
        /// </summary>
        private void DelHistory_Checked(object sender, RoutedEventArgs e)
        {
            if (!(bool)DelHistory.IsChecked)
                return;

            /* if no browsers are checked, return; */
            if (!(bool)DelChrome.IsChecked && !(bool)DelEdge.IsChecked && !(bool)DelFirefox.IsChecked)
            {
                // With no browser selected there is nothing to queue, so Next is disabled and the
                // page is marked clean.
                Helper.DisableNextButton();
                MainWindow.main.IsDirty = false;
                return;
            }

            if ((bool)DelEdge.IsChecked && DelEdge.IsEnabled)
            {
                // In this category DelEdge contributes two task ids, while every other browser and
                // category pair contributes one. DelHistory_Unchecked removes the same two.
                selectedActions.Add(new System.Guid("F2451503-CF67-401c-B6EB-1B933781939A"));
                selectedActions.Add(new System.Guid("68C8094D-92B2-4664-9328-D733016DA2AB"));
            }
            if ((bool)DelFirefox.IsChecked && DelFirefox.IsEnabled)
            {
                selectedActions.Add(new System.Guid("5114AE58-3E65-45c5-BE99-41CB93D631F8"));
            }
            if ((bool)DelChrome.IsChecked && DelChrome.IsEnabled)
            {
                selectedActions.Add(new System.Guid("AF431905-235A-4337-9175-ED96F73A6BDB"));
            }
            // Next is enabled even when every checked browser box is disabled and nothing was
            // added.
            Helper.EnableNextButton();
            MainWindow.main.IsDirty = true;
        }

        /// <summary>
        /// Resets the all/none toggle to its CheckAll state, then removes this category's GUIDs for
        /// browsers that are still checked and enabled.
        /// </summary>
        private void DelHistory_Unchecked(object sender, RoutedEventArgs e)
        {
            UnCheckAll = false;
            CheckAll.Visibility = Visibility.Visible;
            UncheckAll.Visibility = Visibility.Collapsed;

            // The browser test matches the one under which DelHistory_Checked added these GUIDs.
            if ((bool)DelEdge.IsChecked && DelEdge.IsEnabled)
            {
                selectedActions.Remove(new System.Guid("F2451503-CF67-401c-B6EB-1B933781939A"));
                selectedActions.Remove(new System.Guid("68C8094D-92B2-4664-9328-D733016DA2AB"));
            }
            if ((bool)DelFirefox.IsChecked && DelFirefox.IsEnabled)
                selectedActions.Remove(new System.Guid("5114AE58-3E65-45c5-BE99-41CB93D631F8"));

            if ((bool)DelChrome.IsChecked && DelChrome.IsEnabled)
                selectedActions.Remove(new System.Guid("AF431905-235A-4337-9175-ED96F73A6BDB"));

            // Count covers every category, so Next stays enabled while any other category still
            // has a GUID queued.
            if (selectedActions.Count == 0)
            {
                Helper.DisableNextButton();
                MainWindow.main.IsDirty = false;
            }
        }

        /// <summary>
        /// Same steps as DelHistory_Checked, with one GUID per browser for this category.
        /// </summary>
        private void DelDownloadHistory_Checked(object sender, RoutedEventArgs e)
        {
            if (!(bool)DelDownloadHistory.IsChecked)
                return;
            /* if no browsers are checked, return; */
            if (!(bool)DelChrome.IsChecked && !(bool)DelEdge.IsChecked && !(bool)DelFirefox.IsChecked)
            {
                Helper.DisableNextButton();
                MainWindow.main.IsDirty = false;
                return;
            }
            if ((bool)DelEdge.IsChecked && DelEdge.IsEnabled)
                selectedActions.Add(new System.Guid("452BA196-319E-4AE4-BB10-CB1118838062"));

            if ((bool)DelFirefox.IsChecked && DelFirefox.IsEnabled)
                selectedActions.Add(new System.Guid("375760D8-9BBC-4697-9CA4-E28777FEE656"));

            if ((bool)DelChrome.IsChecked && DelChrome.IsEnabled)
                selectedActions.Add(new System.Guid("53aa5d82-1204-4d1b-b640-13a11f6096ba"));

            Helper.EnableNextButton();
            MainWindow.main.IsDirty = true;
        }

        /// <summary>
        /// Mirror of DelDownloadHistory_Checked: resets the toggle, then removes the same GUIDs
        /// under the same browser tests.
        /// </summary>
        private void DelDownloadHistory_Unchecked(object sender, RoutedEventArgs e)
        {
            UnCheckAll = false;
            CheckAll.Visibility = Visibility.Visible;
            UncheckAll.Visibility = Visibility.Collapsed;
            if ((bool)DelEdge.IsChecked && DelEdge.IsEnabled)
                selectedActions.Remove(new System.Guid("452BA196-319E-4AE4-BB10-CB1118838062"));

            if ((bool)DelFirefox.IsChecked && DelFirefox.IsEnabled)
                selectedActions.Remove(new System.Guid("375760D8-9BBC-4697-9CA4-E28777FEE656"));

            if ((bool)DelChrome.IsChecked && DelChrome.IsEnabled)
                selectedActions.Remove(new System.Guid("53aa5d82-1204-4d1b-b640-13a11f6096ba"));

            if (selectedActions.Count == 0)
            {
                Helper.DisableNextButton();
                MainWindow.main.IsDirty = false;
            }
        }

        /// <summary>
        /// Same steps as DelHistory_Checked, with one GUID per browser for cookies.
        /// </summary>
        private void DelCookies_Checked(object sender, RoutedEventArgs e)
        {
            if (!(bool)DelCookies.IsChecked)
                return;
            /* if no browsers are checked, return; */
            if (!(bool)DelChrome.IsChecked && !(bool)DelEdge.IsChecked && !(bool)DelFirefox.IsChecked)
            {
                Helper.DisableNextButton();
                MainWindow.main.IsDirty = false;
                return;
            }
            if ((bool)DelEdge.IsChecked && DelEdge.IsEnabled)
                selectedActions.Add(new System.Guid("512FFC26-3417-496a-9D04-9E7BCD20DE09"));

            if ((bool)DelFirefox.IsChecked && DelFirefox.IsEnabled)
                selectedActions.Add(new System.Guid("45232718-1422-4edf-83BC-A431C6C8AE34"));

            if ((bool)DelChrome.IsChecked && DelChrome.IsEnabled)
                selectedActions.Add(new System.Guid("3FA42A6B-496E-41c9-ABF4-BA5CDCCF5093"));

            Helper.EnableNextButton();
            MainWindow.main.IsDirty = true;
        }

        /// <summary>
        /// Mirror of DelCookies_Checked, removing the same GUIDs under the same browser tests.
        /// </summary>
        private void DelCookies_Unchecked(object sender, RoutedEventArgs e)
        {
            UnCheckAll = false;
            CheckAll.Visibility = Visibility.Visible;
            UncheckAll.Visibility = Visibility.Collapsed;
            if ((bool)DelEdge.IsChecked && DelEdge.IsEnabled)
                selectedActions.Remove(new System.Guid("512FFC26-3417-496a-9D04-9E7BCD20DE09"));

            if ((bool)DelFirefox.IsChecked && DelFirefox.IsEnabled)
                selectedActions.Remove(new System.Guid("45232718-1422-4edf-83BC-A431C6C8AE34"));

            if ((bool)DelChrome.IsChecked && DelChrome.IsEnabled)
                selectedActions.Remove(new System.Guid("3FA42A6B-496E-41c9-ABF4-BA5CDCCF5093"));

            if (selectedActions.Count == 0)
            {
                Helper.DisableNextButton();
                MainWindow.main.IsDirty = false;
            }
        }

        /// <summary>
        /// Same steps as DelHistory_Checked, with one GUID per browser for the cache.
        /// </summary>
        private void DelCache_Checked(object sender, RoutedEventArgs e)
        {
            if (!(bool)DelCache.IsChecked)
                return;
            /* if no browsers are checked, return; */
            if (!(bool)DelChrome.IsChecked && !(bool)DelEdge.IsChecked && !(bool)DelFirefox.IsChecked)
            {
                Helper.DisableNextButton();
                MainWindow.main.IsDirty = false;
                return;
            }
            if ((bool)DelEdge.IsChecked && DelEdge.IsEnabled)
                selectedActions.Add(new System.Guid("CE1A1A48-1109-4852-9B63-D1BE6AE07DF9"));

            if ((bool)DelFirefox.IsChecked && DelFirefox.IsEnabled)
                selectedActions.Add(new System.Guid("6B1D499B-CB60-4f23-A5DD-AC8CA0630AB3"));

            if ((bool)DelChrome.IsChecked && DelChrome.IsEnabled)
                selectedActions.Add(new System.Guid("1EEDD796-26D4-4f08-9170-968BAFFBE85A"));

            Helper.EnableNextButton();
            MainWindow.main.IsDirty = true;
        }

        /// <summary>
        /// Mirror of DelCache_Checked, removing the same GUIDs under the same browser tests.
        /// </summary>
        private void DelCache_Unchecked(object sender, RoutedEventArgs e)
        {
            UnCheckAll = false;
            CheckAll.Visibility = Visibility.Visible;
            UncheckAll.Visibility = Visibility.Collapsed;
            if ((bool)DelEdge.IsChecked && DelEdge.IsEnabled)
                selectedActions.Remove(new Guid("CE1A1A48-1109-4852-9B63-D1BE6AE07DF9"));

            if ((bool)DelFirefox.IsChecked && DelFirefox.IsEnabled)
                selectedActions.Remove(new System.Guid("6B1D499B-CB60-4f23-A5DD-AC8CA0630AB3"));

            if ((bool)DelChrome.IsChecked && DelChrome.IsEnabled)
                selectedActions.Remove(new System.Guid("1EEDD796-26D4-4f08-9170-968BAFFBE85A"));

            if (selectedActions.Count == 0)
            {
                Helper.DisableNextButton();
                MainWindow.main.IsDirty = false;
            }
        }

        /// <summary>
        /// Same steps as DelHistory_Checked, with one GUID per browser for passwords.
        /// </summary>
        private void DelPasswords_Checked(object sender, RoutedEventArgs e)
        {
            if (!(bool)DelPasswords.IsChecked)
                return;
            /* if no browsers are checked, return; */
            if (!(bool)DelChrome.IsChecked && !(bool)DelEdge.IsChecked && !(bool)DelFirefox.IsChecked)
            {
                Helper.DisableNextButton();
                MainWindow.main.IsDirty = false;
                return;
            }
            if ((bool)DelEdge.IsChecked && DelEdge.IsEnabled)
                selectedActions.Add(new System.Guid("DE666B05-ED4B-4bea-A16A-50B3B6A3ADC3"));

            if ((bool)DelFirefox.IsChecked && DelFirefox.IsEnabled)
                selectedActions.Add(new System.Guid("4FC76DA0-6A89-4a3e-83C4-D4DF05DE22BF"));

            if ((bool)DelChrome.IsChecked && DelChrome.IsEnabled)
                selectedActions.Add(new System.Guid("B3D6ACA9-81E2-4aa1-9EEB-D6555A93457B"));

            Helper.EnableNextButton();
            MainWindow.main.IsDirty = true;
        }

        /// <summary>
        /// Mirror of DelPasswords_Checked, removing the same GUIDs under the same browser tests.
        /// </summary>
        private void DelPasswords_Unchecked(object sender, RoutedEventArgs e)
        {
            UnCheckAll = false;
            CheckAll.Visibility = Visibility.Visible;
            UncheckAll.Visibility = Visibility.Collapsed;
            if ((bool)DelEdge.IsChecked && DelEdge.IsEnabled)
                selectedActions.Remove(new System.Guid("DE666B05-ED4B-4bea-A16A-50B3B6A3ADC3"));

            if ((bool)DelFirefox.IsChecked && DelFirefox.IsEnabled)
                selectedActions.Remove(new System.Guid("4FC76DA0-6A89-4a3e-83C4-D4DF05DE22BF"));

            if ((bool)DelChrome.IsChecked && DelChrome.IsEnabled)
                selectedActions.Remove(new System.Guid("B3D6ACA9-81E2-4aa1-9EEB-D6555A93457B"));

            if (selectedActions.Count == 0)
            {
                Helper.DisableNextButton();
                MainWindow.main.IsDirty = false;
            }
        }
        private void DelBookmarks_Checked(object sender, RoutedEventArgs e)
        {
            // Unlike the other categories, an unchecked box here disables Next. When no browser is
            // checked, Next is disabled as in the other categories.
            if (!(bool)DelBookmarks.IsChecked)
            {
                Helper.DisableNextButton();
                MainWindow.main.IsDirty = false;
                return;
            }
            /* if no browsers are checked, return; */
            if (!(bool)DelChrome.IsChecked && !(bool)DelEdge.IsChecked && !(bool)DelFirefox.IsChecked)
            {
                Helper.DisableNextButton();
                MainWindow.main.IsDirty = false;
                return;
            }

            if ((bool)DelEdge.IsChecked && DelEdge.IsEnabled)
                selectedActions.Add(new System.Guid("0914DC01-88C1-4821-80C2-9E4BBF1C3363"));

            if ((bool)DelFirefox.IsChecked && DelFirefox.IsEnabled)
                selectedActions.Add(new System.Guid("DD9D585D-18FE-4BEA-9EDB-1FB004A82417"));

            if ((bool)DelChrome.IsChecked && DelChrome.IsEnabled)
                selectedActions.Add(new System.Guid("A39BFB92-6A82-43f2-9F9E-8A8052BA29DA"));

            Helper.EnableNextButton();
            MainWindow.main.IsDirty = true;
        }
        /// <summary>
        /// Mirror of DelBookmarks_Checked, removing the same GUIDs under the same browser tests.
        /// </summary>
        private void DelBookmarks_Unchecked(object sender, RoutedEventArgs e)
        {
            UnCheckAll = false;
            CheckAll.Visibility = Visibility.Visible;
            UncheckAll.Visibility = Visibility.Collapsed;
            if ((bool)DelEdge.IsChecked && DelEdge.IsEnabled)
                selectedActions.Remove(new System.Guid("0914DC01-88C1-4821-80C2-9E4BBF1C3363"));

            if ((bool)DelFirefox.IsChecked && DelFirefox.IsEnabled)
                selectedActions.Remove(new System.Guid("DD9D585D-18FE-4BEA-9EDB-1FB004A82417"));

            if ((bool)DelChrome.IsChecked && DelChrome.IsEnabled)
                selectedActions.Remove(new System.Guid("A39BFB92-6A82-43f2-9F9E-8A8052BA29DA"));

            if (selectedActions.Count == 0)
            {
                Helper.DisableNextButton();
                MainWindow.main.IsDirty = false;
            }
        }
        /// <summary>
        /// Rebuilds selectedActions from scratch by replaying the Checked handler of every checked
        /// category against the current browser boxes. Example: with History and Cache checked and
        /// only DelFirefox checked and enabled, it ends with one History GUID and one Cache GUID.
        /// Each replayed handler also sets Next and IsDirty, so the last one run decides them.
        /// </summary>
        private void Browser_CheckedChanged(object sender, RoutedEventArgs e)
        {
            selectedActions.Clear();
            /* Actions to do if these are changed */
            if ((bool)this.DelHistory.IsChecked)
                this.DelHistory_Checked(sender, e);
            if ((bool)this.DelDownloadHistory.IsChecked)
                this.DelDownloadHistory_Checked(sender, e);
            if ((bool)this.DelCookies.IsChecked)
                this.DelCookies_Checked(sender, e);
            if ((bool)this.DelCache.IsChecked)
                this.DelCache_Checked(sender, e);
            if ((bool)this.DelPasswords.IsChecked)
                this.DelPasswords_Checked(sender, e);
            if ((bool)this.DelBookmarks.IsChecked)
                this.DelBookmarks_Checked(sender, e);
        }

        /// <summary>
        /// Setting IsChecked to true raises a box's Checked event only when its state changes;
        /// boxes already checked raise nothing and add no GUIDs.
        /// </summary>
        private void CheckAll_Click(object sender, RoutedEventArgs e)
        {
            CheckAll.Visibility = Visibility.Collapsed;
            UncheckAll.Visibility = Visibility.Visible;
            this.DelHistory.IsChecked = true;
            this.DelDownloadHistory.IsChecked = true;
            this.DelCookies.IsChecked = true;
            this.DelCache.IsChecked = true;
            this.DelPasswords.IsChecked = true;
            this.DelBookmarks.IsChecked = true;
            // Set last so the next UncheckAll click clears everything at once.
            UnCheckAll = true;
        }

        /// <summary>
        /// Acts only when UnCheckAll is set; otherwise the click just sets it, so a second click is
        /// needed. Example: right after CheckAll_Click one click clears, but after a category was
        /// unchecked by hand it takes two.
        /// </summary>
        private void UncheckAll_Click(object sender, RoutedEventArgs e)
        {
            if (UnCheckAll)
            {
                // Setting IsChecked to false raises Unchecked for each box that was checked, and
                // those handlers reset UnCheckAll and the button visibility. The Clear below
                // empties selectedActions whatever those handlers removed.
                this.DelHistory.IsChecked = false;
                this.DelDownloadHistory.IsChecked = false;
                this.DelCookies.IsChecked = false;
                this.DelCache.IsChecked = false;
                this.DelPasswords.IsChecked = false;
                this.DelBookmarks.IsChecked = false;
                CheckAll.Visibility = Visibility.Visible;
                UncheckAll.Visibility = Visibility.Collapsed;
                selectedActions.Clear();
                
                Helper.DisableNextButton();
                MainWindow.main.IsDirty = false;
            }
            else
            {
                UnCheckAll = true;
            }
        }
        public void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            this.Refresh();
        }
    }
}
