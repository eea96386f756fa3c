/*
 * Draws an ellipse inscribed in the bounding rectangle kept by GraphicsRectangleBase, and supplies
 * the hit tests used for selection: whether a point is contained and whether a rectangle
 * intersects the ellipse.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Cyrofen.NGStudio.EditorComponents.Import.Controls.DrawTools
{
    public class GraphicsEllipse : GraphicsRectangleBase
    {
        /// <summary>
        /// 制定范围，线宽，颜色，绘制椭圆
        /// </summary>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="right"></param>
        /// <param name="bottom"></param>
        /// <param name="lineWidth"></param>
        /// <param name="objectColor"></param>
        /// <param name="actualScale"></param>
        public GraphicsEllipse( double left, double top, double right, double bottom, double lineWidth
            , Color objectColor, double actualScale)
        {
            // Stores the bounding edges, line width, colour and scale in the base-class fields
            // exactly as given.
            rectangleLeft = left;
            rectangleTop = top;
            rectangleRight = right;
            rectangleBottom = bottom;
            graphicsLineWidth = lineWidth;
            graphicsObjectColor = objectColor;
            graphicsActualScale = actualScale;

            isOriginal = true;
            isLine = false;
        }

        /// <summary>
        /// By default: a 100 by 100 ellipse at the origin, black, with line width 1 and scale 1.
        /// </summary>
        public GraphicsEllipse()
            : this( 0, 0, 100, 100, 1, Colors.Black, 1 )
        {
        }

        public override void Draw( System.Windows.Media.DrawingContext drawingContext )
        {
            // A hidden ellipse returns before the null check, so a null context throws only when
            // the ellipse is visible.
            if (IsHide)
            {
                return;
            }
            if (drawingContext == null)
            {
                throw new ArgumentNullException( "drawingContext" );
            }
            Rect rect = Rectangle;
            // Centre and radii come from the bounding rectangle: for (10,20)-(110,80), the centre
            // is (60,50) with radii 50 and 30.
            Point center = new Point(( rect.Left + rect.Right ) / 2, ( rect.Top + rect.Bottom ) / 2);
            Double radiusX = ( rect.Right - rect.Left ) / 2;
            Double radiusY = ( rect.Bottom - rect.Top ) / 2;

            // Draws the outline only, with no fill. base.Draw runs afterwards, so its output lies
            // over the ellipse.
            drawingContext.DrawEllipse( null, new Pen( new SolidColorBrush( this.ObjectColor ), ActualLineWidth ), center, radiusX, radiusY );
            base.Draw( drawingContext );
        }

        public override bool Contains( Point point )
        {
            Rect rect;
            // A selected ellipse is hit anywhere in its bounding box. An unselected one is hit
            // only inside the curve or within its stroke, which reaches half the line width beyond
            // the curve.
            if (this.IsSelected == true)
            {
                rect = Rectangle;
                return rect.Contains( point );
            }
            else
            {
                EllipseGeometry ellipse = new EllipseGeometry( Rectangle );
                return ellipse.FillContains( point ) || ellipse.StrokeContains( new Pen( Brushes.Black, ActualLineWidth ), point );
            }
        }

        /// <summary>
        /// 圆与rectangle是否相交
        /// </summary>
        /// <param name="rectangle"></param>
        /// <returns></returns>
        public override bool IntersectsWith( Rect rectangle )
        {
            // Tests the actual overlap of the shapes, not of their bounding boxes: a rectangle
            // touching only a corner of the bounding box, outside the curve, gives false.
            RectangleGeometry rectangleGeometry = new RectangleGeometry( rectangle );
            EllipseGeometry ellipse = new EllipseGeometry( Rectangle );
            PathGeometry newGeometry = Geometry.Combine( rectangleGeometry, ellipse, GeometryCombineMode.Intersect, null );
            return !newGeometry.IsEmpty();
        }
    }
}
