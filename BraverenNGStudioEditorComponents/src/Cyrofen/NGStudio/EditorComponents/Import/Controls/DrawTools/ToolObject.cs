using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Cyrofen.NGStudio.EditorComponents.Import.Controls.DrawTools
{
    /// <summary>
    /// Base of the tools that create a graphic: the press adds it, dragging moves its
    /// DragHandle, and the release finishes it. The tool stays active, so the next press draws
    /// the next graphic.
    /// </summary>
    abstract class ToolObject : Tool
    {
        public Cursor ToolCursor { get; protected set; }

        /// <summary>
        /// The handle that follows the mouse while the new graphic is drawn.
        /// </summary>
        protected virtual int DragHandle
        {
            get { return 5; }
        }

        public override void OnMouseMove( DrawingCanvas drawingCanvas, MouseEventArgs e )
        {
            drawingCanvas.Cursor = ToolCursor;
            if (e.LeftButton != MouseButtonState.Pressed || !drawingCanvas.IsMouseCaptured || drawingCanvas.Count == 0)
            {
                return;
            }
            drawingCanvas[ drawingCanvas.Count - 1 ].MoveHandleTo( e.GetPosition( drawingCanvas ), DragHandle );
        }

        public override void OnMouseUp( DrawingCanvas drawingCanvas, MouseButtonEventArgs e )
        {
            if (drawingCanvas.IsMouseCaptured && drawingCanvas.Count > 0)
            {
                GraphicsBase graphics = drawingCanvas[ drawingCanvas.Count - 1 ];
                graphics.Normalize();
                graphics.RefreshDrawing();
            }
            drawingCanvas.Cursor = HelperFunctions.DefaultCursor;
            drawingCanvas.ReleaseMouseCapture();
        }

        /// <summary>
        /// Adds a new graphic as the only selected one, clipped to the canvas, and captures the
        /// mouse for the drag that sizes it.
        /// </summary>
        protected static void AddNewObject( DrawingCanvas drawingCanvas, GraphicsBase graphics )
        {
            HelperFunctions.UnselectAll( drawingCanvas );
            graphics.Clip = new RectangleGeometry( new Rect( 0, 0, drawingCanvas.ActualWidth, drawingCanvas.ActualHeight ) );
            graphics.IsSelected = true;
            drawingCanvas.GraphicsList.Add( graphics );
            drawingCanvas.CaptureMouse();
            drawingCanvas.IsDirty = true;
        }
    }
}
