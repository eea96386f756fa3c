// Stand-in for the host framework's core (Braveren.AppFramework): the service registry, the settings store and the debug log.
using System;
using System.Collections.Generic;
using System.IO;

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
		int ReadSettingInt(string section, string key, int defaultValue);
		void WriteSettingInt(string section, string key, int value);
		string ExpandSymbolicPath(string path);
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

		public int ReadSettingInt(string section, string key, int defaultValue)
		{
			int value;
			return int.TryParse(ReadSettingString(section, key, null), out value) ? value : defaultValue;
		}

		public void WriteSettingInt(string section, string key, int value)
		{
			WriteSettingString(section, key, value.ToString());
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
	}

	/// <summary>The host's usage statistics.</summary>
	public interface IStatistics
	{
		void ControlBackgroundActivity(bool suspend, object reason);
	}

	public static class ResDebug
	{
		public static void wPrintf(uint module, uint level, string message)
		{
			System.Diagnostics.Trace.WriteLine(message, "ResDebug " + module + "/" + level);
		}
	}

	public class FileUtil
	{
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
}
