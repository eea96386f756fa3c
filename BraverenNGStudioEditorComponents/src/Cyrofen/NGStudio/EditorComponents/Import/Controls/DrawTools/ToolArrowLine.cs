using System.Windows.Input;

namespace Cyrofen.NGStudio.EditorComponents.Import.Controls.DrawTools
{
    /// <summary>
    /// Draws the stop-motion motion guide from the press point to the release point. A canvas has
    /// one guide: a new press replaces the previous arrow. Its segments are one frame long
    /// (the model's grid width for arrows).
    /// </summary>
    class ToolArrowLine : ToolObject
    {
        public ToolArrowLine()
        {
            ToolCursor = Cursors.Cross;
        }

        protected override int DragHandle
        {
            get { return 2; }
        }

        public override void OnMouseDown( DrawingCanvas drawingCanvas, MouseButtonEventArgs e )
        {
            for (int i = drawingCanvas.Count - 1; i >= 0; i--)
            {
                if (drawingCanvas[ i ] is GraphicsArrowLine)
                {
                    drawingCanvas.GraphicsList.RemoveAt( i );
                }
            }
            var position = e.GetPosition( drawingCanvas );
            double pitch = drawingCanvas.Model != null ? drawingCanvas.Model.GetGridWidth( true ) : 0;
            AddNewObject( drawingCanvas, new GraphicsArrowLine( position, position, pitch,
                drawingCanvas.LineWidth, drawingCanvas.ObjectColor, drawingCanvas.ActualScale ) );
        }
    }
}
