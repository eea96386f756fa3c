using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Import.TAU
{
    /// <summary>
    /// Test-automation report of the imports.
    /// </summary>
    public interface ITAU_ImportModel : IPublicInterface
    {
    }
}
