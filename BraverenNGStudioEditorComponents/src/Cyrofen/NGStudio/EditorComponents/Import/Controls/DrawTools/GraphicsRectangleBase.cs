/*
 * Keeps a graphic's bounds as four separate edges that moves and handle drags change directly, and
 * that may cross during a drag. Rectangle turns them into a normalized Rect for drawing and hit
 * testing. GetHandle maps the eight handle numbers onto the corners and edge midpoints.
 * MoveHandleTo passes drags to OrdinaryZoom, which subclasses may replace, and Normalize reorders
 * the edges after a resize.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Cyrofen.NGStudio.EditorComponents.Import.Controls.DrawTools
{
    /// <summary>
    /// Graphic held by a bounding rectangle. Handles 1-8 run clockwise from the top left corner:
    /// 1 top left, 2 top, 3 top right, 4 right, 5 bottom right, 6 bottom, 7 bottom left, 8 left.
    /// </summary>
    public abstract class GraphicsRectangleBase : GraphicsBase
    {
        /// <summary>
        /// The edges hold whatever was last set and are not kept in order: after a drag, left may
        /// exceed right until Normalize runs.
        /// </summary>
        protected double rectangleLeft;
        protected double rectangleTop;
        protected double rectangleRight;
        protected double rectangleBottom;

        /// <summary>
        /// The bounding rectangle, normalized even while a drag has left right &lt; left.
        /// </summary>
        public Rect Rectangle
        {
            get
            {
                // A Rect built from two points takes the smaller coordinates as its corner: left
                // 50 and right 10 give X 10 and Width 40.
                return new Rect( new Point( rectangleLeft, rectangleTop ), new Point( rectangleRight, rectangleBottom ) );
            }
        }

        public override int HandleCount
        {
            get { return 8; }
        }

        public override Point GetHandle( int handleNumber )
        {
            double xCenter = ( rectangleRight + rectangleLeft ) / 2;
            double yCenter = ( rectangleBottom + rectangleTop ) / 2;
            switch (handleNumber)
            {
                case 1: return new Point( rectangleLeft, rectangleTop );
                case 2: return new Point( xCenter, rectangleTop );
                case 3: return new Point( rectangleRight, rectangleTop );
                case 4: return new Point( rectangleRight, yCenter );
                case 5: return new Point( rectangleRight, rectangleBottom );
                case 6: return new Point( xCenter, rectangleBottom );
                case 7: return new Point( rectangleLeft, rectangleBottom );
                case 8: return new Point( rectangleLeft, yCenter );
                // Numbers outside 1-8 fall back to the top left corner instead of throwing.
                default: return new Point( rectangleLeft, rectangleTop );
            }
        }

        public override Cursor GetHandleCursor( int handleNumber )
        {
            // Opposite handles share a cursor: corners 1 and 5 resize along one diagonal, and 3
            // and 7 along the other.
            switch (handleNumber)
            {
                case 1:
                case 5:
                    return Cursors.SizeNWSE;
                case 2:
                case 6:
                    return Cursors.SizeNS;
                case 3:
                case 7:
                    return Cursors.SizeNESW;
                case 4:
                case 8:
                    return Cursors.SizeWE;
                default:
                    return HelperFunctions.DefaultCursor;
            }
        }

        public override bool Contains( Point point )
        {
            return Rectangle.Contains( point );
        }

        public override bool IntersectsWith( Rect rectangle )
        {
            return Rectangle.IntersectsWith( rectangle );
        }

        public override void Move( double deltaX, double deltaY )
        {
            // All four edges shift by the same delta, so the size and the order of the edges stay
            // the same.
            rectangleLeft += deltaX;
            rectangleRight += deltaX;
            rectangleTop += deltaY;
            rectangleBottom += deltaY;
            RefreshDrawing();
        }

        public override void MoveHandleTo( Point point, int handleNumber )
        {
            OrdinaryZoom( point, handleNumber );
        }

        /// <summary>
        /// Moves the edges that the handle belongs to onto point; a corner moves two edges.
        /// </summary>
        protected virtual void OrdinaryZoom( Point point, int handleNumber )
        {
            // Example: with left 10 and right 50, dragging handle 4 to x 0 sets right to 0;
            // Rectangle then spans 0 to 10 until Normalize swaps the edges.
            if (handleNumber == 1 || handleNumber == 7 || handleNumber == 8)
            {
                rectangleLeft = point.X;
            }
            if (handleNumber == 3 || handleNumber == 4 || handleNumber == 5)
            {
                rectangleRight = point.X;
            }
            if (handleNumber == 1 || handleNumber == 2 || handleNumber == 3)
            {
                rectangleTop = point.Y;
            }
            if (handleNumber == 5 || handleNumber == 6 || handleNumber == 7)
            {
                rectangleBottom = point.Y;
            }
            RefreshDrawing();
        }

        /// <summary>
        /// Swaps the edges so that left &lt;= right and top &lt;= bottom. A line keeps its start and
        /// end as drawn.
        /// </summary>
        public override void Normalize()
        {
            if (isLine)
            {
                return;
            }
            // left and top are computed before right and bottom are overwritten, because the Max
            // calls still need the old left and top. No redraw follows, since the normalized edges
            // give the same Rect and the same handle positions, only renumbered.
            double left = Math.Min( rectangleLeft, rectangleRight );
            double top = Math.Min( rectangleTop, rectangleBottom );
            rectangleRight = Math.Max( rectangleLeft, rectangleRight );
            rectangleBottom = Math.Max( rectangleTop, rectangleBottom );
            rectangleLeft = left;
            rectangleTop = top;
        }
    }
}
