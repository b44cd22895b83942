using System.Linq;
using System.Windows;
using FunctionCore;
using QUALERIO.Function;
using QUALERIO.Function.Task;

namespace QUALERIO.Controls
{
    /// <summary>
    /// The last confirmation before drives are erased: lists the queued disks and areas and
    /// answers true only after the user confirmed the loss of their data.
    /// </summary>
    public partial class SecurityForm : Window
    {
        /// <summary>Creates the form for the queued drive erase.</summary>
        public SecurityForm()
        {
            this.InitializeComponent();
            this.Title = MainWindow.ProductName;
            foreach (XmlFileSystemObject target in TasksToExecute.MarkedForExecution.OfType<DiskEraseTask>().SelectMany(t => t.PredefinedAndUserTargetObjects))
            {
                this.TargetsList.Items.Add(string.Format("{0} {1} ({2})", target.ObjectName, target.ObjectMnemonicName, Helper.FormatSize(target.Size)));
            }
        }

        private void ConfirmBox_Changed(object sender, RoutedEventArgs e)
        {
            this.EraseButton.IsEnabled = this.ConfirmBox.IsChecked == true;
        }

        private void EraseButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void SecurityFormBackButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
