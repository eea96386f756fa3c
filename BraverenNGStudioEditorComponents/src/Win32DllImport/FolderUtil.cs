/*
 * Reports whether a folder contains at least one subdirectory that is not hidden. It lists the
 * folder's entries through the Win32 find API and stops at the first match, so large folders are
 * not fully scanned.
 */
using System;
using System.Runtime.InteropServices;

namespace Braveren.NGStudio.EditorComponents.Import.Win32DllImport
{
	public static class FolderUtil
	{		
        /// <summary>
        /// Sequential layout mirrors the Win32 find data record. The 260 and 14 sizes match the
        /// native full-name and short-name buffers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
        private struct WIN32_FIND_DATA 
        {
            public uint dwFileAttributes;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            public uint dwReserved0;
            public uint dwReserved1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)] 
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=14)] 
            public string cAlternateFileName;
        }

        private const int FILE_ATTRIBUTE_HIDDEN = 0x2;
        private const int FILE_ATTRIBUTE_DIRECTORY = 0x10;
        private const int INVALID_HANDLE_VALUE = -1;

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr FindFirstFile(string lpFileName, out WIN32_FIND_DATA lpFindFileData);
        [DllImport("kernel32.dll", CharSet=CharSet.Auto)]
        private static extern int FindNextFile(IntPtr hFindFile, out WIN32_FIND_DATA lpFindFileData);
        [DllImport("kernel32.dll")]
        private static extern int FindClose(IntPtr hFindFile);

        public static bool HasSubfolder(string folder)
        {
            // Adds a trailing backslash so the "*" pattern lists the folder's contents rather than
            // the folder itself.
            if (!folder.EndsWith("\\"))
            {
                folder += '\\';
            }

            WIN32_FIND_DATA wfd;
            IntPtr hRes = FindFirstFile(folder + "*", out wfd);
            bool has = false;

            // An invalid handle, for example from a missing folder, leaves the result false.
            if (hRes != (IntPtr)INVALID_HANDLE_VALUE)
            {
                do
                {
                    // Skips hidden entries, files and the "." and ".." entries. The loop ends at
                    // the first match or when FindNextFile returns zero.
                    has = ((wfd.dwFileAttributes & FILE_ATTRIBUTE_HIDDEN) == 0) &&
                          ((wfd.dwFileAttributes & FILE_ATTRIBUTE_DIRECTORY) != 0) &&
                          (wfd.cFileName != "..") && (wfd.cFileName != ".");

                } while (!has && FindNextFile(hRes, out wfd) != 0);

                // The find handle is closed only when it was opened successfully.
                FindClose(hRes);
            }

            return has;
        }
	}
}
