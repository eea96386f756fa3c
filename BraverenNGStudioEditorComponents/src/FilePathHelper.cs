using System;
using System.IO;
using System.Runtime.InteropServices;
using Braveren.AppFramework.WPF.Shell;

namespace Braveren.NGStudio.EditorComponents.Import
{
    /// <summary>
    /// Paths as the Windows shell shows them: each folder under its display name (a localized
    /// name for the user's shell folders, e.g. "Documents").
    /// </summary>
    public static class FilePathHelper
    {
        /// <summary>
        /// The shell's display name of the folder or file at path; name when the shell gives none.
        /// </summary>
        public static string GetDisplayName(string path, string name)
        {
            try
            {
                ShellAPI.SHFILEINFO info = new ShellAPI.SHFILEINFO();
                if (ShellAPI.SHGetFileInfo(path, 0, ref info, Marshal.SizeOf(info), ShellAPI.SHGFI.SHGFI_DISPLAYNAME) != IntPtr.Zero
                    && !string.IsNullOrEmpty(info.szDisplayName))
                {
                    return info.szDisplayName;
                }
            }
            catch (Exception)
            {
                // No shell (not Windows): the plain name stands.
            }
            return name;
        }

        /// <summary>
        /// The path with its root kept and every folder below it under its display name, e.g.
        /// "C:\Users\Me\Documents" for a shell that calls "Documents" so. A path that is not a
        /// valid path comes back as it is.
        /// </summary>
        public static string GetDisplayPathName(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            string root;
            try
            {
                root = Path.GetPathRoot(path);
            }
            catch (ArgumentException)
            {
                return path;
            }

            string current = root;
            string displayPath = root;
            foreach (string part in path.Substring(root.Length).Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                current = Path.Combine(current, part);
                displayPath = Path.Combine(displayPath, GetDisplayName(current, part));
            }
            return displayPath;
        }
    }
}
