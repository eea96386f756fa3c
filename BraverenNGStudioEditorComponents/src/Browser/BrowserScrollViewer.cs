using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.Browser
{
    internal class BrowserScrollViewer : ScrollViewer
    {
        public BrowserScrollViewer()
        {
            // Handled on the viewer so lasso changes from any descendant adorner can drive edge
            // scrolling.
            AddHandler (SelectionAdornerBase.LassoRectChangedEvent, new RoutedEventHandler (OnLassoRectChanged));
        }

        protected override void OnKeyDown (KeyEventArgs e)
        {
            // Dampen arrow keys.
        }

        protected override void OnMouseLeftButtonDown (MouseButtonEventArgs e)
        {
            // Dampen the left mouse button, otherwise we'll not be able to deal with drags.
        }

        public void ScrollToVerticalOffsetHard (double offset)
        {
            BrowserScrollInfo scrollInfo = ScrollInfo as BrowserScrollInfo;
            if (scrollInfo != null)
            {
                // Returns early so the one-shot flag is not left set while the axis cannot scroll.
                if (!scrollInfo.CanVerticallyScroll)
                {
                    return;
                }

                // Makes the next vertical offset set a hard jump with no easing.
                scrollInfo.NoSoftScrollOnNextAction = true;
            }

            ScrollToVerticalOffset (offset);
        }

        public void ScrollToHorizontalOffsetHard (double offset)
        {
            BrowserScrollInfo scrollInfo = ScrollInfo as BrowserScrollInfo;
            if (scrollInfo != null)
            {
                if (!scrollInfo.CanHorizontallyScroll)
                {
                    return;
                }

                scrollInfo.NoSoftScrollOnNextAction = true;
            }

            ScrollToHorizontalOffset (offset);
        }

        public void OnLassoRectChanged (object sender, RoutedEventArgs e)
        {
            // When we're at the edge of an item and we have a lassoed selection, we want to scroll
            //  continuously, otherwise the lasso won't see updates until we move the mouse.
            SelectionAdorner<FrameworkElement, string> lassoElement = e.OriginalSource as SelectionAdorner<FrameworkElement, string>;
            if (lassoElement != null)
            {
                // The lasso point in viewer coordinates; above 0 or at or below ActualHeight means
                // the pointer is outside, so the view scrolls one line toward it.
                Point srcPoint = lassoElement.TranslatePoint (lassoElement.LassoActivePoint, this);

                if (srcPoint.Y < 0)
                {
                    LineUp ();
                }
                else if (srcPoint.Y >= this.ActualHeight)
                {
                    LineDown ();
                }
            }
        }
    }
}
