using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.MediaBrowser;
using Braveren.NGStudio.ElromexTools;
using Braveren.NGStudio.JohanssonTools;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive
{
    /// <summary>
    /// An editor view for tag tree model.
    /// </summary>
    public partial class ProjectBinsTagTreeViewControl : UserControl, ISelectionInfo<TagSelectCheckBoxEx, Tag>
    {
        #region Fields

        /// <summary>
        /// Selection adorner object.
        /// </summary>
        private SelectionAdorner<TagSelectCheckBoxEx, Tag> _selectionAdorner;

        /// <summary>
        /// Selected tag object.
        /// </summary>
        private Tag _selectedTag;
        #endregion Fields
        #region Properties
        /// <summary>
        /// Gets the model object.
        /// </summary>
        /// <value>The model.</value>
        public ProjectBinsTagTreeModel Model
        {
            get
            {
                return this.DataContext as ProjectBinsTagTreeModel;
            }
        }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectBinsTagTreeViewControl" /> class.
        /// </summary>
        public ProjectBinsTagTreeViewControl()
        {
            InitializeComponent();
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Called when [loaded].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        public void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The data context must be a TagEditorModel by now; otherwise this throws.
            TagEditorModel tagEditorModel = this.DataContext as TagEditorModel;
            tagEditorModel.UiDispatcher = Dispatcher;

            SelectionModel<Tag> selectModel = tagEditorModel.FilterSelectionModel;

            // Built before the items source is set so the tree view binds to the fresh children
            // collection.
            Model.InitTagTree();
            this.treeView.ItemsSource = Model.TagTree.Children;

            if (selectModel != null)
            {
                _selectionAdorner = new SelectionAdorner<TagSelectCheckBoxEx, Tag>(this.treeView, this, selectModel);
                // Lasso, clearing the single selection and keyboard navigation are off, so a click
                // always leaves exactly one bin chosen.
                _selectionAdorner.IsLassoEnabled = false;
                _selectionAdorner.CanClearSingleSelection = false;
                _selectionAdorner.ManualSelectionMode = SelectionAdornerSelectionMode.Click;
                _selectionAdorner.IsNavigationEnabled = false;

                // Clearing first means the remembered bin is reselected from scratch, not combined
                // with a stale selection; it is done before the handler is hooked, so it does not
                // wipe the remembered bin.
                selectModel.ClearSelectedItems(true);
                selectModel.SelectionChanged += OnTagSelectionChanged;
                // Restores the remembered bin, then copies the selection back into the stored
                // setting; with no remembered bin nothing is selected and the setting becomes
                // empty.
                UpdateSelectedTag();
                UpdateSelectedTagFromSelectionModel(selectModel);
            }
            // Hooked after the first restore, so later activations restore the selection again.
            Model.PropertyChanged += OnProjectBinsTagTreeModelPropertyChanged;
        }

        /// <summary>
        /// Called when [project bins tag tree model property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnProjectBinsTagTreeModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Activate")
            {
                UpdateSelectedTag();
            }
        }

        /// <summary>
        /// Called when view has been unloaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void OnUnloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Detached so the adorner no longer holds the tree view or the selection model after
            // unloading.
            if (_selectionAdorner != null)
            {
                _selectionAdorner.Detach();
                _selectionAdorner = null;
            }

            TagEditorModel tagEditorModel = this.DataContext as TagEditorModel;
            SelectionModel<Tag> selectModel = tagEditorModel.FilterSelectionModel;
            if (selectModel != null)
            {
                selectModel.SelectionChanged -= OnTagSelectionChanged;
            }
            Model.PropertyChanged -= OnProjectBinsTagTreeModelPropertyChanged;
        }

        /// <summary>
        /// Called when [tag selection changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnTagSelectionChanged(object sender, System.EventArgs e)
        {
            var selModel = sender as SelectionModel<Tag>;
            UpdateSelectedTagFromSelectionModel(selModel);
            // Pushing the selection into the model also updates the import bin setting when a tag
            // is selected.
            Model.SelectedTag = _selectedTag;
        }

        /// <summary>
        /// Restores the last selected tag.
        /// </summary>
        public void UpdateSelectedTag()
        {
            TagEditorModel tagEditorModel = this.DataContext as TagEditorModel;
            SelectionModel<Tag> selectModel = tagEditorModel.FilterSelectionModel;

            // Only top-level bins are searched; a remembered nested bin is not found and the
            // selection stays cleared.
            if (!String.IsNullOrEmpty(BraverenStudio.ProjectBinSelectTag))
            {
                foreach (var tag in Model.TagTree.Children)
                {
                    if (tag.Label == BraverenStudio.ProjectBinSelectTag)
                    {
                        // Clears first so the remembered bin ends up the single selection.
                        selectModel.ClearSelectedItems(true);
                        selectModel.AddItem(tag);
                        break;
                    }
                }
            }
            else
            {
                // With no remembered bin, the import target bin is reset too.
                BraverenStudio.ImportProjectBinsTag = string.Empty;
            }
        }

        /// <summary>
        /// Update the selection model of checkbox tree view.
        /// </summary>
        /// <param name="selModel"></param>
        private void UpdateSelectedTagFromSelectionModel(SelectionModel<Tag> selModel)
        {
            // Only the first selected item counts; with none, both the field and the remembered
            // label are cleared.
            if (selModel.SelectedItems.Count > 0)
            {
                _selectedTag = selModel.SelectedItems[0];
                BraverenStudio.ProjectBinSelectTag = _selectedTag.Label;
            }
            else
            {
                _selectedTag = null;
                BraverenStudio.ProjectBinSelectTag = String.Empty;
            }
        }

        /// <summary>
        /// Gets the items in range.
        /// </summary>
        /// <param name="beginElement">Begin element.</param>
        /// <param name="beginItem">Begin item.</param>
        /// <param name="endElement">End element.</param>
        /// <param name="endItem">End item.</param>
        /// <returns> List of tag items between the begin and end item.</returns>
        public IEnumerable<Tag> GetItemsInRange(TagSelectCheckBoxEx beginElement, Tag beginItem, TagSelectCheckBoxEx endElement, Tag endItem)
        {
            var model = this.DataContext as ProjectBinTagEditorModel;
            bool hasReversed = false;

            // check whether end item is in front of begin item,
            // if so, it's a reverse selection.
            // make sure that endItem is behind beginItem.
            foreach (var item in model.Tags)
            {
                if (item == beginItem)
                {
                    break;
                }
                else if (item == endItem)
                {
                    hasReversed = true;
                    break;
                }
            }

            if (hasReversed)
            {
                var temp = endItem;
                endItem = beginItem;
                beginItem = temp;
            }

            // get selection item.
            var result = new List<Tag>();
            bool beginToAdd = false;
            // Collects from beginItem through endItem inclusive; when both are the same item the
            // result is that one item. If beginItem is not in the list the result is empty.
            foreach (var item in model.Tags)
            {
                // handle begin/end item equals to each other
                if (!beginToAdd && (item == beginItem))
                {
                    beginToAdd = true;
                }

                if (beginToAdd)
                {
                    result.Add(item);
                    if (item == endItem)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets all items in rectangle.
        /// </summary>
        /// <param name="rect">Selection rectangle.</param>
        /// <returns>If return null, the SelectionAdorner is responsible to find elements.</returns>
        public IEnumerable<Tag> GetItemsInRect(Rect rect)
        {
            // Null leaves it to the adorner to find the elements.
            return null;
        }

        /// <summary>
        /// Gets the selectable items.
        /// </summary>
        /// <param name="testElement">Test element.</param>
        /// <returns>If null is returned, nothing is selected or the element will be treated as 
        /// non-selected element and because the element has checkbox, no sel or unsel events will be fired to the 
        /// selection adorner.</returns>
        public IEnumerable<Tag> GetSelectableItems(TagSelectCheckBoxEx testElement, System.Windows.Media.HitTestParameters adornedParam, System.Windows.Media.HitTestParameters hitParam)
        {
            var item = testElement.DataContext as Tag;
            // Returns one element, even when the data context is not a Tag and the element is
            // null.
            return new Tag[] { item };
        }

        /// <summary>
        /// Gets all selectable items.
        /// </summary>
        /// <returns>IEnumerable&lt;Tag&gt;.</returns>
        public IEnumerable<Tag> GetAllItems()
        {
            return null;
        }

        /// <summary>
        /// This method is used for navigation.
        /// </summary>
        /// <param name="originElement">Origin element.</param>
        /// <param name="originItem">Origin item.</param>
        /// <param name="nav">Navigation direction.</param>
        /// <param name="param">Additional parameters.</param>
        /// <param name="visual">New target element.</param>
        /// <param name="item">New target item.</param>
        public void Navigate(TagSelectCheckBoxEx originElement, Tag originItem, SelectionAdornerNavigationPoint nav, object param, out TagSelectCheckBoxEx visual, out Tag item)
        {
            TagSelectCheckBoxEx targetElem = null;
            // Only Up and Down move, using WPF focus prediction; other directions keep the origin.
            if (nav == SelectionAdornerNavigationPoint.Down)
            {
                DependencyObject hitTest = originElement.PredictFocus(System.Windows.Input.FocusNavigationDirection.Down);
                targetElem = hitTest as TagSelectCheckBoxEx;
            }
            else if (nav == SelectionAdornerNavigationPoint.Up)
            {
                DependencyObject hitTest = originElement.PredictFocus(System.Windows.Input.FocusNavigationDirection.Up);
                targetElem = hitTest as TagSelectCheckBoxEx;
            }

            // If no neighbouring checkbox is found, the origin stays the target.
            if (targetElem != null)
            {
                visual = targetElem;
                item = targetElem.DataContext as Tag;
            }
            else
            {
                visual = originElement;
                item = originItem;
            }
        }
        #endregion Methods
  }
}
