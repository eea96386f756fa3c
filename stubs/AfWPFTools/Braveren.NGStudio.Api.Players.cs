// Stand-in for the host API's player models (Braveren.NGStudio.Api). They live in this assembly because they are models
// of the host's MVC framework (IModel). The host publishes the preview player; none is published here, so
// ClassTypeImplementingInterface makes none. The player of a document (BasePlayerModel) plays nothing: there is no
// playback engine here.
using System.Windows.Input;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices;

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

	/// <summary>The player of a document: it keeps the document set on it and its end, and never plays.</summary>
	public class BasePlayerModel : Model, IBasePlayerModel
	{
		public IPlayer Player { get; } = new DocumentPlayer();
		public IDocument Document { get; private set; }
		public bool ForceRescaleForPreview { get; set; }
		public PlaybackQuality PlaybackQualityMode { get; set; }
		public MTime EndPos { get; set; }
		public bool EnableDoubleClick { get; set; }
		public ICommand FullScreenCommand { get { return null; } }

		public bool IsPlaying
		{
			get { return false; }
		}

		public bool IsFullScreen
		{
			get { return false; }
		}

		public void SetDocument(IDocument document)
		{
			Document = document;
			OnPropertyChanged("Document");
		}

		public void Play()
		{
		}

		class DocumentPlayer : IPlayer
		{
			public MTime End { get; set; }

			public void Seek(double position, bool scrub)
			{
			}

			public void Pause()
			{
			}
		}
	}
}
