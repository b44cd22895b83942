/*
 * Handles events for buttons defined in a resource dictionary. Each click handler passes its
 * sender and event arguments unchanged to the method of the same name on the static
 * MainWindow.main instance, so the window's logic runs as if the button belonged to it. Two mouse
 * handlers switch the application-wide cursor to a hand while the pointer is over a button.
 */
#pragma warning disable 1591

namespace GalroVia {
    
    
    /// <summary>
    /// Events
    /// </summary>
    public partial class Events : System.Windows.ResourceDictionary {
        
        /// <summary>
        /// BackToStart_Click handler
        /// </summary>
        private void BackToStart_Click(object sender, System.Windows.RoutedEventArgs e) {
            // MainWindow.main must be set before any click; while it is null, each of these click
            // handlers throws a NullReferenceException.
            QUALERIO.MainWindow.main.BackToStart_Click(sender, e);
        }
        
        /// <summary>
        /// BackButton_Click handler
        /// </summary>
        private void BackButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            QUALERIO.MainWindow.main.BackButton_Click(sender, e);
        }
        
        /// <summary>
        /// NextButton_Click handler
        /// </summary>
        private void NextButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            QUALERIO.MainWindow.main.NextButton_Click(sender, e);
        }
        
        /// <summary>
        /// FinishButton_Click handler
        /// </summary>
        private void FinishButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            QUALERIO.MainWindow.main.FinishButton_Click(sender, e);
        }
        
        /// <summary>
        /// DelNowButton_Click handler
        /// </summary>
        private void DelNowButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            QUALERIO.MainWindow.main.DelNowButton_Click(sender, e);
        }
        
        /// <summary>
        /// HelpButton_Click handler
        /// </summary>
        private void HelpButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            QUALERIO.MainWindow.main.HelpButton_Click(sender, e);
        }
        
        /// <summary>
        /// AbortButton_Click handler
        /// </summary>
        private void AbortButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            QUALERIO.MainWindow.main.AbortButton_Click(sender, e);
        }
        
        /// <summary>
        /// SaveButton_Click handler
        /// </summary>
        private void SaveButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            QUALERIO.MainWindow.main.SaveButton_Click(sender, e);
        }

        /// <summary>
        /// Button_MouseEnter handler
        /// </summary>
        private void Button_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
            // OverrideCursor applies to the whole application, not only to the button.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        /// <summary>
        /// Button_MouseLeave handler
        /// </summary>
        private void Button_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            // Arrow is set as an override rather than cleared with null, so the arrow stays in
            // force over every element until the cursor is set again.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }
    }
}

#pragma warning restore 1591
