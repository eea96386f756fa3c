/*
 * Describes one file on disk as an import record, with its display name set to the file name and a
 * path request keyed by its Id, which the getters use as the full path. Creation time and size are
 * either given to the constructor or read from disk on first access and then cached. Two checks
 * set the shared IsDuplicated flag: DeviceDuplicationCheck looks the file up on the current
 * device, and DBDuplicationCheck asks the media database. Whichever check runs last decides the
 * flag.
 */
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using System;
using System.IO;
using Braveren.NGStudio.EditorComponents.Import.Browser.PathRequest;

namespace Braveren.NGStudio.EditorComponents.Import.Browser
{
    public class ImportFileRecord : ImportRecord
    {
        /// <summary>
        /// Creation time and size are left unknown here, so the CreateTime and Size getters read
        /// them from disk the first time they are asked for.
        /// </summary>
        public ImportFileRecord(string path, ImportItemAssetType type)
            : base(path)
        {
            this.AssetType = type;

            DisplayName = Path.GetFileName(path);

            _filePathRequest = new FilePathRequest(Id);
        }

        /// <summary>
        /// A creationDate of DateTime.MinValue still counts as unknown, so CreateTime will look it
        /// up from disk anyway.
        /// </summary>
        public ImportFileRecord(string path, ImportItemAssetType type, DateTime creationDate, Int64 size)
            : base(path)
        {
            this.AssetType = type;

            this._creationDate = creationDate;
            this._size = size;

            DisplayName = Path.GetFileName(path);

            _filePathRequest = new FilePathRequest(Id);
        }

        /// <summary>
        /// Null means the size has not been read yet.
        /// </summary>
        Int64? _size;
        /// <summary>
        /// MinValue doesn't mean a real date here: it marks the creation time as not yet known.
        /// </summary>
        DateTime _creationDate = DateTime.MinValue;

        /// <summary>
        /// The file is looked up in the current device's duplication container by its directory
        /// without the drive root, plus its file name. IsDuplicated ends up false when there is no
        /// current device or no container.
        /// </summary>
        public override void DeviceDuplicationCheck()
        {
            bool _tmpDevDuplication = false;

            var currentDevice = PublicInterface.Get<ICurrentDeviceChanger>().CurrentDevice;

            if (currentDevice != null)
            {
                var dupContainer = PublicInterface.Get<ItemDuplicationManagement.IItemDuplicationChanger>().GetDuplicationContainer(currentDevice);

                if (dupContainer != null)
                {
                    string _dir = string.Empty;
                    {
                        // For example, an Id of D:\DCIM\100\a.mp4 gives D:\DCIM\100, root D:\, so
                        // _dir becomes DCIM\100 and _fn becomes a.mp4. When there is no root, _dir
                        // stays empty.
                        string _fullFilePath = Path.GetDirectoryName(this.Id);
                        string _root = Path.GetPathRoot(_fullFilePath);
                        if (!string.IsNullOrEmpty(_root))
                        {
                            _dir = _fullFilePath.Replace(_root, string.Empty);
                        }
                    }

                    string _fn = Path.GetFileName(this.Id);

                    _tmpDevDuplication = dupContainer.ItemExist(_dir, _fn);
                }
            }

            this.IsDuplicated = _tmpDevDuplication;
        }

        /// <summary>
        /// Any exception from the service lookup counts as not duplicated, and a file without a
        /// media object is never duplicated.
        /// </summary>
        public override void DBDuplicationCheck()
        {
            bool _tmpDbDuplication = false;

            try
            {
                IMediaImportAccess _mediaImportAccess = PublicInterface.Get<IMediaImportAccess>();

                var _mob = _mediaImportAccess.GetMediaObjectForFile(this.Id);
                if (_mob != null)
                {
                    // Both of the two lowest bits of the returned value must be set: 3 or 7 pass,
                    // while 1 or 2 do not.
                    _tmpDbDuplication = ((int)_mediaImportAccess.IsMediaImportedFullCrcAndFileCheck(_mob) & 3) == 3;
                }
            }
            catch
            {
                _tmpDbDuplication = false;
            }

            this.IsDuplicated = _tmpDbDuplication;
        }

        /// <summary>
        /// 创建时间
        /// </summary>
        public override DateTime CreateTime
        {
            get
            {
                // If reading fails, the field stays at MinValue, so the next read tries the disk
                // again.
                if (_creationDate == DateTime.MinValue)
                {
                    try
                    {
                        FileInfo _fi = new FileInfo(this.Id);
                        this._creationDate = _fi.CreationTime;
                    }
                    catch
                    {
                        this._creationDate = DateTime.MinValue;
                    }
                }
                return _creationDate;
            }
        }

        /// <summary>
        /// 文件大小
        /// </summary>
        public override Int64 Size
        {
            get
            {
                // Unlike CreateTime, a failed read stores 0 and is cached, so later reads return 0
                // without touching the disk.
                if (!_size.HasValue)
                {
                    try
                    {
                        this._size = new FileInfo(this.Id).Length;
                    }
                    catch
                    {
                        this._size = 0;
                    }
                }
                return _size.Value;
            }
        }

        /// <summary>
        /// 完整路径
        /// </summary>
        public String FullPath
        {
            get
            {
                return this.Id;
            }
        }

        /// <summary>
        /// 文件所在路径
        /// </summary>
        public String DirectoryName
        {
            // Returns an empty string when the path can't be parsed. Path.GetDirectoryName returns
            // null for a root path, so the result can also be null.
            get
            {
                string dir = string.Empty;
                try
                {
                    dir = Path.GetDirectoryName(this.Id);
                }
                catch
                {
                    dir = string.Empty;
                }
                return dir;
            }
        }
        /// <summary>
        /// Records are grouped by their folder. Assignments are ignored because the group always
        /// comes from the path.
        /// </summary>
        public override string DisplayGroupName { get { return DirectoryName; } set { } }

    }
}
