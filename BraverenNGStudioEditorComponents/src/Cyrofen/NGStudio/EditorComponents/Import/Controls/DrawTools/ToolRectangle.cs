using System.Windows;
using System.Windows.Input;

namespace Cyrofen.NGStudio.EditorComponents.Import.Controls.DrawTools
{
    /// <summary>
    /// Draws a rectangle from the press point to the release point.
    /// </summary>
    class ToolRectangle : ToolObject
    {
        public ToolRectangle()
        {
            ToolCursor = Cursors.Cross;
        }

        public override void OnMouseDown( DrawingCanvas drawingCanvas, MouseButtonEventArgs e )
        {
            AddNewObject( drawingCanvas, CreateGraphics( drawingCanvas, e.GetPosition( drawingCanvas ) ) );
        }

        /// <summary>
        /// The new graphic starts one unit wide and high at the press point.
        /// </summary>
        protected virtual GraphicsBase CreateGraphics( DrawingCanvas drawingCanvas, Point point )
        {
            return new GraphicsRectangle( point.X, point.Y, point.X + 1, point.Y + 1,
                drawingCanvas.LineWidth, drawingCanvas.ObjectColor, drawingCanvas.ActualScale );
        }
    }
}
