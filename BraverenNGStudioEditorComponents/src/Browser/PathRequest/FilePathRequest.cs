using System;
using System.ComponentModel;
using System.Threading;
using System.IO;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.DeviceItems;
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.Browser.PathRequest
{
  /// <summary>
  /// Request for a file that is already on local disk: it is complete from the start, so Start and
  /// Stop do nothing and StateChanged is never raised.
  /// </summary>
  internal class FilePathRequest : IFilePathRequest
  {
    private string _filePath;
    private FilePathRequestState _state;

    public FilePathRequest(string recordId)
    {
      _filePath = recordId;
      _state = FilePathRequestState.Complete;
    }

    public FilePathRequestState State
    {
      get { return _state; }
    }

    public string FilePath
    {
      get { return _filePath; }
    }

    #region IFilePathRequest Members

    //No-operation
    public event EventHandler StateChanged;
    public void Start()
    { ; }
    public void Stop()
    { ; }

    #endregion
  }

  /// <summary>
  /// Copies a file from a portable device into a local cache on a background thread. FilePath
  /// points to the cached copy, and StateChanged reports each state change.
  /// </summary>
  internal class WpdFilePathRequest : IFilePathRequest
  {
    private FilePathRequestState _state;
    private string _filePath;
    private string _destinationDirectory;
    private WpdFileDeviceItem _wpdFileDeviceItem;
    private BackgroundWorker _backgroundWorker;
        private static ISettings _settings;

    private Thread _thread;

        static WpdFilePathRequest()
        {
            _settings = PublicInterface.Get<ISettings>();
        }

    public WpdFilePathRequest(WpdFileDeviceItem wpdFileDeviceItem)
    {
      _wpdFileDeviceItem = wpdFileDeviceItem;
      _state = FilePathRequestState.Stopped;

      // Each item has a cache folder named after its identifier, so files of the same name from
      // other folders or devices never share one copy.
      _destinationDirectory = _settings.ExpandSymbolicPath("?{UserCompanyVersData}WpdCache/")
        + string.Join("_", _wpdFileDeviceItem.Identifier.Split(Path.GetInvalidFileNameChars())) + "/";
      _filePath = string.Format("{0}{1}{2}", _destinationDirectory, _wpdFileDeviceItem.Name, 
        _wpdFileDeviceItem.Extension);

      // A copy already cached by an earlier session or request makes this request complete at
      // once, with no transfer.
      if(File.Exists(_filePath))
      {
        _state = FilePathRequestState.Complete;
      }
    }

    public FilePathRequestState State
    {
      get { return _state; }
    }

    public string FilePath
    {
      get { return _filePath; }
    }

    public event EventHandler StateChanged;

    /// <summary>
    /// Runs on the worker thread, so StateChanged is raised on that thread and not on the UI
    /// thread.
    /// </summary>
    private void PerformThread()
    {
      try
      {
        if(!File.Exists(_filePath))
        {
          if(!Directory.Exists(_destinationDirectory))
          {
            Directory.CreateDirectory(_destinationDirectory);
          }
          // The device writes a part file that takes the cache name only once it is whole, so a
          // stopped or failed transfer leaves nothing that a later request takes as complete.
          string partFilePath = _filePath + ".part";
          File.Delete(partFilePath);
          if(_wpdFileDeviceItem.Transfer(partFilePath))
          {
            File.Move(partFilePath, _filePath);
          }
        }
      }
      catch(Exception e) when (!(e is ThreadAbortException))
      {
        // A device that is gone or a copy that fails leaves the request stopped, below.
      }
      _state = File.Exists(_filePath) ? FilePathRequestState.Complete : FilePathRequestState.Stopped;

      if(StateChanged != null)
      {
        StateChanged(this, EventArgs.Empty);
      }
    }

    public void Start()
    {
      // A request that is already complete will start again, but PerformThread skips the transfer
      // because the cached file exists.
      if(_state != FilePathRequestState.Running)
      {
        _state = FilePathRequestState.Running;
        _thread = new Thread(PerformThread);
        _thread.IsBackground = true;
        _thread.Start();
        if(StateChanged != null)
        {
          StateChanged(this, EventArgs.Empty);
        }
      }
    }

    public void Stop()
    {
      if(_state == FilePathRequestState.Running)
      {
        // Stop aborts the worker mid-transfer; only its part file can stay behind, never a
        // cached copy.
        _thread.Abort();

        _state = FilePathRequestState.Stopped;
        if(StateChanged != null)
        {
          StateChanged(this, EventArgs.Empty);
        }
      }
    }
  }
}
