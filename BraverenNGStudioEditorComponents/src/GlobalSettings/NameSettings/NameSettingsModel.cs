using System.ComponentModel;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.Device.DVDBD;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.NameSettings
{
    /// <summary>
    /// Model for clip settings widget.
    /// </summary>
    public class NameSettingsModel : Model, IPublicInterface, INameSettingsModel
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public NameSettingsModel()
        {
            _currentDeviceChanger = PublicInterface.Get<ICurrentDeviceChanger>();
        }

        private ICurrentDeviceChanger _currentDeviceChanger;
        /// <summary>
        /// Current device changer
        /// </summary>
        public ICurrentDeviceChanger CurrentDeviceChanger
        {
            get { return _currentDeviceChanger;  }
        }

        /// <summary>
        /// Gets the new label of the dvd generated.
        /// Using this to prevent to look for the model in the control dvdModel = (this.ParentModel as ImportModel).DVDBDModel;
        /// </summary>
        /// <returns></returns>
        public string GetCurrentDVDBDLabel()
        {
            // Returns an empty string unless the parent is an ImportModel whose current device
            // model is a DVDBDModel. The control relies on this to avoid reaching up the model
            // tree itself.
            ImportModel model = this.ParentModel as ImportModel;
            if( model != null )
            {
                DVDBDModel dvdModel = model.CurrentDeviceModel as DVDBDModel;
                if( dvdModel != null )
                {
                    return dvdModel.GetCurrentDvdBdLabel();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Name settings live on the shared control panel adapter, so a reset affects every view
        /// bound to it.
        /// </summary>
        public void ResetSettings()
        {
            ImportControlPanelAdapter.Instance.ResetFilenameSettings();
        }

        #region IModel implementation
        public string Description
        {
            get { return "Name Settings Model"; }
        }
        #endregion
    }
}
