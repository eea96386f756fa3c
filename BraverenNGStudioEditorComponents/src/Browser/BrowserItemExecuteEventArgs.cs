/*
 * Event data that hands a handler the list of import objects it was constructed with; the list is
 * stored by reference and exposed through the getter-only ExecutedItems.
 */
using System;
using System.Collections.Generic;

namespace Braveren.NGStudio.EditorComponents.Import.Browser
{
    public class BrowserItemExecuteEventArgs : EventArgs
    {
        private IList<IImportObject> _importItems;
        public BrowserItemExecuteEventArgs(IList<IImportObject> items)
        {
            _importItems = items;
        }

        #region Properties
        public IList<IImportObject> ExecutedItems
        {
            get { return _importItems; }
        }
        #endregion
    }
}
