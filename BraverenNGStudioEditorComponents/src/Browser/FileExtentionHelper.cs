using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.Import.ImportManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Braveren.NGStudio.EditorComponents.Import.Browser
{
    /// <summary>
    /// Separate instances, not shared. Each one queries the service once in its constructor and
    /// never reloads, so its lists stay empty if the service was missing then.
    /// </summary>
    public class FileExtentionHelper
    {
        #region Properties
        // Audio extensions collection
        public List<string> AudioExtensions
        {
            get;
            private set;
        }

        // Image extentions collection
        public List<string> PictureExtensions
        {
            get;
            private set;
        }

        // Video extensions collection
        public List<string> VideoExtensions
        {
            get;
            private set;
        }

        // Media extensions collection
        public List<string> MediaExtensions
        {
            get;
            private set;
        }
        #endregion

        #region Inst Methods
        public FileExtentionHelper()
        {
            AudioExtensions = new List<string>();
            PictureExtensions = new List<string>();
            VideoExtensions = new List<string>();
            MediaExtensions = new List<string>();

            // Entries keep the service's casing; lookups below rely on a case-insensitive comparer
            // instead.
            var importAccess = PublicInterface.Get<IMediaImportAccess>();
            if (importAccess != null)
            {
                // Extensions lists are sorted
                var audioArray = importAccess.GetSupportedFileExtensions(AssetImportFileType.Audio).ToArray();
                Array.Sort(audioArray);
                AudioExtensions = new List<string>(audioArray);

                var imageArray = importAccess.GetSupportedFileExtensions(AssetImportFileType.PictureStill).ToArray();
                Array.Sort(imageArray);
                PictureExtensions = new List<string>(imageArray);

                var videoArray = importAccess.GetSupportedFileExtensions(AssetImportFileType.Video).ToArray();
                Array.Sort(videoArray);
                VideoExtensions = new List<string>(videoArray);

                // Media covers video, audio and picture only; project extensions are not part of
                // it.
                var mediaArray = importAccess.GetSupportedFileExtensions(AssetImportFileType.Video | AssetImportFileType.Audio | AssetImportFileType.PictureStill).ToArray();
                Array.Sort(mediaArray);
                MediaExtensions = new List<string>(mediaArray);
            }
        }

        // Get audio extentions list in a string representation
        public string AudioExtensionsString
        {
            get
            {
                return GetExtensionsString(AudioExtensions); 
            }
        }

        // Get Picture extentions list in a string representation
        public string PictureExtensionsString
        {
            get
            {
                return GetExtensionsString(PictureExtensions);
            }
        }

        // Get Video extentions list in a string representation
        public string VideoExtensionsString
        {
            get
            {
                return GetExtensionsString(VideoExtensions);
            }
        }

        // Get Media extentions list in a string representation
        public string MediaExtensionsString
        {
            get
            {
                return GetExtensionsString(MediaExtensions);
            }
        }

        // Check if the file extention is refferred as an audio extention.
        public bool FileIsAudio(string fullName)
        {
            // The upper-cased extension is compared case-insensitively, so list entries match in
            // any casing but need the leading period that Path.GetExtension keeps.
            return AudioExtensions.Contains(System.IO.Path.GetExtension(fullName).ToUpper(), new CaseInsensitiveStringComparer());
        }

        // Check if the file extention is refferred as an image extention.
        public bool FileIsPicture(string fullName)
        {
            return PictureExtensions.Contains(System.IO.Path.GetExtension(fullName).ToUpper(), new CaseInsensitiveStringComparer());
        }

        // Check if the file extention is refferred as an video extention.
        public bool FileIsVideo(string fullName)
        {
            return VideoExtensions.Contains(System.IO.Path.GetExtension(fullName).ToUpper(), new CaseInsensitiveStringComparer());
        }

        // Check if the file extention is refferred as an media extention.
        public bool FileIsMedia(string fullName)
        {
            return MediaExtensions.Contains(System.IO.Path.GetExtension(fullName).ToUpper(), new CaseInsensitiveStringComparer());
        }

        // Get media extensions list.
        public List<string> GetMediaExtensions(AssetImportFileType mediaType)
        {
            // Project, combined flags and Unknown all give null.
            switch (mediaType)
            {
                case AssetImportFileType.Video:
                    return VideoExtensions;

                case AssetImportFileType.PictureStill:
                    return PictureExtensions;

                case AssetImportFileType.Audio:
                    return AudioExtensions;

                default:
                    return null;
            }
        }

        // Get media import file type by file extentions.
        public AssetImportFileType GetMediaImportFileType(string fullName)
        {
            // Precedence here is video, audio, picture. An extension listed under both audio and
            // picture resolves differently than in FileExtHelper.
            if (FileIsVideo(fullName))
            {
                return AssetImportFileType.Video;
            }
            else if (FileIsAudio(fullName))
            {
                return AssetImportFileType.Audio;
            }
            else if (FileIsPicture(fullName))
            {
                return AssetImportFileType.PictureStill;
            }
            else
            {
                return AssetImportFileType.Unknown;
            }
        }

        // Get import item asset type by file extentions.
        public ImportItemAssetType GetFileAssetType(string fullName)
        {
            if (FileIsVideo(fullName))
            {
                return ImportItemAssetType.Video;
            }
            else if (FileIsAudio(fullName))
            {
                return ImportItemAssetType.Audio;
            }
            else if (FileIsPicture(fullName))
            {
                return ImportItemAssetType.Picture;
            }          
            else
            {
                return ImportItemAssetType.Unknown;
            }
        }

        // Convert extensions list to string.
        private string GetExtensionsString(List<string> extList)
        {
            // Same format as FileExtHelper, e.g. "*.mp3, *.wav". An empty list gives an empty
            // string.
            StringBuilder sb = new StringBuilder();
            foreach (string ext in extList)
            {
                sb.Append("*" + ext + ", ");
            }

            string str = sb.ToString();
            return str.Length < 2 ? str : str.Remove(str.Length - 2, 2);
        }
        #endregion
    }
}
