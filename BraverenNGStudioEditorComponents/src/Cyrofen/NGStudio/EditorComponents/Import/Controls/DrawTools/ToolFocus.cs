using System.Windows.Input;

namespace Cyrofen.NGStudio.EditorComponents.Import.Controls.DrawTools
{
    /// <summary>
    /// Passes the mouse to the camera focus marker, which moves the AF frame or steps the manual
    /// focus of the camera.
    /// </summary>
    class ToolFocus : Tool
    {
        public override void OnMouseDown( DrawingCanvas drawingCanvas, MouseButtonEventArgs e )
        {
            DrawingCanvasModel.CameraFocus.OnMouseDown( drawingCanvas, e );
        }

        public override void OnMouseMove( DrawingCanvas drawingCanvas, MouseEventArgs e )
        {
            DrawingCanvasModel.CameraFocus.OnMouseMove( drawingCanvas, e );
        }

        public override void OnMouseUp( DrawingCanvas drawingCanvas, MouseButtonEventArgs e )
        {
            DrawingCanvasModel.CameraFocus.OnMouseUp( drawingCanvas, e );
        }
    }
}
