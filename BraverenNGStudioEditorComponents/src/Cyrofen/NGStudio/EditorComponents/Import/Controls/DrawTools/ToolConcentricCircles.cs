/*
 * Mouse tool that places one GraphicsConcentricCircles per canvas. The first button release adds
 * one at the release point, sized from the model's grid width and the canvas's actual size, and
 * styled from the canvas's line width, color and scale. Later releases move handle 0 of that
 * existing object to the point instead. Presses and moves do nothing.
 */
using System.Windows;
using System.Windows.Input;

namespace Cyrofen.NGStudio.EditorComponents.Import.Controls.DrawTools
{
    class ToolConcentricCircles : ToolObject
    {
        public ToolConcentricCircles()
        {
            ToolCursor = Cursors.Cross;
        }

        public override void OnMouseUp(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
            var position = e.GetPosition(drawingCanvas);
            GraphicsConcentricCircles circles = FindConcentricCircles(drawingCanvas);
            if (circles == null)
            {
                // Cursor and mouse capture are reset only after a new object is created, not after
                // a move.
                AddNewObject(drawingCanvas, new GraphicsConcentricCircles(position.X, position.Y, drawingCanvas.Model.GetGridWidth(false),
                    new Size(drawingCanvas.ActualWidth, drawingCanvas.ActualHeight), drawingCanvas.LineWidth, drawingCanvas.ObjectColor, drawingCanvas.ActualScale));
                drawingCanvas.Cursor = HelperFunctions.DefaultCursor;
                drawingCanvas.ReleaseMouseCapture();
            }
            else
            {
                circles.MoveHandleTo(position, 0);
            }
        }

        public override void OnMouseMove(DrawingCanvas drawingCanvas, MouseEventArgs e)
        {
            
        }

        public override void OnMouseDown(DrawingCanvas drawingCanvas, MouseButtonEventArgs e)
        {
           
        }

        /// <summary>
        /// Returns the first GraphicsConcentricCircles in GraphicsList order, or null when there is
        /// none.
        /// </summary>
        private GraphicsConcentricCircles FindConcentricCircles(DrawingCanvas drawingCanvas)
        {
            GraphicsConcentricCircles tempCircles = null;
            foreach (GraphicsBase lines in drawingCanvas.GraphicsList)
            {
                if (lines is GraphicsConcentricCircles)
                {
                    tempCircles = lines as GraphicsConcentricCircles;
                    break;
                }
            }
            return tempCircles;
        }
    }
}
