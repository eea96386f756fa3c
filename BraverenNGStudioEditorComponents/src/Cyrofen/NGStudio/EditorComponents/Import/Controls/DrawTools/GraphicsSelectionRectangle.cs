using System;
using System.Windows;
using System.Windows.Media;

namespace Cyrofen.NGStudio.EditorComponents.Import.Controls.DrawTools
{
    /// <summary>
    /// Dashed rubber band of the pointer tool. It lives on the canvas only while the mouse is held;
    /// on release the pointer selects the shapes it intersects and removes it.
    /// </summary>
    class GraphicsSelectionRectangle : GraphicsRectangleBase
    {
        public GraphicsSelectionRectangle( double left, double top, double actualScale )
        {
            rectangleLeft = rectangleRight = left;
            rectangleTop = rectangleBottom = top;
            graphicsActualScale = actualScale;
        }

        public override void Draw( DrawingContext drawingContext )
        {
            if (drawingContext == null)
            {
                throw new ArgumentNullException( "drawingContext" );
            }
            Pen pen = new Pen( Brushes.White, ActualLineWidth );
            pen.DashStyle = DashStyles.Dash;
            drawingContext.DrawRectangle( null, pen, Rectangle );
        }
    }
}
