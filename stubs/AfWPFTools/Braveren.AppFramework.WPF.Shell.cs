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

		public enum CSIDL
		{
			DESKTOP = 0x0000
		}

		public enum SHGFP
		{
			SHGFP_TYPE_CURRENT = 0
		}

		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		public static extern int SHGetFolderPath(IntPtr hwndOwner, CSIDL nFolder, IntPtr hToken, SHGFP dwFlags, System.Text.StringBuilder pszPath);

		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		public static extern IntPtr SHGetFileInfo(string path, uint fileAttributes, ref SHFILEINFO fileInfo, int fileInfoSize, SHGFI flags);
	}
}
