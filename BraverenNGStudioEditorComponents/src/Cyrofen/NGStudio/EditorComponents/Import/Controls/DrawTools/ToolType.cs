/*
 * Lists drawing tools with None at zero and Max last, so Max's value, 7, equals the number of
 * members before it.
 */
using System.Windows;
using System.Windows.Shapes;

namespace Cyrofen.NGStudio.EditorComponents.Import.Controls.DrawTools
{
    public enum ToolType
    {
        None = 0, // no tool selected
        Pointer,
        Rectangle,
        Ellipse,
        ArrowLine,
        ConcentricCircles,
        Focus, // FocusPeaking
        Max
    }
}
