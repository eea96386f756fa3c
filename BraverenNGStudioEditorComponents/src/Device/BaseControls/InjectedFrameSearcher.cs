/*
 * A one-way value converter. It takes an element as the value and an InjectArea as the converter
 * parameter, finds the PreviewFrameControl named "Peview_PART" in that element's logical tree, and
 * returns the Frame of its injected frame for that area. It returns null when the value is null,
 * the lookup is unsupported, no such control exists, the parameter is not an InjectArea, or no
 * frame matches.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Braveren.NGStudio.EditorComponents.Import.Device.BaseControls
{
    class InjectedFrameSearcher : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return null;
            var control = value as DependencyObject;
            PreviewFrameControl previewControl = null;
            try
            {
                // FindLogicalNode searches the element and its logical descendants for the name. A
                // NotSupportedException ends the conversion with null instead of failing the
                // binding.
                previewControl = LogicalTreeHelper.FindLogicalNode(control, "Peview_PART") as PreviewFrameControl;
            }
            catch (NotSupportedException)  // there are some device controls that don't support the LogicalTreeHelper
            {
                return null;
            }
            if (previewControl != null && parameter is InjectArea)
            {
                InjectArea reqArea = (InjectArea) parameter;
                // If several injected frames share an area, the first one in collection order
                // wins.
                InjectedFrame frame = previewControl.InjectedFrames.FirstOrDefault(f => f.Area == reqArea);
                if (frame != null)
                    return frame.Frame;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back always throws, so only one-way bindings can use this converter.
            throw new NotSupportedException();
        }
    }

}
