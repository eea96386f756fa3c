using System.Collections.Generic;
using System.IO;
using Braveren.WPFTools;

namespace Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.FileSystem
{
    /// <summary>
    /// File system helpers for the folder tree.
    /// </summary>
    public static class FileSystemUtil
    {
        /// <summary>
        /// The user's shell folders that the tree shows above the drives: desktop, documents,
        /// pictures, videos and music, each labelled with its folder name. Folders the system
        /// lacks are left out.
        /// </summary>
        public static List<ISpecialFolder> GetRootSpecialFolders()
        {
            List<ISpecialFolder> folders = new List<ISpecialFolder>();
            SpecialFolder.CSIDL[] csidls =
            {
                SpecialFolder.CSIDL.DESKTOP, SpecialFolder.CSIDL.PERSONAL, SpecialFolder.CSIDL.MYPICTURES,
                SpecialFolder.CSIDL.MYVIDEO, SpecialFolder.CSIDL.MYMUSIC
            };
            foreach (SpecialFolder.CSIDL csidl in csidls)
            {
                string path = SpecialFolder.Instance.FullPath(csidl);
                if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                {
                    folders.Add(new SpecialFolderInfo(Path.GetFileName(path.TrimEnd('\\', '/')), csidl));
                }
            }
            return folders;
        }
    }
}
