using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.VolumeManagement
{
    /// <summary>
    /// Implementation of IVolumeSettingsManager the swaps the audio volume settins between
    /// MediaManager and Importer.
    /// </summary>
    public class VolumeSettingsManager : IVolumeSettingsManager
    {
        /// <summary>
        /// Called by VolumeManager when the Importer has been initialized. Needed so we can
        /// swap setting when the Importer activates audio muting.
        /// </summary>
        /// <param name="volumeManager">The singleton VolumeManager instance.</param>
        public void OnStartup (VolumeManager volumeManager)
        {
            SwapSettingsAndVolumeLevel (volumeManager);
        }

        /// <summary>
        /// Called by VolumeManager when the Importer is shut down. Needed so we can
        /// swap setting when the Importer activates audio muting.
        /// </summary>
        /// <param name="volumeManager">The singleton VolumeManager instance.</param>
        public void OnShutdown (VolumeManager volumeManager)
        {
            SwapSettingsAndVolumeLevel (volumeManager);
        }

        /// <summary>
        /// Swaps the audio settings between media manager and importer.
        /// </summary>
        /// <param name="volumeManager">The VolumeManager to get and set volume level and mute state in.</param>
        private void SwapSettingsAndVolumeLevel (VolumeManager volumeManager)
        {
            // The current values are read before anything is set, because the block below
            // overwrites them.
            double volume = volumeManager.Volume;
            bool mute = volumeManager.Mute;

            // Stored settings are applied only when both volume and mute were saved before; on
            // first startup the current values are kept.
            if (ImportControlPanelAdapter.Instance.IsAudioVolumeSpecified && 
                ImportControlPanelAdapter.Instance.IsAudioMuteSpecified)
            {
                volumeManager.SetVolumeAndMute(ImportControlPanelAdapter.Instance.AudioVolume, ImportControlPanelAdapter.Instance.IsAudioMute);
            }

            // save the old volume level and mute state as persistent importer settings
            ImportControlPanelAdapter.Instance.AudioVolume = volume;
            ImportControlPanelAdapter.Instance.IsAudioMute = mute;
        }
    }
}
