/*
 * Lets the user edit the four crop margins of the current video device through editable combo
 * boxes. Each box's text is kept to digits only and below a limit derived from the opposite
 * margin, then snapped down to a multiple of 4 before it is written to the device settings.
 * Initialize looks up the VideoDeviceModel and subscribes to the control's visibility. Each time
 * the control becomes visible, SetupControls reloads the four values from the device, detaching
 * the handlers while it fills the boxes and re-attaching them afterwards. Per-edge text-change
 * handlers keep the last accepted text in the matching _crop*String field, which the opposite edge
 * reads for its own limit, and lost-focus handlers commit the value. Pressing Enter, losing
 * keyboard focus to nothing, or closing the drop-down moves focus to the nearest focusable
 * ancestor.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.Device.VideoDevice;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using ComboBox = System.Windows.Controls.ComboBox;
using ListBox = System.Windows.Controls.ListBox;
using Menu = System.Windows.Controls.Menu;
using MenuItem = System.Windows.Controls.MenuItem;
using ProgressBar = System.Windows.Controls.ProgressBar;
using TabControl = System.Windows.Controls.TabControl;
using TextBox = System.Windows.Controls.TextBox;
using ToolTip = System.Windows.Controls.ToolTip;
using UserControl = System.Windows.Controls.UserControl;


namespace Braveren.NGStudio.EditorComponents.Import.Source.PinnacleSource
{
    /// <summary>
    /// View wrapper around PinnacleSourceCropControl; the control instance is created together with
    /// the view and exposed through UIElement.
    /// </summary>
    public class PinnacleSourceCropView : View
    {
        //*************************************************************************
        // Public members
        //*************************************************************************

        public const string ViewId = "PinnacleSourceCropView";
        /// <summary>
        /// Suggested crop sizes offered in every drop-down: 0, 4, 8 and so on up to 120, which is
        /// 31 multiples of 4.
        /// </summary>
        public ObservableCollection<int> CropSizelist
        {
            get { return _cropSizelist; }
        }

        public override string ViewName
        {
            get { return ViewId; }
        }

        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }

        //*************************************************************************
        // Public methods
        //*************************************************************************

        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);

            // The device model is looked up from the root view's model tree; this view's own model
            // only becomes the control's DataContext.
            _videoModel = FindRootView().Model.FindModel(typeof(VideoDeviceModel), true) as VideoDeviceModel;
            _userControl.DataContext = Model;

            // Values are loaded from the device on each visibility change rather than here;
            // SetupControls returns early while no device is set.
            _userControl.IsVisibleChanged += OnVisibleChanged;

            // Back-reference that gives the control access to this view.
            _userControl.PinnacleSourceCropView = this;
        }

        public override void Shutdown()
        {
            // Teardown mirrors Initialize: the model reference and the visibility subscription are
            // dropped before the base class shuts down.
            _videoModel = null;
            _userControl.IsVisibleChanged -= OnVisibleChanged;
            
            base.Shutdown();
        }

        /// <summary>
        /// Enter in any crop box moves focus away from it, using the same ancestor walk as the
        /// lost-keyboard-focus and drop-down-closed handlers below; all four boxes share these
        /// three handlers.
        /// </summary>
        private void OnCropKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is ComboBox && e.Key == Key.Return)
            {
                var parentElement = (FrameworkElement)((ComboBox)sender).Parent;

                //Set focus to the first focusable element in the control tree.
                //This will go all the way up to the Tab control.
                while (parentElement != null && !parentElement.Focusable)
                {
                    parentElement = (FrameworkElement)parentElement.Parent;
                }

                //Set focus to the current scope.
                //This will not change focus when we are in the same tab.
                //If we go to a new tab, focus will go to this tab, and subsequently to the focused element.
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(sender as ComboBox), parentElement);
            }
        }

        private void OnCropLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Only reacts when keyboard focus leaves to no element at all; focus moving to another
            // element is left alone.
            if (sender is ComboBox && e.NewFocus == null)
            {
                var parentElement = (FrameworkElement)((ComboBox)sender).Parent;

                //Set focus to the first focusable element in the control tree.
                //This will go all the way up to the Tab control.
                while (parentElement != null && !parentElement.Focusable)
                {
                    parentElement = (FrameworkElement)parentElement.Parent;
                }

                //Set focus to the current scope.
                //This will not change focus when we are in the same tab.
                //If we go to a new tab, focus will go to this tab, and subsequently to the focused element.
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(sender as ComboBox), parentElement);
            }
        }

        private void OnCropDropDownClosed(object sender, EventArgs e)
        {
            // Runs after a value is chosen from the list, so the picked value is followed by the
            // same focus move as pressing Enter.
            if (sender is ComboBox)
            {
                var parentElement = (FrameworkElement)((ComboBox)sender).Parent;

                //Set focus to the first focusable element in the control tree.
                //This will go all the way up to the Tab control.
                while (parentElement != null && !parentElement.Focusable)
                {
                    parentElement = (FrameworkElement)parentElement.Parent;
                }

                //Set focus to the current scope.
                //This will not change focus when we are in the same tab.
                //If we go to a new tab, focus will go to this tab, and subsequently to the focused element.
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(sender as ComboBox), parentElement);
            }
        }

        /// <summary>
        /// Runs on every text change of the top box and keeps only acceptable text: anything
        /// containing a non-digit is rolled back to the last accepted text in _cropTopString.
        /// </summary>
        private void OnCropTopTextChange(object sender, RoutedEventArgs e)
        {
            if (Regex.IsMatch(_userControl._cropTopComboBox.Text, "^(\\d)*$"))
            {
                // The limit leaves at least one line between the top and bottom crop, using the
                // bottom box's last accepted text, and is then rounded down to a multiple of 4:
                // with Max 480 and bottom "20", 480 - 20 - 1 = 459 becomes 456.
                int maxValue = _videoSettings.CropTop.Max - Convert.ToInt32(_cropBottomString) - 1;
                maxValue = (maxValue / 4) * 4;

                // An empty box is allowed while typing and leaves _cropTopString unchanged;
                // OnCropTopLostFocus restores the device value if the box is still empty when
                // focus leaves.
                if (_userControl._cropTopComboBox.Text == string.Empty)
                {
                    return;
                }

                // Leading zeros are stripped, so "007" becomes "7", and an all-zero entry such as
                // "000" collapses to "0".
                var newCropText = _userControl._cropTopComboBox.Text.TrimStart("0".ToArray());
                if (newCropText == string.Empty)
                {
                    newCropText = "0";
                }

                // Values below the limit are kept as typed; anything equal to or above it is
                // replaced by the limit itself, so with the numbers above, typing 500 shows 456.
                if (Convert.ToInt32(newCropText) < maxValue)
                {
                    _cropTopString = _userControl._cropTopComboBox.Text = newCropText;
                }
                else
                {
                    // Setting Text raises this handler once more, but the text is then already the
                    // limit, so the repeat changes nothing.
                    _userControl._cropTopComboBox.Text = _cropTopString = maxValue.ToString();
                }
            }
            else
            {
                _userControl._cropTopComboBox.Text = _cropTopString;
            }
        }

        /// <summary>
        /// Commits the top crop to the device when the box loses focus; the text is taken to be
        /// digits because the text-change handler rolled back everything else.
        /// </summary>
        private void OnCropTopLostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box is not treated as zero; it reverts to the value currently held by the
            // device settings.
            if (_userControl._cropTopComboBox.Text == string.Empty)
            {
                _cropTopString = _videoSettings.CropTop.Value.ToString();
                _userControl._cropTopComboBox.Text = _cropTopString;
            }
            else
            {
                int newValue = Convert.ToInt32(_userControl._cropTopComboBox.Text);

                // Integer division snaps the value down to a multiple of 4, so 37 becomes 36 and 3
                // becomes 0; that snapped value is both shown and stored.
                newValue = (newValue / 4) * 4;
                _userControl._cropTopComboBox.Text = newValue.ToString();
                _videoSettings.CropTop.Value = newValue;
            }
        }

        /// <summary>
        /// Same rules as the top box, with the roles of top and bottom swapped.
        /// </summary>
        private void OnCropBottomTextChange(object sender, RoutedEventArgs e)
        {
            if (Regex.IsMatch(_userControl._cropBottomComboBox.Text, "^(\\d)*$"))
            {
                // The upper bound here is taken from CropTop.Max, the same maximum the top box
                // uses, minus the top box's last accepted value and one.
                int maxValue = _videoSettings.CropTop.Max - Convert.ToInt32(_cropTopString) - 1;

                maxValue = (maxValue / 4) * 4;

                if (_userControl._cropBottomComboBox.Text == string.Empty)
                {
                    return;
                }

                var newCropText = _userControl._cropBottomComboBox.Text.TrimStart("0".ToArray());
                if (newCropText == string.Empty)
                {
                    newCropText = "0";
                }

                if (Convert.ToInt32(newCropText) < maxValue)
                {
                    _cropBottomString = _userControl._cropBottomComboBox.Text = newCropText;
                }
                else
                {
                    _userControl._cropBottomComboBox.Text = _cropBottomString = maxValue.ToString();
                }
            }
            else
            {
                _userControl._cropBottomComboBox.Text = _cropBottomString;
            }
        }

        /// <summary>
        /// Same commit and snapping as OnCropTopLostFocus, writing to CropBottom.
        /// </summary>
        private void OnCropBottomLostFocus(object sender, RoutedEventArgs e)
        {
            if (_userControl._cropBottomComboBox.Text == string.Empty)
            {
                _cropBottomString = _videoSettings.CropBottom.Value.ToString();
                _userControl._cropBottomComboBox.Text = _cropBottomString;
            }
            else
            {
                int newValue = Convert.ToInt32(_userControl._cropBottomComboBox.Text);

                newValue = (newValue / 4) * 4;
                _userControl._cropBottomComboBox.Text = newValue.ToString();
                _videoSettings.CropBottom.Value = newValue;
            }
        }
        /// <summary>
        /// Horizontal counterpart of the top handler: the limit is CropLeft.Max minus the right
        /// box's accepted text minus one, rounded down to a multiple of 4.
        /// </summary>
        private void OnCropLeftTextChange(object sender, RoutedEventArgs e)
        {
            if (Regex.IsMatch(_userControl._cropLeftComboBox.Text, "^(\\d)*$"))
            {
                int maxValue = _videoSettings.CropLeft.Max - Convert.ToInt32(_cropRightString) - 1;
                maxValue = (maxValue / 4) * 4;

                if (_userControl._cropLeftComboBox.Text == string.Empty)
                {
                    return;
                }

                var newCropText = _userControl._cropLeftComboBox.Text.TrimStart("0".ToArray());
                if (newCropText == string.Empty)
                {
                    newCropText = "0";
                }

                if (Convert.ToInt32(newCropText) < maxValue)
                {
                    _cropLeftString = _userControl._cropLeftComboBox.Text = newCropText;
                }
                else
                {
                    _userControl._cropLeftComboBox.Text = _cropLeftString = maxValue.ToString();
                }
            }
            else
            {
                _userControl._cropLeftComboBox.Text = _cropLeftString;
            }
        }

        private void OnCropLeftLostFocus(object sender, RoutedEventArgs e)
        {
            if (_userControl._cropLeftComboBox.Text == string.Empty)
            {
                _cropLeftString = _videoSettings.CropLeft.Value.ToString();
                _userControl._cropLeftComboBox.Text = _cropLeftString;
            }
            else
            {
                int newValue = Convert.ToInt32(_userControl._cropLeftComboBox.Text);

                newValue = (newValue / 4) * 4;
                _userControl._cropLeftComboBox.Text = newValue.ToString();
                _videoSettings.CropLeft.Value = newValue;
            }
        }

        /// <summary>
        /// The right box's limit also uses CropLeft.Max, minus the left box's accepted text and
        /// one.
        /// </summary>
        private void OnCropRightTextChange(object sender, RoutedEventArgs e)
        {
            if (Regex.IsMatch(_userControl._cropRightComboBox.Text, "^(\\d)*$"))
            {
                int maxValue = _videoSettings.CropLeft.Max - Convert.ToInt32(_cropLeftString) - 1;
                maxValue = (maxValue / 4) * 4;

                if (_userControl._cropRightComboBox.Text == string.Empty)
                {
                    return;
                }

                var newCropText = _userControl._cropRightComboBox.Text.TrimStart("0".ToArray());
                if (newCropText == string.Empty)
                {
                    newCropText = "0";
                }

                if (Convert.ToInt32(newCropText) < maxValue)
                {
                    _cropRightString = _userControl._cropRightComboBox.Text = newCropText;
                }
                else
                {
                    _userControl._cropRightComboBox.Text = _cropRightString = maxValue.ToString();
                }
            }
            else
            {
                _userControl._cropRightComboBox.Text = _cropRightString;
            }
        }

        /// <summary>
        /// Commits the right crop like the other lost-focus handlers: an empty box reverts to
        /// CropRight.Value, otherwise the value is snapped down to a multiple of 4.
        /// </summary>
        private void OnCropRightLostFocus(object sender, RoutedEventArgs e)
        {
            if (_userControl._cropRightComboBox.Text == string.Empty)
            {
                _cropRightString = _videoSettings.CropRight.Value.ToString();
                _userControl._cropRightComboBox.Text = _cropRightString;
            }
            else
            {
                int newValue = Convert.ToInt32(_userControl._cropRightComboBox.Text);

                newValue = (newValue / 4) * 4;

                _userControl._cropRightComboBox.Text = newValue.ToString();
                _videoSettings.CropRight.Value = newValue;
            }
        }

        /// <summary>
        /// Fires both when the control appears and when it disappears; SetupControls ignores the
        /// hidden case.
        /// </summary>
        private void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SetupControls();
        }
        private void SetupControls()
        {
            // With no device there is nothing to show, and the boxes keep whatever text they had.
            if (_videoModel.Device == null)
            {
                return;
            }

            // Settings are read again on each call, so a device change made while the control was
            // hidden is picked up when it is shown.
            _videoSettings = _videoModel.Device.VideoSettings;
            if (_videoSettings != null && _userControl.IsVisible)
            {
                // Handlers are detached first so that filling the boxes below does not run the
                // text-change clamping, and so that repeated calls do not attach a second copy of
                // each handler.
                DisconnectHandlers();
                // Initialize the controls
                _cropTopString = _videoSettings.CropTop.Value.ToString();
                // The accepted-text fields are all seeded from the device before any box text is
                // set, because each edge's limit reads the opposite edge's field.
                _cropBottomString = _videoSettings.CropBottom.Value.ToString();
                _cropLeftString = _videoSettings.CropLeft.Value.ToString();
                _cropRightString = _videoSettings.CropRight.Value.ToString();


                _userControl._cropTopComboBox.Text = _cropTopString;
                _userControl._cropBottomComboBox.Text = _cropBottomString;
                _userControl._cropLeftComboBox.Text = _cropLeftString;
                _userControl._cropRightComboBox.Text = _cropRightString;

                // All four boxes share the one suggestions list.
                _userControl._cropTopComboBox.ItemsSource = CropSizelist;
                _userControl._cropBottomComboBox.ItemsSource = CropSizelist;
                _userControl._cropLeftComboBox.ItemsSource = CropSizelist;
                _userControl._cropRightComboBox.ItemsSource = CropSizelist;

                ConnectHandlers();
            }
        }


        /// <summary>
        /// Text changes are caught with AddHandler on the routed TextBox.TextChangedEvent, since
        /// ComboBox has no TextChanged event of its own; the event bubbles up from the editable
        /// text part inside each box.
        /// </summary>
        private void ConnectHandlers()
        {
            _userControl._cropTopComboBox.AddHandler(TextBox.TextChangedEvent, new RoutedEventHandler(OnCropTopTextChange));
            _userControl._cropTopComboBox.KeyDown += new KeyEventHandler(OnCropKeyDown);
            _userControl._cropTopComboBox.LostFocus += new RoutedEventHandler(OnCropTopLostFocus);
            _userControl._cropTopComboBox.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(OnCropLostKeyboardFocus);
            _userControl._cropTopComboBox.DropDownClosed += new EventHandler(OnCropDropDownClosed);

            _userControl._cropBottomComboBox.AddHandler(TextBox.TextChangedEvent, new RoutedEventHandler(OnCropBottomTextChange));
            _userControl._cropBottomComboBox.KeyDown += new KeyEventHandler(OnCropKeyDown);
            _userControl._cropBottomComboBox.LostFocus += new RoutedEventHandler(OnCropBottomLostFocus);
            _userControl._cropBottomComboBox.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(OnCropLostKeyboardFocus);
            _userControl._cropBottomComboBox.DropDownClosed += new EventHandler(OnCropDropDownClosed);

            _userControl._cropLeftComboBox.AddHandler(TextBox.TextChangedEvent, new RoutedEventHandler(OnCropLeftTextChange));
            _userControl._cropLeftComboBox.KeyDown += new KeyEventHandler(OnCropKeyDown);
            _userControl._cropLeftComboBox.LostFocus += new RoutedEventHandler(OnCropLeftLostFocus);
            _userControl._cropLeftComboBox.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(OnCropLostKeyboardFocus);
            _userControl._cropLeftComboBox.DropDownClosed += new EventHandler(OnCropDropDownClosed);

            _userControl._cropRightComboBox.AddHandler(TextBox.TextChangedEvent, new RoutedEventHandler(OnCropRightTextChange));
            _userControl._cropRightComboBox.KeyDown += new KeyEventHandler(OnCropKeyDown);
            _userControl._cropRightComboBox.LostFocus += new RoutedEventHandler(OnCropRightLostFocus);
            _userControl._cropRightComboBox.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(OnCropLostKeyboardFocus);
            _userControl._cropRightComboBox.DropDownClosed += new EventHandler(OnCropDropDownClosed);
        }

        private void DisconnectHandlers()
        {
            // Removal works with freshly created delegates because delegates compare equal when
            // they wrap the same method on the same instance.
            _userControl._cropTopComboBox.RemoveHandler(TextBox.TextChangedEvent, new RoutedEventHandler(OnCropTopTextChange));
            _userControl._cropTopComboBox.KeyDown -= new KeyEventHandler(OnCropKeyDown);
            _userControl._cropTopComboBox.LostFocus -= new RoutedEventHandler(OnCropTopLostFocus);
            _userControl._cropTopComboBox.LostKeyboardFocus -= new KeyboardFocusChangedEventHandler(OnCropLostKeyboardFocus);
            _userControl._cropTopComboBox.DropDownClosed -= new EventHandler(OnCropDropDownClosed);

            _userControl._cropBottomComboBox.RemoveHandler(TextBox.TextChangedEvent, new RoutedEventHandler(OnCropBottomTextChange));
            _userControl._cropBottomComboBox.KeyDown -= new KeyEventHandler(OnCropKeyDown);
            _userControl._cropBottomComboBox.LostFocus -= new RoutedEventHandler(OnCropBottomLostFocus);
            _userControl._cropBottomComboBox.LostKeyboardFocus -= new KeyboardFocusChangedEventHandler(OnCropLostKeyboardFocus);
            _userControl._cropBottomComboBox.DropDownClosed -= new EventHandler(OnCropDropDownClosed);

            _userControl._cropLeftComboBox.RemoveHandler(TextBox.TextChangedEvent, new RoutedEventHandler(OnCropLeftTextChange));
            _userControl._cropLeftComboBox.KeyDown -= new KeyEventHandler(OnCropKeyDown);
            _userControl._cropLeftComboBox.LostFocus -= new RoutedEventHandler(OnCropLeftLostFocus);
            _userControl._cropLeftComboBox.LostKeyboardFocus -= new KeyboardFocusChangedEventHandler(OnCropLostKeyboardFocus);
            _userControl._cropLeftComboBox.DropDownClosed -= new EventHandler(OnCropDropDownClosed);

            _userControl._cropRightComboBox.RemoveHandler(TextBox.TextChangedEvent, new RoutedEventHandler(OnCropRightTextChange));
            _userControl._cropRightComboBox.KeyDown -= new KeyEventHandler(OnCropKeyDown);
            _userControl._cropRightComboBox.LostFocus -= new RoutedEventHandler(OnCropRightLostFocus);
            _userControl._cropRightComboBox.LostKeyboardFocus -= new KeyboardFocusChangedEventHandler(OnCropLostKeyboardFocus);
            _userControl._cropRightComboBox.DropDownClosed -= new EventHandler(OnCropDropDownClosed);
        }
        //*************************************************************************
        // Private members
        //*************************************************************************

        private PinnacleSourceCropControl _userControl = new PinnacleSourceCropControl();
        /// <summary>
        /// Found in Initialize and cleared in Shutdown; SetupControls reads its Device on every
        /// visibility change.
        /// </summary>
        private VideoDeviceModel _videoModel;
        /// <summary>
        /// Settings of the current device; every lost-focus handler writes its snapped value here.
        /// </summary>
        private VideoSettings _videoSettings;
        private ObservableCollection<int> _cropSizelist = new ObservableCollection<int>(Enumerable.Range(0, 31).Select(i => i * 4));
        /// <summary>
        /// Last accepted text for each edge. Each text-change handler rolls back to its own field
        /// on bad input and reads the opposite field to compute its limit.
        /// </summary>
        private string _cropTopString;
        private string _cropBottomString;
        private string _cropLeftString;
        private string _cropRightString;
    }
}
