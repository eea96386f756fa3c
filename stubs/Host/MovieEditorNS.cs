// Stand-in for the host's movie editor (MovieEditorNS): there is no editor here, so its command does nothing.
namespace MovieEditorNS
{
	public static class MovieEditorModelFactory
	{
		/// <summary>Runs the movie editor's command for a freshly imported screen capture.</summary>
		public static void MovieCommandFun(object parameter)
		{
		}
	}
}
