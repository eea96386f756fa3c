// Stand-in for the host's document commands (Braveren.PinnacleServices.Commands.Documents), run through a command sequence.
using Braveren.AppFramework;

namespace Braveren.PinnacleServices.Commands.Documents
{
	/// <summary>Saves the document as a project file (of the asset type ProjectAssetTypeId).</summary>
	public interface ISaveDocumentCommand
	{
		uint DocumentId { get; set; }
		string FilePath { get; set; }
		bool Overwrite { get; set; }
		uint ProjectAssetTypeId { get; set; }
	}

	/// <summary>Saves the document through the published document manager.</summary>
	public class SaveDocumentCommand : ISaveDocumentCommand, IEditCommand
	{
		public uint DocumentId { get; set; }
		public string FilePath { get; set; }
		public bool Overwrite { get; set; }
		public uint ProjectAssetTypeId { get; set; }

		public void Execute()
		{
			IDocumentManager documents = PublicInterface.Get<IDocumentManager>();
			if (documents != null)
			{
				documents.SaveDocument(DocumentId, FilePath, false, Overwrite, false);
			}
		}
	}
}
