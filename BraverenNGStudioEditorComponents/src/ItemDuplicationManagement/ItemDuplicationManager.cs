/*
 * Keeps one duplication container for each attached device of a supported type, so items imported
 * from that device can be recorded and persisted. The manager subscribes to the device viewer's
 * DeviceChanged event and rebuilds the container set on construction and on every change. It loads
 * containers for new devices and saves those whose devices have disappeared. Once built, it
 * publishes itself as IItemDuplicationChanger, and importers then report items through
 * AddImportedItem; Dispose saves every remaining container.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Braveren.AppFramework;
using Braveren.AppFramework.InterOp;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.Import;
using Braveren.NGStudio.EditorComponents.Import.Utils;
using Braveren.NGStudio.EditorComponents.Import.VolumeManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Detectors;
using Braveren.NGStudio.EditorComponents.Import.CaptureManagement;
using Braveren.NGStudio.Api.Import.ImportManagement;
using System.Drawing.Imaging;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio;

namespace Braveren.NGStudio.EditorComponents.Import.ItemDuplicationManagement
{
	public class ItemDuplicationManager : IDisposable, IItemDuplicationChanger, IPublicInterface
    {
        private IDeviceViewer _deviceViewer;
        private ICurrentDeviceChanger _currentDeviceChanger;

        private List<DeviceDuplicationContainer> _duplicationContainers;
		/// <summary>
		/// Only devices whose Type is in this set get a container.
		/// </summary>
		private DeviceType[] _supportedDeviceTypes;

		/// <summary>
		/// Containers are built before the manager publishes itself, so anyone who looks it up
		/// already sees containers for the current devices.
		/// </summary>
		public ItemDuplicationManager()
        {
			_deviceViewer = PublicInterface.Get<IDeviceViewer>();
            _deviceViewer.DeviceChanged += OnDeviceViewerDeviceChanged;

            _currentDeviceChanger = PublicInterface.Get<ICurrentDeviceChanger>();

            _duplicationContainers = new List<DeviceDuplicationContainer>();

            _supportedDeviceTypes = new DeviceType[]{ DeviceType.Wia,
                                                      DeviceType.Hdd
            };

            // Update duplication containers on start 
            UpdateContainers();

			PublicInterface.Publish<IItemDuplicationChanger>(this);
        }

		#region IPublicIterface implementation

		public string Description
		{
			get
			{
				return "Item duplication manager";
			}
		}

		#endregion // IPublicInterface

        #region Event Handlers

        void OnDeviceViewerDeviceChanged(object sender, DeviceChangeEventArgs e)
        {
            // Update duplication containers
            UpdateContainers();
        }

        #endregion // Event Handlers

        /// <summary>
        /// Compares the viewer's current devices with existing containers through
        /// IsMediaDeviceEqual. Devices without a container get a new one, and containers that match
        /// no device are dropped. Example: with containers for cameras A and B and the viewer now
        /// listing B and C, A's container is saved and removed, B's is kept untouched, and C gets a
        /// new container that is loaded.
        /// </summary>
        private void UpdateContainers()
        {
            // Create list with all containers types that supports
            List<MediaDevice> devices = new List<MediaDevice>();
            // The list is grouped in supported-type order, with all Wia devices before all Hdd
            // devices.
            foreach (DeviceType type in _supportedDeviceTypes)
            {
                foreach (MediaDevice device in _deviceViewer.Devices)
                {
                    if (device.Type == type)
                    {
                        devices.Add(device);
                    }
                }
            }

            // Add new containers
            List<DeviceDuplicationContainer> newContainers = new List<DeviceDuplicationContainer>();
            foreach (MediaDevice device in devices)
            {
                DeviceDuplicationContainer container = this.GetDuplicationContainer(device);
                if (container == null)
                {
                    newContainers.Add(new DeviceDuplicationContainer(device));
                }
            }

            // Remove old containers
            List<DeviceDuplicationContainer> containersForRemoving = new List<DeviceDuplicationContainer>();
            // A container survives only if at least one current supported device matches it.
            foreach (DeviceDuplicationContainer container in _duplicationContainers)
            {
                bool found = false;
                foreach (MediaDevice device in devices)
                {
                    if (container.IsMediaDeviceEqual(device))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    containersForRemoving.Add(container);
                }
            }

            // Filling containers
            foreach (DeviceDuplicationContainer container in containersForRemoving)
            {
                // Removed containers are saved so their records persist after the device goes
                // away.
                _duplicationContainers.Remove(container);

                // saving current container
                container.Save();
            }
            // Each new container loads its stored content as it joins the list.
            foreach (DeviceDuplicationContainer container in newContainers)
            {
                _duplicationContainers.Add(container);

                // loading content for new container
                container.Load();
            }
        }

        /// <summary>
        /// Returns the first container whose device matches, or null for a device of an unsupported
        /// type or one that UpdateContainers has not yet seen.
        /// </summary>
        public DeviceDuplicationContainer GetDuplicationContainer(MediaDevice device)
        {
            DeviceDuplicationContainer container = null;
            foreach (DeviceDuplicationContainer innerContainer in _duplicationContainers)
            {
                if (innerContainer.IsMediaDeviceEqual(device))
                {
                    container = innerContainer;
                    break;
                }
            }

            return container;
        }

        private void Save()
        {
            foreach (DeviceDuplicationContainer container in _duplicationContainers)
            {
                container.Save();
            }
        }

        private void Load()
        {
            foreach (DeviceDuplicationContainer container in _duplicationContainers)
            {
                container.Load();
            }
        }

        /// <summary>
        /// Does nothing when the device has no container, so imports from unsupported device types
        /// are not recorded.
        /// </summary>
        public void AddImportedItem(MediaDevice device, string parentIdentifier, string itemIdentifier, string filePath)
        {
            var container = GetDuplicationContainer(device);
            if (container != null)
            {
                container.AddImportedItemIdentifier(parentIdentifier, itemIdentifier, filePath);
            }
        }

        #region IDisposable implementation
        /// <summary>
        /// Saves before unsubscribing and leaves the container list in place.
        /// </summary>
        public void Dispose()
        {
            Save();

            _deviceViewer.DeviceChanged -= OnDeviceViewerDeviceChanged;
        }
        #endregion
    }
}
