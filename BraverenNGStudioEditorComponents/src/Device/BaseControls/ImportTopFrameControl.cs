/*
 * A templated control with a collapsible left column. The template's TreeViewBtn toggles
 * ShowTreeView, and the first column of the template's MainGrid is then set either to the
 * remembered left width or to 20 pixels. OnApplyTemplate finds the named template parts and wires
 * them. OnLoaded applies the width once for the first layout. The LeftFrameGrid's SizeChanged
 * keeps the remembered width current while the tree view is shown. TreeViewHeader starts as a
 * localized default, and SetTreeViewHeader can append a suffix to it.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.Device.BaseControls
{
    public class ImportTopFrameControl : Control
    {
        // Hard-coded, as the design is missing effective shrinking binding
        // to any text contained in a thin parent like the TreeView panel.
        private static readonly string DefaultTreeViewHeader = LocalizationTools.LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Device.BaseControls.ImportTopFrameControl.TREE VIEW");

        #region Showtreeview

        /// <summary>
        /// Defaults to false, so once the control is loaded the left column starts collapsed at 20
        /// pixels, provided MainGrid has columns.
        /// </summary>
        public static readonly DependencyProperty ShowTreeViewProperty =
            DependencyProperty.Register("ShowTreeView", typeof(bool), typeof(ImportTopFrameControl), new PropertyMetadata(false));

        public bool ShowTreeView
        {
            get { return (bool)GetValue(ShowTreeViewProperty); }
            set { SetValue(ShowTreeViewProperty, value); }
        }

        #endregion

        #region TreeViewHeader

        public static readonly DependencyProperty TreeViewHeaderProperty =
            DependencyProperty.Register("TreeViewHeader", typeof(string), typeof(ImportTopFrameControl), new PropertyMetadata(DefaultTreeViewHeader));

        public string TreeViewHeader
        {
            get { return (string)GetValue(TreeViewHeaderProperty); }
            set { SetValue(TreeViewHeaderProperty, value); }
        }

        #endregion

        #region LeftFrame

        public static readonly DependencyProperty LeftFrameProperty =
            DependencyProperty.Register("LeftFrame", typeof(object), typeof(ImportTopFrameControl), new UIPropertyMetadata());

        public object LeftFrame
        {
            get { return GetValue(LeftFrameProperty); }
            set { SetValue(LeftFrameProperty, value); }
        }

        #endregion

        #region RightFrame

        public static readonly DependencyProperty RighFrameProperty =
            DependencyProperty.Register("RighFrame", typeof(object), typeof(ImportTopFrameControl), new UIPropertyMetadata());

        public object RighFrame
        {
            get { return GetValue(RighFrameProperty); }
            set { SetValue(RighFrameProperty, value); }
        }

        #endregion

        /// <summary>
        /// Column definitions of the template's MainGrid. This stays null until OnApplyTemplate
        /// finds MainGrid; while it is null, width updates do nothing.
        /// </summary>
        private System.Windows.Controls.ColumnDefinitionCollection collection;
        /// <summary>
        /// Width restored when the tree view is shown. It starts at 200 and afterwards follows the
        /// left grid's width while the tree view is shown.
        /// </summary>
        private double ShowLeftGridLength = 200;

        public ImportTopFrameControl()
            : base()
        {
            // The width is applied on Loaded rather than in the constructor because the column
            // collection only exists after the template is applied.
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateLeftFrameGridWidth();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Each template part is looked up by name and cast. A part that is missing or of
            // another type is skipped, and the related behaviour is lost.
            StateButton treeViewBtn = Template.FindName("TreeViewBtn", this) as StateButton;
            if (treeViewBtn != null)
            {
                treeViewBtn.Click += OnTreeViewButtonClick;
            }

            Grid leftFrameGrid = Template.FindName("LeftFrameGrid", this) as Grid;
            if (leftFrameGrid != null)
            {
                leftFrameGrid.SizeChanged += OnLeftFrameGridSizeChange;
            }

            Grid mainGrid = Template.FindName("MainGrid", this) as Grid;
            if (mainGrid != null)
            {
                collection = mainGrid.ColumnDefinitions;
            }

        }

        void OnLeftFrameGridSizeChange(object sender, SizeChangedEventArgs e)
        {
            // Width is recorded only while the tree view is shown, so collapsing to 20 does not
            // overwrite the remembered width. For example, drag the column to 260, hide it, and it
            // drops to 20 and is ignored; show it again and it returns to 260.
            if (this.ShowTreeView)
                this.ShowLeftGridLength = e.NewSize.Width;
        }

        private void OnTreeViewButtonClick(object sender, RoutedEventArgs e)
        {
            // The flag is toggled first, because UpdateLeftFrameGridWidth reads ShowTreeView to
            // choose the width.
            ShowTreeView = !ShowTreeView;
            UpdateLeftFrameGridWidth();
        }

        private void UpdateLeftFrameGridWidth()
        {
            // Does nothing if MainGrid was not found or has no columns. Only the first column is
            // ever resized.
            if ((collection != null) && (collection.Count > 0))
            {
                if (ShowTreeView)
                {
                    collection[0].Width = new GridLength(ShowLeftGridLength);
                }
                else
                {
                    collection[0].Width = new GridLength(20);
                }
            }
        }

        public void SetTreeViewHeader(string header)
        {
            string treeViewHeader = DefaultTreeViewHeader;
            // A null or empty header leaves the plain default. Otherwise the header is appended
            // after one space, so "Camera" gives the default text followed by " Camera".
            if (!string.IsNullOrEmpty(header))
            {
                treeViewHeader = string.Format("{0} {1}", DefaultTreeViewHeader, header);
            }
            TreeViewHeader = treeViewHeader;
        }
    }
}
