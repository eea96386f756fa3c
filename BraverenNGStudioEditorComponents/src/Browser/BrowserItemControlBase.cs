/*
 * Shows one item of the import browser and keeps it in step with its BrowserItemModel, which is
 * the control's DataContext. When the change tracker installs a model, a visible control hooks the
 * model's import source and that source's string selection model, then loads its content. When the
 * tracker releases the model, those hooks are removed and the model is shut down. Content and
 * selection are looked up by the model's Id and passed to virtual hooks that subclasses override
 * to draw content, selection and hover. Mouse handlers exist only while the control is loaded, and
 * they hand keyboard focus to the item the selection marks as current.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.Browser
{
    public class BrowserItemControlBase : UserControl, IModelChangeTrackerTarget<BrowserItemControlBase>
    {
        #region Constructor

        /// <summary>
        /// The static constructor runs once, before the first instance, so the tracker's type-level
        /// Init has run before any constructor below creates a tracker.
        /// </summary>
        static BrowserItemControlBase()
        {
            ModelChangeTracker<BrowserItemControlBase>.Init();
        }

        public BrowserItemControlBase()
        {
            // The tracker sends property changes of the attached model to OnModelPropertyChanged
            // and raises the installed and released events handled below as a model is attached
            // and detached.
            _tracker = new ModelChangeTracker<BrowserItemControlBase>(this, OnModelPropertyChanged);
            _tracker.ModelHandlerInstalled += OnModelHandlerInstalled;
            _tracker.ModelHandlerReleased += OnModelHandlerReleased;
        }

        #endregion Constructor

        #region Override

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Mouse handlers are added on each Loaded and removed on each Unloaded, so a control
            // that is unloaded and loaded again keeps one subscription of each.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        #endregion Override

        #region Event handlers

        private void OnModelHandlerInstalled(object sender, EventArgs e)
        {
            // Only a visible control with a BrowserItemModel hooks the source model and fills its
            // content; a hidden one stays empty until a model is installed while it is visible.
            if (Visibility == Visibility.Visible && ItemModel != null)
            {
                InstallSourceModelHandlers(ItemModel.SourceModel);
                InitFromItemModel();
            }
        }

        private void OnModelHandlerReleased(object sender, ReleaseModelEventArgs e)
        {
            // The released model is cast to BrowserItemModel and then shut down, so releasing it
            // from this control ends that model's life.
            ReleaseSourceModelHandlers(((BrowserItemModel)e.Model).SourceModel);
            e.Model.Shutdown();
        }

        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            MouseUp += OnMouseUp;
            MouseEnter += OnMouseEnter;
            MouseLeave += OnMouseLeave;
        }

        protected virtual void InitFromItemModel()
        {
            // Subclass setup runs before the first content load, so UpdateContentFromObject can
            // rely on it.
            InitFromItemModelOverride();
            UpdateContent(false);
        }

        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
            MouseUp -= OnMouseUp;
            MouseEnter -= OnMouseEnter;
            MouseLeave -= OnMouseLeave;
        }

        protected void InvalidateContent()
        {
            // Lets subclasses force a reload by passing true, where the install and Id-change
            // paths pass false.
            UpdateContent(true);
        }

        private void InstallSourceModelHandlers(ImportSourceModel model)
        {
            if (model != null)
            {
                model.PropertyChanged += OnSourceModelPropertyChanged;

                // The selection model is looked up once per install and kept in a field, so
                // release unsubscribes from that same instance; if none is found, selection
                // changes are not followed.
                _selectionModel = model.FindModel(typeof(SelectionModel<string>), false) as SelectionModel<String>;
                if (_selectionModel != null)
                {
                    _selectionModel.SelectedItems.CollectionChanged += OnSelectedItemsChanged;
                }
            }
        }

        private void ReleaseSourceModelHandlers(ImportSourceModel model)
        {
            if (model != null)
            {
                model.PropertyChanged -= OnSourceModelPropertyChanged;

                if (_selectionModel != null)
                {
                    _selectionModel.SelectedItems.CollectionChanged -= OnSelectedItemsChanged;
                }
            }
        }

        private void UpdateContent(bool forceReload)
        {
            // Content needs both the item model and its source; without either, nothing is
            // updated.
            if (ItemModel == null || ItemModel.SourceModel == null)
            {
                return;
            }

            // The item is looked up by the model's Id on each call, so an Id the source does not
            // know leaves the current content and selected state as they are.
            IImportObject item = ItemModel.SourceModel.GetItem(ItemModel.Id);
            if (item == null) return;
            UpdateContentFromObject(item, forceReload);
            // Selected state is set after the content, so subclasses draw it on the new content.
            SetSelectedState();
        }

        protected virtual void UpdateContentFromObject(IImportObject item, bool forceReload)
        {
        }

        protected virtual void InitFromItemModelOverride()
        {
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            if (ItemModel != null)
            {
                // The position is measured relative to the application's main window.
                _lastMouseEnterPosition = e.GetPosition(System.Windows.Application.Current.MainWindow);
            }
            ShowHoverState(true);
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            ShowHoverState(false);
            // Leaving the item hands focus back to the selection's current item, as mouse-up does.
            ApplySelectionFocus();
        }

        protected void ApplySelectionFocus()
        {
            // Only the control showing the selection's current item takes focus, and only inside
            // its own focus scope.
            if (ItemModel != null && SelectionModel != null && SelectionModel.CurrentItem == ItemModel.Id)
            {
                DependencyObject focusScope = FocusManager.GetFocusScope(this);
                IInputElement element = FocusManager.GetFocusedElement(focusScope);
                // Focus moves only when another element holds it; with no focused element in the
                // scope, nothing changes. Example: a neighbour item has focus and this item is
                // current, so focus moves here.
                if (element != null && !element.Equals(this))
                {
                    FocusManager.SetFocusedElement(focusScope, this);
                }
            }
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            ApplySelectionFocus();
        }

        protected virtual void OnSourceModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void OnSelectedItemsChanged(object sender, NotifyBraverenCollectionChangedEventArgs e)
        {
            SetSelectedState();
        }

        private void SetSelectedState()
        {
            // Example: when the model's Id is in the selection, subclasses get true; with no item
            // model they get false.
            ShowSelectedState((ItemModel != null && SelectionModel.IsSelected(ItemModel.Id)));
        }

        protected virtual void ShowSelectedState(bool isSelected)
        {
        }

        protected virtual void ShowHoverState(bool isHovering)
        {
        }

        protected virtual void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A changed Id points the control at a different source item, so content is reloaded.
            if (String.Equals(e.PropertyName, "Id"))
            {
                UpdateContent(false);
            }
        }

        #endregion Event handlers

        #region Properties

        protected BrowserItemModel ItemModel
        {
            get { return DataContext as BrowserItemModel; }
        }

        protected ImportSourceModel SourceModel
        {
            get
            {
                if (ItemModel != null)
                {
                    return ItemModel.SourceModel;
                }
                return null;
            }
        }

        public ModelChangeTracker<BrowserItemControlBase> ChangeTracker
        {
            get { return _tracker; }
        }

        protected SelectionModel<String> SelectionModel
        {
            get { return _selectionModel; }
        }

        #endregion Properties

        #region Member functions
        protected void AddBinding(DependencyProperty dependencyProperty, string path)
        {
            // The binding has no explicit source, so its path resolves against the DataContext,
            // the BrowserItemModel; one-way means changes in the control are not written back.
            Binding binding = new Binding(path);
            binding.Mode = System.Windows.Data.BindingMode.OneWay;
            this.SetBinding(dependencyProperty, binding);
        }

        #endregion

        #region Variables

        private ModelChangeTracker<BrowserItemControlBase> _tracker;
        private SelectionModel<String> _selectionModel;
        private static Point _lastMouseEnterPosition;
        #endregion Variables
    }

}
