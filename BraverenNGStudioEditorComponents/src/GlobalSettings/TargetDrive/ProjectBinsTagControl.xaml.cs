/*
 * Hosts a project-bins tree and header, handed in through setters, inside this control's template.
 * OnApplyTemplate finds the named template parts, wraps the tree in an unfocusable TreeViewItem
 * under the header item and puts the header element into its slot. The add-tag button opens a new
 * project bin dialog for the tree's tag model and then refreshes the tree's selected tag. Both
 * setters must run before the template is applied, since they only store fields that
 * OnApplyTemplate reads.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using Braveren.NGStudio.EditorComponents.MediaBrowser;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive
{
    /// <summary>
    /// only 1 provider, so it displays several tags (mcrd, teammate, ...)
    /// </summary>
    public partial class ProjectBinsTagControl : UserControl
    {
        public ProjectBinsTagControl()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            InitializeComponent();
        }

        public ProjectBinsTagModel Model
        {
            // Null when DataContext is not a ProjectBinsTagModel.
            get { return DataContext as ProjectBinsTagModel; }
        }

        #region [Event Handling]
        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void OnModelStateChanged(object sender, EventArgs e)
        {
            AttachGroupTreesToUi();
        }
        #endregion

        private void AttachGroupTreesToUi()
        {
        }

        private MainGroupTreeViewItem _importProjectBinsHeader;
        private Border _importProjectBinsHeaderSlot;

        /// <summary>
        ///  Refer to the Workarea tag panel, apply the same idea here.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Each part is cast with as, so a missing or differently typed part leaves its field
            // null; without the add button, CreateNewTag only refreshes the tree.
            _importProjectBinsHeader = Template.FindName("importProjectBinsHeader", this) as MainGroupTreeViewItem;
            _importProjectBinsHeaderSlot = Template.FindName("importProjectBinsHeaderSlot", this) as Border;
            _addButton = Template.FindName("addNewTagButton", this) as Button;


            if (_importProjectBinsHeader != null)
            {
                // Adds one wrapper each time the template is applied; if no tree was set, its
                // header is null.
                AddSubTreeViewItem(_importProjectBinsHeader, "projectBins", _projectBinsControl,
                                   new TreeViewItem());
            }
            if (_projectBinsHeaderControl != null)
            {
                _importProjectBinsHeaderSlot.Child = _projectBinsHeaderControl;
            }
            AttachGroupTreesToUi();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            AttachGroupTreesToUi();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
        }

        private UIElement _projectBinsControl;
        private UIElement _projectBinsHeaderControl;
        private Button _addButton;

        public UIElement ProjectBinsControl
        {
            private get { return _projectBinsControl; }
            set { _projectBinsControl = value; }
        }

        public UIElement ProjectBinsHeaderControl
        {
            set { _projectBinsHeaderControl = value; }
        }

        #region BUTTON Event Handling [from ProvderControl.xaml.cs]

        private void OnClick(object sender, RoutedEventArgs e)
        {
            CreateNewTag();
        }

        /// <summary>
        /// refer to FolderTreeControl.GetActiveGroupModel()
        /// </summary>
        private TagEditorModel GetTagModel()
        {
            // Returns null unless the tree is a ProjectBinsTagTreeViewControl that has a model.
            TagEditorModel tagModel = null;

            if (((_projectBinsControl is ProjectBinsTagTreeViewControl)))
            {
                ProjectBinsTagTreeViewControl tree = _projectBinsControl as ProjectBinsTagTreeViewControl;
                if (tree.Model != null)
                {
                    tagModel = tree.Model;
                }
            }
            return tagModel;
        }

        private void UpdateProjectBinsTreeSelectedTag()
        {
            if ((_projectBinsControl is ProjectBinsTagTreeViewControl))
            {
                (_projectBinsControl as ProjectBinsTagTreeViewControl).UpdateSelectedTag();
            }
        }

        /// <summary>
        /// create a new tag for pinnacle capture folder
        /// refer to FolderTreeControl.AddTagItem(TagModel tagModel)
        /// </summary>
        private void CreateNewTag()
        {
            TagEditorModel _tagModel = GetTagModel();

            // The dialog opens only with both a tag model and the add button; the point (-2, -2)
            // relative to the button goes through Screen.PointToNormalizedScreen and is passed
            // with the localized title and the model.
            if (_tagModel != null && _addButton != null)
            {
                LibraryProjectBinsConnector.CreateNewProjectBinDialog(StringTranslator.GetString("newProjectBinWindowTitleString"),
                                                            _tagModel,
                                                    Screen.PointToNormalizedScreen(_addButton, new Point(-2, -2)),
                                                    null);
            }
            // Runs even when no dialog opened, so every click refreshes the tree's selected tag.
            UpdateProjectBinsTreeSelectedTag();
        }
        #endregion

        #region [Utility from FolderTreeControl.xaml.cs]
        /// <summary>
        /// expose TreeView sub-treeview item in container, [get from FolderTreeControl.xaml.cs] 
        /// </summary>
        private void AddSubTreeViewItem(ItemsControl panel, string treeName, UIElement content, TreeViewItem subItem)
        {
            // The wrapper's name is built from treeName, e.g. projectBins gives
            // tviwrapper_projectBins.
            subItem.Name = "tviwrapper_" + treeName;
            subItem.Focusable = false; // Make these treeviews (e.g. Bins, Tags, and Projects) unfocusable via keyboard
            subItem.Header = content;
            panel.Items.Add(subItem);
        }
        #endregion
    }
}
