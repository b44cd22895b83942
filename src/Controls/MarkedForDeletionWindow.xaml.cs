using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FunctionCore;
using QUALERIO.Function;
using QUALERIO.Pages;

namespace QUALERIO.Controls
{
    /// <summary>
    /// Lists the queued tasks with the objects each will erase.
    /// </summary>
    public partial class MarkedForDeletionWindow : Window
    {
        /// <summary>Creates the window with the current queue.</summary>
        public MarkedForDeletionWindow()
        {
            this.InitializeComponent();
            this.Title = PageStrings.DeletionList;
            FillTree(this.TasksTree);
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Fills <paramref name="tree"/> with the queued tasks and, under each, its objects.
        /// </summary>
        public static void FillTree(TreeView tree)
        {
            tree.Items.Clear();
            foreach (BaseTask task in TasksToExecute.MarkedForExecution)
            {
                var targets = task.PredefinedAndUserTargetObjects;
                var node = new TreeViewItem { Header = string.Format("{0} ({1})", task.Name, targets.Count) };
                foreach (XmlFileSystemObject target in targets)
                {
                    node.Items.Add(target.ToString());
                }
                tree.Items.Add(node);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
