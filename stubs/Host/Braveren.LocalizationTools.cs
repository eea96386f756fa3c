// Stand-in for the host's localization (Braveren.LocalizationTools): strings come from the resources that the
// plug-in merges into the WPF application (LocalizableStrings.xaml); without an application a key stands for itself.
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Braveren.LocalizationTools
{
	public static class LocalizationHelper
	{
		public static bool ContainsString(string key)
		{
			return Find(key) != null;
		}

		public static string GetString(string key)
		{
			return Find(key) ?? key;
		}

		/// <summary>The text of an enum value, keyed by the enum's full name and the value ("Ns.Type.Value").</summary>
		public static string GetStringForValue(object value)
		{
			return GetString(value.GetType().FullName + "." + value);
		}

		static string Find(string key)
		{
			bool wpfLoaded = AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "PresentationFramework");
			return wpfLoaded ? FindInApplication(key) : null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static string FindInApplication(string key)
		{
			System.Windows.Application application = System.Windows.Application.Current;
			return application == null ? null : application.TryFindResource(key) as string;
		}
	}

	[AttributeUsage(AttributeTargets.All)]
	public class LocalizedToolTipProviderAttribute : Attribute
	{
		public LocalizedToolTipProviderAttribute(Type providerType)
		{
			ProviderType = providerType;
		}

		public Type ProviderType { get; private set; }
	}
}
