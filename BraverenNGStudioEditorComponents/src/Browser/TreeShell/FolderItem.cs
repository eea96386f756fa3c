/*
 * A base node for a lazily loaded folder tree bound to WPF. Subclasses supply LoadFolderItems,
 * LoadImportRecords and ForceLoadFolderItems, and the base calls the first two from the Children
 * and MediaItems getters and from the IsExpanded setter. Selection and check requests go to the
 * shared ITreeShellProvider, which holds the displayed folder and the import check state. Check
 * state has three values (checked, unchecked, mixed as null). SetIsChecked pushes a value down to
 * the children, and VerifyCheckState works out a combined state for each ancestor in turn.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell
{
	/// <summary>
	/// Subfolders are loaded when parents are expanded
	/// </summary>
	public abstract class FolderItem : INotifyPropertyChanged
	{
		#region Public Constructors

		public FolderItem() { }

		/// <summary>
		/// The name fills both Name and DisplayName. SetFolderIcon runs last because it reads
		/// FolderType.
		/// </summary>
		public FolderItem(string name, string fullName, FolderItem parent, FolderType folderType, ITreeShellProvider shellProvider)
		{
			Parent = parent;
			Name = name;
			DisplayName = name;
			Identifier = fullName;
			FolderType = folderType;
			ShellProvider = shellProvider;
			IsMediaItemsLoaded = false;

			SetFolderIcon();
		}

		#endregion Public Constructors

		#region Public Properties

		public ITreeShellProvider ShellProvider { get; protected set; }
		public Geometry FolderIcon
		{
			get
			{
				return _folderIcon;
			}
			set
			{
				_folderIcon = value;
				OnPropertyChanged("FoldeeIcon");
			}
		}
		public FolderItem FirstLevel { get; protected set; }
		protected bool _isExpanded;
		protected bool _isInEditMode;
		protected bool _isSelected;
		protected string _displayName;
		protected Geometry _folderIcon;
		/// <summary>
		/// Tool Tip
		/// </summary>
		public string ToolTip { get; protected set; }
		/// <summary>
		/// Name
		/// </summary>
		public string Name { get; protected set; }
		/// <summary>
		/// Item identifier, full path-name
		/// </summary>
		public string Identifier { get; set; }
		/// <summary>
		/// True if loaded
		/// </summary>
		public bool IsSubfoldersLoaded { get; protected set; }
		/// <summary>
		/// True if loaded
		/// </summary>
		public bool IsMediaItemsLoaded { get; set; }
		/// <summary>
		/// Folder type
		/// </summary>
		public FolderType FolderType { get; protected set; }
		/// <summary>
		/// Parent folder
		/// </summary>
		public FolderItem Parent { get; protected set; }
		/// <summary>
		/// True if has subfolders (to visualize Expander button)
		/// </summary>
		public bool HasChildren { get; protected set; }
		/// <summary>
		/// Display name
		/// </summary>
		public string DisplayName
		{
			get
			{
				return _displayName;
			}
			set
			{
				_displayName = value;
				OnPropertyChanged("DisplayName");
			}
		}

		/// <summary>
		/// Hidden by default. The IsChecked setter ignores input unless this is Visible.
		/// </summary>
		protected Visibility _checkBoxVisible = Visibility.Collapsed;
		public Visibility CheckBoxVisible
		{
			get
			{
				return _checkBoxVisible;
			}
			set
			{
				_checkBoxVisible = value;
				OnPropertyChanged("CheckBoxVisible");
			}
		}
		/// <summary>
		/// Visual state of IsExpanded
		/// </summary>
		public bool IsExpanded
		{
			get
			{
				return _isExpanded;
			}
			set
			{
				// When subfolders are not loaded yet, they load on the UI dispatcher before the
				// value is stored. If that load finds no children, the setter returns early:
				// _isExpanded keeps its old value and no notification is raised.
				if (IsSubfoldersLoaded == false)
				{
					// use dispatcher to return value of expander property after expanding
					System.Windows.Application.Current.Dispatcher.Invoke(LoadFoldersForDummy);

					if (HasChildren == false)
					{
						return;
					}
				}

				_isExpanded = value;
				OnPropertyChanged("IsExpanded");
			}
		}

		public bool IsInEditMode
		{
			get
			{
				return _isInEditMode;
			}
			set
			{
				_isInEditMode = value;
				OnPropertyChanged("IsInEditMode");
			}
		}

		/// <summary>
		/// Visual state of check box
		/// </summary>
		protected Boolean? _isChecked = false;
		/// <summary>
		/// Visual state of IsSelected
		/// </summary>
		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				_isSelected = value;
				// Only selecting changes the provider's displayed folder. Deselecting leaves it as
				// it is.
				if (value)
				{
					ShellProvider.DisplayedFolder = this;
				}
				OnPropertyChanged("IsSelected");
			}
			
		}
		/// <summary>
		/// Subfolders
		/// </summary>
		protected ObservableCollection<FolderItem> _children = new ObservableCollection<FolderItem>();
		public IList<FolderItem> Children
		{
			get
			{
				// 'drive', 'folder', 'specialFolder' items can have subfolders, call LoadFolderItems() 
				if (FolderType == FolderType.drive || FolderType == FolderType.folder || FolderType == FolderType.specialFolder)
				{
					if (IsSubfoldersLoaded == false)
					{
						LoadFolderItems();
					}
				}

				return _children;
			}
		}

		protected List<ImportRecord> _importRecords = new List<ImportRecord>();
		public List<ImportRecord> MediaItems
		{
			get
			{
				if (IsMediaItemsLoaded == false)
				{
					// The flag is set before loading, so reading MediaItems from inside
					// LoadImportRecords returns the list instead of recursing. A load that throws
					// is not retried.
					IsMediaItemsLoaded = true;
					LoadImportRecords();                  
				}

				return _importRecords;
			}
		}
		protected List<ImportRecord> _listCheckedFiles = new List<ImportRecord>();
		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Any exception from FindResource is swallowed, such as a missing key or no current
		/// Application, which leaves FolderIcon unset. A FolderType not handled in the switch also
		/// leaves it unchanged.
		/// </summary>
		private void SetFolderIcon()
		{
			try
			{                
				switch (FolderType)
				{
					case FolderType.root:
						this.FolderIcon = (Geometry)System.Windows.Application.Current.FindResource("SkinMyComputerIconGeometry");
						break;
					case FolderType.drive:
						this.FolderIcon = (Geometry)System.Windows.Application.Current.FindResource("SkinDriveIconGeometry");
						break;
					case FolderType.specialFolder:
					case FolderType.folder:
						this.FolderIcon = (Geometry)System.Windows.Application.Current.FindResource("SkinProjectGeometry");
						break;
					case FolderType.dummy:
						this.FolderIcon = null;
						break;
				}
			}
			catch
			{ }
		}
		/// <summary>
		/// Realization creates subfolder for specired type
		/// </summary>
		public virtual FolderItem CreateSubfolderItem()
		{
			// The base returns null. Subclasses override this to build a subfolder of their own
			// type.
			return null;
		}

		/// <summary>
		/// The IsExpanded setter runs this through the dispatcher, so an override changes how
		/// expansion loads subfolders.
		/// </summary>
		public virtual void LoadFoldersForDummy()
		{
			LoadFolderItems();
		}

		protected abstract void LoadFolderItems();

		protected abstract void LoadImportRecords();

		public abstract void ForceLoadFolderItems();
		#endregion Public Methods


		#region Interface Implementations

		#region IsChecked
		/// <summary>
		/// The next value of the item. Use for change check state
		/// </summary>
		public Boolean? IsChecked
		{
			get
			{
				return _isChecked;
			}
			set
			{
				// can not import with CheckBoxVisible ==Visiblility.Collapsed 
				if (CheckBoxVisible != Visibility.Visible) return;

				// A single dummy child is a placeholder, so the real subfolders are loaded before
				// the provider sees this folder.
				if (Children.Count == 1 && Children[0].FolderType == FolderType.dummy) LoadFolderItems();

				ShellProvider.SetCheckedItemsForImport(this, value);
				ShellProvider.LastCheckedFolder = this;
			}
		}

		/// <summary>
		/// Skips the root, a missing provider, and any time the provider has StopCreateCheckedList
		/// set.
		/// </summary>
		internal void SetIsChecked(Boolean? value, Boolean updateChildren, Boolean updateParent)
		{
			if (FolderType == FolderType.root) return;
			if (ShellProvider == null) return;

			if (ShellProvider.StopCreateCheckedList) return;

			// An unchanged value stops propagation, which ends the recursion up and down the tree.
			// With both flags false, the value is still assigned and announced.
			if (value == _isChecked && (updateChildren || updateParent)) return;
			_isChecked = value;

			// A null (mixed) state is not pushed down, so children keep their own states. Each
			// child passes updateParent false, so the parent is checked once here, not once per
			// child.
			if (updateChildren && _isChecked.HasValue)
			{
				foreach (FolderItem item in Children) item.SetIsChecked(value, true, false);
			}

			if (updateParent) if (Parent != null) VerifyCheckState(Parent);

			OnPropertyChanged("IsChecked");
		}

		/// <summary>
		/// Combines the children's states. For example, children [true, true, false] give true at
		/// i=0, then null at i=2. A folder with no children keeps its own state. The provider can
		/// then turn true or false into null. The result is applied with updateParent true, so the
		/// walk goes on upward until a value is unchanged or the root is reached.
		/// </summary>
		private void VerifyCheckState(FolderItem folder)
		{
			Boolean? state = null;

			if (folder.Children.Count > 0)
			{
				for (int i = 0; i < folder.Children.Count; i++)
				{
					Boolean? current = folder.Children[i].IsChecked;
					if (i == 0) state = current;
					else if (state != current)
					{
						state = null;
						break;
					}
				}
			}
			else
			{
				state = folder.IsChecked;
			}

			if (ShellProvider != null)
			{
				Boolean? allchildfolders_IsChecked;
				Boolean dircontainsfiles;

				ShellProvider.GetDirCheckedStatus(folder, out allchildfolders_IsChecked, out dircontainsfiles);

				if (state == true)
				{
					// Checked survives only if the provider reports all child folders checked or
					// reports that the folder holds files.
					if (allchildfolders_IsChecked == true || dircontainsfiles) state = true;
					else state = null;
				}
				if (state == false)
				{
					if (allchildfolders_IsChecked == false || dircontainsfiles) state = false;
					else state = null;
				}
			}

			folder.SetIsChecked(state, false, true);
		}
		/// <summary>
		/// Sets check
		/// If subfolders are equaly (IsChecked, IsUnChecked) then current foldet has the same state
		/// </summary>
		/// <param name="check"></param>
		public void SetSpecialCheckItem(Boolean? check)
		{
			// Unlike SetIsChecked, this skips the root and equality guards and does not propagate
			// up or down.
			if (ShellProvider.IsEnabledSetSpecialCheckItem == false) return;

			if (Children.Count == 0)
			{
				_isChecked = check;
			}
			else
			{
				Boolean emptyBox_Checked = true;
				Boolean emptyBox_UnChecked = true;

				foreach (FolderItem item in Children)
				{
					if (emptyBox_Checked && item.IsChecked != true) emptyBox_Checked = false;
					if (emptyBox_UnChecked && item.IsChecked != false) emptyBox_UnChecked = false;

					if (!emptyBox_Checked && !emptyBox_UnChecked) break;
				}

				// Example: children [true, false] with check true give null. All children true
				// with check true give true.
				if (check == true && emptyBox_Checked) _isChecked = true;
				else if (check == false && emptyBox_UnChecked) _isChecked = false;
				else _isChecked = null;
			}

			OnPropertyChanged("IsChecked");
		}
		#endregion IsChecked

		#endregion Interface Implementations

		#region Internal Methods

		internal FolderItem GetFolderItem(string identifier)
		{
			// Slashes become backslashes, trailing backslashes are dropped and case is ignored, so
			// "C:/Data/" matches "c:\data". Only this folder and its direct children are searched.
			// Reading Children may trigger loading.
			identifier = identifier.Replace('/', '\\').TrimEnd('\\').ToLower();

			if (Identifier.Replace('/', '\\').TrimEnd('\\').ToLower() == identifier) return this;

			foreach (FolderItem childFolder in Children)
			{
				if (childFolder.Identifier.Replace('/', '\\').TrimEnd('\\').ToLower() == identifier) return childFolder;
			}

			return null;
		}

		#endregion Internal Methods

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Public, so subclasses and the provider can raise notifications for any property name.
		/// </summary>
		public void OnPropertyChanged(string prop)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
			}
		}

		#endregion INotifyPropertyChanged Members

	}
}
