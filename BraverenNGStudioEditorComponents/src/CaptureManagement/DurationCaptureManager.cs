using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using CyriRel;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;

namespace Braveren.NGStudio.EditorComponents.Import.CaptureManagement
{
    /// <summary>
    /// Объект для управления захватом видео метода Duration
    /// </summary>
    public class DurationCaptureManager : Braveren.NGStudio.EditorComponents.Import.TaskManagement.ITaskManager
    {
        public enum CaptureStage
        {
            None,           // State have no meaning
            MovingToStart,  // Manager is moving device to required time code
            Capturing,      // Manager is under capture and wait capture time
            Finishing       // Manager is finishing capture and notify app about it
        }

        private enum Direction
        {
            None,
            Forward,    // from low time code to high
            Backward
        }

        private delegate Boolean StartCaptureDelegate();

        private Boolean _isRunning;         // Represent state of manager
        private CaptureStage _stage;        // Represent current capture stage of manager
        private Thread _thread;             // Thread where manager is capturing
        private Dispatcher _dispatcher;     // Dispatcher fo main thread
        private Boolean _isTerminate;       // Force thread to terminate
        private ControllableDevice _device; // Device witch will capture

        /// <summary>
        /// Время, которое устанавливается внешним устройством.
        /// Отстает от времени на устройстве на 2 интервала.
        /// Момент наступления события внешнего устройства относится к разряду возможных изменений.
        ///В момент, когда заметна реакция на изменение времени.
        ///Чаще всего позади на 2 значения.
        ///2 - связано с моментом старта видеопотока.
        ///Он может меняться, но было от 2-х интервалов.
        /// </summary>
        private TimeCode _appTime;


        private Direction _direction;       // Manager use this direction to recognize external event while time code of device is changing

        public event EventHandler StateChanged;

        /// <summary>
        /// Тип длительности записи
        /// </summary>
        private DurationCaptureType _durationType = DurationCaptureType.Unknown;

        /// <summary>
        /// Create instance of DurationCaptureManager class
        /// </summary>
        /// <param name="device">Device which will perform actual device operations</param>
        /// <param name="dispatcher">Dispatcher of main thread</param>
        public DurationCaptureManager(Dispatcher dispatcher, ControllableDevice device)
        {
            // The thread can be started once only, so each instance serves a single capture.
            _thread = new Thread(new ThreadStart(PerformCapture));
            _device = device;
            _dispatcher = dispatcher;
            _durationType = device.DurationType;
        }

        #region Read-only properties

        public Boolean IsRunning
        {
            get { return _isRunning; }
        }

        public CaptureStage Stage
        {
            get { return _stage; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Time code of device, through dispatcher
        /// </summary>
        private TimeCode DeviceTimeCode
        {
            // Device calls are marshalled to the main thread at Send priority and block this
            // worker until done. If the main thread is waiting on this worker, the two deadlock.
            get { return (TimeCode)_dispatcher.Invoke(new Func<TimeCode>(GetDeviceCurrentTime), DispatcherPriority.Send, null); }
        }

        /// <summary>
        /// Mode of device, through dispatcher
        /// </summary>
        private DeviceMode DeviceMode
        {
            get { return (DeviceMode)_dispatcher.Invoke(new Func<DeviceMode>(GetDeviceMode), DispatcherPriority.Send, null); }
        }

        #endregion

        #region Device operation methods

        /// <summary>
        /// Make device rewind.
        /// </summary>
        private void DeviceRewind()
        {
            _dispatcher.Invoke(new ThreadStart(_device.DeviceFastRewind), null);
            _direction = Direction.Backward;
        }

        /// <summary>
        /// Make device forward.
        /// </summary>
        private void DeviceForward()
        {
            _dispatcher.Invoke(new ThreadStart(_device.DeviceFastForward), null);
            _direction = Direction.Forward;
        }

        /// <summary>
        /// Make device play.
        /// </summary>
        private void DevicePlay()
        {
            _dispatcher.Invoke(new ThreadStart(_device.DevicePlay), null);
            _direction = Direction.Forward;
        }

        /// <summary>
        /// Make device stop.
        /// </summary>
        private void DeviceStop()
        {
            _dispatcher.Invoke(new ThreadStart(_device.DeviceStop), null);
            _direction = Direction.None;
        }

        /// <summary>
        /// Invoke device to get current time code
        /// </summary>
        private TimeCode GetDeviceCurrentTime()
        {
            return _device.DeviceTime;
        }

        /// <summary>
        /// Invoke device to get current mode
        /// </summary>
        private DeviceMode GetDeviceMode()
        {
            return _device.Mode;
        }

        /// <summary>
        /// Invoke device to start capture
        /// </summary>
        private Boolean StartDurationCapture()
        {
            return (Boolean)_dispatcher.Invoke(new StartCaptureDelegate(_device.StartCaptureDuration), null);
        }

        #endregion

        /// <summary>
        /// Perform capture, run in manager thread
        /// </summary>
        private void PerformCapture()
        {
            _stage = CaptureStage.MovingToStart;
            
            if ((_durationType & DurationCaptureType.Started) == DurationCaptureType.Started)
            {
                TimeCode currentTimeCode = DeviceTimeCode;

                TimeCode seekTimeCode = _device.StartCaptureTime;
                // A 20-second pre-roll margin, e.g. 600 frames at 30 fps, so the device can be
                // positioned before the start point and then play up to it.
                TimeCode backTimeCode = new TimeCode(currentTimeCode.Framerate * 20, currentTimeCode.System);   // 20 second for 'back and forward' movement

                // Loops until the device stops within [start - 20 s, start]. Positions below that
                // margin fast-forward and positions at or past the start rewind.
                do
                {
                    //Расчет времени устройства, при котором нужно начинать записьo
                    if (seekTimeCode > backTimeCode)
                    {
                        _appTime = seekTimeCode - backTimeCode;
                    }
                    else
                    {
                        _appTime = new TimeCode(0, currentTimeCode.System);
                    }

                    //Ищем стартовую точку
                    if (currentTimeCode < _appTime)
                    {
                        DeviceForward();
                    }
                    else if (currentTimeCode >= seekTimeCode)
                    {
                        // When rewinding, aim for the start point itself, because after stopping
                        // the device reads a little past where it was stopped.
                        _appTime = seekTimeCode; // от точки начала записи мы ведем назад, и при достижении времени этой точки
                        // мы остановимся, но устройство будет показывать время больше;
                        DeviceRewind();
                    }

                    // If the device stopped early or the manager was told to stop, positioning is
                    // given up and capture still goes ahead from wherever the device is.
                    if (!WaitMoving()) // wait until device reaching the point device should to stop and check actual time code
                        break;

                    DeviceStop();

                    currentTimeCode = DeviceTimeCode;

                    // Moves the target back to the low edge of the window for the check below. The
                    // test is on _appTime, not seekTimeCode, but both branches give the same
                    // window whenever the start is past 20 s.
                    if (_appTime > backTimeCode)
                    {
                        _appTime = seekTimeCode - backTimeCode;
                    }
                    else
                    {
                        _appTime = new TimeCode(0, currentTimeCode.System);
                    }

                    if (currentTimeCode <= seekTimeCode && currentTimeCode >= _appTime)
                    {
                        break;  // start point reached;
                    }    
                } while (!_isTerminate);
            }
            // Ожидаем начало записи, устройство установлено в нужную точку.
            _stage = CaptureStage.Capturing;

            if (!_isTerminate)
            {
                // Capture starts playing from the pre-roll position, so the recording includes up
                // to 20 seconds before the start time.
                DevicePlay();
            }

            if (!_isTerminate && StartDurationCapture()) // start capture and wait device to let manager know it
            {
                if (!_device.EndCaptureTime.IsEmpty)
                {
                    TimeCode currentTimeCode = DeviceTimeCode;
                    // Plays 2 seconds past the end time so that the end is reached despite the lag
                    // of the reported time code.
                    _appTime = _device.EndCaptureTime + new TimeCode(currentTimeCode.Framerate * 2, currentTimeCode.System);
                }
                WaitCapture();  // wait untile end of capture or device stopped
            }

            _stage = CaptureStage.Finishing;

            //Сообщим менеджер о закончании процесса записи
            _dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                if (StateChanged != null)
                {
                    StateChanged(this, EventArgs.Empty);
                }
            }), null);

            _isRunning = false;
        }

        /// <summary>
        /// Проверка достижения устройством нужного времени (в нужном направлении)
        /// </summary>
        private bool CheckTimeCode(TimeCode current)
        {
            // With no direction, for example after a stop, any time code counts as reached.
            switch (_direction)
            {
                case Direction.Backward:
                    return current < _appTime;
                case Direction.Forward:
                    return current > _appTime;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Wait until current device time code become equal or greater to required. 
        /// Return false only if device stopped while we are were waiting for.
        /// </summary>
        /// <returns>Is device reached required timecode position?</returns>
        private bool WaitMoving()
        {
            while (!CheckTimeCode(DeviceTimeCode))
            {
                if (_isTerminate)
                {
                    return false;
                }

                Thread.Sleep(300);

                // if device was stopped, but we didn't reach required timecode
                if (DeviceMode == DeviceMode.Stop)
                {
                    DebugLog.Trace(DebugLog.GalrozaDeviceUser, CyriRel.DebugLog.EventLevel, "Can't reach expected time.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Активное ожидание конца записи или остановки устройства
        /// </summary>
        private void WaitCapture()
        {
            // With no end time, it waits only for Stop or a stop from the device.
            while (_device.EndCaptureTime.IsEmpty || !CheckTimeCode(DeviceTimeCode))
            {
                if (_isTerminate)
                {
                    return;
                }

                Thread.Sleep(300);

                if (DeviceMode == DeviceMode.Stop)
                {
                    return;
                }
            }
        }

        #region Public methods

        /// <summary>
        /// Start manager
        /// </summary>
        public void Start()
        {
            _isRunning = true;
            _thread.Name = "Duration manager thread";
            _thread.Start();

            // Raised on the caller's thread, once the worker is started; the final change is
            // raised later through the dispatcher.
            if (StateChanged != null)
            {
                StateChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Force manager to stop capturing process
        /// </summary>
        public void Stop()
        {
            // Only sets a flag that the worker checks between 300 ms polls. The device is not
            // stopped here.
            _isTerminate = true;
        }

        public string Description
        {
            get { return "Duration capture manager."; }
        }

        #endregion
    }
}
