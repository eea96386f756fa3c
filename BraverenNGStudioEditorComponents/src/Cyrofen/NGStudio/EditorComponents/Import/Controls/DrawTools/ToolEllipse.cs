using System.Windows;

namespace Cyrofen.NGStudio.EditorComponents.Import.Controls.DrawTools
{
    /// <summary>
    /// Draws an ellipse inside the rectangle from the press point to the release point.
    /// </summary>
    class ToolEllipse : ToolRectangle
    {
        protected override GraphicsBase CreateGraphics( DrawingCanvas drawingCanvas, Point point )
        {
            return new GraphicsEllipse( point.X, point.Y, point.X + 1, point.Y + 1,
                drawingCanvas.LineWidth, drawingCanvas.ObjectColor, drawingCanvas.ActualScale );
        }
    }
}
