// Stand-in for the host's WPF toolkit controls (Braveren.AppFramework.WPF, assembly AfWPFTools): each is the plainest
// subclass of the WPF control it acts as.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Braveren.AppFramework.WPF
{
	/// <summary>A button with numbered states (0 = normal), each with its look from the style.</summary>
	public class StateButton : ToggleButton
	{
		public static class StateType
		{
			public const int Normal = 0;
			public const int Toggled = 1;
		}

		public static readonly DependencyProperty StateProperty =
			DependencyProperty.Register("State", typeof(int), typeof(StateButton), new FrameworkPropertyMetadata(StateType.Normal));
		public static readonly DependencyProperty StateDefaultIconProperty =
			DependencyProperty.Register("StateDefaultIcon", typeof(Geometry), typeof(StateButton));

		public int State
		{
			get { return (int)GetValue(StateProperty); }
			set { SetValue(StateProperty, value); }
		}

		public Geometry StateDefaultIcon
		{
			get { return (Geometry)GetValue(StateDefaultIconProperty); }
			set { SetValue(StateDefaultIconProperty, value); }
		}
	}

	public class SoftScrollViewer : ScrollViewer
	{
		/// <summary>Scrolls at once (the host's viewer otherwise scrolls smoothly).</summary>
		public void ScrollToVerticalOffsetHard(double offset)
		{
			ScrollToVerticalOffset(offset);
		}
	}

	public class BraverenInfoTextBox : TextBox
	{
	}

	/// <summary>A shuttle knob: a slider from full reverse (-1) to full forward (1) whose value is the play speed; it
	/// springs back to 0 when released.</summary>
	public class JogShuttle : Slider
	{
		public JogShuttle()
		{
			Minimum = -1;
			Maximum = 1;
		}

		public double AccelerationStrength { get; set; }

		public double JogRange { get; set; }

		public System.Windows.Media.DoubleCollection PlaySpeedTicks { get; set; }

		public double PlaySpeedTickRange { get; set; }

		public double PlaySpeed { get { return Value; } }

		public bool IsValueNearPlayTicks
		{
			get { return PlaySpeedTicks != null && System.Linq.Enumerable.Any(PlaySpeedTicks, t => System.Math.Abs(Value - t) <= PlaySpeedTickRange); }
		}

		protected override void OnPreviewMouseUp(System.Windows.Input.MouseButtonEventArgs e)
		{
			base.OnPreviewMouseUp(e);
			Value = 0;
		}
	}

	public class SelectionListBox : ListBox
	{
	}

	public class AutoCompleteEditBox : TextBox
	{
	}

	public class InspectorItemComboSlider : Slider
	{
	}

	/// <summary>The levels of the channels, 0 to 1.</summary>
	public class AudioMeterLevels
	{
		public AudioMeterLevels(double[] levels)
		{
			Levels = levels;
		}

		public double[] Levels { get; private set; }
	}

	public class AudioMeter : Control
	{
		public static readonly DependencyProperty LevelsProperty =
			DependencyProperty.Register("Levels", typeof(AudioMeterLevels), typeof(AudioMeter));

		public AudioMeterLevels Levels
		{
			get { return (AudioMeterLevels)GetValue(LevelsProperty); }
			set { SetValue(LevelsProperty, value); }
		}
	}

	public class SelectionAdornerBase : Adorner
	{
		/// <summary>Raised (bubbling) while the lasso rectangle changes.</summary>
		public static readonly RoutedEvent LassoRectChangedEvent =
			EventManager.RegisterRoutedEvent("LassoRectChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SelectionAdornerBase));

		protected SelectionAdornerBase(UIElement adornedElement)
			: base(adornedElement)
		{
		}
	}

	/// <summary>
	/// Selects the items that a click on the adorned element hits: the item of the TVisual under the mouse becomes the
	/// selection (Ctrl adds or removes it) and the current and active item. (The host's lasso and key navigation are not
	/// stood in for.)
	/// </summary>
	public class SelectionAdorner<TVisual, TItem> : SelectionAdornerBase where TVisual : class
	{
		readonly ISelectionInfo<TVisual, TItem> _info;
		readonly SelectionModel<TItem> _model;
		AdornerLayer _layer;

		public SelectionAdorner(UIElement adornedElement, ISelectionInfo<TVisual, TItem> info, SelectionModel<TItem> model)
			: base(adornedElement)
		{
			_info = info;
			_model = model;
			IsHitTestVisible = false;
			_layer = AdornerLayer.GetAdornerLayer(adornedElement);
			if (_layer != null)
				_layer.Add(this);
			adornedElement.PreviewMouseLeftButtonDown += OnPreviewMouseDown;
			adornedElement.MouseLeftButtonDown += OnMouseDown;
		}

		public bool CanClearSingleSelection { get; set; } = true;
		public bool IsLassoEnabled { get; set; } = true;
		public bool IsNavigationEnabled { get; set; } = true;
		public SelectionAdornerSelectionMode ManualSelectionMode { get; set; }
		public bool SelectOnPreviewMouseDown { get; set; }
		public Brush LassoBorderBrush { get; set; }
		public double LassoBorderThickness { get; set; }
		public Brush LassoFillBrush { get; set; }

		/// <summary>The point the lasso is drawn to, in this adorner's coordinates.</summary>
		public Point LassoActivePoint { get; private set; }

		public void Detach()
		{
			AdornedElement.PreviewMouseLeftButtonDown -= OnPreviewMouseDown;
			AdornedElement.MouseLeftButtonDown -= OnMouseDown;
			if (_layer != null)
				_layer.Remove(this);
			_layer = null;
		}

		void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (SelectOnPreviewMouseDown)
				Select(e);
		}

		void OnMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (!SelectOnPreviewMouseDown)
				Select(e);
		}

		void Select(MouseButtonEventArgs e)
		{
			LassoActivePoint = e.GetPosition(this);
			TVisual visual = e.OriginalSource as TVisual ?? VisualTree.FindAssignableParent<TVisual>(e.OriginalSource as DependencyObject);
			IEnumerable<TItem> hit = visual == null ? null : _info.GetSelectableItems(visual, null, null);
			TItem[] items = hit == null ? new TItem[0] : hit.ToArray();
			bool toggle = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
			if (items.Length == 0)
			{
				if (!toggle && CanClearSingleSelection)
					_model.ClearSelectedItems();
				return;
			}
			if (!toggle)
				_model.ClearSelectedItems();
			foreach (TItem item in items)
			{
				if (toggle && _model.IsSelected(item))
					_model.SelectedItems.Remove(item);
				else
					_model.AddItem(item);
			}
			_model.CurrentItem = items[0];
			_model.SetActiveItem(items[0], ActivationChangeInfo.ChangedByInteraction);
		}
	}
}
