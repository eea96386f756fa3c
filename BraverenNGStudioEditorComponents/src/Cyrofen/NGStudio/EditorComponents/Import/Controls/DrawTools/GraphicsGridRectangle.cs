/*
 * Draws a grid overlay from the origin. It draws Count horizontal and Count vertical lines with a
 * translucent pen at evenly spaced integer steps over Width by Height, then one closing line in
 * each direction with a stronger pen at the next step. Size and count are fixed at construction.
 * Hit testing treats the shape as the ellipse inscribed in Rectangle unless it is selected.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace Cyrofen.NGStudio.EditorComponents.Import.Controls.DrawTools
{
    public class GraphicsGridRectangle : GraphicsRectangleBase
    {
        private int _height;
        private int _width;
        private int _count;

        public int Height
        {
            get { return _height; }
            set { _height = value; }
        }

        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }

        private int Count
        {
            get { return _count; }
            set { _count = value; }
        }
        #region Overridden methods

        /// <summary>
        /// Draws no tracker, so no selection handles appear.
        /// </summary>
        public override void DrawTracker(DrawingContext drawingContext)
        {
            
        }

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


            // Pens are built on each draw so they follow the current ActualLineWidth.
            Pen gridPen = new Pen(new SolidColorBrush(Color.FromArgb(120, 185, 255, 255)), ActualLineWidth);
            Pen rectPen = new Pen(new SolidColorBrush(Color.FromArgb(175, 0, 255, 255)), ActualLineWidth);
            // draw horizontal line
            Point startPoint = new Point(0, 0);
            Point endPoint = new Point(Width, 0);
            // Spacing uses integer division, so Count must be positive: with 0, Height / Count
            // throws DivideByZeroException, and the parameterless constructor sets a count of 0.
            // Example: Height 100 and Count 3 give spacing 33, grid lines at y 0, 33 and 66, and
            // the closing line at 99.
            int pointLength = Height / Count;
            for (int count = 0; count < Count; count++)
            {
                drawingContext.DrawLine(gridPen, startPoint, endPoint);
                startPoint.Y += pointLength;
                endPoint.Y += pointLength;
            }
            drawingContext.DrawLine(rectPen, startPoint, endPoint);

            //draw vertical line
            startPoint = new Point(0, 0);
            endPoint = new Point(0, Height);
            pointLength = Width / Count;
            for (int count = 0; count < Count; count++)
            {
                drawingContext.DrawLine(gridPen, startPoint, endPoint);
                startPoint.X += pointLength;
                endPoint.X += pointLength;
            }
            drawingContext.DrawLine(rectPen, startPoint, endPoint);



            base.Draw(drawingContext);
        }
        /// <summary>
        /// When selected, the whole bounding Rectangle counts as inside; otherwise only the
        /// ellipse's fill, or a stroke of ActualLineWidth around it, counts.
        /// </summary>
        public override bool Contains(Point point)
        {
            var radiusX = Rectangle;
            if (IsSelected)
            {
                radiusX = Rectangle;
                return radiusX.Contains(point);
            }
            EllipseGeometry g = new EllipseGeometry(this.Rectangle);
            return g.FillContains(point) ||
                g.StrokeContains(new Pen(Brushes.Black, this.ActualLineWidth), point);
        }

        /// <summary>
        /// Returns true when the given rectangle overlaps the ellipse inscribed in Rectangle, so
        /// its corners do not count.
        /// </summary>
        public override bool IntersectsWith(Rect rectangle)
        {
            RectangleGeometry r = new RectangleGeometry(rectangle);
            EllipseGeometry e = new EllipseGeometry(Rectangle);
            return (!Geometry.Combine(r, e, GeometryCombineMode.Intersect, null).IsEmpty());
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Sets the base drawing fields directly and draws once; count must be positive before Draw
        /// runs.
        /// </summary>
        public GraphicsGridRectangle(int width, int height, int count, double lineWidth, Color objectColor, double actualScale)
        {
            Width = width;
            Height = height;
            Count = count;
            graphicsLineWidth = lineWidth;
            graphicsObjectColor = objectColor;
            graphicsActualScale = actualScale;
            isOriginal = false;
            isLine = false;
            RefreshDrawing();
        }

        /// <summary>
        /// Width, height and count of 0, with line width 1, black and scale 1.
        /// </summary>
        public GraphicsGridRectangle() : this(0, 0, 0, 1, Colors.Black, 1)
        {
        }

        #endregion
    }
}
