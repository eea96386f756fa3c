using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.Device.Preview
{
    /// <summary>
    /// The preview shown while no device view is: published by ImportExtenderRegistration and
    /// created by ImportModel.
    /// </summary>
    public interface IPreviewModel : IPublicInterface
    {
    }
}
