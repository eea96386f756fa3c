/*
 * Hosts a set of GraphicsBase visuals as the canvas's own visual children and sends mouse input to
 * the Tool object that matches the current ToolType. Mouse down, move and up go through the tools
 * array, indexed by the Tool value. A lost mouse capture removes the graphic in progress and
 * returns to the pointer tool. A DrawingCanvasModel, attached through DataContext, links back to
 * the canvas and is told when the tool, the shape-button state or the drawn content changes; in
 * turn the model drives pitch, hide-state and capture-frame updates on the graphics. The static
 * camera focus graphic is added on construction and on load, and removed on unload.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;

namespace Cyrofen.NGStudio.EditorComponents.Import.Controls.DrawTools
{
    public class DrawingCanvas : Canvas
    {
        /// <summary>
        /// Visual children of the canvas. VisualChildrenCount and GetVisualChild expose this list
        /// to WPF in place of the Canvas Children collection, so WPF renders and hit-tests the
        /// graphics through it.
        /// </summary>
        private VisualCollection      graphicsList;
        /// <summary>
        /// Tool handlers indexed by the integer value of ToolType. Slots that are never assigned
        /// stay null, and each mouse handler returns early when the current Tool maps to a null
        /// slot.
        /// </summary>
        private Tool[]                tools;
        private ToolPointer           toolPointer;
        private bool                  _isGridEditEnable;
        private ToolType              _tool = ToolType.Pointer;
        private bool                  _shapeButtonEnable = true;

        public static readonly DependencyProperty ModelProperty;
        public static readonly DependencyProperty ActualScaleProperty;
        public static readonly DependencyProperty IsDirtyProperty;
        public static readonly DependencyProperty LineWidthProperty;
        public static readonly DependencyProperty ObjectColorProperty;
        public static readonly RoutedEvent IsDirtyChangedEvent;

        public DrawingCanvas()
        {
            graphicsList = new VisualCollection(this);
            // 初始化格式
            tools = new Tool[ 7 ];
            toolPointer = new ToolPointer();
            tools[ 1 ] = toolPointer;
            tools[ 2 ] = new ToolRectangle();
            tools[ 3 ] = new ToolEllipse();
            tools[ 4 ] = new ToolArrowLine();
            tools[ Convert.ToInt32( ToolType.ConcentricCircles ) ] = new ToolConcentricCircles();
            tools[ Convert.ToInt32( ToolType.Focus ) ] = new ToolFocus();

            // Removes the dashed keyboard-focus rectangle that WPF would otherwise draw when
            // MouseDown gives the canvas focus.
            this.FocusVisualStyle = null;
            this.Loaded += new RoutedEventHandler( DrawingCanvas_Loaded );
            this.MouseDown += new MouseButtonEventHandler( DrawingCanvas_MouseDown );
            this.MouseMove += new MouseEventHandler( DrawingCanvas_MouseMove );
            this.MouseUp += new MouseButtonEventHandler( DrawingCanvas_MouseUp );
            this.LostMouseCapture += new MouseEventHandler( DrawingCanvas_LostMouseCapture );
            this.Unloaded += new RoutedEventHandler(DrawingCanvas_UnLoaded);

            // The canvas never sets model.Canvas itself; this handler is what links a model to the
            // canvas once the model becomes the DataContext.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(OnDataContextChange);

            // The shared focus graphic starts hidden with a 100 by 100 clip. OnRenderSizeChanged
            // and RefreshClip later replace the clip with the canvas size, and RefreshHideState
            // decides when the graphic is shown.
            DrawingCanvasModel.CameraFocus.IsHide = true;
            DrawingCanvasModel.CameraFocus.Clip = new RectangleGeometry(new Rect(0, 0, 100, 100));
            this.GraphicsList.Add(DrawingCanvasModel.CameraFocus);            
        }

        static DrawingCanvas()
        {
            // OnModelChanged does nothing, so assigning Model directly does not set model.Canvas;
            // only a DataContext change does.
            ModelProperty = DependencyProperty.Register("Model", typeof(DrawingCanvasModel), typeof(DrawingCanvas), new UIPropertyMetadata(new PropertyChangedCallback(OnModelChanged)));

            PropertyMetadata metadata = new PropertyMetadata(1.0, new PropertyChangedCallback(ActualScaleChanged));
            ActualScaleProperty = DependencyProperty.Register("ActualScale", typeof(double), typeof(DrawingCanvas), metadata);
            metadata = new PropertyMetadata(false);
            IsDirtyProperty = DependencyProperty.Register("IsDirty", typeof(bool), typeof(DrawingCanvas), metadata);
            metadata = new PropertyMetadata(1.0, new PropertyChangedCallback(LineWidthChanged));
            LineWidthProperty = DependencyProperty.Register("LineWidth", typeof(double), typeof(DrawingCanvas), metadata);
            metadata = new PropertyMetadata(Colors.Red, new PropertyChangedCallback(ObjectColorChanged));
            ObjectColorProperty = DependencyProperty.Register("ObjectColor", typeof(Color), typeof(DrawingCanvas), metadata);
            IsDirtyChangedEvent = EventManager.RegisterRoutedEvent("IsDirtyChangedChanged", RoutingStrategy.Bubble, typeof(DependencyPropertyChangedEventHandler), typeof(DrawingCanvas));
        }

        /// <summary>
        /// Raises DrawingCanvasTool on the model only when the value actually changes. Model must
        /// already be set, because it is dereferenced without a null check. Clear writes the
        /// backing field directly and raises nothing.
        /// </summary>
        public ToolType Tool
        {
            get { return _tool; }
            set
            {
                if (_tool != value)
                {
                    _tool = value;
                    Model.OnPropertyChanged("DrawingCanvasTool");
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as Tool: it notifies DrawingCanvasShapeButtonEnable only on a
        /// real change and needs Model to be set.
        /// </summary>
        public bool ShapeButtonEnable
        {
            get { return _shapeButtonEnable; }
            set
            {
                if (_shapeButtonEnable != value)
                {
                    _shapeButtonEnable = value;
                    Model.OnPropertyChanged("DrawingCanvasShapeButtonEnable");
                }
            }
        }

        public bool IsGridEditEnable
        {
            get { return _isGridEditEnable; }
            set { _isGridEditEnable = value; }
        }

        #region DrawingCanvas DependecyProperty property获取提示
        public double ActualScale
        {
            get { return (double)GetValue( ActualScaleProperty ); }
            set { SetValue( ActualScaleProperty, value ); }
        }

        /// <summary>
        /// 标包显示比例发生变化时，修改图形界面显示比例。
        /// </summary>
        /// <param name="property"></param>
        /// <param name="args"></param>
        private static void ActualScaleChanged( DependencyObject property, DependencyPropertyChangedEventArgs args )
        {
            // The callback runs after the new value is stored, so reading ActualScale returns the
            // new scale. Every graphic in the list, including the focus graphic when it is
            // present, receives that scale.
            DrawingCanvas dc = property as DrawingCanvas;
            double newScale = dc.ActualScale;

            foreach (GraphicsBase graphics in dc.GraphicsList)
            {
                graphics.ActualScale = newScale;
            }
        }

        /// <summary>
        /// 标记图形界面是否已经更改
        /// </summary>
        public bool IsDirty
        {
            get { return (bool)GetValue( IsDirtyProperty ); }
            internal set
            {
                // Raises IsDirtyChangedEvent on every assignment, even when the value does not
                // change, and the event bubbles up from the canvas.
                SetValue( IsDirtyProperty, value );
                RoutedEventArgs arg = new RoutedEventArgs( DrawingCanvas.IsDirtyChangedEvent );
                RaiseEvent( arg );
            }
        }

        /// <summary>
        /// 线宽
        /// </summary>
        public double LineWidth
        {
            get { return (double)GetValue( LineWidthProperty ); }
            set { SetValue( LineWidthProperty, value ); }
        }

        /// <summary>
        /// Changing LineWidth only stores the value; this callback updates no existing graphic.
        /// </summary>
        private static void LineWidthChanged( DependencyObject property, DependencyPropertyChangedEventArgs args )
        {
        }

        /// <summary>
        /// 标记图形对象的颜色
        /// </summary>
        public Color ObjectColor
        {
            get { return (Color)GetValue( ObjectColorProperty ); }
            set { SetValue( ObjectColorProperty, value ); }
        }

        /// <summary>
        /// Changing ObjectColor only stores the value; this callback updates no existing graphic.
        /// </summary>
        private static void ObjectColorChanged( DependencyObject property, DependencyPropertyChangedEventArgs args )
        {
        } 
        #endregion

        public DrawingCanvasModel Model
        {
            get
            {
                return (DrawingCanvasModel)GetValue(ModelProperty);
            }
            set { SetValue(ModelProperty, value); }
        }

        private static void OnModelChanged( DependencyObject property, DependencyPropertyChangedEventArgs e )
        {
        }

        public event RoutedEventHandler IsDirtyChanged
        {
            add { AddHandler( DrawingCanvas.IsDirtyChangedEvent, value ); }
            remove { RemoveHandler( DrawingCanvas.IsDirtyChangedEvent, value ); }
        }

        /// <summary>
        /// Called by the model on a CaptureFrame notification. When the arrow tool setting is on,
        /// the highlighted index of each arrow line moves up by one, so an index of 2 becomes 3.
        /// </summary>
        public void OnCaptureFrame()
        {
            if (Model.StopMotionSettingsModel.ToolArrowState == false)
            {
                return;
            }
            foreach (GraphicsBase graphics in this.GraphicsList)
            {
                if (graphics is GraphicsArrowLine)
                {
                    (graphics as GraphicsArrowLine).HighLightedIndex += 1;
                }
            }
        }

        /// <summary>
        /// 刷新辅助线
        /// </summary>
        public void RefreshPitch(double pitch, bool isArrow = false)
        {
            // isArrow selects which kind of graphic takes the pitch: false updates only the
            // ConcentricPitch of concentric circles, and true updates only the Pitch of arrow
            // lines. Other graphics are left alone.
            foreach (GraphicsBase graphics in this.GraphicsList)
            {
                if (graphics is GraphicsConcentricCircles && isArrow == false)
                {
                    (graphics as GraphicsConcentricCircles).ConcentricPitch = pitch;
                }
                if (graphics is GraphicsArrowLine && isArrow == true)
                {
                    (graphics as GraphicsArrowLine).Pitch = pitch;
                }
            }
        }

        public void Draw( DrawingContext drawingContext )
        {
            Draw(drawingContext, false);
        }

        /// <summary>
        /// Renders the graphics into a caller's DrawingContext. With withSelection false, each
        /// graphic's IsSelected is cleared just for its Draw call and then restored, so the stored
        /// selection survives the render.
        /// </summary>
        public void Draw( DrawingContext drawingContext, bool withSelection )
        {
            bool selected = false;
            foreach (GraphicsBase graphics in graphicsList)
            {
                if (withSelection == false)
                {
                    selected = graphics.IsSelected;
                    graphics.IsSelected = false;
                }

                graphics.Draw( drawingContext );

                if (withSelection == false)
                {
                    graphics.IsSelected = selected;
                }
            }
        }

        /// <summary>
        /// Empties the whole visual list, including the focus graphic, which DrawingCanvas_Loaded
        /// adds back only on the next load. Tool and shape-button state are reset through their
        /// fields, so the model receives no change notifications.
        /// </summary>
        public void Clear()
        {
            graphicsList.Clear();
            _shapeButtonEnable = true;
            this._tool = ToolType.Pointer;
        }

        /// <summary>
        /// 刷新绘画界面图像裁剪属性
        /// </summary>
        public void RefreshClip()
        {
            // Gives each graphic a clip matching the current canvas size and reapplies
            // ActualScale. RemoveClip undoes only the clip.
            foreach (GraphicsBase graphics in graphicsList)
            {
                graphics.Clip = new RectangleGeometry(new Rect(0, 0, ActualWidth, ActualHeight));
                graphics.ActualScale = ActualScale;   
            } 
        }
   
        /// <summary>
        /// 除去绘画界面图像裁剪属性
        /// </summary>
        public void RemoveClip()
        {
            foreach (GraphicsBase graphics in graphicsList)
            {
                graphics.Clip = null;
            }
        }

        public void DrawLineSegment(int segmentalNum)
        {
            // Redraws only the first arrow line in list order, then stops the loop.
            foreach (GraphicsBase graphics in this.GraphicsList)
            {
                if (graphics is GraphicsArrowLine)
                {
                  (graphics as GraphicsArrowLine).RefreshDrawing();
                  break;      
                }

            }
        }

         public bool isCopyGraphicsBase = false;

        #region internal property  Graphics对象获取

        /// <summary>
        /// Returns null for an index outside 0 to Count-1 rather than throwing, unlike
        /// GetVisualChild.
        /// </summary>
        internal GraphicsBase this[ int index ]
        {
            get
            {
                if (index >= 0 && index < Count)
                {
                    return (GraphicsBase)graphicsList[ index ];
                }
                else
                {
                    return null;
                }
            }
        }

        internal int Count
        {
            get { return graphicsList.Count; }
        }

        internal int SelectionCount
        {
            get
            {
                // Makes a full pass over the list on every read.
                int count = 0;
                foreach (GraphicsBase graphics in graphicsList)
                {
                    if (graphics.IsSelected)
                    {
                        ++count;
                    }
                }
                return count;
            }
        }

        internal VisualCollection GraphicsList
        {
            get
            {
                return graphicsList;
            }
        }

        internal IEnumerable<GraphicsBase> Selection
        {
            get
            {
                // The sequence is lazy: the list is scanned when the result is enumerated, not
                // when the property is read, so it reflects the selection at that moment.
                foreach (GraphicsBase graphics in graphicsList)
                {
                    if (graphics.IsSelected)
                    {
                        yield return graphics;
                    }
                }
            }
        }

        #endregion

        #region Properties
        protected override int VisualChildrenCount
        {
            get { return graphicsList.Count; }
        }
        #endregion

        #region methods
        protected override Visual GetVisualChild( int index )
        {
            // WPF calls this with indices from 0 to VisualChildrenCount-1; any other index throws
            // ArgumentOutOfRangeException.
            if (index < 0 || index >= graphicsList.Count)
            {
                throw new ArgumentOutOfRangeException( "index" );
            }
            return graphicsList[ index ];
        }
        #endregion

        private void DrawingCanvas_MouseDown( object sender, MouseButtonEventArgs e )
        {
            if (tools[ (int)this.Tool ] == null)
            {
                return;
            }
            // Takes keyboard focus first, which works only while Loaded has made the canvas
            // focusable.
            this.Focus();
            // Only left-button presses that are not a double click (ClickCount 2) reach the tool;
            // right and middle presses reach no tool.
            if (e.ChangedButton == MouseButton.Left && e.ClickCount != 2)
            {
                tools[ (int)this.Tool ].OnMouseDown( this, e );
            }
        }

        private void DrawingCanvas_MouseMove( object sender, MouseEventArgs e )
        {
            if (tools[ (int)this.Tool ] == null)
            {
                return;
            }
            // Moves are forwarded only while neither the middle nor the right button is held.
            // Otherwise the cursor is reset to the default and the tool sees nothing.
            if (e.MiddleButton != MouseButtonState.Pressed && e.RightButton != MouseButtonState.Pressed)
            {
                tools[ (int)this.Tool ].OnMouseMove( this, e );
            }
            else
            {
                this.Cursor = HelperFunctions.DefaultCursor;
            }
        }

        private void DrawingCanvas_MouseUp( object sender, MouseButtonEventArgs e )
        {
            if (tools[ (int)this.Tool ] == null)
            {
                return;
            }
            // Only a left-button release reaches the tool. The model is then told with
            // DrawingCanvasChange, so listeners refresh after each completed left click or drag.
            if (e.ChangedButton == MouseButton.Left)
            {
                tools[ (int)this.Tool ].OnMouseUp( this, e );
                Model.OnPropertyChanged("DrawingCanvasChange");
            }
        }

        /// <summary>
        /// 绘画界面初始化的时间，画布准备就绪
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DrawingCanvas_Loaded( object sender, RoutedEventArgs e )
        {
            // Unloaded sets this back to false, so the canvas can take focus only while it is
            // loaded.
            this.Focusable = true;

            // The constructor already added the focus graphic, so this check prevents a duplicate
            // on the first load while restoring the graphic after an unload or a Clear removed it.
            if (!this.GraphicsList.Contains(DrawingCanvasModel.CameraFocus))
            {
                this.GraphicsList.Add(DrawingCanvasModel.CameraFocus);
            }

            // Requires Model and Model.StopMotionModel to be set by load time. On each load the
            // shared focus graphic is rewired to this model's autofocus handler and to the current
            // device.
            DrawingCanvasModel.CameraFocus.AutoFocusChanged = new GraphicsFocus.AutoFocusChangedEventHandler(this.Model.StopMotionModel.AutoFocusChanged);
            DrawingCanvasModel.CameraFocus.InitializeFocusModel(Model.StopMotionModel.CurrentPinnacleDevice);
        }

        /// <summary>
        /// 绘画界面消除时开始的操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DrawingCanvas_UnLoaded(object sender, RoutedEventArgs e)
        {
            this.Focusable = false;

            // Stops the focus graphic's autofocus thread, then removes the graphic from the list.
            // This releases its visual parent, which WPF requires before the same static instance
            // can be added to a collection again.
            DrawingCanvasModel.CameraFocus.EndEvfAfThread();            
            this.GraphicsList.Remove(DrawingCanvasModel.CameraFocus);
        }

        /// <summary>
        /// 丢失鼠标控制权
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DrawingCanvas_LostMouseCapture( object sender, MouseEventArgs e )
        {
            // The operation is cancelled only when IsMouseCaptured still reads true as this
            // handler runs.
            if (this.IsMouseCaptured == true)
            {
                CancelCurrentOperation();
            }
        }

        /// <summary>
        /// With the pointer tool, only a trailing GraphicsSelectionRectangle is removed. With any
        /// tool strictly between Pointer and Max, the last graphic in the list is removed whatever
        /// its type, provided the list is not empty. The tool then returns to Pointer through the
        /// property, which notifies the model, and mouse capture and the cursor are reset.
        /// </summary>
        private void CancelCurrentOperation()
        {
            if (this.Tool == ToolType.Pointer)
            {
                if (graphicsList.Count > 0 && graphicsList[ graphicsList.Count - 1 ] is GraphicsSelectionRectangle)
                {
                    graphicsList.RemoveAt( graphicsList.Count - 1 );
                }
            }
            else if (this.Tool > ToolType.Pointer && this.Tool < ToolType.Max && graphicsList.Count > 0)
            {
                graphicsList.RemoveAt( graphicsList.Count - 1 );
            }
            this.Tool = ToolType.Pointer;
            this.ReleaseMouseCapture();
            this.Cursor = HelperFunctions.DefaultCursor;
        }

        private void OnDataContextChange(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext that is null or not a DrawingCanvasModel leaves every link unchanged.
            DrawingCanvasModel modle = e.NewValue as DrawingCanvasModel;
            if (modle != null)
            {
                modle.Canvas = this;
            }
        }

        #region sizechange
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Each graphic is clipped to the new size and focus graphics are redrawn before the
            // base call. Afterwards the model recomputes the grid, because GetGridWidth scales
            // with ActualWidth.
            foreach (GraphicsBase graphics in this.GraphicsList)
            {
                graphics.Clip = new RectangleGeometry(new Rect(0, 0, ActualWidth, ActualHeight));
                if (graphics is GraphicsFocus)
                {
                    graphics.RefreshDrawing();
                }
            }
            base.OnRenderSizeChanged(sizeInfo);
            if (Model != null)
            {
                Model.RefreshGridWidth();
            }
        }

        /// <summary>
        /// Each graphic first receives the current size with false, then the first matching rule
        /// decides its visibility. For example, with concentric circles and arrows both on and
        /// focus off, circles and arrow lines are shown while the focus graphic and every rectangle
        /// or ellipse are hidden. Model.StopMotionSettingsModel must be set.
        /// </summary>
        public void RefreshHideState()
        {
            foreach (GraphicsBase graphics in this.GraphicsList)
            {
                graphics.DrawingCanvasSizeChanged(new Size(ActualWidth, ActualHeight), false);
                if (Model.StopMotionSettingsModel.ConcentricCirclesState && graphics is GraphicsConcentricCircles)
                {
                    graphics.IsHide = false;
                }
                else if (Model.StopMotionSettingsModel.ToolArrowState && graphics is GraphicsArrowLine)
                {
                    graphics.IsHide = false;
                }
                else if (Model.StopMotionModel != null && Model.StopMotionModel.ShowFocus == 1 && (Model.StopMotionModel.AfState == 1 || Model.StopMotionModel.MfState ==1) && graphics is GraphicsFocus)
                {
                    graphics.IsHide = false;
                }
                else
                {
                    graphics.IsHide = true;
                }
            }
        }


        /// <summary>
        /// Passes an explicit size with true to each graphic, whereas RefreshHideState passes the
        /// canvas's actual size with false.
        /// </summary>
        public void DrawingCanvasSizeChanged(Size canvas)
        {
            foreach (GraphicsBase graphics in GraphicsList)
            {
                graphics.DrawingCanvasSizeChanged(canvas, true);
            }
        }
        #endregion
    }

}
