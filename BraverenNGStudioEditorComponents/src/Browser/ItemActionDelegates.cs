/*
 * Delegate types for building an item's action list, running an action by tag against a source
 * model, and resolving an import object from a string id.
 */
using System.Collections.Generic;

namespace Braveren.NGStudio.EditorComponents.Import.Browser
{
    public delegate List<ItemAction> CreateItemActionsCallback(IImportObject item, ItemAction action);

    public delegate void ItemActionCallback(IImportObject item, string tag, IImportSourceModel model);

    public delegate IImportObject GetImportObjectDelegate(string id);
}
