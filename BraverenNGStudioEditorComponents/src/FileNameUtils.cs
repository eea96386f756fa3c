using System;
using System.Text.RegularExpressions;
using System.IO;

namespace Braveren.NGStudio.EditorComponents.Import
{
	public static class FileNameUtils
	{
		private static char[] _hiddenCharacters = { '\\', '/', ':', '*', '.', '?', '"', '<', '>', '|' };

		/// <summary>
		/// Matches an index in parentheses directly before the extension, e.g. "clip(3).mp4" yields
		/// digits 3.
		/// </summary>
		private static string fileIndexPattern = @"\x28(?<digits>\d+)\x29\x2E.+$";
		private static string folderIndexPattern = @"\x28(?<digits>\d+)";
		/// <summary>
		/// Matches a number of at least three digits before the extension, as in "_007.jpg".
		/// </summary>
		private static string fileIndexSnapshotPattern = @"(?<digits>\d{3}\d*)\x2E.+$";

		/// <summary>
		/// Catches all digits characters at the end of the string
		/// and sets them in the digits group
		/// </summary>
		private static string stringEndNumberPattern = @"(?<digits>\d+)+$";

		public static Int32 GetNumberFromStringEnd(string indexedString)
		{
			Match match = Regex.Match(indexedString, stringEndNumberPattern);
			if (match.Success)
			{
				Int32 currentIndex = 0;
				if (Int32.TryParse(match.Groups["digits"].Value, out currentIndex))
				{
					return currentIndex;
				}

				return -1;
			}

			return -1;
		}

		/// <summary>
		/// Appends or increments a parenthesized index before the extension: "a.mp4" becomes
		/// "a(1).mp4" and "a(4).mp4" becomes "a(5).mp4". The existence of the result is not
		/// checked.
		/// </summary>
		public static string GenerateNextFileName(string fileName)
		{
			string nextFileName = string.Empty;
			Int32 deleteFileNumberForCopy = 0;

			Match match = Regex.Match(fileName, fileIndexPattern);
			if (match.Success)
			{
				Int32 currentIndex = 0;
				if (Int32.TryParse(match.Groups["digits"].Value, out currentIndex))
				{
					if (currentIndex > deleteFileNumberForCopy)
					{
						deleteFileNumberForCopy = currentIndex;
					}
				}

				deleteFileNumberForCopy++;
				string newFileWithIndex = "(" + deleteFileNumberForCopy.ToString() + ")" + Path.GetExtension(fileName);
				nextFileName = Regex.Replace(fileName, fileIndexPattern, newFileWithIndex);
			}
			else
			{
				nextFileName = Path.Combine(
					Path.GetDirectoryName(fileName),
					Path.GetFileNameWithoutExtension(fileName) + "(1)" + Path.GetExtension(fileName)
				);
			}

			return nextFileName;
		}

		/// <summary>
		/// Returns the prefix itself when no folder starts with it; otherwise one more than the
		/// largest "(n)" found, never below 2. With "Trip" and "Trip (3)" present the result is
		/// "Trip (4)".
		/// </summary>
		public static string GenerateNextFolderName(string destenationFolder, string folderNamePrefix)
		{
			string nextFolderName = string.Empty;

			string[] dirList = null;
			if (Directory.Exists(destenationFolder))
			{
				// Search for all folders that starts with the same pattern
				dirList = Directory.GetDirectories(destenationFolder, string.Format("{0}*", folderNamePrefix), SearchOption.TopDirectoryOnly);
			}

			// If such folder exists, a new folder name needs to be generated
			if (dirList != null && dirList.Length > 0)
			{
				Int32 currentIndex = 1;

				// Find a folder with a biggest index
				foreach (string folder in dirList)
				{
					string folderName = Path.GetFileName(folder);

					// _folderIndexPattern - searching for a string in brackets -- "\x28(?<digits>\d+)"
					Match match = Regex.Match(folderName, folderIndexPattern);
					if (match.Success)
					{
						Int32 currentIndex_temp = 0;
						if (Int32.TryParse(match.Groups["digits"].Value, out currentIndex_temp))
						{
							// Starting at 1 means a lone "Trip" folder leads to "Trip (2)".
							if (currentIndex_temp > currentIndex)
							{
								currentIndex = currentIndex_temp;
							}
						}
					}
				}

				// Increase previous index to get a new unique folder name
				currentIndex++;

				nextFolderName = string.Format("{0} ({1})", folderNamePrefix, currentIndex);
			}
			else
			{
				nextFolderName = folderNamePrefix;
			}
			return nextFolderName;
		}

		/// <summary>
		/// Returns prefix plus extension, or "prefix_NNN" plus extension when numbered snapshots or
		/// the plain file already exist. With "Still_002.png" present the result is
		/// "Still_003.png".
		/// </summary>
		public static string GenerateNextFileName(string destenationFolder, string fileNamePrefix, string fileExtension)
		{
			string fileName = string.Format("{0}{1}", fileNamePrefix, fileExtension);
			string[] dirList = null;

			if (Directory.Exists(destenationFolder))
			{
				//here we have to search all files with mask prefix + "*.*"
				//to detect is this file exists or no : prefixStill_xxx.000 (with different indexes and extensions)
				dirList = Directory.GetFiles(destenationFolder, fileNamePrefix + "*.*", SearchOption.TopDirectoryOnly);
			}

			// If such file exists, a new file name needs to be generated
			if (dirList != null && dirList.Length > 0)
			{
				Int32 currentIndex = 0;
				// Find a file with a biggest index
				foreach (string pathToFile in dirList)
				{
					// _fileIndexSnapshotPattern - a regular expression pattern to find file index
					string mask = Regex.Escape(fileNamePrefix) + string.Format("_{0}", fileIndexSnapshotPattern);
					Match match = Regex.Match(pathToFile, mask);
					if (match.Success)
					{
						Int32 currentIndex_temp = 0;
						if (Int32.TryParse(match.Groups["digits"].Value, out currentIndex_temp))
						{
							if (currentIndex_temp > currentIndex)
							{
								currentIndex = currentIndex_temp;
							}
						}
					}

				}
				// Increase previous index to get a new unique file name
				currentIndex++;

				// Index 1 means no numbered file was found; a suffix is added only if the plain
				// name is actually taken, giving "_001".
				if (currentIndex > 1 || (currentIndex == 1 && File.Exists(Path.Combine(destenationFolder, fileName))))
				{
					string fileIndex = currentIndex.ToString("D3");
					fileName = string.Format("{0}_{1}{2}", fileNamePrefix, fileIndex, fileExtension);
				}
			}

			return fileName;
		}

		/// <summary>
		/// remove hidden characters
		/// </summary>
		/// <param name="text"></param>
		/// <returns></returns>
		public static string Normalize(string text)
		{
			string normalizedText = text;

			// remove hidden characters
			foreach (char hiddenCharacter in _hiddenCharacters)
			{
				normalizedText = normalizedText.Replace(hiddenCharacter.ToString(), string.Empty);
			}

			return normalizedText;
		}

		/// <summary>
		/// True only for "a:" or "b:" in either case, with or without trailing slashes.
		/// </summary>
		public static bool IsFDD(string diskName)
		{
			diskName = diskName.Replace('/', '\\').TrimEnd('\\').ToLower();
			return diskName == "a:" || diskName == "b:";
		}

		/// <summary>
		/// Case-insensitive path equality that treats both slash kinds alike and ignores trailing
		/// separators; relative and absolute forms are not unified.
		/// </summary>
		public static bool CompareDir(string path1, string path2)
		{
			string dir1 = path1.Replace('/', '\\').TrimEnd('\\').ToLower();
			return dir1 == path2.Replace('/', '\\').TrimEnd('\\').ToLower();
		}
	}
}
