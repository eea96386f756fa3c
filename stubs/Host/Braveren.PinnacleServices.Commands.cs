// Stand-in for the host's object commands (Braveren.PinnacleServices.Commands), run through a command sequence.
namespace Braveren.PinnacleServices.Commands
{
	/// <summary>Stores the metadata (XML) on a document object.</summary>
	public interface IObjectSetMetadataCommand
	{
		string Metadata { get; set; }
		void SetObject(uint objectId);
	}
}
