// Stand-in for the host application's tools (Braveren.NGStudio.JohanssonTools): registration check, feature switches, project-bin tag.
namespace Braveren.NGStudio.JohanssonTools
{
	public static class BraverenStudio
	{
		public static string ImportProjectBinsTag { get; set; }

		/// <summary>The disc-format registration (IPP). No registration is held here: always false.</summary>
		public static bool GetIPPRegistration()
		{
			return false;
		}
	}

	public enum PixieFeatureenum
	{
		ScanForMedia,
		StopMotion,
		Import_Cloud
	}

	/// <summary>The host's feature switches (host settings).</summary>
	public interface IPixieHandler
	{
		bool IsFeatureEnabled(PixieFeatureenum feature);
	}
}
