/*
 * Serves as the view model behind a DrawingCanvas, holding the stop-motion settings and
 * stop-motion state and turning their property changes into canvas updates. OnModelPropertyChanged
 * dispatches by property name to grid refreshes, pitch updates, capture-frame highlighting, tool
 * switching and RefreshHideState. Each of these paths reaches the canvas through the Canvas
 * back-link that DrawingCanvas.OnDataContextChange sets. The ruler appears as a tiled VisualBrush,
 * exposed through BackgroundBrush with change notification. A single static GraphicsFocus is
 * shared by every model and canvas and is bound to a device again through OnDeviceChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using Braveren.PinnacleServices;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.StopMotion;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings.StopMotionSettings;

namespace Cyrofen.NGStudio.EditorComponents.Import.Controls.DrawTools
{
    public class DrawingCanvasModel : INotifyPropertyChanged
    {
        private DrawingCanvas _canvas;
        private StopMotionSettingsModel _stopMotionSettingsModel;
        private StopMotionModel _stopMotionModel;

        private Brush     _backgroundBrush;

        private bool _rulerSelect = false;
        /// <summary>
        /// Static, so every model and every canvas share this one focus graphic.
        /// </summary>
        private static GraphicsFocus _cameraFocus = new GraphicsFocus();

        public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// DrawingCanvas also raises names through this method, such as DrawingCanvasTool,
		/// DrawingCanvasShapeButtonEnable and DrawingCanvasChange, that match no property of this
		/// class.
		/// </summary>
		public void OnPropertyChanged(string propname)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propname));
            }
        }

        public DrawingCanvas Canvas
        {
            get { return _canvas; }
            set
            {
                _canvas = value;
            }
        }

        public StopMotionSettingsModel StopMotionSettingsModel 
        {
            get { return _stopMotionSettingsModel; }
            set
            {
                _stopMotionSettingsModel = value;
            } 
        }

        public StopMotionModel StopMotionModel
        {
            get { return _stopMotionModel; }
            set
            {
                _stopMotionModel = value;
            }
        }

        public Brush BackgroundBrush
        {
            get { return _backgroundBrush; }
            set { _backgroundBrush = value; OnPropertyChanged("BackgroundBrush"); }
        }

        public bool RulerSelect
        {
            get { return _rulerSelect; }
            set
            {
                // Acts only on a real change. Turning the ruler on rebuilds the brush through
                // RefreshGridWidth, which still draws nothing unless RulerState is on and the
                // width is positive. Turning it off swaps in a fully transparent brush with alpha
                // 0.
                if (_rulerSelect != value)
                {
                    _rulerSelect = value;
                    if (_rulerSelect == true)
                    {
                        RefreshGridWidth();
                    }
                    else
                    {
                        BackgroundBrush = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));
                    }
                }
            }
        }

        public static GraphicsFocus CameraFocus
        {
            get { return DrawingCanvasModel._cameraFocus; }
            set
            {
                // Assigns only when the instance differs and raises no notification.
                if (DrawingCanvasModel._cameraFocus != value)
                {
                    DrawingCanvasModel._cameraFocus = value;
                }
            }
        }

        public DrawingCanvasModel()
        {
            _backgroundBrush = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));
        }

        /// <summary>
        /// Builds one grid cell nLen*5 units square and tiles it across the background at that
        /// absolute size; for example, nLen 20 gives 100 by 100 tiles. Canvas must be set, because
        /// the cell is clipped to the canvas size.
        /// </summary>
        private VisualBrush CreateBrush(int nLen)
        {
            GraphicsGridRectangle brushVisual = new GraphicsGridRectangle(nLen * 5, nLen * 5, 5, 1, Colors.Black, 1);
            brushVisual.Clip = new RectangleGeometry(new Rect(0, 0, Canvas.ActualWidth, Canvas.ActualHeight));
            brushVisual.IsSelected = false;
            VisualBrush visualBrush = new VisualBrush
            {
                Visual = brushVisual,
                Stretch = Stretch.Fill,
                ViewportUnits = BrushMappingMode.Absolute,
                TileMode = TileMode.Tile,
                Viewport = new Rect(0, 0, nLen * 5, nLen * 5)
            };
            return visualBrush;
        }

        /// <summary>
        /// Returns -1 when the settings or the canvas are missing. Otherwise the result is width
        /// times FrameLength times ImageDuration divided by speed, computed in MTime arithmetic.
        /// With isArrow, the canvas width is replaced by 1.0, giving the same quotient for one unit
        /// of width.
        /// </summary>
        public double GetGridWidth(bool isArrow = false)
        {
            if (StopMotionSettingsModel == null || Canvas == null)
            {
                return -1;
            }
            return (double)((MTime)(isArrow == true ? 1.0 : Canvas.ActualWidth) * StopMotionSettingsModel.VideoFormat.FrameLength * (MTime)(double)StopMotionSettingsModel.ImageDuration / (MTime)StopMotionSettingsModel.GetSpeed());
        }        

        public void RefreshGridWidth()
        {
            double size = GetGridWidth();
            // A size of zero or below, including the -1 returned for missing settings or canvas,
            // skips every update.
            if (size <= 0)
            {
                return;
            }
            if (StopMotionSettingsModel.RulerState == true)
            {
                // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
                // neighbour, so a size of 12.5 becomes 12 and gives 60-unit tiles.
                BackgroundBrush = CreateBrush(Convert.ToInt32(size));
            }
            // Concentric circles take priority: when both the circle and arrow settings are on,
            // only the circles receive a pitch.
            if (StopMotionSettingsModel.ConcentricCirclesState == true)
            {
                Canvas.RefreshPitch(size);
            }
            else if (StopMotionSettingsModel.ToolArrowState == true)
            {
                size = GetGridWidth(true);
                Canvas.RefreshPitch(size, true);
            }

        }

        public void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // RulerState goes through RulerSelect, so the brush changes only on a real toggle.
            if (e.PropertyName == "RulerState")
            {
                if (StopMotionSettingsModel == null)
                {
                    return;
                }
                RulerSelect = StopMotionSettingsModel.RulerState;
            }
            else if (e.PropertyName == "Speed" || e.PropertyName == "ConcentricCirclesState" || e.PropertyName == "ImageDuration" || e.PropertyName == "VideoFormat" || e.PropertyName == "ToolArrowState")
            {
                // Canvas must be set for this branch and for the CaptureFrame branch, because
                // neither checks it.
                RefreshGridWidth();
                Canvas.RefreshHideState();
            }
            else if (e.PropertyName == "CaptureFrame")
            {
                Canvas.OnCaptureFrame();
            }
            else if (e.PropertyName == "AfState" || e.PropertyName == "MfState" || e.PropertyName == "ShowFocus")
            {
                if (StopMotionModel == null || StopMotionSettingsModel == null)
                {
                    return;
                }
                // Focus is shown only when ShowFocus is 1 and either AfState or MfState is 1; when
                // both are 1, Af wins. Otherwise the tool falls back to concentric circles, then
                // arrow line, then pointer, in that order.
                if (StopMotionModel.ShowFocus == 1 && (StopMotionModel.AfState == 1 || StopMotionModel.MfState == 1))
                {
                    foreach (GraphicsBase graphics in Canvas.GraphicsList)
                    {
                        if (graphics is GraphicsFocus)
                        {
                            if (StopMotionModel.AfState == 1)
                            {
                                (graphics as GraphicsFocus).CurFocusType = GraphicsFocus.FocusType.Af;
                            }
                            else
                            {
                                (graphics as GraphicsFocus).CurFocusType = GraphicsFocus.FocusType.Mf;
                            }
                        }
                    }
                    Canvas.Tool = ToolType.Focus;
                }
                else
                {                    
                    if (StopMotionSettingsModel.ConcentricCirclesState)
                    {
                        Canvas.Tool = ToolType.ConcentricCircles;
                    }
                    else if (StopMotionSettingsModel.ToolArrowState)
                    {
                        Canvas.Tool = ToolType.ArrowLine;
                    }
                    else
                    {
                        Canvas.Tool = ToolType.Pointer;
                    }
                }
                Canvas.RefreshHideState();
            }
        }

        public void OnDeviceChanged(object sender, EventArgs e)
        {
            // Senders that are not a GrabFrameDevice are ignored. StopMotionModel must be set. If
            // the selected item is not a PinnacleDevice, null is passed to InitializeFocusModel.
            GrabFrameDevice mediaDevice = sender as GrabFrameDevice;
            if (_cameraFocus != null && mediaDevice != null)
            {
                _cameraFocus.AutoFocusChanged = new GraphicsFocus.AutoFocusChangedEventHandler(this.StopMotionModel.AutoFocusChanged);
                _cameraFocus.InitializeFocusModel((((MediaDevice)mediaDevice).SelectedItem as PinnacleDevice));
            }
        }
    }
}
