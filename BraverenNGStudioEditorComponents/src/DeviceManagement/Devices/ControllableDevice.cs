/*
 * Extends the base device with transport control of a deck through a device-control object, which
 * is obtained from the capture control on Activate and disposed on Deactivate or Dispose. Mode and
 * IsCameraMode poll that object and cache the result. When the polled value differs from the cache
 * they raise change events, so reading them is what fires DeviceModeChanged, DevicePlaying,
 * DeviceStopped and DeviceCameraModeChanged. Start and end time codes set a capture window, which
 * StartCaptureDuration hands to the capturer. Stop halts the deck, and it also runs when the
 * capturer reports that capturing stopped. Most access goes through the shared _lockObj.
 */
using System;

using Braveren.NGStudio.EditorComponents.Import.CaptureManagement;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.ElromexTools;
using CyriRel;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices
{
	public class ControllableDevice : PinnacleDevice
	{
		private TimeCode _startTimeCode = new TimeCode();
		private TimeCode _endTimeCode = new TimeCode();
		protected DeviceControl _deviceControl;
		protected bool _isCameraMode;
		protected DeviceMode _deviceMode;

		internal ControllableDevice(GalrozaDeviceInfo device)
			: base(device)
		{ }

		#region Events
		public event EventHandler DevicePlaying;
		public event EventHandler DeviceStopped;
		public event EventHandler DeviceCameraModeChanged;
		public event EventHandler DeviceModeChanged;
		#endregion

		#region Properties
		/// <summary>
		/// Levels are exposed only while the cached mode is Play or camera mode is on; otherwise
		/// the value is null. These read the cached fields and do not poll the device, so they lag
		/// until Mode or IsCameraMode is read.
		/// </summary>
		public override DeviceParameter AudioLevelLeft
		{
			get
			{
				return ((_deviceMode == DeviceMode.Play) || (_isCameraMode)) ? base.AudioLevelLeft : null;
			}
		}

		public override DeviceParameter AudioLevelRight
		{
			get
			{
				return ((_deviceMode == DeviceMode.Play) || (_isCameraMode)) ? base.AudioLevelRight : null;
			}
		}

		/// <summary>
		/// Starts from Manual and adds Started and Ended for each non-empty bound. It becomes
		/// Unknown when the window cannot be reached: for example, no start and an end of
		/// 00:10:00:00 while the deck already reads 00:12:00:00, or a start of 00:05:00:00 at or
		/// after an end of 00:03:00:00. Stop relies on Unknown to skip stopping the deck.
		/// </summary>
		public DurationCaptureType DurationType
		{
			get
			{
				DurationCaptureType DurationType = DurationCaptureType.Manual;
				if (!StartCaptureTime.IsEmpty)
				{
					DurationType |= DurationCaptureType.Started;
				}
				if (!EndCaptureTime.IsEmpty)
				{
					DurationType |= DurationCaptureType.Ended;
					TimeCode DT = DeviceTime;
					if (StartCaptureTime.IsEmpty && (DT >= EndCaptureTime))
					{
						DurationType = DurationCaptureType.Unknown;
					}
					if ((!StartCaptureTime.IsEmpty) && (StartCaptureTime >= EndCaptureTime))
					{
						DurationType = DurationCaptureType.Unknown;
					}
				}
				return DurationType;
			}
		}

		/// <summary>
		/// Null when no device control is held, that is before Activate or after Deactivate.
		/// </summary>
		public virtual TimeCode DeviceTime
		{
			get
			{
				lock (_lockObj)
				{
					return (_deviceControl != null) ? _deviceControl.Timecode : null;
				}
			}
		}
		
		/// <summary>
		/// Reading this polls the device. When the device reports a value that differs from the
		/// cache, the getter updates the cache and raises DeviceCameraModeChanged while the lock is
		/// held. A null report keeps the previous value, and without device control the value
		/// resets to false with no event.
		/// </summary>
		public bool IsCameraMode
		{
			get
			{
				lock (_lockObj)
				{
					if (_deviceControl != null)
					{
						bool? IsCameraMode = _deviceControl.IsCameraMode;
						if (IsCameraMode.HasValue && IsCameraMode.Value != _isCameraMode)
						{
							_isCameraMode = IsCameraMode.Value;
							if (DeviceCameraModeChanged != null)
							{
								DeviceCameraModeChanged(this, EventArgs.Empty);
							}
						}
					}
					else
					{
						_isCameraMode = false;
					}
					return _isCameraMode;
				}
			}
		}

		public virtual bool IsDurationCaptureAccessible
		{
			get
			{
				bool IdicaAccessable = false;
				lock (_lockObj)
				{
					if (_captureControl != null)
					{
						IdicaAccessable = _captureControl.IsControlledCaptureAccessable;
					}
				}
				return IdicaAccessable;
			}
		}
		
		public override bool IsSignalDetected
		{
			get { return true; }
		}

		/// <summary>
		/// The setter stores a copy, so later changes to the caller's object do not move the
		/// window. Null is ignored, so the field stays non-null.
		/// </summary>
		public TimeCode StartCaptureTime
		{
			get { return _startTimeCode; }
			set
			{
				if (value != null)
				{
					_startTimeCode = new TimeCode(value);
				}
			}
		}

		public TimeCode EndCaptureTime
		{
			get { return _endTimeCode; }
			set
			{
				if (value != null)
				{
					_endTimeCode = new TimeCode(value);
				}
			}
		}
		
		/// <summary>
		/// Polls the device's integer mode. On a change it raises DeviceModeChanged first, then
		/// DevicePlaying for Play or DeviceStopped for Stop, with handlers running on the reading
		/// thread inside the lock. Without device control the mode drops to Stop with no events.
		/// </summary>
		public virtual DeviceMode Mode
		{
			get
			{
				lock (_lockObj)
				{
					if (_deviceControl != null)
					{
						int deviceMode = _deviceControl.Mode;
						if (deviceMode != (int)_deviceMode)
						{
							_deviceMode = (DeviceMode)deviceMode;
							RaiseDeviceModeChanged();
							if ((_deviceMode == DeviceMode.Play) && (DevicePlaying != null))
							{
								DevicePlaying(this, EventArgs.Empty);
							}
							if (_deviceMode == DeviceMode.Stop)
							{
								RaiseDeviceStoppedEvent();
							}
						}
					}
					else
					{
						_deviceMode = DeviceMode.Stop;
					}
					return _deviceMode;
				}
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// The capturer is created once per instance from Identifier parsed as a Guid and is reused
		/// on later activations.
		/// </summary>
		public override void Activate()
		{
			lock (_lockObj)
			{
				if (_captureControl == null)
				{
					_captureControl = CaptureManager2.CreateCapturer(new Guid(Identifier));
				}
					
				// ensure the device control is always released on the instance before being allocated again
				if (_deviceControl != null)
				{
					_deviceControl.Dispose();
					_deviceControl = null;
				}
				_deviceControl = _captureControl.GetDeviceControl();

				base.Activate();

				// Ties the end of a capture to Stop through OnCapturingStopped, so the deck is
				// halted as well.
				_captureControl.CapturingStopped += OnCapturingStopped;

				// For the DV device the capturer's video standard is taken from the tape. If the
				// tape cannot report one, the existing standard stays and an error is traced.
				if (_captureControl.DeviceId == DeviceGuids.DV)
				{
					int? tapeVideoStandard = _deviceControl.GetTapeVideoStandard();
					if (tapeVideoStandard.HasValue)
					{
						_captureControl.VideoStandard = tapeVideoStandard.Value;
					}
					else
					{
						TraceError("Can't get tape video standard.\n");
					}
				}
				TraceEvent(String.Format("Selected video standard {0}.\n", VideoStandard));
			}
		}

		/// <summary>
		/// Detaches from the capturer before releasing device control. This method does not clear
		/// the capturer itself.
		/// </summary>
		public override void Deactivate()
		{
			if (_captureControl != null)
			{
				_captureControl.CapturingStopped -= OnCapturingStopped;
			}
				
			if (_deviceControl != null)
			{
				_deviceControl.Dispose();
				_deviceControl = null;
			}

			base.Deactivate();
		}

		public override string ToString()
		{
			if (!String.IsNullOrEmpty(_name))
			{
				return _name;
			}
			return base.ToString();
		}
		#endregion

		#region Protected Methods
		/// <summary>
		/// DV and DVTS capturers are reported as DVHDV. Any other capturer, and the case of no
		/// capturer, defers to the base class.
		/// </summary>
		protected override CaptureDeviceType GetCaptureType()
		{
			CaptureDeviceType captureType = CaptureDeviceType.Unknown;

			lock (_lockObj)
			{
				if ((_captureControl != null) &&
					((_captureControl.DeviceId == DeviceGuids.DV) ||
					(_captureControl.DeviceId == DeviceGuids.DVTS)))
				{
					captureType = CaptureDeviceType.DVHDV;
				}
				else
				{
					captureType = base.GetCaptureType();
				}
			}
			return captureType;
		}

		public override DeviceType Type
		{
			get { return DeviceType.Controllable; }
		}

		/// <summary>
		/// Device control is released again under the lock, so it is freed even when the device was
		/// not activated.
		/// </summary>
		public override void Dispose()
		{
			if (_isActivated)
			{
				Deactivate();
			}

			lock (_lockObj)
			{
				if (_deviceControl != null)
				{
					_deviceControl.Dispose();
					_deviceControl = null;
				}
			}
			base.Dispose();
		}

		protected override void Trace(uint level, String message)
		{
			DebugLog.Trace(DebugLog.GalrozaDeviceUser, level, "ControllableDevice: " + message);
		}

		/// <summary>
		/// When the requested profile's video standard differs from the capturer's, it is replaced
		/// by a profile for the capturer's standard. A custom profile has its settings copied onto
		/// the custom profile of that standard; a preset is swapped for the set's profile at that
		/// standard, chosen with _lastAccessed. The base call runs outside the lock.
		/// </summary>
		public override void SetProfile(CaptureProfile profile)
		{
			lock (_lockObj)
			{
				VideoStandard currentVideoStandard = (VideoStandard)_captureControl.VideoStandard;
				if (profile.BaseProfile.VideoStandard != (int)currentVideoStandard)
				{
					if (profile.IsCustom)
					{
						CaptureProfile adaptedProfile = _profileSet.GetCustomProfile(currentVideoStandard);
						adaptedProfile.ApplyFromProfile(profile);
						profile = adaptedProfile;
					}
					else
					{
						profile = _profileSet.GetProfile(currentVideoStandard, _profileSet._lastAccessed);
					}
				}
			}
			base.SetProfile(profile);
		}
		
		/// <summary>
		/// The deck gets a stop command only during a capture whose window is not Unknown, while
		/// the base stop always runs.
		/// </summary>
		public override void Stop()
		{
			if (_deviceState == DeviceState.Capturing && (DurationType != DurationCaptureType.Unknown))
			{
				DeviceStop();
			}

			base.Stop();
		}
		
		protected override void OnFramerateChanged(Object sender, EventArgs e)
        {
			base.OnFramerateChanged(sender, e);
			
			if (_startTimeCode != null)
			{
				// The cast copies the time shown at the old rate; FillTimeCode below sets it again
				// at the new rate.
				TimeCodeVisual TC = (TimeCodeVisual)_startTimeCode;
				// Rounds the fractional rate to a whole number: 29.97 + 0.5 = 30.47 truncates to
				// 30, and 25.0 stays 25.
				_startTimeCode.Framerate = (int)(Framerate + 0.5);
				TC.FillTimeCode(_startTimeCode);
			}
			
			if (_endTimeCode != null)
			{
				TimeCodeVisual TC = (TimeCodeVisual)_endTimeCode;
				_endTimeCode.Framerate = (int)(Framerate + 0.5);
				TC.FillTimeCode(_endTimeCode);
			}
		}
		
		/// <summary>
		/// Both time codes take the capturer's frame rate before their values are handed over, so
		/// the window is read at that rate. On success, scene detection starts, the captured-time
		/// counter restarts at the rounded rate and the state becomes Capturing; on failure the
		/// state is Failed. Returns whether capturing began.
		/// </summary>
		public virtual bool StartCaptureDuration()
		{
			lock (_lockObj)
			{
				RaiseVmrAllocatorSurfaceBeginChanged();
				_startTimeCode.Framerate = CyriRel.Util.ConvertFrameRateToInt(_captureControl.Framerate);
				_endTimeCode.Framerate = CyriRel.Util.ConvertFrameRateToInt(_captureControl.Framerate);
				if (_captureControl.StartCaptureDuration(_startTimeCode.Timecode, _endTimeCode.Timecode))
				{
					TraceEvent(String.Format("-> Capture started from {0} to {1}.\n", _startTimeCode, _endTimeCode));
					RaiseVmrAllocatorSurfaceChanged();
					StartSceneDetection();
					_capturedTime = new TimeCodeVisual((int)(Framerate + 0.5));
					_deviceState = DeviceState.Capturing;
				}
				else
				{
					TraceError("Can't start capture.\n");
					_deviceState = DeviceState.Failed;
				}
			}
			return _deviceState == DeviceState.Capturing;
		}

		public virtual void UpdateDeviceTimeCode()
		{
			lock (_lockObj)
			{
				if (_deviceControl != null)
				{
					_deviceControl.UpdateTimeCode();
				}
			}
		}

		/// <summary>
		/// Empties a bound, which DurationType then treats as not set.
		/// </summary>
		public void ResetStartTimecode()
		{
			_startTimeCode.Reset();
		}

		public void ResetEndTimecode()
		{
			_endTimeCode.Reset();
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Raised inside the lock; C# locks are re-entrant, so handlers on the same thread can
		/// still read the other locked members.
		/// </summary>
		protected void RaiseDeviceModeChanged()
		{
			lock (_lockObj)
			{
				if (DeviceModeChanged != null)
				{
					DeviceModeChanged(this, EventArgs.Empty);
				}
			}
		}

		protected void RaiseDeviceStoppedEvent()
		{
			lock (_lockObj)
			{
				if (DeviceStopped != null)
				{
					DeviceStopped(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Lets the capturer's own stop also stop the deck through Stop.
		/// </summary>
		private void OnCapturingStopped(object sender, EventArgs e)
		{
			Stop();
		}
		#endregion

		#region NullMethodsForDeviceControl
		/// <summary>
		/// Each transport command is sent only when device control is held and is skipped
		/// otherwise.
		/// </summary>
		public virtual void DeviceStop()
		{
			lock (_lockObj)
			{
				if (_deviceControl != null)
				{
					_deviceControl.Stop();
				}
			}
		}

		public virtual void DeviceTogglePlay()
		{
			lock (_lockObj)
			{
				if (_deviceControl != null)
				{
					// Reading Mode polls the device and may raise mode events before the command
					// is chosen; the nested lock is re-entrant.
					if (Mode == DeviceMode.Play)
					{
						_deviceControl.Pause();
					}
					else
					{
						_deviceControl.Play();
					}
				}
			}
		}

		public virtual void DevicePlay()
		{
			lock (_lockObj)
			{
				if (_deviceControl != null)
				{
					_deviceControl.Play();
				}
			}
		}

		public virtual void DevicePause()
		{
			lock (_lockObj)
			{
				if (_deviceControl != null)
				{
					_deviceControl.Pause();
				}
			}
		}

		public virtual void DeviceReversePlay()
		{
			lock (_lockObj)
			{
				if (_deviceControl != null)
				{
					_deviceControl.ReversePlay();
				}
			}
		}

		public virtual void DeviceFastRewind()
		{
			lock (_lockObj)
			{
				if (_deviceControl != null)
				{
					_deviceControl.FastRewind();
				}
			}
		}

		public virtual void DeviceFastForward()
		{
			lock (_lockObj)
			{
				if (_deviceControl != null)
				{
					_deviceControl.FastForward();
				}
			}
		}

		public virtual void DeviceStepBack()
		{
			lock (_lockObj)
			{
				if (_deviceControl != null)
				{
					_deviceControl.StepBack();
				}
			}
		}

		public virtual void DeviceStepForward()
		{
			lock (_lockObj)
			{
				if (_deviceControl != null)
				{
					_deviceControl.StepForward();
				}
			}
		}
		#endregion
	}
}
