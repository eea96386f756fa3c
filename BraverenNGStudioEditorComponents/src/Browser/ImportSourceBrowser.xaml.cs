/*
 * Shows the items of an import source as a scrolling tile grid. It keeps their checked state in
 * line with the asset filter and the current selection, and it answers the selection adorner's
 * questions about ranges, rectangles and keyboard moves. The source model comes from DataContext.
 * A change tracker installs the handler that picks up the model's selection model and sends model
 * property changes to OnModelPropertyChanged. Loading creates the adorner, fades the control in
 * and fills the panel through RefreshBrowser, which chooses among the item grid, the no-items
 * border and the purchase border. Item positions are worked out from the panel's padded indexes,
 * not from the rendered tiles.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.NGStudio.JohanssonTools;
using CyriRel;

namespace Braveren.NGStudio.EditorComponents.Import.Browser
{
    /// <summary>
    /// ImportSourceBrowser.xaml 的交互逻辑
    /// </summary>
    public partial class ImportSourceBrowser : UserControl, IModelChangeTrackerTarget<ImportSourceBrowser>, ISelectionInfo<FrameworkElement, string>
    {
        #region properties
        /// <summary>
        /// Guards OnLoaded so a second Loaded event without an Unloaded in between does not rebuild
        /// the adorner or rerun the refresh; OnUnloaded clears it again.
        /// </summary>
        bool _isLoaded = false;
        ModelChangeTracker<ImportSourceBrowser> _sourceModelTracker;
        SelectionModel<string> _selectionModel;
        /// <summary>
        /// Created in Init only when a selection model was found, and detached and set to null in
        /// OnUnloaded, so each load gets a fresh adorner.
        /// </summary>
        SelectionAdorner<FrameworkElement, string> _selectionAdorner;

        /// <summary>
        /// Chooses, when there is nothing to show, whether RefreshBrowser shows the purchase border
        /// or leaves the no-items border up; ShowExternalUIElement and a successful registration
        /// clear it.
        /// </summary>
        bool _isPurchaseBluRay = false;

        ImportSourceModel _SourceModel
        {
            // Null whenever DataContext is not an ImportSourceModel, so callers that dereference
            // it rely on the model already being set.
            get { return DataContext as ImportSourceModel; }
        }

        public ModelChangeTracker<ImportSourceBrowser> ChangeTracker {
            get { return _sourceModelTracker; }
        }

        /// <summary>
        /// The default text is looked up through the localization helper once, when the type is
        /// initialized, not per instance.
        /// </summary>
        private static readonly DependencyProperty NoItemsTextProperty = 
            DependencyProperty.Register( 
                "NoItemsText",
                typeof( string ), 
                typeof( ImportSourceBrowser ),
                new FrameworkPropertyMetadata( 
                    LocalizationHelper.GetString( "Braveren.NGStudio.EditorComponents.Import.Browser.ImportSourceBrowser.ScanningForMedia" ),
                    FrameworkPropertyMetadataOptions.None,
                    OnNoItemsTextChanged ) );

        public string NoItemsText
        {
            get { return( string )GetValue( NoItemsTextProperty );  }
            set { SetValue( NoItemsTextProperty, value ); }
        }

        public void ShowExternalUIElement( UIElement element )
        {
            // Showing or removing external content drops the purchase state, so a later empty
            // refresh falls back to the no-items border.
            _isPurchaseBluRay = false;
            // A null element hides the presenter and shows the label again, but leaves the
            // presenter's old content in place.
            if( element == null )
            {
                ExternalUIPresenter.Visibility = Visibility.Collapsed;
                noItemsLabel.Visibility = Visibility.Visible;
                return;
            }
            ExternalUIPresenter.Content = element;
            noItemsLabel.Visibility = Visibility.Collapsed;
            ExternalUIPresenter.Visibility = Visibility.Visible;
        }

        public void SetPurchaseBluRayState( bool isState )
        {
            _isPurchaseBluRay = isState;
        }

        private static void OnNoItemsTextChanged( DependencyObject sender, DependencyPropertyChangedEventArgs e )
        {
            ImportSourceBrowser browser = sender as ImportSourceBrowser;
            if( browser == null )
            {
                return;
            }

            // Any change to the text switches the view back from external content to the label, so
            // setting NoItemsText undoes an earlier ShowExternalUIElement.
            browser.ExternalUIPresenter.Visibility = Visibility.Collapsed;
            browser.noItemsLabel.Visibility = Visibility.Visible;
        }

        #endregion

        #region initialization

        static ImportSourceBrowser()
        {
            // Runs once for the type, before the first instance creates its tracker in the
            // constructor.
            ModelChangeTracker<ImportSourceBrowser>.Init();
        }

        public ImportSourceBrowser()
        {
            InitializeComponent();

            // The tracker sends the source model's property changes to OnModelPropertyChanged and
            // raises the installed and released events used below to hook up the selection model.
            _sourceModelTracker = new ModelChangeTracker<ImportSourceBrowser>( this, OnModelPropertyChanged );
            _sourceModelTracker.ModelHandlerInstalled += OnModelHandlerInstalled;
            _sourceModelTracker.ModelHandlerReleased += OnModelHandlerReleased; 
        }

        void OnModelHandlerInstalled( object sender, EventArgs e )
        {
            // The selection model is looked up on the source model, not created here; if none is
            // found, selection tracking and the adorner in Init are both skipped.
            _selectionModel = _SourceModel.FindModel( typeof( SelectionModel<string> ), false ) as SelectionModel<string>;
            // Gives the source model this control's dispatcher only when it has none, so a
            // dispatcher the model already holds is kept.
            if( _SourceModel.UiDispatcher == null )
            {
                _SourceModel.UiDispatcher = this.Dispatcher;
            }

            if( _selectionModel != null )
            {
                _selectionModel.PropertyChanged += OnSelectionModelPropertyChanged;
            }
        }

        void OnModelHandlerReleased( object sender, EventArgs e )
        {
            if( _selectionModel != null )
            {
                _selectionModel.PropertyChanged -= OnSelectionModelPropertyChanged;
            }
        }
        
        void OnSelectionModelPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            // Uses the framework's IsLoaded rather than _isLoaded, and ignores every property
            // except ActiveItem, because scrolling needs a laid-out panel.
            if( e.PropertyName != "ActiveItem" || !IsLoaded )
            {
                return;
            }

            // A ratio of 1.0 for user-driven changes scrolls only when the item is wholly out of
            // view, while 0.0 for other changes scrolls as soon as any part of it is clipped.
            BringItemIntoView(
                _selectionModel.ActiveItem,
                ( _selectionModel.LastActivationChangeInfo == ActivationChangeInfo.ChangedByInteraction ) ? 1.0 : 0.0 );
        }

        void BringItemIntoView( string item, double allowedInvisibleHeightRatio )
        {
            SoftScrollViewer scrollViewer = PART_scrollViewer;
            // Tiles per row from the rendered width, at least one; for example a width of 500 and
            // tiles 120 wide give floor(4.16) = 4.
            int childrenPerRow = Math.Max( 1, ( int )Math.Floor( virtualPanel.RenderSize.Width / virtualPanel.ChildSize.Width ) );
            Rect targetRect = GetChildRect( virtualPanel.GetPaddedIndex( GetPanelItemIndex( item ) ), childrenPerRow, 0.0 );

            // When all content fits in the viewport there is nothing to scroll.
            if( scrollViewer.ScrollableHeight <= 0.0 )
            {
                return;
            }

            double current = scrollViewer.VerticalOffset;
            double final = current + scrollViewer.ViewportHeight;
            double height = targetRect.Height;
            double heightToAllow = targetRect.Height * allowedInvisibleHeightRatio;// allowed invisible

            // A viewport less than a pixel high has no useful range, so the view is reset to the
            // top instead.
            if( Math.Abs( final - current ) < 1.0 )
            {
                scrollViewer.ScrollToVerticalOffsetHard( 0 );
                return;
            }

            // With ratio 1.0 and a rect 80 high, a top at 10 against an offset of 100 gives 90 <
            // 100, so the view moves to 10 - 80 = -70, leaving one rect height above the item.
            if( targetRect.Top + heightToAllow < current )
            {
                scrollViewer.ScrollToVerticalOffsetHard( targetRect.Top - height );
            }
            else if( targetRect.Bottom - heightToAllow > final )
            {
                // The new offset puts the viewport's bottom edge one rect height below the item's
                // bottom: new offset plus ViewportHeight equals targetRect.Bottom + height,
                // because final - current is the viewport height.
                scrollViewer.ScrollToVerticalOffsetHard( ( current + targetRect.Bottom ) - final + height );
            }
        }

        void OnLoaded( object sender, RoutedEventArgs args )
        {
            if( _isLoaded )
            {
                return;
            }

            _isLoaded = true;

            DebugLog.Trace( DebugLog.TraceUser, CyriRel.DebugLog.VerboseLevel,
                String.Format( "ImportSourceBrowser.OnLoaded (before refresh) {0}\n", DateTime.Now.ToLongTimeString() ) );

            // Init needs the selection model from OnModelHandlerInstalled; without it the adorner
            // is not created, but the fade-in and refresh still run.
            Init();
            RefreshBrowser();

            DebugLog.Trace( DebugLog.TraceUser, CyriRel.DebugLog.VerboseLevel,
                String.Format( "ImportSourceBrowser.OnLoaded (after refresh) {0}\n", DateTime.Now.ToLongTimeString() ) );
        }

        void Init()
        {
            if( _selectionModel != null && _selectionAdorner == null )
            {
                // This control is passed as the ISelectionInfo, so the adorner's range, rectangle
                // and navigation queries come back to the methods below.
                _selectionAdorner = new SelectionAdorner<FrameworkElement, string>( panelBorder, this, _selectionModel );
                _selectionAdorner.LassoBorderBrush = FindResource( "SkinLassoBorderBrush" ) as Brush;
                _selectionAdorner.LassoBorderThickness = 1.0;
                _selectionAdorner.LassoFillBrush = FindResource( "SkinLassoFillBrush" ) as Brush;
                _selectionAdorner.SelectOnPreviewMouseDown = true;
            }

            // Fades the whole control from transparent to opaque over 500 ms on every load.
            DoubleAnimation da = new DoubleAnimation();
            da.From = 0;
            da.To = 1;
            da.Duration = TimeSpan.FromMilliseconds( 500 );
            this.BeginAnimation( OpacityProperty, da );
        }

        void OnUnloaded( object sender, RoutedEventArgs e )
        {
            if( _selectionAdorner != null )
            {
                _selectionAdorner.Detach();
                _selectionAdorner = null;
            }
            _isLoaded = false;
        }

        #endregion

        #region sourcemodel event 
        public void OnModelPropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            // Both asset-set changes and filter changes rebuild the panel from scratch through
            // RefreshBrowser.
            if( e.PropertyName == "AssetCollectionChanged" || e.PropertyName == "VisibleAssetChanged" )
            {
                RefreshBrowser();
            }
            else if( e.PropertyName == "ItemDisplaySize" )
            {
                // A new tile size only needs a new layout, and only when the panel is loaded and
                // the grid is shown.
                if( virtualPanel.IsLoaded && importSourceBorder.IsVisible )
                {
                    virtualPanel.InvalidateMeasure();
                }
            }
            else if( e.PropertyName == "CheckedOneItem" )
            {
                // Checking one item that belongs to the current selection checks every selected
                // item; checking an item outside the selection changes nothing else.
                if( _selectionModel.SelectedItems.Count > 0 && _selectionModel.SelectedItems.Contains( _SourceModel.LastCheckedOneItem ) )
                {
                    List<ImportRecord> lstRecords = new List<ImportRecord>();
                    foreach( string item in _selectionModel.SelectedItems )
                    {
                        lstRecords.Add( _SourceModel.GetItem( item ).Record );
                    }
                    _SourceModel.SetCheckItems( lstRecords, true, true );

                }

            }
            else if( e.PropertyName == "UnCheckedOneItem" )
            {
                // Mirrors the check case: unchecking a selected item unchecks the whole selection.
                if( _selectionModel.SelectedItems.Count > 0 && _selectionModel.SelectedItems.Contains( _SourceModel.LastUnCheckedOneItem ) )
                {
                    List<ImportRecord> lstRecords = new List<ImportRecord>();
                    foreach( string item in _selectionModel.SelectedItems )
                    {
                        lstRecords.Add( _SourceModel.GetItem( item ).Record );
                    }
                    _SourceModel.SetCheckItems( lstRecords, false, true );

                }
            }
        }
        #endregion

        #region event handlers

        /// <summary>
        /// Offers the Blu-ray reading for purchase through the host. The prompt goes only once the
        /// registration is held; until then the browser stays as it is.
        /// </summary>
        void PurchaseBDButtonClick( object sender, RoutedEventArgs e )
        {
            // The purchase is started every time; only if the registration check then returns true
            // is the purchase state cleared and the browser refreshed.
            BraverenStudio.StartIPPPurchase();
            if( BraverenStudio.GetIPPRegistration() )
            {
                SetPurchaseBluRayState( false );
                RefreshBrowser();
            }
        }

        void OnScrollViewerMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each wheel notch down shrinks the tiles by 15 and each notch up grows them by 15;
            // the model's property change then leads to the ItemDisplaySize branch of
            // OnModelPropertyChanged.
            _SourceModel.ItemDisplaySize = e.Delta <= 0 ? _SourceModel.ItemDisplaySize - 15 : _SourceModel.ItemDisplaySize + 15;
        }

        #endregion
        #region Private functions
        void RefreshBrowser()
        {
            // Starts from the no-items view; the branches below switch to the grid or the purchase
            // border.
            importSourceBorder.Visibility = Visibility.Hidden;
            purchaseBDBorder.Visibility = Visibility.Hidden;
            noItemsBorder.Visibility = Visibility.Visible;
            if( _SourceModel != null && _SourceModel.VisibleAssetCount > 0 )
            {
                virtualPanel.Items.Clear();
                foreach( IImportObject item in _SourceModel.AssetItemView )
                {
                    // Items that match the asset filter, or all items when the filter is All, are
                    // checked and listed; every other item is unchecked, so the checked set
                    // follows the filter on each refresh.
                    if(_SourceModel.VisibleAsset == ImportItemAssetType.All||_SourceModel.VisibleAsset == item.Record.AssetType)
                    {
                        // Checks only items that are not yet checked, so items already in the
                        // checked set are not checked a second time.
                        if( !_SourceModel.CheckedItems.Contains( item.Record.Id ) )
                        {
                            _SourceModel.CheckItem( item.Record );
                        }
                        BrowserItemModel model = new BrowserItemModel( _SourceModel, item );
                        virtualPanel.Items.Add( model );
                    }
                    else
                    {
                        _SourceModel.UnCheckItem( item.Record );
                    }
                }

                importSourceBorder.Visibility = Visibility.Visible;
                noItemsBorder.Visibility = Visibility.Hidden;
                virtualPanel.InvalidateMeasure();
            }
            else
            {
                // With nothing to show, the purchase border replaces the no-items border only
                // while the purchase state is set.
                if( _isPurchaseBluRay )
                {
                    importSourceBorder.Visibility = Visibility.Hidden;
                    purchaseBDBorder.Visibility = Visibility.Visible;
                    noItemsBorder.Visibility = Visibility.Hidden;
                }
                virtualPanel.Items.Clear();
                virtualPanel.InvalidateMeasure();
            }
        }
        int GetPanelItemIndex( string itemId )
        {
            // Linear scan with no early exit, so with duplicate ids the last match wins; returns
            // -1 when the id is not listed.
            int itemIdx = -1;

            for( int i = 0; i < virtualPanel.Items.Count; i++ )
            {
                BrowserItemModel model = virtualPanel.Items[i] as BrowserItemModel;
                if( model == null )
                {
                    continue;
                }
                if( model.Id == itemId )
                {
                    itemIdx = i;
                }
            }

            return itemIdx;
        }
        #endregion
        #region ISelectionInfo<FrameworkElement,string> Members
        public IEnumerable<string> GetItemsInRange(
            FrameworkElement beginElement, string beginItem, FrameworkElement endElement, string endItem )
        {
            var ret = new List<string>();

            int b = GetPanelItemIndex( beginItem );
            int e = GetPanelItemIndex( endItem );

            // An id missing from the panel at either end gives an empty range.
            if( b == -1 || e == -1 )
            {
                return ret;
            }

            b = virtualPanel.GetPaddedIndex( b );
            e = virtualPanel.GetPaddedIndex( e );

            // The range is walked from begin to end in either direction and includes both ends;
            // when they are equal, sign is 0 and only that one index is visited.
            int sign = Math.Sign( e - b );
            for( int i = b; ; i += sign )
            {
                // Padded slots past the padded count, and slots that hold no BrowserItemModel, are
                // skipped without ending the walk.
                if( virtualPanel.GetPaddedItemsCount() > i )
                {
                    BrowserItemModel item = null;
                    item = virtualPanel.GetItemForPaddedItemIndex( i ) as BrowserItemModel;
                    if( item != null )
                    {
                        ret.Add( item.Id );
                    }
                }

                if( i == e )
                {
                    break;
                }
            }

            return ret;
        }
        #endregion
        #region ISelectionInfo<FrameworkElement, string> Members

        public IEnumerable<string> GetAllItems()
        {
            return null;
        }

        public IEnumerable<string> GetItemsInRect( System.Windows.Rect rect )
        {
            var ret = new List<string>();

            foreach( BrowserItemModel item in GetItemsInRectNew( rect ) )
            {
                ret.Add( item.Id );
            }
            return ret;
        }

        public IEnumerable<string> GetSelectableItems( FrameworkElement testElement, 
            System.Windows.Media.HitTestParameters adornedParam, System.Windows.Media.HitTestParameters hitParam )
        {
            BrowserItemModel item = testElement.DataContext as BrowserItemModel;
            if( item == null )
            {
                return null;
            }

            return new string[] { item.Id };
        }

        public void Navigate(
            FrameworkElement srcControl, string srcItem, SelectionAdornerNavigationPoint navPoint, object navParam,
            out FrameworkElement targetControl, out string targetItem )
        {
            // An unlisted source item starts at -1, so After moves to index 0 and Before stays out
            // of range.
            int curIdx = GetPanelItemIndex( srcItem );
            if( curIdx >= 0 )
            {
                curIdx = virtualPanel.GetPaddedIndex( curIdx );
            }
            VirtualizingTilePanel panel = virtualPanel;
            switch( navPoint )
            {
                case SelectionAdornerNavigationPoint.Before:
                    // Before stops at the first slot instead of wrapping.
                    if( curIdx > 0 )
                    {
                        --curIdx;
                    }
                    break;

                case SelectionAdornerNavigationPoint.After:
                    ++curIdx;
                    break;

                case SelectionAdornerNavigationPoint.Top:
                    {
                        // Top and Bottom move by one row of the current width; moves past either
                        // end fall back to the source item below.
                        int numPerRow = panel.CalculateChildrenPerRow( panel.RenderSize.Width );
                        curIdx -= numPerRow;
                    }
                    break;

                case SelectionAdornerNavigationPoint.Bottom:
                    {
                        int numPerRow = panel.CalculateChildrenPerRow( panel.RenderSize.Width );
                        curIdx += numPerRow;
                    }
                    break;

                case SelectionAdornerNavigationPoint.First:
                    curIdx = 0;
                    break;

                case SelectionAdornerNavigationPoint.Last:
                    curIdx = panel.GetPaddedItemsCount() - 1;
                    break;

                case SelectionAdornerNavigationPoint.Same:
                    {
                        VisualItemPair<FrameworkElement, string> pair = navParam as VisualItemPair<FrameworkElement, string>;
                        int refIdx = GetPanelItemIndex( pair.DataItem as string );
                        if( refIdx >= 0 )
                        {
                            refIdx = panel.GetPaddedIndex( refIdx );
                        }

                        // Same moves one step toward the reference item's padded index, and stays
                        // put when the two are equal.
                        if( refIdx < curIdx )
                        {
                            --curIdx;
                        }
                        else if( refIdx > curIdx )
                        {
                            ++curIdx;
                        }
                    }
                    break;
            }

            BrowserItemModel candidateElement = null;
            if( curIdx >= 0 && panel.GetPaddedItemsCount() > curIdx )
            {
                candidateElement = panel.GetItemForPaddedItemIndex( curIdx ) as BrowserItemModel;
            }

            // No control is returned; when the target index is out of range or holds no item, the
            // source item is kept.
            targetControl = null;
            targetItem = ( candidateElement == null ) ? srcItem : candidateElement.Id;
        }

        #endregion
        #region utilities
        public IEnumerable<object> GetItemsInRectNew( Rect rect )
        {
            List<object> res = new List<object>();
            // Tests every listed item by computed geometry, not by what is rendered, so items
            // scrolled out of a virtualized view can still fall inside the lasso.
            foreach( object item in virtualPanel.Items )
            {
                if( GetItemRect( item ).IntersectsWith( rect ) )
                {
                    res.Add( item );
                }
            }
            return res;
        }

        public Rect GetItemRect( object item )
        {
            int itemIndex = virtualPanel.GetPaddedIndex( virtualPanel.GetItemIndex( item ) );

            // Rect.Empty never intersects, so unlisted items are never matched by
            // GetItemsInRectNew.
            if( itemIndex < 0 )
            {
                return Rect.Empty;
            }

            int childrenPerRow = Math.Max( 1, ( int )Math.Floor( virtualPanel.RenderSize.Width / virtualPanel.ChildSize.Width ) );
            return GetChildRect( itemIndex, childrenPerRow, 0.0 );
        }
        /// <summary>
        /// Callers pass a margin of 0.0, so the cell is the grid slot inset by 15% of
        /// ItemDisplaySize on the left, right and top and by 30% at the bottom. With a display size
        /// of 100, 120×140 tiles, index 5 and 4 per row, this gives row 1, column 1 and Rect(135,
        /// 155, 90, 95).
        /// </summary>
        Rect GetChildRect( int itemIndex, int childrenPerRow, double margin )
        {
            int row = itemIndex / childrenPerRow;
            int col = itemIndex % childrenPerRow;

            double offset1 = _SourceModel.ItemDisplaySize * 0.15;
            double offset2 = _SourceModel.ItemDisplaySize * 0.15;
            double offset3 = _SourceModel.ItemDisplaySize * 0.3;

            double x = margin + ( col * ( virtualPanel.ChildSize.Width + ( margin * 2.0 ) ) ) + offset2;
            double y = margin + ( row * ( virtualPanel.ChildSize.Height + ( margin * 2.0 ) ) ) + offset1;
            double width = virtualPanel.ChildSize.Width - offset2 - offset2;
            double height = virtualPanel.ChildSize.Height - offset1 - offset3;

            return new Rect( x, y, width, height );
        }
        #endregion
    }
}
