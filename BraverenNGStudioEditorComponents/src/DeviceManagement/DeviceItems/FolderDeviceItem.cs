/*
 * Builds a tree of device items in which folders hold a list of children and nested folders point
 * back to their parent. GetFileDeviceItems flattens a folder's file items, optionally across all
 * subfolders.
 */
using System.Collections.Generic;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.DeviceItems
{
	/// <summary>
	/// Folder device item.
	/// </summary>
	public abstract class FolderDeviceItem : DeviceItem
	{
		#region Constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		public FolderDeviceItem() { }

		/// <summary>
		/// Constructor.
		/// </summary>
		public FolderDeviceItem(string identifier, string name)
			: base(identifier, name)
		{
			// Only this constructor creates the child list.
			this._children = new List<DeviceItem>();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Parent item.
		/// </summary>
		public DeviceItem Parent
		{
			get { return this._parent; }
		}

		/// <summary>
		/// Children items.
		/// </summary>
		public IEnumerable<DeviceItem> Children
		{
			get { return this._children; }
		}

		#endregion

		#region Function members

		public void AddChildren(DeviceItem item)
		{
			// Only folder children get a parent link, because the parent field is declared on
			// folders.
			if (item is FolderDeviceItem)
			{
				((FolderDeviceItem)item)._parent = this;
			}
			this._children.Add(item);
		}

		public static IEnumerable<FileDeviceItem> GetFileDeviceItems(FolderDeviceItem folderItem, bool recursive)
		{
			List<FileDeviceItem> fileItems = new List<FileDeviceItem>();
			foreach (DeviceItem item in folderItem.Children)
			{
				if (item is FileDeviceItem)
				{
					fileItems.Add((FileDeviceItem)item);
				}
				else if (recursive)
				{
					// Any child that is not a file item is cast to a folder, so non-file children
					// must be folders. When recursive is false they are skipped.
					fileItems.AddRange(GetFileDeviceItems((FolderDeviceItem)item, recursive));
				}
			}
			return fileItems.ToArray();
		}
		#endregion

		#region Variables

		protected FolderDeviceItem _parent;
		protected List<DeviceItem> _children;

		#endregion
	}
}
