/*
 * Shows one picture in its own window. Picture loads a BitmapFrame from a path and records in
 * IsReady whether that worked. The caller must set the window's Picture before the window loads,
 * because WindowLoaded reads its Image. Escape, the button and a double-click each close the
 * window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Braveren.NGStudio.EditorComponents.Import.Browser.FullScreen
{
    public class Picture
    {
        public BitmapFrame Image { get; private set; }

        public string SourcePath { get; private set; }

        public bool IsReady { get; private set; }

        /// <summary>
        /// Any exception from building the Uri or decoding the frame is swallowed. IsReady is then
        /// false and Image stays null.
        /// </summary>
        public Picture(string path)
        {
            SourcePath = path;

            try
            {
                Uri uri = new Uri(SourcePath);

                Image = BitmapFrame.Create(uri);
                IsReady = true;
            }
            catch
            {
                IsReady = false;
            }
        }

        public override string ToString()
        {
            return SourcePath;
        }
    }

    /// <summary>
    /// Interaction logic for FullScreenWindow.xaml
    /// </summary>
    public partial class FullScreenWindow : Window
    {
        public Picture Picture { get; set; }

        public FullScreenWindow()
        {
            InitializeComponent();
        }

        void WindowLoaded(object sender, RoutedEventArgs e)
        {
            image.Source = Picture.Image;

            // Uniform stretch is set only when either dimension exceeds the virtual screen, which
            // spans all monitors, minus a 30-unit margin. For example, a 1000-wide image on a
            // 1920-wide desktop leaves the stretch unchanged.
            if (Picture.Image.Height > ( SystemParameters.VirtualScreenHeight - 30 ) || Picture.Image.Width > ( SystemParameters.VirtualScreenWidth - 30 ))
            {
                image.Stretch = Stretch.Uniform;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
