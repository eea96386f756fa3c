/*
 * Turns a filename type and a prefix type into a localized summary sentence; the conversion is
 * one-way, as ConvertBack returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api.Import.ImportManagement;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.NameSettings
{
    class ResultTextMultiValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // values must hold a FilenameType at index 0 and a FilePrefixType at index 1; any
            // further values are ignored.
            FilenameType filenameType = (FilenameType)values[0];
            FilePrefixType filePrefixType = (FilePrefixType)values[1];

            string resultText = string.Empty;
            // An Original name mentions both the type and the prefix, while every other type fills
            // only the type into the custom pattern, so the prefix is not shown.
            if (filenameType == FilenameType.Original)
            {
                resultText = string.Format(
                                LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.NameSettings.ResultTextMultiValueConverter.Convert.ResultOrigignalFilenamePattern"),
                                LocalizationHelper.GetStringForValue(filenameType), LocalizationHelper.GetStringForValue(filePrefixType)
                            );
            }
            else
            {
                resultText = string.Format(
                                LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.NameSettings.ResultTextMultiValueConverter.Convert.ResultCustomFilenamePattern"),
                                LocalizationHelper.GetStringForValue(filenameType)
                            );
            }

            return resultText;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
