/*
 * Wraps one import object and the source model that owns it as a bindable item for the media
 * import browser. It exposes display text, thumbnail size, checkbox visibility and play/pause
 * state. Most getters recompute from the import object's record or the source model's display size
 * on every read, so the view only sees new values when a change notification is raised.
 * UpdateContent and UpdateSize raise those notifications and must be called after the record or
 * the display size changes.
 */
using System;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using IO = System.IO;

namespace Braveren.NGStudio.EditorComponents.Import.Browser
{
    /// <summary>
    /// Media Import Browser item model class
    /// </summary>
    public class BrowserItemModel : Model
    {
        private IImportObject _importObject;
        private ImportSourceModel _sourceModel;
        private bool _isPaused = false;
        private bool _isPlaying = false;
        /// <summary>
        /// Divisor for thumbnail height, so thumbnails are wider than tall.
        /// </summary>
        private double _aspect = 1.2; // Aspect Ratio

        public BrowserItemModel(ImportSourceModel model, IImportObject importObject)
        {
            _sourceModel = model;
            _importObject = importObject;
        }

        #region Properties

        public string Id
        {
            // Reads Record without a null check, so Record must be set before Id is bound.
            get { return ImportObject.Record.Id; }
        }

        public ImportSourceModel SourceModel
        {
            get { return _sourceModel; }
        }

        public bool ShowThumbOnly
        {
            // Items narrower than 96 show only the thumbnail; for example, 80 gives true and 96
            // gives false.
            get { return SourceModel.ItemDisplaySize < 96 ? true : false; }
        }

        /// <summary>
        /// For showing the file extension info on the thumbnail view
        /// </summary>
        public string ExtensionText
        {
            get
            {
                // The extension is shown only for unlocked records of the BraverenMoxFiles asset
                // type; an Id of "clip.mov" gives "MOV".
                if (ImportObject.Record != null && !ImportObject.IsMediaLocked &&
                    ImportObject.Record.AssetType == ImportItemAssetType.BraverenMoxFiles)
                    return IO.Path.GetExtension(ImportObject.Record.Id).TrimStart('.').ToUpper();
                else
                    return String.Empty;
            }
        }

        public string ToolTip
        {
            get
            {
                // Shows only the file-name part of the requested path, or an empty string when
                // there is no request or no path.
                IFilePathRequest request = ImportObject.Record.FilePathRequest;
                if (request != null && !string.IsNullOrEmpty(request.FilePath))
                    return IO.Path.GetFileName(request.FilePath);

                return "";
            } 
        }

        public string Caption
        {
            get
            {
                if (ImportObject.Record == null)
                    return string.Empty;

                return ImportObject.Record.DisplayName;
            }
        }

        public int ContentType
        {
            get { return (int)ImportObject.Record.AssetType; }
        }

        /// <summary>
        /// Gets or sets the import object.
        /// </summary>
        /// <value>The import object.</value>
        public IImportObject ImportObject
        {
            get { return _importObject; }
            set
            {
                _importObject = value;
                // Only Id is notified here; bindings on Caption, ToolTip and the other
                // record-based properties refresh only through UpdateContent.
                OnPropertyChanged("Id");
            }
        }

        /// <summary>
        /// Gets the is check box exist.
        /// </summary>
        /// <value>The is check box exist.</value>
        public bool IsCheckBoxExist
        {
            get
            {
                // With no object or record there is nothing to select, so the checkbox is hidden.
                if (ImportObject == null || ImportObject.Record == null) return false;

                if (ImportObject.Record.IsDuplicated.HasValue)
                {
                    // A known duplicate gets a checkbox only when IgnoreDuplication is nonzero;
                    // unique records and records with unknown duplicate status always get one.
                    if (ImportObject.Record.IsDuplicated.Value)
                        return ImportControlPanelAdapter.Instance.IgnoreDuplication != 0;
                    else
                        return true;
                }
                else
                    return true;
            }
        }

        /// <summary>
        /// Gets the width of the thumbnail.
        /// </summary>
        /// <value>The width of the thumbnail.</value>
        public int ThumbnailWidth
        {
            get { return (int)Math.Round(SourceModel.ItemDisplaySize); }
        }

        /// <summary>
        /// Gets the height of the thumbnail.
        /// </summary>
        /// <value>The height of the thumbnail.</value>
        public int ThumbnailHeight
        {
            // Height is the display size divided by the aspect and then rounded; a size of 120
            // gives width 120 and height 100.
            get { return (int)Math.Round(SourceModel.ItemDisplaySize / _aspect); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is paused.
        /// </summary>
        public bool IsPaused
        {
            get { return _isPaused; }
            // Private setter: IsPaused changes only as a side effect of IsPlaying.
            private set
            {
                if (_isPaused != value)
                {
                    _isPaused = value;
                    OnPropertyChanged("IsPaused");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is playing.
        /// </summary>
        public bool IsPlaying
        {
            get { return _isPlaying; }
            set
            {
                if (_isPlaying != value)
                {
                    _isPlaying = value;
                    // Paused is kept as the inverse of playing, and its notification fires before
                    // IsPlaying's. Both start false, so IsPaused stays false until IsPlaying first
                    // becomes true.
                    IsPaused = !value;
                    OnPropertyChanged("IsPlaying");
                }
            }
        }
        #endregion

        #region Methods

        internal void UpdateContent()
        {
            // Refreshes the text and visibility bindings after the record changes.
            OnPropertyChanged("ToolTip");
            OnPropertyChanged("Caption");
            OnPropertyChanged("ShowThumbOnly");
            OnPropertyChanged("IsCheckBoxExist");
        }

        internal void UpdateSize()
        {
            // Call this after SourceModel.ItemDisplaySize changes so the thumbnail dimensions are
            // recomputed.
            OnPropertyChanged("ThumbnailWidth");
            OnPropertyChanged("ThumbnailHeight");
        }

        #endregion
    }
}
