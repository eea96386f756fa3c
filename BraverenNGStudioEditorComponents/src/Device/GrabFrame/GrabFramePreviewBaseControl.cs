/*
 * Holds the shared video control, the grab-frame button and the live switch, and binds them
 * through DataContext to a GrabFrameBaseModel. InitComponents builds the three pieces; the
 * button's command and visibility and the switch's state bind to model properties by name. Model
 * change notifications named RunningCapture, StopCapture, CaptureFrameEnable and
 * CaptureFrameDisable swap the button label or its enabled state. StartPreview and UpdatePreview
 * refresh the video control and then call an overridable no-input label hook.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.LocalizationTools;
using Braveren.NGStudio.EditorComponents.Import.Controls.VideoControls;
using Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.Layout;

namespace Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame
{
  public abstract class GrabFramePreviewBaseControl : UserControl
  {
    protected StateButton _grabFrameButton;
    public LiveSwitchControl _liveSwitchControl;

    public abstract ContentPresenter VideoContentPresenter { get; }

    private GrabFrameBaseModel Model
    {
      get { return DataContext as GrabFrameBaseModel; }
    }

    /// <summary>
    /// Each instance starts with the static VideoControl.Instance, so preview controls share one
    /// video control that views move in and out of their presenters.
    /// </summary>
    public VideoControl VideoControl = VideoControl.Instance;

    public GrabFramePreviewBaseControl()
    {
    }

    public virtual void InitComponents()
    {
      InitVideoControl();
      InitGrabFrameButton();
      InitLiveSwitchControl();
    }

    /// <summary>
    /// This is an empty hook; the base view calls it with the current frame count, including 0 on
    /// deactivation.
    /// </summary>
    public virtual void UpdateUI(int framesCount)
    {
      
    }

    public void StartPreview()
    {
      // Unlike UpdatePreview, this also requests a new surface, which an aspect-ratio change
      // needs.
      VideoControl.Update();
      VideoControl.SetNewSurface();
      UpdateNoinputLabel();
    }

    public void UpdatePreview()
    {
      VideoControl.Update();
      UpdateNoinputLabel();
    }

    public void AddModelPropertyChanged()
    {
      if (Model != null)
      {
        // Each subscription first resets capture to Start with auto-capture off, so a reactivated
        // model begins idle.
        Model.CaptureState = AutoCaptureState.Start;
        Model.IsAutoCapture = false;
        Model.PropertyChanged += OnModelPropertyChanged;
      }
    }

    public void RemoveModelPropertyChanged()
    {
      if (Model != null)
      {
        Model.PropertyChanged -= OnModelPropertyChanged;
      }
    }

    private void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Names are compared as literal strings; any other name is ignored.
      if (e.PropertyName == "RunningCapture")
      {
        _grabFrameButton.Content = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.TaskManagement.StopCapture");
        return;
      }

      if (e.PropertyName == "StopCapture")
      {
        _grabFrameButton.Content = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GrabFrame.CaptureFrame");
        return;
      }

      if (e.PropertyName == "CaptureFrameEnable")
      {
        try
        {
          _grabFrameButton.IsEnabled = true;
          // One strange phenomenon: sometimes grabframebutton isenabled is true, but it doesn't work in the UI
          // Recreating the button fixes that issue.
          if (!_grabFrameButton.IsEnabled)
          {
            _grabFrameButton = null;
            InitGrabFrameButton();
          }
        }
        catch (System.Exception)
        {
          
        }
      }
      else if (e.PropertyName == "CaptureFrameDisable")
      {
        try
        {
          _grabFrameButton.IsEnabled = false;
        }
        catch (System.Exception)
        {

        }
      }
    }

    public void OnAspectRatioChanged(object sender, System.EventArgs e)
    {
      // The aspect-ratio event is marshalled onto the video control's dispatcher before the full
      // StartPreview runs.
      VideoControl.Dispatcher.BeginInvoke(new System.Threading.ThreadStart(StartPreview), null);
    }

    protected virtual void UpdateNoinputLabel()
    {
    }

    protected virtual void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // Keeps the video control pointed at the current model's VideoControler.
      VideoControl.DataContext = Model.VideoControler;
    }

    protected virtual void SwitchToLiveMode()
    {
      VideoControl.DataContext = Model.VideoControler;
      VideoControl.Visibility = Visibility.Visible;
    }

    protected virtual void InitVideoControl()
    {
      VideoControl.IsFullScreenModeAllowed = true;
      VideoControl.IsAudioMeterVisible = false;
    }

    protected virtual void InitGrabFrameButton()
    {
      // The button starts in state 0 with the capture label; OnModelPropertyChanged later swaps
      // the label between capture and stop.
      _grabFrameButton = new StateButton
      {
        Style = (Style)FindResource("BottomBarRecordStateButtonStyle"),
        State = 0,
        Padding = new Thickness(15, 4, 15, 4),
        HorizontalAlignment = HorizontalAlignment.Center,
        Content =
          LocalizationHelper.GetString(
            "Braveren.NGStudio.EditorComponents.Import.GrabFrame.CaptureFrame"),
        Width = 160
      };

      CustomToolTipService.SetContent(_grabFrameButton,
            LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GrabFrame.CaptureFrame.CustomToolTip.Content"));
      CustomToolTipExtension.AttachToolTip(_grabFrameButton);

      // No Source is set, so the command path resolves against the inherited DataContext, which
      // the base view sets to the model.
      var commandBinding = new Binding("CmdGrabFrame");
      _grabFrameButton.SetBinding(ButtonBase.CommandProperty, commandBinding);
      // The button is collapsed whenever LiveMode is false, so frames can only be grabbed in live
      // mode.
      var visibilityBinding = new Binding("LiveMode")
      { Mode = BindingMode.OneWay, Converter = new BooleanToVisibilityConverter() };
      _grabFrameButton.SetBinding(VisibilityProperty, visibilityBinding);
    }

    protected virtual void InitLiveSwitchControl()
    {
      // The switch starts disabled; the base view enables it once frames exist.
      _liveSwitchControl = new LiveSwitchControl
      {
        IsEnabled = false
      };
      // Two-way, so flipping the switch writes LiveMode back to the model.
      var liveModeBinding = new Binding("LiveMode")
      { Mode = BindingMode.TwoWay };
      _liveSwitchControl.SetBinding(LiveSwitchControl.IsLiveStateProperty, liveModeBinding);
    }

    public void DeinitializeComponents()
    {
      // Only the switch state and button visibility bindings are cleared; the command binding
      // stays in place.
      BindingOperations.ClearBinding(_liveSwitchControl, LiveSwitchControl.IsLiveStateProperty);
      BindingOperations.ClearBinding(_grabFrameButton, VisibilityProperty);
    }
  }
}
