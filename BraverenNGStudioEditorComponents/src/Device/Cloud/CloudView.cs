/*
 * The view for CloudModel, hosting a web browser inside a CloudControl. A provider change
 * navigates the browser to the model's provider URL and disables the model action. Navigated marks
 * the page as loaded. LoadCompleted enables the action only on pages whose path contains
 * "/MediaStore". Navigating to a path ending in "/Shared/Complete" starts download and import.
 * StartButtonClicked clicks the page's "start" element. Initialize depends on _model already being
 * set through the Model setter by the time its own body runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using mshtml;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.ULServices;

namespace Braveren.NGStudio.EditorComponents.Import.Device.Cloud
{
    public class CloudView : DeviceView
    {
        public const string ViewId = "CloudView";
        private CloudControl _userControl;

        private CloudModel _model;

        public CloudView()
        {
            _userControl = new CloudControl();
        }

        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);

            _model.ProviderSelectionChanged += OnProviderSelectionChanged;
            _model.StartButtonClicked += OnStartButtonClicked;

            _userControl.DataContext = this.Model;
            // The page counts as not loaded until the first Navigated event arrives.
            _model.IsPageLoaded = false;
            _userControl.WebBrowser.Navigating += OnWebBrowserNavigating;
            _userControl.WebBrowser.LoadCompleted += OnWebBrowserLoadCompleted;
            _userControl.WebBrowser.Navigated += OnWebBrowserNavigated;
        }

        public override void Shutdown()
        {
            _model.ProviderSelectionChanged -= OnProviderSelectionChanged;
            _model.StartButtonClicked -= OnStartButtonClicked;

            _userControl.WebBrowser.Navigating -= OnWebBrowserNavigating;
            _userControl.WebBrowser.LoadCompleted -= OnWebBrowserLoadCompleted;
            _userControl.WebBrowser.Navigated -= OnWebBrowserNavigated;
            // Browser and model handlers are removed before base.Shutdown. The control is then
            // detached from the model and released.
            base.Shutdown();
            if (_userControl != null)
            {
                _userControl.DataContext = null;
                _userControl = null;
            }
        }

        private void OnStartButtonClicked(object sender, EventArgs e)
        {
            // If no document is loaded yet, the request to click is ignored.
            IHTMLDocument2 htmlDocument = (IHTMLDocument2)_userControl.WebBrowser.Document;
            if (htmlDocument == null)
                return;
            // Looks up the page element named "start" through the document's all collection; if it
            // is missing, nothing is clicked.
            IHTMLElement btnStart = htmlDocument.all.item("start", Type.Missing) as IHTMLElement;
            if (btnStart == null)
                return;
            btnStart.click();
        }

        private void OnWebBrowserNavigating(object sender, NavigatingCancelEventArgs e)
        {
            if (e == null || e.Uri == null || e.Uri.LocalPath == null || _model == null)
            {
                return;
            }
            // Only a path ending exactly in "/Shared/Complete" starts the download and import. For
            // example, "/x/Shared/Complete" matches but "/x/Shared/CompleteView" does not.
            if (e.Uri.LocalPath.EndsWith("/Shared/Complete"))
            {
                _model.StartDownloadAndImport();
            }
        }

        private void OnWebBrowserNavigated(object sender, NavigationEventArgs e)
        {
            _model.IsPageLoaded = true;
        }

        private void OnWebBrowserLoadCompleted(object sender, NavigationEventArgs e)
        {
            // Uses a substring match, so a path such as "/MediaStore/Browse" enables the action
            // and any other page disables it.
            _model.SetModelActionEnabled(e.Uri.LocalPath.Contains("/MediaStore"));
        }

        private void OnProviderSelectionChanged(object sender, EventArgs e)
        {
            if (_model != null && _userControl != null)
            {
                _userControl.WebBrowser.Navigate(_model.ProviderURL);
                // The flags are reset right after navigation is requested. Navigated and
                // LoadCompleted set them again for the new page.
                _model.IsPageLoaded = false;
                _model.SetModelActionEnabled(false);
            }
        }

        #region IView Members

        public override IModel Model
        {
            set
            {
                base.Model = value;
                // The cast yields null for a model that is not a CloudModel. The handlers that
                // check _model then do nothing, while the others would fail.
                _model = Model as CloudModel;
            }
        }

        public override string ViewName
        {
            get { return ViewId; }
        }

        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }
        #endregion

    }
}
