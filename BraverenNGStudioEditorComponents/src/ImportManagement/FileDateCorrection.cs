/*
 * Shifts a file's dates: a time zone offset in hours is added to a source creation time, and the
 * result is moved by one hour when its daylight saving state differs from now's. It is then
 * written as the file creation time and, for .jpg files, as the EXIF date taken through the
 * metadata service fetched once in the static constructor.
 */
namespace Braveren.NGStudio.EditorComponents.Import.ImportManagement
{
    using System;
    using System.IO;
    using Braveren.AppFramework;
    using Braveren.LocalizationTools;
    using Braveren.PinnacleServices;

	internal class FileDateCorrection
	{
        public const string ExifCorrectionExtension = ".JPG";
        public const int ExifPropertyId = 0x9003;

		private static IFileMetaDataAccess _fileMetaDataAccess;
		
		static FileDateCorrection()
		{
			_fileMetaDataAccess = Braveren.AppFramework.PublicInterface.Get<IFileMetaDataAccess>();
		}


		public static void CorrectFileDate(string filePath, DateTime sourceFileCreationTime, int correctTimeZoneValue)
		{
			if (!File.Exists(filePath))
			{
				return;
			}
			
			// Avoid time zone correction
			if (correctTimeZoneValue == 0)
			{
				return;
			}
			
			// For example, a creation time of 10:00 with a value of -2 gives 08:00.
			DateTime specificDateTime = sourceFileCreationTime.AddHours(correctTimeZoneValue);
			
			CorrectFileDate(filePath, specificDateTime);
		}

				
		public static void CorrectFileDate(string filePath, DateTime specificDateTime)
		{
			if (!File.Exists(filePath))
			{
				return;
			}

			DateTime today = DateTime.Now;
			// If now is outside daylight saving but the target date is inside it, one hour is
			// added; in the reverse case one hour is subtracted.
			if (today.IsDaylightSavingTime() != specificDateTime.IsDaylightSavingTime())
			{
				if (specificDateTime.IsDaylightSavingTime())
				{
					specificDateTime = specificDateTime.AddHours(1);
				}
				else
				{
					specificDateTime = specificDateTime.AddHours(-1);
				}
				
			}
			
			// If it is a jpg file containg an exif header, change the dateTaken in the exif header.
			string fileExt = Path.GetExtension(filePath);
			// ToUpper makes the extension check case-insensitive, so .jpg and .Jpg both match;
			// when the service is null only the creation time is set.
			if (!String.IsNullOrEmpty(fileExt) && fileExt.ToUpper().Equals(ExifCorrectionExtension) && _fileMetaDataAccess != null)
			{
                using (IFileMetaData fileMetaData = _fileMetaDataAccess.GetWritableMetaData(filePath))
                {
                    if (fileMetaData != null)
                    {
                        fileMetaData.SetDateTaken(specificDateTime);
                    }
                }
            }
            File.SetCreationTime(filePath, specificDateTime);
        }
	}
}
