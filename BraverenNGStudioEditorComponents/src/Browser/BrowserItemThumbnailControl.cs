/*
 * Presents one import-browser item as a thumbnail with an import checkbox, a save (download)
 * button, a play button, an inline preview with a scrubber and a full-screen command. A
 * data-context change moves the event subscriptions from the old item model to the new one, and
 * hover and selection state then decide the border tag, the preview state and which button is
 * shown. The preview helper is created lazily, and only one item plays at a time because starting
 * playback writes the item's Id to the shared SourceModel.PlayedItemId, which every other item
 * watches. Locked media blocks playing and scrubbing, and StimulateActivation tries an activation
 * check at most once per attached locked model.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using System.Windows.Threading;
using System.ComponentModel;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.Import.Browser
{
    public partial class BrowserItemThumbnailControl : BrowserItemControlBase, IDisposable
    {
        /// <summary>
        /// _selected and _focused are combined by SetBorderState into the border's Tag string.
        /// </summary>
        private bool _selected;
        private bool _focused;
        /// <summary>
        /// Non-null and running only between a first left click on the preview and the end of the
        /// double-click interval; StopClickTimer sets it back to null.
        /// </summary>
        DispatcherTimer  _timer;
        private IImportSourceModel _currentSourceModel;
        /// <summary>
        /// Backing field of the lazy Preview property. Code that must not create a preview tests
        /// this field instead of reading Preview.
        /// </summary>
        BrowserItemThumbnailPreview _preview;
        private ModelCommand _cmdFullScreen;
        /// <summary>
        /// Becomes true once StimulateActivation has received a media object, and is reset to false
        /// when a new locked model is attached.
        /// </summary>
        private bool _isCodecCheckActivated;

        /// <summary>
        /// The change callback copies each new value into the checkbox, which keeps the checkbox in
        /// step with the source model's checked items.
        /// </summary>
        private static readonly DependencyProperty SelectForImportProperty = DependencyProperty.Register("SelectForImport", typeof(bool), typeof(BrowserItemThumbnailControl),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnSelectForImportChanged)));


        /// <summary>
        /// Falls back to Unknown when there is no item model or import object.
        /// </summary>
        private ImportItemAssetType ItemAssetType
        {
            get
            {
                return (ItemModel != null && ItemModel.ImportObject != null) ? ItemModel.ImportObject.Record.AssetType : ImportItemAssetType.Unknown;
            }
        }

        public BrowserItemThumbnailControl()
        {
            InitializeComponent();
            AddBinding(SelectForImportProperty, "SelectForImport");
            // The command's delegates read the preview and asset type at call time, so one
            // instance serves every item this control shows.
            _cmdFullScreen = new ModelCommand(new ModelCommandExecute(FullScreenExecute), new ModelCommandCanExecute(FullScreenCanExecute));
            // Lock images are looked up once at construction; FindResource throws if either key is
            // missing.
            SetLockImageFromResource();
        }

        /// <summary>
        /// Subscribed only while a locked item is attached; the feature id is ignored and any
        /// activation re-evaluates the content.
        /// </summary>
        private void DesktopFeatureActivated(uint featureId)
        {
            InvalidateContent();
        }
        
        protected override void OnInitialized(EventArgs e)
        {
            // Subscribed before base initialization so that the first data context assignment also
            // wires the model events.
            DataContextChanged += OnDataContextChanged;
            base.OnInitialized(e);
        }

        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Could not set StaticResource in XAML; throws an error while loading the 
            // BrowserThumbnail
            thumbnail.SetResourceReference(DelayLoadedImage.LoadProgressImageSourceProperty, "Skin02_SkinImportLoadingImage");
            // SetResourceReference keeps a dynamic link, so a skin change replaces these images.
            thumbnail.SetResourceReference(DelayLoadedImage.LoadFailedImageSourceProperty, "Skin02_SkinImportForbiddenImage");

            // Frozen image sources become read-only and can be shared across threads; images that
            // cannot be frozen are left as they are.
            if (thumbnail.LoadProgressImageSource != null && thumbnail.LoadProgressImageSource.CanFreeze)
            {
                thumbnail.LoadProgressImageSource.Freeze();
            }
            
            if (thumbnail.LoadFailedImageSource != null && thumbnail.LoadFailedImageSource.CanFreeze)
            {
                thumbnail.LoadFailedImageSource.Freeze();
            }

            base.OnLoaded(sender, e);
        }
        
        protected override void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // The same cleanup runs from Dispose, so unloading and disposing leave the control in
            // the same state.
            CleanUpResources();
            base.OnUnloaded(sender, e);
        }

        /// <summary>
        /// Removes every handler from the old model before wiring the new one, so a recycled
        /// control never reacts to events from an item it no longer shows.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var desktop = PublicInterface.Get<IDesktop>();
            var oldModel = e.OldValue as BrowserItemModel;
            var newModel = e.NewValue as BrowserItemModel;

            if (oldModel != null)
            {
                if (desktop != null)
                { 
                    // Removed for any old model even if it was not locked; removing a handler that
                    // was never added does nothing in C#.
                    desktop.FeatureActivated -= DesktopFeatureActivated;
                }

                oldModel.SourceModel.BrowserSelectionChanged -= OnSelectionChanged;
                oldModel.ImportObject.Record.FilePathRequest.StateChanged -= OnFilePathRequestStateChanged;
            }

            if (newModel != null)
            {
                // Only locked items listen for feature activation. The flag is reset so that the
                // activation check can run again for this item.
                if (desktop != null && newModel.ImportObject.IsMediaLocked)
                {
                    desktop.FeatureActivated += DesktopFeatureActivated;
                    _isCodecCheckActivated = false;
                }

                newModel.SourceModel.BrowserSelectionChanged += OnSelectionChanged;
                newModel.ImportObject.Record.FilePathRequest.StateChanged += OnFilePathRequestStateChanged;
            }
        }
        
        /// <summary>
        /// Any change to the browser selection stops a preview this control is playing.
        /// </summary>
        private void OnSelectionChanged(object sender, BrowserSelectionChangedEventArgs e)
        {            
            if (Preview.IsPlaying)
            {
                SetPreviewInactive();
                ItemModel.IsPlaying = false;
            }

            // Only the first selected item republishes its command; selecting items A then B gives
            // A's full-screen command.
            if (ItemModel != null && e.SelectedItems.Count > 0 && e.SelectedItems[0] == ItemModel.ImportObject)
            {
                UpdateSourceFullScreenCommand();
            }
        }

        private void OnSaveButtonClick(object sender, RoutedEventArgs e)
        {
            // A download is only started from the Stopped state; pressing again while it runs
            // or after it is done does nothing.
            if (ItemModel != null && ItemModel.ImportObject.Record.FilePathRequest.State == FilePathRequestState.Stopped)
            {
                // Start is the only entry into the download here; completion comes back through
                // OnFilePathRequestStateChanged.
                ItemModel.ImportObject.Record.FilePathRequest.Start();
            }
        }

        
        /// <summary>
        /// Runs the lock check only for locked media not checked yet. The flag is set only when the
        /// service returns a media object, so a null result lets the next click or drag try again.
        /// </summary>
        private void StimulateActivation()
        {
            if (ItemModel.ImportObject.IsMediaLocked && !_isCodecCheckActivated)
            {
                IMediaImportAccess importService = PublicInterface.Get<IMediaImportAccess>();
                IMediaObject test = importService.GetMediaObjectForFile(ItemModel.ImportObject.Record.FilePathRequest.FilePath);
                if (test != null)
                {
                    test.IsLocked(true);
                    _isCodecCheckActivated = true;
                }
            }
        }
        
        private void OnPlayButtonClick(object sender, RoutedEventArgs e)
        {
            StimulateActivation();
            // If the item is still locked after the check, the click does nothing.
            if (ItemModel.ImportObject.IsMediaLocked)
            {
                return;
            }

            // There are three cases: the player is running, so the preview switches to
            // ReadyShowPreview; the preview is in a playing state but the player is stopped, so
            // playback resumes; otherwise a new preview playback starts.
            if (Preview.PreviewModel.M_Player.IsPlaying)
            {
                Preview.SetState(BrowserItemThumbnailPreview.State.ReadyShowPreview);
            }
            else if (Preview.IsPlaying)
            {
                Preview.PreviewModel.Play();
            }
            else
            {
                // Dynamically set the 'playedId' so that when this m_player starts playing, any other one that was/is playing will stop
                SourceModel.PlayedItemId = ItemModel.Id;
                Preview.SetState(BrowserItemThumbnailPreview.State.Playing);

                // This only needs to be added for the case where the media has not yet been downloaded/cached
                Preview.PreviewModel.PropertyChanged += OnPropertyChanged;
            }
            // The command is republished because its CanExecute depends on whether the player is
            // playing.
            UpdateSourceFullScreenCommand();
            ApplySelectionFocus();
        }
        
        private void StartClickTimer()
        {
            _timer = new DispatcherTimer();
            // The interval is the system double-click time in milliseconds, so the timer decides
            // whether a click was single or double.
            _timer.Interval = TimeSpan.FromMilliseconds(System.Windows.Forms.SystemInformation.DoubleClickTime);
            _timer.Tick += OnClickTimerTick;
            _timer.Start();
        }

        /// <summary>
        /// A single click is confirmed here: a playing preview drops to ReadyShowPreview, and the
        /// timer is stopped so the tick runs only once.
        /// </summary>
        private void OnClickTimerTick(object sender, EventArgs e)
        {
            if (Preview.IsPlaying)
            {
                Preview.SetState(BrowserItemThumbnailPreview.State.ReadyShowPreview);
            }
            StopClickTimer();
        }

        private void StopClickTimer()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
        }

        /// <summary>
        /// The first click starts the timer and a second click within the interval cancels it. With
        /// a 500 ms double-click time, clicks at 0 and 300 ms never reach the tick, while a lone
        /// click at 0 ticks at 500 ms.
        /// </summary>
        private void OnPreviewThubnailLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((_timer != null) && _timer.IsEnabled)
            {
                StopClickTimer();
            }
            else
            {
                StartClickTimer();
            }
        }

        /// <summary>
        /// The play button stays hidden for the whole drag. Locked media cannot be scrubbed.
        /// </summary>
        private void OnScrubberMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ItemModel.ImportObject.IsMediaLocked)
            {
                return;
            }

            HidePlayButton();
            Preview.SetState(BrowserItemThumbnailPreview.State.Scrubbing);
        }

        private void OnScrubberMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ItemModel.ImportObject.IsMediaLocked)
            {
                return;
            }

            ShowPlayButton();
            // The preview returns to ReadyShowPreview only if it is still scrubbing, so a state
            // changed elsewhere during the drag is kept.
            if (Preview.IsScrubbing)
            {
                Preview.SetState(BrowserItemThumbnailPreview.State.ReadyShowPreview);
            }
        }

        private void OnScrubberMouseMove(object sender, MouseEventArgs e)
        {
            // Dragging across the scrubber also triggers the activation check, and the flag inside
            // StimulateActivation keeps it from repeating.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                StimulateActivation();
            }
        }

        protected override void OnSourceModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnSourceModelPropertyChanged(sender, e);
            // A change of display mode or size recomputes the item size before the view is
            // refreshed.
            if (e.PropertyName == "ItemDisplay" || e.PropertyName == "ItemDisplaySize")
            {
                ItemModel.UpdateSize();
                UpdateItemView();
            }
            else if (e.PropertyName == "CheckedItem")
            {
                // This is the path from source model to checkbox; OnCheckBoxClick covers the
                // reverse direction.
                SelectForImport = SourceModel.CheckedItems.Contains(ItemModel.Id);
            }
            else if (e.PropertyName == "PlayedItemId")
            {
                // Every item except the one named by PlayedItemId stops its active preview. When
                // item 7 starts, PlayedItemId becomes 7 and a playing item 3 turns inactive.
                if (IsPlayable && 
                    SourceModel.PlayedItemId != ItemModel.Id && 
                    Preview.IsPlaying &&
                    Preview.CurrentState != BrowserItemThumbnailPreview.State.Inactive)
                {
                    SetPreviewInactive();
                }
            }
        }
        
        /// <summary>
        /// Releases image sources, the border brush and the thumbnail's source object. The preview
        /// is deactivated only if one was created, so cleanup never creates one.
        /// </summary>
        private void CleanUpResources()
        {
            thumbnail.LoadProgressImageSource = null;
            thumbnail.LoadFailedImageSource = null;
            thumbnailControl.BorderBrush = null;
            thumbnail.SourceObject = null;

            if (_preview != null)
            {
                SetPreviewInactive();
            }
        }
        
        protected override void InitFromItemModelOverride()
        {
            UpdateItemView();
            // Hands the preview the holders it places its visuals in; IsPlaying is then reset
            // because a fresh preview does not play.
            Preview.Init(ItemModel, this.previewHolder, this.scrubberHolder);
            ItemModel.IsPlaying = false;

            if (ItemModel != null)
            {
                if (_currentSourceModel != ItemModel.SourceModel)
                {
                    _currentSourceModel = ItemModel.SourceModel;
                }
            }
        }

        /// <summary>
        /// Refreshes the model content and reads the checkbox state back from the source model; it
        /// does nothing until both models exist.
        /// </summary>
        private void UpdateItemView()
        {
            if (ItemModel == null || SourceModel == null)
            {
                return;
            }

            ItemModel.UpdateContent();
            SelectForImport = SourceModel.CheckedItems.Contains(ItemModel.Id);
        }

        protected override void ShowSelectedState(bool isSelected)
        {
            _selected = isSelected;
            SetBorderState(); 
        }

        /// <summary>
        /// The end-of-playback handler is removed before the state change, so a late event cannot
        /// reset a preview that is already inactive.
        /// </summary>
        private void SetPreviewInactive()
        {
            if (_preview != null)
            {
                Preview.PreviewModel.PropertyChanged -= OnPropertyChanged;
                Preview.SetState(BrowserItemThumbnailPreview.State.Inactive);
            }
        }

        /// <summary>
        /// Video and audio: a playing preview is left alone; when not playing, focus shows
        /// ReadyReset if the file is downloaded and ReadySave otherwise, and loss of focus
        /// deactivates. Other types: focus on a file not yet downloaded shows ReadySave, and every
        /// other case deactivates.
        /// </summary>
        private void SetPreviewStateByFocus(bool isFocused)
        {
            if (_preview == null)
            {
                return;
            }

            if (IsPlayable)
            {
                if (!Preview.IsPlaying)
                {
                    if (isFocused)
                    {
                        if (ItemModel.ImportObject.Record.FilePathRequest.State == FilePathRequestState.Complete)
                        {
                            Preview.SetState(BrowserItemThumbnailPreview.State.ReadyReset);
                        }
                        else
                        {
                            Preview.SetState(BrowserItemThumbnailPreview.State.ReadySave);
                        }
                    }
                    else
                    {
                        SetPreviewInactive();
                    }
                }
            }
            else
            {
                if (isFocused && ItemModel.ImportObject.Record.FilePathRequest.State != FilePathRequestState.Complete)
                {
                    Preview.SetState(BrowserItemThumbnailPreview.State.ReadySave);
                }
                else
                {
                    SetPreviewInactive();
                }
            }
        }

        /// <summary>
        /// Leaving hides both buttons and stops listening to the player. Entering a downloaded item
        /// listens to the player, syncs IsPlaying and shows play, and entering an item not yet
        /// downloaded shows save.
        /// </summary>
        protected override void ShowHoverState(bool isHovering)
        {
            _focused = isHovering;
            this.SetBorderState();
            SetPreviewStateByFocus(isHovering);

            if(!isHovering)
            {
                HidePlayButton();
                HideSaveButton();

                ((INotifyPropertyChanged)Preview.PreviewModel.M_Player).PropertyChanged -= M_PlayerPropertyChanged;
            }
            else if(ItemModel.ImportObject.Record.FilePathRequest.State == FilePathRequestState.Complete)
            {
                ((INotifyPropertyChanged)Preview.PreviewModel.M_Player).PropertyChanged += M_PlayerPropertyChanged;
                ItemModel.IsPlaying = Preview.PreviewModel.M_Player.IsPlaying;
                ShowPlayButton();
            }
            else
            {
                ShowSaveButton();
            }
        }

        /// <summary>
        /// Only video and audio count as playable; a missing model, import object or record gives
        /// false.
        /// </summary>
        private bool IsPlayable
        {
            get
            {
                if (ItemModel == null || ItemModel.ImportObject == null || ItemModel.ImportObject.Record == null)
                {
                    return false;
                }

                ImportItemAssetType type = ItemModel.ImportObject.Record.AssetType;
                return type == ImportItemAssetType.Video || type == ImportItemAssetType.Audio;
            }
        }

        /// <summary>
        /// The Tag ends up as one of four values: empty, "Selected", "Focused" or
        /// "SelectedFocused".
        /// </summary>
        private void SetBorderState()
        {
            string eventState = "";
            if (_selected) eventState = "Selected";
            if (_focused) eventState += "Focused";
            this.thumbnailControl.Tag = eventState;
        }
        
        private void SetLockImageFromResource()
        {
            this.thumbnail.LockedVideoImageSource =
                (ImageSource)FindResource(GetNotActivatedCodecImage(ImportItemAssetType.Video));
            this.thumbnail.LockedAudioImageSource =
                (ImageSource)FindResource(GetNotActivatedCodecImage(ImportItemAssetType.Audio));
        }

        /// <summary>
        /// A hidden control skips the update entirely, and a null record throws.
        /// </summary>
        protected override void UpdateContentFromObject(IImportObject item, bool forceReload)
        {
            if (this.Visibility != Visibility.Visible)
            {
                return;
            }

            ImportRecord record = item.Record;
            if (record == null)
            {
                throw new ArgumentNullException();
            }

            thumbnail.SetResourceReference(DelayLoadedImage.LoadProgressImageSourceProperty, GetProgressOrLoadImage(record.AssetType, false));
            SetLoadFailedImageSource(item);

            // The same object instance reloads only when forceReload is set. A different object
            // replaces the thumbnail only when forced, when there was no previous object, or when
            // the record Ids differ, so a new wrapper around the same record Id keeps its
            // thumbnail.
            if (thumbnail.SourceObject == item)
            {
                if (forceReload == true)
                {
                    thumbnail.Reload();
                }
            }
            else
            {
                IImportObject lastItem = thumbnail.SourceObject as IImportObject;
                if (forceReload || lastItem == null || lastItem.Record.Id != record.Id)
                {
                    thumbnail.SourceObject = item;
                }
            }

            UpdateItemView();
        }
        
        /// <summary>
        /// Locked items show the locked-codec image on failure, and other items show their
        /// asset-type image.
        /// </summary>
        private void SetLoadFailedImageSource(IImportObject item)
        {
            if (item.Record != null)
            {
                object loadFailedImage = item.IsMediaLocked ? GetNotActivatedCodecImage(item.Record.AssetType) : GetProgressOrLoadImage(item.Record.AssetType, true);
                thumbnail.SetResourceReference(DelayLoadedImage.LoadFailedImageSourceProperty, loadFailedImage);
            }
        }
        
        /// <summary>
        /// The starting name depends on isFailed, but each listed asset type overwrites it. Picture
        /// with isFailed true gives "Skin02_LibThumbImage_Image", while Project keeps
        /// "Skin02_LibThumbDownloadFail_Image".
        /// </summary>
        private static string GetProgressOrLoadImage(ImportItemAssetType type, bool isFailed)
        {
            string imageName = isFailed ? "Skin02_LibThumbDownloadFail_Image" : "Skin02_SkinImportForbiddenImage";
            switch (type)
            {
                case ImportItemAssetType.Audio:
                    imageName = "Skin02_LibThumbMusic_Image";
                    break;
                case ImportItemAssetType.Video:
                    imageName = "Skin02_LibThumbVideo_Image";
                    break;
                case ImportItemAssetType.Picture:
                    imageName = "Skin02_LibThumbImage_Image";
                    break;
                case ImportItemAssetType.Unknown:
                    imageName = "Skin02_LibThumbUnknown_Image";
                    break;
            }
            return imageName;
        }

        /// <summary>
        /// Only audio and video have locked images; for every other type the initial empty name is
        /// returned unchanged.
        /// </summary>
        private static string GetNotActivatedCodecImage(ImportItemAssetType type)
        {
            string imageName = string.Empty;
            switch (type)
            {
                case ImportItemAssetType.Audio:
                    imageName = "Skin02_LibThumbLockedAudio_Image";
                    break;
                case ImportItemAssetType.Video:
                    imageName = "Skin02_LibThumbLockedVideo_Image";
                    break;
            }

            return imageName;
        }

        /// <summary>
        /// Any read creates the preview, which is why cleanup and deactivation test _preview rather
        /// than this property.
        /// </summary>
        private BrowserItemThumbnailPreview Preview
        {
            get
            {
                return (_preview == null) ? (_preview = new BrowserItemThumbnailPreview()) : _preview;
            }
        }

        /// <summary>
        /// Writes the user's choice to the source model, which then raises CheckedItem and updates
        /// SelectForImport.
        /// </summary>
        private void OnCheckBoxClick(object sender, RoutedEventArgs e)
        {
            if (checkBox.IsChecked == true)
            {
                this.SourceModel.CheckItem(ItemModel.ImportObject.Record);
            }
            else
            {
                this.SourceModel.UnCheckItem(ItemModel.ImportObject.Record);
            }
        }

        public bool SelectForImport
        {
            get { return (bool)GetValue(SelectForImportProperty); }
            set { SetValue(SelectForImportProperty, value); }
        }

        /// <summary>
        /// Any object that is not this control type is ignored.
        /// </summary>
        private static void OnSelectForImportChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as BrowserItemThumbnailControl;
            if (control != null)
            {
                control.checkBox.IsChecked = (bool)e.NewValue;
            }
        }

        private void ShowPlayButton()
        {
            // Pictures and projects never show a play button.
            if (ItemAssetType == ImportItemAssetType.Picture || ItemAssetType == ImportItemAssetType.Project)
            {
                HidePlayButton();
                return;
            }
            // The play button is made visible only when neither button is visible yet.
            if (!(this.saveButton.IsVisible || this.playButton.IsVisible))
            {
                this.playButton.Visibility = Visibility.Visible;
            }
        }

        private void HidePlayButton()
        {
            if ((this.playButton.Visibility == Visibility.Collapsed))
            {
                return;
            }

            this.playButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Showing save also hides play, so the two buttons are not visible together through this
        /// path.
        /// </summary>
        private void ShowSaveButton()
        {
            if (this.saveButton.Visibility == Visibility.Visible)
            {
                return;
            }

            this.saveButton.Visibility = Visibility.Visible;
            HidePlayButton();
        }


        private void HideSaveButton()
        {
            if (this.saveButton.Visibility == Visibility.Collapsed)
            {
                return;
            }

            this.saveButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// FullScreenCommand is the same instance on every call, so the throwaway command that is
        /// never executable makes each call change the property value twice rather than assign an
        /// unchanged value.
        /// </summary>
        private void UpdateSourceFullScreenCommand()
        {
            if (SourceModel != null)
            {
                SourceModel.CmdFullScreenView = new ModelCommand(_ => { }, _ => false);
                SourceModel.CmdFullScreenView = FullScreenCommand;
            }
        }

        /// <summary>
        /// The picture opens as a modal window owned by this control's window, and only when it
        /// reports IsReady.
        /// </summary>
        private void ShowPictureFullScreen()
        {
            FullScreen.Picture picture = new FullScreen.Picture(ItemModel.ImportObject.Record.FilePathRequest.FilePath);

            if (picture.IsReady)
            {
                FullScreen.FullScreenWindow window = new FullScreen.FullScreenWindow();
                window.Owner = System.Windows.Window.GetWindow(this);
                window.ShowInTaskbar = false;
                window.Picture = picture;
                window.ShowDialog();
            }
        }

        public void Dispose()
        {
            CleanUpResources();
        }
        
        public ModelCommand FullScreenCommand
        {
            get { return _cmdFullScreen; }
        }

        /// <summary>
        /// Checks whether the <c>FullScreenCommand</c> may be executed
        /// given the <c>parameter</c> that will be passed to <c>Execute()</c> method.
        /// </summary>
        /// <returns>
        /// TRUE if allowed to execute the command, FALSE if not.
        /// </returns>
        private bool FullScreenCanExecute(object parameter)
        {
            // Preview is never null here because the getter creates it. Audio always gives false,
            // a paused video gives false, and a picture depends only on the player's own command.
            if (Preview == null || Preview.PreviewModel == null || 
                Preview.PreviewModel.M_Player == null || Preview.PreviewModel.M_Player.FullScreenCommand == null)
            {
                return false;
            }
            return Preview.PreviewModel.M_Player.FullScreenCommand.CanExecute(null) &&
                   (
                   ItemAssetType == ImportItemAssetType.Picture ||
                   (ItemAssetType == ImportItemAssetType.Video && Preview.PreviewModel.M_Player.IsPlaying)
                   );
        }

        /// <summary>
        /// Performs the <c>FullScreenCommand</c> action.
        /// </summary>
        private void FullScreenExecute(object parameter)
        {
            // Video goes to the player's full-screen command, pictures open their own window, and
            // other types do nothing.
            if (ItemAssetType == ImportItemAssetType.Video)
            {
                Preview.PreviewModel.M_Player.FullScreenCommand.Execute(null);
            }
            else if (ItemAssetType == ImportItemAssetType.Picture)
            {
                ShowPictureFullScreen();
            }
        }

        private void OnFilePathRequestStateChanged(object sender, EventArgs e)
        {
            // The work is queued onto the control's dispatcher at Send, the highest priority, so
            // the buttons are changed on the UI thread whichever thread raised the event.
            Dispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                // Only completion changes the buttons: the download is done, so save is swapped
                // for play.
                if (ItemModel != null && ItemModel.ImportObject.Record.FilePathRequest.State == FilePathRequestState.Complete)
                {
                    this.HideSaveButton();
                    this.ShowPlayButton();
                }
            }));
        }

        private void OnControlMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(checkBox);
            // Double-clicks strictly inside the checkbox or play button bounds, measured relative
            // to each, are ignored and left unhandled. With a 16×16 checkbox, a point at (5,5)
            // returns here.
            if (p.X > 0 && p.X < checkBox.ActualWidth && p.Y > 0 && p.Y < checkBox.ActualHeight)
            {
                return;
            }

            p = e.GetPosition(playButton);
            if (p.X > 0 && p.X < playButton.ActualWidth && p.Y > 0 && p.Y < playButton.ActualHeight)
            {
                return;
            }

            // Full screen opens on double-click for pictures, and for video only once the file is
            // downloaded; the event is marked handled either way.
            if (ItemAssetType == ImportItemAssetType.Picture || (ItemAssetType == ImportItemAssetType.Video && ItemModel.ImportObject.Record.FilePathRequest.State == FilePathRequestState.Complete))
            {
                FullScreenCommand.Execute(null);
            }
            e.Handled = true;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            /**
            * if preview is finished and is not looping 
            *    then stop preview
            */
            if (e.PropertyName == "IsPlayerAtEndPos" &&
                Preview.PreviewModel.IsPlayerAtEndPos &&
                Preview.PreviewModel.M_Transport.LoopState == LoopState.None &&
                !Preview.PreviewModel.M_Player.IsFullScreen)
            {
                // At the natural end of playback the preview resets and the command is
                // republished, since it is no longer executable while not playing.
                Preview.SetState(BrowserItemThumbnailPreview.State.ReadyReset);
                UpdateSourceFullScreenCommand();
            }
        }

        /// <summary>
        /// Subscribed only while a downloaded item is hovered. IsPlaying changes keep the model in
        /// sync and move the preview to Playing.
        /// </summary>
        private void M_PlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsPlaying")
            {
                ItemModel.IsPlaying = Preview.PreviewModel.M_Player.IsPlaying;
                if (Preview.PreviewModel.M_Player.IsPlaying)
                {
                    Preview.SetState(BrowserItemThumbnailPreview.State.Playing);
                }

                UpdateSourceFullScreenCommand();
            }
            else if (e.PropertyName == "IsFullScreen")
            {
                // On leaving full screen, a stopped player resets the preview, and the command is
                // republished in both cases.
                if (!Preview.PreviewModel.M_Player.IsFullScreen)
                {
                    if(!Preview.PreviewModel.M_Player.IsPlaying)
                    {
                        this.Preview.SetState(BrowserItemThumbnailPreview.State.ReadyReset);
                    }
                    UpdateSourceFullScreenCommand();
                }
            }
        }
    }
}
