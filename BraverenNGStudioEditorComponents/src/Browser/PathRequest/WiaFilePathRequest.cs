using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.DeviceItems;


namespace Braveren.NGStudio.EditorComponents.Import.Browser.PathRequest
{
    /// <summary>
    /// Copies one device file into a local cache folder on a background thread and reports the
    /// local path. The cache file name is the item name plus its extension, in a folder of the
    /// item's own, so items with the same name never share one cache file.
    /// </summary>
    internal class WiaFilePathRequest : IFilePathRequest
    {
        #region data
        private FilePathRequestState _state;
        private string _filePath;
        private string _destinationDirectory;
        private WiaFileDeviceItem _wiaFileDeviceItem;
        private BackgroundWorker _backgroundWorker;
        private static ISettings _settings;
        private Thread _thread;
        #endregion // data

        #region construction
        /// <summary>
        /// Settings are resolved once per process and shared by every request.
        /// </summary>
        static WiaFilePathRequest()
        {
            ISettings settings = PublicInterface.Get<ISettings>();
            _settings = settings;
        }

        public WiaFilePathRequest(WiaFileDeviceItem wiaFileDeviceItem)
        {
            _wiaFileDeviceItem = wiaFileDeviceItem;
            _state = FilePathRequestState.Stopped;
            _destinationDirectory = _settings.ExpandSymbolicPath("?{UserCompanyVersData}WiaCache/")
                + string.Join("_", _wiaFileDeviceItem.Identifier.Split(Path.GetInvalidFileNameChars())) + "/";
            _filePath = string.Format("{0}{1}{2}", _destinationDirectory, _wiaFileDeviceItem.Name,_wiaFileDeviceItem.Extension);
            
            // A file already in the cache counts as complete without any transfer.
            if (File.Exists(_filePath))
            {
                _state = FilePathRequestState.Complete;
            }
        }
        #endregion

        #region IFilePathRequest Members

        public FilePathRequestState State
        {
            get { return _state; }
        }

        public string FilePath
        {
            get { return _filePath; }
        }

        public event EventHandler StateChanged;

        #endregion
        
        /// <summary>
        /// Runs on the worker thread, so StateChanged fires on that thread. The existence check is
        /// repeated in case another request has already cached the file.
        /// </summary>
        void PerformThread()
        {
            try
            {
                if (!File.Exists(_filePath))
                {
                    if (!Directory.Exists(_destinationDirectory))
                    {
                        Directory.CreateDirectory(_destinationDirectory);
                    }

                    // The device writes a part file that takes the cache name only once it is
                    // whole, so a stopped or failed transfer leaves nothing taken as complete.
                    string partFilePath = _filePath + ".part";
                    File.Delete(partFilePath);
                    if (_wiaFileDeviceItem.Transfer(partFilePath))
                    {
                        File.Move(partFilePath, _filePath);
                    }
                }
            }
            catch (Exception e) when (!(e is ThreadAbortException))
            {
                // A device that is gone or a copy that fails leaves the request stopped, below.
            }
            _state = File.Exists(_filePath) ? FilePathRequestState.Complete : FilePathRequestState.Stopped;
            if (StateChanged != null)
            {
                StateChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Calling Start on a Complete request runs the thread again. That run finds the file and
        /// only raises Complete once more.
        /// </summary>
        public void Start()
        {
            if (_state != FilePathRequestState.Running)
            {
                _state = FilePathRequestState.Running;
                _thread = new Thread(PerformThread);
                _thread.IsBackground = true;
                _thread.Start();
                if (StateChanged != null)
                {
                    StateChanged(this, EventArgs.Empty);
                }
            }
        }

        public void Stop()
        {
            if (_state == FilePathRequestState.Running)
            {
                // An aborted transfer can leave only its part file, never a cached copy.
                _thread.Abort();
                _state = FilePathRequestState.Stopped;
                if (StateChanged != null)
                {
                    StateChanged(this, EventArgs.Empty);
                }
            }
        }
        
    }


}
