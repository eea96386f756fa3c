/*
 * Wraps one disc clip for import: the constructor builds a DVDBDItemImportRecord from the id,
 * title, path, size and creation time, and looks up a preview image source through
 * IMediaImportAccess. The record reports the clip with the fixed asset type DVDBDClip and groups
 * it under the file name of its path. The lock check reads the path back from the record's file
 * path request and asks the same media import access.
 */
using System;
using System.IO;
using Braveren.PinnacleServices;
using Braveren.NGStudio.Api;
using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.Import.Browser.PathRequest;
using Braveren.NGStudio.EditorComponents.Import.Browser;

namespace Braveren.NGStudio.EditorComponents.Import.Device.DVDBD
{
    class DVDBDItemImportObject : IImportObject
    {
        private IMediaImportAccess _mediaImportAccess;
        private DVDBDItemImportRecord _record;
        private IImageSource _imageSource;

        private string _titleName;

        public ImportRecord Record
        {
            get { return _record; }
        }

        public IImageSource ImageSource
        {
            get { return _imageSource; }
        }

        public string TitleName
        {
            get { return _titleName; }
        }

        /// <summary>
        /// False when the record has no file path request or its path is null or empty; otherwise
        /// the answer comes from IsMediaFileFeatureLocked for that path.
        /// </summary>
        public bool IsMediaLocked
        {
            get
            {
                bool result = false;

                if (_record.FilePathRequest != null && !String.IsNullOrEmpty(_record.FilePathRequest.FilePath))
                {
                    result = _mediaImportAccess.IsMediaFileFeatureLocked(_record.FilePathRequest.FilePath);
                }
                return result;
            }
        }

        /// <summary>
        /// The record is always created, but ImageSource stays null when no IMediaImportAccess is
        /// available or it returns no media object for the path.
        /// </summary>
        public DVDBDItemImportObject(string itemID, string titleName, string itemPath, long size, DateTime createTime)
        {
            _titleName = titleName;

            _mediaImportAccess = PublicInterface.Get<IMediaImportAccess>();
            _record = new DVDBDItemImportRecord(itemID, titleName, itemPath, size, createTime);

            if (_mediaImportAccess != null)
            {
                IMediaObject mediaObject = _mediaImportAccess.GetMediaObjectForFile(itemPath);
                if (mediaObject != null)
                {
                    _imageSource = mediaObject.As<IImageSource>();
                }
            }
        }
    }

    class DVDBDItemImportRecord : ImportRecord
    {
        private string _displayGroupName;
        private long _size;
        private DateTime _createTime;

        public override long Size
        {
            get { return _size; }
        }

        /// <summary>
        /// The asset type is fixed, and any attempt to set it throws InvalidOperationException.
        /// </summary>
        public override Api.Import.ImportManagement.ImportItemAssetType AssetType
        {
            get
            {
                return Api.Import.ImportManagement.ImportItemAssetType.DVDBDClip;
            }
            set
            {
                throw new InvalidOperationException("AssetType");
            }
        }

        /// <summary>
        /// The group name is the last part of the path, so "X:\folder\clip.m2ts" gives "clip.m2ts";
        /// a path ending in a separator gives an empty name.
        /// </summary>
        public DVDBDItemImportRecord(string itemID, string titleName, string itemPath, long size, DateTime createTime)
            : base(itemID)
        {
            _displayGroupName = Path.GetFileName(itemPath);
            _size = size;
            _createTime = createTime;

            DisplayName = titleName;

            // IsMediaLocked on the import object reads this request back through FilePathRequest.
            _filePathRequest = new FilePathRequest(itemPath);
        }

        public override string DisplayGroupName
        {
            get { return _displayGroupName; }
            set { _displayGroupName = value; }
        }

        public override DateTime CreateTime
        {
            get { return _createTime; }
        }
    }
}
