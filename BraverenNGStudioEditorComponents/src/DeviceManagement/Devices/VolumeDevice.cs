/*
 * Represents a drive volume as an import device described by serial number, drive type and drive
 * letter, with an empty identifier passed to the base class. Two instances are equal only when the
 * base comparison and all three fields match. The hash code XORs the same parts, so equal volumes
 * hash alike.
 */
using System;
using Braveren.AppFramework.InterOp;
using Braveren.NGStudio.Api.Import.DeviceManagement;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices
{
    public class VolumeDevice : ImportDevice
    {
        protected uint _serialNumber;
        protected String _driveLetter;
        protected DriveType _driveType;

        public override bool OnlyItemsWorkable
        {
            get
            {
                return false;
            }
        }

        public override DeviceGroup Group
        {
            get
            {
                return DeviceGroup.DeviceGroup;
            }
        }

        public uint SerialNumber
        {
            get
            {
                return _serialNumber;
            }
        }

        public String DriveLetter
        {
            get
            {
                return _driveLetter;
            }
        }

        public DriveType DriveType
        {
            get
            {
                return _driveType;
            }
        }

        public override DeviceType Type
        {
            get
            {
                return DeviceType.Volume;
            }
        }

        public override ItemActions[] ItemActions
        {
            get
            {
                return new ItemActions[] { Api.Import.DeviceManagement.ItemActions.Copy };
            }
        }

        /// <summary>
        /// The base receives String.Empty as identifier for every volume, so the serial number,
        /// drive type and drive letter are what distinguish volumes in Equals.
        /// </summary>
        public VolumeDevice(String name, uint serialNumber, DriveType driveType, String driveLetter)
            : base(name, String.Empty)
        {
            _serialNumber = serialNumber;
            _driveType = driveType;
            _driveLetter = driveLetter;
        }

        public override bool Equals(object obj)
        {
            // The type check runs first, so a non-volume object returns false before the cast, and
            // the as-cast below then cannot yield null.
            if ((obj is VolumeDevice) && base.Equals(obj))
            {
                VolumeDevice disk = obj as VolumeDevice;
                return ((disk._serialNumber == _serialNumber) && (disk._driveType == _driveType) && (disk._driveLetter == _driveLetter));
            }
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ _serialNumber.GetHashCode() ^ _driveType.GetHashCode() ^ _driveLetter.GetHashCode();
        }
    }
}
