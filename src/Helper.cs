using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using QUALERIO.Pages;

namespace QUALERIO
{
    /// <summary>
    /// Helpers of the pages: the main window's title and button bar, visual tree searches, sizes.
    /// </summary>
    public static class Helper
    {
        #region Main window

        /// <summary>
        /// Shows the buttons of the button bar that fit the page in the main window's frame.
        /// </summary>
        public static void LoadPageButtons()
        {
            MainWindow main = MainWindow.main;
            object page = main._mainFrame.Content;
            string name = page?.GetType().Name ?? string.Empty;
            bool running = page is LastPage last && last.IsRunning;
            bool finished = page is LastPage && !running;
            bool selection = name == nameof(DelFilesPage) || name == nameof(DelBrowserDataPage) || name == nameof(DelWinProgDataPage)
                || name == nameof(DelFreeSpacePage) || name == nameof(DelDrivesPage) || name == nameof(ScanPage);
            bool closing = name == nameof(ReportPage) || name == nameof(SettingsPage) || name == nameof(UpdateAboutPage);
            bool pe = FunctionCore.Helper.AmIPE();

            Show(main.BackButton, selection || closing || name == nameof(MethodChooserPage));
            Show(main.NextButton, selection);
            Show(main.DelNowButton, name == nameof(MethodChooserPage) || name == nameof(PEStartPage));
            Show(main.AbortButton, running || name == nameof(PEStartPage));
            Show(main.FinishButton, finished || closing);
            Show(main.SaveButton, finished && ((LastPage)page).ReportCanBeSaved);
            Show(main.HomeButton, !running && !pe && name != nameof(StartPage));
            Show(main.InfoButton, !running && !pe);
            Show(main.UpdateButton, !running && !pe);
            main.AbortButton.IsEnabled = true;
            if (name == nameof(PEStartPage) || (page is DelFilesPage files && files.FilesList.Items.Count > 0))
            {
                EnableNextButton();
            }
            else
            {
                DisableNextButton();
            }
        }

        /// <summary>
        /// Sets the resize mode of a window from its wanted caption buttons and gives it the product
        /// name as title when it has none.
        /// </summary>
        public static void LoadWindowButtonsAndTitle(Window window, bool minimize, bool maximize)
        {
            window.ResizeMode = maximize ? ResizeMode.CanResize : minimize ? ResizeMode.CanMinimize : ResizeMode.NoResize;
            if (string.IsNullOrEmpty(window.Title))
            {
                window.Title = MainWindow.ProductName;
            }
        }

        /// <summary>Shows the main window's top panel.</summary>
        public static void ShowTopPanel()
        {
            MainWindow.main.TopPanel.Visibility = Visibility.Visible;
        }

        /// <summary>Shows <paramref name="title"/> as the page title.</summary>
        public static void SetTitleTB(string title)
        {
            MainWindow.main.TitleTB.Text = title;
        }

        /// <summary>Enables the Next button (and with it Delete now).</summary>
        public static void EnableNextButton()
        {
            MainWindow.main.NextButton.IsEnabled = true;
        }

        /// <summary>Disables the Next button (and with it Delete now).</summary>
        public static void DisableNextButton()
        {
            MainWindow.main.NextButton.IsEnabled = false;
        }

        /// <summary>
        /// The element named <paramref name="name"/> in <paramref name="window"/>.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">The window holds no such element.</exception>
        public static FrameworkElement FindElement(string name, Window window)
        {
            return window.FindName(name) as FrameworkElement ?? throw new ArgumentOutOfRangeException(nameof(name), name, null);
        }

        private static void Show(UIElement element, bool visible)
        {
            element.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion

        #region Input and display

        [DllImport("user32.dll")]
        private static extern bool PeekMessage(out MSG msg, IntPtr hWnd, uint filterMin, uint filterMax, uint remove);

        /// <summary>
        /// Drops the mouse messages that queued up while the program was busy.
        /// </summary>
        public static void FlushMouseMessages()
        {
            const uint MouseFirst = 0x0200, MouseLast = 0x020E, Remove = 0x0001;
            while (PeekMessage(out MSG _, IntPtr.Zero, MouseFirst, MouseLast, Remove))
            {
            }
        }

        /// <summary>
        /// Lets <paramref name="element"/> render now.
        /// </summary>
        public static void Refresh(this UIElement element)
        {
            element.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));
        }

        /// <summary>
        /// Converts device independent units to pixels of the screen the main window is on.
        /// </summary>
        public static void TransformToPixels(double unitX, double unitY, out int pixelX, out int pixelY)
        {
            PresentationSource source = MainWindow.main != null ? PresentationSource.FromVisual(MainWindow.main) : null;
            Matrix matrix;
            if (source != null)
            {
                matrix = source.CompositionTarget.TransformToDevice;
            }
            else
            {
                using (var temporary = new HwndSource(new HwndSourceParameters()))
                {
                    matrix = temporary.CompositionTarget.TransformToDevice;
                }
            }
            pixelX = (int)(matrix.M11 * unitX);
            pixelY = (int)(matrix.M22 * unitY);
        }

        #endregion

        #region Visual tree

        /// <summary>
        /// Every element of type <typeparamref name="T"/> below <paramref name="parent"/>, parents first.
        /// </summary>
        public static List<T> GetVisualChildCollection<T>(object parent) where T : DependencyObject
        {
            var found = new List<T>();
            Collect(parent as DependencyObject, found);
            return found;
        }

        /// <summary>
        /// The nearest ancestor of type <typeparamref name="T"/> of <paramref name="child"/>, or null.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = child == null ? null : VisualTreeHelper.GetParent(child);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as T;
        }

        private static void Collect<T>(DependencyObject parent, List<T> found) where T : DependencyObject
        {
            if (parent == null)
            {
                return;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T match)
                {
                    found.Add(match);
                }
                Collect(child, found);
            }
        }

        #endregion

        #region Sizes

        /// <summary>
        /// Bytes in "GB", "MB" or "KB" (units of 1024); other units leave the bytes.
        /// </summary>
        public static double ConvertSize(double bytes, string unit)
        {
            switch (unit)
            {
                case "GB":
                    return bytes / 1024 / 1024 / 1024;
                case "MB":
                    return bytes / 1024 / 1024;
                case "KB":
                    return bytes / 1024;
                default:
                    return bytes;
            }
        }

        /// <summary>
        /// Bytes as text in the largest unit that gives at least 1, rounded up.
        /// </summary>
        public static string FormatSize(long bytes)
        {
            foreach (string unit in new[] { "GB", "MB", "KB" })
            {
                if (ConvertSize(bytes, unit) >= 1)
                {
                    return Math.Ceiling(ConvertSize(bytes, unit)) + " " + unit;
                }
            }
            return bytes + " B";
        }

        #endregion
    }
}
