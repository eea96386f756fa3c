// Stand-in for the CyriRel capture engine (capture, preview, audio/video/device controls, profiles,
// scene detection, time codes). It finds no capture hardware: CreateCapturer gives null, GetDevices none.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

namespace CyriRel
{
    public static class DebugLog
    {
        public const uint ErrorLevel = 1;
        public const uint EventLevel = 2;
        public const uint VerboseLevel = 3;

        public const uint TraceUser = 1;
        public const uint GalrozaDeviceUser = 2;
        public const uint CaptureManagerUser = 3;
        public const uint UIUser = 4;
        public const uint TreeShellUser = 5;
        public const uint WiaUser = 6;
        public const uint WpdUser = 7;

        public static void Trace(uint user, uint level, string message)
        {
            System.Diagnostics.Trace.Write(string.Format("[{0}:{1}] {2}", user, level, message));
        }
    }

    /// <summary>Driver kinds that the engine reports as GalrozaDeviceInfo.DeviceId.</summary>
    public static class DeviceGuids
    {
        public static readonly Guid DV = Guid.NewGuid();
        public static readonly Guid DVTS = Guid.NewGuid();
        public static readonly Guid WEBCAM = Guid.NewGuid();
    }

    public class VideoSourceInfo
    {
        public VideoSourceInfo(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class GalrozaDeviceInfo
    {
        public Guid DeviceId { get; set; }
        public Guid Id { get; set; }
        public string Name { get; set; }
        public IEnumerable<VideoSourceInfo> VideoSources { get; set; }
    }

    public static class CaptureManager2
    {
        /// <summary>The capture devices present: none without the engine.</summary>
        public static GalrozaDeviceInfo[] GetDevices()
        {
            return new GalrozaDeviceInfo[0];
        }

        public static CaptureControl CreateCapturer(Guid deviceId)
        {
            return null;
        }

        public static void ReleaseCapturer(CaptureControl control)
        {
        }

        public static CaptureControl CurrentCaptureControl
        {
            get { return null; }
        }
    }

    public interface CaptureControl : IDisposable
    {
        Guid DeviceId { get; }
        int AspectRatio { get; set; }
        int AudioEncodingFormat { get; set; }
        int[] AudioEncodingFormats { get; }
        bool CanDetectScenes { get; }
        bool CanUseCaptureMode { get; }
        string CaptureFileName { get; set; }
        int CaptureFormat { get; set; }
        IEnumerable<int> CaptureFormats { get; }
        int CaptureMode { get; set; }
        System.Windows.Size CaptureSize { get; set; }
        int CapturedFrames { get; }
        int DroppedFrames { get; }
        int Framerate { get; set; }
        bool IsControlledCaptureAccessable { get; }
        bool IsFrameGrabberEnabled { get; set; }
        bool IsScenePiconAvailable { get; }
        bool IsSecamSupported { get; }
        bool IsStopOnSignalEnds { get; set; }
        int SceneDetectionInterval { get; set; }
        int SceneDetectionMethod { get; set; }
        int[] SceneDetectionMethods { get; }
        int VideoBitrate { get; set; }
        int VideoEncodingQuality { get; set; }
        int VideoStandard { get; set; }
        int Vmr9Allocator { get; set; }

        event EventHandler AspectRatioChanged;
        event EventHandler CapturingStopped;
        event EventHandler FramerateChanged;
        event EventHandler VideoStandardChanged;

        bool CheckSignal();
        AudioControl GetAudioControl();
        int[] GetCaptureFramerates();
        /// <summary>The frame sizes the device captures in.</summary>
        System.Windows.Size[] GetCaptureSizes();
        DeviceControl GetDeviceControl();
        PreviewControl GetPreviewControl();
        ProfileEnumerator GetProfileEnumerator();
        SceneDetector GetSceneDetector();
        VideoControl GetVideoControl();
        uint GetVmr9AllocatorFrameNumber();
        IntPtr GetVmr9AllocatorSurface();
        Bitmap GrabFrame();
        /// <summary>The values a camera offers for a setting, the index of the current one and whether it can be changed.</summary>
        string[] GetCameraSetting(int setting, ref int valueDefault, ref int enable);
        void SetCameraSetting(int setting, string value);
        void ResetVmr9AllocatorSurface();
        void SetAspectRatio(int aspectRatio);
        void SetVideoStandardWithoutEvent(int videoStandard);
        bool StartCapture();
        bool StartCaptureDuration(int frames);
        bool StartCaptureDuration(int startFrame, int endFrame);
        bool StartPreview();
        void Stop();
    }

    public interface AudioControl : IDisposable
    {
        DeviceParameter Balance { get; }
        DeviceParameter Volume { get; }
        DeviceParameter LevelLeftParam { get; }
        DeviceParameter LevelRightParam { get; }
        bool IsMono { get; }
        void SetDefaultAudioSource();
    }

    public interface VideoControl : IDisposable
    {
        DeviceParameter Brightness { get; }
        DeviceParameter ColorSaturation { get; }
        DeviceParameter Contrast { get; }
        DeviceParameter Hue { get; }
        DeviceParameter Sharpness { get; }
        VideoSourceInfo CurrentVideoSource { get; set; }
        int VideoSourceCount { get; }
        CropParameter CropTop { get; }
        CropParameter CropBottom { get; }
        CropParameter CropLeft { get; }
        CropParameter CropRight { get; }
    }

    /// <summary>What the capture cuts off one edge of the frame, in pixels; Max is the frame's size across that edge.</summary>
    public class CropParameter
    {
        public int Value { get; set; }
        public int Max { get; set; }
    }

    public interface PreviewControl : IDisposable
    {
        IntPtr OwnerWnd { get; set; }
        bool UseAudioPreview { get; set; }
    }

    public interface SceneDetector : IDisposable
    {
        bool IsEnabled { get; set; }
        void EnableSceneListFile(string fileName);
        void ForceNextScene();
        DetectedScene GetNextScene();
    }

    public interface ProfileEnumerator : IDisposable
    {
        IEnumerable<Profile> GetProfiles();
        void SetProfile(int id);
    }

    /// <summary>Tape transport of a DV/HDV device.</summary>
    public interface DeviceControl : IDisposable
    {
        bool? IsCameraMode { get; }
        int Mode { get; }
        TimeCode Timecode { get; }
        int? GetTapeVideoStandard();
        void UpdateTimeCode();
        void Play();
        void Pause();
        void Stop();
        void ReversePlay();
        void FastForward();
        void FastRewind();
        void StepBack();
        void StepForward();
    }

    public class Profile
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int VideoStandard { get; set; }
        public int CaptureFormat { get; set; }
        /// <summary>The profile's XML text.</summary>
        public string Data { get; set; }

        public Profile Clone()
        {
            return (Profile)MemberwiseClone();
        }
    }

    public class DetectedScene
    {
        public DetectedScene(Bitmap bitmap, int timeStamp)
        {
            Bitmap = bitmap;
            TimeStamp = timeStamp;
        }

        public Bitmap Bitmap { get; private set; }
        /// <summary>Frame number of the scene start.</summary>
        public int TimeStamp { get; private set; }
    }

    /// <summary>A device setting (brightness, volume, ...) with its range.</summary>
    public class DeviceParameter
    {
        public int Value { get; set; }
        public int Default { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public int Step { get; set; }
        public bool NotSupported { get; set; }

        public void SetDefault()
        {
            Value = Default;
        }

        public static DeviceParameter Deserialize(XmlReader reader)
        {
            DeviceParameter parameter = new DeviceParameter();
            parameter.ReadXml(reader);
            return parameter;
        }

        public void ReadXml(XmlReader reader)
        {
            if (!reader.IsStartElement("DeviceParameter"))
            {
                reader.ReadToFollowing("DeviceParameter");
            }
            Value = int.Parse(reader.GetAttribute("Value"));
            Default = int.Parse(reader.GetAttribute("Default"));
            reader.Read();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("DeviceParameter");
            writer.WriteAttributeString("Value", Value.ToString());
            writer.WriteAttributeString("Default", Default.ToString());
            writer.WriteEndElement();
        }
    }

    public static class Util
    {
        // Frame rates by the engine's frame rate code (23.976, 24, 25, 29.97, 30, 50, 59.94, 60).
        private static readonly double[] Rates = { 24000d / 1001, 24, 25, 30000d / 1001, 30, 50, 60000d / 1001, 60 };

        public static double ConvertFrameRateToDouble(int frameRateCode)
        {
            return Rates[frameRateCode];
        }

        public static int ConvertFrameRateToInt(int frameRateCode)
        {
            return (int)(Rates[frameRateCode] + 0.5);
        }
    }

    /// <summary>
    /// A time code: a frame count shown as hh:mm:ss:ff at a whole frame rate. Empty until a time is set.
    /// </summary>
    public class TimeCode
    {
        public const uint SystemNTSC = 0;
        public const uint SystemPAL = 1;

        private int _frames;
        private bool _isEmpty = true;

        public TimeCode()
        {
            System = SystemNTSC;
            Framerate = 30;
        }

        public TimeCode(TimeCode other)
        {
            _frames = other._frames;
            _isEmpty = other._isEmpty;
            System = other.System;
            Framerate = other.Framerate;
        }

        public TimeCode(int frames, uint system)
        {
            SetTime(frames, system);
        }

        public uint System { get; private set; }
        public int Framerate { get; set; }
        public bool IsEmpty { get { return _isEmpty; } }

        /// <summary>Total frames.</summary>
        public int Timecode
        {
            get { return _frames; }
            set { _frames = value; _isEmpty = false; }
        }

        public int Hours { get { return _frames / (Framerate * 3600); } }
        public int Minutes { get { return _frames / (Framerate * 60) % 60; } }
        public int Seconds { get { return _frames / Framerate % 60; } }
        public int Frames { get { return _frames % Framerate; } }

        public void SetTime(int frames, uint system)
        {
            System = system;
            Framerate = system == SystemPAL ? 25 : 30;
            Timecode = frames;
        }

        public void SetTime(int hours, int minutes, int seconds, int frames)
        {
            Timecode = ((hours * 60 + minutes) * 60 + seconds) * Framerate + frames;
        }

        public void Reset()
        {
            _frames = 0;
            _isEmpty = true;
        }

        public override string ToString()
        {
            return string.Format("{0:d2}:{1:d2}:{2:d2}:{3:d2}", Hours, Minutes, Seconds, Frames);
        }

        public static TimeCode operator +(TimeCode a, TimeCode b)
        {
            TimeCode result = new TimeCode(a);
            result.Timecode = a._frames + b._frames;
            return result;
        }

        public static TimeCode operator -(TimeCode a, TimeCode b)
        {
            TimeCode result = new TimeCode(a);
            result.Timecode = a._frames - b._frames;
            return result;
        }

        public static bool operator <(TimeCode a, TimeCode b) { return a._frames < b._frames; }
        public static bool operator >(TimeCode a, TimeCode b) { return a._frames > b._frames; }
        public static bool operator <=(TimeCode a, TimeCode b) { return a._frames <= b._frames; }
        public static bool operator >=(TimeCode a, TimeCode b) { return a._frames >= b._frames; }
    }

    /// <summary>
    /// The hh:mm:ss:ff fields of a time code as shown, at a whole frame rate.
    /// </summary>
    public class TimeCodeVisual
    {
        public TimeCodeVisual() : this(30)
        {
        }

        public TimeCodeVisual(int framerate)
        {
            Framerate = framerate;
        }

        public int Framerate { get; private set; }
        public int Hours { get; set; }
        public int Minutes { get; set; }
        public int Seconds { get; set; }
        public int Frames { get; set; }

        /// <summary>Total frames.</summary>
        public int Timecode
        {
            get { return ((Hours * 60 + Minutes) * 60 + Seconds) * Framerate + Frames; }
            set
            {
                Hours = value / (Framerate * 3600);
                Minutes = value / (Framerate * 60) % 60;
                Seconds = value / Framerate % 60;
                Frames = value % Framerate;
            }
        }

        /// <summary>Sets a non-empty time code to the time shown here, at the time code's own frame rate.</summary>
        public void FillTimeCode(TimeCode timeCode)
        {
            if (!timeCode.IsEmpty)
            {
                timeCode.SetTime(Hours, Minutes, Seconds, Frames);
            }
        }

        public void Reset()
        {
            Timecode = 0;
        }

        public override string ToString()
        {
            return string.Format("{0:d2}:{1:d2}:{2:d2}:{3:d2}", Hours, Minutes, Seconds, Frames);
        }

        /// <summary>The time shown by a time code at its current frame rate.</summary>
        public static explicit operator TimeCodeVisual(TimeCode timeCode)
        {
            TimeCodeVisual visual = new TimeCodeVisual(timeCode.Framerate);
            visual.Timecode = timeCode.Timecode;
            return visual;
        }
    }
}
