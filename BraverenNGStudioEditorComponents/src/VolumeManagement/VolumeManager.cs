/*
 * Links a mixer helper to any number of volume controls so they all show and change the same
 * volume and mute state. The manager can start in a deferred state, in which controls registered
 * before Initialize wait in a pending list and are bound once a mixer helper arrives. Setting
 * Volume or Mute through the manager writes to the mixer and pushes the new values to every bound
 * control. A control's own VolumeChanged event writes to the mixer through SetVolumeAndMute.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Braveren.PinnacleServices.AudioMixerServices;

namespace Braveren.NGStudio.EditorComponents.Import.VolumeManagement
{
    public class VolumeManager
    {
        public event EventHandler MuteChanged;

        private List<IVolumeControl> _volumeControls = new List<IVolumeControl>();
        /// <summary>
        /// Holds controls registered while no mixer helper is set; they have not yet been given
        /// values or subscribed to.
        /// </summary>
        private List<IVolumeControl> _notInitializedVolumeControls = new List<IVolumeControl>();

        private IMixerHelper _mixerHelper;

        private IVolumeSettingsManager _volumeSettingsManager;

        public VolumeManager(IMixerHelper mixerHelper, IVolumeSettingsManager volumeSettingsManager)
            : this(volumeSettingsManager)
        {
            this.Initialize(mixerHelper);
        }

        public VolumeManager(IVolumeSettingsManager volumeSettingsManager)
        {
            _volumeSettingsManager = volumeSettingsManager;
        }

        private IMixerHelper MixerHelper
        {
            get
            {
                return _mixerHelper;
            }
        }

        /// <summary>
        /// True while a mixer helper is held; Volume and Mute throw InvalidOperationException
        /// otherwise.
        /// </summary>
        public bool Initialized
        {
            get
            {
                return MixerHelper != null;
            }
        }

        public double Volume
        {
            get
            {
                CheckInitialized();

                return MixerHelper.Volume;
            }
            set
            {
                CheckInitialized();

                // The range check comes after CheckInitialized, so an uninitialized manager throws
                // InvalidOperationException even for an out-of-range value.
                if (value < 0 || value > 1)
                {
                    throw new ArgumentOutOfRangeException("value", value, "Should have value in range [0..1]");
                }

                SetVolume(value);

                UpdateVolumeControls();
            }
        }

        public bool Mute
        {
            get
            {
                CheckInitialized();

                return MixerHelper.Mute;
            }
            set
            {
                CheckInitialized();

                SetMute(value);

                UpdateVolumeControls();
            }
        }

        /// <summary>
        /// A change from one control goes to the mixer only; other bound controls are not updated
        /// from here.
        /// </summary>
        private void volumeControl_VolumeChanged(object sender, VolumeChangedEventArgs e)
        {
            SetVolumeAndMute(e.Volume, e.Mute);
        }

        public void RegisterVolumeControl(IVolumeControl volumeControl)
        {
            if (Initialized)
            {
                IntializeVolumeControl(volumeControl);
            }
            else
            {
                _notInitializedVolumeControls.Add(volumeControl);
            }
        }

        /// <summary>
        /// Values are set before the handler is attached, so setting them cannot call back into
        /// this manager.
        /// </summary>
        private void IntializeVolumeControl(IVolumeControl volumeControl)
        {
            volumeControl.Volume = Volume;
            volumeControl.IsMuted = Mute;
            volumeControl.VolumeChanged += volumeControl_VolumeChanged;

            _volumeControls.Add(volumeControl);
        }

        public bool UnregisterVolumeControl(IVolumeControl volumeControl)
        {
            if (Initialized)
            {
                return DeintializeVolumeControl(volumeControl);
            }
            else
            {
                // Checks the pending list first, then the bound list, and returns false when the
                // control is in neither.
                return _notInitializedVolumeControls.Remove(volumeControl) || DeintializeVolumeControl(volumeControl);
            }
        }

        private bool DeintializeVolumeControl(IVolumeControl volumeControl)
        {
            bool unregistered = _volumeControls.Remove(volumeControl);
            if (unregistered)
            {
                volumeControl.VolumeChanged -= volumeControl_VolumeChanged;
            }

            return unregistered;
        }

        public void UnregisterAllVolumeControls()
        {
            _notInitializedVolumeControls.Clear();

            // Iterates a copy because DeintializeVolumeControl removes items from _volumeControls.
            foreach (IVolumeControl volumeControl in _volumeControls.ToList())
            {
                DeintializeVolumeControl(volumeControl);
            }
        }

        /// <summary>
        /// Has no range check and no initialization check of its own. Volume is set before mute,
        /// and setting mute raises MuteChanged.
        /// </summary>
        public void SetVolumeAndMute(double volume, bool mute)
        {
            SetVolume(volume);
            SetMute(mute);
        }

        private void SetVolume(double volume)
        {
            MixerHelper.Volume = volume;
        }

        /// <summary>
        /// MuteChanged fires on every call with null event args, even when the value is unchanged.
        /// </summary>
        private void SetMute(bool mute)
        {
            MixerHelper.Mute = mute;

            if (MuteChanged != null)
            {
                MuteChanged(this, null);
            }
        }

        /// <summary>
        /// Each control's handler is detached while its values are set, so a VolumeChanged raised
        /// by that assignment does not re-enter SetVolumeAndMute.
        /// </summary>
        private void UpdateVolumeControls()
        {
            foreach (IVolumeControl volumeControl in _volumeControls)
            {
                volumeControl.VolumeChanged -= volumeControl_VolumeChanged;
                volumeControl.Volume = Volume;
                volumeControl.IsMuted = Mute;
                volumeControl.VolumeChanged += volumeControl_VolumeChanged;
            }
        }

        private void CheckInitialized()
        {
            if (!Initialized)
            {
                throw new InvalidOperationException("This manager is in deferred intialization state. " +
                    "You should call Initialize before operating with this manager or change process of its creation");
            }
        }

        /// <summary>
        /// Releases any previous helper first, calling OnShutdown and Dispose. OnStartup runs after
        /// the new helper is stored, so the settings manager can already read and set Volume and
        /// Mute. Pending controls are bound only after that.
        /// </summary>
        public void Initialize(IMixerHelper mixerHelper)
        {
            ReleaseMixerHelper();

            _mixerHelper = mixerHelper;
            _volumeSettingsManager.OnStartup(this);

            foreach (var volumeControl in _notInitializedVolumeControls)
            {
                IntializeVolumeControl(volumeControl);
            }

            _notInitializedVolumeControls.Clear();
        }

        /// <summary>
        /// Does nothing when no helper is held, so a second Shutdown has no effect. Bound controls
        /// stay registered.
        /// </summary>
        private void ReleaseMixerHelper()
        {
            if (Initialized)
            {
                _volumeSettingsManager.OnShutdown(this);
                MixerHelper.Dispose();
                _mixerHelper = null;
            }
        }

        public void Shutdown()
        {
            ReleaseMixerHelper();
        }
    }
}
