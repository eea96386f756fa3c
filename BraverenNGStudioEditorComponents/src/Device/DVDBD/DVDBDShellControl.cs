/*
 * Hosts the TreeShellControl for the device tree and holds the tree shell provider that fills it.
 * Assigning the provider binds the tree to its folder list, and SelectItem passes a path on to the
 * provider.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell;

namespace Braveren.NGStudio.EditorComponents.Import.Device.DVDBD
{
    public partial class DVDBDShellControl : UserControl
    {
        private string _selectedItemPath;

        private ITreeShellProvider _treeShellHelper;

        public DVDBDShellControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// If no provider has been assigned yet, the path is only stored and nothing is selected.
        /// </summary>
        public void SelectItem(string itemPath)
        {
            _selectedItemPath = itemPath;
            if (TreeShellHelper != null)
            {
                TreeShellHelper.SelectFolder(itemPath, String.Empty);
            }
        }

        public ITreeShellProvider TreeShellHelper
        {
            get { return _treeShellHelper; }
            // GetFolderList is called on the new value at once, so assigning null throws.
            set
            {
                _treeShellHelper = value;
                treeShellControl.DataContext = _treeShellHelper.GetFolderList();
            }
        }

        public TreeShellControl TreeShellControl
        {
            get { return treeShellControl; }
        }
    }
}
