// Stand-in for the host toolkit's shell helpers (Braveren.AppFramework.WPF.Shell): the shell32 declarations it wraps
// (P/Invoke: Windows only).
using System;
using System.Runtime.InteropServices;

namespace Braveren.AppFramework.WPF.Shell
{
	public class ShellAPI
	{
		[Flags]
		public enum SHGFI : uint
		{
			SHGFI_DISPLAYNAME = 0x000000200,
			SHGFI_TYPENAME = 0x000000400,
			SHGFI_ATTRIBUTES = 0x000000800
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct SHFILEINFO
		{
			public IntPtr hIcon;
			public int iIcon;
			public uint dwAttributes;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string szTypeName;
		}

		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr SHGetFileInfo(string path, uint fileAttributes, ref SHFILEINFO fileInfo, int fileInfoSize, SHGFI flags);
	}
}
