// Stand-in for the host toolkit's tile panel (Braveren.AppFramework.WPF, assembly AfWPFTools): lays its Items out as
// equal tiles in rows, each shown by a ContentPresenter (so an implicit DataTemplate for the item's type draws it).
// All items are realized; there is no virtualization.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
	public class VirtualizingTilePanel : VirtualizingPanel
	{
		readonly ObservableCollection<object> _items = new ObservableCollection<object>();
		bool _containersValid;

		public VirtualizingTilePanel()
		{
			_items.CollectionChanged += (sender, e) => ScheduleRefreshVisual();
			IsVisibleChanged += OnIsVisibleChanged;
		}

		public ObservableCollection<object> Items
		{
			get { return _items; }
		}

		/// <summary>The size of one tile: the largest size its items ask for.</summary>
		public Size ChildSize { get; private set; }

		protected virtual void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
		}

		public void ScheduleRefreshVisual()
		{
			_containersValid = false;
			InvalidateMeasure();
		}

		public void PurgeContainers(bool all)
		{
			InternalChildren.Clear();
			_containersValid = false;
		}

		public int GetItemIndex(object item)
		{
			return _items.IndexOf(item);
		}

		public int GetPaddedIndex(int itemIndex)
		{
			return itemIndex;
		}

		public int GetPaddedItemsCount()
		{
			return _items.Count;
		}

		public object GetItemForPaddedItemIndex(int paddedIndex)
		{
			return _items[paddedIndex];
		}

		public int CalculateChildrenPerRow(double width)
		{
			return ChildSize.Width > 0 && !double.IsInfinity(width) ? Math.Max(1, (int)Math.Floor(width / ChildSize.Width)) : Math.Max(1, _items.Count);
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			if (!_containersValid)
			{
				InternalChildren.Clear();
				foreach (object item in _items)
					InternalChildren.Add(new ContentPresenter { Content = item });
				_containersValid = true;
			}

			double width = 0, height = 0;
			foreach (UIElement child in InternalChildren)
			{
				child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
				width = Math.Max(width, child.DesiredSize.Width);
				height = Math.Max(height, child.DesiredSize.Height);
			}
			ChildSize = new Size(width, height);

			int perRow = CalculateChildrenPerRow(availableSize.Width);
			int rows = (_items.Count + perRow - 1) / perRow;
			return new Size(double.IsInfinity(availableSize.Width) ? perRow * width : availableSize.Width, rows * height);
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			int perRow = CalculateChildrenPerRow(finalSize.Width);
			for (int i = 0; i < InternalChildren.Count; i++)
			{
				InternalChildren[i].Arrange(new Rect((i % perRow) * ChildSize.Width, (i / perRow) * ChildSize.Height, ChildSize.Width, ChildSize.Height));
			}
			return finalSize;
		}
	}
}
