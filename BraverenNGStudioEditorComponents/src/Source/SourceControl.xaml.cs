/*
 * Builds and maintains the import source panel's device buttons from the model's DeviceViewer. On
 * load, each eligible device gets a button through InitDevice and AddButton, which files it into
 * one of three collections by device group and keeps that collection sorted with
 * BraverenButtonComparer; unload tears buttons down through DeInitDevice. DeviceViewer connect and
 * disconnect notifications are queued onto the dispatcher to add or remove buttons at run time.
 * SelectedButton keeps at most one button Pressed and gives it the popup control registered for
 * its device type, while clicks switch the model's current device asynchronously. All SDigital
 * devices share one button tagged with the capture-video string instead of a device.
 */
namespace Braveren.NGStudio.EditorComponents.Import.Source
{
  using System;
  using System.Linq;
  using System.Threading;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Data;
  using System.Collections.Generic;
  using System.Windows.Media;
  using System.Collections.ObjectModel;
  using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
  using Braveren.AppFramework.WPF;
  using Braveren.NGStudio.EditorComponents.Import.Controls;
  using System.Windows.Input;
  using Braveren.AppFramework;
  using System.Windows.Media.Animation;
  using Braveren.LocalizationTools;
  using Braveren.NGStudio.Api;
  using Braveren.NGStudio.JohanssonTools;

  public partial class SourceControl : UserControl
  {
    /// <summary>
    /// GetButtonToolTip appends the member name to the localization key, so these names must match
    /// the resource key suffixes.
    /// </summary>
    private enum TooltipPart
    {
      Caption,
      Content,
      Link1,
      Link2
    }

    /// <summary>
    /// When true, ScanForMedia devices also get buttons on load and are torn down on unload.
    /// </summary>
    private bool _johanssonUIMode;
    private BraverenButton _selectedButton;

    public bool JohanssonUIMode
    {
      get { return _johanssonUIMode; }
      set { _johanssonUIMode = value; }
    }

    public SourceModel Model
    {
      get { return DataContext as SourceModel; }
    }

    public Dictionary<Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType, FrameworkElement> PopupControls
    {
      get { return _popupControls; }
    }

    /// <summary>
    /// Unsubscribing before subscribing keeps repeated DataContext changes from attaching
    /// OnDeviceViewerDeviceChanged twice to the same DeviceViewer.
    /// </summary>
    private void Register(bool state)
    {
      if (state)
      {
        Register(false);
        Model.DeviceViewer.DeviceChanged += OnDeviceViewerDeviceChanged;
      }
      else
      {
        Model.DeviceViewer.DeviceChanged -= OnDeviceViewerDeviceChanged;
      }
    }

    /// <summary>
    /// Subscribes only when the new DataContext is a SourceModel; OnUnloaded removes the
    /// subscription again.
    /// </summary>
    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (Model != null)
      {
        Register(true);
      }
    }

    public ObservableCollection<BraverenButton> ActualDeviceItems
    {
      get
      {
        return _actualDeviceItems;
      }
    }

    public ObservableCollection<BraverenButton> AbstractDeviceItems
    {
      get
      {
        return _abstractDeviceItems;
      }
    }

    public ObservableCollection<BraverenButton> VirtualDeviceItems
    {
      get
      {
        return _virtualDeviceItems;
      }
    }

    public BraverenButton SelectedButton
    {
      get { return _selectedButton; }
      // Releases the previous button to Normal, presses the new one, and hands it the popup
      // control registered for its device type; assigning the current value does nothing.
      set
      {
        if (value != _selectedButton)
        {
          if (_selectedButton != null)
          {
            _selectedButton.State = BraverenButton.ButtonState.Normal;
          }
          // The DVD / Blu-Ray label is shortened to "DVD" under the same edition and registration
          // check that makes GetButtonToolTip use the "DVD" key.
          if (value != null && value.Content != null && value.Content.ToString().Contains("DVD / Blu-Ray"))
          {
            if (BraverenStudio.IsPinnacleTypeStdOrPlus() || !BraverenStudio.GetIPPRegistration())
            {
              value.Content = "DVD";
            }
            _selectedButton = value;
          }
          else
            _selectedButton = value;
          if (_selectedButton != null)
          {
            _selectedButton.State = BraverenButton.ButtonState.Pressed;
            MediaDevice device = _selectedButton.Tag as MediaDevice;
            if (device != null && PopupControls.ContainsKey(device.Type))
            {
              FrameworkElement control = PopupControls[device.Type];
              // Resetting to null first makes the assignment a real change even when the button
              // already holds this control, so change handling runs again.
              _selectedButton.PopupContent = null;
              _selectedButton.PopupContent = control;
            }
          }
        }
      }
    }

    private Dictionary<Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType, FrameworkElement> _popupControls = new Dictionary<Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType, FrameworkElement>();
    /// <summary>
    /// This string instance is stored as the Tag of the shared SDigital button, and FindButton
    /// matches it by reference, so every lookup must pass this field.
    /// </summary>
    private string CaptureVideoTag = "Capture Video";
    private ObservableCollection<BraverenButton> _actualDeviceItems = new ObservableCollection<BraverenButton>();
    private ObservableCollection<BraverenButton> _abstractDeviceItems = new ObservableCollection<BraverenButton>();
    private ObservableCollection<BraverenButton> _virtualDeviceItems = new ObservableCollection<BraverenButton>();

    public SourceControl()
    {
      // Loaded is not attached here; OnSourceControlLoaded is presumably wired elsewhere.
      this.Unloaded += OnUnloaded;
      InitializeComponent();
    }

    /// <summary>
    /// Undoes the load work with the same ScanForMedia and Cloud filter; devices that never got a
    /// button are ignored, because DeInitDevice returns when GetButton finds nothing.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      Register(false);
      Model.PropertyChanged -= OnSourceModelPropertyChanged;
      foreach (MediaDevice device in Model.DeviceViewer.Devices)
      {
        if (device.Type != Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.ScanForMedia || JohanssonUIMode)
        {
          if (device.Type != Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.Cloud)
            DeInitDevice(device);
        }
      }
    }

    /// <summary>
    /// Creates buttons for the listed devices, then presses the button of the model's current
    /// device.
    /// </summary>
    private void OnSourceControlLoaded(object sender, RoutedEventArgs e)
    {
      Model.PropertyChanged += OnSourceModelPropertyChanged;
      foreach (MediaDevice device in Model.DeviceViewer.Devices)
      {
        if (device.Type != Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.ScanForMedia || JohanssonUIMode)
        {
          if (device.Type != Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.Cloud)
          {
            // MCLiveCapture gets a button only if it is installed or can still be obtained.
            if (!(device.Type == Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.MCLiveCapture &&
                (!PurchaseMCLiveCapture.IsInstalled() && !PurchaseMCLiveCapture.CanGetItem())))
            {
              // Only the first SDigital device creates the shared capture-video button; later ones
              // are skipped once it exists.
              if (!(device.Type == Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.SDigital &&
                   HasWebcamButton()))
              {
                InitDevice(device);
              }
            }
          }
        }
      }
      // If the current device has no button, the model falls back to the first listed device;
      // First() throws on an empty list, and if that device has no button either, nothing ends up
      // pressed.
      BraverenButton selectedButton = GetButton(Model.CurrentDeviceChanger.CurrentDevice);
      if (selectedButton == null)
      {
        Model.CurrentDeviceChanger.CurrentDevice = Model.DeviceViewer.Devices.First();
        selectedButton = GetButton(Model.CurrentDeviceChanger.CurrentDevice);
      }
      SelectedButton = selectedButton;
    }

    /// <summary>
    /// Removes the device's button from its group collection and detaches the three handlers that
    /// InitDevice attached.
    /// </summary>
    private void DeInitDevice(MediaDevice device)
    {
      if (device != null)
      {
        BraverenButton button = GetButton(device); //without this we try to detach the event handler for webCam in place of Video (in the case of CaptureVideoTag)
        if (button == null)
        {
          return;
        }

        // The shared capture-video button and its handlers stay while any SDigital device is still
        // listed in DeviceViewer.Devices.
        if (CaptureVideoTag.Equals(button.Tag))
        {
          // Multicam capture
          foreach (MediaDevice mediaItem in Model.DeviceViewer.Devices)
          {
            if (mediaItem.Type == Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.SDigital)
            {
              // still used by Video Device, don't detach the event
              return;
            }
          }
        }
        GetItemCollection(device.Group).Remove(button);
        button.Click -= OnDeviceButtonClick;
        device.DeviceChanged -= OnDeviceChanged;
        device.AutoFocusChangedEvent -= AutoFocusChanged;
      }
    }

    /// <summary>
    /// AddButton has already inserted the button into its sorted collection; every handler added
    /// here has a matching removal in DeInitDevice.
    /// </summary>
    private void InitDevice(MediaDevice device)
    {
      BraverenButton button = AddButton(device);
      button.Click += OnDeviceButtonClick;
      device.DeviceChanged += OnDeviceChanged;
      device.AutoFocusChangedEvent += AutoFocusChanged;
    }

    private void OnDeviceButtonClick(object sender, RoutedEventArgs e)
    {
      BraverenButton button = sender as BraverenButton;
      // A Wait cursor marks a switch still pending, so further clicks are ignored until the queued
      // work resets it to Arrow.
      if ((button != null) && (this.Cursor != Cursors.Wait) && (button.IsInstaller))
      {
        // May run a special action, such as launching MC LiveCapture, and return false so the
        // current device stays unchanged.
        if (!CanSwitchTo(button))
        {
          return;
        }

        MediaDevice device = null;
        // A string Tag stands for the shared capture-video button, which maps to the first
        // SDigital device in the list.
        if (button.Tag is string)
        {
          string tag = button.Tag as string;
          if (CaptureVideoTag.Equals(tag))
          {
            foreach (MediaDevice findDevice in Model.DeviceViewer.Devices)
            {
              if (findDevice.Type == Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.SDigital)
              {
                device = findDevice;
                break;
              }
            }
          }
        }
        else if (button.Tag is MediaDevice)
        {
          device = button.Tag as MediaDevice;
        }
        if (device != null)
        {
          // Clicking the active device, or clicking while the model rejects a change, leaves
          // everything as it is.
          if ((Model.CurrentDeviceChanger.CurrentDevice == device) || !Model.IsDeviceChangingValid())
          {
            return;
          }
          // The button is pressed and the cursor changed at once, while the model switch is queued
          // at Background priority so the UI can update before the switch runs.
          SelectedButton = button;
          this.Cursor = Cursors.Wait;

          this.Dispatcher.BeginInvoke(
              (ThreadStart)delegate()
              {
                Model.CurrentDeviceChanger.CurrentDevice = device;

                // After the switch, keyboard focus moves to the selected entry of the ItemPanel
                // list box in the button's template.
                if (SelectedButton.SelectedItem != null)
                {
                  try
                  {
                    ListBox itemPanel = SelectedButton.Template.FindName("ItemPanel", SelectedButton) as ListBox;
                    if (itemPanel != null)
                    {
                      ListBoxItem item = itemPanel.ItemContainerGenerator.ContainerFromIndex(itemPanel.SelectedIndex) as ListBoxItem;
                      if (item != null)
                      {
                        Keyboard.Focus(itemPanel);
                        FocusManager.SetFocusedElement(FocusManager.GetFocusScope(itemPanel), item);
                      }
                    }
                  }
                  catch (Exception ex)
                  {
                    // Focus failures are only logged; the cursor is still reset below.
                    ResDebug.wPrintf(997u, 0u, ex.Message);
                  }
                }
                this.Cursor = Cursors.Arrow;
              },
              System.Windows.Threading.DispatcherPriority.Background,
              null
          );
        }
      }
    }

    /// <summary>
    /// This function check if we can switch to another device. But also call callback function for some special button.
    /// </summary>
    private bool CanSwitchTo(BraverenButton button)
    {
      // IsInstaller is read again after the callback runs, so the result reflects any change the
      // callback made.
      if (!button.IsInstaller)
      {
        if (button.InstallerCallBack != null)
          button.InstallerCallBack();
      }

      if (!button.IsInstaller)
      {
        return false;
      }

      if (button.Name == "MCLiveCapture")
      {
        // Runs the active MovieEditor.Movie command before launching, then returns false so the
        // import device is not switched.
        ICommand command = CommandRegistry.GetActiveModelCommand("MovieEditor.Movie"); //stop editing before start MC Live Capture
        if (command != null)
        {
          command.Execute(null);
        }
        StartMCLiveCapture();
        return false;
      }

      return true;
    }

    /// <summary>
    /// Start the MC LiveCapture or maximize the window if MCLiveCaptureLauncher is running.
    /// </summary>
    private void StartMCLiveCapture()
    {
      if (BraverenStudio.IsMCLiveCaptureLaunched())
      {
        BraverenStudio.ShowMCLiveCaptureWindow();
        // Minimize the Pacino window so the MC LiveCapture window becomes visible.
        IDesktop desktop = PublicInterface.Get<IDesktop>();
        if (desktop != null)
          desktop.MinimalizeDeskTop();
      }
      else
      {
        // The launcher runs on its own thread and receives this control's Dispatcher as its
        // argument.
        Thread thread = new Thread(new ParameterizedThreadStart(PurchaseMCLiveCapture.StartMCLiveCapture));
        thread.Start(this.Dispatcher);
      }
    }

    /// <summary>
    /// Work is queued onto the control's dispatcher, so button collections only change on the UI
    /// thread.
    /// </summary>
    private void OnDeviceViewerDeviceChanged(object sender, DeviceChangeEventArgs e)
    {
      this.Dispatcher.BeginInvoke(
          System.Windows.Threading.DispatcherPriority.Normal,
          (ThreadStart)delegate()
          {
            if (e.State == DeviceManagement.DeviceState.Connected)
            {
              // Same rule as on load: a second SDigital device does not get a second capture-video
              // button.
              if (e.Device.Type == Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.SDigital &&
                  HasWebcamButton())
              {
                return;
              }
              InitDevice(e.Device);
            }
            else
            {
              DeInitDevice(e.Device);
              // If removal left no current device, the first listed device becomes current and its
              // button is pressed; First() throws when the list is empty.
              if (Model.CurrentDeviceChanger.CurrentDevice == null)
              {
                MediaDevice firstDevice = Model.DeviceViewer.Devices.First();
                Model.CurrentDeviceChanger.CurrentDevice = firstDevice;
                SelectedButton = GetButton(firstDevice);
              }
            }
          }
      );
    }

    /// <summary>
    /// Replays the state-change animation on the device's button; a device without a button gives
    /// null, which AnimateButton ignores.
    /// </summary>
    private void OnDeviceChanged(object sender, EventArgs e)
    {
      this.Dispatcher.BeginInvoke(
          System.Windows.Threading.DispatcherPriority.Normal,
          (ThreadStart)delegate()
          {
            MediaDevice device = sender as MediaDevice;
            if (device != null)
            {
              BraverenButton button = GetButton(device);
              AnimateButton(button);
            }
          }
      );
    }

    private void OnSourceModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // "RefreshButton" acts as a signal to press the current device's button again; a missing
      // device or button leaves the selection unchanged.
      if (e.PropertyName == "RefreshButton")
      {
        MediaDevice device = Model.CurrentDeviceChanger.CurrentDevice;
        if (device != null)
        {
          BraverenButton selectedButton = GetButton(device);
          if (selectedButton != null)
          {
            SelectedButton = selectedButton;
          }
        }
      }
    }

    /// <summary>
    /// Disables the whole control while the status is true and enables it again when it turns
    /// false.
    /// </summary>
    private void AutoFocusChanged(bool status)
    {
      IsEnabled = !status;
    }

    private void OnPurchaseMCL(object sender)
    {
      BraverenButton button = sender as BraverenButton;
      if (button == null)
        return;

      // Buttons not yet purchased open the purchase flow with no owner window and the "import"
      // context; purchased ones start the installer.
      if (!button.IsPurchase)
      {
        PurchaseMCLiveCapture.TryToPurchase((Window)null, "import");
      }
      else
      {
        PurchaseMCLiveCapture.TryToInstaller();
      }

    }

    /// <summary>
    /// Only the DeviceGroup collection is searched, and the Tag is compared by string value rather
    /// than by reference.
    /// </summary>
    private bool HasWebcamButton()
    {
      ObservableCollection<BraverenButton> devices = GetItemCollection(DeviceManagement.Devices.DeviceGroup.DeviceGroup);
      if (devices == null)
        return false;
      foreach (BraverenButton device in devices)
      {
        string tag = device.Tag as string;
        if (tag != null && tag == CaptureVideoTag)
          return true;
      }
      return false;
    }


    private BraverenButton AddButton(MediaDevice device)
    {
      BraverenButton button = new BraverenButton();
      // FileSystem buttons get a fixed 250 by 60 popup.
      if (device.Type == Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.FileSystem)
      {
        button.PopupHeight = 60;
        button.PopupWidth = 250;
      }
      String content;
      if (device is FileSystemDevice)
      {
        // The label uses the static ImportEnvironment.JohanssonUIMode, not this control's
        // JohanssonUIMode property.
        content = LocalizationHelper.GetString(ImportEnvironment.JohanssonUIMode ? "Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices.FileSystemDeviceDetector.Local Disk(Johansson)" : "Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices.FileSystemDeviceDetector.Local Disk(Pacino)");
      }
      else if (device.Type == Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.SDigital)
      {
        content = StringTranslator.GetString("Braveren.NGStudio.EditorComponents.Import.Source.CaptureVideo");
      }
      else
      {
        content = device.Name;
      }
      button.Content = content;
      // Tagging every SDigital button with the same string is what lets GetButton and
      // HasWebcamButton treat them as one button.
      if (device.Type == Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.SDigital)
        button.Tag = CaptureVideoTag;
      else
        button.Tag = device;
      button.StateDefaultIcon = GetButtonIcon(device);
      // MCLiveCapture buttons take their purchase and install state from PurchaseMCLiveCapture,
      // and the Name set here is what CanSwitchTo checks.
      if (device is MCLiveCaptureDevice)
      {
        button.IsPurchaseCallBack += PurchaseMCLiveCapture.IsPurchased;
        button.PurchaseClickEvent += OnPurchaseMCL;
        button.IsInstallerCallBack += PurchaseMCLiveCapture.IsInstalled;
        button.InstallerCallBack += PurchaseMCLiveCapture.TryToInstaller;
        button.Name = "MCLiveCapture";
      }

      String caption = GetButtonToolTip(device, TooltipPart.Caption);
      String content2 = GetButtonToolTip(device, TooltipPart.Content);
      // Only Link1 is used; it becomes the media link of the linked tooltip and is null when no
      // link is translated.
      String url = GetButtonToolTip(device, TooltipPart.Link1);

      CustomToolTipService.SetCaption(button, caption);
      CustomToolTipService.SetContent(button, content2);

      LinkedToolTipEx.SetCaption(button, caption);
      LinkedToolTipEx.SetContent(button, content2);
      LinkedToolTipEx.SetMediaCaption(button, StringTranslator.GetString("HelpTool.LinkedInfotips.Link1_Caption"));
      LinkedToolTipEx.SetMediaLink(button, url);

      // The whole collection is re-sorted after every add, so the new button lands next to its
      // device type.
      var col = GetItemCollection(device.Group);
      col.Add(button);
      SortDevices(col);
      AnimateButton(button);
      return button;
    }

    /// <summary>
    /// Rebuilds the collection in comparer order; OrderBy is stable, so buttons of the same type
    /// keep their insertion order, and observers see a reset followed by one add per button.
    /// </summary>
    private void SortDevices(ObservableCollection<BraverenButton> collection)
    {
      List<BraverenButton> buttons = collection.OrderBy(button => button, new BraverenButtonComparer()).ToList();
      collection.Clear();
      foreach (BraverenButton button in buttons)
      {
        collection.Add(button);
      }
    }

    /// <summary>
    /// Returns null for any group other than the three listed.
    /// </summary>
    private ObservableCollection<BraverenButton> GetItemCollection(Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices.DeviceGroup group)
    {
      ObservableCollection<BraverenButton> collection = null;
      switch (group)
      {
        case Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices.DeviceGroup.DeviceGroup:
          collection = ActualDeviceItems;
          break;
        case Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices.DeviceGroup.AbstractDeviceGroup:
          collection = AbstractDeviceItems;
          break;
        case Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices.DeviceGroup.VirtualDeviceGroup:
          collection = VirtualDeviceItems;
          break;
      }
      return collection;
    }

    /// <summary>
    /// Unlisted device types get a null icon; FindResource throws if a named resource is missing.
    /// </summary>
    private Geometry GetButtonIcon(MediaDevice device)
    {
      Geometry geometry = null;
      switch (device.Type)
      {
        case Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.DVDBD:
          geometry = this.FindResource("SkinDVDGeometry") as Geometry;
          break;
        case Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.Wia:
          geometry = this.FindResource("SkinImageGeometry") as Geometry;
          break;
        case Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.Project:
          geometry = this.FindResource("SkinProjectGeometry") as Geometry;
          break;
        case Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.PinnacleCaptureArray:
          geometry = this.FindResource("SkinPinnacleLogo") as Geometry;
          break;
        case Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.FileSystem:
        case Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.SDigital:
          geometry = this.FindResource("Skin02_Video2_Geometry") as Geometry;
          break;
        case Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.ScanForMedia:
          geometry = this.FindResource("SkinSearchGeometry") as Geometry;
          break;
        case Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.StopMotion:
          geometry = this.FindResource("Skin02_StopMotionGeometry") as Geometry;
          break;
        case Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.Aaf:
          geometry = this.FindResource("SkinEnhanceGeometry") as Geometry;
          break;
        case Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.Xml:
          geometry = this.FindResource("Skin02_Video2_Geometry") as Geometry;
          break;
        case Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.Cloud:
          geometry = this.FindResource("Skin02_Cloud_Geometry") as Geometry;
          break;
        case Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.MCLiveCapture:
          geometry = this.FindResource("Skin_MulticamCapture_Geometry") as Geometry;
          break;
      }
      return geometry;
    }

    private String GetButtonToolTip(MediaDevice device, TooltipPart tooltipPart)
    {
      // The key uses the enum name of the device type, for example
      // "...BraverenButton.Cloud.CustomToolTip.Caption".
      String part = String.Format("{0}", device.Type);
      // DVDBD uses the "DVD" key under the same check SelectedButton uses for its label, giving
      // for example "...BraverenButton.DVD.CustomToolTip.Link1".
      if (device.Type == Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.DVDBD)
      {
        if (BraverenStudio.IsPinnacleTypeStdOrPlus() || !BraverenStudio.GetIPPRegistration())
        {
          part = "DVD";
        }
      }

      String dictionaryKeyPrefix = String.Format("{0}.{1}.{2}.", "Braveren.NGStudio.EditorComponents.Import.Source.SourceControl.BraverenButton", part, "CustomToolTip");
      // The enum name is appended, so a Cloud device's Content part reads
      // "...BraverenButton.Cloud.CustomToolTip.Content".
      String dictionaryKey = String.Format("{0}{1}", dictionaryKeyPrefix, tooltipPart);

      // For Wia devices the caption is the device name itself, and the other parts are format
      // strings that receive the name as {0}.
      if (device.Type == Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.Wia)
      {
        if (tooltipPart == TooltipPart.Caption)
        {
          return device.Name;
        }
        else
        {
          return String.Format(LocalizationHelper.GetString(dictionaryKey), device.Name);
        }
      }
      else
      {
        switch (tooltipPart)
        {
          case TooltipPart.Link1:
          case TooltipPart.Link2:
            // Links are looked up in two steps: the key gives a second key, and that key's
            // translation is the URL; if the second lookup returns its input unchanged, no link
            // exists and null is returned.
            string localizedLink = StringTranslator.GetString(dictionaryKey);
            string translatedLink = StringTranslator.GetString(localizedLink);
            if (!translatedLink.Equals(localizedLink))
            {
              return translatedLink;
            }
            return null;
          default:
            // Caption and Content come from LocalizationHelper, while links come from
            // StringTranslator.
            return LocalizationHelper.GetString(dictionaryKey);
        }
      }
    }

    private void AnimateButton(BraverenButton button)
    {
      if (button != null)
      {
        // One shared storyboard resource is started with the button as its target, so each call
        // animates only that button.
        Storyboard buttonAnimation = (Storyboard)this.FindResource("ChangeStateButtonAnimation");
        buttonAnimation.Begin(button);
      }
    }

    private BraverenButton GetButton(MediaDevice device)
    {
      BraverenButton button = null;
      if (device != null)
      {
        ObservableCollection<BraverenButton> collection = GetItemCollection(device.Group);
        // Any SDigital device resolves to the shared capture-video button.
        if (device.Type      == Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType.SDigital)
        {
          button = FindButton(collection, CaptureVideoTag);
        }
        else
        {
          button = FindButton(collection, device);
        }
      }
      return button;
    }

    private BraverenButton FindButton(ObservableCollection<BraverenButton> collection, object tag)
    {
      BraverenButton button = null;
      foreach (BraverenButton item in collection)
      {
        // Tag and tag are both typed object, so == compares references; this works because Tag
        // holds the same device instance or the same CaptureVideoTag instance.
        if (item != null && item.Tag == tag)
        {
          button = item;
          break;
        }
      }
      return button;
    }
  }



  internal class ItemsCountToVisibilityConverter : IValueConverter
  {
    /// <summary>
    /// Maps an item count to Visible only when the count is 0, for example a count of 3 gives
    /// Collapsed; null gives Collapsed, and a value that is not a boxed int throws on the cast.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value == null)
        return Visibility.Collapsed;

      int count = (int)value;
      return count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // The converter is one-way only.
      throw new System.NotSupportedException();
    }
  }

}
