// Stand-in for the host's object commands (Braveren.PinnacleServices.Commands), run through a command sequence.
using Braveren.AppFramework;

namespace Braveren.PinnacleServices.Commands
{
	/// <summary>Stores the metadata (XML) on a document object.</summary>
	public interface IObjectSetMetadataCommand
	{
		string Metadata { get; set; }
		void SetObject(uint objectId);
	}

	/// <summary>Stores the metadata on the sequence of an open document, under its root element's name.</summary>
	public class ObjectSetMetadataCommand : IObjectSetMetadataCommand, IEditCommand
	{
		uint _objectId;

		public string Metadata { get; set; }

		public void SetObject(uint objectId)
		{
			_objectId = objectId;
		}

		public void Execute()
		{
			SequenceObject sequence = DocumentManager.FindOpenSequence(_objectId);
			if (sequence != null)
			{
				sequence.SetMetadata(Metadata);
			}
		}
	}
}
