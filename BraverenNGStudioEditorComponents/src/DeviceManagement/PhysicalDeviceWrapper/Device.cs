/*
 * Holds one enumerated device interface: the DeviceClass it came from, its SetupAPI device info
 * data, its interface path and its enumeration index, all fixed when DeviceClass builds it.
 */
using Braveren.NGStudio.EditorComponents.Import.Win32DllImport;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.PhysicalDeviceWrapper
{
    /// <summary>
    /// One device of a DeviceClass, known by its device interface path.
    /// </summary>
    public class Device
    {
        #region Constructor
        internal Device(DeviceClass deviceClass, SP_DEVINFO_DATA deviceInfoData, string path, int index)
        {
            _deviceClass = deviceClass;
            _deviceInfoData = deviceInfoData;
            _path = path;
            _index = index;
        }
        #endregion

        #region Members
        private readonly DeviceClass _deviceClass;
        internal readonly SP_DEVINFO_DATA _deviceInfoData;
        private readonly string _path;
        private readonly int _index;

        public DeviceClass DeviceClass
        {
            get { return _deviceClass; }
        }

        public string Path
        {
            get { return _path; }
        }

        /// <summary>
        /// This is the index passed to SetupDiEnumDeviceInterfaces, not the position in Devices, so
        /// an interface whose detail could not be read leaves a gap.
        /// </summary>
        public int Index
        {
            get { return _index; }
        }
        #endregion
    }
}
