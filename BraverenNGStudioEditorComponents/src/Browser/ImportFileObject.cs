/*
 * Wraps a file import record for the browser and pairs it with a thumbnail source, which is
 * fetched once from the media import service when the object is built. The lock state is not
 * cached: each read of IsMediaLocked asks the service again, using the record's path request.
 */
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.PinnacleServices;


namespace Braveren.NGStudio.EditorComponents.Import.Browser
{
    public class ImportFileObject : IImportObject
    {
        IMediaImportAccess _mediaImportAccess = null;

        public ImportFileObject(ImportFileRecord record)
        {
            _mediaImportAccess = PublicInterface.Get<IMediaImportAccess>();
            _record = record;
            _imageSource = _mediaImportAccess.GetImageSourceForFile(_record.FullPath); 
        }

        ImportFileRecord _record;
        public ImportRecord Record
        {
            get
            {
                return _record;
            }
        }

        IImageSource _imageSource = null;
        public IImageSource ImageSource
        {
            get
            {
                return _imageSource;
            }
        }

        public bool IsMediaLocked
        { 
            get 
            {
                bool locked = false;
                // With no path request, or one with an empty path, the file counts as unlocked and
                // the service is not called.
                if (_record.FilePathRequest != null && !string.IsNullOrEmpty(_record.FilePathRequest.FilePath))
                {
                    locked = _mediaImportAccess.IsMediaFileFeatureLocked(_record.FilePathRequest.FilePath);  
                }
                return locked; 
            }
        }
    }
}
