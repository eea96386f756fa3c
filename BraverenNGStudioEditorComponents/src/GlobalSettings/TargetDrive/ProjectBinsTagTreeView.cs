namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive
{
    using System.Windows;
    using System.Windows.Input;
    using Braveren.AppFramework.WPF;
    using Braveren.NGStudio.EditorComponents.Import.TaskManagement;
    using Braveren.NGStudio.EditorComponents.MediaBrowser;
    using Braveren.NGStudio.ElromexTools;

    /// <summary>
    /// The Tag Tree View.
    /// </summary>
    public class ProjectBinsTagTreeView : View
    {
        #region Fields
        /// <summary>
        /// THe view identifier.
        /// </summary>
        public const string ViewId = "ProjectBinsTagTreeView";

        /// <summary>
        /// The Tag Tree editor view control.
        /// </summary>
        private ProjectBinsTagTreeViewControl _viewControl;

        /// <summary>
        /// The tag editor configuration hint.
        /// </summary>
        private TagEditorViewConfigHint _config;

        /// <summary>
        /// The tag editor model.
        /// </summary>
        private ProjectBinsTagTreeModel _model;

        /// <summary>
        /// The import model.
        /// </summary>
        private ImportModel _importModel;
        #endregion Fields

        #region Properties
        /// <summary>
        /// Gets the name of the view.
        /// </summary>
        /// <value>The name of the view.</value>
        public override string ViewName
        {
            get
            {
                return ViewId;
            }        
        }

        /// <summary>
        /// Gets the UI element.
        /// </summary>
        /// <value>The UI element.</value>
        public override FrameworkElement UIElement
        {
            get
            {
                return _viewControl;
            }        
        }

        /// <summary>
        /// Configures the specified view hint object.
        /// </summary>
        /// <param name="hint">The <see cref="MvViewHint"/> instance containing the event data.</param>
        /// <returns></returns>
        public override bool Configure(MvViewHint hint)
        {
            TagEditorViewConfigHint castConfig = hint.config as TagEditorViewConfigHint;
            if (castConfig != null)
            {
                _config = castConfig;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the configuration hint object.
        /// </summary>
        /// <value>The config.</value>
        public TagEditorViewConfigHint Config
        {
            get
            {
                return _config;
            }
        }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectBinsTagTreeView" /> class.
        /// </summary>
        public ProjectBinsTagTreeView()
        {
            _viewControl = new ProjectBinsTagTreeViewControl();
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Sets the model.
        /// </summary>
        /// <value>The model.</value>
        public override IModel Model
        {
            set
            {
                base.Model = value;
                _model = Model as ProjectBinsTagTreeModel;
            }        
        }

        /// <summary>
        /// Used to initialize the view.  Override to perform initialization that
        /// needs to take place after the UIElement is either a) available b) loaded. 
        /// </summary>
        /// <param name="info">The MVCInfo.</param>
        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);
            // The control takes the model as its data context; its Loaded handler reads this, so
            // it must be set before loading.
            _viewControl.DataContext = Model;
            // The root view's model must be an ImportModel; otherwise the next line throws.
            _importModel = this.FindRootView().Model as ImportModel;
            // Left, Right and Return are kept from the global shortcuts while this control has
            // them, so they reach the tree.
            _importModel.ShortcutManager.AddExclusion(Key.Left, _viewControl);
            _importModel.ShortcutManager.AddExclusion(Key.Right, _viewControl);
            _importModel.ShortcutManager.AddExclusion(Key.Return, _viewControl);
            // Removed again in Shutdown; without that the task manager keeps this view alive.
            _importModel.TaskManager.StateChanged += OnTaskManagerStateChanged;
        }

        /// <summary>
        /// Called when the task manager state changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnTaskManagerStateChanged(object sender, System.EventArgs e)
        {
            // disable only if task manager is in import mode
            if (_importModel != null && _importModel.TaskManager != null && _importModel.TaskManager.Mode == TaskMode.Import && _viewControl != null)
            {
                // Marshalled to the UI thread because the state change may be raised elsewhere;
                // IsRunning is read when the delegate runs, not when the event fired.
                _viewControl.Dispatcher.BeginInvoke((System.Threading.ThreadStart)delegate
                {
                    if (_viewControl != null)
                    {
                        _viewControl.IsEnabled = !_importModel.TaskManager.IsRunning;
                    }
                });
            }
        }

        /// <summary>
        /// Shuts down this instance.
        /// </summary>
        public override void Shutdown()
        {
            // Assumes Initialize ran; otherwise the import model is null here.
            _importModel.ShortcutManager.RemoveElementExclusion(_viewControl);
            _importModel.TaskManager.StateChanged -= OnTaskManagerStateChanged;
            base.Shutdown();
        }
        #endregion Methods
    }
}
