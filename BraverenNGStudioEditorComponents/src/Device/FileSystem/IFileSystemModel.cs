using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.Device.FileSystem
{
    /// <summary>
    /// The file system device model, published by ImportExtenderRegistration and created by ImportModel.
    /// </summary>
    public interface IFileSystemModel : IPublicInterface
    {
    }
}
