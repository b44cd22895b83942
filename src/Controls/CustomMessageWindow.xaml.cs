using System;
using System.Windows;
using QUALERIO.Pages;

namespace QUALERIO.Controls
{
    /// <summary>
    /// A message with OK, or a question with Yes and No, optionally with Cancel or a Register button.
    /// </summary>
    public partial class CustomMessageWindow : Window
    {
        private readonly bool registerVisible;

        /// <summary>
        /// Creates the window for <paramref name="message"/>. Shown as a dialog, OK, Yes and Register
        /// answer true, No answers false, and Cancel, or OK next to Register, gives no answer.
        /// </summary>
        public CustomMessageWindow(string message, bool registerVisible = false, bool yesNo = false, bool CancelVisible = false)
        {
            this.InitializeComponent();
            this.registerVisible = registerVisible;
            this.Title = MainWindow.ProductName;
            this.MessageTB.Text = message;
            this.RegisterButton.Visibility = registerVisible ? Visibility.Visible : Visibility.Collapsed;
            this.NoButton.Visibility = yesNo ? Visibility.Visible : Visibility.Collapsed;
            this.CancelButton.Visibility = CancelVisible ? Visibility.Visible : Visibility.Collapsed;
            if (yesNo)
            {
                this.OkButton.Content = PageStrings.Yes;
            }
        }

        /// <summary>
        /// Closes the window with <paramref name="result"/>; a window not shown as a dialog just closes.
        /// </summary>
        protected void Answer(bool? result)
        {
            if (result.HasValue)
            {
                try
                {
                    this.DialogResult = result;
                    return;
                }
                catch (InvalidOperationException)
                {
                }
            }
            this.Close();
        }

        private void RegisterButton_Click(object sender, RoutedEventArgs e)
        {
            this.Answer(true);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Answer(this.registerVisible ? (bool?)null : true);
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            this.Answer(false);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Answer(null);
        }
    }
}
