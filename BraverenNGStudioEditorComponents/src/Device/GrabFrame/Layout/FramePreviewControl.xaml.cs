/*
 * Shows up to three frame images side by side as a preview, placed inside its parent by a top-left
 * margin and drawn with shared stretch and opacity settings. Each slot's picture comes from an
 * ImageN getter, which prefers a non-empty file path, loaded through ImageConverter, over an
 * in-memory thumbnail object. Setting either the path or the thumbnail through its CLR setter
 * raises PropertyChanged under that ImageN name, so bound views read it again. A
 * VisibleImagesCount change is observed only while the control is loaded, and it collapses the
 * slots beyond the count.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using System.IO;
using System.Globalization;
using System.Windows.Data;

namespace Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.Layout
{
    /// <summary>
    /// Interaction logic for FramePreviewControl.xaml
    /// </summary>
    public partial class FramePreviewControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only under the names Image1, Image2 and Image3; the dependency properties notify
        /// through the WPF property system instead.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name when anyone is subscribed; with no subscribers
        /// the event is null and the call is skipped.
        /// </summary>
        protected void OnPropertyChanged(string info)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Current preview margins
        /// </summary>
        public static DependencyProperty PreviewPositionProperty = DependencyProperty.Register(
            nameof(PreviewPosition), typeof(Point),
            typeof(FramePreviewControl), new FrameworkPropertyMetadata(default(Point), OnPreviewPositionChanged));
        /// <summary>
        /// Stored as a Point but applied as the control's Margin by OnPreviewPositionChanged, so X
        /// is the left offset and Y the top offset inside the parent.
        /// </summary>
        public Point PreviewPosition
        {
            get { return (Point)GetValue(PreviewPositionProperty); }
            set { SetValue(PreviewPositionProperty, value); }
        }

        /// <summary>
        /// Preview Grab Image stretching
        /// </summary>
        public static DependencyProperty ImageStretchProperty = DependencyProperty.Register(
            nameof(ImageStretch), typeof(Stretch),
            typeof(FramePreviewControl), new FrameworkPropertyMetadata(Stretch.Fill));
        /// <summary>
        /// Defaults to Stretch.Fill; this class does not read the value itself, it only holds it
        /// for bindings.
        /// </summary>
        public Stretch ImageStretch
        {
            get { return (Stretch)GetValue(ImageStretchProperty); }
            set { SetValue(ImageStretchProperty, value); }
        }

        /// <summary>
        /// Current visible images count. Possible values [1,2,3].
        /// </summary>
        public static DependencyProperty VisibleImagesCountProperty = DependencyProperty.Register(
            nameof(VisibleImagesCount), typeof(double),
            typeof(FramePreviewControl), new FrameworkPropertyMetadata(3.0));
        /// <summary>
        /// Typed as double but read through an int cast in UpdateFramesVisibility, so 2.7 acts as
        /// 2; the default of 3.0 shows all three slots.
        /// </summary>
        public double VisibleImagesCount
        {
            get { return (double)GetValue(VisibleImagesCountProperty); }
            set
            {
                SetValue(VisibleImagesCountProperty, value);
            }
        }

        public static DependencyProperty ImagePath1Property = DependencyProperty.Register(
         nameof(ImagePath1), typeof(String),
         typeof(FramePreviewControl), new FrameworkPropertyMetadata(string.Empty));
        /// <summary>
        /// Only a set through this CLR setter raises PropertyChanged for Image1; WPF bindings and
        /// SetValue calls write the dependency property directly and do not pass through here. A
        /// null or empty path lets Image1 fall back to Thumbnail1.
        /// </summary>
        public String ImagePath1
        {
            get { return (string)GetValue(ImagePath1Property); }
            set
            {
                SetValue(ImagePath1Property, value);
                OnPropertyChanged("Image1");
            }
        }

        public static DependencyProperty ImagePath2Property = DependencyProperty.Register(
         nameof(ImagePath2), typeof(String),
         typeof(FramePreviewControl), new FrameworkPropertyMetadata(string.Empty));
        /// <summary>
        /// Same pattern as ImagePath1, feeding Image2 and falling back to Thumbnail2 when null or
        /// empty.
        /// </summary>
        public String ImagePath2
        {
            get { return (string)GetValue(ImagePath2Property); }
            set
            {
                SetValue(ImagePath2Property, value);
                OnPropertyChanged("Image2");
            }
        }

        public static DependencyProperty ImagePath3Property = DependencyProperty.Register(
            nameof(ImagePath3), typeof(String),
            typeof(FramePreviewControl), new FrameworkPropertyMetadata(string.Empty));
        /// <summary>
        /// Same pattern as ImagePath1, feeding Image3 and falling back to Thumbnail3 when null or
        /// empty.
        /// </summary>
        public String ImagePath3
        {
            get { return (string)GetValue(ImagePath3Property); }
            set
            {
                SetValue(ImagePath3Property, value);
                OnPropertyChanged("Image3");
            }
        }

        /// <summary>
        /// Opacity of all previews
        /// </summary>
        public static DependencyProperty ImagesOpacityProperty = DependencyProperty.Register(
            nameof(ImagesOpacity), typeof(double),
            typeof(FramePreviewControl), new FrameworkPropertyMetadata(1.0));

        /// <summary>
        /// Defaults to 1.0, fully opaque; like ImageStretch it is not read in this class.
        /// </summary>
        public double ImagesOpacity
        {
            get { return (double)GetValue(ImagesOpacityProperty); }
            set { SetValue(ImagesOpacityProperty, value); }
        }

        /// <summary>
        /// One converter instance shared by the three ImageN getters; every read of an ImageN with
        /// a path calls it again, so the file existence check and GetBitmapSource run on each read.
        /// </summary>
        private ImageConverter conver = new ImageConverter();

        public FramePreviewControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Changing preview position using margin with point value 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnPreviewPositionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static, so the instance comes from sender, and the new value is read
            // back through the property rather than from e. Example: Point(12, 40) gives Margin
            // (12, 40, 0, 0), leaving right and bottom at zero.
            var item = sender as FramePreviewControl;
            Thickness thickness = new Thickness(item.PreviewPosition.X, item.PreviewPosition.Y, 0, 0);
            item.Margin = thickness;
        }

        /// <summary>
        /// Init binings
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Handler is attached on Loaded and removed on Unloaded, so the control does not keep
            // reacting to count changes while it is out of the tree. Visibility is refreshed on each
            // Loaded, so changes made while out of the tree are applied.
            DependencyPropertyDescriptor
                .FromProperty(VisibleImagesCountProperty, typeof(FramePreviewControl)).AddValueChanged(this,
                OnVisibleImagesCountChanged);
            UpdateFramesVisibility();
        }

        /// <summary>
        /// Remove bindings
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Must name the same property, owner type and handler as in OnLoaded, or the handler
            // stays attached after unload.
            DependencyPropertyDescriptor
                .FromProperty(VisibleImagesCountProperty, typeof(FramePreviewControl)).RemoveValueChanged(this,
                OnVisibleImagesCountChanged);
        }

        private void OnVisibleImagesCountChanged(object sender, EventArgs e)
        {
            UpdateFramesVisibility();
        }

        /// <summary>
        /// Show 1/2/3 images in preview
        /// </summary>
        private void UpdateFramesVisibility()
        {
            // The cast truncates toward zero: 1.9 shows one slot and 3.5 shows three. Values that
            // truncate outside 1 to 3, such as 0 or 4, hit the default branch and leave the
            // current visibility unchanged.
            switch ((int)this.VisibleImagesCount)
            {
                case 1:
                    _imageRectangle1.Visibility = Visibility.Visible;
                    _imageRectangle2.Visibility = Visibility.Collapsed;
                    _imageRectangle3.Visibility = Visibility.Collapsed;
                    break;
                case 2:
                    _imageRectangle1.Visibility = Visibility.Visible;
                    _imageRectangle2.Visibility = Visibility.Visible;
                    _imageRectangle3.Visibility = Visibility.Collapsed;
                    break;
                case 3:
                    _imageRectangle1.Visibility = Visibility.Visible;
                    _imageRectangle2.Visibility = Visibility.Visible;
                    _imageRectangle3.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

        #region Thumbnail Handle

        object _thumbnail1;
        public object Thumbnail1
        {
            get { return _thumbnail1; }

            set
            {
                // Compares by reference, so assigning the same object again raises nothing, while
                // a distinct object with equal content does notify.
                if (_thumbnail1 != value)
                {
                    _thumbnail1 = value;
                    // Notifies under Image1, so anything bound to Image1 reads it again; no
                    // notification is raised under the name Thumbnail1.
                    this.OnPropertyChanged("Image1");
                }
            }
        }
        object _thumbnail2;
        public object Thumbnail2
        {
            get { return _thumbnail2; }

            set
            {
                if (_thumbnail2 != value)
                {
                    _thumbnail2 = value;
                    this.OnPropertyChanged("Image2");
                }
            }
        }

        object _thumbnail3;
        public object Thumbnail3
        {
            get { return _thumbnail3; }

            set
            {
                if (_thumbnail3 != value)
                {
                    _thumbnail3 = value;
                    this.OnPropertyChanged("Image3");
                }
            }
        }

        /// <summary>
        /// Image3 and the two getters below share one rule: a non-empty path wins and its converter
        /// result is returned even when that result is null, so a path to a missing file hides the
        /// thumbnail. Example: ImagePath3 naming a deleted file with Thumbnail3 set gives null,
        /// while an empty ImagePath3 gives Thumbnail3.
        /// </summary>
        public object Image3
        {
            get
            {
                if (this.ImagePath3 != null && this.ImagePath3 != string.Empty)
                {
                    return conver.Convert(ImagePath3, typeof(ImageSource), null, null);
                }
                if (_thumbnail3 != null)
                {
                    return _thumbnail3;
                }
                return null;
            }
        }

        public object Image2
        {
            get
            {
                if (this.ImagePath2 != null && this.ImagePath2 != string.Empty)
                {
                    return conver.Convert(ImagePath2, typeof(ImageSource), null, null);
                }
                else if (_thumbnail2 != null)
                {
                    return _thumbnail2;
                }
                return null;
            }
        }

        public object Image1
        {
            get
            {
                if (this.ImagePath1 != null && this.ImagePath1 != string.Empty)
                {
                    return conver.Convert(ImagePath1, typeof(ImageSource), null, null);
                }
                else if (_thumbnail1 != null)
                {
                    return _thumbnail1;
                }
                return null;
            }
        }

        #endregion
    }

    /// <summary>
    /// Turns a value's string form into a bitmap through GrabFramesUtil.GetBitmapSource, returning
    /// null for a null value or a path with no file behind it.
    /// </summary>
    class ImageConverter : IValueConverter
    {
        /// <summary>
        /// Returns <see cref="FramePreviewControl"/> image from ImagePath.
        /// </summary>
        /// <param name="value"> image path</param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            // ToString is used as the path, so a non-string value is accepted as long as its text
            // names an existing file; a missing file returns null before GrabFramesUtil is called.
            if (!File.Exists(value.ToString()))
            {
                return null;
            }
            return GrabFramesUtil.GetBitmapSource(value.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion is one-way; a binding that writes back through this converter throws
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
