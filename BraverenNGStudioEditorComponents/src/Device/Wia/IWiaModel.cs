using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.Device.Wia
{
    /// <summary>
    /// The WIA camera/scanner device model.
    /// </summary>
    public interface IWiaModel : IPublicInterface
    {
    }
}
