using System.Windows.Input;

namespace Cyrofen.NGStudio.EditorComponents.Import.Controls.DrawTools
{
    /// <summary>
    /// A tool of the DrawingCanvas: receives the canvas's left-button mouse input while it is the
    /// canvas's Tool.
    /// </summary>
    abstract class Tool
    {
        public abstract void OnMouseDown( DrawingCanvas drawingCanvas, MouseButtonEventArgs e );

        public abstract void OnMouseMove( DrawingCanvas drawingCanvas, MouseEventArgs e );

        public abstract void OnMouseUp( DrawingCanvas drawingCanvas, MouseButtonEventArgs e );
    }
}
