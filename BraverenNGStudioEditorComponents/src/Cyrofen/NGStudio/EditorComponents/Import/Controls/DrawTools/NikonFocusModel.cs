namespace Cyrofen.NGStudio.EditorComponents.Import.Controls.DrawTools
{
    using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;

    /// <summary>
    /// Provide  nikon MF focus 
    /// </summary>
    internal class NikonFocusModel
    {
        /// <summary>
        /// Nikon device ISndicates the camera console interface
        /// </summary>
        private PinnacleDevice device_;

        /// <summary>
        /// Nikon CurrentCamera define Camera Settings
        /// </summary>
        private enum NikonSettings : int
        {
            MFDriveStep    = 0x8248,
            MFDrive        = 0x8249,
            ContrastAFArea = 0x824a
        }

        /// <summary>
        /// Provide  nikon MF focus 
        /// </summary>
        public NikonFocusModel(PinnacleDevice device)
        {
            device_ = device;
        }

        /// <summary>
        /// nikon zoom Focus far
        /// </summary>
        public uint MoveFarMF()
        {
            // The step size is set before each drive so that each press moves the lens by the same
            // amount.
            device_.SetCameraSetting((int)NikonSettings.MFDriveStep, "500");
            // An MFDrive value of "0" drives toward far and "1" toward near; the return is always
            // 0 because SetCameraSetting reports nothing here.
            device_.SetCameraSetting((int)NikonSettings.MFDrive, "0");
            return 0;
        }
        
        /// <summary>
        /// nikon zoom Focus near
        /// </summary>
        public uint MoveNearMF()
        {
            device_.SetCameraSetting((int)NikonSettings.MFDriveStep, "500");
            device_.SetCameraSetting((int)NikonSettings.MFDrive, "1");
            return 0;
        }

        /// <summary>
        /// Left empty so callers can treat both camera brands the same way.
        /// </summary>
        public void MoveAF()
        {
            ////nikon DSLR not support
        }
    }
}
