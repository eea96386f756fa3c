using System.Text;
using System.Windows;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using System.Windows.Threading;
using System.Windows.Interop;
using Braveren.AppFramework;

namespace CyriRel
{
	public enum DeviceMode
	{
		/// <summary>
		/// Commands carry fixed numbers, not positions, and Stop lies between Play and Pause, so
		/// the members must not be reordered or renumbered.
		/// </summary>
		Play = 4296,
		Pause = 4298,
		Stop = 4297,
		FastForward = 4300,
		FastRewind = 4301,
		StepForward = 4304,
		StepBack = 4905,
		PlayFastestFwd = 5029, 
		PlaySlowestFwd = 5030, 
		PlayFastestRew = 5031,
		PlaySlowestRew = 5032,
		/// <summary>
		/// Modes that a DV or HDV tape device reports through ControllableDevice.Mode but is
		/// never commanded into; they follow the commands' numbers.
		/// </summary>
		ImpendingStop,
		VarispeedForward,
		VarispeedReverse,
		HDV_Play,
		HDV_Pause,
		HDV_VarispeedForward,
		HDV_VarispeedReverse,
		HDV_KeyFrameSearchForward,
		HDV_KeyFrameSearchReverse,
		DV_Capture,
		DV_VarispeedForward,
		DV_VarispeedReverse
	}

	/// <summary>
	/// Different profile families to chose between in ProfileInfo
	/// </summary>
	public enum ProfileClass
	{
		AVI,
		MPEG,
		HDV,
		MPEG4,
		DIVX,
		ASF,
		Proxy
	}

	public enum AudioCodingMode
	{
		Mono = 0,
		Stereo = 1,
		DualChannel = 2,
		JointStereo = 3
	}

	public enum RateControlMode
	{
		CBR = 0,
		VBR = 1
	}

	/// <summary>
	/// Encoding format to fill with in ProfileInfo
	/// </summary>
	public enum VideoEncodingFormat
	{
		/// <summary>
		/// Only the first member is numbered here and in the enums below; the rest count on from
		/// it, so new members belong at the end to keep stored values stable.
		/// </summary>
		YUV = 0,
		DV,
		MJPEG,
		MPEG1,
		MPEG2,
		MPEG4,
		WMV,
		RM,
		PIM1,
		DCMJPEG,
    XL,
    INDEO,
    H263,
    DIVX,
    H264,
	};

	/// <summary>
	/// Which codec to chose between in ProfileInfo interms of audio of certain devices.
	/// </summary>
	public enum AudioEncodingFormat
	{
		PCM = 0,               
		LPCM,
		MP1,
		MP2,
		MP3,
		AC3,
		WMA,
		MP4,
		AMR,
		Real,
		ULAW,
	}

	/// <summary>
	/// mux format files to handle
	/// </summary>
	public enum MuxFormat
	{
		Avi = 0,
		Mpeg1SS,
		Mpeg2PS,
		Mpeg2TS,
		MpegES,
		Asf,
		Rm,
		Mpeg4,
		QuickTime
	}

	/// <summary>
	/// Interlacing mode to determine in ProfileInfo
	/// </summary>
	public enum FrameFormat
	{
		Interlaced = 0,
		Progressive,
		TopFieldFirst,
		BottomFieldFirst,
	};
	
	/// <summary>
	/// Determines the multiple of framerates of video with multiple 30 or 29_97
	/// </summary>
	public enum Framerate
	{
		/// <summary>
		/// A member name stands for a frame rate with the dot written as an underscore: x29_97 is
		/// 29.97, with value 3 by position.
		/// </summary>
		x23_97 = 0,
		x24,
		x25,
		x29_97,
		x30,
		x50,
		x59_94,
		x60,
	};

	public enum FormatConstraint
	{
		None = 0,
		VCD,
		SVCD,
		DVD,
		HandHeld,
		Portable,
		HomeTheater,
		DIVXHD,
	};

	/// <summary>
	/// Different kinds of cd/dvd formats
	/// </summary>
	public enum MenuStructure
	{
		None = 0,
		DVD,
		SVCD,
		VCD,
		DIVXMEDIA
	};
}
