/*
 * A templated control with three content slots: TopFrame, ToolsFrame and BottomFrame. Each slot
 * has its own z-index, and there is also a collection of InjectedFrame area/frame pairs. Every
 * slot's change callback removes the old value from the control's logical tree and adds the new
 * one. LogicalChildren then enumerates the slots followed by the injected frames. Logical-tree
 * walks, such as the name lookup in InjectedFrameSearcher, therefore pass through this control
 * into its content. Where the slots are drawn, and how the z-index values and ContentMargin are
 * applied, is left to the template.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Import.Device.BaseControls
{
    public class PreviewFrameControl : Control
    {
        public PreviewFrameControl()
        {
            // The collection is created here because LogicalChildren enumerates it
            // unconditionally. Items added to it are not passed to AddLogicalChild; they are only
            // yielded by LogicalChildren.
            InjectedFrames = new ObservableCollection<BaseControls.InjectedFrame>();
        }

        #region ActiveThickness

        public static readonly DependencyProperty ContentMarginProperty =
            DependencyProperty.Register("ContentMargin", typeof(Thickness), typeof(PreviewFrameControl),
                                         new UIPropertyMetadata(new Thickness(2)));

        public Thickness ContentMargin
        {
            get { return (Thickness)GetValue(ContentMarginProperty); }
            set { SetValue(ContentMarginProperty, value); }
        }

        #endregion

        #region TopFrame

        public static readonly DependencyProperty TopFrameProperty =
            DependencyProperty.Register("TopFrame", typeof(object), typeof(PreviewFrameControl),
                                        new UIPropertyMetadata(OnTopFrameChanged));

        public object TopFrame
        {
            get { return (object)GetValue(TopFrameProperty); }
            set { SetValue(TopFrameProperty, value); }
        }

        private static void OnTopFrameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The static callback forwards to an instance virtual, so derived controls can react
            // to the change. An override that skips the base call also skips the logical-child
            // bookkeeping.
            PreviewFrameControl previewFrameControl = d as PreviewFrameControl;
            if (previewFrameControl != null)
            {
                previewFrameControl.OnTopFrameChanged(e);
            }
        }

        protected virtual void OnTopFrameChanged(DependencyPropertyChangedEventArgs e)
        {
            OnLogicalChildChange(e.OldValue, e.NewValue);
        }

        #endregion

        #region TopFrameZIndex

        public static readonly DependencyProperty TopFrameZIndexProperty =
            DependencyProperty.Register("TopFrameZIndex", typeof(int), typeof(PreviewFrameControl), new UIPropertyMetadata(1));

        public int TopFrameZIndex
        {
            get { return (int)GetValue(TopFrameZIndexProperty); }
            set { SetValue(TopFrameZIndexProperty, value); }
        }

        #endregion

        #region ToolsFrame

        public static readonly DependencyProperty ToolsFrameProperty =
            DependencyProperty.Register("ToolsFrame", typeof(object), typeof(PreviewFrameControl),
                                        new UIPropertyMetadata(OnToolsFrameChanged));

        public object ToolsFrame
        {
            get { return (object)GetValue(ToolsFrameProperty); }
            set { SetValue(ToolsFrameProperty, value); }
        }

        private static void OnToolsFrameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PreviewFrameControl previewFrameControl = d as PreviewFrameControl;
            if (previewFrameControl != null)
            {
                previewFrameControl.OnToolsFrameChanged(e);
            }
        }

        /// <summary>
        /// An override must call the base method to keep the logical tree in step.
        /// </summary>
        protected virtual void OnToolsFrameChanged(DependencyPropertyChangedEventArgs e)
        {
            OnLogicalChildChange(e.OldValue, e.NewValue);
        }

        #endregion

        #region ToolsFrameZIndex

        public static readonly DependencyProperty ToolsFrameZIndexProperty =
            DependencyProperty.Register("ToolsFrameZIndex", typeof(int), typeof(PreviewFrameControl), new UIPropertyMetadata(2));

        public int ToolsFrameZIndex
        {
            get { return (int)GetValue(ToolsFrameZIndexProperty); }
            set { SetValue(ToolsFrameZIndexProperty, value); }
        }

        #endregion

        #region BottomFrame

        public static readonly DependencyProperty BottomFrameProperty =
            DependencyProperty.Register("BottomFrame", typeof(object), typeof(PreviewFrameControl),
                                        new UIPropertyMetadata(OnBottomFrameChanged));

        public object BottomFrame
        {
            get { return (object)GetValue(BottomFrameProperty); }
            set { SetValue(BottomFrameProperty, value); }
        }

        private static void OnBottomFrameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PreviewFrameControl previewFrameControl = d as PreviewFrameControl;
            if (previewFrameControl != null)
            {
                previewFrameControl.OnBottomFrameChanged(e);
            }
        }

        /// <summary>
        /// An override must call the base method to keep the logical tree in step.
        /// </summary>
        protected virtual void OnBottomFrameChanged(DependencyPropertyChangedEventArgs e)
        {
            OnLogicalChildChange(e.OldValue, e.NewValue);
        }

        #endregion

        #region BottomFrameZIndex

        public static readonly DependencyProperty BottomFrameZIndexProperty =
            DependencyProperty.Register("BottomFrameZIndex", typeof(int), typeof(PreviewFrameControl), new UIPropertyMetadata(3));

        public int BottomFrameZIndex
        {
            get { return (int)GetValue(BottomFrameZIndexProperty); }
            set { SetValue(BottomFrameZIndexProperty, value); }
        }

        #endregion

        // Injected frames
        public ObservableCollection<BaseControls.InjectedFrame> InjectedFrames { get; set; }

        private void OnLogicalChildChange(object oldValue, object newValue)
        {
            // The old value is removed before the new one is added, and a null on either side is
            // skipped. Clearing a slot therefore only removes, and filling an empty slot only
            // adds. Setting the same value again does not raise the callback, so nothing is added
            // twice.
            if (oldValue != null)
            {
                RemoveLogicalChild(oldValue);
            }

            if (newValue != null)
            {
                AddLogicalChild(newValue);
            }
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                // Order is TopFrame, ToolsFrame, BottomFrame, then injected frames, with empty
                // slots skipped. Each InjectedFrame wrapper itself is yielded, not its Frame.
                if (TopFrame != null)
                {
                    yield return TopFrame;
                }

                if (ToolsFrame != null)
                {
                    yield return ToolsFrame;
                }

                if (BottomFrame != null)
                {
                    yield return BottomFrame;
                }

                // Add injected frames
                foreach (var f in InjectedFrames)
                    yield return f;
            }
        }
    }
}
