/*
 * Public interface exposing one read-write selected Tag for a project bins tag tree.
 */
using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.MediaBrowser;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive
{
    public interface IProjectBinsTagTreeModel : IPublicInterface
    {
        Tag SelectedTag { get; set; }
    }
}
