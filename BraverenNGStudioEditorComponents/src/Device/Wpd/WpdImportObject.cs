using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Import.Browser;
using Braveren.PinnacleServices;

namespace Braveren.NGStudio.EditorComponents.Import.Device.Wpd
{
    /// <summary>
    /// Browser entry for one file of a portable device. Its picture is that of the local copy which
    /// the record's path request fetches from the device.
    /// </summary>
    class WpdImportObject : IImportObject
    {
        #region members
        private WpdImportRecord _record;
        private IImageSource _imageSource;
        private IMediaImportAccess _mediaImportAccess;
        #endregion

        #region constructor
        public WpdImportObject(WpdImportRecord importRecord)
        {
            _record = importRecord;
            _mediaImportAccess = PublicInterface.Get<IMediaImportAccess>();
            _imageSource = _mediaImportAccess.GetImageSourceForFile(importRecord.FilePathRequest.FilePath);
        }
        #endregion

        #region properties
        public ImportRecord Record
        {
            get { return _record; }
        }

        public IImageSource ImageSource
        {
            get { return _imageSource; }
        }

        public bool IsMediaLocked
        {
            get { return _mediaImportAccess.IsMediaFileFeatureLocked(_record.FilePathRequest.FilePath); }
        }
        #endregion
    }
}
