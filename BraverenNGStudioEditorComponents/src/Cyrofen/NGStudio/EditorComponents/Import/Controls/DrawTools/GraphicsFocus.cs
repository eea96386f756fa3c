/*
 * Draws a camera focus overlay on a drawing canvas and turns mouse presses on it into focus
 * commands for the device model held in _canonFocus or _nikonFocus. In Af mode it shows four edge
 * chevrons and a movable rectangle. The rectangle's top-left point is mapped to and from the
 * device's large-JPEG coordinates through a fixed 800x600 space. In Mf mode it shows a box at the
 * bottom center between a left and a right arrow. OnMouseDown hit-tests a part into _state and
 * starts a DealMove thread that repeats steps every 100 ms until _state goes back to None or the
 * Mf branch returns. InitializeFocusModel creates the model and starts a polling thread that
 * watches DisableAfFocus.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Braveren.NGStudio.EditorComponents.Import;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;

namespace Cyrofen.NGStudio.EditorComponents.Import.Controls.DrawTools
{
    public class GraphicsFocus : GraphicsBase
    {
        /// <summary>
        /// Af draws the chevrons and the movable rectangle; Mf draws the bottom box, where the left
        /// arrow calls MoveNearMF and the right arrow MoveFarMF.
        /// </summary>
        public enum FocusType
        {
            Af,
            Mf
        };

        /// <summary>
        /// Part of the overlay that the current press or hover hit. The hit tests, OnMouseMove and
        /// OnMouseUp write it on the UI thread, and the DealMove thread reads it in a loop and
        /// stops once it sees None.
        /// </summary>
        public enum State
        {
            None,
            MoveCenter,
            MoveLeft,
            MoveTop,
            MoveRight,
            MoveBottom,
        }

        /// <summary>
        /// Shared pens: _oldPen is the idle look, _newPen marks the part under the cursor, and
        /// _redPen marks the rectangle while DisableAfFocus is true.
        /// </summary>
        private Pen _oldPen = new Pen(new SolidColorBrush(Color.FromRgb(255, 133, 0)), 4);
        private Pen _newPen = new Pen(new SolidColorBrush(Color.FromRgb(255, 255, 255)), 4);
        /// <summary>
        /// Per-part pens read by DrawAf and DrawMf. Each one only ever refers to one of the three
        /// shared pens and is reassigned by InitializeDrawPen, SetDrawPen and DisableFocusThread.
        /// </summary>
        private Pen _leftPen;
        private Pen _rightPen;
        private Pen _topPen;
        private Pen _bottomPen;
        private Pen _centerPen;
        private Pen _redPen = new Pen(new SolidColorBrush(Color.FromRgb(255, 0, 0)), 4);

        private CanonFocusModel _canonFocus;
        private NikonFocusModel _nikonFocus;
        /// <summary>
        /// The loop in DisableFocusThread runs only while this flag is false and it is still the
        /// thread stored in _disableFocusThread, so storing a new thread there retires an older
        /// loop even after the flag is cleared again.
        /// </summary>
        private bool _isDisableFocusThreadEnd = false;
        private volatile Thread _disableFocusThread;
        /// <summary>
        /// Debounce for arrow steps in Af mode: each step stops and restarts this 3-second timer,
        /// so the device receives the final position once, 3 seconds after the last step.
        /// </summary>
        private DispatcherTimer _dFocusTimer;

        /// <summary>
        /// Fixed reference size for converting between LeftTopPoint and the device's ZoomX/ZoomY,
        /// independent of the size of Clip.
        /// </summary>
        private static double windowHeight = 600;
        private static double windowWidth = 800;
        /// <summary>
        /// Top-left corner of the Af rectangle in canvas coordinates, kept inside Clip by
        /// SetLeftTopPoint.
        /// </summary>
        private Point _leftTopPoint = new Point(100, 100);
        /// <summary>
        /// Rectangle origin and cursor point, recorded by isInAfRect on a rectangle hit;
        /// OnMouseMove adds the cursor's offset from _startMovePt to _origionPt.
        /// </summary>
        private Point _origionPt;
        private Point _startMovePt;
        /// <summary>
        /// Set at mouse down and on every Af pass of DealMove; the Mf branch never refreshes it, so
        /// there it measures the time since the press.
        /// </summary>
        private DateTime _preMoveTime;
        private DateTime _startTime;

        /// <summary>
        /// Stored once on the first OnMouseMove and never replaced, so that DisableFocusThread can
        /// re-run SetDrawPen on the UI thread.
        /// </summary>
        private DrawingCanvas _drawingCanvas;
        private MouseEventArgs _mouseEventArgs;

        private State _state = State.None;
        private bool _isInitLeftTopPoint = false;
        private FocusType _curFocusType;
        /// <summary>
        /// Af geometry: each chevron tip sits Padding from its edge, each arm runs arrowWidthPitch
        /// along both axes, and the rectangle is rectangleWidth by rectangleHeight.
        /// </summary>
        private double Padding = 30;
        private double arrowWidthPitch = 30;
        private double rectangleWidth = 90;
        private double rectangleHeight = 120;

        /// <summary>
        /// Mf geometry: the box is mfRecWidth by mfRecHeight, and each arrow line is mfArrowPitch
        /// long and ends mfSpace away from the box.
        /// </summary>
        private double mfRecWidth = 100;
        private double mfRecHeight = 50;
        private double mfArrowPitch = 35;
        private double mfSpace = 60;

        /// <summary>
        /// DisableFocusThread raises this on its own thread every 100 ms while _canonFocus is set,
        /// passing true when DisableAfFocus is on. Handlers therefore run off the UI thread.
        /// </summary>
        public delegate void AutoFocusChangedEventHandler(bool state);
        public AutoFocusChangedEventHandler AutoFocusChanged;

        /// <summary>
        /// Starts with every part pen idle and the timer built but stopped; no device model exists
        /// until InitializeFocusModel.
        /// </summary>
        public GraphicsFocus()
        {
            InitializeDrawPen();
            InitFocusTimer();
        }

        /// <summary>
        /// Every position is computed from Clip.Bounds, so nothing is drawn without a Clip.
        /// </summary>
        public override void Draw(DrawingContext drawingContext)
        {
            if (IsHide || Clip == null)
                return;

            #region Sanity checks

            if (drawingContext == null)
            {
                throw new ArgumentNullException("drawingContext");
            }
            #endregion


            // Runs on each draw until the device reports a JPEG size, so the rectangle picks up
            // the device's stored position once it becomes known.
            InitializeLeftTopPoint();

            switch (CurFocusType)
            {
                case FocusType.Af:
                    DrawAf(drawingContext);
                    break;
                case FocusType.Mf:
                    // The box is drawn by default, including with _nikonFocus or no model; only a
                    // _canonFocus whose IsSupportEvfAfMode is false hides it.
                    bool isDrawRect = true;
                    if (_canonFocus != null)
                        isDrawRect = _canonFocus.IsSupportEvfAfMode;
                    DrawMf(drawingContext, isDrawRect);
                    break;
                default:
                    break;
            }
            base.Draw(drawingContext);
        }

        /// <summary>
        /// Zero handles, a MakeHitTest result of -1, and false from Contains and IntersectsWith
        /// give handle and selection hit tests nothing to match. Interaction goes through
        /// OnMouseDown, OnMouseMove and OnMouseUp instead.
        /// </summary>
        public override int HandleCount
        {
            get { return 0; }
        }

        public override Point GetHandle(int handleNumber)
        {
            return new Point();
        }

        public override int MakeHitTest(Point point)
        {
            return -1;
        }

        public override Cursor GetHandleCursor(int handleNumber)
        {
            return HelperFunctions.DefaultCursor;
        }

        /// <summary>
        /// Ignores the requested handle position and only redraws; Move below likewise ignores its
        /// deltas.
        /// </summary>
        public override void MoveHandleTo(Point point, int handleNumber)
        {
            RefreshDrawing();
        }

        public override void DrawingCanvasSizeChanged(Size canvas, bool isRefresh)
        {
          
        }

        public override bool IntersectsWith(Rect rectangle)
        {
            return false;
        }

        public override void Move(double deltaX, double deltaY)
        {
            RefreshDrawing();
        }

        public override void Normalize()
        {
           
        }

        public override bool Contains(Point point)
        {
            return false;
        }

        /// <summary>
        /// The setter clamps through SetLeftTopPoint. Because the equality check runs before
        /// clamping, a value that clamps back to the current point still redraws. Off the UI
        /// thread, as from DealMove, the clamp and the redraw are queued with BeginInvoke in that
        /// order. _leftTopPoint is then only written on the dispatcher thread, and the getter may
        /// still return the old point right after the set.
        /// </summary>
        public Point LeftTopPoint
        {
            set
            {
                if (_leftTopPoint != value)
                {
                    if (this.Dispatcher.CheckAccess())
                    {
                        SetLeftTopPoint(value);
                        RefreshDrawing();
                    }else
                    {
                        this.Dispatcher.BeginInvoke(new Action<Point>(SetLeftTopPoint), value);
                        this.Dispatcher.BeginInvoke(new Action(RefreshDrawing));
                    }
                }
               
            }
            get
            {
                return _leftTopPoint;
            }
        }



        /// <summary>
        /// Changing the mode resets every part pen to idle and redraws; assigning the same mode
        /// does nothing.
        /// </summary>
        public FocusType CurFocusType
        {
            get { return _curFocusType; }
            set
            {
                if (_curFocusType != value)
                {
                    _curFocusType = value;
                    InitializeDrawPen();
                    RefreshDrawing();
                }
            }
        }

        private void InitializeDrawPen()
        {
            _leftPen = _oldPen;
            _rightPen = _oldPen;
            _topPen = _oldPen;
            _bottomPen = _oldPen;
            _centerPen = _oldPen;
        }

        private void InitFocusTimer()
        {
            _dFocusTimer = new DispatcherTimer();
            _dFocusTimer.Tick += new EventHandler(FocusTimer_Tick);
            _dFocusTimer.Interval = TimeSpan.FromSeconds(3);
        }

        /// <summary>
        /// Stops itself so that each Start gives one tick; in Af mode it then sends the rectangle's
        /// current position to the device.
        /// </summary>
        private void FocusTimer_Tick(object sender, EventArgs e)
        {
            if (_dFocusTimer != null)
            {
                _dFocusTimer.Stop();
            }
            if (CurFocusType == FocusType.Af)
            {
                ExecuteCanonFocus();
            }
        }

        /// <summary>
        /// Clamps x to [0, Clip.Bounds.Right - rectangleWidth] and y to [0, Clip.Bounds.Bottom -
        /// rectangleHeight] so the rectangle stays inside Clip. Example: Right 800 and value.X 750
        /// give Min(710, 750) = 710. If Clip is narrower than the rectangle, the upper bound is
        /// negative and Min wins, giving a negative x. Clip must be non-null.
        /// </summary>
        private void SetLeftTopPoint(Point value)
        {
            double x = Math.Max(0, value.X);
            x = Math.Min(Clip.Bounds.Right - rectangleWidth, x);
            double y = Math.Max(0, value.Y);
            y = Math.Min(Clip.Bounds.Bottom - rectangleHeight, y);
            _leftTopPoint = new Point(x, y);
        }


        /// <summary>
        /// Re-clamps first because Clip may have changed since the point was last set. The chevrons
        /// sit on the middle of Clip's width and height: with an 800x600 Clip, the left tip is at
        /// (30, 300) with arms to (60, 270) and (60, 330).
        /// </summary>
        private void DrawAf(DrawingContext drawingContext)
        {
            SetLeftTopPoint(_leftTopPoint);

            double height = Clip.Bounds.Height/2;
            double width = Clip.Bounds.Width/2;

            //draw left "<"
            Point leftStartPt = new Point(Padding, height);
            Point leftUpPt = new Point(leftStartPt.X + arrowWidthPitch, leftStartPt.Y - arrowWidthPitch);
            Point leftDownPt = new Point(leftStartPt.X + arrowWidthPitch, leftStartPt.Y + arrowWidthPitch);
            drawingContext.DrawLine(_leftPen, leftStartPt, leftUpPt);
            drawingContext.DrawLine(_leftPen, leftStartPt, leftDownPt);

            //draw top "∨"
            Point topStartPt = new Point(width, Padding);
            Point topLeftPt = new Point(topStartPt.X + arrowWidthPitch, topStartPt.Y + arrowWidthPitch);
            Point topRightPt = new Point(topStartPt.X - arrowWidthPitch, topStartPt.Y + arrowWidthPitch);
            drawingContext.DrawLine(_topPen, topStartPt, topLeftPt);
            drawingContext.DrawLine(_topPen, topStartPt, topRightPt);

            //draw right ">"
            Point rightStartPt = new Point(Clip.Bounds.Right - Padding, height);
            Point rightUpPt = new Point(rightStartPt.X - arrowWidthPitch, rightStartPt.Y + arrowWidthPitch);
            Point rightDownPt = new Point(rightStartPt.X - arrowWidthPitch, rightStartPt.Y - arrowWidthPitch);
            drawingContext.DrawLine(_rightPen, rightStartPt, rightUpPt);
            drawingContext.DrawLine(_rightPen, rightStartPt, rightDownPt);

            //draw bottom "∧"
            Point bottomStartPt = new Point(width, Clip.Bounds.Bottom - Padding);
            Point bottomLeftPt = new Point(bottomStartPt.X + arrowWidthPitch, bottomStartPt.Y - arrowWidthPitch);
            Point bottomRightPt = new Point(bottomStartPt.X - arrowWidthPitch, bottomStartPt.Y - arrowWidthPitch);
            drawingContext.DrawLine(_bottomPen, bottomStartPt, bottomLeftPt);
            drawingContext.DrawLine(_bottomPen, bottomStartPt, bottomRightPt);

            //draw center rect
            drawingContext.DrawRectangle(null, _centerPen, new Rect(_leftTopPoint,
                new Point(_leftTopPoint.X +
                          rectangleWidth,
                    _leftTopPoint.Y +
                    rectangleHeight)));
        }


        /// <summary>
        /// The box's bottom edge sits on Clip's bottom, the box is centered on Right / 2, and the
        /// arrow lines run along its vertical middle. Example with Right 800 and Bottom 600: the
        /// box is (350, 550)-(450, 600). The left line runs from (255, 575) to (290, 575). The
        /// right line runs from (545, 575) to (510, 575), plus a vertical stroke at x 492.5 from y
        /// 592.5 to 557.5.
        /// </summary>
        private void DrawMf(DrawingContext drawingContext, bool isDrawRect)
        {
            double height = Clip.Bounds.Bottom  - mfRecHeight;
            double width = Clip.Bounds.Right  / 2;
            // rect
            Point leftStartPt = new Point(width - mfRecWidth/2, height);
            //left
            Point leftSpacePt = new Point(leftStartPt.X - mfSpace - mfArrowPitch, leftStartPt.Y + mfRecHeight/2);
            Point leftEndPt = new Point(leftSpacePt.X + mfArrowPitch, leftStartPt.Y + mfRecHeight/2);
            //right
            Point rightSpacePt = new Point(leftStartPt.X + mfRecWidth + mfSpace + mfArrowPitch,
                leftStartPt.Y + mfRecHeight/2);
            Point rightEndPt = new Point(rightSpacePt.X - mfArrowPitch, leftStartPt.Y + mfRecHeight/2);
            Point rightUpPt = new Point(rightEndPt.X - mfArrowPitch/2, rightEndPt.Y + mfArrowPitch/2);


            drawingContext.DrawLine(_leftPen, leftSpacePt, leftEndPt);

            drawingContext.DrawLine(_rightPen, rightSpacePt, rightEndPt);
            drawingContext.DrawLine(_rightPen, rightUpPt, new Point(rightUpPt.X, rightUpPt.Y - mfArrowPitch));

            if (isDrawRect)
            {
                drawingContext.DrawRectangle(null, _centerPen,
                    new Rect(leftStartPt,
                        new Point(leftStartPt.X + mfRecWidth,
                            leftStartPt.Y +
                            mfRecHeight)));
            }
        }

        

        /// <summary>
        /// Same rectangle that DrawAf draws; Rect.Contains counts points on the edges as inside.
        /// </summary>
        private bool isInRec(Point pt)
        {
            return new Rect(_leftTopPoint, new Point(_leftTopPoint.X + rectangleWidth, _leftTopPoint.Y + rectangleHeight)).Contains(pt);
        }


        /// <summary>
        /// Tests the rectangle first, then the left, top, right and bottom chevron boxes; the first
        /// match sets _state and returns true, and with no match _state is left unchanged. A
        /// rectangle hit also records the drag origin. SetDrawPen calls this on every mouse move,
        /// so hovering rewrites _state and the origin too; OnMouseMove then clears _state when no
        /// button is down.
        /// </summary>
        private bool isInAfRect(Point pt)
        {
            if (isInRec(pt))
            {
                _state = State.MoveCenter;
                _origionPt = LeftTopPoint;
                _startMovePt = pt;
                return true;
            }

            double height = Clip.Bounds.Height / 2;
            double width = Clip.Bounds.Width / 2;

            Point leftStartPt = new Point(Padding, height);
            Point topStartPt = new Point(width, Padding);
            Point rightStartPt = new Point(Clip.Bounds.Right - Padding, height);
            Point bottomStartPt = new Point(width, Clip.Bounds.Bottom - Padding);


            // Each chevron box covers the area between the tip and the arm ends; for the left one
            // with an 800x600 Clip, that is x 30 to 60 and y 270 to 330.
            Rect leftRect = new Rect(new Point(leftStartPt.X, leftStartPt.Y - arrowWidthPitch),
                new Point(leftStartPt.X + arrowWidthPitch, leftStartPt.Y + arrowWidthPitch));
            if (leftRect.Contains(pt))
            {
                _state = State.MoveLeft;
                return true;
            }

            Rect topRect = new Rect(new Point(topStartPt.X - arrowWidthPitch, topStartPt.Y),
            new Point(topStartPt.X + arrowWidthPitch, topStartPt.Y + arrowWidthPitch));
            if (topRect.Contains(pt))
            {
                _state = State.MoveTop;
                return true;
            }

            Rect rightRect = new Rect(new Point(rightStartPt.X - arrowWidthPitch, rightStartPt.Y - arrowWidthPitch),
            new Point(rightStartPt.X, rightStartPt.Y + arrowWidthPitch));
            if (rightRect.Contains(pt))
            {
                _state = State.MoveRight;
                return true;
            }

            Rect bottomRect = new Rect(new Point(bottomStartPt.X - arrowWidthPitch, bottomStartPt.Y - arrowWidthPitch),
            new Point(bottomStartPt.X + arrowWidthPitch, bottomStartPt.Y));
            if (bottomRect.Contains(pt))
            {
                _state = State.MoveBottom;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same layout as DrawMf: the box, then a box around each arrow line reaching mfArrowPitch
        /// above and below it, with no top or bottom part. A box hit sets MoveCenter without
        /// recording a drag origin, because the Mf box never moves.
        /// </summary>
        private bool isInMfRect(Point pt)
        {
            //rect
            double height = Clip.Bounds.Bottom - mfRecHeight;
            double width = Clip.Bounds.Right / 2;
            // rect
            Point leftStartPt = new Point(width - mfRecWidth / 2, height);

            Rect centerRect = new Rect(leftStartPt, new Point(leftStartPt.X + mfRecWidth, leftStartPt.Y + mfRecHeight));
            if (centerRect.Contains(pt))
            {
                _state = State.MoveCenter;
                return true;
            }

            Point leftSpacePt = new Point(leftStartPt.X - mfSpace - mfArrowPitch, leftStartPt.Y + mfRecHeight / 2);
            Rect leftRect = new Rect(new Point(leftSpacePt.X, leftSpacePt.Y - mfArrowPitch),
                new Point(leftSpacePt.X + mfArrowPitch, leftSpacePt.Y + mfArrowPitch));
            if (leftRect.Contains(pt))
            {
                _state = State.MoveLeft;
                return true;
            }

            Point rightSpacePt = new Point(leftStartPt.X + mfRecWidth + mfSpace + mfArrowPitch,
                leftStartPt.Y + mfRecHeight / 2);
            Rect rightRect = new Rect(new Point(rightSpacePt.X - mfArrowPitch, rightSpacePt.Y - mfArrowPitch),
                new Point(rightSpacePt.X, rightSpacePt.Y + mfArrowPitch));
            if (rightRect.Contains(pt))
            {
                _state = State.MoveRight;
                return true;
            }
            return false;
        }


        /// <summary>
        /// Returns true when the press landed on a part; _state then names that part.
        /// </summary>
        private bool StartMove(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            switch (CurFocusType)
            {
                case FocusType.Af:
                    return StartMoveAf(drawingCanvas, e);
                case FocusType.Mf:
                    return StartMoveMf(drawingCanvas, e);
                default:
                    return false;
            }
        }


        private bool StartMoveMf(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            Point movingPt = e.GetPosition(drawingCanvas);
            return isInMfRect(movingPt);
        }

        private bool StartMoveAf(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            Point movingPt = e.GetPosition(drawingCanvas);
            return isInAfRect(movingPt);
        }



        /// <summary>
        /// Runs on a thread started by OnMouseDown and repeats every 100 ms until _state is None.
        /// In Af mode each pass stops the focus timer; on an arrow part it also moves the rectangle
        /// count pixels that way and restarts the timer. Holding an arrow therefore walks the
        /// rectangle, and the device is focused 3 seconds after the last step. Center passes do
        /// nothing here because OnMouseMove handles dragging. In Mf mode a left or right part sends
        /// a near or far step on every pass, and a center part ends the loop at once.
        /// </summary>
        private void DealMove()
        {
            while (_state != State.None)
            {
                if (CurFocusType == FocusType.Af)
                {
                    if (_dFocusTimer != null)
                    {
                        _dFocusTimer.Stop();
                    }
                    // Step size in pixels; the LeftTopPoint setter clamps the result, so X 100
                    // becomes 80 after one left pass and X stays at 0 at the edge.
                    int count = 20;

                    _preMoveTime = DateTime.Now;
                    switch (_state)
                    {
                        case State.MoveCenter:
                            break;
                        case State.MoveLeft:
                            if ((_canonFocus != null) && (!_canonFocus.DisableAfFocus))
                            {
                                LeftTopPoint = new Point(LeftTopPoint.X - count, LeftTopPoint.Y);

                                _dFocusTimer.Start();
                            }
                            break;
                        case State.MoveTop:
                            if ((_canonFocus != null) && (!_canonFocus.DisableAfFocus))
                            {
                                LeftTopPoint = new Point(LeftTopPoint.X, LeftTopPoint.Y - count);
                                _dFocusTimer.Start();
                            }
                            break;
                        case State.MoveRight:
                            if ((_canonFocus != null) && (!_canonFocus.DisableAfFocus))
                            {
                                LeftTopPoint = new Point(LeftTopPoint.X + count, LeftTopPoint.Y);
                                _dFocusTimer.Start();
                            }
                            break;
                        case State.MoveBottom:
                            if ((_canonFocus != null) && (!_canonFocus.DisableAfFocus))
                            {
                                LeftTopPoint = new Point(LeftTopPoint.X, LeftTopPoint.Y + count);
                                _dFocusTimer.Start();
                            }
                            break;
                        default:
                            break;
                    }
                }
                else if (CurFocusType == FocusType.Mf)
                {
                    switch (_state)
                    {
                        case State.MoveCenter:
                            return;
                        case State.MoveLeft:
                            // 150,000,000 ticks of 100 ns is 15 seconds, so a held arrow stops
                            // sending steps and ends the loop 15 seconds after the press.
                            if (DateTime.Now.Ticks - _preMoveTime.Ticks < 150000000)
                            {
                                if ((_canonFocus != null) && (!_canonFocus.DisableAfFocus))
                                {
                                    _canonFocus.MoveNearMF();
                                }
                                if (_nikonFocus != null)
                                {
                                    _nikonFocus.MoveNearMF();
                                }
                            }else
                            {
                                return;
                            }
                            
                            break;
                        case State.MoveRight:
                            if (DateTime.Now.Ticks - _preMoveTime.Ticks < 150000000)
                            {
                                if ((_canonFocus != null) && (!_canonFocus.DisableAfFocus))
                                {
                                    _canonFocus.MoveFarMF();
                                }
                                if (_nikonFocus != null)
                                {
                                    _nikonFocus.MoveFarMF();
                                }
                            }else
                            {
                                return;
                            }
                            break;
                        default:
                            break;
                    }
                }
                // Sets the step rate to about ten per second.
                Thread.Sleep(100);
            }
        }


        /// <summary>
        /// While _canonFocus reports DisableAfFocus, the pens are left alone so the red rectangle
        /// set by DisableFocusThread stays, and only the cursor shows whether a part is active.
        /// Otherwise the cursor is hit-tested again, which may rewrite _state. The part named by
        /// _state gets _newPen if the cursor is on a part, else _oldPen, and all other parts get
        /// _oldPen. If the cursor is over no part, _state keeps its old value and that part falls
        /// back to _oldPen.
        /// </summary>
        private void SetDrawPen(DrawingCanvas drawingCanvas, MouseEventArgs e)
        {
            if ((_canonFocus != null) && (_canonFocus.DisableAfFocus))
            {
                if (_state == State.None)
                {
                    drawingCanvas.Cursor = Cursors.Arrow;
                }
                else
                {
                    drawingCanvas.Cursor = Cursors.Hand;
                }
                return;
            }
            else
            {
                bool isInAf = false;
                Point mousePt = e.GetPosition(drawingCanvas);

                if (CurFocusType == FocusType.Af)
                {
                    isInAf = isInAfRect(mousePt);
                }
                else if (CurFocusType == FocusType.Mf)
                {
                    isInAf = isInMfRect(mousePt);
                }

                Pen priPen = null;
                Pen lastPen = null;
                switch (_state)
                {
                    case State.MoveCenter:
                        priPen = _centerPen;
                        _centerPen = isInAf ? _newPen : _oldPen;
                        lastPen = _centerPen;
                        _leftPen = _rightPen = _topPen = _bottomPen = _oldPen;
                        drawingCanvas.Cursor = Cursors.Hand;
                        break;
                    case State.MoveLeft:
                        priPen = _leftPen;
                        _leftPen = isInAf ? _newPen : _oldPen;
                        lastPen = _leftPen;
                        _centerPen = _rightPen = _topPen = _bottomPen = _oldPen;
                        drawingCanvas.Cursor = Cursors.Hand;
                        break;
                    case State.MoveRight:
                        priPen = _rightPen;
                        _rightPen = isInAf ? _newPen : _oldPen;
                        lastPen = _rightPen;
                        _leftPen = _centerPen = _topPen = _bottomPen = _oldPen;
                        drawingCanvas.Cursor = Cursors.Hand;
                        break;
                    case State.MoveTop:
                        priPen = _topPen;
                        _topPen = isInAf ? _newPen : _oldPen;
                        lastPen = _topPen;
                        _leftPen = _rightPen = _centerPen = _bottomPen = _oldPen;
                        drawingCanvas.Cursor = Cursors.Hand;
                        break;
                    case State.MoveBottom:
                        priPen = _bottomPen;
                        _bottomPen = isInAf ? _newPen : _oldPen;
                        lastPen = _bottomPen;
                        _leftPen = _rightPen = _topPen = _centerPen = _oldPen;
                        drawingCanvas.Cursor = Cursors.Hand;
                        break;
                    case State.None:
                    default:
                        _centerPen = _leftPen = _rightPen = _topPen = _bottomPen = _oldPen;
                        drawingCanvas.Cursor = Cursors.Arrow;
                        RefreshDrawing();
                        break;
                }

                // Redraws only when the active part's pen changed, so repeated moves over one part
                // do not redraw each time; the None case above redraws regardless.
                if (priPen != lastPen)
                {
                    RefreshDrawing();
                }
            }
        }

        /// <summary>
        /// One-time placement of the rectangle from the device. When Initialize returns EDS_ERR_OK,
        /// ZoomX and ZoomY are scaled from large-JPEG pixels into the 800x600 space. For example,
        /// ZoomX 3000 of width 6000 gives X 400, and ZoomY 2000 of height 4000 gives Y 300.
        /// </summary>
        private void InitializeLeftTopPoint()
        {
            if (_isInitLeftTopPoint)
            {
                return;
            }

            if (_canonFocus != null)
            {
              
                if (_canonFocus.Initialize() == EDSDKLib.EDSDK.EDS_ERR_OK)
                {
                    LeftTopPoint = new Point(((double)_canonFocus.ZoomX / (double)_canonFocus.SizeJpegLarge.width) * windowWidth,
                    ((double)_canonFocus.ZoomY / (double)_canonFocus.SizeJpegLarge.height) * windowHeight);
                }
                else
                {
                    LeftTopPoint = LeftTopPoint;
                }

                // Placement counts as done only once either JPEG dimension is positive, so Draw
                // keeps retrying through this method until the device reports a size. With only
                // _nikonFocus set, the current point is kept and marked done at once.
                if ((_canonFocus.SizeJpegLarge.width > 0) || (_canonFocus.SizeJpegLarge.height > 0))
                {
                    _isInitLeftTopPoint = true;
                }
            }else if (_nikonFocus != null)
            {
                _isInitLeftTopPoint = true;
            }
        }

        /// <summary>
        /// Polls every 100 ms and acts only when DisableAfFocus differs from the value held in
        /// isDisable. Turning on makes the rectangle red and, on the UI thread, re-runs SetDrawPen
        /// and redraws. Turning off restores the idle pen and re-runs SetDrawPen. Dispatcher.Invoke
        /// blocks this thread until the UI thread has run the action. AutoFocusChanged is raised on
        /// every pass, not only on changes.
        /// </summary>
        private void DisableFocusThread()
        {
            bool isDisable = false;
            while (!_isDisableFocusThreadEnd && _disableFocusThread == Thread.CurrentThread)
            {
                if (_canonFocus != null)
                {
                    if (_canonFocus.DisableAfFocus)
                    {
                        if (!isDisable)
                        {
                            _centerPen = _redPen;
                            this.Dispatcher.Invoke(
                                   new Action(
                                  () =>
                                  {
                                      if (_drawingCanvas != null && _mouseEventArgs != null)
                                          SetDrawPen(_drawingCanvas, _mouseEventArgs);
                                      RefreshDrawing();
                                  }));
                            isDisable = true;
                        }
                    }
                    else
                    {
                        if (isDisable)
                        {
                            _centerPen = _oldPen;
                            this.Dispatcher.Invoke(
                                   new Action(
                                  () =>
                                  {
                                      if (_drawingCanvas != null && _mouseEventArgs != null)
                                          SetDrawPen(_drawingCanvas, _mouseEventArgs);
                                  }));
                            isDisable = false;
                        }
                    }
                    if (AutoFocusChanged != null)
                        AutoFocusChanged(isDisable);
                }
                Thread.Sleep(100);
            }
        }


        /// <summary>
        /// Only a press on a part captures the mouse and starts a DealMove thread; each such press
        /// starts its own thread, which ends when _state returns to None. Capture keeps move and up
        /// events coming to the canvas when the cursor leaves it, so _state still gets cleared.
        /// </summary>
        public void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            if (StartMove(drawingCanvas, e))
            {
                _startTime = _preMoveTime = DateTime.Now;
                drawingCanvas.CaptureMouse();
                Thread mt = new Thread(new ThreadStart(DealMove));
                mt.Start();
            }
        }


        /// <summary>
        /// SetDrawPen runs first and may change _state by hit testing; if the left button is not
        /// pressed, _state is then cleared, which stops DealMove. With the button down, only a
        /// center drag in Af mode with an enabled _canonFocus moves the rectangle. The new point is
        /// _origionPt plus the cursor's offset from _startMovePt, then clamped: origin (100, 100),
        /// start (150, 160) and cursor (170, 150) give (120, 90). The hover hit test re-records
        /// both points while the cursor stays inside the rectangle, so the offset is measured from
        /// the last point where that happened.
        /// </summary>
        public void OnMouseMove(DrawingCanvas drawingCanvas, MouseEventArgs e)
        {
            if (_drawingCanvas==null)
            {
                _drawingCanvas = drawingCanvas;
            }

            if (_mouseEventArgs==null)
            {
                _mouseEventArgs = e;
            }

            SetDrawPen(drawingCanvas, e);

            if (e.LeftButton != MouseButtonState.Pressed)
            {
                _state = State.None;
            }
            else
            {
                if (_state != State.MoveCenter || CurFocusType==FocusType.Mf)
                    return;

                if ((_canonFocus == null) || (_canonFocus.DisableAfFocus))
                    return;
                Point pos = e.GetPosition(drawingCanvas);
                double moveX = pos.X - _startMovePt.X;
                double moveY = pos.Y - _startMovePt.Y;
                LeftTopPoint = new Point(_origionPt.X + moveX, _origionPt.Y + moveY);
            }
        }


        /// <summary>
        /// Inverse of the mapping in InitializeLeftTopPoint, truncated to int before MoveAF is
        /// called: X 400 of 800 with a JPEG width of 6000 gives ZoomX 3000.
        /// </summary>
        private void ExecuteCanonFocus()
        {
            if ((_canonFocus != null) && (!_canonFocus.DisableAfFocus))
            {
                _canonFocus.ZoomX = (int)((LeftTopPoint.X / windowWidth) * _canonFocus.SizeJpegLarge.width);
                _canonFocus.ZoomY = (int)((LeftTopPoint.Y / windowHeight) * _canonFocus.SizeJpegLarge.height);
                _canonFocus.MoveAF();
            }
        }
        /// <summary>
        /// Releasing on the center commits it. In Af mode the pending timer is cancelled and the
        /// current position is sent at once; in Mf mode MoveAF is called when IsSupportEvfAfMode is
        /// true. Arrow releases rely on the timer already running. Clearing _state ends the
        /// DealMove loop.
        /// </summary>
        public void OnMouseUp(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            if (_state == State.MoveCenter)
            {
                if (CurFocusType == FocusType.Af)
                {
                    if (_dFocusTimer!=null)
                    {
                        _dFocusTimer.Stop();
                    }
                    ExecuteCanonFocus();
                }
                else if (CurFocusType==FocusType.Mf)
                {
                    if (_canonFocus != null && _canonFocus.IsSupportEvfAfMode && !_canonFocus.DisableAfFocus)
                    {
                        _canonFocus.MoveAF();
                    }
                }
            }
            _state = State.None;
            drawingCanvas.ReleaseMouseCapture();
        }

        /// <summary>
        /// Stops the previous polling loop, then picks a model by name. A name containing
        /// DSLRDevice._canonDevie gives _canonFocus; otherwise a name contained in
        /// DSLRDevice._nikonDevice gives _nikonFocus; with no match the old models stay. Placement
        /// is then reset and retried, and a new polling thread starts even for a null device.
        /// </summary>
        public void InitializeFocusModel(PinnacleDevice device)
        {
            EndEvfAfThread();
            if (device!=null)
            {
                if (device.Name.Contains(DSLRDevice._canonDevie))
                {
                    _canonFocus = new CanonFocusModel(device);
                    _nikonFocus = null;
                }else if (DSLRDevice._nikonDevice.Contains(device.Name))
                {
                    _nikonFocus = new NikonFocusModel(device);
                    _canonFocus = null;
                }

                _isInitLeftTopPoint = false;

                InitializeLeftTopPoint();
            }
            _isDisableFocusThreadEnd = false;
            Thread thd = new Thread(new ThreadStart(DisableFocusThread));
            // Storing the new thread makes any older loop exit on its next check, since the flag
            // was already cleared again above.
            _disableFocusThread = thd;
            thd.Start();

        }

        /// <summary>
        /// Only sets stop flags and does not wait; the polling loop sees its flag within about 100
        /// ms. The flag on _canonFocus is set only when that model exists.
        /// </summary>
        public void EndEvfAfThread()
        {
            if (_canonFocus!=null)
            {
                _canonFocus.EndAfThread = true;
            }
            _isDisableFocusThreadEnd = true;
        }
    }
}
