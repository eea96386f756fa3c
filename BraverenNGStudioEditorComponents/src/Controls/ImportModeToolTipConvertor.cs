/*
 * Three WPF value converters turn an import-setting enum value into localized tooltip text: import
 * mode (copy or link), deleting originals (yes or no) and duplicate handling (ignore or
 * autorename). Each one uses the converter parameter to choose between a caption key and a content
 * key, and looks the string up through LocalizationHelper. An enum value or parameter not matched
 * below gives an empty string. All three work one way only.
 */
using System;
using System.Text;
using System.Windows;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.LocalizationTools;

namespace Braveren.NGStudio.EditorComponents.Import.Controls
{
    /// <summary>
    /// Handles ItemActions.Copy and ItemActions.Link. The parameter must be non-null because
    /// ToString is called on it, and value must be a boxed ItemActions for the cast to succeed.
    /// </summary>
    class ImportModeToolTipConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string result = "";

            // The Copy and Link branches can never both match, so the order of the two blocks does
            // not change the result.
            if ((ItemActions)value == ItemActions.Copy)
            {
                // The parameter is compared case-sensitively with toolTipCaption and
                // toolTipContent. For example, Link with toolTipCaption selects the LINK caption
                // key.
                if (parameter.ToString() == "toolTipCaption")
                {
                    result = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.ImportModeItemControl.COPY.ToolTip.Caption");
                }
                if (parameter.ToString() == "toolTipContent")
                {
                    result = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.ImportModeItemControl.COPY.ToolTip.Content");
                }
            }

            if ((ItemActions)value == ItemActions.Link)
            {
                if (parameter.ToString() == "toolTipCaption")
                {
                    result = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.ImportModeItemControl.LINK.ToolTip.Caption");
                }
                if (parameter.ToString() == "toolTipContent")
                {
                    result = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.ImportModeItemControl.LINK.ToolTip.Content");
                }
            }

            // Any other enum value or parameter leaves the initial empty string, so no resource
            // key is ever returned as text.
            return result;
        }

        /// <summary>
        /// Bindings that use this converter must be one-way, because any write-back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Uses the same pattern for DeleteOriginalType, mapping Yes and No to the YES and NO resource
    /// keys. The same non-null parameter and matching-enum-type rules apply.
    /// </summary>
    class DeleteOriginalToolTipConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string result = "";

            if ((Braveren.NGStudio.Api.Import.ImportManagement.DeleteOriginalType)value == Braveren.NGStudio.Api.Import.ImportManagement.DeleteOriginalType.Yes)
            {
                if (parameter.ToString() == "toolTipCaption")
                {
                    result = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.DeleteOriginalItemControl.YES.ToolTip.Caption");
                }
                if (parameter.ToString() == "toolTipContent")
                {
                    result = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.DeleteOriginalItemControl.YES.ToolTip.Content");
                }
            }

            if ((Braveren.NGStudio.Api.Import.ImportManagement.DeleteOriginalType)value == Braveren.NGStudio.Api.Import.ImportManagement.DeleteOriginalType.No)
            {
                if (parameter.ToString() == "toolTipCaption")
                {
                    result = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.DeleteOriginalItemControl.NO.ToolTip.Caption");
                }
                if (parameter.ToString() == "toolTipContent")
                {
                    result = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.DeleteOriginalItemControl.NO.ToolTip.Content");
                }
            }

            return result;
        }

        /// <summary>
        /// Writing back through this converter throws, so the binding must stay one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Uses the same pattern for IgnoreDuplicationMode; any value other than the two handled below
    /// yields an empty string.
    /// </summary>
    class IgnoreDuplicatesToolTipConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string result = "";

            if ((Braveren.NGStudio.Api.Import.ImportManagement.IgnoreDuplicationMode)value == Braveren.NGStudio.Api.Import.ImportManagement.IgnoreDuplicationMode.IgnoreDuplication)
            {
                if (parameter.ToString() == "toolTipCaption")
                {
                    result = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.IgnoreDuplicatesItemControl.YES.ToolTip.Caption");
                }
                if (parameter.ToString() == "toolTipContent")
                {
                    result = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.IgnoreDuplicatesItemControl.YES.ToolTip.Content");
                }
            }

            // Autorename is paired with the NO resource keys, while IgnoreDuplication above uses
            // the YES keys.
            if ((Braveren.NGStudio.Api.Import.ImportManagement.IgnoreDuplicationMode)value == Braveren.NGStudio.Api.Import.ImportManagement.IgnoreDuplicationMode.Autorename)
            {
                if (parameter.ToString() == "toolTipCaption")
                {
                    result = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.IgnoreDuplicatesItemControl.NO.ToolTip.Caption");
                }
                if (parameter.ToString() == "toolTipContent")
                {
                    result = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.IgnoreDuplicatesItemControl.NO.ToolTip.Content");
                }
            }

            return result;
        }

        /// <summary>
        /// As with the other two converters, there is no reverse conversion.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }  
}
