/*
 * Works out which import settings the panel should offer for the current device and tells
 * listeners each time that list is rebuilt. It takes the device changer from PublicInterface at
 * construction and recomputes on every device change, then removes scene detection for a Pinnacle
 * device that cannot detect scenes and sets IsCaptureDevice for webcams. The control mirrors its
 * import-mode and Import-As selections into the two object properties, and Initialize adds the
 * presets and scene-detection models as nested models before base initialization.
 */
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.Presets;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.Scenedetection;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode
{
	public class ImportModeModel : Model, IPublicInterface, IImportModeModel
	{
		private ICurrentDeviceChanger _currentDeviceChanger;

       
        /// <summary>
        /// Subscribing here means this handler runs before handlers the control adds later, so the
        /// settings list is rebuilt before the control reacts to the same device change.
        /// </summary>
        public ImportModeModel()
        {
            _currentDeviceChanger = PublicInterface.Get<ICurrentDeviceChanger>();
            _currentDeviceChanger.CurrentDeviceEndChange += OnCurrentDeviceChangerCurrentDeviceEndChange;
        }

   
        public string Description
        {
            get { return "Import Mode Model"; }
        }

		#region IImportModeModel

		public event System.EventHandler AvailableImportSettingsChanged;
        public ICurrentDeviceChanger CurrentDeviceChanger
        {
            get { return _currentDeviceChanger; }
        }

        private List<ImportSettingType> _availableImportSettings = new List<ImportSettingType>();
        /// <summary>
        /// The same list instance is always returned and is cleared and refilled in place, so a
        /// held reference sees every later update.
        /// </summary>
        public List<ImportSettingType> AvailableImportSettings
        {
            get { return _availableImportSettings; }
        }

		public object ImportModeSelectedItemName
		{
			get;
			set;
		}

        public object ImportAsModeSelectedItemName
		{
			get;
			set;
		}
		#endregion IImportModeModel

		private bool _isCaptureDevice;

		/// <summary>
		/// Clears and refills the list by device type, then raises AvailableImportSettingsChanged
		/// even if the list is empty or unchanged; no device, or a type without a case, leaves it
		/// empty.
		/// </summary>
		public void UpdateImportSettings()
		{
            _availableImportSettings.Clear();

            if (_currentDeviceChanger.CurrentDevice != null)
            {
                switch (_currentDeviceChanger.CurrentDevice.Type)
                {
                    case DeviceType.FileSystem:
                        _availableImportSettings.AddRange(new[] { ImportSettingType.ImportModeItem, ImportSettingType.DeleteOriginal, ImportSettingType.IgnoreDuplicatesItem});
                        break;

                    case DeviceType.Volume:
                        _availableImportSettings.AddRange(new[] { ImportSettingType.ImportModeItem, ImportSettingType.DeleteOriginal, ImportSettingType.IgnoreDuplicatesItem});
                        break;

                    case DeviceType.Wia:
                    case DeviceType.Hdd:
                        _availableImportSettings.AddRange(new[] { ImportSettingType.ImportModeItem, ImportSettingType.DeleteOriginal, ImportSettingType.IgnoreDuplicatesItem });
                        break;

                    case DeviceType.Controllable:
                        _availableImportSettings.AddRange(new[] { ImportSettingType.ScenedetectionItem, ImportSettingType.Presets, ImportSettingType.StopAtTapeEnd});
                        break;
                    case DeviceType.Webcam:
                    case DeviceType.SDigital:
                        _availableImportSettings.AddRange(new[] { ImportSettingType.ScenedetectionItem, ImportSettingType.Presets });
                        break;

                    case DeviceType.Wpd:
                        // Adds one entry holding the enum's default value, so the list count is 1
                        // rather than 0.
                        _availableImportSettings.AddRange(new ImportSettingType[1]);
                        break;

                    case DeviceType.ScanForMedia:
                        // ScanForMedia adds nothing, leaving the list empty, which makes the
                        // control hide its heading.
                        _availableImportSettings.AddRange(new ImportSettingType[0]);
                        break;
                }
            }

            if (AvailableImportSettingsChanged != null)
            {
                AvailableImportSettingsChanged(this, System.EventArgs.Empty);
            }
		}

		public override void Initialize(MVCInfo info)
		{
			// Each nested model is created through the class implementing its interface and
			// attached before base initialization runs.
			var presetsModel = ClassTypeImplementingInterface.CreateInstance<IPresetsModel>() as Model;
			AddNestedModel(presetsModel);

			var scenedetectionModel = ClassTypeImplementingInterface.CreateInstance<IScenedetectionModel>() as Model;
			AddNestedModel(scenedetectionModel);

			base.Initialize(info);
		}

        private void OnCurrentDeviceChangerCurrentDeviceEndChange(object sender, System.EventArgs e)
        {
            UpdateImportSettings();
            // The change event has already been raised at this point, so listeners see the removal
            // only if they read the list afterwards, as the control's dispatcher-queued work does.
            if (CurrentDeviceChanger.CurrentDevice is PinnacleDevice)
            {
                PinnacleDevice device = CurrentDeviceChanger.CurrentDevice as PinnacleDevice;
                device.UpdateSceneDetect();
                if (device.CanDetectScenes == false)
                { 
                     _availableImportSettings.Remove(ImportSettingType.ScenedetectionItem);
                }
            }

            if (CurrentDeviceChanger.CurrentDevice is WebcamDevice)
            {
                this.IsCaptureDevice = true;
            }
            else 
            {
                // Goes through the property, so PropertyChanged is raised when the flag turns
                // false.
                this.IsCaptureDevice = false;
            }
        }

        /// <summary>
        /// True only while the current device is a WebcamDevice, since it is reassigned on every
        /// device change; PropertyChanged is raised only when the value actually flips.
        /// </summary>
        public bool IsCaptureDevice
        {
            get
            {
                return (_isCaptureDevice);
            }
            set
            {
                if (_isCaptureDevice != value)
                {
                    _isCaptureDevice = value;
                    OnPropertyChanged("IsCaptureDevice");
                }
            }
        }
	}
}
