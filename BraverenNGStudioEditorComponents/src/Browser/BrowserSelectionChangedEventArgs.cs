/*
 * Event data that hands a handler the list of import objects it was constructed with; the list is
 * stored by reference, not copied, and exposed through the getter-only SelectedItems.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Import.Browser
{
    public class BrowserSelectionChangedEventArgs : EventArgs
    {
        private IList<IImportObject> _importItems;

        public BrowserSelectionChangedEventArgs(IList<IImportObject> items)
        {
            _importItems = items;
        }

        #region Properties
        public IList<IImportObject> SelectedItems
        {
            get { return _importItems; }
        }
        #endregion
    }
}
