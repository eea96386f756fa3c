// Stand-in for the host's model/view/command framework (Braveren.AppFramework.WPF, assembly AfWPFTools): models with
// nested models, views made by registered factories, commands, the command and string registries and small helpers.
// Models, commands and registries are plain classes (no WPF UI type), so they load under Mono.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Braveren.AppFramework;

namespace Braveren.AppFramework.WPF
{
	#region Model

	/// <summary>What a view is created with; nothing is passed through it here.</summary>
	public class MVCInfo
	{
	}

	public class ModelShuttingDownEventArgs : EventArgs
	{
	}

	public interface IModel : INotifyPropertyChanged
	{
		IModel ParentModel { get; }
		IEnumerable<IModel> NestedModels { get; }
		event EventHandler<ModelShuttingDownEventArgs> ShuttingDown;
		void Initialize(MVCInfo info);
		bool Shutdown();
		IModel FindRootModel();
		IModel FindModel(Type type, bool searchAllModels = false);
	}

	/// <summary>
	/// A model: raises PropertyChanged and owns nested models. Initialize and Shutdown pass down to the nested models;
	/// FindModel looks among the nested models (and, when asked, theirs) for one of the given type.
	/// </summary>
	public class Model : IModel
	{
		readonly List<IModel> _nestedModels = new List<IModel>();
		bool _initialized;

		public event PropertyChangedEventHandler PropertyChanged;
		public event EventHandler<ModelShuttingDownEventArgs> ShuttingDown;

		public IModel ParentModel { get; private set; }

		public IEnumerable<IModel> NestedModels
		{
			get { return _nestedModels.ToArray(); }
		}

		public virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>Adds a nested model (a null one is ignored); it is initialized with this model.</summary>
		public void AddNestedModel(IModel model)
		{
			if (model == null || _nestedModels.Contains(model))
				return;
			_nestedModels.Add(model);
			Model nested = model as Model;
			if (nested != null)
				nested.ParentModel = this;
		}

		public virtual void Initialize(MVCInfo info)
		{
			_initialized = true;
			foreach (IModel model in NestedModels)
			{
				Model nested = model as Model;
				if (nested == null || !nested._initialized)
					model.Initialize(info);
			}
		}

		/// <summary>Tells the listeners that the model goes, then shuts the nested models down, last added first.</summary>
		public virtual bool Shutdown()
		{
			EventHandler<ModelShuttingDownEventArgs> handler = ShuttingDown;
			if (handler != null)
				handler(this, new ModelShuttingDownEventArgs());
			bool result = true;
			for (int i = _nestedModels.Count - 1; i >= 0; i--)
				result &= _nestedModels[i].Shutdown();
			_initialized = false;
			return result;
		}

		public IModel FindRootModel()
		{
			IModel model = this;
			while (model.ParentModel != null)
				model = model.ParentModel;
			return model;
		}

		/// <summary>The first nested model of the type; searchAllModels looks through the nested models' own as well.</summary>
		public IModel FindModel(Type type, bool searchAllModels = false)
		{
			foreach (IModel model in _nestedModels)
				if (type.IsInstanceOfType(model))
					return model;
			if (searchAllModels)
			{
				foreach (IModel model in _nestedModels)
				{
					IModel found = model.FindModel(type, true);
					if (found != null)
						return found;
				}
			}
			return null;
		}
	}

	/// <summary>A model that runs host commands: CreateCommand makes the command published for the interface, CommandSequence runs it.</summary>
	public class CommandEnabledModel : Model
	{
		public virtual ICommandSequence CommandSequence { get; set; }

		public T CreateCommand<T>() where T : class
		{
			return ClassTypeImplementingInterface.CreateInstance<T>();
		}

		/// <summary>Runs the command through CommandSequence, asynchronously when asked; false without a command sequence.</summary>
		public bool ExecuteCommand(object command, bool executeAsync, bool lockContext)
		{
			ICommandSequence sequence = CommandSequence;
			if (command == null || sequence == null || (lockContext && !sequence.TryLockContext(command)))
				return false;
			if (executeAsync)
				sequence.ExecuteAsync(command, null, null);
			else
				sequence.Execute(command);
			return true;
		}
	}

	public enum ActivationChangeInfo
	{
		ChangedByCode,
		ChangedByInteraction
	}

	/// <summary>A collection that tells of the items added to it.</summary>
	public class NotifyBraverenCollection<T> : Collection<T>
	{
		public event EventHandler<NotifyBraverenCollectionChangedEventArgs> CollectionChanged;

		protected override void InsertItem(int index, T item)
		{
			base.InsertItem(index, item);
			OnCollectionChanged(new T[] { item });
		}

		protected override void SetItem(int index, T item)
		{
			base.SetItem(index, item);
			OnCollectionChanged(new T[] { item });
		}

		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);
			OnCollectionChanged(new T[0]);
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			OnCollectionChanged(new T[0]);
		}

		void OnCollectionChanged(IList newItems)
		{
			EventHandler<NotifyBraverenCollectionChangedEventArgs> handler = CollectionChanged;
			if (handler != null)
				handler(this, new NotifyBraverenCollectionChangedEventArgs(newItems));
		}
	}

	/// <summary>The items of a list that are selected, the current (focused) one and the active one.</summary>
	public class SelectionModel<T> : Model
	{
		readonly NotifyBraverenCollection<T> _selectedItems = new NotifyBraverenCollection<T>();
		T _currentItem;
		T _activeItem;

		public event EventHandler SelectionChanged;

		public SelectionModel()
		{
			_selectedItems.CollectionChanged += (sender, e) =>
			{
				OnPropertyChanged("SelectedItems");
				EventHandler handler = SelectionChanged;
				if (handler != null)
					handler(this, EventArgs.Empty);
			};
		}

		public NotifyBraverenCollection<T> SelectedItems
		{
			get { return _selectedItems; }
		}

		public T CurrentItem
		{
			get { return _currentItem; }
			set
			{
				_currentItem = value;
				OnPropertyChanged("CurrentItem");
			}
		}

		public T ActiveItem
		{
			get { return _activeItem; }
		}

		public ActivationChangeInfo LastActivationChangeInfo { get; private set; }

		public void SetActiveItem(T item, ActivationChangeInfo info)
		{
			_activeItem = item;
			LastActivationChangeInfo = info;
			OnPropertyChanged("ActiveItem");
		}

		public void AddItem(T item)
		{
			if (!_selectedItems.Contains(item))
				_selectedItems.Add(item);
		}

		/// <summary>Empties the selection; clearCurrent also forgets the current and the active item.</summary>
		public void ClearSelectedItems(bool clearCurrent = false)
		{
			_selectedItems.Clear();
			if (clearCurrent)
			{
				CurrentItem = default(T);
				SetActiveItem(default(T), LastActivationChangeInfo);
			}
		}

		public bool IsSelected(T item)
		{
			return _selectedItems.Contains(item);
		}
	}

	#endregion

	#region View

	public enum MvExpertLevel
	{
		Amateur,
		Pro,
		Expert,
		Tab
	}

	/// <summary>How well a factory can show a model: the view of the factory with the highest ranking is made.</summary>
	public enum MvRanking
	{
		NoMatch = 0,
		Idle = 10,
		Generic = 20,
		KindOf = 30,
		TypeMatch = 40,
		Element = 50,
		Right = 60,
		Better = 70,
		VeryGood = 80,
		BestMatch = 90,
		Exact = 100,
		Perfect = 110,
		Preferred = 120,
		Special = 130,
		Highest = 140
	}

	/// <summary>What kind of view is asked for: the expert level and a factory-specific config (a name or an object).</summary>
	public class MvViewHint
	{
		public readonly MvExpertLevel level;
		public readonly object config;

		public MvViewHint(MvExpertLevel level, object config)
		{
			this.level = level;
			this.config = config;
		}
	}

	public interface IView
	{
		IModel Model { get; set; }
		FrameworkElement UIElement { get; }
		string ViewName { get; }
		bool Configure(MvViewHint hint);
		void Initialize(MVCInfo info);
		void Shutdown();
	}

	public interface IViewFactory
	{
		IView Create(IModel model, MvViewHint hint);
		MvRanking GetRanking(IModel model, MvViewHint hint);
	}

	/// <summary>
	/// A view of a model. Initialize makes the views of the model's nested models (CreateChildViews), nests and
	/// initializes them; FindView looks among the nested views by name (and, when asked, through theirs).
	/// </summary>
	public class View : IView
	{
		readonly List<IView> _nestedViews = new List<IView>();

		public virtual IModel Model { get; set; }

		public virtual FrameworkElement UIElement
		{
			get { return null; }
		}

		public virtual string ViewName
		{
			get { return GetType().Name; }
		}

		/// <summary>The hint that the view was made with.</summary>
		public MvViewHint MvViewHint { get; internal set; }

		public View ParentView { get; private set; }

		public virtual bool Configure(MvViewHint hint)
		{
			MvViewHint = hint;
			return true;
		}

		public virtual void Initialize(MVCInfo info)
		{
			CreateChildViews();
			foreach (IView view in _nestedViews.ToArray())
				view.Initialize(info);
		}

		/// <summary>Makes and nests a view for each nested model that a registered factory can show.</summary>
		public virtual void CreateChildViews()
		{
			if (Model == null)
				return;
			foreach (IModel model in Model.NestedModels)
			{
				IView view = ModelViewManager.GetView(model, MvViewHint);
				if (view != null)
					AddNestedView(view);
			}
		}

		public virtual void Shutdown()
		{
			for (int i = _nestedViews.Count - 1; i >= 0; i--)
				_nestedViews[i].Shutdown();
			_nestedViews.Clear();
		}

		public void AddNestedView(IView view)
		{
			if (view == null || _nestedViews.Contains(view))
				return;
			_nestedViews.Add(view);
			View nested = view as View;
			if (nested != null)
				nested.ParentView = this;
		}

		public View FindRootView()
		{
			View view = this;
			while (view.ParentView != null)
				view = view.ParentView;
			return view;
		}

		/// <summary>The nested view of that name; searchAllModels looks through the nested views' own as well.</summary>
		public IView FindView(string viewName, bool searchAllModels)
		{
			foreach (IView view in _nestedViews)
				if (view.ViewName == viewName)
					return view;
			if (searchAllModels)
			{
				foreach (View view in _nestedViews.OfType<View>())
				{
					IView found = view.FindView(viewName, true);
					if (found != null)
						return found;
				}
			}
			return null;
		}

		public IModel FindModel(Type type, bool searchAllModels)
		{
			return Model == null ? null : Model.FindModel(type, searchAllModels);
		}
	}

	/// <summary>The registry of view factories: a model's view comes from the factory that ranks it highest.</summary>
	public static class ModelViewManager
	{
		static readonly List<IViewFactory> _factories = new List<IViewFactory>();

		public static void RegisterView(IViewFactory factory)
		{
			lock (_factories)
				if (!_factories.Any(f => f.GetType() == factory.GetType()))
					_factories.Add(factory);
		}

		/// <summary>Makes the view for the model and hint, or null when no factory can show the model.</summary>
		public static IView GetView(IModel model, MvViewHint hint)
		{
			if (model == null)
				return null;
			IViewFactory best = null;
			MvRanking bestRanking = MvRanking.NoMatch;
			IViewFactory[] factories;
			lock (_factories)
				factories = _factories.ToArray();
			foreach (IViewFactory factory in factories)
			{
				MvRanking ranking = factory.GetRanking(model, hint);
				if (ranking > bestRanking)
				{
					best = factory;
					bestRanking = ranking;
				}
			}
			if (best == null)
				return null;
			IView view = best.Create(model, hint);
			if (view == null)
				return null;
			if (view is View)
				((View)view).MvViewHint = hint;
			view.Model = model;
			view.Configure(hint);
			return view;
		}
	}

	#endregion

	#region Commands

	public delegate void ModelCommandExecute(object parameter);

	public delegate bool ModelCommandCanExecute(object parameter);

	/// <summary>A command that calls the model's execute and can-execute methods.</summary>
	public class ModelCommand : ICommand
	{
		readonly ModelCommandExecute _execute;
		readonly ModelCommandCanExecute _canExecute;

		public event EventHandler CanExecuteChanged;

		public ModelCommand(ModelCommandExecute execute)
			: this(execute, null)
		{
		}

		public ModelCommand(ModelCommandExecute execute, ModelCommandCanExecute canExecute)
		{
			_execute = execute;
			_canExecute = canExecute;
		}

		public bool CanExecute(object parameter)
		{
			return _canExecute == null || _canExecute(parameter);
		}

		public void Execute(object parameter)
		{
			if (CanExecute(parameter))
				_execute(parameter);
		}

		public void OnCanExecuteChanged()
		{
			EventHandler handler = CanExecuteChanged;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
	}

	/// <summary>A model command with an on/off state (e.g. shown by a toggling button).</summary>
	public class StateModelCommand : ModelCommand, INotifyPropertyChanged
	{
		bool _state;

		public event PropertyChangedEventHandler PropertyChanged;

		public StateModelCommand(ModelCommandExecute execute, ModelCommandCanExecute canExecute, bool state)
			: base(execute, canExecute)
		{
			_state = state;
		}

		public bool State
		{
			get { return _state; }
			set
			{
				if (_state == value)
					return;
				_state = value;
				PropertyChangedEventHandler handler = PropertyChanged;
				if (handler != null)
					handler(this, new PropertyChangedEventArgs("State"));
			}
		}
	}

	/// <summary>A command of a view as the command list names it: its name and keyboard shortcut.</summary>
	[Serializable]
	public class ViewCommand
	{
		public string Name { get; set; }
		public string Shortcut { get; set; }
	}

	/// <summary>The commands of one view (ViewName), as ImportCommands.xaml lists them and the user's shortcut settings keep them.</summary>
	[Serializable]
	public class ViewCommandList : List<ViewCommand>
	{
		public string ViewName { get; set; }
	}

	/// <summary>The registry of the commands of all views, by "ViewName.CommandName".</summary>
	public static class CommandRegistry
	{
		static readonly Dictionary<string, ICommand> _commands = new Dictionary<string, ICommand>();

		/// <summary>The shortcuts the user has changed, kept between sessions.</summary>
		public static ViewCommandList UserSettings { get; set; }

		/// <summary>Registers each listed command: the public static ICommand property of that name on commandsType.</summary>
		public static void AddCommands(ViewCommandList commands, Type commandsType)
		{
			if (commands == null)
				return;
			foreach (ViewCommand entry in commands)
			{
				PropertyInfo property = commandsType.GetProperty(entry.Name, BindingFlags.Public | BindingFlags.Static);
				ICommand command = property == null ? null : property.GetValue(null, null) as ICommand;
				if (command != null)
					lock (_commands)
						_commands[CommandName(commands.ViewName, entry.Name)] = command;
			}
		}

		/// <summary>The registered command of that name ("ViewName.CommandName"), or null.</summary>
		public static ICommand GetActiveModelCommand(string name)
		{
			ICommand command;
			lock (_commands)
				return _commands.TryGetValue(name, out command) ? command : null;
		}

		static string CommandName(string viewName, string commandName)
		{
			return string.IsNullOrEmpty(viewName) ? commandName : viewName + "." + commandName;
		}
	}

	/// <summary>Lets a command sequence tell of finished commands on the UI thread.</summary>
	public class WPFCommandNotificationDispatcher : ICommandNotificationDispatcher
	{
		public WPFCommandNotificationDispatcher(Dispatcher dispatcher)
		{
			Dispatcher = dispatcher;
		}

		public Dispatcher Dispatcher { get; private set; }

		public void Invoke(Action action)
		{
			if (Dispatcher == null || Dispatcher.CheckAccess())
				action();
			else
				Dispatcher.BeginInvoke(action);
		}
	}

	#endregion

	#region Helpers

	/// <summary>The host's string table: the localized strings of the application resources.</summary>
	public static class StringTranslator
	{
		public static string GetString(string key)
		{
			return Braveren.LocalizationTools.LocalizationHelper.GetString(key);
		}
	}

	/// <summary>Shows seconds as a timecode h:mm:ss:ff, with the frames per second given as parameter.</summary>
	public class ValueConverterSecondsToTime : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			double seconds = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
			double framesPerSecond = parameter == null ? 0 : System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
			return TimeStringFormatter.SecondsToTimeStringWithFrames(seconds, framesPerSecond);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	public interface IModelChangeTrackerTarget<T>
	{
		ModelChangeTracker<T> ChangeTracker { get; }
	}

	public class ReleaseModelEventArgs : EventArgs
	{
		public ReleaseModelEventArgs(IModel model)
		{
			Model = model;
		}

		public IModel Model { get; private set; }
	}

	/// <summary>
	/// Follows the model (DataContext) of a control: on each change the handler leaves the old model (ModelHandlerReleased)
	/// and is put on the new one (ModelHandlerInstalled).
	/// </summary>
	public class ModelChangeTracker<T>
	{
		readonly PropertyChangedEventHandler _handler;
		INotifyPropertyChanged _model;

		public event EventHandler ModelHandlerInstalled;
		public event EventHandler<ReleaseModelEventArgs> ModelHandlerReleased;

		/// <summary>Once per control class; the tracker follows each control's DataContextChanged, so there is nothing to set up.</summary>
		public static void Init()
		{
		}

		public ModelChangeTracker(T target, PropertyChangedEventHandler handler)
		{
			_handler = handler;
			FrameworkElement element = target as FrameworkElement;
			if (element != null)
				element.DataContextChanged += (sender, e) => ChangeModel(e.NewValue);
		}

		void ChangeModel(object newModel)
		{
			if (_model != null)
			{
				INotifyPropertyChanged old = _model;
				_model = null;
				old.PropertyChanged -= _handler;
				EventHandler<ReleaseModelEventArgs> released = ModelHandlerReleased;
				if (released != null)
					released(this, new ReleaseModelEventArgs(old as IModel));
			}
			_model = newModel as INotifyPropertyChanged;
			if (_model != null)
			{
				_model.PropertyChanged += _handler;
				EventHandler installed = ModelHandlerInstalled;
				if (installed != null)
					installed(this, EventArgs.Empty);
			}
		}
	}

	#endregion

	#region Selection

	public enum SelectionAdornerNavigationPoint
	{
		Same,
		Before,
		After,
		Up,
		Down,
		Top,
		Bottom,
		First,
		Last
	}

	public enum SelectionAdornerSelectionMode
	{
		Click
	}

	/// <summary>A visual and the data item it shows.</summary>
	public class VisualItemPair<TVisual, TItem>
	{
		public VisualItemPair(TVisual visual, TItem dataItem)
		{
			Visual = visual;
			DataItem = dataItem;
		}

		public TVisual Visual { get; private set; }
		public TItem DataItem { get; private set; }
	}

	/// <summary>What a selection adorner asks the control it selects in: the items in a range, in a rectangle, under a visual, and where keys lead.</summary>
	public interface ISelectionInfo<TVisual, TItem>
	{
		IEnumerable<TItem> GetItemsInRange(TVisual beginElement, TItem beginItem, TVisual endElement, TItem endItem);
		IEnumerable<TItem> GetAllItems();
		IEnumerable<TItem> GetItemsInRect(Rect rect);
		IEnumerable<TItem> GetSelectableItems(TVisual testElement, System.Windows.Media.HitTestParameters adornedParam, System.Windows.Media.HitTestParameters hitParam);
		void Navigate(TVisual srcControl, TItem srcItem, SelectionAdornerNavigationPoint navPoint, object navParam, out TVisual targetControl, out TItem targetItem);
	}

	#endregion

	#region UI helpers

	public enum DelayImageLoadOptions
	{
		Sync,
		SyncAndAsync
	}

	/// <summary>The states of a three-state button (StateButton.State).</summary>
	public static class TriState
	{
		public const int Normal = 0;
		public const int Press = 1;
		public const int Disabled = 2;
	}

	/// <summary>The tool tip of a control made of a caption and a content.</summary>
	public static class CustomToolTipService
	{
		public static readonly DependencyProperty CaptionProperty =
			DependencyProperty.RegisterAttached("Caption", typeof(string), typeof(CustomToolTipService));
		public static readonly DependencyProperty ContentProperty =
			DependencyProperty.RegisterAttached("Content", typeof(object), typeof(CustomToolTipService));

		public static string GetCaption(DependencyObject element) { return (string)element.GetValue(CaptionProperty); }
		public static void SetCaption(DependencyObject element, string value) { element.SetValue(CaptionProperty, value); }
		public static object GetContent(DependencyObject element) { return element.GetValue(ContentProperty); }
		public static void SetContent(DependencyObject element, object value) { element.SetValue(ContentProperty, value); }
	}

	public static class CustomToolTipExtension
	{
		/// <summary>Gives the element a tool tip of its CustomToolTipService caption and content.</summary>
		public static void AttachToolTip(this FrameworkElement element)
		{
			string caption = CustomToolTipService.GetCaption(element);
			object content = CustomToolTipService.GetContent(element);
			if (caption == null && content == null)
				return;
			System.Windows.Controls.StackPanel panel = new System.Windows.Controls.StackPanel();
			if (caption != null)
				panel.Children.Add(new System.Windows.Controls.TextBlock { Text = caption, FontWeight = FontWeights.Bold });
			if (content != null)
				panel.Children.Add(new System.Windows.Controls.ContentPresenter { Content = content });
			element.ToolTip = new System.Windows.Controls.ToolTip { Content = panel };
		}
	}

	/// <summary>A tool tip with a link to a media (e.g. a help video).</summary>
	public static class LinkedToolTipEx
	{
		public static readonly DependencyProperty CaptionProperty =
			DependencyProperty.RegisterAttached("Caption", typeof(string), typeof(LinkedToolTipEx));
		public static readonly DependencyProperty ContentProperty =
			DependencyProperty.RegisterAttached("Content", typeof(string), typeof(LinkedToolTipEx));
		public static readonly DependencyProperty MediaCaptionProperty =
			DependencyProperty.RegisterAttached("MediaCaption", typeof(string), typeof(LinkedToolTipEx));
		public static readonly DependencyProperty MediaLinkProperty =
			DependencyProperty.RegisterAttached("MediaLink", typeof(string), typeof(LinkedToolTipEx));

		public static void SetCaption(DependencyObject element, string value) { element.SetValue(CaptionProperty, value); }
		public static void SetContent(DependencyObject element, string value) { element.SetValue(ContentProperty, value); }
		public static void SetMediaCaption(DependencyObject element, string value) { element.SetValue(MediaCaptionProperty, value); }
		public static void SetMediaLink(DependencyObject element, string value) { element.SetValue(MediaLinkProperty, value); }
	}

	public static class VisualTree
	{
		/// <summary>The nearest visual (or logical) parent that is a T, or null.</summary>
		public static T FindAssignableParent<T>(DependencyObject element) where T : class
		{
			DependencyObject parent = element;
			while (parent != null)
			{
				parent = parent is System.Windows.Media.Visual || parent is System.Windows.Media.Media3D.Visual3D
					? System.Windows.Media.VisualTreeHelper.GetParent(parent) : LogicalTreeHelper.GetParent(parent);
				if (parent is T)
					return (T)(object)parent;
			}
			return null;
		}
	}

	/// <summary>A screen and its working area; the stand-in knows the primary screen only.</summary>
	public class Screen
	{
		public Rect WorkingArea
		{
			get { return SystemParameters.WorkArea; }
		}

		public static Screen FromHandle(IntPtr handle) { return new Screen(); }
		public static Screen FromVisual(System.Windows.Media.Visual visual) { return new Screen(); }
		public static Screen FromPixelPoint(Point point) { return new Screen(); }

		/// <summary>The point of the visual on the screen, in device-independent units.</summary>
		public static Point PointToNormalizedScreen(System.Windows.Media.Visual visual, Point point)
		{
			Point screenPoint = visual.PointToScreen(point);
			PresentationSource source = PresentationSource.FromVisual(visual);
			return source == null ? screenPoint : source.CompositionTarget.TransformFromDevice.Transform(screenPoint);
		}
	}

	/// <summary>The host's help window (F1); the stand-in has none.</summary>
	public static class Help
	{
		public static bool HelpWindowVisible
		{
			get { return false; }
		}

		public static void ShowF1Help(FrameworkElement element)
		{
		}
	}

	/// <summary>Cut/copy/paste target; the focused one gets the clipboard commands.</summary>
	public class ClipboardManager
	{
		public static ClipboardManager FocusedManager { get; private set; }

		public void Activate()
		{
			FocusedManager = this;
		}

		public void Deactivate()
		{
			if (FocusedManager == this)
				FocusedManager = null;
		}
	}

	/// <summary>Window snapping of the host (Windows 7 Aero Snap); the stand-in leaves the window as it is.</summary>
	public class Win7AeroSnap
	{
		public Win7AeroSnap(Window window)
		{
			Window = window;
		}

		public Window Window { get; private set; }
	}

	#endregion
}
