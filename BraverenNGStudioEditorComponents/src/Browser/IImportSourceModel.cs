/*
 * Defines the browser source model: an observable list of the items shown, the item display size,
 * the selected item strings, the asset-type filter and the checked items. It also carries events
 * for executing and selecting items, and two clearing methods.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Braveren.NGStudio.Api.Import.ImportManagement;

namespace Braveren.NGStudio.EditorComponents.Import.Browser
{
    public interface IImportSourceModel
    {
        ObservableCollection<IImportObject> AssetItemView { get; }

        event EventHandler<BrowserItemExecuteEventArgs> BrowserItemExecute;
        event EventHandler<BrowserSelectionChangedEventArgs> BrowserSelectionChanged;

        double ItemDisplaySize { get; set; }
        IList<string> SelectedItems { get; set; }
        ImportItemAssetType VisibleAsset { get; set; }
        CheckCollection CheckedItems { get; }

        void ClearAll();
        void ClearAssetItems();
    }
}
