/*
 * Builds the preview file-name pattern for import settings from three bound values: naming mode,
 * prefix type and user text. Any missing or wrongly typed value yields an empty string, and an
 * empty user text falls back to a localized default name.
 */
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api.Import.ImportManagement;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.NameSettings
{
    class ImportTextMultiValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string result = string.Empty;
            // All three values must be present and correctly typed, because they are cast below
            // without further checks.
            if (values == null || values.Length < 3 || !(values[0] is FilenameType) || !(values[1] is FilePrefixType) || !(values[2] is string))
            {
                return result;
            }
            FilenameType selectedMode = (FilenameType)values[0];
            FilePrefixType selectedPrefix = (FilePrefixType)values[1];
            string userText = values[2].ToString();
            if (userText == string.Empty)
            {
                userText = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.ControlPanelAdpter.ImportFileName");
            }
            // In creation-timestamp mode only the mode name appears; otherwise user text "Clip"
            // gives "Clip_[localized prefix].[ext]".
            if (selectedMode != FilenameType.CreationTimeStamp)
            {
                result = string.Format("{0}_[{1}].[ext]", userText, LocalizationHelper.GetStringForValue(selectedPrefix));
            }
            else
            {
                result = string.Format("[{0}].[ext]", LocalizationHelper.GetStringForValue(selectedMode));
            }
            return result;
        }

        /// <summary>
        /// One-way only: the pattern cannot be split back into its values.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
