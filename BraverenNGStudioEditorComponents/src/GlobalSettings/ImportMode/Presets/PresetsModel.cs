/*
 * Holds a capture profile for import-mode presets and exposes it through the presets model
 * interface with a fixed description.
 */
namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.Presets
{
    using Braveren.NGStudio.EditorComponents.Import.CaptureManagement;

    public class PresetsModel : Braveren.AppFramework.WPF.Model, Braveren.AppFramework.IPublicInterface, IPresetsModel
    {
        public string Description => "Presets Model";

        /// <summary>
        /// Auto-property with no logic of its own; it can be set to null.
        /// </summary>
        public CaptureProfile Profile { get; set; }
    }
}
