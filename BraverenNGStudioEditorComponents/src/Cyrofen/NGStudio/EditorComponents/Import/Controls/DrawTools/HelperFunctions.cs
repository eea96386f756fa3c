/*
 * Shared helpers for the canvas tools: the arrow cursor ToolObject restores on release, and
 * clearing the selection so AddNewObject can make its new graphic the only selected one.
 */
using System.Windows.Input;

namespace Cyrofen.NGStudio.EditorComponents.Import.Controls.DrawTools
{
    /// <summary>
    /// Helpers shared by the tools and graphics of a DrawingCanvas.
    /// </summary>
    static class HelperFunctions
    {
        public static Cursor DefaultCursor
        {
            get { return Cursors.Arrow; }
        }

        public static void UnselectAll( DrawingCanvas drawingCanvas )
        {
            foreach (GraphicsBase graphics in drawingCanvas.GraphicsList)
            {
                // Only graphics that are selected get IsSelected set.
                if (graphics.IsSelected)
                {
                    graphics.IsSelected = false;
                }
            }
        }
    }
}
