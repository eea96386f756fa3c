// Stand-in for the editor's media browser (Braveren.NGStudio.EditorComponents.MediaBrowser, assembly X_MediaBrowserComponents).
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	public class MainGroupTreeViewItem : TreeViewItem
	{
	}

	public class TagTreeView : TreeView
	{
	}
}
