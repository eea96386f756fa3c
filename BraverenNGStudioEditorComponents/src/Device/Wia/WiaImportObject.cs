/*
 * Pairs a WIA import record with an image source that reads the file from the device by its
 * identifier. It also reports whether the record's file path is feature-locked, asking the media
 * import service it resolves once at construction.
 */
using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.Import.Browser;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;
using Braveren.NGStudio.EditorComponents.Import.ThumbnailGenerator.Wia;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;

namespace Braveren.NGStudio.EditorComponents.Import.Device.Wia
{
    class WiaImportObject:IImportObject
    {
        #region members
        private ImportRecord _record = null;
        private IImageSource _imageSource = null;
        private IMediaImportAccess _mediaImportAccess = null;
        #endregion

        #region constructor
        public WiaImportObject(WiaImportRecord importRecord, WiaDevice device)
        {
            _imageSource = new WiaImageSource(importRecord.FileDeviceItem.Identifier, device);

            _record = importRecord;

            // The service is resolved once and reused by every IsMediaLocked call.
            _mediaImportAccess = PublicInterface.Get<IMediaImportAccess>();
        }
        #endregion

        #region properties
        public ImportRecord Record
        {
            get
            {
                return _record;
            }
        }

        public IImageSource ImageSource
        {
            get
            {
                return _imageSource;
            }
        }

        /// <summary>
        /// Returns false with no service call when there is no path request or the path is empty.
        /// </summary>
        public bool IsMediaLocked
        {
            get
            {
                bool isMediaLocked = false;
                if (_record.FilePathRequest != null && !string.IsNullOrEmpty(_record.FilePathRequest.FilePath))
                {
                    isMediaLocked = _mediaImportAccess.IsMediaFileFeatureLocked(_record.FilePathRequest.FilePath);
                }
                return isMediaLocked;
            }
        }
        #endregion
    }
}
