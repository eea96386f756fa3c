namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive
{
    using System;
    using Braveren.AppFramework;
    using Braveren.NGStudio.EditorComponents.Import.Device;
    using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
    using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;

    /// <summary>
    /// Model for setting Project Bins option in Targer tape/directory selection dialog
    /// </summary>
    public class ProjectBinsTagModel : Braveren.AppFramework.WPF.Model, IPublicInterface, IProjectBinsTagModel
    {
        #region Fields

        /// <summary>
        /// The import model object.
        /// </summary>
        private ImportModel _rootModel;

        /// <summary>
        /// The current device model.
        /// </summary>
        private IDeviceModel _currentDeviceModel;

        /// <summary>
        /// The current device changer.
        /// </summary>
        private ICurrentDeviceChanger _deviceChanger;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectBinsTagModel" /> class.
        /// </summary>
        public ProjectBinsTagModel()
        {
            // The device changer is resolved here, but its events are hooked only in Initialize,
            // so no device change is seen before the root model is known.
            _deviceChanger = PublicInterface.Get<ICurrentDeviceChanger>();
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the current device model.
        /// </summary>
        /// <value>The current device model object.</value>
        public IDeviceModel CurrentDeviceModel
        {
            get
            {
                return _currentDeviceModel;
            }
        }

        /// <summary>
        /// Gets the current device.
        /// </summary>
        /// <value>
        /// The device.
        /// </value>
        public MediaDevice Device 
        {
            get
            {
                return _deviceChanger.CurrentDevice;
            }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Called when [current device begin change].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnCurrentDeviceBeginChange(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Called when [current device end change].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnCurrentDeviceEndChange(object sender, EventArgs e)
        {
            // The device model is read from the root import model only after a change has
            // finished, so it stays null until the first device change ends.
            _currentDeviceModel = _rootModel.CurrentDeviceModel;
            // Both notifications are raised because Device and CurrentDeviceModel are derived
            // separately and bindings on either must refresh.
            OnPropertyChanged("Device");
            OnPropertyChanged("CurrentDeviceModel");
        }

        #region IModel Members
        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description string.</value>
        public string Description
        {
            get
            {
                return "Project Bins Tag Model";
            }
        }
        #endregion IModel Members

        /// <summary>
        /// Performs shutdown operatons.
        /// </summary>
        /// <returns>True</returns>
        public override bool Shutdown()
        {
            // Unhooking mirrors Initialize; without it the changer keeps this model alive and
            // calls into it after shutdown.
            _deviceChanger.CurrentDeviceBeginChange -= OnCurrentDeviceBeginChange;
            _deviceChanger.CurrentDeviceEndChange -= OnCurrentDeviceEndChange;
            return base.Shutdown();
        }

        /// <summary>
        /// Initializes the specified info.
        /// </summary>
        /// <param name="info">The <see cref="AppFramework.WPF.MVCInfo"/> instance containing the event data.</param>
        public override void Initialize(AppFramework.WPF.MVCInfo info)
        {
            // The root model must be an ImportModel; any other root makes this cast throw before
            // the events are hooked.
            _rootModel = (ImportModel)this.FindRootModel();
            // Hooked before base initialization, so a device change raised during base.Initialize
            // already reaches this model.
            _deviceChanger.CurrentDeviceBeginChange += OnCurrentDeviceBeginChange;
            _deviceChanger.CurrentDeviceEndChange += OnCurrentDeviceEndChange;
            base.Initialize(info);
        }
        #endregion Methods
    }
}
