// Stand-in for the host framework's core (Braveren.AppFramework): the service registry, the settings store, the command
// sequences that run the edits of documents, and the debug log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Braveren.AppFramework
{
	public interface IPublicInterface
	{
	}

	/// <summary>Registry of the services that the host and its plug-ins publish, one instance per interface type.</summary>
	public static class PublicInterface
	{
		static readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

		public static void Publish<T>(T service)
		{
			lock (_services)
				_services[typeof(T)] = service;
		}

		public static T Get<T>()
		{
			lock (_services)
			{
				object service;
				return _services.TryGetValue(typeof(T), out service) ? (T)service : default(T);
			}
		}
	}

	public interface ISettings
	{
		string ReadSettingString(string section, string key, string defaultValue);
		void WriteSettingString(string section, string key, string value);
		/// <summary>flush: write the store through at once; this store keeps its values in memory only.</summary>
		void WriteSettingString(string section, string key, string value, bool flush);
		int ReadSettingInt(string section, string key, int defaultValue);
		void WriteSettingInt(string section, string key, int value);
		string ExpandSymbolicPath(string path);
		double ReadSettingDouble(string section, string key, double defaultValue);
		void WriteSettingDouble(string section, string key, double value);
		T ReadObjectBin<T>(string section, string key, T defaultValue);
		void WriteObjectBin(string section, string key, object value);
	}

	/// <summary>The host's settings store: values by section and key; symbolic folders such as ?{UserCompanyVersData} under one root folder.</summary>
	public class Settings : ISettings
	{
		readonly Dictionary<string, string> _values = new Dictionary<string, string>();
		readonly string _root;

		public Settings(string root)
		{
			_root = root;
		}

		public string ReadSettingString(string section, string key, string defaultValue)
		{
			string value;
			lock (_values)
				return _values.TryGetValue(section + "/" + key, out value) ? value : defaultValue;
		}

		public void WriteSettingString(string section, string key, string value)
		{
			lock (_values)
				_values[section + "/" + key] = value;
		}

		public void WriteSettingString(string section, string key, string value, bool flush)
		{
			WriteSettingString(section, key, value);
		}

		public int ReadSettingInt(string section, string key, int defaultValue)
		{
			int value;
			return int.TryParse(ReadSettingString(section, key, null), out value) ? value : defaultValue;
		}

		public void WriteSettingInt(string section, string key, int value)
		{
			WriteSettingString(section, key, value.ToString());
		}

		public double ReadSettingDouble(string section, string key, double defaultValue)
		{
			double value;
			return double.TryParse(ReadSettingString(section, key, null), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		public void WriteSettingDouble(string section, string key, double value)
		{
			WriteSettingString(section, key, value.ToString("R", CultureInfo.InvariantCulture));
		}

		/// <summary>An object kept in binary form (serialized, as base 64 text).</summary>
		public T ReadObjectBin<T>(string section, string key, T defaultValue)
		{
			string text = ReadSettingString(section, key, null);
			if (text == null)
				return defaultValue;
			using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(text)))
				return (T)new BinaryFormatter().Deserialize(stream);
		}

		public void WriteObjectBin(string section, string key, object value)
		{
			if (value == null)
			{
				lock (_values)
					_values.Remove(section + "/" + key);
				return;
			}
			using (MemoryStream stream = new MemoryStream())
			{
				new BinaryFormatter().Serialize(stream, value);
				WriteSettingString(section, key, Convert.ToBase64String(stream.ToArray()));
			}
		}

		public string ExpandSymbolicPath(string path)
		{
			int end = path.IndexOf('}');
			if (!path.StartsWith("?{") || end < 0)
				return path;
			string folder = Path.Combine(_root, path.Substring(2, end - 2));
			Directory.CreateDirectory(folder);
			return folder + Path.DirectorySeparatorChar + path.Substring(end + 1);
		}
	}

	/// <summary>The host's error reporting.</summary>
	public interface IErrorHandler
	{
		void ReportWarning(string source, string message, string caption);
		/// <summary>Shows the error in a modal box over owner (a window, or null) and returns the answer.</summary>
		ErrorModalResponse ReportModalError(object owner, string source, string message, string caption,
			ErrorModalOptions options = ErrorModalOptions.Ok, ErrorModalResponse defaultResponse = ErrorModalResponse.None);
	}

	public enum ErrorModalOptions { Ok, OkCancel, YesNo }

	public enum ErrorModalResponse { None, Ok, Cancel, Yes, No }

	/// <summary>The host's error handler: a message box over the owner window with the asked buttons.</summary>
	public class ErrorHandler : IErrorHandler
	{
		public void ReportWarning(string source, string message, string caption)
		{
			System.Windows.MessageBox.Show(message, caption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
		}

		public ErrorModalResponse ReportModalError(object owner, string source, string message, string caption,
			ErrorModalOptions options = ErrorModalOptions.Ok, ErrorModalResponse defaultResponse = ErrorModalResponse.None)
		{
			System.Windows.MessageBoxButton buttons = options == ErrorModalOptions.YesNo ? System.Windows.MessageBoxButton.YesNo
				: options == ErrorModalOptions.OkCancel ? System.Windows.MessageBoxButton.OKCancel : System.Windows.MessageBoxButton.OK;
			System.Windows.MessageBoxResult byDefault = defaultResponse == ErrorModalResponse.Yes ? System.Windows.MessageBoxResult.Yes
				: defaultResponse == ErrorModalResponse.No ? System.Windows.MessageBoxResult.No
				: defaultResponse == ErrorModalResponse.Cancel ? System.Windows.MessageBoxResult.Cancel : System.Windows.MessageBoxResult.OK;
			System.Windows.Window window = owner as System.Windows.Window;
			System.Windows.MessageBoxResult result = window != null
				? System.Windows.MessageBox.Show(window, message, caption, buttons, System.Windows.MessageBoxImage.Error, byDefault)
				: System.Windows.MessageBox.Show(message, caption, buttons, System.Windows.MessageBoxImage.Error, byDefault);
			switch (result)
			{
				case System.Windows.MessageBoxResult.Yes: return ErrorModalResponse.Yes;
				case System.Windows.MessageBoxResult.No: return ErrorModalResponse.No;
				case System.Windows.MessageBoxResult.Cancel: return ErrorModalResponse.Cancel;
				default: return ErrorModalResponse.Ok;
			}
		}
	}

	/// <summary>The host's usage statistics.</summary>
	public interface IStatistics
	{
		void ControlBackgroundActivity(bool suspend, object reason);
		void ReportUptimeActivity(ActivityType activity);
	}

	public enum ActivityType { Uptime, KeyAndMouse }

	public static class ResDebug
	{
		public static void wPrintf(uint module, uint level, string message)
		{
			System.Diagnostics.Trace.WriteLine(message, "ResDebug " + module + "/" + level);
		}
	}

	public class FileUtil
	{
		/// <summary>True for a network path such as \\server\share\file.</summary>
		public static bool IsUncPath(string path)
		{
			return path != null && path.StartsWith(@"\\");
		}

		/// <summary>Returns the first free path made by putting format (e.g. "({0})") with 1, 2, ... before the extension.</summary>
		public static string AutonameFile(string path, string format)
		{
			string folder = Path.GetDirectoryName(path);
			string name = Path.GetFileNameWithoutExtension(path);
			string extension = Path.GetExtension(path);
			string result = path;
			for (int i = 1; File.Exists(result); i++)
				result = Path.Combine(folder, name + string.Format(format, i) + extension);
			return result;
		}

		public static bool SafeRemoveFile(string path)
		{
			try
			{
				File.Delete(path);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}

	/// <summary>Registry of the class that implements an interface: CreateInstance makes a new object of it (null when none is published).</summary>
	public static class ClassTypeImplementingInterface
	{
		static readonly Dictionary<Type, Type> _types = new Dictionary<Type, Type>();

		public static void Publish<T>(Type implementingType)
		{
			if (!typeof(T).IsAssignableFrom(implementingType))
				throw new ArgumentException(implementingType + " does not implement " + typeof(T));
			lock (_types)
				_types[typeof(T)] = implementingType;
		}

		public static T CreateInstance<T>() where T : class
		{
			Type type;
			lock (_types)
				if (!_types.TryGetValue(typeof(T), out type))
					return null;
			return (T)Activator.CreateInstance(type);
		}
	}

	public enum Error { EXR_OK }

	/// <summary>A plug-in's registration: the host asks what it depends on and publishes, then calls Init, and ShutDown at the end.</summary>
	public abstract class ExtenderRegistration
	{
		public abstract Error GetDependencies(out string[] depending, out string[] publishing);
		public abstract Error Init();
		public abstract Error ShutDown();
	}

	public delegate void EventHandlerT<T>(T e);

	/// <summary>A host command that edits the host's documents; a command sequence runs it.</summary>
	public interface IEditCommand
	{
		void Execute();
	}

	/// <summary>Runs host commands (undoable edits) one after the other.</summary>
	public interface ICommandSequence
	{
		void Execute(object command);
		void ExecuteAsync(object command, EventHandler completed, object state);
		bool TryLockContext(object command);
	}

	/// <summary>Tells of finished commands on the thread that the UI runs on.</summary>
	public interface ICommandNotificationDispatcher
	{
		void Invoke(Action action);
	}

	public interface ICommandSequenceManager
	{
		ICommandSequence CreateCommandSequence(string name, ICommandNotificationDispatcher dispatcher);
		ICommandSequence CreateCommandSequence(string name, bool shared, ICommandNotificationDispatcher dispatcher);
	}

	/// <summary>The host's command sequences: each runs the edits of documents given to it at once, one after the other (it
	/// keeps no undo history); another command (of the asset database, which holds no tags here) changes nothing.</summary>
	public class CommandSequenceManager : ICommandSequenceManager
	{
		public ICommandSequence CreateCommandSequence(string name, ICommandNotificationDispatcher dispatcher)
		{
			return new CommandSequence();
		}

		public ICommandSequence CreateCommandSequence(string name, bool shared, ICommandNotificationDispatcher dispatcher)
		{
			return new CommandSequence();
		}

		class CommandSequence : ICommandSequence
		{
			public void Execute(object command)
			{
				IEditCommand edit = command as IEditCommand;
				if (edit != null)
					lock (this)
						edit.Execute();
			}

			public void ExecuteAsync(object command, EventHandler completed, object state)
			{
				Execute(command);
				if (completed != null)
					completed(this, EventArgs.Empty);
			}

			public bool TryLockContext(object command)
			{
				return true;
			}
		}
	}

	public static class OSVersionUtil
	{
		public static bool Is64BitOS
		{
			get { return Environment.Is64BitOperatingSystem; }
		}

		public static bool IsWindowsVistaOrBetter
		{
			get { return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6; }
		}
	}

	public static class TimeStringFormatter
	{
		/// <summary>"h:mm:ss:ff", the frames counted at framesPerSecond; "h:mm:ss" when that is not positive.</summary>
		public static string SecondsToTimeStringWithFrames(double seconds, double framesPerSecond)
		{
			bool negative = seconds < 0;
			seconds = Math.Abs(seconds);
			long whole = (long)Math.Floor(seconds);
			string text = string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}:{2:00}", whole / 3600, whole / 60 % 60, whole % 60);
			if (framesPerSecond > 0)
				text += string.Format(CultureInfo.InvariantCulture, ":{0:00}", Math.Min((long)Math.Floor((seconds - whole) * framesPerSecond + 1e-6), (long)Math.Ceiling(framesPerSecond) - 1));
			return negative ? "-" + text : text;
		}
	}

	#region ValueProperty

	/// <summary>A named value (of a settings panel or a metadata bag) that tells of its changes.</summary>
	public abstract class ValuePropertyBase
	{
		public delegate void ChangeEventHandler(ValuePropertyBase sender, string propertyName);

		public event ChangeEventHandler ChangeEvent;

		protected ValuePropertyBase(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		protected void OnChange(string propertyName)
		{
			ChangeEventHandler handler = ChangeEvent;
			if (handler != null)
				handler(this, propertyName);
		}

		/// <summary>The value as XML text.</summary>
		public abstract string ValueText { get; set; }
	}

	public abstract class ValueProperty<T> : ValuePropertyBase
	{
		T _value;

		protected ValueProperty(string name, string displayName, T defaultValue)
			: base(name)
		{
			_value = defaultValue;
		}

		public T Value
		{
			get { return _value; }
			set
			{
				value = Limit(value);
				if (EqualityComparer<T>.Default.Equals(_value, value))
					return;
				_value = value;
				OnChange("Value");
			}
		}

		protected virtual T Limit(T value)
		{
			return value;
		}

		public override string ValueText
		{
			get { return Convert.ToString(_value, CultureInfo.InvariantCulture); }
			set { Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture); }
		}
	}

	public class ValuePropertyDouble : ValueProperty<double>
	{
		bool _changing;
		bool _enabled;

		public ValuePropertyDouble(string name, string displayName, double minimum, double maximum, double defaultValue, double granularity,
			bool enabled, bool visible, bool readOnly, object textConverter, object textConverterParam)
			: base(name, displayName, defaultValue)
		{
			Minimum = minimum;
			Maximum = maximum;
			Granularity = granularity;
			_enabled = enabled;
			TextConverterParam = textConverterParam;
		}

		public ValuePropertyDouble(string name, string displayName, double minimum, double maximum, double defaultValue,
			bool enabled, bool visible, bool readOnly, object textConverter, object textConverterParam)
			: this(name, displayName, minimum, maximum, defaultValue, 1.0, enabled, visible, readOnly, textConverter, textConverterParam)
		{
		}

		public ValuePropertyDouble(string name, string displayName, double minimum, double maximum, double defaultValue, bool enabled)
			: this(name, displayName, minimum, maximum, defaultValue, 1.0, enabled, true, false, null, null)
		{
		}

		public double Minimum { get; private set; }
		public double Maximum { get; private set; }
		public double Granularity { get; private set; }
		public object TextConverterParam { get; set; }

		public bool Enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value)
					return;
				_enabled = value;
				OnChange("Enabled");
			}
		}

		/// <summary>True while the user drags the value (e.g. a slider); the end of the drag is a change of its own.</summary>
		public bool Changing
		{
			get { return _changing; }
			set
			{
				if (_changing == value)
					return;
				_changing = value;
				OnChange("Changing");
			}
		}

		protected override double Limit(double value)
		{
			return Math.Max(Minimum, Math.Min(Maximum, value));
		}
	}

	public class ValuePropertyInt : ValueProperty<int>
	{
		public ValuePropertyInt(string name, string displayName, int minimum, int maximum, int defaultValue)
			: base(name, displayName, defaultValue)
		{
			Minimum = minimum;
			Maximum = maximum;
		}

		public ValuePropertyInt(string name, int minimum, int maximum, int defaultValue)
			: this(name, string.Empty, minimum, maximum, defaultValue)
		{
		}

		public int Minimum { get; private set; }
		public int Maximum { get; private set; }

		protected override int Limit(int value)
		{
			return Math.Max(Minimum, Math.Min(Maximum, value));
		}
	}

	public class ValuePropertyBool : ValueProperty<bool>
	{
		public ValuePropertyBool(string name, string displayName, bool defaultValue, bool enabled, bool visible, bool readOnly,
			object textConverter, object textConverterParam)
			: base(name, displayName, defaultValue)
		{
		}
	}

	public class ValuePropertyString : ValueProperty<string>
	{
		public ValuePropertyString(string name, string displayName, string hint, string defaultValue, bool multiLine, bool enabled,
			bool visible, bool readOnly, string emptyText, object textConverter)
			: base(name, displayName, defaultValue)
		{
		}
	}

	/// <summary>A named group of value properties and nested bags, kept as an XML tree.</summary>
	public class ValuePropertyBag : ValuePropertyBase
	{
		readonly List<ValuePropertyBase> _properties = new List<ValuePropertyBase>();

		public ValuePropertyBag(string name)
			: base(name)
		{
		}

		public void Add(ValuePropertyBase property)
		{
			_properties.Add(property);
		}

		public void AddProperty(ValuePropertyBase property)
		{
			_properties.Add(property);
		}

		/// <summary>The property of that name in this bag or a nested one, or null.</summary>
		public ValuePropertyBase GetProperty(string name)
		{
			foreach (ValuePropertyBase property in _properties)
			{
				if (property.Name == name)
					return property;
				ValuePropertyBag bag = property as ValuePropertyBag;
				ValuePropertyBase found = bag == null ? null : bag.GetProperty(name);
				if (found != null)
					return found;
			}
			return null;
		}

		public override string ValueText
		{
			get { return string.Empty; }
			set { }
		}

		/// <summary>The bag as XML: an element per bag and property, named after it, the value as text.</summary>
		public string XMLValueTree
		{
			get { return ToXml().ToString(System.Xml.Linq.SaveOptions.DisableFormatting); }
		}

		System.Xml.Linq.XElement ToXml()
		{
			System.Xml.Linq.XElement element = new System.Xml.Linq.XElement(Name);
			foreach (ValuePropertyBase property in _properties)
			{
				ValuePropertyBag bag = property as ValuePropertyBag;
				element.Add(bag != null ? bag.ToXml() : new System.Xml.Linq.XElement(property.Name, property.ValueText));
			}
			return element;
		}

		/// <summary>Takes the values of the properties that the XML (as XMLValueTree writes it) holds; others keep theirs.</summary>
		public void XMLMerge(string xml)
		{
			Merge(System.Xml.Linq.XElement.Parse(xml));
		}

		void Merge(System.Xml.Linq.XElement element)
		{
			foreach (System.Xml.Linq.XElement child in element.Elements())
			{
				ValuePropertyBase property = _properties.Find(p => p.Name == child.Name.LocalName);
				ValuePropertyBag bag = property as ValuePropertyBag;
				if (bag != null)
					bag.Merge(child);
				else if (property != null)
					property.ValueText = child.Value;
			}
		}
	}

	/// <summary>Shows a double value property in the units its Param gives (identity without one).</summary>
	public class ValuePropertyDoubleConverter
	{
		/// <summary>The mapping to the shown units: an IValuePropertyDoubleConverterParam (anything else shows the value as it is).</summary>
		public object Param { get; set; }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			double number = System.Convert.ToDouble(value, culture);
			IValuePropertyDoubleConverterParam mapping = Param as IValuePropertyDoubleConverterParam;
			return mapping == null ? number : mapping.Convert(number);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			double number = System.Convert.ToDouble(value, culture);
			IValuePropertyDoubleConverterParam mapping = Param as IValuePropertyDoubleConverterParam;
			return mapping == null ? number : mapping.ConvertBack(number);
		}
	}

	/// <summary>The mapping between a value property's value and the units it is shown in.</summary>
	public interface IValuePropertyDoubleConverterParam
	{
		double Convert(double value);
		double ConvertBack(double shownValue);
	}

	#endregion
}
