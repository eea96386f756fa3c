/*
 * Shows a device and folder tree next to a browser pane, and binds both, along with the thumbnail,
 * check and statistics controls, to the model's source model. Picking a folder in the tree sets
 * the tree header and then either loads that device's items or shows a message in the browser
 * pane, depending on the model's device check and read result. When the model raises Refreshed, a
 * background BrowserRefresh rebuilds the tree, and the control then reselects the folder that was
 * shown before. While the refresh runs, a shared flag makes tree selections and further refresh
 * requests be ignored. Handlers on the model's tree shell helper are replaced on each Activate and
 * removed on Diactivate.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Braveren.AppFramework;
using Braveren.NGStudio.JohanssonTools;
using Braveren.LocalizationTools;
using Braveren.PinnacleServices;
using Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell;
using Braveren.NGStudio.EditorComponents.Import.Browser;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.VolumeManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.Browser.Controls;

namespace Braveren.NGStudio.EditorComponents.Import.Device.DVDBD
{
    /// <summary>
    /// Interaction logic for DVDBDControl.xaml
    /// </summary>
    public partial class DVDBDControl : UserControl
    {
        /// <summary>
        /// Created once in the constructor with skin styles and centred wrapped text;
        /// ShowBrowserMessage puts it in place of the browser's items, and UpdateBrowserText takes
        /// it out again.
        /// </summary>
        private TextBlock _browserMessageTextBlock;

        /// <summary>
        /// Set by OnRefreshStarted and cleared at the end of OnRefreshFinished; while true,
        /// OnTreeShellHelper_SelectedFolderChanged and OnModelRefreshed do nothing.
        /// </summary>
        private bool _refreshRuning = false;

        /// <summary>
        /// Identifier of the folder shown when a refresh began, or empty if none was shown;
        /// OnRefreshFinished selects it again if the rebuilt tree still has it.
        /// </summary>
        private string _savePath = String.Empty;

        public DVDBDControl()
        {
            InitializeComponent();
            ResDebug.wPrintf(918u, 0u, "DVDBDControl.Ctor START\n");

            _browserMessageTextBlock = new TextBlock();
            // FindResource throws if a key is missing; the 'as' casts give null for a resource of
            // another type, while the font size cast needs a boxed double.
            _browserMessageTextBlock.Style =  this.FindResource("Skin02_TextBlockStyle") as Style;
            _browserMessageTextBlock.Foreground = this.FindResource("Skin02_ImportGeneralTextNormal_Brush") as Brush;
            _browserMessageTextBlock.FontSize = (double)this.FindResource("Skin02_Header_FontSize");
            _browserMessageTextBlock.TextWrapping = TextWrapping.Wrap;
            _browserMessageTextBlock.IsHyphenationEnabled = false;
            _browserMessageTextBlock.TextAlignment = TextAlignment.Center;

            ResDebug.wPrintf(918u, 0u, "DVDBDControl.Ctor END\n");
        }

        /// <summary>
        /// Null whenever DataContext is unset or is not a DVDBDModel; members that use it without a
        /// check need the model to be set already.
        /// </summary>
        private DVDBDModel Model
        {
            get
            {
                return DataContext as DVDBDModel;
            }
        }

        private ImportSourceModel SourceModel
        {
            get
            {
                return Model.SourceModel;
            }
        }

        /// <summary>
        /// The tree control stores the path and, once it has a tree shell helper, passes it on to
        /// that helper's SelectFolder.
        /// </summary>
        public void SelectCurrentDevice()
        {
            ResDebug.wPrintf(918u, 0u, "DVDBDControl.SelectCurrentDevice START\n");

            string savedCurrentDevicePath = Model.CurrentDevicePath;
            _treeControl.SelectItem(savedCurrentDevicePath);

            ResDebug.wPrintf(918u, 0u, "DVDBDControl.SelectCurrentDevice END\n");
        }

        /// <summary>
        /// Passing null removes any message element, so the browser shows its own items again, or
        /// this text when it has none.
        /// </summary>
        public void UpdateBrowserText(string text)
        {
            _browserControl.ShowExternalUIElement(null);
            _browserControl.NoItemsText = text;
        }

        public void ShowBrowserMessage(string message)
        {
            ResDebug.wPrintf(918u, 0u, "DVDBDControl.ShowBrowserMessage START\n");

            _browserMessageTextBlock.Text = message;
            _browserControl.ShowExternalUIElement(_browserMessageTextBlock);

            ResDebug.wPrintf(918u, 0u, "DVDBDControl.ShowBrowserMessage END\n");
        }

        public void SetBrowserPurchaseState(bool isState)
        {
            _browserControl.SetPurchaseBluRayState(isState);
        }

        public void SetTreeViewState(bool isVisible)
        {
            ImportTopFrame.ShowTreeView = isVisible;
        }

        /// <summary>
        /// The first part is the key under the Device.DVD namespace when GetIPPRegistration is
        /// false or the edition is Std or Plus, and the Device.DVDBD key otherwise; the two parts
        /// are joined with one space, so "A" and "B" give "A B".
        /// </summary>
        public string GetFileSystemReadResultMessage()
        {
            string firstPart = String.Empty;
            if (!BraverenStudio.GetIPPRegistration() || BraverenStudio.IsPinnacleTypeStdOrPlus())
            {
                firstPart = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Device.DVD.DVDBDReadResult.FileSystem.Part1");
            }
            else
            {
                firstPart = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Device.DVDBD.DVDBDReadResult.FileSystem.Part1");
            }

            string secondPart = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Device.DVDBD.DVDBDReadResult.FileSystem.Part2");
            return String.Format("{0} {1}", firstPart, secondPart);
        }

        /// <summary>
        /// Rebinds the child controls only when the new context is a DVDBDModel that has a source
        /// model; in any other case the children keep their previous contexts.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ResDebug.wPrintf(918u, 0u, "DVDBDControl.OnDataContextChanged START\n");

            if (Model != null && Model.SourceModel != null)
            {
                _treeControl.DataContext = Model.SourceModel;

                _treeControl.TreeShellControl.moreButton.Visibility = Visibility.Collapsed;
                _browserControl.DataContext = Model.SourceModel;
                _thumbnailsResizerControl.DataContext = Model.SourceModel;
                _checkControl.DataContext = Model.SourceModel;
                _statisticsControl.DataContext = Model.SourceModel;
            }

            ResDebug.wPrintf(918u, 0u, "DVDBDControl.OnDataContextChanged END\n");
        }

        /// <summary>
        /// Only reattaches the model's tree shell helper and its handlers; device selection and
        /// messages come from the view.
        /// </summary>
        public void Activate()
        {
            UpdateTreeView();
        }

        /// <summary>
        /// Needs a non-null Model, since the source model is cleared without a check; the next
        /// Activate subscribes again.
        /// </summary>
        public void Diactivate()
        {
            ResDebug.wPrintf(918u, 0u, "DVDBDControl.Diactivate START\n");
            UnSubscribeTreeShellHelperEvents();
            Model.SourceModel.ClearAll();
            ResDebug.wPrintf(918u, 0u, "DVDBDControl.Diactivate END\n");
        }

        /// <summary>
        /// Removing the handlers before adding them means repeated activations leave one
        /// subscription of each handler, because -= does nothing for a handler that is not
        /// attached.
        /// </summary>
        private void UpdateTreeView()
        {
            if (Model != null)
            {
                UnSubscribeTreeShellHelperEvents();
                _treeControl.TreeShellHelper = Model.TreeShellHelper;
                SubscribeTreeShellHelperEvents();
            }
        }

        /// <summary>
        /// Refreshed is subscribed only when a tree shell helper exists, so a model without one
        /// never starts a background refresh here.
        /// </summary>
        private void SubscribeTreeShellHelperEvents()
        {
            ResDebug.wPrintf(918u, 0u, "DVDBDControl.SubscribeTreeShellHelperEvents START\n");

            if (Model != null && Model.TreeShellHelper != null)
            {
                Model.TreeShellHelper.SelectedFolderChanged += OnTreeShellHelper_SelectedFolderChanged;
                Model.Refreshed += OnModelRefreshed;
            }

            ResDebug.wPrintf(918u, 0u, "DVDBDControl.SubscribeTreeShellHelperEvents END\n");
        }

        private void UnSubscribeTreeShellHelperEvents()
        {
            ResDebug.wPrintf(918u, 0u, "DVDBDControl.UnSubscribeTreeShellHelperEvents START\n");

            if (Model != null && Model.TreeShellHelper != null)
            {
                Model.Refreshed -= OnModelRefreshed;
                Model.TreeShellHelper.SelectedFolderChanged -= OnTreeShellHelper_SelectedFolderChanged;
            }

            ResDebug.wPrintf(918u, 0u, "DVDBDControl.UnSubscribeTreeShellHelperEvents END\n");
        }

        /// <summary>
        /// The header follows every non-null selection, but the model is reloaded only for a
        /// non-empty identifier other than the current device path, so selecting the current device
        /// again does not read it a second time.
        /// </summary>
        private void OnTreeShellHelper_SelectedFolderChanged(FolderItem item)
        {
            ResDebug.wPrintf(918u, 0u, "DVDBDControl.OnTreeShellHelper_SelectedFolderChanged START\n");

            if (!_refreshRuning)
            {
                if (item != null)
                {
                    ImportTopFrame.SetTreeViewHeader(item.Identifier);
                }

                if (item != null && !item.Identifier.Equals(String.Empty) && item.Identifier != Model.CurrentDevicePath)
                {
                    UpdateModel(item.Identifier);
                }
            }

            ResDebug.wPrintf(918u, 0u, "DVDBDControl.OnTreeShellHelper_SelectedFolderChanged END\n");
        }

        /// <summary>
        /// When CheckForDevice fails, the message is chosen in order: a FileSystem read result
        /// first, then a generic error for a path that IsActualDevice accepts, else a folder error;
        /// FindItems runs only after a successful check.
        /// </summary>
        private void UpdateModel(string devicePath)
        {
            ResDebug.wPrintf(918u, 0u, "DVDBDControl.UpdateModel START\n");

            ImportTopFrame.SetTreeViewHeader(devicePath);

            if (!Model.CheckForDevice(devicePath))
            {
                if (Model.ReadResult == DVDBDReadResult.FileSystem)
                {
                    ShowBrowserMessage(GetFileSystemReadResultMessage());
                }
                else if (Model.IsActualDevice(devicePath))
                {
                    ShowBrowserMessage(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Device.DVDBD.DVDBDReadResult.Error"));
                }
                else
                {
                    ShowBrowserMessage(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Device.DVDBD.DVDBDReadResult.FolderError"));
                }
                return;
            }

            Model.FindItems();

            ResDebug.wPrintf(918u, 0u, "DVDBDControl.UpdateModel END\n");
        }

        /// <summary>
        /// Each call builds a new BrowserRefresh with this control's handlers and starts it in the
        /// background; a call made while one is running returns before _savePath is touched.
        /// </summary>
        private void OnModelRefreshed(object sender, EventArgs e)
        {
            ResDebug.wPrintf(918u, 0u, "DVDBDControl.OnModelRefreshed START\n");

            if (_refreshRuning)
            {
                return;
            }

            if (Model.TreeShellHelper.DisplayedFolder != null)
            {
                _savePath = Model.TreeShellHelper.DisplayedFolder.Identifier;
            }
            else
            {
                _savePath = String.Empty;
            }

            var treeShellControl = _treeControl.TreeShellControl;
            var browserRefresh = new BrowserRefresh(Model.TreeShellHelper, treeShellControl);
            browserRefresh.RefreshStarted += OnRefreshStarted;
            browserRefresh.RefreshFinished += OnRefreshFinished;
            browserRefresh.BrowserUpdated += OnBrowserUpdated;
            browserRefresh.BackgroundExecute();

            ResDebug.wPrintf(918u, 0u, "DVDBDControl.OnModelRefreshed END\n");
        }

        private void OnRefreshStarted(string message)
        {
            _refreshRuning = true;
        }

        /// <summary>
        /// The flag is cleared only after SelectFolder, so any SelectedFolderChanged that
        /// SelectFolder raises synchronously is skipped and does not reload the model.
        /// </summary>
        private void OnRefreshFinished(string message)
        {
            ResDebug.wPrintf(918u, 0u, "DVDBDControl.OnRefreshFinished START\n");

            if (Model.TreeShellHelper.GetFolder(_savePath) != null)
            {
                Model.TreeShellHelper.SelectFolder(_savePath, String.Empty);
            }

            _refreshRuning = false;

            ResDebug.wPrintf(918u, 0u, "DVDBDControl.OnRefreshFinished END\n");
        }

        private void OnBrowserUpdated(string message)
        {
        }

        /// <summary>
        /// Writes the message into the statistics control's progress text.
        /// </summary>
        private void DisplayStatus(string message)
        {
            _statisticsControl.progressText.Text = message;
        }

        /// <summary>
        /// Called from DVDBDView.Shutdown before the view drops the control; after the DataContext
        /// is cleared, Model is null, so OnDataContextChanged leaves the child bindings alone.
        /// </summary>
        public void PrepareShutdown()
        {
            Peview_PART = null;

            this.DataContext = null;

            _browserControl = null;
            ImportTopFrame = null;


            _browserMessageTextBlock = null;

            _volumeControl = null;
        }
    }

    /// <summary>
    /// Carries a selected node path in a public field that callers set after construction.
    /// </summary>
    class TreeClickEventArgs : EventArgs
    {
        public string SelectedNodePath;

        public TreeClickEventArgs()
        {
        }
    }
}
