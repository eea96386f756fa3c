/*
 * Three WPF value converters used by the target drive settings UI. The first folds several bound
 * booleans into one with AND or OR. The second builds a destination folder path from a root
 * folder, a custom subfolder name and a subfolder type. The third shortens an existing folder path
 * for display. Each converter works one way only: its ConvertBack either throws or returns null.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Linq;
using System.Globalization;
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api.Import.ImportManagement;
using System.IO;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive
{
    /// <summary>
    /// Value converter that combines an array of boolean values
    /// with an AND or OR operation.
    /// </summary>
    internal class BoolMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// If true the bool values are combined with AND, if false
        /// with OR
        /// </summary>
        public bool AndOperation { get; set; }

        /// <summary>
        /// Empty input gives false for both operations, so an empty binding never enables anything.
        /// For example, [true, false] gives false with AND and true with OR.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType != typeof(bool))
            {
                throw new System.InvalidOperationException("Designed to convert to bool but not to " + targetType.Name);
            }

            if (values == null)
            {
                throw new System.ArgumentNullException("values");
            }

            // If any element is not a boxed bool, such as DependencyProperty.UnsetValue while a
            // binding is still resolving, the result is null rather than an exception from the
            // Cast below.
            if (values.OfType<bool>().Count() != values.Length)
                return null;

            if (AndOperation)
            {
                return values.Length > 0 && !values.Cast<bool>().Contains(false);
            }
            else
            {
                return values.Length > 0 && values.Cast<bool>().Contains(true);
            }
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Converts a folder and a bool into a single folder value, depending of the
    /// use subfolder property.
    /// </summary>
    internal class FolderMultiValueConvertor : IMultiValueConverter
    {
        /// <summary>
        /// Expects at least three values in this order: the root folder string, the custom
        /// subfolder name and a boxed SubfolderType. A null array or an empty root gives null.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            object destValue = null;
            if (null != values)
            {
                string destinationRoot = values[0] as string;
                string subfolderNewName = values[1] as string;
                // An unboxing cast, so a third value that is not a SubfolderType (or is null)
                // throws InvalidCastException instead of falling back to the root.
                SubfolderType subfolderType = (SubfolderType)values[2];

                if (!string.IsNullOrEmpty(destinationRoot))
                {
                    string newFolderPath = destinationRoot;
                    // Any type not listed below keeps the root path set just above.
                    switch (subfolderType)
                    {
                        case SubfolderType.Root:
                            newFolderPath = destinationRoot;
                            break;

                        case SubfolderType.Custom:
                            // A Custom type with no name yet falls back to the plain root, so
                            // "D:\Media" with an empty name stays "D:\Media", while the name
                            // "Clips" gives "D:\Media\Clips".
                            if (!string.IsNullOrEmpty(subfolderNewName))
                            {
                                newFolderPath = Path.Combine(destinationRoot, subfolderNewName);
                            }
                            break;

                        case SubfolderType.BraverenConsumer:
                        case SubfolderType.DateDaily:
                        case SubfolderType.DateMonthly:
                            
                            // The subfolder name for these types is the localized display string
                            // of the enum value, so the resulting path depends on the UI language.
                            string dir = LocalizationHelper.GetStringForValue(subfolderType);
                            newFolderPath = Path.Combine(destinationRoot, dir);
                            break;
                    }

                    destValue = newFolderPath;
                }
            }

            return destValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Correctly format the target drive folder for the user
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class FolderPathValueConvertor : DependencyObject, IValueConverter
    {
        /// <summary>
        /// Checks the disk on every conversion, and a path that does not exist, including a null
        /// value that became an empty string, displays as empty. For example, "C:\Media\Clips\Day"
        /// displays as "C:\...\Day", and "C:\" displays as itself.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string folderPath = System.Convert.ToString(value);

            string destValue = string.Empty;

            if (Directory.Exists(folderPath))
            {
                DirectoryInfo di = new DirectoryInfo(folderPath);

                // Is this a sub-folder ?
                if (null != di.Parent)
                {
                    destValue = string.Format("{0}...\\{1}", di.Root.FullName, di.Name);
                }

                // Root directory only
                else
                {
                    destValue = di.Root.FullName;
                }
            }

            return destValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

}
