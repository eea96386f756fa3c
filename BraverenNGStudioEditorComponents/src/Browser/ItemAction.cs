using System;

using Braveren.NGStudio.Api.Import.ImportManagement;

namespace Braveren.NGStudio.EditorComponents.Import.Browser
{
    /// <summary>
    /// Action box for execute an action callback with custom caption tag and label.
    /// </summary>
    public class ItemAction
    {
        // Unique action_box tag.
        public string Tag;
        // The text on the action button.
        public string Label;
        // Applyed asset types.
        public ImportItemAssetType AppliedAssetTypes;
        // A action for the action button.
        public ItemActionCallback ActionCallback;
        // A actions mapper for context menu
        public CreateItemActionsCallback CreateActionsCallback;
    }
}
