// Stand-in for the host's asset watcher (Braveren.PinnacleServices.AssetWatcherService): the tags a file is imported
// with, and the library's selection messages.
using System.Collections.Generic;
using Braveren.PinnacleServices.AssetDb;

namespace Braveren.PinnacleServices.AssetWatcherService
{
	/// <summary>What a file is imported into the asset database with: its system tags per tag class.</summary>
	public class ImportInfo
	{
		readonly Dictionary<SystemTagsClass, List<string>> _systemTags = new Dictionary<SystemTagsClass, List<string>>();

		public List<string> GetSystemTags(SystemTagsClass tagsClass)
		{
			List<string> tags;
			if (!_systemTags.TryGetValue(tagsClass, out tags))
			{
				tags = new List<string>();
				_systemTags.Add(tagsClass, tags);
			}
			return tags;
		}
	}

	public interface IAssetMessageTransceiver
	{
		void TriggerSelectionChangeEnded();
	}

	/// <summary>The library's selection messages: there is no library view here to hear that a selection change ended.</summary>
	public class AssetMessageTransceiver : IAssetMessageTransceiver
	{
		public void TriggerSelectionChangeEnded()
		{
		}
	}
}
