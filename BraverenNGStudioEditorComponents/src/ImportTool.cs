/*
 * Implements the import tool service: Open shows the import editor as a modal window owned by the
 * main window and returns once it closes. Around that call it suspends the focused clipboard
 * manager, deactivates the current desktop editor in johansson UI mode and prepares the import
 * model and control-panel settings; afterwards it restores them and raises ImportToolClosed.
 * Collection name and stop-motion path are stored by setters and applied on the next Open, while
 * _dialogIsOpen tells whether the dialog is showing.
 */
using System;
using Braveren.NGStudio.Api.Import;
using Braveren.NGStudio.Api.Import.ImportManagement;
using System.Windows;
using Braveren.AppFramework.WPF;
using System.Windows.Input;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.NGStudio.JohanssonTools;
using Braveren.AppFramework;
using DebugLog = CyriRel.DebugLog;
using System.Text;
using Braveren.NGStudio.EditorComponents.Import.Browser;
using System.IO;

namespace Braveren.NGStudio.EditorComponents.Import
{
	public class ImportTool : IImportTool, IPublicInterface
	{
        #region Private Fields

        private IModel _importModel;
        private bool _dialogIsOpen = false;
        /// <summary>
        /// Kept across calls until replaced; an empty value leaves the control panel's current
        /// collection unchanged.
        /// </summary>
        private string _currentCollectionName;
        private bool _johanssonUIMode = false;
        /// <summary>
        /// Only set for paths that exist, so a missing file leaves the previous path in place; it
        /// reaches the model only in stop-motion mode.
        /// </summary>
        private string _stopMotionProjectFile; 
        private IStatistics _Statistics = null;

        #endregion 

        #region IImportTool Implementation

        public event System.Action ImportToolClosed;

		/// <summary>
		/// Returns the open flag as it stands on exit: false after a normal close, after a blocked
		/// start, or after an error.
		/// </summary>
		public bool Open(ImportMode importMode, bool johanssonUIMode)
		{
            // The focused clipboard manager is switched off for the whole dialog and switched back
            // on at each exit below, including the early return for a running import.
            ClipboardManager mine = null;
            if (ClipboardManager.FocusedManager != null)
            {
                mine = ClipboardManager.FocusedManager;
                mine.Deactivate();
            }

            _johanssonUIMode = johanssonUIMode;

            try
            {
                // The model is taken from the registry first and kept in the field so that Clear
                // can shut it down.
                _importModel = PublicInterface.Get<IImportModel>();

                // an import is still running
                var importModel = _importModel as IImportModel;
                // A running import manager blocks the open: an error box is shown and the method
                // returns without raising ImportToolClosed. If ShowError throws for a missing
                // IErrorHandler, the catch below handles it and the event does fire.
                if (importModel != null && importModel.ImportManager != null && importModel.ImportManager.IsRunning)
                {
                    ShowError();
                    if (mine != null)
                    {
                        mine.Activate();
                    }
                    // _dialogIsOpen is not set yet here, so false is returned unless the dialog is
                    // already open.
                    return _dialogIsOpen;
                }

                // When no model is registered, one is created through
                // ClassTypeImplementingInterface and initialized before use.
                if (_importModel == null)
                {
                    _importModel = ClassTypeImplementingInterface.CreateInstance<IImportModel>();
                    _importModel.Initialize(new MVCInfo());
                    importModel = _importModel as IImportModel;
                }

                // if this is a stop motion project, then set the file path in the model object
                if (importModel != null && importMode == ImportMode.StopMotion)
                {
                    importModel.StopMotionProjectFilePath = _stopMotionProjectFile;
                }

                // These control-panel defaults apply only when johanssonUIMode is false, and
                // IgnoreDuplication is reset only on the adapter's first run.
                if (_johanssonUIMode == false)
                {
                    ImportControlPanelAdapter.Instance.ImportAsAnimation = ImportAsAnimationMode.AnalyzeMotion;
                    if (ImportControlPanelAdapter.Instance.FirstTimeRunning)
                    {
                        ImportControlPanelAdapter.Instance.IgnoreDuplication = IgnoreDuplicationMode.ViewAllFiles;
                    }
                }

                if (!String.IsNullOrEmpty(_currentCollectionName))
                    ImportControlPanelAdapter.Instance.CurrentCollection = _currentCollectionName;

                // Get MainWindow
                Window mainWindow = Application.Current.MainWindow;
                // Only a bool true stored under "minimize" triggers the window handling below; any
                // other value skips it.
                object minimizeValue = Application.Current.Properties["minimize"];

                // Deactivate studio editpanel
                SetActivationToEditors(false);

                if (_johanssonUIMode == false && minimizeValue is bool && (bool)minimizeValue == true)
                {
                    // force the window to load before it is hidden, otherwise it will not be shown since WPF window api framework requirements on click
                    double originalOpacity = mainWindow.Opacity;
                    mainWindow.Opacity = 0;
                    mainWindow.Show();
                    mainWindow.Hide();
                    mainWindow.Opacity = originalOpacity;
                }

                // Set just before the modal dialog, so IsImporterRunning reports true only while
                // it is shown.
                _dialogIsOpen = true;

                // Clear the project bin tag
                BraverenStudio.ImportProjectBinsTag = String.Empty;

                // START ME UP!
                ImportEditor importEditor = new ImportEditor(importMode, _johanssonUIMode);
                // Each mouse press inside the import window is reported as user activity; the
                // handler is removed after ShowDialog returns.
                importEditor.PreviewMouseDown += new MouseButtonEventHandler(Importer_PreviewMouseDown);
                importEditor.ShowInTaskbar = false; 
                importEditor.Owner = mainWindow;
                importEditor.ShowDialog();
               
                importEditor.PreviewMouseDown -= new MouseButtonEventHandler(Importer_PreviewMouseDown);

                // reactivate active editor
                SetActivationToEditors(true);

                _dialogIsOpen = false;
            
            }
            catch (Exception ex)
            {
                // The exception is logged and the open state is reset; the closed event still fires
                // and the clipboard manager is still reactivated below.
                _dialogIsOpen = false;
                SetActivationToEditors(true);
                string exceptionDetail =
                    string.Format("==========================================={0}Import Tool Error: {0}{0}{1}{0}{0}{2}{0}{0}{3}{0}==========================================={0}",
                    Environment.NewLine, ex.GetType().ToString(), ex.Message, ex.StackTrace);
                DebugLog.Trace(DebugLog.UIUser, CyriRel.DebugLog.ErrorLevel, exceptionDetail);
            }

            // Raised after a normal close and after a caught exception, before the clipboard
            // manager is reactivated.
            if (ImportToolClosed != null)
            {
                ImportToolClosed.Invoke();
            }

            if (mine != null)
            {
                mine.Activate();
            }
            
            return _dialogIsOpen;
        }

        /// <summary>
        /// Acts only when johanssonUIMode is true and the current editor's IsActive differs from
        /// the requested value; activating sets IsActive, deactivating calls Deactivate.
        /// </summary>
        private void SetActivationToEditors(bool toActivate)
        {
            // Deactivate studio editpanel
            IDesktop desktop = PublicInterface.Get<IDesktop>();
            if (_johanssonUIMode
                && desktop != null
                && desktop.CurrentEditor != null
                && desktop.CurrentEditor.IsActive != toActivate)
            {
                if (toActivate)
                {
                    desktop.CurrentEditor.IsActive = toActivate;
                }
                else
                {
                    // inactivate current editor
                    desktop.CurrentEditor.Deactivate();
                }
            }
        }

		private void ShowError()
		{
			string text = LocalizationTools.LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.ImportTool.ImportStillInProgressMessageFirstLine");
			text += Environment.NewLine;
			text += LocalizationTools.LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.ImportTool.ImportStillInProgressMessageSecondLine");
			
			IErrorHandler handler = PublicInterface.Get<IErrorHandler>();
			if (handler == null)
				throw new InvalidOperationException("IErrorHandler implementation is not found");
			
            handler.ReportModalError(
                Application.Current.MainWindow, //window, 
                "Importer",                 //bundleID,
				text,			     //text, 
                LocalizationTools.LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.ImportTool.ImportStillInProgressMessageTitle")); //title);
		    
		}

        /// <summary>
        /// for backward compatability / backward compatability calls the new function with activation of editors 
        /// </summary>
        /// <param name="importMode"></param>
        /// <returns></returns>
        public bool Open(ImportMode importMode)
        {
            // This overload always passes true, so the control-panel defaults and the minimize
            // handling of the two-argument Open are skipped.
            return Open(importMode, true); // get the defualt way
        }

        public void SetCurrentCollectionName(String name)
        {
            _currentCollectionName = name;
        }

        public void SetStopMotionProjectFile(string filePath)
        {
            if (File.Exists(filePath))
            { _stopMotionProjectFile = filePath; }
        }

        /// <summary>
        /// Shuts down the model held since the last Open, if any.
        /// </summary>
        public void Clear()
        {
            if (_importModel != null)
            {
                _importModel.Shutdown();
            }
        }

        public bool IsImporterRunning()
        {
            return _dialogIsOpen;
        }

        public string Description
        {
            get 
            {
                return "Import tool";
            }
        }

        private void Importer_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The statistics service is looked up lazily and retried on each press until it is
            // found.
            if (_Statistics == null)
            {
                _Statistics = PublicInterface.Get<IStatistics>();
                if (_Statistics == null)
                {
                    return;
                }
            }
            _Statistics.ReportUptimeActivity(ActivityType.KeyAndMouse);
        }
        #endregion
    } 
}
