/*
 * Shows grabbed frames in a list box and, when IsEmptyFramesVisible is set, a collection of
 * placeholder cells whose titles carry timecodes for positions past the last frame.
 * UpdateEmptyFrames recomputes those titles on size changes, scroll changes, UpdateFrames calls
 * and PlaybackFramerate changes of the VideoModel found in DataContext. The public select methods
 * move the list box selection and scroll it into view. On a DataContext change the control hands
 * itself to a GrabFrameBaseModel.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.StopMotion;

namespace Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.Layout
{
    /// <summary>
    /// Interaction logic for GrabFramesControl.xaml
    /// </summary>
    public partial class GrabFramesControl : UserControl
    {
        /// <summary>
        /// Defaults to true; when false, scroll changes stop updating _viewportWidth, so
        /// VisibleFramesCount keeps its last value.
        /// </summary>
        public static DependencyProperty IsSelectionEnabledProperty = DependencyProperty.Register(
            nameof(IsSelectionEnabled), typeof(bool),
            typeof(GrabFramesControl), new FrameworkPropertyMetadata(true));
        public bool IsSelectionEnabled
        {
            get { return (bool) GetValue(IsSelectionEnabledProperty); }
            set { SetValue(IsSelectionEnabledProperty, value); }
        }

        public static DependencyProperty IsEmptyFramesVisibleProperty = DependencyProperty.Register(
            nameof(IsEmptyFramesVisible), typeof(bool),
            typeof(GrabFramesControl), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Defaults to false, and while false UpdateEmptyFrames returns at once and OnLoaded builds
        /// no placeholders.
        /// </summary>
        public bool IsEmptyFramesVisible
        {
            get { return (bool)GetValue(IsEmptyFramesVisibleProperty); }
            set { SetValue(IsEmptyFramesVisibleProperty, value); }
        }

        /// <summary>
        /// Starts null and is created lazily by InitEmptyFrames; the field and wrapper are private
        /// to this control.
        /// </summary>
        private static DependencyProperty EmptyFramesProperty = DependencyProperty.Register(
            nameof(EmptyFrames), typeof(ObservableCollection<FrameItem>),
            typeof(GrabFramesControl), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Empty cells collection
        /// </summary>
        private ObservableCollection<FrameItem> EmptyFrames
        {
            get { return ((ObservableCollection<FrameItem>) GetValue(EmptyFramesProperty)); }
            set { SetValue(EmptyFramesProperty, value); }
        }

        /// <summary>
        /// Last ViewportWidth reported by a scroll change while selection was enabled; zero until
        /// the first such change.
        /// </summary>
        private double _viewportWidth;
        private VideoModel Model
        {
            get { return this.DataContext as VideoModel; }
        }

        /// <summary>
        /// The as cast gives null when the list box's collection is not an
        /// ObservableCollection&lt;object&gt;.
        /// </summary>
        public ObservableCollection<object> SelectedItems
        {
            get { return this._framesListBox.SelectedItems as ObservableCollection<object>; }
        }

        /// <summary>
        /// Fixed at 3 and added to the grid width before dividing by the cell width in
        /// UpdateEmptyFrames.
        /// </summary>
        private double FrameCellBorderThickness
        {
            get { return 3; }
        }

        /// <summary>
        /// Gets width of one cell. Just adding extra border thicknes with border
        /// </summary>
        private double FrameCellWidth
        {
            get
            {
                // Builds a fresh copy of the item template and measures it without constraint, so
                // the width is its natural size plus left and right margins; a template whose root
                // is not a Border gives 0.
                var templateObject = this._framesListBox.ItemTemplate.LoadContent() as Border;
                if (templateObject == null)
                {
                    return 0;
                }

                templateObject.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                return templateObject.DesiredSize.Width + templateObject.Margin.Left + templateObject.Margin.Right;
            }
        }

        private int FramesCount => this._framesListBox.Items.Count;

        /// <summary>
        /// Count of _viewportWidth. They are not round values.
        /// </summary>
        private int VisibleFramesCount => (int) this._viewportWidth;
        /// <summary>
        /// Number of placeholders built by InitEmptyFrames; UpdateEmptyFrames may add more past
        /// this.
        /// </summary>
        private int _emptyCellsCount = 25;

        public GrabFramesControl()
        {
            this.InitializeComponent();
            // Only Unloaded is attached here; it detaches the model handler so a control out of
            // the tree stops reacting to the model.
            this.Unloaded += OnUnloaded;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (this.Model != null)
            {
                this.Model.PropertyChanged -= OnModelPropertyChanged;
            }
        }

        /// <summary>
        /// When the current frame is the last one, it is selected and the item at that index
        /// scrolled into view; any other index, including -1, goes through SelectFrameVisually.
        /// Example: index 4 of 5 frames takes the first branch, while index -1 of 0 frames does
        /// not, because of the &gt;= 0 check.
        /// </summary>
        public void UpdateFrames(int currentFrameIndex, int framesCount)
        {
            this.UpdateEmptyFrames();

            //display the last image
            if (currentFrameIndex == framesCount - 1 && currentFrameIndex >= 0)
            {
                this.SelectFrame(currentFrameIndex);
                this._framesListBox.ScrollIntoView(this._framesListBox.Items[currentFrameIndex]);
            }
            else
            {
                this.SelectFrameVisually(currentFrameIndex);
            }
        }

        public void SetSelection(int frameIndex)
        {
            this.SelectFrameVisually(frameIndex);
        }

        public void SelectNextFrame()
        {
            if (this.FramesCount == 0)
            {
                return;
            }
            // With no selection SelectedIndex is -1, which is below the last index, so the next
            // frame becomes frame 0; at the last frame nothing changes.
            int newIndex = this._framesListBox.SelectedIndex;
            if (newIndex < this.FramesCount - 1)
            {
                this.SelectFrameVisually(newIndex + 1);
            }
        }

        public void SelectPreviousFrame()
        {
            if (this.FramesCount == 0)
            {
                return;
            }
            // Stops at frame 0, and with no selection (-1) also does nothing.
            int newIndex = this._framesListBox.SelectedIndex;
            if (newIndex > 0)
            {
                this.SelectFrameVisually(newIndex - 1);
            }
        }

        public void SelectFirstFrame()
        {
            if (this.FramesCount == 0)
            {
                return;
            }
            this.SelectFrameVisually(0);
        }

        public void SelectLastFrame()
        {
            if (this.FramesCount == 0)
            {
                return;
            }
            this.SelectFrameVisually(this.FramesCount - 1);
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateEmptyFrames();
        }

        private void OnListBoxScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (this.IsSelectionEnabled)
            {
                // The viewport width is kept only while selection is enabled, but the placeholders
                // are refreshed either way.
                this._viewportWidth = e.ViewportWidth;
            }
            this.UpdateEmptyFrames();

            // A StopMotionModel also receives the scroll event, with the same sender and
            // arguments.
            if (this.Model is StopMotionModel)
            {
                (this.Model as StopMotionModel).OnListBoxScrollChanged(sender, e);
            }
        }

        /// <summary>
        /// Initializes <see cref="GrabFramesControl"/>. Subscribes an events
        /// and initializes empty model collection 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if(this.IsEmptyFramesVisible)
            {
                this.InitEmptyFrames();
            }

            if (this.Model != null)
            {
                // Removing before adding keeps one subscription when Loaded fires more than once.
                this.Model.PropertyChanged -= OnModelPropertyChanged;
                this.Model.PropertyChanged += OnModelPropertyChanged;
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Model != null)
            {
                this.Model.PropertyChanged -= OnModelPropertyChanged;
                this.Model.PropertyChanged += OnModelPropertyChanged;
            }

            var model = e.NewValue as GrabFrameBaseModel;

            //sometime binding frames are absent
            if (model != null)
            {
                // The model receives a reference to this control; a DataContext that is not a
                // GrabFrameBaseModel is skipped.
                model.GrabFramesControl = this;
            }
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A framerate change on the model triggers a rewrite of the placeholder timecode
            // titles.
            if (e.PropertyName == "PlaybackFramerate")
            {
                this.UpdateEmptyFrames();
            }
        }

        private void InitEmptyFrames()
        {
            this.EmptyFrames = new ObservableCollection<FrameItem>();
            for (var i = 0; i < this._emptyCellsCount; i++)
            {
                // Initial titles are the timecodes for indexes 0 to 24 from GetFrameTimecode,
                // replaced on the next UpdateEmptyFrames.
                var item = new FrameItem(null, null, null, null, 0, 0);
                item.Title = this.GetFrameTimecode(i);
                this.EmptyFrames.Add(item);
            }
        }

        /// <summary>
        /// Adds empty items to the end of <see cref="EmptyFrames"/> collection.
        /// If there are no more images to display.
        /// </summary>
        private void UpdateEmptyFrames()
        {
            if(!IsEmptyFramesVisible)
            {
                return;
            }

            if (this.EmptyFrames == null)
            {
                //when size slider changing
                this.InitEmptyFrames();
            }

            // Number of whole cells that fit in the grid. Example: ActualWidth 400 and cell width
            // 81 give (400 + 3) / 81 = 4.97, truncated to 4.
            var count = (int) Math.Truncate((this.ListBoxesCommonGrid.ActualWidth + this.FrameCellBorderThickness)
                                            / this.FrameCellWidth);
            // Placeholders get timecodes only when every frame fits in the grid or no whole cell
            // fits; otherwise the else branch clears all titles.
            if (count >= this.FramesCount || count == 0)
            {
                // Grows the collection until it holds one item more than the larger of count and
                // VisibleFramesCount, so EmptyFrames[count] below is in range.
                while (this.EmptyFrames.Count <= Math.Max(count, this.VisibleFramesCount))
                {
                    this.EmptyFrames.Add(new FrameItem(null, String.Empty, null, null, 0, 0));
                }

                // VisibleFramesCount is the stored viewport width truncated to an int. Cells below
                // it get blank titles, and cells from it up to count - 1 get timecodes. Example:
                // count 8 and VisibleFramesCount 5 blank cells 0 to 4, title cells 5 to 7 and
                // blank cell 8.
                for (var i = 0; i < this.VisibleFramesCount; i++)
                {
                    this.EmptyFrames[i].Title = String.Empty;
                }

                for (var i = this.VisibleFramesCount; i < count; i++)
                {
                    // Adds an item when the last one is reached, so at least one cell always
                    // remains past i.
                    if (i == this.EmptyFrames.Count - 1)
                    {
                        this.EmptyFrames.Add(new FrameItem(null, String.Empty, null, null, 0, 0));
                    }

                    this.EmptyFrames[i].Title = this.GetFrameTimecode(i);
                }

                // The cell just past the last fitting cell is always blanked.
                this.EmptyFrames[count].Title = String.Empty;
            }
            else
            {
                foreach (var item in this.EmptyFrames)
                {
                    item.Title = String.Empty;
                }
            }
        }

        /// <summary>
        /// Gets timecode by seconds. 
        /// </summary>
        /// <param name="index"> seconds index</param>
        /// <returns></returns>
        private string GetFrameTimecode(int index)
        {
            // Without a model the index itself is the title, so 7 gives "7".
            return this.Model == null ? index.ToString() : this.Model.GetFrameTimeCode(index, true);
        }

        #region Selection

        /// <summary>
        /// Sets the selection first, then scrolls the newly selected item into view.
        /// </summary>
        private void SelectFrameVisually(int frameCellIndex)
        {
            this.SelectFrame(frameCellIndex);
            this._framesListBox.ScrollIntoView(this._framesListBox.SelectedItem);
        }

        private void SelectFrame(int frameIndex)
        {
            this._framesListBox.SelectedIndex = frameIndex;
        }

        #endregion
    }
}
