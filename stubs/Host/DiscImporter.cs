// Stand-in for the DVD/Blu-ray disc reader library (DiscImporter): it tells a disc's folder layout apart but reads no titles.
using System;
using System.IO;

namespace DiscImporter
{
	public enum DiskType
	{
		NONE,
		FileSystem,
		DVD,
		Blueray
	}

	public class DiscImporterWrapper : IDisposable
	{
		public bool IsValid { get { return true; } }

		public bool IsDiscOpened { get { return false; } }

		public int TitlesCount { get { return 0; } }

		/// <summary>VIDEO_TS marks a DVD, BDMV a Blu-ray, any other existing folder is a file system.</summary>
		public DiskType CheckPath(string path)
		{
			if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
				return DiskType.NONE;
			if (Directory.Exists(Path.Combine(path, "VIDEO_TS")))
				return DiskType.DVD;
			if (Directory.Exists(Path.Combine(path, "BDMV")))
				return DiskType.Blueray;
			return DiskType.FileSystem;
		}

		/// <summary>No disc reader is present: a disc never opens.</summary>
		public bool OpenDisc(string path)
		{
			return false;
		}

		public bool IsTitleValid(int titleIndex)
		{
			return false;
		}

		public string GetTitleVirtualFilename(int titleIndex)
		{
			return string.Empty;
		}

		public long GetTitleSize(int titleIndex)
		{
			return 0;
		}

		public double GetTitleDuration(int titleIndex)
		{
			return 0;
		}

		public DateTime GetTitleRecordingTime(int titleIndex)
		{
			return new DateTime();
		}

		public string GetTitleExtension(int titleIndex)
		{
			return string.Empty;
		}

		public object GetTitleStreamObject(int titleIndex)
		{
			return null;
		}

		public void Dispose()
		{
		}
	}
}
