using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Cyrofen.NGStudio.EditorComponents.Import.Controls.DrawTools
{
    /// <summary>
    /// Base of every graphic on a DrawingCanvas: a DrawingVisual that renders itself again with
    /// RefreshDrawing. Handles are numbered 1 to HandleCount; MakeHitTest gives -1 for a miss, 0
    /// for the body and the handle number for a handle of a selected graphic.
    /// </summary>
    public abstract class GraphicsBase : DrawingVisual
    {
        private const double HandleSize = 10.0;
        private static readonly Brush HandleBrush = Brushes.White;
        private static readonly Pen HandlePen = new Pen(Brushes.Black, 1);

        protected double graphicsLineWidth = 1.0;
        protected Color graphicsObjectColor = Colors.Black;
        protected double graphicsActualScale = 1.0;
        /// <summary>
        /// True for a shape the user draws with a shape tool. Only these are selected, moved and
        /// resized by the pointer; guides (grid, circles, focus) are placed by the program.
        /// </summary>
        protected bool isOriginal;
        /// <summary>
        /// True for a line: its handles are its two end points and Normalize keeps its direction.
        /// </summary>
        protected bool isLine;
        private bool _selected;
        private bool _isHide;

        /// <summary>
        /// Every set redraws, so a graphic created before its Clip was set is drawn once it is
        /// (de)selected.
        /// </summary>
        public bool IsSelected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                RefreshDrawing();
            }
        }

        public bool IsHide
        {
            get { return _isHide; }
            set
            {
                _isHide = value;
                RefreshDrawing();
            }
        }

        /// <summary>
        /// Display scale of the canvas; line width and handles keep their size on screen.
        /// </summary>
        public double ActualScale
        {
            get { return graphicsActualScale; }
            set
            {
                graphicsActualScale = value;
                RefreshDrawing();
            }
        }

        public Color ObjectColor
        {
            get { return graphicsObjectColor; }
        }

        public double ActualLineWidth
        {
            get { return graphicsActualScale <= 0 ? graphicsLineWidth : graphicsLineWidth / graphicsActualScale; }
        }

        internal bool IsOriginal
        {
            get { return isOriginal; }
        }

        public abstract int HandleCount { get; }

        public abstract Point GetHandle( int handleNumber );

        public abstract Cursor GetHandleCursor( int handleNumber );

        public abstract bool Contains( Point point );

        public abstract bool IntersectsWith( Rect rectangle );

        public abstract void Move( double deltaX, double deltaY );

        public abstract void MoveHandleTo( Point point, int handleNumber );

        /// <summary>
        /// Brings the graphic into its canonical form after a resize.
        /// </summary>
        public abstract void Normalize();

        /// <summary>
        /// Subclasses draw their shape and then call this, which adds the handles of a selected
        /// graphic.
        /// </summary>
        public virtual void Draw( DrawingContext drawingContext )
        {
            if (IsSelected)
            {
                DrawTracker( drawingContext );
            }
        }

        public virtual void DrawTracker( DrawingContext drawingContext )
        {
            for (int i = 1; i <= HandleCount; i++)
            {
                drawingContext.DrawRectangle( HandleBrush, HandlePen, GetHandleRectangle( i ) );
            }
        }

        public virtual int MakeHitTest( Point point )
        {
            if (IsSelected)
            {
                for (int i = 1; i <= HandleCount; i++)
                {
                    if (GetHandleRectangle( i ).Contains( point ))
                    {
                        return i;
                    }
                }
            }
            return Contains( point ) ? 0 : -1;
        }

        /// <summary>
        /// Called when the canvas is resized; isRefresh asks for an immediate redraw.
        /// </summary>
        public virtual void DrawingCanvasSizeChanged( Size canvas, bool isRefresh )
        {
            if (isRefresh)
            {
                RefreshDrawing();
            }
        }

        public void RefreshDrawing()
        {
            using (DrawingContext drawingContext = RenderOpen())
            {
                Draw( drawingContext );
            }
        }

        private Rect GetHandleRectangle( int handleNumber )
        {
            Point point = GetHandle( handleNumber );
            double size = graphicsActualScale <= 0 ? HandleSize : HandleSize / graphicsActualScale;
            return new Rect( point.X - size / 2, point.Y - size / 2, size, size );
        }
    }
}
