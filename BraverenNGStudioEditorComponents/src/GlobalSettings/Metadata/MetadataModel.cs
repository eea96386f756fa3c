using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.Metadata
{
    /// <summary>
    /// Mv-Ce Model for MetadataControl
    /// </summary>
    public class MetadataModel : Model, IPublicInterface, IMetadataModel
    {
        /// <summary>
        /// Configures the metadata model
        /// </summary>
        public MetadataModel()
        {
            // Both services are resolved once at construction and kept for the model's lifetime.
            _mediaImportAccess = PublicInterface.Get<IMediaImportAccess>();
            _currentDeviceChanger = PublicInterface.Get<ICurrentDeviceChanger>();
        }

        /// <summary>
        /// Gets CurrentDeviceChanger PublicInterface
        /// </summary>
        public ICurrentDeviceChanger CurrentDeviceChanger
        {
            get { return _currentDeviceChanger; }
        }

        /// <summary>
        /// Gets all previous collections used
        /// </summary>
        public IEnumerable<string> AvailableCollections
        {
            get
            {
                // Returns a fresh copy on each read so callers cannot modify the service's
                // collection list.
                return new List<string>(_mediaImportAccess.AvailableCollections);
            }
        }

        /// <summary>
        /// Gets all previous tags used
        /// </summary>
        public IEnumerable<string> AvailableTags
        {
            get
            {
                return new List<string>(_mediaImportAccess.AvailableTags);
            }
        }

        /// <summary>
        /// Gets or sets the current collection, referring to a folder in the bin
        /// Setting this value will broadcast <see cref="Model+PropertyChanged"/>
        /// </summary>
        public string CurrentCollection
        {
            get
            {
                return _currentCollection;
            }
            set
            {
                // The equality guard keeps the adapter update and the change notification from
                // firing when a two-way binding writes back the same value.
                if (_currentCollection != value)
                {
                    _currentCollection = value;
                    // Mirrors the value into the shared control panel adapter before notifying, so
                    // listeners already see it there.
                    ImportControlPanelAdapter.Instance.CurrentCollection = _currentCollection;
                    OnPropertyChanged("CurrentCollection");
                }
            }
        }

        /// <summary>
        /// Gets or sets the current Tag associated with the current data in the active device
        /// Setting this value will broadcast <see cref="Model+PropertyChanged"/>
        /// </summary>
        public string CurrentTag
        {
            get
            {
                return _currentTag;
            }
            set
            {
                if (_currentTag != value)
                {
                    _currentTag = value;
                    // As with the collection, the adapter is kept in step before the change
                    // notification is raised.
                    ImportControlPanelAdapter.Instance.CurrentTag = _currentTag;
                    OnPropertyChanged("CurrentTag");
                }
            }
        }

        /// <summary>
        /// Gets a message identifying this model
        /// </summary>
        public string Description
        {
            get { return "Metadata Model"; }
        }

        private IMediaImportAccess _mediaImportAccess;
        private ICurrentDeviceChanger _currentDeviceChanger;
        private string _currentCollection;
        private string _currentTag;
    }
}
