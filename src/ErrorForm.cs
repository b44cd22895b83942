using QUALERIO.Controls;
using QUALERIO.Pages;

namespace QUALERIO
{
    /// <summary>
    /// An error or warning with OK (true) and Cancel (false).
    /// </summary>
    public class ErrorForm : CustomMessageWindow
    {
        /// <summary>Creates the form for <paramref name="message"/>.</summary>
        public ErrorForm(string message)
            : base(message, false, true, false)
        {
            this.OkButton.Content = PageStrings.OK;
            this.NoButton.Content = PageStrings.Cancel;
        }
    }
}
