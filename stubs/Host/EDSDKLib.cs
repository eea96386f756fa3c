// Stand-in for EDSDKLib, the wrapper of Canon's EOS Digital SDK (EDSDK.dll). It finds no camera:
// the camera list is empty and every call on a camera, stream or image answers EDS_ERR_DEVICE_NOT_FOUND.
using System;

namespace EDSDKLib
{
	public static class EDSDK
	{
		public const uint EDS_ERR_OK = 0x00000000;
		public const uint EDS_ERR_DEVICE_NOT_FOUND = 0x00000080;

		public const uint PropID_ImageQuality = 0x00000100;
		public const uint PropID_FocusInfo = 0x00000104;
		public const uint PropID_WhiteBalance = 0x00000106;
		public const uint PropID_SaveTo = 0x0000000b;
		public const uint PropID_ISOSpeed = 0x00000402;
		public const uint PropID_MeteringMode = 0x00000403;
		public const uint PropID_Av = 0x00000405;
		public const uint PropID_Tv = 0x00000406;
		public const uint PropID_ExposureCompensation = 0x00000407;
		public const uint PropID_AEModeSelect = 0x00000436;
		public const uint PropID_Evf_Mode = 0x00000501;
		public const uint PropID_Evf_ZoomPosition = 0x00000508;
		public const uint PropID_Evf_AFMode = 0x0000050E;

		public const uint CameraCommand_TakePicture = 0x00000000;
		public const uint CameraCommand_PressShutterButton = 0x00000004;
		public const uint CameraCommand_EvfAf = 0x00000102;
		public const uint CameraCommand_DriveLensEvf = 0x00000103;

		public const uint ObjectEvent_All = 0x00000200;
		public const uint ObjectEvent_DirItemRequestTransferDT = 0x00000208;

		public enum EdsSaveTo : uint { Camera = 1, Host = 2, Both = 3 }

		public enum EdsShutterButton : uint { CameraCommand_ShutterButton_OFF = 0x00000000, CameraCommand_ShutterButton_Completely_NonAF = 0x00010003 }

		public enum EdsFileCreateDisposition : uint { CreateNew = 0, CreateAlways = 1 }

		public enum EdsAccess : uint { Read = 0, Write = 1, ReadWrite = 2 }

		public delegate uint EdsObjectEventHandler(uint inEvent, IntPtr inRef, IntPtr inContext);

		public struct EdsCapacity
		{
			public int NumberOfFreeClusters;
			public int BytesPerSector;
			public int Reset;
		}

		public struct EdsDeviceInfo
		{
			public string szPortName;
			public string szDeviceDescription;
		}

		public struct EdsDirectoryItemInfo
		{
			public ulong Size;
		}

		public struct EdsPoint
		{
			public int x;
			public int y;
		}

		public struct EdsSize
		{
			public int width;
			public int height;
		}

		public struct EdsRect
		{
			public int x;
			public int y;
			public int width;
			public int height;
		}

		public struct EdsFocusPoint
		{
			public uint valid;
			public uint selected;
			public uint justFocus;
			public EdsRect rect;
		}

		public struct EdsFocusInfo
		{
			public EdsRect imageRect;
			public uint pointNumber;
			public EdsFocusPoint[] focusPoint;
		}

		public struct EdsPropertyDesc
		{
			public int NumElements;
			public int[] PropDesc;
		}

		/// <summary>No camera is connected: an empty list.</summary>
		public static uint EdsGetCameraList(out IntPtr outCameraListRef)
		{
			// Hands back a zero reference with EDS_ERR_OK, where EDSDK gives a list object to be
			// released even when no camera is attached.
			outCameraListRef = IntPtr.Zero;
			return EDS_ERR_OK;
		}

		public static uint EdsGetChildCount(IntPtr inRef, out int outCount)
		{
			// Ignores the reference and always counts zero, so a caller's loop over the cameras
			// never runs.
			outCount = 0;
			return EDS_ERR_OK;
		}

		/// <summary>
		/// Except EdsRelease, each call from here on ignores its arguments, fills any out value
		/// with zeros or an empty array and returns EDS_ERR_DEVICE_NOT_FOUND.
		/// </summary>
		public static uint EdsGetChildAtIndex(IntPtr inRef, int inIndex, out IntPtr outRef)
		{
			outRef = IntPtr.Zero;
			return EDS_ERR_DEVICE_NOT_FOUND;
		}

		public static uint EdsGetDeviceInfo(IntPtr inCameraRef, out EdsDeviceInfo outDeviceInfo)
		{
			outDeviceInfo = new EdsDeviceInfo();
			return EDS_ERR_DEVICE_NOT_FOUND;
		}

		public static uint EdsRelease(IntPtr inRef)
		{
			// Returns 0 for any reference; in EDSDK the result is the remaining reference count,
			// not an error code.
			return EDS_ERR_OK;
		}

		public static uint EdsGetPropertyData(IntPtr inRef, uint inPropertyID, int inParam, out uint outPropertyData)
		{
			outPropertyData = 0;
			return EDS_ERR_DEVICE_NOT_FOUND;
		}

		public static uint EdsGetPropertyData(IntPtr inRef, uint inPropertyID, int inParam, out EdsFocusInfo outPropertyData)
		{
			outPropertyData = new EdsFocusInfo { focusPoint = new EdsFocusPoint[0] };
			return EDS_ERR_DEVICE_NOT_FOUND;
		}

		public static uint EdsGetPropertyData(IntPtr inRef, uint inPropertyID, int inParam, out EdsRect outPropertyData)
		{
			outPropertyData = new EdsRect();
			return EDS_ERR_DEVICE_NOT_FOUND;
		}

		public static uint EdsGetPropertyData(IntPtr inRef, uint inPropertyID, int inParam, out EdsSize outPropertyData)
		{
			outPropertyData = new EdsSize();
			return EDS_ERR_DEVICE_NOT_FOUND;
		}

		public static uint EdsGetPropertyDesc(IntPtr inRef, uint inPropertyID, out EdsPropertyDesc outPropertyDesc)
		{
			outPropertyDesc = new EdsPropertyDesc { PropDesc = new int[0] };
			return EDS_ERR_DEVICE_NOT_FOUND;
		}

		public static uint EdsSetPropertyData(IntPtr inRef, uint inPropertyID, int inParam, int inPropertySize, object inPropertyData)
		{
			return EDS_ERR_DEVICE_NOT_FOUND;
		}

		public static uint EdsSetPropertyData(IntPtr inRef, uint inPropertyID, int inParam, object inPropertyData)
		{
			return EDS_ERR_DEVICE_NOT_FOUND;
		}

		public static uint EdsSendCommand(IntPtr inCameraRef, uint inCommand, int inParam)
		{
			return EDS_ERR_DEVICE_NOT_FOUND;
		}

		public static uint EdsSetCapacity(IntPtr inCameraRef, EdsCapacity inCapacity)
		{
			return EDS_ERR_DEVICE_NOT_FOUND;
		}

		public static uint EdsSetObjectEventHandler(IntPtr inCameraRef, uint inEvent, EdsObjectEventHandler inObjectEventHandler, IntPtr inContext)
		{
			// The handler is not kept, so no object event is ever raised.
			return EDS_ERR_DEVICE_NOT_FOUND;
		}

		public static uint EdsGetDirectoryItemInfo(IntPtr inDirItemRef, out EdsDirectoryItemInfo outDirItemInfo)
		{
			outDirItemInfo = new EdsDirectoryItemInfo();
			return EDS_ERR_DEVICE_NOT_FOUND;
		}

		public static uint EdsCreateFileStream(string inFileName, EdsFileCreateDisposition inCreateDisposition, EdsAccess inDesiredAccess, out IntPtr outStream)
		{
			outStream = IntPtr.Zero;
			return EDS_ERR_DEVICE_NOT_FOUND;
		}

		public static uint EdsCreateMemoryStream(ulong inBufferSize, out IntPtr outStream)
		{
			outStream = IntPtr.Zero;
			return EDS_ERR_DEVICE_NOT_FOUND;
		}

		public static uint EdsDownload(IntPtr inDirItemRef, ulong inReadSize, IntPtr outStream)
		{
			return EDS_ERR_DEVICE_NOT_FOUND;
		}

		public static uint EdsDownloadComplete(IntPtr inDirItemRef)
		{
			return EDS_ERR_DEVICE_NOT_FOUND;
		}

		public static uint EdsCreateEvfImageRef(IntPtr inStreamRef, out IntPtr outEvfImageRef)
		{
			outEvfImageRef = IntPtr.Zero;
			return EDS_ERR_DEVICE_NOT_FOUND;
		}

		public static uint EdsDownloadEvfImage(IntPtr inCameraRef, IntPtr inEvfImageRef)
		{
			return EDS_ERR_DEVICE_NOT_FOUND;
		}
	}
}
