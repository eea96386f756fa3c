/*
 * Provides a WPF user control that owns its item list, a selected item and selected index kept in
 * step with each other, a set of disabled items and a toggled popup. Setting SelectedItem derives
 * SelectedIndex through IndexOf, and setting SelectedIndex looks the item up again, each raising
 * its own change event. Disabled state lives in a separate collection and is pushed onto the
 * ListBox item containers, which can only happen after the item panel's Loaded handler has stored
 * the ListBox. The reset button acts on the popup content only when it implements IResetSettings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.Controls
{
	/// <summary>
	/// Interaction logic for BraverenItemControl.xaml
	/// </summary>
	public partial class BraverenItemControl : UserControl
	{
		/// <summary>
		/// Defaults to true and binds two-way with a PropertyChanged trigger, so a bound source is
		/// updated on every change rather than on focus loss.
		/// </summary>
		public static DependencyProperty IsUseStackPanelProperty = DependencyProperty.Register("IsUseStackPanel", typeof(bool), typeof(BraverenItemControl), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault) { DefaultUpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged });
		public static DependencyProperty ShowPopupProperty = DependencyProperty.Register("ShowPopup", typeof(bool), typeof(BraverenItemControl), new FrameworkPropertyMetadata(false));
		public static DependencyProperty PopupContentProperty = DependencyProperty.Register("PopupContent", typeof(object), typeof(BraverenItemControl), new FrameworkPropertyMetadata(null));
		/// <summary>
		/// The field name differs from the registered name "SelectedItem"; the callback keeps
		/// SelectedIndex in step.
		/// </summary>
		public static DependencyProperty SeletectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(BraverenItemControl), new FrameworkPropertyMetadata(null, OnSelectedItemPropertyChanged));
		/// <summary>
		/// The default of -1 means nothing is selected.
		/// </summary>
		public static DependencyProperty SeletectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(BraverenItemControl), new FrameworkPropertyMetadata(-1, OnSelectedIndexPropertyChanged));
		public static DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(BraverenItemControl), new FrameworkPropertyMetadata(null));
		public static DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(BraverenItemControl), new FrameworkPropertyMetadata(null));
		public static readonly DependencyProperty PopupButtonToolTipCaptionProperty = DependencyProperty.Register("PopupButtonToolTipCaption", typeof(object), typeof(BraverenItemControl), new FrameworkPropertyMetadata(null));
		public static readonly DependencyProperty PopupButtonToolTipContentProperty = DependencyProperty.Register("PopupButtonToolTipContent", typeof(object), typeof(BraverenItemControl), new FrameworkPropertyMetadata(null));
		public static readonly DependencyProperty ItemToToolTipConverterProperty = DependencyProperty.Register("ItemToToolTipConverter", typeof(IValueConverter), typeof(BraverenItemControl), new FrameworkPropertyMetadata(null));

		/// <summary>
		/// Only the collection reference is exposed, so callers change the collection's contents;
		/// selection and disabled state are both looked up in it.
		/// </summary>
		private ObservableCollection<object> _items;
		public ObservableCollection<object> Items { get { return this._items; } }

		public bool IsUseStackPanel { get { return (bool)GetValue(IsUseStackPanelProperty); } set { SetValue(IsUseStackPanelProperty, value); } }

		/// <summary>
		/// Adding an item that is already present stores it twice, and Remove takes out one
		/// occurrence, so the item stays disabled until every copy is removed.
		/// </summary>
		private ObservableCollection<object> _disabledItems;
		public ObservableCollection<object> DisabledItems { get { return _disabledItems; } }


		public bool ShowPopup
		{
			get
			{
				return (bool)GetValue(ShowPopupProperty);
			}
			set
			{
				SetValue(ShowPopupProperty, value);
			}
		}

		public object PopupContent
		{
			get
			{
				return GetValue(PopupContentProperty);
			}
			set
			{
				SetValue(PopupContentProperty, value);
			}
		}

		public object SelectedItem
		{
			get
			{
				return GetValue(SeletectedItemProperty);
			}
			set
			{
				SetValue(SeletectedItemProperty, value);
			}
		}

		public event EventHandler SelectedItemChanged;

		public int SelectedIndex
		{
			get
			{
				return (int)GetValue(SeletectedIndexProperty);
			}
			set
			{
				SetValue(SeletectedIndexProperty, value);
			}
		}

		public event EventHandler SelectedIndexChanged;

		[Localizability(LocalizationCategory.Text, Modifiability = Modifiability.Modifiable, Readability = Readability.Readable)]
		public object Content
		{
			get
			{
				return GetValue(ContentProperty);
			}
			set
			{
				SetValue(ContentProperty, value);
			}
		}


		[Localizability(LocalizationCategory.Text, Modifiability = Modifiability.Modifiable, Readability = Readability.Readable)]
		public object Title
		{
			get
			{
				return GetValue(TitleProperty);
			}
			set
			{
				SetValue(TitleProperty, value);
			}
		}


		[Localizability(LocalizationCategory.ToolTip)]
		public object PopupButtonToolTipCaption
		{
			get { return (object)GetValue(PopupButtonToolTipCaptionProperty); }
			set { SetValue(PopupButtonToolTipCaptionProperty, value); }
		}


		[Localizability(LocalizationCategory.ToolTip)]
		public object PopupButtonToolTipContent
		{
			get { return (object)GetValue(PopupButtonToolTipContentProperty); }
			set { SetValue(PopupButtonToolTipContentProperty, value); }
		}

		public IValueConverter ItemToToolTipConverter
		{
			get { return (IValueConverter)GetValue(ItemToToolTipConverterProperty); }
			set { SetValue(ItemToToolTipConverterProperty, value); }
		}




		public BraverenItemControl()
		{
			this._items = new ObservableCollection<object>();
			_disabledItems = new ObservableCollection<object>();
			InitializeComponent();
		}



		private void PopupBtn_Click(object sender, RoutedEventArgs e)
		{
			// Flips the current state, so the same button both opens and closes the popup.
			ShowPopup = !ShowPopup;
		}

		private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{

		}

		/// <summary>
		/// For example, if the item sits at position 2, SelectedIndex becomes 2 and the index
		/// callback sets SelectedItem to the same item, which raises no further change.
		/// SelectedIndexChanged therefore fires before SelectedItemChanged. An item not in Items
		/// yields -1.
		/// </summary>
		private static void OnSelectedItemPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			BraverenItemControl ctrl = sender as BraverenItemControl;
			if (ctrl != null)
			{
				if (ctrl.SelectedItem != null)
				{
					ctrl.SelectedIndex = ctrl._items.IndexOf(ctrl.SelectedItem);
				}
				else
				{
					ctrl.SelectedIndex = -1;
				}

				if (ctrl.SelectedItemChanged != null)
				{
					ctrl.SelectedItemChanged(ctrl, EventArgs.Empty);
				}
			}
		}

		private static void OnSelectedIndexPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			BraverenItemControl ctrl = sender as BraverenItemControl;
			if (ctrl != null)
			{
				int iIndex = (int)e.NewValue;
				// In range: the item is taken from that position. Otherwise the index is snapped
				// back to the current item's position; with 3 items, item 1 selected and index 5
				// set, the index returns to 1. This nested set raises SelectedIndexChanged as
				// well, so the event fires twice.
				if (iIndex >= 0 && iIndex < ctrl._items.Count)
				{
					ctrl.SelectedItem = ctrl._items[iIndex];
				}
				else
				{
					ctrl.SelectedIndex = ctrl._items.IndexOf(ctrl.SelectedItem);
				}

				if (ctrl.SelectedIndexChanged != null)
				{
					ctrl.SelectedIndexChanged(ctrl, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Changes one item and leaves the others as they are, unlike ChangeItemsState, which
		/// rebuilds the whole set.
		/// </summary>
		public void ChangeItemState(object item, bool enable)
		{
			if (enable)
				_disabledItems.Remove(item);
			else
				_disabledItems.Add(item);
			UpdateDisabledItems();
		}

		/// <summary>
		/// Passing the whole list enables every item when true and disables every item when false.
		/// </summary>
		public void ChangeItemsState(bool enable)
		{
			ChangeItemsState(Items, enable);
		}

		/// <summary>
		/// Rebuilds the disabled set from scratch over Items. With enable false, exactly the listed
		/// items are disabled; with enable true, exactly the unlisted ones are. Entries not in
		/// Items are ignored, and earlier per-item states are dropped.
		/// </summary>
		public void ChangeItemsState(ObservableCollection<object> updateItems, bool enable)
		{
			_disabledItems.Clear();
			foreach (var item in _items)
			{
				if (updateItems.Contains(item) && !enable)
				{
					_disabledItems.Add(item);
				}
				if (!updateItems.Contains(item) & enable)
				{
					_disabledItems.Add(item);
				}
			}

			UpdateDisabledItems();
		}


		/// <summary>
		/// Does nothing until OnItemPanelLoaded has stored the ListBox. Items with no generated
		/// container are skipped and keep their earlier state.
		/// </summary>
		private void UpdateDisabledItems()
		{
			if (_listBox != null && _listBox.ItemContainerGenerator != null)
			{
				foreach (var item in _items)
				{
					ListBoxItem container = _listBox.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
					if (container != null)
						container.IsEnabled = !_disabledItems.Contains(item);
				}
			}
		}

		/// <summary>
		/// Set when the item panel loads; null until then.
		/// </summary>
		private ListBox _listBox;

		private void OnItemPanelLoaded(object sender, RoutedEventArgs e)
		{
			_listBox = sender as ListBox;
			UpdateDisabledItems();
		}

		/// <summary>
		/// Does nothing if the popup content does not implement IResetSettings.
		/// </summary>
		private void OnResetSettingsBtnClick(object sender, RoutedEventArgs e)
		{
			IResetSettings resetctrl = PopupContent as IResetSettings;
			if (resetctrl != null)
			{
				resetctrl.ResetSettings();
			}
		}
	}
}
