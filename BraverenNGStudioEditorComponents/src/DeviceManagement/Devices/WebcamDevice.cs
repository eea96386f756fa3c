/*
 * Webcam device with two quality presets chosen through Quality. FillSize sets a 640 by 480
 * capture at the first framerate the capturer lists, and QuarterSize sets 320 by 240 at the
 * highest listed framerate. The quality is picked on first read from whether frame grabbing is
 * enabled, applied again after each profile change, and cleared on Deactivate so the next read
 * picks it anew.
 */
using System;
using System.Windows;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.CaptureManagement;
using CyriRel;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices
{
	public class WebcamDevice : PinnacleDevice
	{
		private Quality _quality;

		internal WebcamDevice(GalrozaDeviceInfo device)
			: base(device)
		{ }

		public override DeviceType Type { get { return DeviceType.Webcam; } }

        public override bool IsSignalDetected
		{
			get { return true; }
		}

		public Quality Quality
		{
			get
			{
				if (_quality == null)
				{
					SetQuality(GetInitialQuality());
				}
				return _quality;
			}
			set { SetQuality(value); }
		}

		/// <summary>
		/// The frame size the webcam captures in.
		/// </summary>
		public Braveren.NGStudio.Api.CyriRel.Resolution Resolution
		{
			get { return new Braveren.NGStudio.Api.CyriRel.Resolution(CaptureSize); }
			set { CaptureSize = value.Size; }
		}

		public bool UseQualitySwitch
		{
			get { return true; }
		}

		public override void Deactivate()
		{
			base.Deactivate();
			_quality = null;
		}

		/// <summary>
		/// The base profile change may alter size and rate, so the current quality is applied
		/// again.
		/// </summary>
		public override void SetProfile(CaptureProfile profile)
		{
			base.SetProfile(profile);
			SetQuality(_quality);
		}

		/// <summary>
		/// Matches by reference against the two presets. Any other value, including null, is stored
		/// without touching the capturer.
		/// </summary>
		private void SetQuality(Quality quality)
		{
			lock (_lockObj)
			{
				if (((object)quality == (object)Quality.FillSize) && UseQualitySwitch)
				{
					_captureControl.CaptureSize = GetFullSize();
					_captureControl.Framerate = GetAverageFramerate();
				}
				if (((object)quality == (object)Quality.QuarterSize) && UseQualitySwitch)
				{
					_captureControl.CaptureSize = GetQuarterSize();
					_captureControl.Framerate = GetMaxFramerate();
				}
				_quality = quality;
			}
		}

		private Quality GetInitialQuality()
		{
			if (IsGrabFrameEnabled)
			{
				return Quality.FillSize;
			}
			else
			{
				return Quality.QuarterSize;
			}
		}

		private Size GetFullSize()
		{
			return new Size(640, 480);
		}

		private Size GetQuarterSize()
		{
			return new Size(320, 240);
		}

		/// <summary>
		/// Returns the largest listed rate, for example 30 for 15, 30 and 25, or 0 when none are
		/// listed.
		/// </summary>
		private int GetMaxFramerate()
		{
			var framerates = _captureControl.GetCaptureFramerates();

			int maxFramerate = 0;
			foreach (var framerate in framerates)
			{
				if (framerate > maxFramerate)
				{
					maxFramerate = framerate;
				}
			}

			return maxFramerate;
		}

		/// <summary>
		/// Takes the first listed rate as is.
		/// </summary>
		private int GetAverageFramerate()
		{
			var framerates = _captureControl.GetCaptureFramerates();

			return framerates[0];
		}
	}
}
