// Stand-in for the tag part of the editor's media browser (Braveren.NGStudio.EditorComponents.MediaBrowser): tags,
// the tag tree and the tag editor model with its new-bin dialog.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Braveren.AppFramework.WPF;
using Braveren.PinnacleServices.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	public enum TagRenameOptions
	{
		FailIfTagIsBusy,
		UpdateToolSilently
	}

	public enum TagValidationResult
	{
		Valid,
		Empty,
		InvalidCharacters
	}

	public static class TreeNode
	{
		/// <summary>Separates the levels of a tag path ("parent/child").</summary>
		public const string PathSeparator = "/";
	}

	/// <summary>A tag of the asset database (a project bin or collection); its label is its full path in the tag tree.</summary>
	public class Tag : INotifyPropertyChanged
	{
		string _label;
		bool _isCurrentItem;
		bool _isFilterSelected;
		bool _isEditing;

		public event PropertyChangedEventHandler PropertyChanged;

		public ObservableCollection<Tag> Children { get; } = new ObservableCollection<Tag>();

		/// <summary>How many items carry the tag.</summary>
		public int Count { get; set; }

		public string Label
		{
			get { return _label; }
			set { _label = value; OnPropertyChanged("Label"); }
		}

		public bool IsCurrentItem
		{
			get { return _isCurrentItem; }
			set { _isCurrentItem = value; OnPropertyChanged("IsCurrentItem"); }
		}

		public bool IsFilterSelected
		{
			get { return _isFilterSelected; }
			set { _isFilterSelected = value; OnPropertyChanged("IsFilterSelected"); }
		}

		public bool IsEditing
		{
			get { return _isEditing; }
			set { _isEditing = value; OnPropertyChanged("IsEditing"); }
		}

		/// <summary>Renames the tag; a tag that items carry is renamed only when the caller says so.</summary>
		public bool RenameShortLabel(string newLabel, TagRenameOptions options)
		{
			if (options == TagRenameOptions.FailIfTagIsBusy && Count > 0)
				return false;
			Label = newLabel;
			return true;
		}

		/// <summary>Trims the name; an empty name or one with the path separator is not valid.</summary>
		public static TagValidationResult ValidateTagName(ref string name)
		{
			name = (name ?? string.Empty).Trim();
			if (name.Length == 0)
				return TagValidationResult.Empty;
			return name.Contains(TreeNode.PathSeparator) ? TagValidationResult.InvalidCharacters : TagValidationResult.Valid;
		}

		void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	/// <summary>
	/// The tag tree: nodes hang under the node of their parent path. Plain nodes keep the order they were added in,
	/// ahead of the project bins, which (IsSorted) go in label order.
	/// </summary>
	public class TreeBuilder<T> where T : Tag, new()
	{
		readonly HashSet<Tag> _plainNodes = new HashSet<Tag>();

		public T RootNode { get; } = new T();

		public bool IsSorted { get; set; }

		public void AddNodeInstance(string path, T node)
		{
			Tag parent = Parent(path);
			int index = 0;
			while (index < parent.Children.Count && _plainNodes.Contains(parent.Children[index]))
				index++;
			parent.Children.Insert(index, node);
			_plainNodes.Add(node);
		}

		public void AddProjrctBinNodeInstance(string path, T node)
		{
			Tag parent = Parent(path);
			int index = parent.Children.Count;
			if (IsSorted)
			{
				index = 0;
				while (index < parent.Children.Count && (_plainNodes.Contains(parent.Children[index])
					|| String.Compare(parent.Children[index].Label, node.Label, StringComparison.CurrentCultureIgnoreCase) <= 0))
					index++;
			}
			parent.Children.Insert(index, node);
		}

		/// <summary>The nodes from the root down to the node of the path, or null when it is not in the tree.</summary>
		public List<T> FindNode(string path)
		{
			List<T> nodes = new List<T> { RootNode };
			if (String.IsNullOrEmpty(path))
				return null;
			string[] parts = path.Split(new[] { TreeNode.PathSeparator }, StringSplitOptions.None);
			for (int i = 0; i < parts.Length; i++)
			{
				string nodePath = String.Join(TreeNode.PathSeparator, parts, 0, i + 1);
				T child = null;
				foreach (Tag candidate in nodes[nodes.Count - 1].Children)
				{
					if (candidate.Label == nodePath)
					{
						child = (T)candidate;
						break;
					}
				}
				if (child == null)
					return null;
				nodes.Add(child);
			}
			return nodes;
		}

		Tag Parent(string path)
		{
			int separator = (path ?? string.Empty).LastIndexOf(TreeNode.PathSeparator, StringComparison.Ordinal);
			List<T> parentNodes = separator > 0 ? FindNode(path.Substring(0, separator)) : null;
			return parentNodes != null ? parentNodes[parentNodes.Count - 1] : RootNode;
		}
	}

	/// <summary>
	/// Edits the tags of one system tag class (e.g. project bins): the tags, the ones selected as filter, and the add
	/// command that the new-tag dialog runs.
	/// </summary>
	public class TagEditorModel : CommandEnabledModel
	{
		public TagEditorModel(SystemTagsClass systemTagClassId)
		{
			SystemTagClassId = systemTagClassId;
			AddTagCommand = new ModelCommand(AddTagExec);
		}

		public event EventHandler<string> AddTagExecuted;

		public SystemTagsClass SystemTagClassId { get; private set; }

		public ObservableCollection<Tag> Tags { get; } = new ObservableCollection<Tag>();

		public SelectionModel<Tag> FilterSelectionModel { get; } = new SelectionModel<Tag>();

		public Dispatcher UiDispatcher { get; set; }

		public ICommand AddTagCommand { get; private set; }

		public virtual void Activate()
		{
		}

		public virtual void Deactivate()
		{
		}

		public virtual bool IsLibraryFilteringByTagsEnabled()
		{
			return false;
		}

		protected Tag CreateTag()
		{
			return new Tag();
		}

		/// <summary>Adds a tag of the label (a string).</summary>
		protected virtual void AddTagExec(object tag)
		{
			string label = tag as string;
			if (String.IsNullOrEmpty(label))
				return;
			Tag newTag = CreateTag();
			newTag.Label = label;
			UpdateTagsOverride(new List<Tag> { newTag }, new List<Tag>());
			SendAddTagExecuted(label);
		}

		/// <summary>Takes the removed tags out of Tags and puts the added ones (by label, once) in.</summary>
		protected virtual void UpdateTagsOverride(List<Tag> addedTags, List<Tag> removedTags)
		{
			foreach (Tag removed in removedTags)
			{
				for (int i = Tags.Count - 1; i >= 0; i--)
				{
					if (Tags[i].Label == removed.Label)
						Tags.RemoveAt(i);
				}
			}
			foreach (Tag added in addedTags)
			{
				bool known = false;
				foreach (Tag tag in Tags)
					known |= tag.Label == added.Label;
				if (!known)
					Tags.Add(added);
			}
		}

		protected void SendAddTagExecuted(string label)
		{
			EventHandler<string> handler = AddTagExecuted;
			if (handler != null)
				handler(this, label);
		}
	}

	public class ProjectBinTagEditorModel : TagEditorModel
	{
		public ProjectBinTagEditorModel()
			: base(SystemTagsClass.ProjectBin)
		{
		}
	}

	public static class LibraryProjectBinsConnector
	{
		/// <summary>Asks for the name of a new project bin at the screen point and adds it with the model's add command.</summary>
		public static void CreateNewProjectBinDialog(string title, TagEditorModel model, Point position, Window owner)
		{
			TextBox name = new TextBox { MinWidth = 200, Margin = new Thickness(8) };
			Button ok = new Button { Content = "OK", IsDefault = true, Margin = new Thickness(8) };
			StackPanel panel = new StackPanel();
			panel.Children.Add(name);
			panel.Children.Add(ok);
			Window dialog = new Window
			{
				Title = title,
				Content = panel,
				Owner = owner,
				Left = position.X,
				Top = position.Y,
				WindowStartupLocation = WindowStartupLocation.Manual,
				SizeToContent = SizeToContent.WidthAndHeight,
				ShowInTaskbar = false
			};
			ok.Click += (sender, e) => dialog.DialogResult = true;
			if (dialog.ShowDialog() == true)
				model.AddTagCommand.Execute(name.Text);
		}
	}
}
