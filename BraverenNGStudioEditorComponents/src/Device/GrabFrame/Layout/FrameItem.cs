using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.Layout
{
    /// <summary>
    /// One cell of the frames strip: a grabbed frame (its file, thumbnail and time code title) or,
    /// without a file, an empty placeholder cell or a detected scene.
    /// </summary>
    public class FrameItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected object _thumbnail;
        private string _filePath;
        private string _title;
        private double _clipIn;
        private double _duration;

        protected FrameItem(ModelCommand deleteCommand)
        {
            DeleteCommand = deleteCommand;
        }

        public FrameItem(string filePath, string title, CachedBitmap thumbnail, ModelCommand deleteCommand, double clipIn, double duration)
            : this(deleteCommand)
        {
            _filePath = filePath;
            _title = title;
            _thumbnail = thumbnail;
            _clipIn = clipIn;
            _duration = duration;
        }

        /// <summary>
        /// A detected scene: its thumbnail, shown at the time code of its position.
        /// </summary>
        public FrameItem(string filePath, string title, CachedBitmap thumbnail, double clipIn)
            : this(filePath, title, thumbnail, null, clipIn, 0)
        {
        }

        /// <summary>
        /// Removes the grabbed frames; null for placeholder and scene cells.
        /// </summary>
        public ICommand DeleteCommand { get; private set; }

        public virtual string FilePath
        {
            get { return _filePath; }
            set
            {
                _filePath = value;
                NotifyPropertyChanged("FilePath");
            }
        }

        public virtual string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    NotifyPropertyChanged("Title");
                }
            }
        }

        public virtual object Thumbnail
        {
            get { return _thumbnail; }
            set
            {
                _thumbnail = value;
                NotifyPropertyChanged("Thumbnail");
            }
        }

        /// <summary>
        /// Start of the frame on the timeline, in seconds.
        /// </summary>
        public virtual double ClipIn
        {
            get { return _clipIn; }
            set
            {
                _clipIn = value;
                NotifyPropertyChanged("ClipIn");
            }
        }

        public double Duration
        {
            get { return _duration; }
            set
            {
                _duration = value;
                NotifyPropertyChanged("Duration");
            }
        }

        /// <summary>
        /// The enlarged thumbnail pops up only over cells that show a frame.
        /// </summary>
        public virtual Visibility IsPopup
        {
            get { return _thumbnail != null ? Visibility.Visible : Visibility.Collapsed; }
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
