using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using QUALERIO.Function;

namespace QUALERIO.Controls
{
    /// <summary>
    /// Shows a question of the engine with up to three buttons and keeps the answer in
    /// <see cref="MessageChannel.PressedButtonResult"/>.
    /// </summary>
    public partial class ThreeButtonMessageBox : Window
    {
        private readonly MessageChannel.QuestionParameter question;
        private bool answered;

        /// <summary>
        /// Creates the box for <paramref name="question"/>; a button with an empty text is hidden.
        /// </summary>
        public ThreeButtonMessageBox(MessageChannel.QuestionParameter question)
        {
            this.InitializeComponent();
            this.question = question;
            this.Title = question.Caption;
            this.MessageTB.Text = question.MessageText;
            SetButton(this.LeftButton, question.ButtonLeftText, question.ButtonLeftResult);
            SetButton(this.MiddleButton, question.ButtonMiddleText, question.ButtonMiddleResult);
            SetButton(this.RightButton, question.ButtonRightText, question.ButtonRightResult);
            // Any other icon value shows no image.
            Icon icon = question.MessageIcon == MessageChannel.EIcon.Information ? SystemIcons.Information
                : question.MessageIcon == MessageChannel.EIcon.Question ? SystemIcons.Question
                : question.MessageIcon == MessageChannel.EIcon.Warning ? SystemIcons.Warning
                : question.MessageIcon == MessageChannel.EIcon.Error ? SystemIcons.Error : null;
            if (icon == null)
            {
                this.IconImage.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Converts the icon handle to a WPF bitmap.
                this.IconImage.Source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
        }

        private static void SetButton(Button button, string text, string result)
        {
            button.Content = text;
            // The result is kept in Tag, so one click handler serves all three buttons.
            button.Tag = result;
            button.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The answer is stored before the window closes, so the caller reads it once the box
            // is gone.
            MessageChannel.PressedButtonResult = (string)((Button)sender).Tag;
            // Must be set before Close, because Closing runs inside Close and would otherwise
            // overwrite the answer with the default.
            this.answered = true;
            this.Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!this.answered)
            {
                // Closing without a button, for example with the title bar's close box, gives the
                // question's default answer.
                MessageChannel.PressedButtonResult = this.question.DefaultDialogResult;
            }
        }
    }
}
