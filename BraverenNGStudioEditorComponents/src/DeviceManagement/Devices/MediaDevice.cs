using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.Import.TaskManagement;


namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices
{
  public enum DeviceGroup
  {
    NotExistent,
    DeviceGroup,
    AbstractDeviceGroup,
    VirtualDeviceGroup,
    // A remote server; no detector of this build finds one.
    Network
  }

  /// <summary>
  /// Flagged Events to capture when capturing h/w sources.
  /// </summary>
  [Flags]
  public enum DurationCaptureType
  {
    /// <summary>
    /// Unknown is -1, which sets every bit, so a HasFlag test on it is true for both Started and
    /// Ended.
    /// </summary>
    Unknown = -1,
    /// <summary>
    /// Manual is 0 and has no bit of its own, so it can only be matched by equality, never by a
    /// flag test.
    /// </summary>
    Manual = 0,
    Started = 1,
    Ended = 2
  }

  /// <summary>
  /// A source the importer shows: it has a name, an identifier, a list of items (sources,
  /// sub-devices, files) and the item selected in it.
  /// </summary>
  public abstract class MediaDevice
  {
    protected string _name;
    protected string _identifier;
    protected bool _isActivated;
    protected ObservableCollection<object> _items = new ObservableCollection<object>();
    private object _selectedItem;

    public MediaDevice(string name, string identifier)
    {
      _name = name;
      _identifier = identifier;
    }

    public string Name
    {
      get { return _name; }
      set { _name = value; }
    }

    public string Identifier
    {
      get { return _identifier; }
    }

    public abstract Braveren.NGStudio.Api.Import.DeviceManagement.DeviceType Type { get; }

    public abstract DeviceGroup Group { get; }

    /// <summary>
    /// True when only the device's items, not the device itself, can be worked with.
    /// </summary>
    public abstract bool OnlyItemsWorkable { get; }

    public bool IsActivated
    {
      get { return _isActivated; }
    }

    public ObservableCollection<object> Items
    {
      get { return _items; }
    }

    /// <summary>
    /// Setting a new item raises SelectedItemChanging, then SelectedItemChanged. A
    /// SelectedItemChanging handler refuses the change by setting IsSelectionChangingValid false.
    /// </summary>
    public object SelectedItem
    {
      get { return _selectedItem; }
      set
      {
        if (_selectedItem != value)
        {
          IsSelectionChangingValid = true;
          SelectedItemChanging?.Invoke(this, EventArgs.Empty);
          if (!IsSelectionChangingValid)
          {
            return;
          }
          _selectedItem = value;
          SelectedItemChanged?.Invoke(this, EventArgs.Empty);
        }
      }
    }

    /// <summary>
    /// The answer of the SelectedItemChanging handlers: whether the selection may change.
    /// </summary>
    public bool IsSelectionChangingValid { get; set; }

    public event EventHandler SelectedItemChanging;
    public event EventHandler SelectedItemChanged;
    public event EventHandler DeviceChanged;
    /// <summary>
    /// Raised with true while the camera of this device focuses automatically, false when done.
    /// </summary>
    public event Action<bool> AutoFocusChangedEvent;

    public virtual void Activate()
    {
      _isActivated = true;
    }

    public virtual void Deactivate()
    {
      _isActivated = false;
    }

    public virtual void Refresh()
    {
    }

    protected void RaiseDeviceChanged()
    {
      DeviceChanged?.Invoke(this, EventArgs.Empty);
    }

    protected void RaiseAutoFocusChanged(bool state)
    {
      AutoFocusChangedEvent?.Invoke(state);
    }

    /// <summary>
    /// Devices of one class with one identifier are the same device.
    /// </summary>
    public override bool Equals(object obj)
    {
      MediaDevice device = obj as MediaDevice;
      return device != null && device.GetType() == GetType() && device._identifier == _identifier;
    }

    public override int GetHashCode()
    {
      return _identifier == null ? 0 : _identifier.GetHashCode();
    }

    public override string ToString()
    {
      return _name ?? base.ToString();
    }
  }

}
