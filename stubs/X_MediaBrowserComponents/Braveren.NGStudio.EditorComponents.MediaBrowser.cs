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

	public class EditTextChangedEventArgs : System.EventArgs
	{
		public EditTextChangedEventArgs(string newText)
		{
			NewText = newText;
		}

		public string NewText { get; private set; }
	}

	public delegate void EditTextChangedEventHandler(object sender, EditTextChangedEventArgs e);

	/// <summary>The in-place edit box of a tree item: Enter commits the typed text (EditTextChanged).</summary>
	public class EditTextControl : TextBox
	{
		public event EditTextChangedEventHandler EditTextChanged;

		protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Key == System.Windows.Input.Key.Enter && EditTextChanged != null)
				EditTextChanged(this, new EditTextChangedEventArgs(Text));
		}
	}

	/// <summary>The texts that a tag editor view shows: the add prompt, the add-to-new and not-in texts, the delete question and caption.</summary>
	public class TagEditorViewConfigHint
	{
		public TagEditorViewConfigHint(string clickToAdd, string addToNew, string notIn, string reallyDelete, string delete)
		{
			ClickToAdd = clickToAdd;
			AddToNew = addToNew;
			NotIn = notIn;
			ReallyDelete = reallyDelete;
			Delete = delete;
		}

		public string ClickToAdd { get; private set; }
		public string AddToNew { get; private set; }
		public string NotIn { get; private set; }
		public string ReallyDelete { get; private set; }
		public string Delete { get; private set; }
	}

	/// <summary>The media library's display settings.</summary>
	public class MediaLibraryViewConfig
	{
		public static readonly MediaLibraryViewConfig Instance = new MediaLibraryViewConfig();

		/// <summary>The library's stand-in image for an asset not yet shown; the stand-in library has no images (null).</summary>
		public object GetThumbnailPlaceholder(uint assetType, uint statusFlags)
		{
			return null;
		}
	}
}
