/*
 * Base record for one importable item. It carries a fixed Id, a display name, an asset type, a
 * file-path request and a nullable duplicate flag that subclasses set in their duplication checks.
 * Subclasses supply the group name and may report a creation time and a size, and SizeAsString
 * turns that size into readable text.
 */
using System;
using Braveren.NGStudio.Api.Import.ImportManagement;

namespace Braveren.NGStudio.EditorComponents.Import.Browser
{
    public abstract class ImportRecord
    {
        private string _displayName = "undefined";
        private ImportItemAssetType _assetType;
        protected IFilePathRequest _filePathRequest;

        public ImportRecord(string id)
        {
            Id = id;
        }

        #region Properties
        /// <summary>
        /// Null means not yet checked; ShellControl runs the duplicate checks only on records that
        /// are still null here.
        /// </summary>
        public bool? IsDuplicated { get; protected set; }
        public string Id { get; private set; }
        public IFilePathRequest FilePathRequest
        {
            get { return _filePathRequest; }
        }

        public virtual string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }
        public virtual ImportItemAssetType AssetType
        {
            get { return _assetType; }
            set { _assetType = value; }
        }
        public abstract string DisplayGroupName { get; set; }
        public virtual DateTime CreateTime { get { return DateTime.MinValue; } }
        public virtual long Size { get { return 0; } }

        public string SizeAsString
        {
            get
            {
                double dSize = this.Size;
                string[] SizeUnit = { "{0} bytes", "{0} KB", "{0} MB", "{0} GB", "{0} TB", "{0} PB", "{0} EB", "{0} ZB", "{0} YB" };
                int index = 0;
                // The 100.00 factors cancel, so each step divides by 1024, stopping at the last
                // unit. Example: 2048 gives 2 and "{0} KB", so "2 KB"; 500 gives "500 bytes"; 0
                // gives "0 bytes" because the format ends in a 0 digit.
                while (index < SizeUnit.Length - 1 && dSize >= 1024)
                {
                    dSize = (100.00 * dSize / 1024) / 100.00;
                    index++;
                }
                // The number format has no decimal places, so the value is rounded to whole units.
                return string.Format(SizeUnit[index], dSize.ToString("###,###,##0"));
            }
        }

        #endregion Properties

        #region Public Methods
        public virtual void DeviceDuplicationCheck()
        {
        }
        public virtual void DBDuplicationCheck()
        {
        }
        #endregion Public Methods
    }
}
