// Stand-in for the host's shell tools (Braveren.WPFTools): the shell's special folders by CSIDL, read through
// Environment.GetFolderPath.
using System;
using System.IO;

namespace Braveren.WPFTools
{
	public class SpecialFolder
	{
		public enum CSIDL
		{
			DESKTOP = 0x0000,
			PERSONAL = 0x0005,
			MYMUSIC = 0x000d,
			MYVIDEO = 0x000e,
			MYPICTURES = 0x0027
		}

		static readonly SpecialFolder _instance = new SpecialFolder();

		public static SpecialFolder Instance
		{
			get { return _instance; }
		}

		/// <summary>The folder's path; empty where the system has no such folder.</summary>
		public string FullPath(CSIDL csidl)
		{
			switch (csidl)
			{
				case CSIDL.DESKTOP:
					return Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
				case CSIDL.PERSONAL:
					return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				case CSIDL.MYMUSIC:
					return Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
				case CSIDL.MYVIDEO:
					return Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
				default:
					return Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
			}
		}

		public DirectoryInfo DirectoryInfo(CSIDL csidl)
		{
			string path = FullPath(csidl);
			return string.IsNullOrEmpty(path) ? null : new DirectoryInfo(path);
		}
	}
}
