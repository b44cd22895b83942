/*
 * Plays a looping progress animation from a vertical sprite sheet of 24 frames. When the control
 * becomes visible, the sheet for the current display scaling is cut into equal strips and OnUpdate
 * is hooked to WPF's per-frame rendering event. When the control is hidden, that hook is removed.
 * Each rendering callback adds a fixed time step and shows the next strip once enough time has
 * built up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using QUALERIO.Annotations;

namespace QUALERIO
{
    /// <summary>
    /// Interaction logic for CustomProgress.xaml
    /// </summary>
    public partial class CustomProgress : UserControl
    {
        private const int NumberOfFrames = 24;
        private int NumberOfColumns = 1;
        private int FrameWidth = 144;
        private int FrameHeight = 16;
        public static List<Image> Images = new List<Image>();
        public static List<CroppedBitmap> CroppedBitmaps = new List<CroppedBitmap>();
        /// <summary>
        /// 1/20 s, that is 0.05 s per animation frame.
        /// </summary>
        public static readonly TimeSpan TimePerFrame = TimeSpan.FromSeconds((double)1 / 20);
        private int currentFrame;
        private TimeSpan timeTillNextFrame;
        /// <summary>
        /// Set by each constructor, so it refers to the most recently created control.
        /// </summary>
        public static CustomProgress customProgress;

        public CustomProgress()
        {
            InitializeComponent();
            customProgress = this;
        }

        private void OnUpdate(object sender, object e)
        {
            // A fixed 1/24 s is added on each rendering callback, whatever time has really passed.
            // The first call gives about 0.042 s, which is not above 0.05. The second gives about
            // 0.083 s, so the frame advances and the sum resets, giving one step every second
            // callback.
            timeTillNextFrame += TimeSpan.FromSeconds(1 / 24.0f);
            if (timeTillNextFrame > TimePerFrame)
            {
                // Wraps from frame 23 back to 0.
                currentFrame = (currentFrame + 1 + NumberOfFrames) % NumberOfFrames;
                main.Source = CroppedBitmaps[currentFrame];
                timeTillNextFrame = TimeSpan.Zero;
            }
        }

        [UsedImplicitly]
        private void HandleVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                BitmapImage image = getImage("ProgressSpriteSheet");
                // The sheet is one frame wide with frames stacked top to bottom, so a
                // 384-pixel-high sheet gives 16-pixel frames and strip i starts at i × 16.
                FrameHeight = image.PixelHeight / NumberOfFrames;
                FrameWidth = image.PixelWidth;
                // The list is static and shared by all instances, so it is cleared first to keep
                // repeated showings from piling up frames.
                CroppedBitmaps.Clear();
                for (int i = 0; i < NumberOfFrames; i++)
                {
                    Int32Rect croprect = new Int32Rect(0, i * FrameHeight, FrameWidth, FrameHeight);
                    var croppedBitmap = new CroppedBitmap(GetImageSource("ProgressSpriteSheet"), croprect);
                    CroppedBitmaps.Add(croppedBitmap);
                }
                CompositionTarget.Rendering += OnUpdate;
            }
            else
            {
                // Without this, showing the control again would hook OnUpdate twice and the
                // animation would step twice as fast.
                CompositionTarget.Rendering -= OnUpdate;
            }
        }

        /// <summary>
        /// Returns a bitmapimage for the named image resource.
        /// </summary>    
        /// <param name="ResourceName">Name of the resource</param>
        /// <returns>bitmapimage</returns>
        public static BitmapImage getImage(string ResourceName)
        {
            return CustomProgress.LoadBitmap(ResourceName);
        }
        /// <summary>
        /// Loads a bitmapimage for the corresponding screen resolution
        /// </summary>
        /// <param name="ResourceName">Name of the resource</param>
        /// <returns>returns a bitmapsource for the current dpi setting</returns>
        public static BitmapImage LoadBitmap(string ResourceName)
        {
            int width, height;
            // If the helper reports more than 96 for an input of 96, the 144dpi folder is used,
            // otherwise the 96dpi one. The file is Resources\<folder>\<name>.png in the directory
            // of the executing assembly.
            Helper.TransformToPixels(96, 96, out width, out height);
            if (width > 96)
                return new BitmapImage(new Uri(Directory.GetParent(Assembly.GetExecutingAssembly().Location) + @"\Resources\144dpi\" + ResourceName + ".png", UriKind.Absolute));
            else
                return new BitmapImage(new Uri(Directory.GetParent(Assembly.GetExecutingAssembly().Location) + @"\Resources\96dpi\" + ResourceName + ".png", UriKind.Absolute));
        }
        /// <summary>
        /// Loads a bitmapsource for the corresponding screen resolution
        /// </summary>
        /// <param name="ResourceName">Name of the resource</param>
        /// <returns>returns a bitmapsource for the current dpi setting</returns>
        public static BitmapSource GetImageSource(string ResourceName)
        {
            int width, height;
            // Same folder choice as LoadBitmap.
            Helper.TransformToPixels(96, 96, out width, out height);
            if (width > 96)
            {
                var b = new BitmapImage(new Uri(Directory.GetParent(Assembly.GetExecutingAssembly().Location) + @"\Resources\144dpi\" + ResourceName + ".png", UriKind.Absolute));
                // Freezing makes the image immutable so it can be shared across threads. LoadBitmap
                // returns an unfrozen image.
                b.Freeze();
                return b;
            }
            else
            {
                var b = new BitmapImage(new Uri(Directory.GetParent(Assembly.GetExecutingAssembly().Location) + @"\Resources\96dpi\" + ResourceName + ".png", UriKind.Absolute));
                b.Freeze();
                return b;
            }
        }
    }
}
