// Stand-in for the host's import core (Braveren.NGStudio.ImportCore): the audio format a new sequence document is made with.
namespace Braveren.NGStudio.ImportCore
{
	public enum AudioType { Integer, Float }

	public enum Routings { Mono, Stereo }

	public class AudioFormat
	{
		public AudioType AudioType { get; set; }
		public Routings Channels { get; set; }
		public int SamplesPerSecond { get; set; }
	}
}
