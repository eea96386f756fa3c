/*
 * Draws an unfilled rectangle outline in the object's colour; resizing, moving and hit testing all
 * come from GraphicsRectangleBase.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Cyrofen.NGStudio.EditorComponents.Import.Controls.DrawTools
{
    /// <summary>
    /// Rectangle outline drawn with the rectangle tool.
    /// </summary>
    class GraphicsRectangle : GraphicsRectangleBase
    {
        public GraphicsRectangle( double left, double top, double right, double bottom, double lineWidth
            , Color objectColor, double actualScale )
        {
            rectangleLeft = left;
            rectangleTop = top;
            rectangleRight = right;
            rectangleBottom = bottom;
            graphicsLineWidth = lineWidth;
            graphicsObjectColor = objectColor;
            graphicsActualScale = actualScale;

            // With isLine false, Normalize reorders the edges after a resize drag.
            isOriginal = true;
            isLine = false;
        }

        public override void Draw( DrawingContext drawingContext )
        {
            if (IsHide)
            {
                return;
            }
            if (drawingContext == null)
            {
                throw new ArgumentNullException( "drawingContext" );
            }
            // The null brush leaves the inside unfilled, but the inherited Contains still counts a
            // click inside as a hit. The pen width is divided by the scale so the outline keeps
            // its width on screen.
            drawingContext.DrawRectangle( null, new Pen( new SolidColorBrush( ObjectColor ), ActualLineWidth ), Rectangle );
            base.Draw( drawingContext );
        }
    }
}
