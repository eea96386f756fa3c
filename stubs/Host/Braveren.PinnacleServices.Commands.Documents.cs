// Stand-in for the host's document commands (Braveren.PinnacleServices.Commands.Documents), run through a command sequence.
namespace Braveren.PinnacleServices.Commands.Documents
{
	/// <summary>Saves the document as a project file and records it in the asset database.</summary>
	public interface ISaveDocumentCommand
	{
		uint DocumentId { get; set; }
		string FilePath { get; set; }
		bool Overwrite { get; set; }
		uint ProjectAssetTypeId { get; set; }
	}
}
