/*
 * Runs one press, drag and release of the pointer as a small state machine. OnMouseDown hit tests
 * from the topmost graphic down and picks a mode: resize on a handle of a selected original
 * graphic, move on the body of an original graphic, or else group selection with a rubber band
 * appended to the list. OnMouseMove applies the drag for that mode, using the offset from
 * _lastPoint, or only updates the hover cursor when no drag is under way. OnMouseUp finishes the
 * mode and resets it; the fields carry the mode, the resized graphic, its handle and the last
 * point between these calls.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Cyrofen.NGStudio.EditorComponents.Import.Controls.DrawTools
{
    /// <summary>
    /// Selects, moves and resizes the shapes the user has drawn. A press on a handle of a
    /// selected shape resizes it, a press on a shape moves the selection, and a press on empty
    /// canvas drags a rubber band that selects every shape it touches. Guides are left alone.
    /// </summary>
    class ToolPointer : Tool
    {
        private enum SelectionMode
        {
            None,
            Move,
            Size,
            GroupSelection
        }

        /// <summary>
        /// Mode of the gesture under way; None between gestures.
        /// </summary>
        private SelectionMode _selectMode = SelectionMode.None;
        private GraphicsBase _resizedObject;
        private int _resizedHandle;
        private Point _lastPoint;

        public override void OnMouseDown( DrawingCanvas drawingCanvas, MouseButtonEventArgs e )
        {
            Point point = e.GetPosition( drawingCanvas );
            _selectMode = SelectionMode.None;

            // Topmost first: handles of the selected shapes win over bodies.
            for (int i = drawingCanvas.Count - 1; i >= 0 && _selectMode == SelectionMode.None; i--)
            {
                GraphicsBase graphics = drawingCanvas[ i ];
                // Results above 0 are taken as handles and 0 as the body, while -1 marks a skipped
                // graphic. Only selected original graphics offer their handles.
                int handle = graphics.IsOriginal && graphics.IsSelected ? graphics.MakeHitTest( point ) : -1;
                if (handle > 0)
                {
                    _selectMode = SelectionMode.Size;
                    _resizedObject = graphics;
                    _resizedHandle = handle;
                }
            }
            // Both loop conditions stop at the first hit, so the topmost graphic wins.
            for (int i = drawingCanvas.Count - 1; i >= 0 && _selectMode == SelectionMode.None; i--)
            {
                GraphicsBase graphics = drawingCanvas[ i ];
                if (graphics.IsOriginal && graphics.MakeHitTest( point ) == 0)
                {
                    // A press on an already selected graphic keeps the whole selection, so the
                    // graphics move together. A press on an unselected graphic makes it the only
                    // selection.
                    if (!graphics.IsSelected)
                    {
                        HelperFunctions.UnselectAll( drawingCanvas );
                        graphics.IsSelected = true;
                    }
                    _selectMode = SelectionMode.Move;
                    drawingCanvas.Cursor = Cursors.SizeAll;
                }
            }
            if (_selectMode == SelectionMode.None)
            {
                HelperFunctions.UnselectAll( drawingCanvas );
                // The band is appended last, so OnMouseMove and OnMouseUp find it at the end of
                // the list.
                drawingCanvas.GraphicsList.Add( new GraphicsSelectionRectangle( point.X, point.Y, drawingCanvas.ActualScale ) );
                _selectMode = SelectionMode.GroupSelection;
            }

            // Drag offsets are measured from this point.
            _lastPoint = point;
            drawingCanvas.CaptureMouse();
        }

        public override void OnMouseMove( DrawingCanvas drawingCanvas, MouseEventArgs e )
        {
            Point point = e.GetPosition( drawingCanvas );
            // Without a captured left-button drag, only the hover cursor changes.
            if (!drawingCanvas.IsMouseCaptured || e.LeftButton != MouseButtonState.Pressed)
            {
                drawingCanvas.Cursor = GetCursor( drawingCanvas, point );
                return;
            }

            switch (_selectMode)
            {
                case SelectionMode.Move:
                    // ToList iterates a snapshot of the selection while each graphic moves.
                    foreach (GraphicsBase graphics in drawingCanvas.Selection.ToList())
                    {
                        // Each event moves by the offset since the previous event, because
                        // _lastPoint is updated after the switch. For example, going from (10,10)
                        // to (13,8) moves each graphic by (3,-2).
                        graphics.Move( point.X - _lastPoint.X, point.Y - _lastPoint.Y );
                    }
                    drawingCanvas.IsDirty = true;
                    break;
                case SelectionMode.Size:
                    _resizedObject.MoveHandleTo( point, _resizedHandle );
                    drawingCanvas.IsDirty = true;
                    break;
                case SelectionMode.GroupSelection:
                    // Handle 5, the default DragHandle of ToolObject, makes the band's corner
                    // follow the pointer.
                    drawingCanvas[ drawingCanvas.Count - 1 ].MoveHandleTo( point, 5 );
                    break;
            }
            _lastPoint = point;
        }

        public override void OnMouseUp( DrawingCanvas drawingCanvas, MouseButtonEventArgs e )
        {
            // A release without capture only resets the mode.
            if (!drawingCanvas.IsMouseCaptured)
            {
                _selectMode = SelectionMode.None;
                return;
            }

            if (_selectMode == SelectionMode.Size)
            {
                // The resized graphic is normalized and redrawn, as ToolObject does for a new
                // graphic.
                _resizedObject.Normalize();
                _resizedObject.RefreshDrawing();
                _resizedObject = null;
            }
            else if (_selectMode == SelectionMode.GroupSelection)
            {
                GraphicsSelectionRectangle rubberBand = drawingCanvas[ drawingCanvas.Count - 1 ] as GraphicsSelectionRectangle;
                // The as check skips the selection step when the last graphic is not a rubber
                // band.
                if (rubberBand != null)
                {
                    // The band is removed before the loop, so it is not among the graphics tested.
                    drawingCanvas.GraphicsList.RemoveAt( drawingCanvas.Count - 1 );
                    foreach (GraphicsBase graphics in drawingCanvas.GraphicsList)
                    {
                        if (graphics.IsOriginal && graphics.IntersectsWith( rubberBand.Rectangle ))
                        {
                            // Graphics are only added to the selection here, since OnMouseDown has
                            // already cleared it.
                            graphics.IsSelected = true;
                        }
                    }
                }
            }

            _selectMode = SelectionMode.None;
            drawingCanvas.ReleaseMouseCapture();
            drawingCanvas.Cursor = HelperFunctions.DefaultCursor;
        }

        /// <summary>
        /// Uses the same top-down order as OnMouseDown, but offers handle cursors for original
        /// graphics whether selected or not.
        /// </summary>
        private static Cursor GetCursor( DrawingCanvas drawingCanvas, Point point )
        {
            for (int i = drawingCanvas.Count - 1; i >= 0; i--)
            {
                GraphicsBase graphics = drawingCanvas[ i ];
                int handle = graphics.IsOriginal ? graphics.MakeHitTest( point ) : -1;
                if (handle > 0)
                {
                    return graphics.GetHandleCursor( handle );
                }
                if (handle == 0)
                {
                    return Cursors.SizeAll;
                }
            }
            return HelperFunctions.DefaultCursor;
        }
    }
}
