/*
 * Scrolls a single content child and animates the scroll instead of jumping. Every IScrollInfo
 * command (line, page, wheel or SetOffset) sets a target offset, clamps it in CoerceScrollData and
 * starts a DispatcherTimer. Each tick moves the live offset one step toward the target and
 * invalidates measure. MeasureOverride measures the first child with unbounded size along the
 * scrolling axes, rescales the offsets to the new extent, updates extent and viewport, and
 * notifies the owning ScrollViewer; ArrangeOverride then shifts the child by the negative offsets.
 * A one-shot flag makes the next offset change apply at once, and the next measure pass clears it.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.Browser
{
    /// <summary>
    /// Children is the XAML content property. Only the first child is measured and arranged as the
    /// scrolled content, yet every child is reported as a logical and visual child.
    /// </summary>
    [System.Windows.Markup.ContentProperty ("Children")]
    internal class BrowserScrollInfo : FrameworkElement, IScrollInfo
    {
        //
        // IScrollInfo route options
        //
        private bool _canHorizontallyScroll;
        private bool _canVerticallyScroll;

        /// <summary>
        /// Live offsets that ArrangeOverride applies; the timer moves them toward the matching
        /// targets.
        /// </summary>
        private double _horizontalOffset;
        /// <summary>
        /// _horizontalOffsetTarget, declared together with _verticalOffset, holds where the
        /// horizontal animation is heading; CoerceScrollData clamps it along with the live offsets.
        /// </summary>
        private double _verticalOffset,
        //
        // IScrollInfo current state
        //
        _horizontalOffsetTarget;

        private double _verticalOffsetTarget;
        /// <summary>
        /// Created on the first soft scroll and then reused; it stops once both axes are within one
        /// unit of their targets.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// Both sizes are written in MeasureOverride; the viewport is the constraint capped at the
        /// extent.
        /// </summary>
        private Size _viewportSize,
        //
        // IScrollInfo state to match desired sizes
        //
        _extentSize;

        private ScrollViewer _scrollOwner;
        /// <summary>
        /// The owning viewer sets this for a hard jump. It stays set until the end of the next
        /// MeasureOverride, so every offset change before that measure pass is applied immediately.
        /// </summary>
        private bool _noSoftScrollOnNextAction;

        // Initial page increment: screen will move by this amount per up/down click. While scrolling, adds more to the increment.
        private const int _initialLineOffset = 32;

        //
        // Scroll timer states
        //
        private int _lineOffset = _initialLineOffset;

        /// <summary>
        /// A 20 ms interval gives about 50 animation steps per second.
        /// </summary>
        private TimeSpan _scrollUpdateInterval = TimeSpan.FromMilliseconds (20.0f);
        /// <summary>
        /// _lineOffset grows by this amount on each tick that follows an offset request, so a held
        /// line button accelerates: after 100 such ticks a line step is 132 instead of 32.
        /// </summary>
        private int _lineOffsetTickIncrement = 1;
        private int _maxLineOffset = 480;
        /// <summary>
        /// Every SetOffset call sets this and every tick clears it, so only ticks that follow a new
        /// request count toward acceleration.
        /// </summary>
        private bool _isActivelyScrolling = false;

        public BrowserScrollInfo()
        {
            // This element is both the visual and the logical parent of the collection, so added
            // children join its trees.
            Children = new UIElementCollection (this, this);
        }

        //
        // Properties
        //
        public static readonly DependencyProperty ChildrenProperty = DependencyProperty.Register (
            "Children", typeof (UIElementCollection), typeof (BrowserScrollInfo),
            new FrameworkPropertyMetadata (null, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        public UIElementCollection Children
        {
            get
            {
                return (UIElementCollection) GetValue (ChildrenProperty);
            }
            set
            {
                SetValue (ChildrenProperty, value);
            }
        }

        /// <summary>
        /// Write-only; SetHorizontalOffset and SetVerticalOffset read it to choose between
        /// animating and jumping.
        /// </summary>
        internal bool NoSoftScrollOnNextAction
        {
            set { _noSoftScrollOnNextAction = value; }
        }

        //
        // Properties satisfying IScrollInfo interface
        //

        public bool CanHorizontallyScroll
        {
            get { return _canHorizontallyScroll; }
            set
            {
                _canHorizontallyScroll = value;
                // Remeasure so the child is measured with or without infinite space on this axis.
                InvalidateMeasure ();
            }
        }

        public bool CanVerticallyScroll
        {
            get { return _canVerticallyScroll; }
            set
            {
                _canVerticallyScroll = value;
                InvalidateMeasure ();
            }
        }

        public double ExtentHeight
        {
            get { return _extentSize.Height; }
        }

        public double ExtentWidth
        {
            get { return _extentSize.Width; }
        }

        public double HorizontalOffset
        {
            get { return _horizontalOffset; }
        }

        /// <summary>
        /// Line commands use the current, accelerating _lineOffset, which starts at 32 units, and
        /// step from the live offset rather than from the pending target.
        /// </summary>
        public void LineDown ()
        {
            SetVerticalOffset (_verticalOffset + _lineOffset);
        }

        public void LineLeft ()
        {
            SetHorizontalOffset (_horizontalOffset - _lineOffset);
        }

        public void LineRight ()
        {
            SetHorizontalOffset (_horizontalOffset + _lineOffset);
        }

        public void LineUp ()
        {
            SetVerticalOffset (_verticalOffset - _lineOffset);
        }

        //
        // IScrollInfo generated methods using desired viewport offsets
        //
        public Rect MakeVisible (Visual visual, Rect rectangle)
        {
            return Rect.Empty;
        }

        public void MouseWheelUp ()
        {
            // Wheel steps move half a viewport: with a 600-high viewport, one notch moves the
            // target by 300.
            SetVerticalOffset (_verticalOffset - 0.5f * _viewportSize.Height);
        }

        public void MouseWheelDown ()
        {
            SetVerticalOffset (_verticalOffset + 0.5f * _viewportSize.Height);
        }

        public void MouseWheelLeft ()
        {
            SetHorizontalOffset (_horizontalOffset - 0.5f * _viewportSize.Width);
        }

        public void MouseWheelRight ()
        {
            SetHorizontalOffset (_horizontalOffset + 0.5f * _viewportSize.Width);
        }

        public void PageDown ()
        {
            // Page commands move by one whole viewport along the axis.
            SetVerticalOffset (_verticalOffset + _viewportSize.Height);
        }

        public void PageLeft ()
        {
            SetHorizontalOffset (_horizontalOffset - _viewportSize.Width);
        }

        public void PageRight ()
        {
            SetHorizontalOffset (_horizontalOffset + _viewportSize.Width);
        }

        public void PageUp ()
        {
            SetVerticalOffset (_verticalOffset - _viewportSize.Height);
        }

        public ScrollViewer ScrollOwner
        {
            get { return _scrollOwner; }
            set { _scrollOwner = value; }
        }

        public void SetHorizontalOffset (double offset)
        {
            // Marks a new request so that the next tick grows the line step.
            _isActivelyScrolling = true;

            if (!_noSoftScrollOnNextAction)
            {
                // Soft path: only the target changes, and the timer walks the live offset toward
                // it.
                _horizontalOffsetTarget = offset;
                // Clamps the new target, and the live offsets, into 0 through extent minus
                // viewport before the animation starts.
                CoerceScrollData ();
                StartScrollTimer ();
            }
            else
            {
                // A hard jump applies the offset at once with no animation, and moves the target
                // with it.
                _horizontalOffset = offset;
                _horizontalOffsetTarget = offset;
                CoerceScrollData ();
                // No timer runs on this path, so a remeasure is requested directly to redraw at
                // the new offset.
                InvalidateMeasure();
            }
        }

        public void SetVerticalOffset (double offset)
        {
            _isActivelyScrolling = true;

            if (!_noSoftScrollOnNextAction)
            {
                _verticalOffsetTarget = offset;
                CoerceScrollData ();
                StartScrollTimer ();
            }
            else
            {
                _verticalOffset = offset;
                _verticalOffsetTarget = offset;
                CoerceScrollData ();
                InvalidateMeasure ();
            }
        }

        public double VerticalOffset
        {
            get { return _verticalOffset; }
        }

        public double ViewportHeight
        {
            get { return _viewportSize.Height; }
        }

        public double ViewportWidth
        {
            get { return _viewportSize.Width; }
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                // Falls back to an empty enumerator when Children has been set to null.
                if (Children != null)
                {
                    return Children.GetEnumerator ();
                }
                else
                {
                    return new ArrayList ().GetEnumerator ();
                }
            }
        }

        protected override Visual GetVisualChild (int index)
        {
            if (Children == null)
            {
                // With no collection there are no visual children, which matches
                // VisualChildrenCount returning zero.
                throw new ArgumentOutOfRangeException ("index");
            }

            return Children[index];
        }

        protected override int VisualChildrenCount
        {
            get
            {
                if (Children != null)
                {
                    return Children.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        protected override Size MeasureOverride (Size constraint)
        {
            var availableSize = new Size (constraint.Width, constraint.Height);

            // For each dimension that scrolls, give infinite space
            if (_canHorizontallyScroll)
            {
                availableSize.Width = double.PositiveInfinity;
            }

            if (_canVerticallyScroll)
            {
                availableSize.Height = double.PositiveInfinity;
            }

            // Only the first child is measured; ContentElement casts it to FrameworkElement.
            ContentElement.Measure (availableSize);

            // Compute the new size of the content.
            double newWidth = ContentElement.DesiredSize.Width;
            double newHeight = ContentElement.DesiredSize.Height;

            // If that dimension doesn't scroll, use the smallest of the available and desired dimensions
            if (!_canHorizontallyScroll && constraint.Width < newWidth)
            {
                newWidth = constraint.Width;
            }

            if (!_canVerticallyScroll && constraint.Height < newHeight)
            {
                newHeight = constraint.Height;
            }

            // Before the extent is overwritten, this keeps the viewport centre at the same
            // fraction of the content when the content size changes. Example: offset 100, viewport
            // 200, old extent 1000 and new width 2000 give (100 + 100) / 1000 * 2000 - 100 = 300,
            // so the centre stays at 20%. It is skipped while the offset is 0 or there is no
            // previous extent.
            if (_extentSize.Width > 0 && _canHorizontallyScroll && _horizontalOffset > 0)
            {
                _horizontalOffset = (_horizontalOffset + 0.5f * _viewportSize.Width) / _extentSize.Width * newWidth - 0.5f * _viewportSize.Width;
                _horizontalOffset = Math.Max (0.0f, _horizontalOffset);

                // The pending target is rescaled the same way, so an animation in progress keeps
                // heading to the same spot in the content.
                if (_horizontalOffsetTarget > 0)
                {
                    _horizontalOffsetTarget = (_horizontalOffsetTarget + 0.5f * _viewportSize.Width) / _extentSize.Width * newWidth - 0.5f * _viewportSize.Width;
                    _horizontalOffsetTarget = Math.Max (0.0f, _horizontalOffsetTarget);
                }
            }

            if (_extentSize.Height > 0 && _canVerticallyScroll && _verticalOffset > 0)
            {
                _verticalOffset = (_verticalOffset + 0.5f * _viewportSize.Height) / _extentSize.Height * newHeight - 0.5f * _viewportSize.Height;
                _verticalOffset = Math.Max (0.0f, _verticalOffset);

                if (_verticalOffsetTarget > 0)
                {
                    _verticalOffsetTarget = (_verticalOffsetTarget + 0.5f * _viewportSize.Height) / _extentSize.Height * newHeight - 0.5f * _viewportSize.Height;
                    _verticalOffsetTarget = Math.Max (0.0f, _verticalOffsetTarget);
                }
            }

            _extentSize.Width = newWidth;
            _extentSize.Height = newHeight;

            // The viewport never exceeds the extent, so for smaller content the returned size
            // shrinks to fit.
            _viewportSize.Width = Math.Min (constraint.Width, _extentSize.Width);
            _viewportSize.Height = Math.Min (constraint.Height, _extentSize.Height);

            // Caps the live offsets to the new scrollable range; targets are clamped at the next
            // CoerceScrollData call.
            _verticalOffset = Math.Min (_verticalOffset, _extentSize.Height - _viewportSize.Height);
            _horizontalOffset = Math.Min (_horizontalOffset, _extentSize.Width - _viewportSize.Width);

            // Let the scrollviewer know I've changed state.
            if (ScrollOwner != null)
            {
                // The ScrollViewer rereads extent, viewport and offsets to update its scroll bars.
                ScrollOwner.InvalidateScrollInfo ();
            }

            // A hard jump lasts only until this measure pass, and later offset changes animate
            // again.
            _noSoftScrollOnNextAction = false;

            // Returning the viewport means this element never asks for more than the constraint.
            return _viewportSize;
        }

        protected override Size ArrangeOverride (Size arrangeSize)
        {
            Rect finalRect = new Rect (arrangeSize);

            // The child is placed at the negative offsets and grown by them, so the visible window
            // starts at the offset while the child's far edge still reaches the arranged size.
            finalRect.X = -_horizontalOffset;
            finalRect.Y = -_verticalOffset;
            finalRect.Width += _horizontalOffset;
            finalRect.Height += _verticalOffset;

            ContentElement.Arrange (finalRect);

            return arrangeSize;
        }

        private void StartScrollTimer ()
        {
            if ((_timer == null))
            {
                // The tick handler is attached only once, when the timer is first created.
                _timer = new DispatcherTimer ();
                _timer.Tick += OnTimerTick;
                _timer.Interval = _scrollUpdateInterval;
            }

            // During an animation, repeated requests only change the target and leave the running
            // timer as it is.
            if (!_timer.IsEnabled)
            {
                _timer.Start ();
            }
        }

        private void OnTimerTick (object sender, EventArgs e)
        {
            // Remaining distance from the live offset to the target on each axis.
            double horizregDelta = _horizontalOffsetTarget - _horizontalOffset,
            vertregDelta = _verticalOffsetTarget - _verticalOffset;

            bool renderNeeded = false;

            // A distance under one unit counts as arrived, which ends the animation instead of
            // chasing fractions.
            if (Math.Abs (vertregDelta) >= 1.0f)
            {
                // MapScrollOffset turns the remaining distance into this tick's step.
                _verticalOffset += MapScrollOffset (vertregDelta);
                renderNeeded = true;
            }

            if (Math.Abs (horizregDelta) >= 1.0f)
            {
                _horizontalOffset += MapScrollOffset (horizregDelta);
                renderNeeded = true;
            }

            if (renderNeeded)
            {
                // The line step grows only when a request came in since the last tick.
                if (_isActivelyScrolling)
                {
                    _lineOffset += _lineOffsetTickIncrement;
                    _lineOffset = Math.Min (_maxLineOffset, _lineOffset);
                }

                InvalidateMeasure ();
            }
            else
            {
                // Both axes have arrived, so ticking stops and the line step resets to 32 for the
                // next press.
                _timer.Stop ();
                _lineOffset = _initialLineOffset;
            }

            _isActivelyScrolling = false;
        }

        /// <summary>
        /// Gives the step for one tick from the remaining distance. Beyond 100 the step is a
        /// quarter of the distance (200 gives 50). Between 1 and 100 it follows an exponential
        /// curve: a distance of 30 gives 3 * e - 2, about 6.15. Under 1 the whole distance is
        /// taken.
        /// </summary>
        private double MapScrollOffset (double offset)
        {
            double scrollDist = Math.Abs (offset),
            scrollSign = Math.Sign (offset);

            if (scrollDist > 100.0)
            {
                return offset / 4;
            }
            else if (scrollDist < 1.0)
            {
                return offset;
            }

            return scrollSign * 3.0 * Math.Exp (scrollDist / 30.0f) - 2;
        }

        private double MapScrollOffsetQuadratic (double offset)
        {
            double scrollDist = Math.Abs (offset),
            scrollSign = Math.Sign (offset);

            if (scrollDist < 2 || scrollDist > 2000)
            {
                return offset;
            }

            return scrollSign * (1.0 / 2002.0 * (scrollDist * scrollDist - 4) + 2);
        }

        /// <summary>
        /// Clamps the viewport to non-negative sizes and every offset and target into 0 through
        /// extent minus viewport; when the viewport is not smaller than the extent, that range
        /// collapses to 0.
        /// </summary>
        private void CoerceScrollData ()
        {
            _viewportSize.Width = Math.Max (0.0, _viewportSize.Width);
            _viewportSize.Height = Math.Max (0.0, _viewportSize.Height);

            _horizontalOffset = Math.Max (0, Math.Min (_extentSize.Width - _viewportSize.Width, _horizontalOffset));
            _verticalOffset = Math.Max (0, Math.Min (_extentSize.Height - _viewportSize.Height, _verticalOffset));

            _horizontalOffsetTarget = Math.Max (0, Math.Min (_extentSize.Width - _viewportSize.Width, _horizontalOffsetTarget));
            _verticalOffsetTarget = Math.Max (0, Math.Min (_extentSize.Height - _viewportSize.Height, _verticalOffsetTarget));
        }

        private FrameworkElement ContentElement
        {
            // MeasureOverride and ArrangeOverride need at least one child, since indexing an empty
            // collection throws.
            get { return Children[0] as FrameworkElement; }
        }
    }
}
