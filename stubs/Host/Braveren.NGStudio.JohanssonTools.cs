// Stand-in for the host application's tools (Braveren.NGStudio.JohanssonTools): registration check, feature switches, project-bin tag,
// video format kinds and presets, and asset type ids.
namespace Braveren.NGStudio.JohanssonTools
{
	public static class BraverenStudio
	{
		public static string ImportProjectBinsTag { get; set; }

		/// <summary>The project bin the user picked last.</summary>
		public static string ProjectBinSelectTag { get; set; }

		/// <summary>Set to stop a running background import of a file list after its current file.</summary>
		public static bool IsBreakImportFile { get; set; }

		/// <summary>The disc-format registration (IPP). No registration is held here: always false.</summary>
		public static bool GetIPPRegistration()
		{
			return false;
		}

		/// <summary>Opens the host's offer to buy the disc-format registration. Nothing can be bought here: it stays unheld.</summary>
		public static void StartIPPPurchase()
		{
		}

		/// <summary>Whether the host is a Standard or Plus edition, which lacks the disc formats. No edition is licensed here: always true.</summary>
		public static bool IsPinnacleTypeStdOrPlus()
		{
			return true;
		}

		/// <summary>The multicam live capture add-on, a program of its own: nothing is bought, installed or running here.</summary>
		public static bool IsMCLiveCapturePurchased()
		{
			return false;
		}

		public static bool IsMCLiveCaptureInstalled()
		{
			return false;
		}

		public static bool IsMCLiveCaptureLaunched()
		{
			return false;
		}

		/// <summary>Brings the running add-on's window to the front; none runs here.</summary>
		public static void ShowMCLiveCaptureWindow()
		{
		}

		/// <summary>Starts the add-on; it is not installed here, so nothing starts.</summary>
		public static void StartMCLiveCapture()
		{
		}

		/// <summary>Opens the host's offer to buy the add-on (source: where the offer was opened). Nothing can be bought here.</summary>
		public static void StartMCLiveCapturePurchase(string source)
		{
		}

		/// <summary>Runs the add-on's installer; there is none here.</summary>
		public static void StartMCLiveCaptureInstaller()
		{
		}

		/// <summary>The effect property that crops and sizes a clip.</summary>
		public static readonly System.Guid PropertyEffectID = new System.Guid("{6C1E2A4B-3D5F-4A7E-9B8C-0D1E2F3A4B5C}");
	}

	public static class VideoFormatPresets
	{
		/// <summary>A sequence format the user can pick: its size and frame rate as shown, and the format itself.</summary>
		public class Preset
		{
			public string Size { get; set; }
			public string Framerate { get; set; }
			public SourceInfo VideoSourceInfo { get; set; }
		}

		public class SourceInfo
		{
			public Braveren.PinnacleServices.VideoFormat VideoFormat { get; set; }
		}

		/// <summary>The host's list of sequence formats: 16:9 full HD and 4:3 SD, at 25 and 30 frames per second.</summary>
		public static readonly System.Collections.Generic.List<Preset> Presets = new System.Collections.Generic.List<Preset>
		{
			NewPreset(1920, 1080, 25), NewPreset(1920, 1080, 30), NewPreset(640, 480, 25), NewPreset(640, 480, 30)
		};

		static Preset NewPreset(int pixelX, int pixelY, int framesPerSecond)
		{
			Braveren.PinnacleServices.VideoFormat format = new Braveren.PinnacleServices.VideoFormat { FrameLength = 1.0 / framesPerSecond, PixelX = pixelX, PixelY = pixelY };
			return new Preset { Size = pixelX + "x" + pixelY, Framerate = framesPerSecond + " fps", VideoSourceInfo = new SourceInfo { VideoFormat = format } };
		}

		/// <summary>Larger than full HD (1920x1080).</summary>
		public static bool IsUltraHighDefinition(Braveren.PinnacleServices.VideoFormat videoFormat)
		{
			return videoFormat.PixelX > 1920 || videoFormat.PixelY > 1080;
		}

		/// <summary>A standard (4:3) format is narrower than 16:9; a format of unknown size counts as standard.</summary>
		public static bool IsStandard(Braveren.PinnacleServices.VideoFormat videoFormat)
		{
			if (!videoFormat.PixelX.HasValue || !videoFormat.PixelY.HasValue)
			{
				return true;
			}
			return videoFormat.PixelX.Value * 9 < videoFormat.PixelY.Value * 16;
		}
	}

	public static class AssetDbHelper
	{
		/// <summary>The asset type's id in the host's type registry; 0 without the registry.</summary>
		public static uint GetTypeId(string typeName)
		{
			var registry = Braveren.AppFramework.PublicInterface.Get<Braveren.PinnacleServices.AssetDb.IAssetTypeRegistry>();
			return registry != null ? registry.GetTypeIdByName(typeName) : 0;
		}
	}

	public enum PixieFeatureenum
	{
		ScanForMedia,
		StopMotion,
		Import_Cloud,
		PIXIE_IMPORT_UI_IMPORT_MODE_ENABLE,
		PIXIE_IMPORT_UI_IMPORT_METADATA_ENABLE,
		e_T3_7002_RemovePinnacleDeviceDriver,
		VideoDurationControl
	}

	/// <summary>The host's feature switches (host settings).</summary>
	public interface IPixieHandler
	{
		bool IsFeatureEnabled(PixieFeatureenum feature);
	}

	/// <summary>The host's feature switches, read by index.</summary>
	public interface IPixieHelper
	{
		bool this[PixieFeatureenum feature] { get; }
	}
}
