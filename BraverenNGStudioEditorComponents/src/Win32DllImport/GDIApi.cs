using System;
using System.Runtime.InteropServices;

namespace Braveren.NGStudio.EditorComponents.Import.Win32DllImport
{
	/// <summary>
	/// GDI calls (gdi32.dll, Windows only).
	/// </summary>
	public static class GDIApi
	{
		/// <summary>
		/// Frees a GDI object such as the HBITMAP of Bitmap.GetHbitmap, which the garbage
		/// collector does not free.
		/// </summary>
		[DllImport("gdi32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool DeleteObject(IntPtr hObject);
	}
}
