/*
 * Offers a folder picker window built on a file-system tree that lists the fixed drives and the
 * root special folders. The caller can preselect a folder through InitialSelectedFolder and reads
 * the choice with GetCurrentSelectedFolder once DialogResult is true. OK closes the dialog only
 * after a file has been created in the chosen folder; that probe file is deleted afterwards. If
 * access to the folder is denied, a modal error is reported and the dialog stays open. Close and
 * Cancel both set DialogResult to false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;

using Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell;
using Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.FileSystem;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.Controls.Dialog
{
    /// <summary>
    /// Interaction logic for FolderDialog.xaml
    /// </summary>
    public partial class FolderDialog : Window
    {
        private string _initialSelectedFolder = null;
        private TreeShellProvider _treeShellHelper = null;
        
        public FolderDialog()
        {
            this.InitializeComponent();

            // Only drives reporting DriveType.Fixed are offered, so removable, network and optical
            // drives are left out.
            List<string> fixedDrives = new List<string>();
            foreach (DriveInfo driveInfo in DriveInfo.GetDrives())
            {
                if (driveInfo.DriveType == DriveType.Fixed)
                {
                    fixedDrives.Add(driveInfo.Name);
                }
            }

            // The dispatcher of the thread that constructs the dialog is handed to the tree
            // provider.
            System.Windows.Threading.Dispatcher dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            this._treeShellHelper = new FSTreeShellProvider("FolderDialog", null, false, fixedDrives, null, null, FileSystemUtil.GetRootSpecialFolders(), dispatcher);
            // The provider is filled before its folder list is bound to the tree control below.
            this._treeShellHelper.Reload();
            this._treeShellHelper.IsEditAllowed = true;
            this.treeShellControl.DataContext = this._treeShellHelper.GetFolderList();
            this.treeShellControl.moreButton.Visibility = Visibility.Collapsed;
            this.treeShellControl.Focus();
        }

        public string InitialSelectedFolder
        {
            get { return _initialSelectedFolder; }
            set
            {
                // Selection runs only when the value changes, so setting the same path twice
                // selects once. Setting null also skips it.
                if (_initialSelectedFolder != value)
                {
                    _initialSelectedFolder = value;
                    _treeShellHelper.SelectFolder(_initialSelectedFolder, "");
                }
            }
        }

        /// <summary>
        /// Close button was clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnCloseClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// sent, if TopGrid gets the mouse and a click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnTopGridMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing and dragging on the top grid moves the window.
            this.DragMove();
        }

        /// <summary>
        /// Dialog was loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Selection is repeated once the window has loaded, using whatever preselection was
            // set before.
            if (!string.IsNullOrEmpty(_initialSelectedFolder))
            {
                this._treeShellHelper.SelectFolder(_initialSelectedFolder, "");
            }
        }

        public string GetCurrentSelectedFolder()
        {
            // With no displayed folder the result is the empty string, and OK then does nothing.
            FolderItem folderItem = this._treeShellHelper.DisplayedFolder;
            if (folderItem != null)
            {
                return folderItem.Identifier;
            }
            return string.Empty;
        }

        private void OnNewFolderClick(object sender, RoutedEventArgs e)
        {
            // The new folder is created inside the folder currently displayed.
            this._treeShellHelper.CreateNewFolder(_treeShellHelper.DisplayedFolder);
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            string selectedFolder = GetCurrentSelectedFolder();

            if (!string.IsNullOrEmpty(selectedFolder))
            {
                // try to write a dummy file to check read/write access for a later stage
                string testFile = string.Format(@"{0}\access.acs", selectedFolder);
                // Starts true and is cleared only by IO and access-denied errors. Any other
                // exception is swallowed and the dialog still closes with true.
                bool hasReadWriteAccess = true;
                FileStream testStream = null;
                try
                {
                    // FileMode.Create creates or truncates the file. Example: for "D:\Media" the
                    // probe is "D:\Media\access.acs"; an existing file of that name is truncated
                    // here and deleted below.
                    testStream = new FileStream(testFile, FileMode.Create, FileAccess.Write);
                }
                catch (Exception ex)
                {
                    if ((ex is IOException) || (ex is System.UnauthorizedAccessException))
                    {
                        hasReadWriteAccess = false;
                        IErrorHandler errorHandler = PublicInterface.Get<IErrorHandler>();
                        // Without an error handler this throws from inside the catch block; the
                        // finally block still closes the stream.
                        if (errorHandler == null)
                            throw new InvalidOperationException("IErrorHandler implementation is not found");
                        errorHandler.ReportModalError(null, "Importer",
                                                    StringTranslator.GetString("Desktop.StorageSettings.NoPermissionWarningString1"),
                                                    StringTranslator.GetString("Braveren.NGStudio.EditorComponents.Import.GlobalSettings.NameSettings.Desktop.ImportFileNameDefault"));
                    }
                }
                finally
                {
                    // The stream is closed before the delete so its handle no longer holds the
                    // file.
                    if (testStream != null)
                    {
                        testStream.Close();
                    }
                }

                // Failures while deleting are ignored, so a leftover probe file does not stop the
                // dialog from closing.
                if (File.Exists(testFile))
                {
                    try
                    {
                        File.Delete(testFile);
                    }
                    catch (IOException) { }
                    catch (UnauthorizedAccessException) { }
                }

                // On failure the dialog stays open so another folder can be chosen.
                if (hasReadWriteAccess)
                {
                    this.DialogResult = true;
                    this.Close();
                }
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
