/*
 * Displays a path in two text blocks, the folder part and the file-name part, sizing them so the
 * file name keeps as much room as it can and the folder part shrinks first. Changes to Text and
 * the Loaded handler both go through TextUpdate. TextUpdate needs a nonzero ActualWidth, so text
 * set before layout is only applied once the control has loaded. Each part is measured with
 * FormattedText using its block's font settings.
 */
using Braveren.NGStudio.JohanssonTools;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Braveren.NGStudio.EditorComponents.Import.Controls
{
    /// <summary>
    /// Interaction logic for FolderPathTextBlock.xaml
    /// </summary>
    public partial class FolderPathTextBlock : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// The default is an empty string, and every change runs TextChanged, which passes the new
        /// string to TextUpdate.
        /// </summary>
        public static DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(FolderPathTextBlock), new FrameworkPropertyMetadata(String.Empty, new PropertyChangedCallback(TextChanged)));

        private static void TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var folderPathTextBlock = d as FolderPathTextBlock;
            if (folderPathTextBlock != null)
            {
                folderPathTextBlock.TextUpdate(e.NewValue as string);
            }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public void TextUpdate(string newText)
        {
            double actualWidth = this.ActualWidth;
            // Before the first layout pass ActualWidth is 0, so there is nothing to size against
            // yet.
            if (actualWidth == 0)
            {
                return;
            }

            TextBlock initTextBlock = this.initBlock;
            TextBlock endTextBlock = this.endBlock;
            // Forward slashes become backslashes before FilePathHelper formats the path, so the
            // split and the TrimEnd below see one separator style. A null result is treated as
            // empty.
            string pathName = FilePathHelper.GetDisplayPathName((newText ?? string.Empty).Replace('/', '\\'));
            if (pathName == null)
            {
                pathName = string.Empty;
            }
            // filename part of the full path name
            string fileNameText = string.Empty;
            // folder part of the full path name
            string folderText = string.Empty;
            bool isAbsolute = false;
            // IsPathRooted can throw ArgumentException; the path is then handled as not rooted.
            try
            {
                isAbsolute = System.IO.Path.IsPathRooted(pathName);
            }
            catch (ArgumentException)
            { 
            }

            // Only a nonempty rooted path is split and measured. Otherwise both strings stay
            // empty, the block widths keep their previous values, and both blocks are cleared
            // below.
            if (pathName != String.Empty & isAbsolute)
            {
                //get the folder and file names
                try
                {
                    folderText = System.IO.Path.GetDirectoryName(pathName);
                    // GetDirectoryName returns null for a bare root such as C:\, so the root
                    // itself becomes the folder text.
                    if (folderText == null)
                    {
                        folderText = System.IO.Path.GetPathRoot(pathName);
                    }
                    folderText = (folderText == null) ? string.Empty : folderText.TrimEnd('\\');

                    fileNameText = System.IO.Path.GetFileName(pathName);
                    fileNameText = (fileNameText == null) ? string.Empty : fileNameText.Trim();
                    // The file part gets a leading backslash so the two blocks read as one path,
                    // for example C:\Photos followed by \a.jpg.
                    fileNameText = string.Format(@"\{0}", fileNameText);
                }
                catch (ArgumentException)
                {
                    // Invalid paths, such as containing "..." can cause an exception.
                    // Nothing we can do bout that, so just catch the error to avoiding the crash.
                }

                // folder part text block width is dependent on its text width
                FormattedText ft1 = new FormattedText(folderText, System.Globalization.CultureInfo.CurrentCulture, initTextBlock.FlowDirection, new Typeface(initTextBlock.FontFamily, initTextBlock.FontStyle, initTextBlock.FontWeight, initTextBlock.FontStretch), initTextBlock.FontSize, initTextBlock.Foreground);
                ft1.MaxLineCount = 1;
                FormattedText ft2 = new FormattedText(fileNameText, System.Globalization.CultureInfo.CurrentCulture, endTextBlock.FlowDirection, new Typeface(endTextBlock.FontFamily, endTextBlock.FontStyle, endTextBlock.FontWeight, endTextBlock.FontStretch), endTextBlock.FontSize, endTextBlock.Foreground);
                ft2.MaxLineCount = 1;
                FormattedText ft3 = new FormattedText("...", System.Globalization.CultureInfo.CurrentCulture, initTextBlock.FlowDirection, new Typeface(initTextBlock.FontFamily, initTextBlock.FontStyle, initTextBlock.FontWeight, initTextBlock.FontStretch), initTextBlock.FontSize, initTextBlock.Foreground);
                ft3.MaxLineCount = 1;

                // Example with ActualWidth 200, folder text 150 wide, file name 80 and "..." 12.
                // The folder block gets min(200-80, 150) = 120, which is not below 12. The file
                // block gets min(200-120+1, 80) = 80, so the folder part is the one cut short.
                double initBlockWidth = actualWidth - ft2.Width;
                initBlockWidth = (initBlockWidth > ft1.Width) ? (ft1.Width) : initBlockWidth;
                // If the file name is 250 wide, 200-250 = -50, so the folder block is raised to
                // the width of "...", and the file block then gets 200-12+1 = 189.
                initBlockWidth = (initBlockWidth < ft3.Width) ? (ft3.Width) : initBlockWidth;
                double endBlockWidth = actualWidth - initBlockWidth + 1; // plus 1 to allow fill left a space for visualizing partial text
                endBlockWidth = (endBlockWidth < ft2.Width) ? (endBlockWidth) : ft2.Width;
                // WPF rejects a negative Width, so the value is clamped at zero.
                endBlockWidth = (endBlockWidth < 0) ? 0 : endBlockWidth;

                initTextBlock.Width = initBlockWidth;
                endTextBlock.Width = endBlockWidth;
            }

            initTextBlock.Text = folderText;
            endTextBlock.Text = fileNameText;
        }
        #endregion

        public FolderPathTextBlock()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            TextUpdate(Text);
        }

    }
}
