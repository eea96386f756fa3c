namespace Cyrofen.NGStudio.EditorComponents.Import.Controls.DrawTools
{
    using System;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    ///Concentric circles drawing
    /// </summary>
    internal class GraphicsConcentricCircles : GraphicsRectangleBase
    {
        #region member variable

        /// <summary>
        /// concentricPitch
        /// </summary>
        private double _concentricPitch = 1.0;
        #endregion

        #region property

        /// <summary>
        /// CenterPoint
        /// </summary>
        public Point CenterPoint
        {
            get;
            set;
        }

        /// <summary>
        /// Area
        /// </summary>
        public Size Area
        {
            get;
            set;
        }

        /// <summary>
        /// ConcentricPitch
        /// </summary>
        public double ConcentricPitch
        {
            get
            {
                return _concentricPitch;
            }

            set
            {
                _concentricPitch = value;
                // Changing the pitch redraws at once so the ring spacing follows the new value.
                RefreshDrawing();
            }
        }
        #endregion

        public override void DrawTracker(DrawingContext drawingContext)
        {
        }

        /// <summary>
        /// drawing
        /// </summary>
        /// <param name="drawingContext">On a structure the drawing</param>
        public override void Draw(DrawingContext drawingContext)
        {
            if (IsHide || Clip == null)
            {
                return;
            }

            // A zero pitch would never grow the radius and would divide by zero below, so nothing
            // is drawn; a NaN center skips drawing the same way.
            if (ConcentricPitch == 0 || double.IsNaN(CenterPoint.X) || double.IsNaN(CenterPoint.Y))
            {
                return;
            }

            if (drawingContext == null)
            {
                throw new ArgumentNullException("drawingContext");
            }

            Point pntCenter = CenterPoint;
            // The first ring has radius 1 and each later ring adds one pitch.
            double dRadius = 1.0f;
            // Distance from the center to the farthest clip edge on each axis, so the rings reach
            // the farthest corner wherever the center sits.
            double disX = Math.Max(pntCenter.X, Clip.Bounds.Right - pntCenter.X);
            double disY = Math.Max(pntCenter.Y, Clip.Bounds.Bottom - pntCenter.Y);
            // Ring count is the diagonal to that corner divided by the pitch, e.g. disX 300, disY
            // 400 and pitch 10 give 500 / 10 = 50 rings.
            int num = Convert.ToInt32((Math.Sqrt((disX * disX) + (disY * disY)) / ConcentricPitch));
            Pen customPen = new Pen(new SolidColorBrush(Color.FromArgb(120, 0xB9, 0xFF, 0xFF)), ActualLineWidth);
            Pen customPen2 = new Pen(new SolidColorBrush(Color.FromArgb(175, 0, 0xFF, 0xFF)), ActualLineWidth);
            for (int i = 0; i < num; i++)
            {
                // Every fifth ring (indices 4, 9, 14 and so on) uses the more opaque pen as a
                // scale mark.
                if ((i % 5) == 4)
                {
                    drawingContext.DrawEllipse(null, customPen2, pntCenter, dRadius, dRadius);
                }
                else
                {
                    drawingContext.DrawEllipse(null, customPen, pntCenter, dRadius, dRadius);
                }

                dRadius += ConcentricPitch;
            }

            base.Draw(drawingContext);
        }

        protected override void OrdinaryZoom(Point point, int handleNumber)
        {
            // Dragging a handle moves the ring center rather than resizing.
            CenterPoint = point;
            RefreshDrawing();
        }

        public override void DrawingCanvasSizeChanged(Size canvas, bool isRefresh)
        {
            // The center is kept at the same relative position when the canvas is resized; an
            // empty or zero Area gives a division by zero here and a NaN center, which Draw then
            // skips.
            // A zero-size canvas (minimised or collapsed) keeps the last center and Area, so the
            // position can be restored when the canvas grows again.
            if (canvas.Width != 0 && canvas.Height != 0)
            {
                double dx = (CenterPoint.X / Area.Width) * canvas.Width;
                double dy = (CenterPoint.Y / Area.Height) * canvas.Height;
                CenterPoint = new Point(dx, dy);
                // Area must be updated after the center is scaled, since the scaling uses the old
                // size.
                Area = canvas;
            }

            if (isRefresh)
            {
                RefreshDrawing();
            }
        }

        public override bool Contains(Point point)
        {
            // While selected, the whole bounding rectangle is hit-testable; otherwise only the
            // ellipse fill or its stroke at the current line width counts.
            if (IsSelected)
            {
                Rect rect = Rectangle;
                return rect.Contains(point);
            }
            else
            {
                EllipseGeometry geo = new EllipseGeometry(Rectangle);
                return (geo.FillContains(point) || geo.StrokeContains(new Pen(Brushes.Black, ActualLineWidth), point));
            }
        }

        public override bool IntersectsWith(Rect rectangle)
        {
            RectangleGeometry geo = new RectangleGeometry(rectangle);
            EllipseGeometry ellipse = new EllipseGeometry(Rectangle);
            // Hit if the selection rectangle overlaps the ellipse at all.
            var geoResult = Geometry.Combine(geo, ellipse, GeometryCombineMode.Intersect, null);
            if (!geoResult.IsEmpty())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// <see cref="GraphicsConcentricCircles"/>Initializes a new instance of the <see cref="GraphicsConcentricCircles" /> class.
        /// </summary>
        /// <param name="pixx">Absolute coordinates of the x</param>
        /// <param name="pixy">Absolute coordinates of the y</param>
        /// <param name="pitch">concentricPitch</param>
        /// <param name="canvas">DrawingCanvas size</param>
        /// <param name="lineWidth">Line thickness</param>
        /// <param name="objectColor">Object color</param>
        /// <param name="actualScale">Zoom ratio</param>
        public GraphicsConcentricCircles(double pixx, double pixy, double pitch, Size canvas, double lineWidth, Color objectColor, double actualScale)
        {
            CenterPoint = new Point(pixx, pixy);
            _concentricPitch = pitch;
            this.Area = canvas;
            graphicsLineWidth = lineWidth;
            graphicsObjectColor = objectColor;
            graphicsActualScale = actualScale;
            // The default constructor uses a pitch of 10 and an empty canvas size until
            // DrawingCanvasSizeChanged supplies one.
            this.isOriginal = false;
            this.isLine = false;
        }

        public GraphicsConcentricCircles()
            : this(0, 0, 10, Size.Empty, 1, Colors.Black, 1)
        {
        }
    }
}
