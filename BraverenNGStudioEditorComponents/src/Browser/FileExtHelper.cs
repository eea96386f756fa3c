/*
 * Provides one shared instance that sorts files by extension into video, picture, audio and
 * project (non-media) types, using extension lists fetched from the IMediaImportAccess service.
 * Normalize sorts each list and lowercases it, and each lookup lowercases the file's extension and
 * compares it exactly, so both sides use the same case. If the service is missing when the
 * instance is built, the lists stay empty and every property getter calls InitExtensionsArray
 * again on read, so lookups start working once the service can be found. The string properties
 * format a list as comma-separated wildcard patterns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Braveren.NGStudio.Api;
using Braveren.AppFramework;
using Braveren.NGStudio.Api.Import.ImportManagement;

namespace Braveren.NGStudio.EditorComponents.Import.Browser
{
    internal sealed class FileExtHelper
    {
        /// <summary>
        /// Created once when the type is first used; the private constructor means all callers
        /// share this instance and its lists.
        /// </summary>
        private static readonly FileExtHelper _instance = new FileExtHelper();

        // Extensions lists
        private List<string> _audioExtensions;
        private List<string> _pictureExtensions;
        private List<string> _videoExtensions;
        private List<string> _projectExtensions;
        /// <summary>
        /// Filled from one request with all four type flags combined, so it may contain entries
        /// that also appear in the single-type lists.
        /// </summary>
        private List<string> _assetExtensions;

        // Default c-tor.
        private FileExtHelper()
        {
            _audioExtensions = new List<string>();
            _pictureExtensions = new List<string>();
            _videoExtensions = new List<string>();
            _projectExtensions = new List<string>();
            _assetExtensions = new List<string>();
            // The lists start empty so that the Count checks in the getters work even when the
            // service is missing.
            InitExtensionsArray();
        }

        // Initialize extentions array.
        private void InitExtensionsArray()
        {
            // When no service is found the method returns without touching the lists, so they keep
            // their previous contents.
            var importAccess = PublicInterface.Get<IMediaImportAccess>();
            if (importAccess != null)
            {
                var audioArray = importAccess.GetSupportedFileExtensions(AssetImportFileType.Audio).ToArray();
                _audioExtensions = Normalize(audioArray);
                var pictureArray = importAccess.GetSupportedFileExtensions(AssetImportFileType.PictureStill).ToArray();
                _pictureExtensions = Normalize(pictureArray);
                var videoArray = importAccess.GetSupportedFileExtensions(AssetImportFileType.Video).ToArray();
                _videoExtensions = Normalize(videoArray);
                var projectArray = importAccess.GetSupportedFileExtensions(AssetImportFileType.NonMedia).ToArray();
                _projectExtensions = Normalize(projectArray);
                var assetArray = importAccess.GetSupportedFileExtensions(AssetImportFileType.Video | AssetImportFileType.Audio | AssetImportFileType.PictureStill | AssetImportFileType.NonMedia).ToArray();
                _assetExtensions = Normalize(assetArray);
            }
        }

        // Get instance.
        public static FileExtHelper Instance
        {
            get
            {
                return _instance;
            }
        }

        // Get audio extensions list.
        public List<string> AudioExtensions
        {
            get
            {
                // An empty list triggers a full reload of all five lists; if the service reports
                // no audio extensions, every read of this property calls the service again.
                if (_audioExtensions.Count == 0)
                {
                    InitExtensionsArray(); 
                }
                return _audioExtensions;
            }
        }

        // Get Picture extensions list.
        public List<string> PictureExtensions
        {
            get
            {
                if (_pictureExtensions.Count == 0)
                {
                    InitExtensionsArray(); 
                }
                return _pictureExtensions;
            }
        }

        // Get Video extensions list.
        public List<string> VideoExtensions
        {
            get
            {
                if (_videoExtensions.Count == 0)
                {
                    InitExtensionsArray();
                }
                return _videoExtensions;
            }
        }

        // Get Project extensions list.
        public List<string> ProjectExtensions
        {
            get
            {
                if (_projectExtensions.Count == 0)
                {
                    InitExtensionsArray();
                }
                return _projectExtensions;
            }
        }

        // Get Asset extensions list.
        public List<string> AssetExtensions
        {
            get
            {
                if (_assetExtensions.Count == 0)
                {
                    InitExtensionsArray();
                }
                return _assetExtensions;
            }
        }

        // Check if the file extention is refferred as an audio extention.
        public bool FileIsAudio(string fullName)
        {
            // Example: "Clip.WAV" gives ".wav" from Path.GetExtension, which matches only a stored
            // entry in the same form, including the leading dot; a null name throws at ToLower.
            return AudioExtensions.Contains(System.IO.Path.GetExtension(fullName).ToLower(), new CaseSensitiveStringComparer());
        }

        // Check if the file extention is refferred as an project extention.
        public bool FileIsProject(string fullName)
        {
            return ProjectExtensions.Contains(System.IO.Path.GetExtension(fullName).ToLower(), new CaseSensitiveStringComparer());
        }

        // Check if the file extentions is that of a project package.
        public bool FileIsProjectPackage(string fullName)
        {
            // Compared against ProjectFileTypes.ProjectBundleExt instead of the service lists, so
            // this check never triggers a reload.
            return System.IO.Path.GetExtension(fullName).ToLower() == ProjectFileTypes.ProjectBundleExt.ToLower();
        }

        // Check if the file extention is refferred as an image extention.
        public bool FileIsPicture(string fullName)
        {
            return PictureExtensions.Contains(System.IO.Path.GetExtension(fullName).ToLower(), new CaseSensitiveStringComparer());
        }

        // Check if the file extention is refferred as an video extention.
        public bool FileIsVideo(string fullName)
        {
            return VideoExtensions.Contains(System.IO.Path.GetExtension(fullName).ToLower(), new CaseSensitiveStringComparer());
        }

        // Check if the file extention is an asset extentions.
        public bool FileIsAsset(string fullName)
        {
            return AssetExtensions.Contains(System.IO.Path.GetExtension(fullName).ToLower(), new CaseSensitiveStringComparer());
        }

        // Get media extensions list.
        public List<string> GetMediaExtensions(AssetImportFileType mediaType)
        {
            // Returns the helper's own list object, so a caller that edits it changes later
            // lookups; combined flags or Unknown give null.
            switch (mediaType)
            {
                case AssetImportFileType.Video:
                    return VideoExtensions;

                case AssetImportFileType.PictureStill:
                    return PictureExtensions;

                case AssetImportFileType.Audio:
                    return AudioExtensions;

                case AssetImportFileType.NonMedia:
                    return ProjectExtensions;

                default:
                    return null;
            }
        }

        // Get media import file type by file extention.
        public AssetImportFileType GetMediaImportFileType(string fullName)
        {
            // The order decides when an extension is in more than one list: video wins, then
            // picture, then audio; project extensions give Unknown here.
            if (FileIsVideo(fullName))
            {
                return AssetImportFileType.Video;
            }
            else if (FileIsPicture(fullName))
            {
                return AssetImportFileType.PictureStill;
            }
            else if (FileIsAudio(fullName))
            {
                return AssetImportFileType.Audio;
            }
            else
            {
                return AssetImportFileType.Unknown;
            }
        }

        // Get import item asset type by file extention.
        public ImportItemAssetType GetFileAssetType(string fullName)
        {
            // Same precedence as GetMediaImportFileType, with Project checked last, so a project
            // extension maps to Project only if no media list also holds it.
            if (FileIsVideo(fullName))
            {
                return ImportItemAssetType.Video;
            }
            else if (FileIsPicture(fullName))
            {
                return ImportItemAssetType.Picture;
            }
            else if (FileIsAudio(fullName))
            {
                return ImportItemAssetType.Audio;
            }
            else if(FileIsProject(fullName))
            {
                return ImportItemAssetType.Project;
            }            
            else
            {
                return ImportItemAssetType.Unknown;
            }
        }

        #region Extentions lists in a string representation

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

        // Get Project extentions list in a string representation
        public string ProjectExtensionsString
        {
            get
            {
                return GetExtensionsString(ProjectExtensions);
            }
        }

        // Get Asset extentions list in a string representation
        public string AssetExtensionsString
        {
            get
            {
                return GetExtensionsString(AssetExtensions);
            }
        }

        // Convert List<string> to string.
        private string GetExtensionsString(List<string> extList)
        {
            // Each extension gets a "*" prefix and the trailing ", " is cut, e.g. [".mp3", ".wav"]
            // gives "*.mp3, *.wav". An empty list gives an empty string.
            StringBuilder sb = new StringBuilder();
            foreach (string ext in extList)
            {
                sb.Append("*" + ext + ", ");
            }

            string str = sb.ToString();
            // Each entry adds at least three characters ("*", the extension and ", "), so a length
            // under 2 only happens for an empty list.
            return str.Length < 2 ? str : str.Remove(str.Length - 2, 2);
        }
        #endregion

        // Normalize by sorting and converting all extentions to lower.
        private List<string> Normalize(string[] extArray)
        {
            // A null array gives an empty list, which keeps the matching getter retrying on later
            // reads.
            var ret = new List<string>();
            if (extArray != null)
            {
                // Sorting runs before lowercasing, so the order follows the original casing; the
                // array sorted in place is the fresh one from ToArray.
                Array.Sort(extArray);
                for (int i = 0; i < extArray.Length; i++)
                {
                    extArray[i] = extArray[i].ToLower();
                }
                ret = new List<string>(extArray);
            }
            return ret;
        }
    }

    #region String comparers

    /// <summary>
    /// Equals compares the lowercase forms, so ".MP3" and ".mp3" are equal.
    /// </summary>
    class CaseInsensitiveStringComparer : IEqualityComparer<string>
    {
        public bool Equals(string x, string y)
        {
            return (x.ToLower() == y.ToLower());
        }

        public int GetHashCode(string obj)
        {
            return obj.GetHashCode();
        }
    }

    class CaseSensitiveStringComparer : IEqualityComparer<string>
    {
        public bool Equals(string x, string y)
        {
            // Case-sensitive equality; the FileIs methods still match because they lowercase the
            // extension and Normalize lowercases the lists.
            return x.Equals(y);
        }

        public int GetHashCode(string obj)
        {
            return obj.GetHashCode();
        }
    }
    #endregion
}
