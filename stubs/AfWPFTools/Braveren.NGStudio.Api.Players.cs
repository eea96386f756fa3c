// Stand-in for the host API's preview player model (Braveren.NGStudio.Api). It lives in this assembly because it is a
// model of the host's MVC framework (IModel). The host publishes its implementation; none is published here, so
// ClassTypeImplementingInterface makes no player.
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.Api
{
	/// <summary>The host's small player that previews a media file, with its player and transport.</summary>
	public interface IPreviewMediaPlayerModel : IModel
	{
		IBasePlayerModel M_Player { get; }
		ITransportModel M_Transport { get; }
		double Position { get; }
		double EndPos { get; }
		bool IsPlayerAtEndPos { get; }
		void SetFile(string filePath);
		void Play();
		void Stop();
	}
}
