using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Hook;
using Braveren.NGStudio.Api.Import.DeviceManagement;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Detectors
{
    /// <summary>
    /// Обнаружитель новых устройств.
    /// </summary>
    public abstract class DeviceDetector : IDisposable
    {
        /// <summary>
        /// возвращает тип устройства, которое будет формироваться при обнаружении нового
        /// (предназначено для определения, какой обнаружитель создавать и по какому типу обнаружителю искать)
        /// </summary>
        public abstract DeviceType DeviceType { get; }

        /// <summary>
        /// список устройств, обнаруженных данным обнаружителем
        /// </summary>
        public abstract IEnumerable<MediaDevice> GetDevices();

        /// <summary>
        /// Starts watching for device arrival and removal. Dispose calls UnRegister.
        /// </summary>
        public abstract void Register();

        public abstract void UnRegister();

        public event EventHandler DeviceChanged;

        public abstract void Refresh();

        /// <summary>
        /// Always raises with this detector as sender and empty args, ignoring the arguments passed
        /// in.
        /// </summary>
        protected void RaiseDeviceChanged(object sevder, EventArgs e)
        {
            if (DeviceChanged != null)
            {
                DeviceChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// True when a WM_DEVICECHANGE message tells that a device interface of the class arrived
        /// or was removed.
        /// </summary>
        protected static bool IsInterfaceArrivalOrRemoval(IntPtr wParam, IntPtr lParam, Guid interfaceClass)
        {
            DbtHookAction action = (DbtHookAction)(int)wParam;

            return (action == DbtHookAction.DbtDeviceArrival || action == DbtHookAction.DbtDeviceRemoveComplete) &&
                Marshal.ReadInt32(lParam, 4) == Win32Import.DBT_DEVTYP_DEVICEINTERFACE &&
                ((DEV_BROADCAST_DEVICEINTERFACE)Marshal.PtrToStructure(lParam, typeof(DEV_BROADCAST_DEVICEINTERFACE))).dbcc_classguid == interfaceClass;
        }

        /// <summary>
        /// определяет, может ли данный обнаружитель обнаруживать устройства данного типа
        /// (независимо от того, нужно ли в данный момент обнаруживать устройства данного типа)
        /// (например, обнаружитель дисков может обнаруживать USB-накопители и CD-дискиб
        /// но не может обнаруживать камеры)
        /// </summary>
        public virtual bool IsSupportsType(DeviceType checkedType)
        {
            // The default matches only the detector's own type. Override to claim more types.
            return checkedType == DeviceType;
        }

        #region IDisposable Members

        /// <summary>
        /// Метод для корректной очистки неуправляемых ресурсов
        /// </summary>
        public virtual void Dispose()
        {
            UnRegister();
        }

        #endregion
    }
}
