/*
 * Runs single-point autofocus and manual lens steps for a Canon camera through the EDSDK live-view
 * (EVF) interface. The constructor finds the camera handle and starts a worker thread at once.
 * Initialize turns live view on, downloads one EVF image and stores its visible-rectangle origin
 * as the zoom point and its size in SizeJpegLarge. MoveAF queues the current zoom point under a
 * mutex. The worker takes queued points in order: it moves the zoom position there, turns EVF AF
 * on, polls focus info until a countdown runs out, then turns AF off.
 */
namespace Cyrofen.NGStudio.EditorComponents.Import.Controls.DrawTools
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows;
    using Braveren.NGStudio.EditorComponents.Import.Device;
    using Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame;
    using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
    using EDSDKLib;

    /// <summary>
    /// Provide  canon  Single AF for the focus function
    /// </summary>
    internal class CanonFocusModel
    {
        /// <summary>
        /// EVF image size
        /// </summary>
        private EDSDK.EdsSize _sizeJpegLarge;

        /// <summary>
        /// Grab frame object
        /// </summary>
        private CanonGrabFrameModel _canonGrabFrameModel = null;

        /// <summary>
        /// Device Name
        /// </summary>
        private string _deviceName;

        /// <summary>
        ///  multithread
        /// </summary>
        private bool _disableAfFocus = false;

        /// <summary>
        /// focus thread for Auto focus
        /// </summary>
        private Thread _afThread;

        /// <summary>
        /// Exit the thread
        /// </summary>
        private bool _endAfThread = false;

        /// <summary>
        /// List of focus points 
        /// </summary>
        private List<Point> _pointList = new List<Point>();

        /// <summary>
        /// Focus points of a mutex
        /// </summary>
        private Mutex _afMutex = new Mutex();
        /// <summary>
        /// Camera handle set once by the constructor. Every EDSDK call in this class goes through
        /// it.
        /// </summary>
        private IntPtr _currentCamera = IntPtr.Zero;

        /// <summary>
        /// Zoom X,Y Pixel Coordinate
        /// </summary>
        private int _zoomX = 0;
        /// <summary>
        /// Together with _zoomX, this is the point MoveAF queues. Initialize sets both from the
        /// visible rectangle of the EVF image, and the ZoomX and ZoomY setters can change them
        /// later.
        /// </summary>
        private int _zoomY = 0;

        /// <summary>
        /// Stays true until Initialize succeeds. Only then is it replaced by the grab-frame model's
        /// answer for this device.
        /// </summary>
        private bool _isSupportEvfAfMode = true;

        public CanonFocusModel(PinnacleDevice device)
        {
            this._canonGrabFrameModel = new CanonGrabFrameModel(false);
            this._canonGrabFrameModel.GetCurrentCamera(device.Name, out _currentCamera);

            this._deviceName = device.Name;
            // The thread is created with default settings, so it is a foreground thread. It loops
            // until EndAfThread is set to true, and until then it keeps the process alive.
            _afThread = new Thread(MoveAFThread);
            _afThread.Start();
        }

        /// <summary>
        ///  multithread
        /// </summary>
        public bool DisableAfFocus
        {
            get
            {
                return _disableAfFocus;
            }

            set
            {
                if (_disableAfFocus != value)
                {
                    _disableAfFocus = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether a camera setting support AF feature.
        /// </summary>
        public bool IsSupportEvfAfMode
        {
            get
            {
                return this._isSupportEvfAfMode;
            }
        }

        /// <summary>
        /// Exit the thread
        /// </summary>
        public bool EndAfThread
        {
            get
            {
                return _endAfThread;
            }

            set
            {
                if (_endAfThread != value)
                {
                    _endAfThread = value;
                }
            }
        }

        /// <summary>
        /// Zoom X
        /// </summary>
        public int ZoomX
        {
            get
            {
                return _zoomX;
            }

            set
            {
                if (_zoomX != value)
                {
                    _zoomX = value;
                }
            }
        }

        /// <summary>
        /// Zoom Y
        /// </summary>
        public int ZoomY
        {
            get
            {
                return _zoomY;
            }

            set
            {
                if (_zoomY != value)
                {
                    _zoomY = value;
                }
            }
        }

        /// <summary>
        /// Zoom Focus info
        /// </summary>
        public EDSDK.EdsSize SizeJpegLarge
        {
            get
            {
                return _sizeJpegLarge;
            }
        }

        /// <summary>
        /// zoom Initialize
        /// </summary>
        public uint Initialize()
        {
            uint errModeGet = 0;
            IntPtr ref_image = IntPtr.Zero;
            IntPtr stream = IntPtr.Zero;
            uint evfMode = 0;

            // Turns live view on if it is off. Any error here is carried through the chain below,
            // so each later step runs only after every earlier step succeeded.
            errModeGet = EDSDK.EdsGetPropertyData(this._currentCamera, (uint)EDSDK.PropID_Evf_Mode, 0, out evfMode);
            if (errModeGet == EDSDK.EDS_ERR_OK && evfMode == 0)
            {
                evfMode = 1;
                errModeGet = EDSDK.EdsSetPropertyData(this._currentCamera, (uint)EDSDK.PropID_Evf_Mode, 0, sizeof(Int32), evfMode);
            }

            if (errModeGet == EDSDK.EDS_ERR_OK)
            {
                errModeGet = EDSDK.EdsCreateMemoryStream(0, out stream);
            }

            if (errModeGet == EDSDK.EDS_ERR_OK)
            {
                errModeGet = EDSDK.EdsCreateEvfImageRef(stream, out ref_image);
            }

            if (errModeGet == EDSDK.EDS_ERR_OK)
            {
                errModeGet = EDSDK.EdsDownloadEvfImage(this._currentCamera, ref_image);
            }

            EDSDK.EdsRect visibleRect_ = new EDSDK.EdsRect();
            if (errModeGet == EDSDK.EDS_ERR_OK)
            {
                // Both property IDs are read from the downloaded EVF image reference. The visible
                // rectangle gives the zoom origin, and the next call fills _sizeJpegLarge.
                errModeGet = EDSDK.EdsGetPropertyData(ref_image, 0x541, 0, out visibleRect_);
            }

            if (errModeGet == EDSDK.EDS_ERR_OK)
            {
                errModeGet = EDSDK.EdsGetPropertyData(ref_image, 0x540, 0, out _sizeJpegLarge);
            }

            if (errModeGet == EDSDK.EDS_ERR_OK)
            {
                // The zoom point and the AF support flag change only when the whole chain
                // succeeded. The first failing EDSDK error code is returned unchanged.
                this._zoomX = visibleRect_.x;
                this._zoomY = visibleRect_.y;
                this._isSupportEvfAfMode = this._canonGrabFrameModel.IsSupportEvfAfMode(this._deviceName);
            }

            return errModeGet;
        }

        /// <summary>
        /// zoom Move AF
        /// </summary>
        public void MoveAF()
        {
            // Takes the same mutex the worker holds for a whole focus cycle. A call made during a
            // cycle therefore waits until that cycle ends, which can take several seconds.
            _afMutex.WaitOne();
            _pointList.Add(new Point(_zoomX, _zoomY));
            _afMutex.ReleaseMutex();
        }

        public uint MoveFarMF()
        {
            // MoveFarMF and MoveNearMF send the same lens-drive command and differ only in the
            // parameter value passed.
            return EDSDK.EdsSendCommand(_currentCamera, EDSDK.CameraCommand_DriveLensEvf, 0x8002);
        }

        public uint MoveNearMF()
        {
            return EDSDK.EdsSendCommand(_currentCamera, EDSDK.CameraCommand_DriveLensEvf, 2);
        }

        private void MoveAFThread()
        {
            while (!_endAfThread)
            {
                // The mutex is held from here until the end of the cycle, so points queued
                // meanwhile wait for the next loop.
                _afMutex.WaitOne();
                if (_pointList.Count > 0)
                {
                    _disableAfFocus = true;
                    uint errEvfAf = 0;

                    Point point = _pointList[0];
                    EDSDK.EdsPoint AFPoint = new EDSDK.EdsPoint();
                    AFPoint.x = (int)point.X;
                    AFPoint.y = (int)point.Y;
                    // On failure the point stays at the head of the list and is retried on the
                    // next loop, about 10 ms later.
                    errEvfAf = EDSDK.EdsSetPropertyData(_currentCamera, EDSDK.PropID_Evf_ZoomPosition, 0, AFPoint);

                    Int32 waitFocusTimes = 0;
                    Int16 pointJustFocus = 0;

                    if (errEvfAf == EDSDK.EDS_ERR_OK)
                    {
                        _pointList.RemoveAt(0);
                        // Starts a poll budget of 400. WaitForFocus sleeps 20 ms per poll, so a
                        // point that never reaches focus takes about 8 s before AF is turned off.
                        waitFocusTimes = 400;
                        pointJustFocus = 0;
                        errEvfAf = TurnEvfAfOn();
                    }

                    if (errEvfAf == EDSDK.EDS_ERR_OK)
                    {
                        bool bWaitFocus;
                        // The loop runs until WaitForFocus returns false. That happens only when
                        // the countdown goes below zero, even after focus has been reached.
                        while (bWaitFocus = WaitForFocus(ref waitFocusTimes, ref pointJustFocus))
                        {
                            if (false == bWaitFocus)
                            {
                                break;
                            }
                        }
                        errEvfAf = TurnEvfAfOff();
                    }

                    _disableAfFocus = false;
                }

                _afMutex.ReleaseMutex();
                // The short sleep outside the mutex gives MoveAF a chance to take the lock between
                // cycles.
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Reads the camera's focus info once per call, sleeps 20 ms, then decrements the shared
        /// countdown. It returns false once the countdown drops below zero. pointJustFocus carries
        /// the previous poll's focus state from one call to the next.
        /// </summary>
        private bool WaitForFocus(ref Int32 waitFocusTimes, ref Int16 pointJustFocus)
        {
            EDSDK.EdsFocusInfo FocusInfo;
            EDSDK.EdsGetPropertyData(_currentCamera, EDSDK.PropID_FocusInfo, 0, out FocusInfo);

            Int16 justFocussed = 0;
            // Only the first point that is both valid and selected is checked. If no point
            // matches, the result counts as not focused.
            for (Int32 i = 0; i < FocusInfo.pointNumber; ++i)
            {
                if (FocusInfo.focusPoint[i].valid != 0 && FocusInfo.focusPoint[i].selected != 0)
                {
                    justFocussed = (Int16)(1 & FocusInfo.focusPoint[i].justFocus);
                    break;
                }
            }

            // On the first change from not focused to focused, a long countdown is cut to 30. For
            // example, at 250 left it becomes 30, so about 31 more polls, roughly 0.6 s, follow
            // before the wait ends.
            if (0 == pointJustFocus && 1 == justFocussed && waitFocusTimes > 30)
            {
                waitFocusTimes = 30;
            }

            pointJustFocus = justFocussed;
            Thread.Sleep(20);
            if (--waitFocusTimes < 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Pairs with TurnEvfAfOff. The worker thread calls off after every successful call to on,
        /// once the focus wait ends.
        /// </summary>
        private uint TurnEvfAfOn()
        {
            return EDSDK.EdsSendCommand(_currentCamera, EDSDK.CameraCommand_EvfAf, 1);
        }

        private uint TurnEvfAfOff()
        {
            return EDSDK.EdsSendCommand(_currentCamera, EDSDK.CameraCommand_EvfAf, 0);
        }
    }
}
