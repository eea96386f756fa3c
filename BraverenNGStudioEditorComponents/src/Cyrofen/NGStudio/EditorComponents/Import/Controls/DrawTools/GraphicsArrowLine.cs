/*
 * Draws a straight arrow guide on the drawing canvas and lets the user drag either end point. The
 * start and end points are stored in the inherited rectangle edges, and isLine is set so that
 * Normalize keeps them in the order they were drawn. Changing Pitch, HighLightedIndex or an end
 * point redraws through RefreshDrawing, which calls Draw. Draw reads SegmentCount again from the
 * current points each time, so the segments always match the current length.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Cyrofen.NGStudio.EditorComponents.Import.Controls.DrawTools
{
    /// <summary>
    /// Motion guide for stop motion: an arrow from the start point (left, top) to the end point
    /// (right, bottom), cut into segments Pitch long, one segment per frame. The segment at
    /// HighLightedIndex is drawn strong, so it shows where the object goes in the next frame;
    /// past the last segment the highlight starts again at the first.
    /// </summary>
    class GraphicsArrowLine : GraphicsRectangleBase
    {
        private const double ArrowHeadLength = 12.0;
        private double _pitch;
        private int _highLightedIndex;

        /// <summary>
        /// isOriginal makes the arrow a user shape that the pointer can select and move; isLine
        /// stops Normalize from swapping start and end, which would reverse the arrow.
        /// </summary>
        public GraphicsArrowLine( Point start, Point end, double pitch, double lineWidth, Color objectColor, double actualScale )
        {
            rectangleLeft = start.X;
            rectangleTop = start.Y;
            rectangleRight = end.X;
            rectangleBottom = end.Y;
            _pitch = pitch;
            graphicsLineWidth = lineWidth;
            graphicsObjectColor = objectColor;
            graphicsActualScale = actualScale;

            isOriginal = true;
            isLine = true;
        }

        public Point Start
        {
            get { return new Point( rectangleLeft, rectangleTop ); }
        }

        public Point End
        {
            get { return new Point( rectangleRight, rectangleBottom ); }
        }

        /// <summary>
        /// Length of one frame's segment; 0 or less draws the arrow without segments.
        /// </summary>
        public double Pitch
        {
            get { return _pitch; }
            set
            {
                _pitch = value;
                RefreshDrawing();
            }
        }

        public int HighLightedIndex
        {
            get { return _highLightedIndex; }
            set
            {
                _highLightedIndex = value;
                RefreshDrawing();
            }
        }

        /// <summary>
        /// Number of segments: the length divided by Pitch, rounded up, or 0 without a pitch.
        /// </summary>
        public int SegmentCount
        {
            get
            {
                double length = ( End - Start ).Length;
                return ( Pitch <= 0 || length == 0 ) ? 0 : (int)Math.Ceiling( length / Pitch );
            }
        }

        public override int HandleCount
        {
            get { return 2; }
        }

        public override Point GetHandle( int handleNumber )
        {
            // Handle 2 is the end point and every other number, 1 included, gives the start, so
            // the base hit test over handles 1 and 2 finds both ends.
            return handleNumber == 2 ? End : Start;
        }

        public override Cursor GetHandleCursor( int handleNumber )
        {
            return Cursors.SizeAll;
        }

        protected override void OrdinaryZoom( Point point, int handleNumber )
        {
            // Overrides the base edge logic that MoveHandleTo calls: only the dragged end point
            // moves, and the edges are left unordered because the arrow never normalizes.
            if (handleNumber == 2)
            {
                rectangleRight = point.X;
                rectangleBottom = point.Y;
            }
            else
            {
                rectangleLeft = point.X;
                rectangleTop = point.Y;
            }
            RefreshDrawing();
        }

        public override void Draw( DrawingContext drawingContext )
        {
            // Returning here still replaces the content that RenderOpen opened, so a hidden arrow,
            // or one with no Clip yet, shows nothing rather than an old drawing.
            if (IsHide || Clip == null)
            {
                return;
            }
            if (drawingContext == null)
            {
                throw new ArgumentNullException( "drawingContext" );
            }
            Vector line = End - Start;
            // A zero-length line has no direction, and dividing by its length below would give NaN
            // coordinates.
            if (line.Length == 0)
            {
                return;
            }
            // The line, ticks and arrow head use a translucent pen; the current segment uses an
            // opaque pen three times as wide so it stands out over the line.
            Pen pen = new Pen( new SolidColorBrush( Color.FromArgb( 120, 0xB9, 0xFF, 0xFF ) ), ActualLineWidth );
            Pen highLightPen = new Pen( new SolidColorBrush( Color.FromArgb( 255, 0, 0xFF, 0xFF ) ), ActualLineWidth * 3 );
            drawingContext.DrawLine( pen, Start, End );

            int count = SegmentCount;
            Vector direction = line / line.Length;
            if (count > 0)
            {
                // The index wraps around: with 4 segments, HighLightedIndex 5 highlights segment
                // 1, which runs from Pitch to 2 * Pitch along the line.
                int index = HighLightedIndex % count;
                Point segmentStart = Start + direction * ( Pitch * index );
                // The last segment stops at End because it may be shorter than Pitch, 10 instead
                // of 30 in the SegmentCount example.
                Point segmentEnd = index == count - 1 ? End : segmentStart + direction * Pitch;
                drawingContext.DrawLine( highLightPen, segmentStart, segmentEnd );
                // A tick marks the start of every segment.
                Vector normal = new Vector( -direction.Y, direction.X ) * ArrowHeadLength / 3;
                // There is no tick at i = 0, which is the start itself; each tick is a cross line
                // reaching ArrowHeadLength / 3 = 4 units to each side of the line.
                for (int i = 1; i < count; i++)
                {
                    Point tick = Start + direction * ( Pitch * i );
                    drawingContext.DrawLine( pen, tick - normal, tick + normal );
                }
            }

            // Arrow head at the end point.
            Matrix rotate = new Matrix();
            // Rotating the unit direction by 150 degrees points it back toward the start, 30
            // degrees off the line on one side; the second Rotate(60) adds to the same matrix for
            // 210 degrees, the mirror side.
            rotate.Rotate( 150 );
            Vector side = rotate.Transform( direction ) * ArrowHeadLength;
            drawingContext.DrawLine( pen, End, End + side );
            rotate.Rotate( 60 );
            side = rotate.Transform( direction ) * ArrowHeadLength;
            drawingContext.DrawLine( pen, End, End + side );

            base.Draw( drawingContext );
        }

        public override bool Contains( Point point )
        {
            LineGeometry geometry = new LineGeometry( Start, End );
            // The hit-test pen is at least 6 wide so a thin arrow can still be clicked.
            return geometry.StrokeContains( new Pen( Brushes.Black, Math.Max( ActualLineWidth, 6 ) ), point );
        }

        public override bool IntersectsWith( Rect rectangle )
        {
            RectangleGeometry rectangleGeometry = new RectangleGeometry( rectangle );
            // The line is widened into an area at least 1 wide, because a bare line geometry has
            // no area to intersect with the rectangle.
            PathGeometry line = new LineGeometry( Start, End ).GetWidenedPathGeometry( new Pen( Brushes.Black, Math.Max( ActualLineWidth, 1 ) ) );
            return !Geometry.Combine( rectangleGeometry, line, GeometryCombineMode.Intersect, null ).IsEmpty();
        }
    }
}
