/*
 * Drives an inline media preview for one browser item, putting a player view and a transport
 * (scrubber) view into two Decorator containers supplied by the caller. SetState is the single
 * entry point: the target state decides which containers are shown and whether playback is
 * stopped, started or rewound, and only then is the new state stored and StateChanged raised. The
 * player model and both views are created lazily on first use and are discarded when the item goes
 * Inactive, so the next show rebuilds them. A static reference to the last instance that showed
 * its preview lets a newly shown preview deactivate the previous one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Braveren.NGStudio.Api;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;
using Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell;

namespace Braveren.NGStudio.EditorComponents.Import.Browser
{
    internal class BrowserItemThumbnailPreview
    {
        /// <summary>
        /// Uninitialized exists only before Init, which moves the instance to Inactive.
        /// </summary>
        public enum State
        {
            Uninitialized,
            Inactive,
            ReadySave,
            ReadyReset,
            ReadyShowPreview,
            Playing,
            Scrubbing,
        }

        private IPreviewMediaPlayerModel _previewModel = null;
        private IView _previewView = null;
        private IView _scrubberView = null;
        private IImportObject _viewedObject = null;
        /// <summary>
        /// While SetState's switch runs, this still holds the previous state, because it is
        /// assigned only after the side effects.
        /// </summary>
        private State _state = State.Uninitialized;
        private Decorator _previewContainer;
        private Decorator _scrubberContainer;

        /// <summary>
        /// Shared by all instances. Hiding does not clear it, which is harmless: SetState(Inactive)
        /// on an already Inactive instance returns early.
        /// </summary>
        private static BrowserItemThumbnailPreview _activePreview = null;

        public System.Action<State> StateChanged;
        public bool IsPlaying { get { return _previewModel != null && CurrentState == State.Playing; } }
        /// <summary>
        /// Also true while Playing, so active playback counts as scrubbing. It is false whenever no
        /// model exists.
        /// </summary>
        public bool IsScrubbing { get { return _previewModel != null && (CurrentState == State.Playing || CurrentState == State.Scrubbing); } }

        /// <summary>
        /// call only once after creating
        /// </summary>
        /// <param name="previewedItem"></param>
        /// <param name="previewContainer"></param>
        /// <param name="scrubberContainer"></param>
        public void Init(BrowserItemModel previewedItem, Decorator previewContainer, Decorator scrubberContainer)
        {
            // Resolves the item's import object now; the file path is read from it later, when the
            // preview view is built.
            this.PreviewedItem = previewedItem;
            this._previewContainer = previewContainer;
            this._scrubberContainer = scrubberContainer;
            // Going from Uninitialized to Inactive hides both containers and runs Shutdown, which
            // does nothing yet because no model exists.
            SetState(State.Inactive);
        }

        private void Shutdown()
        {
            // Errors from the model's own shutdown are swallowed so the references are still
            // cleared. The views are cleared too, so they are rebuilt against the next model and
            // not the discarded one.
            if (_previewModel != null)
            {
                try
                {
                    _previewModel.Shutdown();
                }
                catch (Exception)
                { 
                }
                _previewModel = null;
            }
            _previewView = null;
            _scrubberView = null;
        }

        public State CurrentState { get { return _state; } }

        public void SetState(State state)
        {
            // Repeating the current state does nothing and raises no StateChanged. This also stops
            // the mutual deactivation in ShowPreview from looping.
            if (_state == state)
            {
                return;
            }
            switch (state)
            {
                case State.Inactive:
                    {
                        HideScrubber();
                        HidePreview();
                        Shutdown();
                        break;
                    }
                case State.ReadySave:
                    {
                        HideScrubber();
                        HidePreview();
                        break;
                    }
                case State.ReadyReset:
                    {
                        // Reading PreviewModel creates the model if needed, so this check can
                        // build one when the previous state was not ReadyShowPreview. Example: if
                        // Position equals EndPos, ResetToStart stops the model and sets Position
                        // to MTime.Zero before the scrubber is shown.
                        if (_state == State.ReadyShowPreview || PreviewModel.Position == PreviewModel.EndPos)
                        {
                            // we we're scrubbing already, reset to start before once more showing the scrubber.
                            ResetToStart();
                        }
                        ShowScrubber();
                        HidePreview();
                        break;
                    }
                case State.ReadyShowPreview:
                    {
                        // Leaving Playing stops playback but keeps the current position, unlike
                        // ResetToStart.
                        if (_state == State.Playing)
                        {
                            Stop();
                        }
                        ShowScrubber();
                        ShowPreview();
                        break;
                    }
                case State.Playing:
                    {
                        ShowScrubber();
                        ShowPreview();
                        // Play does nothing if building the model failed inside PreviewElement.
                        Play();
                        break;
                    }
                case State.Scrubbing:
                    {
                        // while scrubbing, we're not playing
                        if (_state == State.Playing)
                        {
                            Stop();
                        }
                        ShowScrubber();
                        ShowPreview();
                        break;
                    }
            }
            _state = state;
            // Listeners receive the new state after the containers and playback already match it.
            StateChanged?.Invoke(state);
        }

        public BrowserItemModel PreviewedItem
        {
            set
            {
                _viewedObject = value.SourceModel.GetItem(value.Id);
            }
        }

        public UIElement PreviewElement
        {
            get
            {
                // Any failure while building returns null, leaving the container empty instead of
                // throwing. If the failure happens before the view is stored, the next access
                // tries again.
                if (_previewView == null)
                {
                    try
                    {
                        InitPreviewModel();

                        string path = _viewedObject.Record.FilePathRequest.FilePath;
                        _previewModel.SetFile(path);

                        _previewView = ModelViewManager.GetView(_previewModel, new MvViewHint(MvExpertLevel.Expert, "Inlay"));
                        _previewView.Initialize(new MVCInfo());
                    }
                    catch
                    {
                        return null;
                    }
                }
                return _previewView.UIElement;
            }
        }

        public IPreviewMediaPlayerModel PreviewModel
        {
            get
            {
                // Reading this property creates and initializes the model as a side effect.
                InitPreviewModel();
                return _previewModel;
            }
        }

        public UIElement ScrubberElement
        {
            get
            {
                if (_scrubberView == null)
                {
                    try
                    {
                        InitPreviewModel();
                        // The transport view is built from the same model instance as the preview
                        // view.
                        _scrubberView = ModelViewManager.GetView(_previewModel, new MvViewHint(MvExpertLevel.Expert, "Transport"));
                        _scrubberView.Initialize(new MVCInfo());
                    }
                    catch
                    {
                        return null;
                    }
                }
                return _scrubberView.UIElement;
            }
        }
        private void InitPreviewModel()
        {
            if (_previewModel != null)
            {
                return;
            }
            _previewModel = ClassTypeImplementingInterface.CreateInstance<IPreviewMediaPlayerModel>();
            _previewModel.Initialize(new MVCInfo());
            // we don't want to play in fullscreen.
            _previewModel.M_Player.EnableDoubleClick = false;
        }
        private void ShowScrubber()
        {
            // Reading ScrubberElement may build the view; a null result leaves the container
            // visible but empty.
            _scrubberContainer.Child = ScrubberElement;
            _scrubberContainer.Visibility = Visibility.Visible;
        }
        private void HideScrubber()
        {
            _scrubberContainer.Child = null;
            // Hidden keeps the scrubber's layout space, whereas HidePreview uses Collapsed and
            // gives the space up.
            _scrubberContainer.Visibility = Visibility.Hidden;
        }
        private void ShowPreview()
        {
            // The other instance is set to Inactive, which hides its containers and shuts down its
            // model before this preview is shown.
            if (_activePreview != null && _activePreview != this)
            {
                _activePreview.SetState(State.Inactive);
            }
            _previewContainer.Child = PreviewElement;
            _previewContainer.Visibility = Visibility.Visible;
            _activePreview = this;
        }
        private void HidePreview()
        {
            _previewContainer.Child = null;
            _previewContainer.Visibility = Visibility.Collapsed;
        }

        public void Stop()
        {
            if (_previewModel == null)
            {
                return;
            }
            _previewModel.Stop();
        }

        public void ResetToStart()
        {
            if (_previewModel == null)
            {
                return;
            }
            _previewModel.Stop();
            // Stopping first and then moving the transport to zero leaves the player at the start
            // and not running.
            _previewModel.M_Transport.Position = MTime.Zero;
        }

        public void Play()
        {
            if (_previewModel == null)
            {
                return;
            }
            _previewModel.Play();
        }
    }
}
