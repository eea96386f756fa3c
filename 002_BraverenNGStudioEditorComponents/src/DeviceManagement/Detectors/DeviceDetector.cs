using System;
using System.Collections.Generic;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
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
