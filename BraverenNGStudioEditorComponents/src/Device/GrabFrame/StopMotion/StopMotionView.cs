/*
 * Connects the stop-motion model to its preview control and frame list. Initialize subscribes to
 * the preview control's timeline changes and to the model's playback, navigation, format and
 * live-mode events. Shutdown removes those handlers, calls base.Shutdown, tears down the transport
 * bindings and drops the preview control. Playback handlers disable the frame list and opacity
 * cell while an animation is prepared. They re-enable both and reselect the current frame on
 * pause, stop, animation end or play end. Frame-step and jump commands are marshalled to the UI
 * dispatcher and pause a running preview before moving the selection.
 */
using System;
using System.Threading;
using Braveren.NGStudio.EditorComponents.Import.Controls;
using Braveren.AppFramework;
using System.Windows;
using Braveren.AppFramework.WPF;
using Braveren.LocalizationTools;
using Braveren.NGStudio.EditorComponents.Import.Controls.VideoControls;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.Framework;

namespace Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.StopMotion
{
    public class StopMotionView : GrabFrameBaseView
    {
        public const string ViewId = "StopMotionView";
        StopMotionPreviewControl _previewControl;

        private int _sleepTime = 500;

        public String Description { get { return "StopMotion View"; } }

        protected override GrabFramePreviewBaseControl PreviewControl { get { return _previewControl; } }

        public override string ViewName { get { return ViewId; } }

        public StopMotionView()
        {
            _previewControl = new StopMotionPreviewControl();
            // Subscribed in the constructor rather than in Initialize, and removed in Shutdown
            // together with the Initialize subscriptions.
            _previewControl.AnimationEnded += OnAnimationEnded;
        }

        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);
            _previewControl.TimelineChanged += OnMediaTimelineChanged;

            // Each model subscription here has a matching removal in Shutdown, so adding a handler
            // means adding its removal there as well.
            DataModel.WaitingForVideoPreparationStarted += OnWaitingForVideoPreparationStarted;
            DataModel.VideoFileSavingEnded += OnVideoFileSavingEnded;
            DataModel.AnimationPauseExecuted += OnAnimationPauseExecuted;
            DataModel.AnimationStopExecuted += OnAnimationStopExecuted;
            DataModel.FrameForwardExecuted += OnFrameForwardExecuted;
            DataModel.FrameBackExecuted += OnFrameBackExecuted;
            DataModel.GoToStartExecuted += OnGoToStartExecuted;
            DataModel.GoToEndExecuted += OnGoToEndExecuted;
            DataModel.PreviewFrameChanged += OnCurrentFrameChanged;
            DataModel.VideoFormatChanged += OnVideoFormatChanged;
            DataModel.PlayExecuted += OnPlayExecuted;
            DataModel.PlayStopped += OnPlayEnded;
            DataModel.LiveModeChanging += OnLiveModeChanging;
        }

        public override void Shutdown()
        {
            _previewControl.TimelineChanged -= OnMediaTimelineChanged;
            _previewControl.AnimationEnded -= OnAnimationEnded;

            DataModel.WaitingForVideoPreparationStarted -= OnWaitingForVideoPreparationStarted;
            DataModel.VideoFileSavingEnded -= OnVideoFileSavingEnded;
            DataModel.AnimationPauseExecuted -= OnAnimationPauseExecuted;
            DataModel.AnimationStopExecuted -= OnAnimationStopExecuted;
            DataModel.FrameForwardExecuted -= OnFrameForwardExecuted;
            DataModel.FrameBackExecuted -= OnFrameBackExecuted;
            DataModel.GoToStartExecuted -= OnGoToStartExecuted;
            DataModel.GoToEndExecuted -= OnGoToEndExecuted;
            DataModel.PreviewFrameChanged -= OnCurrentFrameChanged;
            DataModel.VideoFormatChanged -= OnVideoFormatChanged;
            DataModel.PlayExecuted -= OnPlayExecuted;
            DataModel.PlayStopped -= OnPlayEnded;
            DataModel.LiveModeChanging -= OnLiveModeChanging;
            // Handlers are detached before base.Shutdown, and the preview control is dropped only
            // afterwards, so it still exists while base.Shutdown runs.
            base.Shutdown();

            if (_previewControl != null)
            {
                if (_previewControl._transportControl != null)
                {
                    _previewControl._transportControl.PrepareShutdown();
                }

                _previewControl.Peview_PART = null;
            }

            // After this point, any handler that dereferences _previewControl would throw, which
            // is why every subscription was removed first.
            _previewControl = null;
        }

        protected override void InitFullScreenPreview()
        {
            base.InitFullScreenPreview();

            // Onion-skin settings are loaded before the control becomes the opacity dialog's
            // DataContext, so the dialog binds to the stored values.
            InitScreenOnionControl();
            OpacityDialog.Instance.DataContext = _fullScreenOnionControl;
        }

        protected override void OnFramesUpdated(object sender, EventArgs e)
        {
            base.OnFramesUpdated(sender, e);

            // The as cast yields null when the presenter holds something other than a
            // VideoControl, and then both background branches are skipped.
            var videoControl = _previewControl.VideoContentPresenter.Content as VideoControl;

            // With no device selected and frames present, the no-input label is hidden and the
            // image grid gets an opaque black background. With zero frames, the background becomes
            // fully transparent and the label shows. A selected device leaves both unchanged.
            if (DataModel.CurrentPinnacleDevice == null && videoControl != null && DataModel.Frames.Count > 0)
            {
                videoControl.NoInputLabelVisibility = Visibility.Hidden;
                videoControl.ImageGrid.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 0, 0));
            }
            else if (DataModel.CurrentPinnacleDevice == null && videoControl != null && DataModel.Frames.Count == 0)
            {
                videoControl.ImageGrid.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0));
                videoControl.NoInputLabelVisibility = Visibility.Visible;
            }

            // Transport is enabled only with two or more frames; a count of 0 or 1 disables it.
            if (DataModel.Frames.Count > 1)
            {

                _previewControl._transportControl.IsEnabled = true;

            }
            else
            {
                _previewControl._transportControl.IsEnabled = false;
            }

        }

        protected override void OnModelActivated(object sender, EventArgs e)
        {
            base.OnModelActivated(sender, e);
            // Disabled on activation until OnFramesUpdated sees more than one frame.
            _previewControl._transportControl.IsEnabled = false;
        }

        protected override void StartPreview()
        {
            base.StartPreview();
            // The base preview starts first, then the preview control's own StartPreview runs.
            PreviewControl.StartPreview();
        }

        private StopMotionModel DataModel
        {
            get { return Model as StopMotionModel; }
        }

        private void OnMediaTimelineChanged(object sender, EventArgs e)
        {
            // Events whose arguments are not TimelineChangedEventArgs are ignored.
            TimelineChangedEventArgs args = e as TimelineChangedEventArgs;
            if (args == null)
            {
                return;
            }

            // RelativePosition is passed on the same scale that the go-to-start and go-to-end
            // handlers use, where 0.0 is the first frame and 1.0 the last.
            DataModel.SetCurrentFrame(args.RelativePosition);
            DataModel.UpdateCurrentFrameTimecode();
        }

        private void OnWaitingForVideoPreparationStarted(object sender, EventArgs e)
        {
            // Disables the frame list and opacity cell without touching the selection. It then
            // turns live mode off, if it is on, before the preview control prepares animation
            // playback.
            ChangeEnablity(false, false);

            if (DataModel.LiveMode)
            {
                DataModel.LiveMode = false;
            }
            _previewControl.InitAnimationPlay();
        }

        private void OnVideoFileSavingEnded(object sender, EventArgs e)
        {
        }

        private void OnPlayExecuted(object sender, EventArgs e)
        {
        }

        private void OnPlayEnded(object sender, EventArgs e)
        {
            _previewControl.OnPlayEnded();
            // The preview control is told first; then the frame list is re-enabled and moved to
            // the model's current frame.
            ChangeEnablity(true, true);
        }

        private void OnLiveModeChanging(object sender, EventArgs e)
        {
            // Entering live restarts the preview and swaps the media control for live video.
            // Leaving live hides the video with Hidden, which keeps its layout space, and shows
            // the media control again.
            if (DataModel.LiveMode)
            {
                StartPreview();
                _previewControl.VideoControl.Visibility = Visibility.Visible;
                _previewControl._mediaControl.Visibility = Visibility.Collapsed;
            }
            else
            {
                _previewControl.VideoControl.Visibility = Visibility.Hidden;
                _previewControl._mediaControl.Visibility = Visibility.Visible;
            }
        }

        private void OnAnimationPauseExecuted(object sender, EventArgs e)
        {
            _previewControl.PauseAnimation();
            ChangeEnablity(true, true);
        }

        private void OnAnimationStopExecuted(object sender, EventArgs e)
        {
            _previewControl.StopAnimationPlay();
            ChangeEnablity(true, true);

            // Stop also restarts the preview, which pause does not do.
            StartPreview();
        }

        private void OnFrameForwardExecuted(object sender, EventArgs e)
        {
            // Invoke at Send priority runs synchronously on the UI thread, so this handler returns
            // only after the selection has moved and the UI has been updated.
            _dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(() =>
            {
                _framesControl.SelectNextFrame();
                UpdateUI();
            }));
        }

        private void OnFrameBackExecuted(object sender, EventArgs e)
        {
            _dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new ThreadStart(() =>
            {
                _framesControl.SelectPreviousFrame();
                UpdateUI();
            }));
        }

        private void OnGoToStartExecuted(object sender, EventArgs e)
        {
            // BeginInvoke queues the work at Render priority and returns at once, unlike the
            // synchronous frame-step handlers.
            _dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
            {
                // Only a paused animation moves the model position to 0.0; in any other state only
                // the frame list selection changes.
                if (DataModel.AnimationState == MediaState.Paused)
                {
                    // When in animation state then animationplayer uses CurrentFrameRal time position to set display
                    DataModel.SetCurrentFrame(0.0); 
                    DataModel.UpdateCurrentFrameTimecode();
                }

                UpdateUI();
                _framesControl.SelectFirstFrame();
            }));
        }

        private void OnGoToEndExecuted(object sender, EventArgs e)
        {
            _dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new ThreadStart(() =>
            {
                // Mirror of the go-to-start handler, using position 1.0 and the last frame.
                if (DataModel.AnimationState == MediaState.Paused)
                {
                    // When in animation state then animationplayer uses CurrentFrameRal time position to set display
                    DataModel.SetCurrentFrame(1.0);
                    DataModel.UpdateCurrentFrameTimecode();
                }

                UpdateUI();
                _framesControl.SelectLastFrame();
            }));
        }

        private void UpdateUI()
        {
            // A playing preview is paused and the model marked Paused before the frame list is
            // synced to CurrentFrameIndex. In every case the preview control receives the frame
            // count.
            if (DataModel.PreviewState == MediaState.Playing)
            {
                _previewControl.PauseAnimation();
                DataModel.AnimationState = MediaState.Paused;
                _framesControl.SetSelection(DataModel.CurrentFrameIndex);
            }
            _previewControl.UpdateUI(DataModel.Frames.Count);
        }

        private void OnAnimationEnded(object sender, EventArgs e)
        {
            // The end of an animation leaves the model in Paused rather than Stopped. The frame
            // list is then unlocked and the current frame reselected.
            DataModel.AnimationState = MediaState.Paused;
            ChangeEnablity(true, true);
            
        }

        void OnVideoFormatChanged(object sender, EventArgs e)
        {
            // The stop-motion update runs only when the current device is not among the model's
            // device items.
            if (!DataModel.Device.Items.Contains(DataModel.CurrentPinnacleDevice))
            {
                PreviewControl.VideoControl.UpdateByStopMotion();
            }
        }

        private void OnCurrentFrameChanged(object sender, EventArgs e)
        {

        }

        private void ChangeEnablity(bool enable, bool setSelection)
        {

            _framesControl.IsEnabled = enable;
            _previewControl._opacityCell.IsEnabled = enable;

            if (setSelection)
            {
                // The selection jumps to CurrentFrameIndex only on request. Every caller here
                // passes the same value for both flags.
                _framesControl.SetSelection(DataModel.CurrentFrameIndex);
            }
        }

        private void InitScreenOnionControl()
        {
            ISettings appSettings = PublicInterface.Get<ISettings>();
            // Without the settings service or the full-screen onion control, the current values
            // stay unchanged. Otherwise, missing stored values fall back to 0.2 opacity and 2
            // visible images.
            if (appSettings != null && _fullScreenOnionControl != null)
            {
                _fullScreenOnionControl.ImagesOpacity = appSettings.ReadSettingDouble("ImportBrowser", "ImagesOpacity", 0.2);
                _fullScreenOnionControl.VisibleImagesCount = appSettings.ReadSettingDouble("ImportBrowser", "VisibleImagesCount", 2.0);

            }
        }

        public override void CreateChildViews()
        {
            base.CreateChildViews();

            StopMotionModel dataModel = Model as StopMotionModel;

            // The model's player is resolved to a view using the same view hint as this view.
            IView backgroundView = ModelViewManager.GetView(dataModel.M_Player as IModel, base.MvViewHint);

            // When no view is found, nothing is nested and InlayView is left unchanged.
            if (backgroundView != null)
            {
                // Player property changes are watched so that IsAssetLoaded can be re-announced on
                // this view as IsSourceSelected.
                backgroundView.Model.PropertyChanged += OnBasePlayerModelPropertyChanged;
                this.AddNestedView(backgroundView);
                dataModel.InlayView = backgroundView;
            }

        }

        private void OnBasePlayerModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // IsFullScreen is matched but ignored, and any other property name has no effect.
                case "IsFullScreen":
                    break;
                case "IsAssetLoaded":
                    OnPropertyChanged("IsSourceSelected");
                    break;
            }
        }
    }
}
