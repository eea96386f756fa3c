/*
 * Connects a frame-grabbing model to its preview control and frames strip. Initialize subscribes
 * to the model, task-manager and key events, and Shutdown removes them. Model activation binds
 * full-screen permission to LiveMode, starts the preview and disables audio on the video device
 * view. Deactivation restores that audio, clears the frames and stops the preview. Task-manager
 * state changes and video-signal events both end in PreviewControl.UpdatePreview. Subclasses
 * supply the concrete preview control.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.Controls.VideoControls;
using Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.Layout;
using Braveren.NGStudio.EditorComponents.Import.Device.VideoDevice;
using Braveren.NGStudio.EditorComponents.Import.TaskManagement;
using Dispatcher = System.Windows.Threading.Dispatcher;

namespace Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame
{
  public abstract class GrabFrameBaseView : DeviceView, System.ComponentModel.INotifyPropertyChanged
  {
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
      }
    }

    protected GrabFramesControl _framesControl;
    protected FramePreviewControl _fullScreenOnionControl;
    protected Dispatcher _dispatcher;

    protected abstract GrabFramePreviewBaseControl PreviewControl { get; }

    public override FrameworkElement UIElement
    {
      get { return PreviewControl; }
    }

    public override string ViewName
    {
      get { return null; }
    }

    public override void Initialize(MVCInfo info)
    {
      // DataModel and the DataContext assignments below read Model, so they come after
      // base.Initialize.
      base.Initialize(info);
      PreviewControl.InitComponents();
      UIElement.DataContext = Model;
      PreviewControl.DataContext = Model;
      _framesControl.DataContext = Model;
      // AddModelPropertyChanged reads the model from the preview control's DataContext, so it must
      // follow the assignment above.
      PreviewControl.AddModelPropertyChanged();
      PreviewControl.KeyDown += OnControlKeyDown;
      _framesControl.KeyDown += OnControlKeyDown;
      DataModel.Activated += OnModelActivated;
      DataModel.Deactivating += OnModelDeactivating;
      DataModel.Deactivated += OnModelDeactivated;
      DataModel.Refreshed += OnModelRefreshed;
      DataModel.FramesUpdatedEvent += OnFramesUpdated;

      (FindRootView().Model as ImportModel).TaskManager.StateChanged += TaskManager_StateChanged;
      // This runs last because InitFullScreenPreview reads DataModel.CmdGrabFrame.
      InitFullScreenPreview();
    }

    public override void Shutdown()
    {
      (FindRootView().Model as ImportModel).TaskManager.StateChanged -= TaskManager_StateChanged;
      PreviewControl.RemoveModelPropertyChanged();
      PreviewControl.DeinitializeComponents();
      PreviewControl.KeyDown -= OnControlKeyDown;
      _framesControl.KeyDown -= OnControlKeyDown;
      DataModel.Activated -= OnModelActivated;
      DataModel.Deactivating -= OnModelDeactivating;
      DataModel.Deactivated -= OnModelDeactivated;
      DataModel.Refreshed -= OnModelRefreshed;
      DataModel.FramesUpdatedEvent -= OnFramesUpdated;
      base.Shutdown();
      _framesControl = null;
    }

    public GrabFrameBaseView()
    {
      // Captures the dispatcher of the constructing thread; Dispatcher.FromThread returns null if
      // that thread has none.
      _dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
      _framesControl = new GrabFramesControl();
      // Unloading the strip clears the model's frames, which can happen before Shutdown.
      _framesControl.Unloaded += OnFramesControlUnloaded;
    }

    public FrameworkElement FramesControl
    {
      get { return _framesControl; }
    }

    protected GrabFrameBaseModel DataModel
    {
      get { return Model as GrabFrameBaseModel; }
    }
    
    protected virtual void InitFullScreenPreview()
    {
      _fullScreenOnionControl = new FramePreviewControl();
      if (Model is GrabFrameBaseModel dataModel)
      {
        dataModel.SetFramePreviewControl(_fullScreenOnionControl);
      }

      // Space on the video control fires the same grab command as the button.
      PreviewControl.VideoControl.InputBindings.Add(new InputBinding(DataModel.CmdGrabFrame, new KeyGesture(Key.Space)));
    }

    protected virtual void OnFramesUpdated(object sender, EventArgs e)
    {
      // With no frames there is nothing to review, so the live switch is disabled and the model is
      // forced back to live mode. The strip is shown once frames exist but is never hidden here.
      if (DataModel.Frames.Count == 0)
      {
        PreviewControl._liveSwitchControl.IsEnabled = false;
        DataModel.LiveMode = true;
        
      }
      else
      {
        PreviewControl._liveSwitchControl.IsEnabled = true;
        _framesControl.Visibility = Visibility.Visible;
      }

      PreviewControl.UpdateUI(DataModel.Frames.Count);
      // The strip is refreshed on every frames update, empty or not, so it reflects the current
      // index and count.
      _framesControl.UpdateFrames(DataModel.CurrentFrameIndex, DataModel.Frames.Count);
    }

    protected virtual void OnModelActivated(object sender, EventArgs e)
    {
      PreviewControl._liveSwitchControl.IsEnabled = false;
      // The device can be null, in which case aspect-ratio changes are not followed.
      if (DataModel.VideoControler.Device != null)
      {
        DataModel.VideoControler.Device.AspectRatioChanged += PreviewControl.OnAspectRatioChanged;
      }
      DataModel.VideoControler.SignalDetected += OnVideoSignalDetected;
      var binding = new Binding("LiveMode")
      { Mode = BindingMode.OneWay, Source = DataModel };
      // One-way binding: full-screen is allowed only while the model is in live mode;
      // OnModelDeactivated clears it.
      PreviewControl.VideoControl.SetBinding(VideoControl.IsFullScreenModeAllowedProperty, binding);
      StartPreview();
      DataModel.LiveMode = true;

      // Audio on the video device view is disabled while grabbing and restored in
      // OnModelDeactivating; a missing view is skipped.
      var view = FindRootView().FindView(VideoDeviceView.ViewId, true) as VideoDeviceView;
      view?.DisableAudio(true);
    }

    protected virtual void OnModelDeactivating(object sender, EventArgs e)
    {
      var view = FindRootView().FindView(VideoDeviceView.ViewId, true) as VideoDeviceView;
      view?.RestoreAudio();

      DataModel.VideoControler.SignalDetected -= OnVideoSignalDetected;
      if (DataModel.VideoControler.Device != null)
      {
        DataModel.VideoControler.Device.AspectRatioChanged -= PreviewControl.OnAspectRatioChanged;
      }
    }

    protected virtual void OnModelRefreshed(object sender, EventArgs e)
    {
      StartPreview();
    }

    protected virtual void StartPreview()
    {
      // Places the shared video control into this view's presenter and attaches the onion-skin
      // overlay created in InitFullScreenPreview.
      PreviewControl.VideoContentPresenter.Content = PreviewControl.VideoControl;
      PreviewControl.VideoControl.IsAudioMeterVisible = false;
      PreviewControl.VideoControl.OnionSkinControl = _fullScreenOnionControl;
    }

    protected virtual void StopPreview()
    {
      PreviewControl.VideoContentPresenter.Content = null;
      PreviewControl.VideoControl.OnionSkinControl = null;
    }

    private void OnControlKeyDown(object sender, KeyEventArgs e)
    {
      // Delete removes the selected frames only while the strip is enabled.
      if (e.Key == Key.Delete && _framesControl.IsEnabled)
      {
        DataModel.RemoveSelectedFrames();
      }
    }

    private void OnFramesControlUnloaded(object sender, RoutedEventArgs e)
    {
      DataModel.Frames.Clear();
      DataModel.VideoControler.SignalDetected -= OnVideoSignalDetected;
    }

    private void OnModelDeactivated(object sender, EventArgs e)
    {
      // Removes the LiveMode binding made in OnModelActivated before the frames are emptied and
      // the preview is detached.
      BindingOperations.ClearBinding(PreviewControl.VideoControl, VideoControl.IsFullScreenModeAllowedProperty);
      DataModel.Frames.Clear();
      PreviewControl.UpdateUI(0);
      StopPreview();
    }

    /// <summary>
    /// StateChanged may arrive off the UI thread, so the preview refresh is marshalled through the
    /// control's dispatcher. Only the Snapshot and StopMotion modes refresh the preview.
    /// </summary>
    private void TaskManager_StateChanged(object sender, EventArgs e)
    { 
      var taskManager = sender as TaskManager;
      // Other task modes leave the preview untouched.
      if (taskManager.Mode == TaskMode.Snapshot || taskManager.Mode == TaskMode.StopMotion)
      {
        PreviewControl.Dispatcher.BeginInvoke(new ThreadStart(UpdatePreview), null);
      }
    }

    private void OnVideoSignalDetected(object sender, EventArgs e)
    {
      UpdatePreview();
    }

    private void UpdatePreview()
    {
      // The null check guards a subclass whose preview control is not available.
      if (PreviewControl != null)
      {
        PreviewControl.UpdatePreview();
      }
    }
  }
}
