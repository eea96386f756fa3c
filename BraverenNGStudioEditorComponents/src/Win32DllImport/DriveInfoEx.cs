using System;
using System.Runtime.InteropServices;
using Braveren.AppFramework.WPF.Shell;
using Microsoft.Win32.SafeHandles;

namespace Braveren.NGStudio.EditorComponents.Import.Win32DllImport
{
	/// <summary>
	/// Provides a limited implementation of the DriveInfo class of System.IO.
	/// Original implementation comes from https://support.microsoft.com/en-us/kb/236889
	/// </summary>
	public class DriveInfoEx
	{
		#region DeviceIoControl Methods
		/// <summary>
		/// FILE_DEVICE_* codes from the Windows DDK; only CD-ROM and DVD are needed here.
		/// </summary>
		public enum DeviceType : uint
		{
			FILE_DEVICE_CD_ROM = 0x0002,
			FILE_DEVICE_DVD = 0x0033,
		};

		/// <summary>
		/// MEDIA_* bit flags from the STORAGE media structures, so values may be combined.
		/// </summary>
		[Flags]
		public enum MediaCharacteristics : uint
		{
			None = 0x00000000,              // Media type is unknown
			Erasable = 0x00000001,          // Media is erasable
			WriteOnce = 0x00000002,         // Media is write once
			ReadOnly = 0x00000004,          // Media is read only
			ReadWrite = 0x00000008,         // Media is read/write
			WriteProtected = 0x00000100,    // Media is write protected
			Mounted = 0x80000000,           // Media is currently mounted on unit 0
		}

		public enum StorageMediaType : uint
		{
			Unknown = 0x00000000,       // Format is unknown
			F5_1Pt2_512 = 0x00000001,   // 5.25", 1.2MB,  512 bytes/sector
			F3_1Pt44_512 = 0x00000002,  // 3.5",  1.44MB, 512 bytes/sector
			F3_2Pt88_512 = 0x00000003,  // 3.5",  2.88MB, 512 bytes/sector
			F3_20Pt8_512 = 0x00000004,  // 3.5",  20.8MB, 512 bytes/sector
			F3_720_512 = 0x00000005,    // 3.5",  720KB,  512 bytes/sector
			F5_360_512 = 0x00000006,    // 5.25", 360KB,  512 bytes/sector
			F5_320_512 = 0x00000007,    // 5.25", 320KB,  512 bytes/sector
			F5_320_1024 = 0x00000008,   // 5.25", 320KB,  1024 bytes/sector
			F5_180_512 = 0x00000009,    // 5.25", 180KB,  512 bytes/sector
			F5_160_512 = 0x0000000a,    // 5.25", 160KB,  512 bytes/sector
			RemovableMedia = 0x0000000b,    // Removable media other than floppy
			FixedMedia = 0x0000000c,    // Fixed hard disk media
			F3_120M_512 = 0x0000000d,   // 3.5", 120M Floppy
			F3_640_512 = 0x0000000e,    // 3.5" ,  640KB,  512 bytes/sector
			F5_640_512 = 0x0000000f,    // 5.25",  640KB,  512 bytes/sector
			F5_720_512 = 0x00000010,    // 5.25",  720KB,  512 bytes/sector
			F3_1Pt2_512 = 0x00000011,   // 3.5" ,  1.2Mb,  512 bytes/sector
			F3_1Pt23_1024 = 0x00000012, // 3.5" ,  1.23Mb, 1024 bytes/sector
			F5_1Pt23_1024 = 0x00000013, // 5.25",  1.23MB, 1024 bytes/sector
			F3_128Mb_512 = 0x00000014,  // 3.5" MO 128Mb   512 bytes/sector
			F3_230Mb_512 = 0x00000015,  // 3.5" MO 230Mb   512 bytes/sector
			F8_256_128 = 0x00000016,    // 8",     256KB,  128 bytes/sector
			F3_200Mb_512 = 0x00000017,  // 3.5",   200M Floppy (HiFD)
			DDS_4mm = 0x00000020,   // Tape - DAT DDS1,2,... (all vendors)
			MiniQic = 0x00000021,   // Tape - miniQIC Tape
			Travan = 0x00000022,    // Tape - Travan TR-1,2,3,...
			QIC = 0x00000023,   // Tape - QIC
			MP_8mm = 0x00000024,    // Tape - 8mm Exabyte Metal Particle
			AME_8mm = 0x00000025,   // Tape - 8mm Exabyte Advanced Metal Evap
			AIT1_8mm = 0x00000026,  // Tape - 8mm Exabyte AIT
			DLT = 0x00000027,   // Tape - DLT Compact IIIxt, IV
			NCTP = 0x00000028,  // Tape - Philips NCTP-1
			IBM_3480 = 0x00000029,  // Tape - IBM 3480
			IBM_3490E = 0x0000002a, // Tape - IBM 3490E
			IBM_Magstar_3590 = 0x0000002b,  // Tape - IBM Magstar 3590
			IBM_Magstar_MP = 0x0000002c,    // Tape - IBM Magstar MP
			STK_DATA_D3 = 0x0000002d,   // Tape - STK Data D3
			SONY_DTF = 0x0000002e,  // Tape - Sony DTF
			DV_6mm = 0x0000002f,    // Tape - 6mm Digital Video
			DMI = 0x00000030,   // Tape - Exabyte DMI and compatible devices
			SONY_D2 = 0x00000031,   // Tape - Sony D2S and D2L
			CLEANER_CARTRIDGE = 0x00000032, // Cleaner - All Drive types that support Drive Cleaners
			CD_ROM = 0x00000033,    // Opt_Disk - CD
			CD_R = 0x00000034,  // Opt_Disk - CD-Recordable (Write Once)
			CD_RW = 0x00000035, // Opt_Disk - CD-Rewriteable
			DVD_ROM = 0x00000036,   // Opt_Disk - DVD-ROM
			DVD_R = 0x00000037, // Opt_Disk - DVD-Recordable (Write Once)
			DVD_RW = 0x00000038,    // Opt_Disk - DVD-Rewriteable
			MO_3_RW = 0x00000039,   // Opt_Disk - 3.5" Rewriteable MO Disk
			MO_5_WO = 0x0000003a,   // Opt_Disk - MO 5.25" Write Once
			MO_5_RW = 0x0000003b,   // Opt_Disk - MO 5.25" Rewriteable (not LIMDOW)
			MO_5_LIMDOW = 0x0000003c,   // Opt_Disk - MO 5.25" Rewriteable (LIMDOW)
			PC_5_WO = 0x0000003d,   // Opt_Disk - Phase Change 5.25" Write Once Optical
			PC_5_RW = 0x0000003e,   // Opt_Disk - Phase Change 5.25" Rewriteable
			PD_5_RW = 0x0000003f,   // Opt_Disk - PhaseChange Dual Rewriteable
			ABL_5_WO = 0x00000040,  // Opt_Disk - Ablative 5.25" Write Once Optical
			PINNACLE_APEX_5_RW = 0x00000041, // Opt_Disk - Pinnacle Apex 4.6GB Rewriteable Optical
			SONY_12_WO = 0x00000042,    // Opt_Disk - Sony 12" Write Once
			PHILIPS_12_WO = 0x00000043, // Opt_Disk - Philips/LMS 12" Write Once
			HITACHI_12_WO = 0x00000044, // Opt_Disk - Hitachi 12" Write Once
			CYGNET_12_WO = 0x00000045,  // Opt_Disk - Cygnet/ATG 12" Write Once
			KODAK_14_WO = 0x00000046,   // Opt_Disk - Kodak 14" Write Once
			MO_NFR_525 = 0x00000047,    // Opt_Disk - Near Field Recording (Terastor)
			NIKON_12_RW = 0x00000048,   // Opt_Disk - Nikon 12" Rewriteable
			IOMEGA_ZIP = 0x00000049,    // Mag_Disk - Iomega Zip
			IOMEGA_JAZ = 0x0000004a,    // Mag_Disk - Iomega Jaz
			SYQUEST_EZ135 = 0x0000004b, // Mag_Disk - Syquest EZ135
			SYQUEST_EZFLYER = 0x0000004c,   // Mag_Disk - Syquest EzFlyer
			SYQUEST_SYJET = 0x0000004d, // Mag_Disk - Syquest SyJet
			AVATAR_F2 = 0x0000004e,     // Mag_Disk - 2.5" Floppy
			MP2_8mm = 0x0000004f,   // Tape - 8mm Hitachi
			DST_S = 0x00000050, // Tape - Ampex DST Small Tapes
			DST_M = 0x00000051, // Tape - Ampex DST Medium Tapes
			DST_L = 0x00000052, // Tape - Ampex DST Large Tapes
			VXATape_1 = 0x00000053, // Tape - Ecrix 8mm Tape
			VXATape_2 = 0x00000054, // Tape - Ecrix 8mm Tape
			STK_9840 = 0x00000055,  // Tape - STK 9840
			LTO_Ultrium = 0x00000056,   // Tape - LTO Ultrium
			LTO_Accelis = 0x00000057,   // Tape - LTO Accelis
			DVD_RAM = 0x00000058,   // Opt_Disk - DVD-RAM
			AIT_8mm = 0x00000059,   // Tape - AIT
			ADR_1 = 0x0000005a, // Mag_Disk - OnStream ADR
			ADR_2 = 0x0000005b, // Mag_Disk - OnStream ADR
			STK_9940 = 0x0000005c   // Tape - STK 9940
		}

		/// <summary>
		/// The layout must match DEVICE_MEDIA_INFO as the driver returns it; field order and sizes
		/// must not change.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct DEVICE_MEDIA_INFO
		{
			public Int64 Cylinders;
			public StorageMediaType MediaType;
			public UInt32 TracksPerCylinder;
			public UInt32 SectorsPerTrack;
			public UInt32 BytesPerSector;
			public UInt32 NumberMediaSides;
			public MediaCharacteristics MediaCharacteristics; // Bitmask of MEDIA_XXX values. 
		}
		/// <summary>
		/// GET_MEDIA_TYPES with a fixed array of 50 entries, so Marshal.SizeOf gives a buffer big
		/// enough for up to 50 media descriptions.
		/// </summary>
		private struct GET_MEDIA_TYPES
		{
			public DeviceType DeviceType;              // FILE_DEVICE_XXX values
			public UInt32 MediaInfoCount;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)]
			public DEVICE_MEDIA_INFO[] MediaInfo;
		}
		#endregion
		/// <summary>
		/// IOCTL_STORAGE_GET_MEDIA_TYPES_EX, built from the storage device type, the function code
		/// and read access.
		/// </summary>
		const Int32 IOCTL_STORAGE_GET_MEDIA_TYPES_EX = 0x002D0C04;

		const uint GENERIC_READ = 0x80000000;
		const uint GENERIC_WRITE = 0x40000000;
		const uint AccessReadWrite = GENERIC_READ | GENERIC_WRITE;
		const uint ShareRead = 0x00000001;
		const uint ShareReadWrite = 0x00000003;
		const uint OpenExisting = 0x00000003;
		#region DllImports
		[DllImport("kernel32.dll")]
		private static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode,
			IntPtr lpInBuffer, int nInBufferSize,
			ref GET_MEDIA_TYPES lpOutBuffer, int nOutBufferSize,
			ref UInt32 lpBytesReturned, IntPtr lpOverlapped);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern SafeFileHandle CreateFile(
			string lpFileName,                      // LPCTSTR lpFileName
			uint dwDesiredAccess,                           // DWORD dwDesiredAccess, 
			uint dwShareMode,                               // DWORD dwShareMode, 
			IntPtr lpSecurityAttributes,                    // LPSECURITY_ATTRIBUTES lpSecurityAttributes, 
			uint dwCreationDisposition,                     // DWORD dwCreationDisposition, 
			uint dwFlagsAndAttributes,                      // DWORD dwFlagsAndAttributes, 
			IntPtr hTemplateFile                            // HANDLE hTemplateFile
			);
		#endregion
		/// <summary>
		/// True only when the storage driver reports the drive as a DVD device; a CD-only drive
		/// returns false.
		/// </summary>
		public static bool IsDvdType(string driveLetter)
		{
			bool result = false;

			SafeFileHandle fd = null;
			// Turns "D:\" into "\\.\D:", the volume device path that CreateFile needs for IOCTL
			// access.
			string DeviceName = @"\\.\" + driveLetter.Replace(@"\", "");
			try
			{
				fd = CreateFile(DeviceName, GENERIC_READ, ShareRead, IntPtr.Zero, OpenExisting, 0, IntPtr.Zero);

				GET_MEDIA_TYPES MediaTypes = new GET_MEDIA_TYPES();
				UInt32 cbBytesReturned = 0;
				bool hr = DeviceIoControl(fd.DangerousGetHandle(), IOCTL_STORAGE_GET_MEDIA_TYPES_EX,
					IntPtr.Zero, 0, ref MediaTypes, Marshal.SizeOf(MediaTypes), ref cbBytesReturned, IntPtr.Zero);

				// The return value of DeviceIoControl is not checked; if the call fails,
				// DeviceType stays 0 and the result is false.
				result = (MediaTypes.DeviceType == DeviceType.FILE_DEVICE_DVD);
			}
			finally
			{
				// The handle is closed on both the normal and the exception path.
				fd.Close();
			}
			return result;
		}

		public static string GetDriveName(string drivePath)
		{
			// Only the display name is used, for example the volume label with the drive letter,
			// as shown in Explorer.
			ShellAPI.SHFILEINFO fi = new ShellAPI.SHFILEINFO();
			ShellAPI.SHGetFileInfo(drivePath,
					0,
					ref fi,
					Marshal.SizeOf(fi),
					ShellAPI.SHGFI.SHGFI_DISPLAYNAME | ShellAPI.SHGFI.SHGFI_TYPENAME | ShellAPI.SHGFI.SHGFI_ATTRIBUTES);
			return fi.szDisplayName;
		}
	}
}
