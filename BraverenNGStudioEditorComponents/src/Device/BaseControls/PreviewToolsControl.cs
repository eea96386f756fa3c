using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Import.Device.BaseControls
{
    /// <summary>
    /// A templated control exposing six untyped content slots, Cell1 through Cell6. Each slot is a
    /// plain dependency property with no default value and no change callback. The template alone
    /// decides where and whether each cell is shown. Unlike PreviewFrameControl, this control does
    /// not override LogicalChildren, so a cell's content is not added to its logical tree by this
    /// class.
    /// </summary>
    public class PreviewToolsControl : Control
    {
        #region DependencyProperties

        #region Cell1

        /// <summary>
        /// Like every cell here, this has empty metadata: the default is null and setting it
        /// triggers no code in this class.
        /// </summary>
        public static readonly DependencyProperty Cell1Property =
            DependencyProperty.Register("Cell1", typeof(object), typeof(PreviewToolsControl), new UIPropertyMetadata());

        /// <summary>
        /// Accepts any object; a binding or the template decides how the value is presented.
        /// </summary>
        public object Cell1
        {
            get { return (object)GetValue(Cell1Property); }
            set { SetValue(Cell1Property, value); }
        }

        #endregion

        #region Cell2

        public static readonly DependencyProperty Cell2Property =
            DependencyProperty.Register("Cell2", typeof(object), typeof(PreviewToolsControl), new UIPropertyMetadata());

        public object Cell2
        {
            get { return (object)GetValue(Cell2Property); }
            set { SetValue(Cell2Property, value); }
        }

        #endregion

        #region Cell3

        public static readonly DependencyProperty Cell3Property =
            DependencyProperty.Register("Cell3", typeof(object), typeof(PreviewToolsControl), new UIPropertyMetadata());

        public object Cell3
        {
            get { return (object)GetValue(Cell3Property); }
            set { SetValue(Cell3Property, value); }
        }

        #endregion

        #region Cell4

        public static readonly DependencyProperty Cell4Property =
            DependencyProperty.Register("Cell4", typeof(object), typeof(PreviewToolsControl), new UIPropertyMetadata());

        public object Cell4
        {
            get { return (object)GetValue(Cell4Property); }
            set { SetValue(Cell4Property, value); }
        }

        #endregion

        #region Cell5

        public static readonly DependencyProperty Cell5Property =
            DependencyProperty.Register("Cell5", typeof(object), typeof(PreviewToolsControl), new UIPropertyMetadata());

        public object Cell5
        {
            get { return (object)GetValue(Cell5Property); }
            set { SetValue(Cell5Property, value); }
        }

        #endregion

        #region Cell6

        /// <summary>
        /// The last cell; there is no collection form, so a seventh cell needs another registered
        /// property.
        /// </summary>
        public static readonly DependencyProperty Cell6Property =
            DependencyProperty.Register("Cell6", typeof(object), typeof(PreviewToolsControl), new UIPropertyMetadata());

        public object Cell6
        {
            get { return (object)GetValue(Cell6Property); }
            set { SetValue(Cell6Property, value); }
        }
        #endregion

        #endregion
    }
}
