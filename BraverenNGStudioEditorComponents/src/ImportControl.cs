/*
 * Hosts the import screen and lays out its left panel, source view, preview, bottom content,
 * stop-motion tools and a drawing-canvas overlay, all driven by an ImportModel taken from
 * DataContext. Sub-models are looked up through ImportModel.FindModel. OnLoaded reads saved
 * shortcuts, binds Close and key handling, wires the task button and builds the drawing-canvas
 * model. OnUnloaded saves shortcuts and detaches most handlers. When the bottom presenter changes
 * size, the control grows or shrinks by the same amount and reports the difference through
 * InternalSizeChanged. Most wiring needs an ImportModel DataContext by the time OnLoaded runs.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.StopMotion;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings.StopMotionSettings;
using Braveren.NGStudio.EditorComponents.Import.TAU;
using Cyrofen.NGStudio.EditorComponents.Import.Controls.DrawTools;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;

namespace Braveren.NGStudio.EditorComponents.Import
{
    /// <summary>
    /// Carries the signed height change sent with InternalSizeChanged: positive when the bottom
    /// content grew, negative when it shrank.
    /// </summary>
    public class SizeChangedInternalEventArgs : EventArgs
    {
        public double HeightDiff { get; private set; }

        public SizeChangedInternalEventArgs(double heightDiff)
        {
            HeightDiff = heightDiff;
        }
    }

    public partial class ImportControl : UserControl
    {
        #region Public Properties

        /// <summary>
        /// Null whenever DataContext is not an ImportModel; TAU_Model and StopMotionSetting_Model
        /// dereference it without a check, so they need one set.
        /// </summary>
        public ImportModel ImportModel
        {
            get { return DataContext as ImportModel; }
        }

        /// <summary>
        /// Looked up again on every get, with no caching; the as-cast also yields null if the found
        /// model has another type.
        /// </summary>
        public TAU_ImportModel TAU_Model
        {
            get 
            {
                var model = ImportModel.FindModel(typeof(TAU_ImportModel), true);
                if (model != null)
                    return model as TAU_ImportModel;
                return null;
            }
        }

        /// <summary>
        /// Backing cache for StopMotionSetting_Model; a null lookup is not stored, so later gets
        /// retry FindModel until one succeeds.
        /// </summary>
        private StopMotionSettingsModel _stopMotionSetting_Model;
        public StopMotionSettingsModel StopMotionSetting_Model
        {
            get
            {
                if (_stopMotionSetting_Model == null)
                {
                    var model = ImportModel.FindModel(typeof(StopMotionSettingsModel), true);
                    if (model != null)
                        _stopMotionSetting_Model = model as StopMotionSettingsModel;
                }

                return _stopMotionSetting_Model;
            }
        }

        /// <summary>
        /// Created once by InitDrawingCanvas and stays null until then.
        /// </summary>
        private DrawingCanvasModel _drawingCanvasModel = null;

        /// <summary>
        /// Replacing the presenter content can change its size, which flows through
        /// OnBottomContentPresenterSizeChanged into ChangeHeight.
        /// </summary>
        public UIElement BottomControl
        {
            get { return (UIElement)bottomContentPresenter.Content; }
            set { bottomContentPresenter.Content = value; }
        }

        /// <summary>
        /// Returns the presenter itself, not the element it shows.
        /// </summary>
        public UIElement BottomControlPresenter
        {
            get { return bottomContentPresenter; }
        }

        #endregion

        #region Events

        public event EventHandler ImportControlDragMove;
        public event EventHandler InternalSizeChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// Subscribing right after InitializeComponent means every later change of bottom content
        /// resizes the control.
        /// </summary>
        public ImportControl()
        {
            InitializeComponent();
            bottomContentPresenter.SizeChanged += OnBottomContentPresenterSizeChanged;
        }

        #endregion Constructors

        /// <summary>
        /// The first call builds the canvas model and subscribes this control and the canvas model
        /// to change notifications from ImportModel and the stop-motion settings. Later calls skip
        /// that and only re-run InitDrawingBoard. The device handler goes only on the device
        /// current at this moment.
        /// </summary>
        void InitDrawingCanvas()
        {
            if (_drawingCanvasModel == null)
            {
                _drawingCanvasModel = new DrawingCanvasModel();
                drawingCanvas.Model = _drawingCanvasModel;
                drawingCanvas.DataContext = _drawingCanvasModel;

                _drawingCanvasModel.PropertyChanged += OnModelPropertyChanged;
                ImportModel.PropertyChanged += _drawingCanvasModel.OnModelPropertyChanged;
                ImportModel.PropertyChanged += OnModelPropertyChanged;

                if (ImportModel.DeviceManager.CurrentDevice != null)
                {
                    ImportModel.DeviceManager.CurrentDevice.SelectedItemChanged += _drawingCanvasModel.OnDeviceChanged;
                }

                if(StopMotionSetting_Model != null)
                {
                    _drawingCanvasModel.StopMotionSettingsModel = StopMotionSetting_Model;
                    StopMotionSetting_Model.PropertyChanged += OnModelPropertyChanged;
                    StopMotionSetting_Model.PropertyChanged += _drawingCanvasModel.OnModelPropertyChanged;
                }

                // Looked up with false as the second argument, unlike the settings lookup; the
                // result may be null.
                _drawingCanvasModel.StopMotionModel = ImportModel.FindModel(typeof(StopMotionModel), false) as StopMotionModel;
            }   

            // Runs on every call, including when the canvas model already existed.
            if(StopMotionSetting_Model != null)
            {
                StopMotionSetting_Model.InitDrawingBoard();
            }
        }

        /// <summary>
        /// TabIndex equals the child count after adding, so the first element gets 1 and the second
        /// 2. Z-index is 100 minus that count (99, 98, ...), so earlier elements draw above later
        /// ones; from the 100th child on, the z-index is left at its default.
        /// </summary>
        public void AddLeftControl(UIElement element)
        {
            LeftPanel.Children.Add(element);
            if (element is Control)
            {
                (element as Control).TabIndex = LeftPanel.Children.Count;
            }

            const int totalZIndex = 100;
            if (LeftPanel.Children.Count < totalZIndex)
            {
                int zIndex = totalZIndex - LeftPanel.Children.Count;
                Panel.SetZIndex(element, zIndex);
            }
        }

        public void AddSourceControl(UIElement element)
        {
            SourceContentPresenter.Content = element;
        }

        public void AddBottomControl(UIElement element)
        {
            BottomControl = element;
        }

        public void RemoveBottomControl()
        {
            BottomControl = null;
        }

        public void ClearPreview()
        {
            previewContentHolder.Content = null;
        }

        /// <summary>
        /// A null element is ignored, so clearing must go through ClearPreview. The equality check
        /// runs now, but the assignment runs later, so two quick calls both queue and the last one
        /// wins.
        /// </summary>
        public void SetPreview(UIElement element)
        {
            if (element == null)
                return;

            //let the preview use the idle thread for rendering, 
            //so that the mediabin can have a higher priority for rendering the thumbnails.
            if (previewContentHolder.Content != element)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action) (() =>{
                              previewContentHolder.Content = element;
                }));
            }
        }

        /// <summary>
        /// Hidden keeps the canvas's layout space, unlike Collapsed.
        /// </summary>
        public void SetDrawingCanvas(bool isVisible)
        {
            if (isVisible)
                drawingCanvas.Visibility = System.Windows.Visibility.Visible;
            else
                drawingCanvas.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// True only when the whole chain down to the current device's Items is non-null and holds
        /// at least one item.
        /// </summary>
        bool IsDeviceItem()
        {
            if(ImportModel != null
                && ImportModel.DeviceManager != null
                && ImportModel.DeviceManager.CurrentDevice != null
                && ImportModel.DeviceManager.CurrentDevice.Items != null
                && ImportModel.DeviceManager.CurrentDevice.Items.Count > 0)
            {
                return true;
            }

            return false;
        }

        public void UpdateStopMotionView()
        {
        }

        public void SetStopMotionToolsView(UIElement element)
        {
            StopMotionToolsContentPresenter.Content = element;
        }

        public void SetDeviceItemsSourceView(UIElement element)
        {
            DeviceItemsSourceContentPresenter.Content = element;
        }

        /// <summary>
        /// Sets an explicit height so the new size is in force while InternalSizeChanged listeners
        /// run, then sets NaN to return to automatic sizing. For example, with ActualHeight 500 and
        /// a diff of 80, Height becomes 580, the event carries 80, and then the height is released.
        /// </summary>
        void ChangeHeight(double heightDiff)
        {
            if (heightDiff == 0)
                return;

            Height = ActualHeight + heightDiff;
            FireInternalSizeChangedEvent(heightDiff);
            Height = double.NaN;
        }

        /// <summary>
        /// Does nothing when nobody is subscribed.
        /// </summary>
        void FireInternalSizeChangedEvent(double heightDiff)
        {
            if (InternalSizeChanged != null)
                InternalSizeChanged(this, new SizeChangedInternalEventArgs(heightDiff));
        }

        /// <summary>
        /// Shortcuts saved under "Preferences"/"Keyboard Shortcuts" replace
        /// CommandRegistry.UserSettings only if a stored list is found.
        /// </summary>
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            ISettings iSettings = PublicInterface.Get<ISettings>();
            if (iSettings != null)
            {
                ViewCommandList viewCommands = iSettings.ReadObjectBin<ViewCommandList>("Preferences", "Keyboard Shortcuts", null);
                if (viewCommands != null)
                    CommandRegistry.UserSettings = viewCommands;
            }

            if (ImportModel != null)
            {
                // Alt+F4 is routed to the model's close handler, and CanExecute is always true.
                CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, ImportModel.OnCloseImportExecute, (s1, e1) => { e1.CanExecute = true; }));
                InputBindings.Add(new KeyBinding(ApplicationCommands.Close, new KeyGesture(Key.F4, ModifierKeys.Alt)));

                // The button is filled before the subscription so it shows the current task state
                // right away.
                UpdateTaskButton();
                ImportModel.TaskManager.StateChanged += OnTaskManagerStateChanged;
                // Keys that reach the control run the editor's shortcuts.
                KeyDown += ImportModel.ShortcutManager.OnKeyDown;
                ImportModel.InitializeHwndSource(Application.Current.MainWindow);
                // NaN clears any fixed size so the control sizes to its content.
                this.Width = Double.NaN;
                this.Height = Double.NaN;
                InitDrawingCanvas();
            }

            // Focus lets key presses reach the KeyDown shortcut handler.
            Focus();
        }

        /// <summary>
        /// Copies the task manager's text, tooltip and running flag (State 1 running, 0 idle) onto
        /// TaskButton and re-reads its IsEnabled binding. It then moves the third button between
        /// panels: for a file-system device it goes from the left panel to index 2 of the right
        /// panel, and otherwise it moves back. The count-of-3 checks keep the move from repeating.
        /// Insert at index 2 needs the target panel to already hold at least two children.
        /// </summary>
        void UpdateTaskButton()
        {
            TaskButton.Content = ImportModel.TaskManager.ActionText;
            CustomToolTipService.SetContent(TaskButton, ImportModel.TaskManager.GetActionTooltipText());
            CustomToolTipExtension.AttachToolTip(TaskButton);
            TaskButton.State = ImportModel.TaskManager.IsRunning ? 1 : 0;

            BindingExpressionBase be = BindingOperations.GetBindingExpressionBase(TaskButton, IsEnabledProperty);
            if (be != null)
                be.UpdateTarget();

            if(ImportModel.DeviceManager.CurrentDevice != null)
            {
                if(ImportModel.DeviceManager.CurrentDevice.Type == Api.Import.DeviceManagement.DeviceType.FileSystem && LeftButtonPanel.Children.Count == 3)
                {
                    UIElement element = LeftButtonPanel.Children[2];
                    LeftButtonPanel.Children.RemoveAt(2);
                    RightButtonPanel.Children.Insert(2, element);
                }
                if(ImportModel.DeviceManager.CurrentDevice.Type != Api.Import.DeviceManagement.DeviceType.FileSystem && RightButtonPanel.Children.Count == 3)
                {
                    UIElement element = RightButtonPanel.Children[2];
                    RightButtonPanel.Children.RemoveAt(2);
                    LeftButtonPanel.Children.Insert(2, element);
                }
            }
        }

        /// <summary>
        /// StateChanged may arrive off the UI thread, so the update is queued onto the dispatcher.
        /// </summary>
        void OnTaskManagerStateChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new ThreadStart(UpdateTaskButton));
        }

        /// <summary>
        /// Writes the current shortcut settings back to the same settings key read in OnLoaded.
        /// </summary>
        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            ISettings iSettings = PublicInterface.Get<ISettings>();
            if (iSettings != null)
            {
                iSettings.WriteObjectBin("Preferences", "Keyboard Shortcuts", CommandRegistry.UserSettings);
            }

            if (ImportModel != null)
            {
                ImportModel.TaskManager.StateChanged -= OnTaskManagerStateChanged;
                KeyDown -= ImportModel.ShortcutManager.OnKeyDown;
                ImportModel.DeinitializeVolumeManager();
                ImportModel.CurrentModelActionStateChanged -= OnImportModelCurrentModelActionStateChanged;
                ImportModel.PropertyChanged -= OnModelPropertyChanged;
            }

            if (StopMotionSetting_Model != null)
            {
                StopMotionSetting_Model.PropertyChanged -= OnModelPropertyChanged;
            }

            if (_drawingCanvasModel != null)
            {
                _drawingCanvasModel.PropertyChanged -= OnModelPropertyChanged;
            }
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Raised with empty args; subscribers decide how to move.
        /// </summary>
        private void OnTopGridMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ImportControlDragMove != null)
            {
                ImportControlDragMove(this, new EventArgs());
            }
        }

        /// <summary>
        /// Moves the action-state subscription from the old model to the new one, so a replaced
        /// model no longer drives TaskButton.
        /// </summary>
        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is ImportModel)
            {
                (e.OldValue as ImportModel).CurrentModelActionStateChanged -= OnImportModelCurrentModelActionStateChanged;
            }
            if (ImportModel != null)
            {
                ImportModel.CurrentModelActionStateChanged += OnImportModelCurrentModelActionStateChanged;
            }
        }

        /// <summary>
        /// Forces TaskButton's IsEnabled binding to re-read its source when the model's action
        /// state changes.
        /// </summary>
        void OnImportModelCurrentModelActionStateChanged(object sender, EventArgs e)
        {
            BindingExpressionBase be = BindingOperations.GetBindingExpressionBase(TaskButton, IsEnabledProperty);
            if (be != null)
                be.UpdateTarget();
        }

        /// <summary>
        /// Passes the height change on to ChangeHeight. For example, bottom content going from 120
        /// to 200 grows the control by 80. The canvas is then sized to the preview border minus 30
        /// in height, so a border 430 high gives a 400-high canvas.
        /// </summary>
        void OnBottomContentPresenterSizeChanged(object sender, SizeChangedEventArgs e)
        {
            double heightDiff = e.NewSize.Height - e.PreviousSize.Height;
            ChangeHeight(heightDiff);

            if(previewBorder != null && drawingCanvas != null)
            {
                drawingCanvas.Height = previewBorder.ActualHeight - 30;
                drawingCanvas.Width = previewBorder.ActualWidth;
            }
        }

        /// <summary>
        /// While the help window is open, each element that gains keyboard focus shows its own F1
        /// help.
        /// </summary>
        void OnPreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (Help.HelpWindowVisible)
            {
                Help.ShowF1Help(e.OriginalSource as FrameworkElement);
            }
        }

        /// <summary>
        /// Space moves focus from TaskButton to the control itself; the event is not marked
        /// handled.
        /// </summary>
        void TaskButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
                Focus();
        }

        /// <summary>
        /// Shared by ImportModel, the stop-motion settings and the canvas model. A ShapeType change
        /// selects the drawing tool, and DrawingCanvasSizeChanged copies the model's canvas size
        /// onto the canvas and notifies it.
        /// </summary>
        void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ShapeType")
            {
                if (StopMotionSetting_Model != null)
                    drawingCanvas.Tool = StopMotionSetting_Model.ShapeType;
            }
            else if (e.PropertyName == "DrawingCanvasSizeChanged")
            {
                if (ImportModel != null && drawingCanvas != null)
                {
                    drawingCanvas.Width = ImportModel.DrawingCanvasWidth;
                    drawingCanvas.Height = ImportModel.DrawingCanvasHeight;
                    drawingCanvas.DrawingCanvasSizeChanged(new Size(ImportModel.DrawingCanvasWidth, ImportModel.DrawingCanvasHeight));
                }
            }
        }

        /// <summary>
        /// LeftContentHeight is MainBorder's height minus a 40 button panel, minus 40 more if any
        /// left button is visible. For example, 600 with one visible button gives 520, and with
        /// none gives 560. ImportModel is used unchecked here.
        /// </summary>
        void OnLeftSizeChanged(object sender, SizeChangedEventArgs e)
        {
            double buttonsPanelHeight = 40;
            var obj = sender;
            if (obj != null)
            {
                double topHeight = 0;
                foreach (var item in LeftButtonPanel.Children)
                {
                    if ((item as UIElement).Visibility == System.Windows.Visibility.Visible)
                    {
                        topHeight = 40;
                        break;
                    }
                }

                ImportModel.LeftContentHeight = MainBorder.ActualHeight - buttonsPanelHeight - topHeight;
            }      
        }
    }
}
