using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FunctionCore;
using QUALERIO.Controls;
using Settings = QUALERIO.Function.Properties.Settings;

namespace QUALERIO.Pages
{
    /// <summary>
    /// In the preinstallation environment: shows the delete list loaded at start and runs it.
    /// </summary>
    public partial class PEStartPage : Page
    {
        /// <summary>Creates the page.</summary>
        public PEStartPage()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            this.InitializeComponent();
        }

        /// <summary>Help topic of the page.</summary>
        public static int HelpTopicId
        {
            get { return 12; }
            set { }
        }

        private NativeMethods.ESafeEraseMethode Method => (NativeMethods.ESafeEraseMethode)Enum.Parse(typeof(NativeMethods.ESafeEraseMethode), Settings.Default.StandardMethod);

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            Helper.ShowTopPanel();
            Helper.SetTitleTB(PageStrings.DeleteList);
            Helper.LoadPageButtons();
            this.DescTB.Text = PageStrings.DescPEStart;
            var method = new Constants.TMethod(this.Method);
            this.MethodTB.Text = PageStrings.Chosenmethod + method.Cycles + ": " + method.Name;
            MarkedForDeletionWindow.FillTree(this.TasksTree);
            Helper.FlushMouseMessages();
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Runs the delete list with its method after the usual warnings.
        /// </summary>
        public void DelNowButton_Click()
        {
            MethodChooserPage.methodchooser.SelectedMethod = this.Method;
            if (MethodChooserPage.ShowWarnings())
            {
                LastPage.AnalyseOnly = false;
                MainWindow.main._mainFrame.Navigate(new LastPage());
            }
        }

        /// <summary>Shows the list again.</summary>
        public void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            MarkedForDeletionWindow.FillTree(this.TasksTree);
        }
    }
}
