/*
 * Pairs a frame object with the InjectArea it should appear in. InjectedFrameSearcher looks frames
 * up by that area.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Import.Device.BaseControls
{
    public class InjectedFrame
    {
        public InjectArea Area { get; set; }
        public object Frame { get; set; }
    }
}
