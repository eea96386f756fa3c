/*
 * Checks with xUnit facts how VolumeManager trades volume and mute between the editor's mixer, the
 * importer's stored panel model and the registered volume controls. The mixer starts at 0.8
 * unmuted and the stored setting at 0.3 muted, so each assertion shows which side a value came
 * from. Initialize must get the mixer before Volume can be read.
 */
using System;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Import.VolumeManagement;
using Braveren.PinnacleServices.AudioMixerServices;
using Xunit;

namespace X_ImportComponents.Tests
{
	/// <summary>The preview volume, as ImportModel joins VolumeManager, VolumeSettingsManager and the volume controls of the views.</summary>
	public class ControlsTests
	{
		/// <summary>
		/// Set again for every fact in the constructor, as xUnit makes a new test class instance
		/// per test.
		/// </summary>
		readonly IImporterInvisibleControlPanelModel _stored;
		readonly FooMixerHelper _mixer = new FooMixerHelper { Volume = 0.8 };
		readonly VolumeManager _manager = new VolumeManager(new VolumeSettingsManager());

		public ControlsTests()
		{
			TestHost.Init();
			_stored = PublicInterface.Get<IImporterInvisibleControlPanelModel>();
			_stored.AudioVolume = 0.3;
			_stored.IsAudioMute = true;
		}

		[Fact]
		public void TheImporterPlaysAtItsOwnVolumeAndGivesTheEditorsBackOnClose()
		{
			VolumeControl control = new VolumeControl();
			_manager.RegisterVolumeControl(control);

			_manager.Initialize(_mixer);

			Assert.Equal(0.3, _mixer.Volume);
			Assert.True(_mixer.Mute);
			Assert.Equal(0.3, control.Volume);
			Assert.True(control.IsMuted);
			// Initialize swaps the two sides: the stored 0.3 muted goes to the mixer and the
			// control, and the mixer's 0.8 unmuted goes into the stored model.
			Assert.Equal(0.8, _stored.AudioVolume);
			Assert.False(_stored.IsAudioMute);

			_manager.Shutdown();

			Assert.Equal(0.8, _mixer.Volume);
			Assert.False(_mixer.Mute);
			Assert.Equal(0.3, _stored.AudioVolume);
			Assert.True(_stored.IsAudioMute);
		}

		[Fact]
		public void AtTheFirstStartTheEditorsVolumeIsKeptAndRemembered()
		{
			// With no volume stored yet, Initialize leaves the mixer at 0.8 and writes that value
			// into the panel model.
			_stored.IsAudioVolumeSpecified = false;

			_manager.Initialize(_mixer);

			Assert.Equal(0.8, _mixer.Volume);
			Assert.False(_mixer.Mute);
			Assert.Equal(0.8, _stored.AudioVolume);
		}

		[Fact]
		public void AVolumeControlDrivesTheMixerUntilItIsUnregistered()
		{
			_manager.Initialize(_mixer);
			VolumeControl control = new VolumeControl();
			VolumeControl other = new VolumeControl();
			_manager.RegisterVolumeControl(control);
			_manager.RegisterVolumeControl(other);

			control.Change(0.5, false);
			Assert.Equal(0.5, _mixer.Volume);
			Assert.False(_mixer.Mute);

			_manager.Volume = 0.6;
			Assert.Equal(0.6, control.Volume);
			Assert.Equal(0.6, other.Volume);
			// Volumes above 1 are refused: 1.5 throws rather than being clamped.
			Assert.Throws<ArgumentOutOfRangeException>(() => _manager.Volume = 1.5);

			Assert.True(_manager.UnregisterVolumeControl(control));
			// Once unregistered, a control's change no longer reaches the mixer, which stays at
			// 0.6.
			control.Change(0.1, true);
			Assert.Equal(0.6, _mixer.Volume);
			Assert.False(_manager.UnregisterVolumeControl(control));
		}

		[Fact]
		public void BeforeItsMixerIsThereTheManagerCannotBeUsed()
		{
			Assert.False(_manager.Initialized);
			Assert.Throws<InvalidOperationException>(() => _manager.Volume);
		}

		/// <summary>A volume slider and mute button of a view.</summary>
		class VolumeControl : IVolumeControl
		{
			public event EventHandler<VolumeChangedEventArgs> VolumeChanged;
			public bool IsMuted { get; set; }
			public double Volume { get; set; }

			public void Change(double volume, bool mute)
			{
				Volume = volume;
				IsMuted = mute;
				VolumeChanged?.Invoke(this, new VolumeChangedEventArgs(volume, mute));
			}
		}
	}
}
