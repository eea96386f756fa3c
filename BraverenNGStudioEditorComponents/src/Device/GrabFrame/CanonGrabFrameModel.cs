/*
 * Drives a Canon camera through the EDSDK library to take a photo and save it as a file on the
 * host. TakePhoto finds the camera by its device description and makes it the current camera. It
 * sends output to the host, hooks an object event handler, queues the target file name and presses
 * the shutter. When the camera raises a transfer request for a new item, HandleObjectEvent pairs
 * the oldest queued name with that item handle. A background thread started in the constructor
 * drains those pairs every 100 ms and downloads each item to its file. The name queue and the
 * pending-download list are shared by the caller, the SDK callback and the worker thread, and
 * every access to them goes through one mutex; the worker runs until FinishTakePhoto clears the
 * enable flag.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using EDSDKLib;
using System.IO;
using System.Runtime.InteropServices;

namespace Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame
{
    public class CanonGrabFrameModel
    {
        /// <summary>
        /// Handle of the camera in use; TakePhoto releases the old handle before storing a new one.
        /// </summary>
        private IntPtr _currentCamera = IntPtr.Zero;
        /// <summary>
        /// Pending downloads keyed by target file path, each holding the directory-item handle from
        /// the SDK callback; being a SortedList, the worker downloads them in path order, not
        /// arrival order.
        /// </summary>
        private SortedList<string, IntPtr> _imageStreamList = new SortedList<string, IntPtr>();
        /// <summary>
        /// First-in, first-out queue of target paths waiting for the camera's transfer event; the
        /// first entry is matched to the next item that arrives.
        /// </summary>
        private List<string> _imageNameList = new List<string>();
        /// <summary>
        /// Guards both lists, which are touched from the calling thread, the SDK callback and the
        /// download thread.
        /// </summary>
        private Mutex _downloadMutex = new Mutex();
        /// <summary>
        /// Held in a field so the delegate handed to native code stays referenced while the SDK can
        /// still call it.
        /// </summary>
        private EDSDK.EdsObjectEventHandler _objectEventHandle;
        private Thread _downloadImageThread;
        /// <summary>
        /// Gates both whether TakePhoto acts and how long the download loop keeps running.
        /// </summary>
        private bool _isEnableTakePhoto;

        /// <summary>
        /// Passing false makes the worker thread exit at once and TakePhoto return OK without
        /// touching the camera.
        /// </summary>
        public CanonGrabFrameModel(bool isEnableTakePhoto)
        {
            _isEnableTakePhoto = isEnableTakePhoto;
            _downloadImageThread = new Thread(AddImage);
            _downloadImageThread.Start(this);
        }

        #region private method
        /// <summary>
        /// Prepares the current camera: it registers the event handler, sets the save target to the
        /// host so the shot arrives through the transfer event, and reports host capacity. Each
        /// step runs only if the previous one returned OK, and the first failing code is returned.
        /// </summary>
        private uint SetCurrentCamera()
        {
            uint ret = EDSDK.EDS_ERR_OK;

            if (ret == EDSDK.EDS_ERR_OK)
            {
                ret = RegisterEvent();
            }

            if (ret == EDSDK.EDS_ERR_OK)
            {
                uint saveTo;
                ret = EDSDK.EdsGetPropertyData(_currentCamera, EDSDK.PropID_SaveTo, 0, out saveTo);
                if (saveTo != (uint)EDSDK.EdsSaveTo.Host)
                {
                    saveTo = (uint)EDSDK.EdsSaveTo.Host;
                    ret = EDSDK.EdsSetPropertyData(_currentCamera, EDSDK.PropID_SaveTo, 0, Marshal.SizeOf(saveTo), (object)saveTo);
                }
            }

            if (ret == EDSDK.EDS_ERR_OK)
            {
                // The host reports a large free cluster count with 4096-byte sectors, so the
                // camera treats the host as having room for images.
                var capacity = new EDSDK.EdsCapacity();
                capacity.NumberOfFreeClusters = int.MaxValue;
                capacity.BytesPerSector = 0x1000;
                capacity.Reset = 1;
                ret = EDSDK.EdsSetCapacity(_currentCamera, capacity);
            }

            return ret;
        }

        /// <summary>
        /// Registers HandleObjectEvent for all object events on the current camera; it runs on
        /// every camera setup and replaces the delegate kept in the field.
        /// </summary>
        private uint RegisterEvent()
        {
            uint ret = EDSDK.EDS_ERR_OK;

            if (ret == EDSDK.EDS_ERR_OK)
            {
                _objectEventHandle = new EDSDK.EdsObjectEventHandler(HandleObjectEvent);

                ret = EDSDK.EdsSetObjectEventHandler(_currentCamera, EDSDK.ObjectEvent_All, _objectEventHandle, IntPtr.Zero);
            }

            return ret;
        }

        /// <summary>
        /// Worker thread body: every 100 ms it takes the mutex, downloads each pending item, clears
        /// the list and releases the mutex. Downloads run while the mutex is held, so the callback
        /// and TakePhoto wait for them, and entries are cleared whatever DownloadImage returns.
        /// </summary>
        private void AddImage(object obj)
        {
            // The instance arrives as the thread start argument; the enable flag is read through
            // it on each pass.
            CanonGrabFrameModel _this = obj as CanonGrabFrameModel;
            while (_this._isEnableTakePhoto)
            {
                _downloadMutex.WaitOne();
                for (int i = 0; i < _imageStreamList.Count; i++)
                {
                    DownloadImage(_imageStreamList.Keys[i], _imageStreamList.Values[i]);
                }
                _imageStreamList.Clear();
                _downloadMutex.ReleaseMutex();
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// SDK callback. For a transfer request it pairs the item with the oldest queued name, and
        /// a path that already has a pending item keeps its first one. References from all other
        /// events are released here at once.
        /// </summary>
        private uint HandleObjectEvent(uint inEvent, IntPtr inRef, IntPtr inContext)
        {
            if (inEvent == EDSDK.ObjectEvent_DirItemRequestTransferDT)
            {
                _downloadMutex.WaitOne();
                // The head name is dequeued both when its item is recorded and when the path was
                // already pending.
                if (_imageNameList.Count > 0)
                {
                    if (!_imageStreamList.ContainsKey(_imageNameList[0]))
                    {
                        _imageStreamList.Add(_imageNameList[0], inRef);
                    }
                    _imageNameList.RemoveAt(0);
                }
                _downloadMutex.ReleaseMutex();
            }
            else
            {
                EDSDK.EdsRelease(inRef);
            }

            return EDSDK.EDS_ERR_OK;
        }

        /// <summary>
        /// Downloads one directory item into a file created or overwritten at filename, then tells
        /// the camera the download is complete. Each step runs only if the previous one succeeded,
        /// and the stream is released on every path.
        /// </summary>
        private uint DownloadImage(string filename, IntPtr directoryItem)
        {
            uint ret = EDSDK.EDS_ERR_OK;
            IntPtr stream = IntPtr.Zero;

            EDSDK.EdsDirectoryItemInfo dirItemInfo;
            ret = EDSDK.EdsGetDirectoryItemInfo(directoryItem, out dirItemInfo);

            if (ret == EDSDK.EDS_ERR_OK)
            {
                ret = EDSDK.EdsCreateFileStream(filename, EDSDK.EdsFileCreateDisposition.CreateAlways, EDSDK.EdsAccess.ReadWrite, out stream);
            }

            if (ret == EDSDK.EDS_ERR_OK)
            {
                ret = EDSDK.EdsDownload(directoryItem, dirItemInfo.Size, stream);
            }

            if (ret == EDSDK.EDS_ERR_OK)
            {
                ret = EDSDK.EdsDownloadComplete(directoryItem);
            }

            if (stream != IntPtr.Zero)
            {
                EDSDK.EdsRelease(stream);
                stream = IntPtr.Zero;
            }

            return ret;
        }

        /// <summary>
        /// Queues a target path for the next transfer and first creates its folder so the file
        /// stream can be opened later; a path already queued is not added twice.
        /// </summary>
        private void AddDownloadImageName(string imageName)
        {
            _downloadMutex.WaitOne();
            string dirName = Path.GetDirectoryName(imageName);
            if (!Directory.Exists(dirName))
            {
                Directory.CreateDirectory(dirName);
            }

            if (!_imageNameList.Contains(imageName))
            {
                _imageNameList.Add(imageName);
            }

            _downloadMutex.ReleaseMutex();
        }
        #endregion
        #region public method
        /// <summary>
        /// The name is queued only when camera selection succeeds, and is withdrawn when the shot
        /// fails.
        /// </summary>
        public uint TakePhoto(string deviceName, string imageName)
        {
            // Returns the first failing EDSDK code or OK. The file is written later by the worker
            // thread, so OK means the shot was triggered, not that the file exists yet.
            uint ret = EDSDK.EDS_ERR_OK;

            if (_isEnableTakePhoto)
            {
                // get current camera.
                IntPtr currentCamera;
                // The camera is looked up on every call, so a different device name or a
                // reconnected camera is picked up.
                ret = GetCurrentCamera(deviceName, out currentCamera);
                if (ret == EDSDK.EDS_ERR_OK)
                {
                    if (_currentCamera != IntPtr.Zero)
                    {
                        EDSDK.EdsRelease(_currentCamera);
                    }
                    _currentCamera = currentCamera;
                    ret = SetCurrentCamera();
                }

                if (ret == EDSDK.EDS_ERR_OK)
                {
                    AddDownloadImageName(imageName);
                }

                if (ret == EDSDK.EDS_ERR_OK)
                {
                    // full press without auto focus
                    ret = EDSDK.EdsSendCommand(_currentCamera, EDSDK.CameraCommand_PressShutterButton, (int)EDSDK.EdsShutterButton.CameraCommand_ShutterButton_Completely_NonAF);
                    // release
                    EDSDK.EdsSendCommand(_currentCamera, EDSDK.CameraCommand_PressShutterButton, (int)EDSDK.EdsShutterButton.CameraCommand_ShutterButton_OFF);
                    // fall back to take picture
                    if (ret != EDSDK.EDS_ERR_OK)
                    {
                        ret = EDSDK.EdsSendCommand(_currentCamera, EDSDK.CameraCommand_TakePicture, 0);
                    }
                    // Only the queued name is withdrawn; if a transfer event has already consumed
                    // it, Remove finds nothing.
                    if (ret != EDSDK.EDS_ERR_OK)
                    {
                        _downloadMutex.WaitOne();
                        _imageNameList.Remove(imageName);
                        _downloadMutex.ReleaseMutex();
                    }
                }
            }

            return ret;
        }

        public void FinishTakePhoto()
        {
            _isEnableTakePhoto = false;
        }

        /// <summary>
        /// Enumerates connected cameras and returns the first whose description equals deviceName
        /// exactly. With no cameras it returns EDS_ERR_DEVICE_NOT_FOUND; when none matches,
        /// currentCamera stays IntPtr.Zero.
        /// </summary>
        public uint GetCurrentCamera(string deviceName, out IntPtr currentCamera)
        {
            currentCamera = IntPtr.Zero;
            IntPtr cameraList = IntPtr.Zero;
            uint err = EDSDK.EdsGetCameraList(out cameraList);
            int count = 0;
            if (err == EDSDK.EDS_ERR_OK)
            {
                err = EDSDK.EdsGetChildCount(cameraList, out count);
            }

            // A failed list call also lands here, since count stays 0.
            if (count == 0)
            {
                err = EDSDK.EDS_ERR_DEVICE_NOT_FOUND;
            }

            IntPtr camera = IntPtr.Zero;
            if (err == EDSDK.EDS_ERR_OK)
            {
                for (int i = 0; i < count; i++)
                {
                    err = EDSDK.EdsGetChildAtIndex(cameraList, i, out camera);
                    EDSDK.EdsDeviceInfo deviceInfo = new EDSDK.EdsDeviceInfo();
                    if (err == EDSDK.EDS_ERR_OK)
                    {
                        err = EDSDK.EdsGetDeviceInfo(camera, out deviceInfo);
                    }

                    if (err == EDSDK.EDS_ERR_OK)
                    {
                        if (deviceInfo.szDeviceDescription == deviceName)
                        {
                            currentCamera = camera;
                            break;
                        }
                    }
                }
            }

            // Only the list is released here; a matched camera handle goes back to the caller.
            if (cameraList != IntPtr.Zero)
            {
                EDSDK.EdsRelease(cameraList);
            }
            return err;
        }

        /// <summary>
        /// True only when the camera is found and reading its live-view AF mode property succeeds;
        /// the value read is not used.
        /// </summary>
        public bool IsSupportEvfAfMode(string deviceName)
        {
            bool ret = false;
            IntPtr camera = IntPtr.Zero;
            uint err = GetCurrentCamera(deviceName, out camera);
            if (err == EDSDK.EDS_ERR_OK)
            {
                uint afMode;
                err = EDSDK.EdsGetPropertyData(camera, EDSDK.PropID_Evf_AFMode, 0, out afMode);
            }

            if (err == EDSDK.EDS_ERR_OK)
            {
                ret = true;
            }

            return ret;
        }
        #endregion
    }
}
