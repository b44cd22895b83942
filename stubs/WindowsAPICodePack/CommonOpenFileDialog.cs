// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (CommonOpenFileDialog), which is not served here.
// It hands on to the WinForms FolderBrowserDialog, which picks one folder on .NET Framework.
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    /// <summary>
    /// How a common file dialog was closed.
    /// </summary>
    public enum CommonFileDialogResult
    {
        /// <summary>Not shown yet.</summary>
        None,
        /// <summary>Closed with OK.</summary>
        Ok,
        /// <summary>Cancelled.</summary>
        Cancel
    }

    /// <summary>
    /// An open dialog that picks folders through the WinForms folder browser.
    /// </summary>
    public class CommonOpenFileDialog
    {
        #region Fields

        private readonly List<string> fileNames = new List<string>();

        #endregion

        #region Properties

        /// <summary>True to pick folders; the folder browser picks nothing else.</summary>
        public bool IsFolderPicker { get; set; }

        /// <summary>Several items may be picked; the folder browser gives one.</summary>
        public bool Multiselect { get; set; }

        /// <summary>True to follow shortcuts; the folder browser never picks a shortcut.</summary>
        public bool NavigateToShortcut { get; set; }

        /// <summary>The picked paths.</summary>
        public IEnumerable<string> FileNames => this.fileNames;

        #endregion

        #region Methods

        /// <summary>
        /// Shows the folder browser and keeps the picked folder.
        /// </summary>
        public CommonFileDialogResult ShowDialog()
        {
            this.fileNames.Clear();
            using (var dialog = new FolderBrowserDialog { ShowNewFolderButton = false })
            {
                if (dialog.ShowDialog() != DialogResult.OK || string.IsNullOrEmpty(dialog.SelectedPath))
                {
                    return CommonFileDialogResult.Cancel;
                }
                this.fileNames.Add(dialog.SelectedPath);
                return CommonFileDialogResult.Ok;
            }
        }

        #endregion
    }
}
