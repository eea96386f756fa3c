using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.Device.Preview
{
    /// <summary>
    /// Model of the message preview; the text itself is set on its PreviewView by ImportView.
    /// </summary>
    public class PreviewModel : Model, IPreviewModel
    {
    }
}
