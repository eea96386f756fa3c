namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive
{
    using System.Collections.Specialized;
    using System.Windows;
    using System.Windows.Input;
    using Braveren.AppFramework.WPF;
    using Braveren.NGStudio.EditorComponents.Import.TaskManagement;
    using Braveren.NGStudio.EditorComponents.MediaBrowser;

    /// <summary>
    /// The Tag view.
    /// </summary>
    public class ProjectBinsTagView : View
    {
        #region Fields
        /// <summary>
        /// The view identifier.
        /// </summary>
        public const string ViewId = "ProjectBinsTagView";

        /// <summary>
        /// The user control.
        /// </summary>
        private ProjectBinsTagControl _userControl;

        /// <summary>
        /// The model.
        /// </summary>
        private ProjectBinsTagModel _model;

        /// <summary>
        /// The import model.
        /// </summary>
        private ImportModel _importModel;

        /// <summary>
        /// The TagEditor Model of project bins
        /// </summary>
        private TagEditorModel _projectBinEditorModel;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectBinsTagView" /> class.
        /// </summary>
        public ProjectBinsTagView()
        {
            _userControl = new ProjectBinsTagControl();
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>The model.</value>
        public override IModel Model
        {
            set
            {
                base.Model = value;
                _model = Model as ProjectBinsTagModel;
            }        
        }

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
                return _userControl;
            }        
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Used to initialize the view.  Override to perform initialization that
        /// needs to take place after the UIElement is either a) available b) loaded. 
        /// </summary>
        /// <param name="info">The MVCInfo.</param>
        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);
            _userControl.DataContext = Model;
            _importModel = this.FindRootView().Model as ImportModel;
            _importModel.ShortcutManager.AddExclusion(Key.Left, _userControl);
            _importModel.ShortcutManager.AddExclusion(Key.Right, _userControl);
            _importModel.ShortcutManager.AddExclusion(Key.Return, _userControl);
            _importModel.TaskManager.StateChanged += OnTaskManagerStateChanged;

            // Wiring the child tree must follow base initialization and the root lookup, since it
            // searches the root view.
            GetChildViews();
        }

        /// <summary>
        /// Gets child views
        /// </summary>
        public void GetChildViews()
        {
            var rootView = this.FindRootView();

            var projectBinsTreeView = rootView.FindView(ProjectBinsTagTreeView.ViewId, true);
            // With no tree view registered nothing is wired, including the collection change
            // handler.
            if (projectBinsTreeView == null)
            {
                return;
            }

            // The tree view accepts only a TagEditorViewConfigHint; this hint supplies its
            // translated prompt and delete texts.
            projectBinsTreeView.Configure(new MvViewHint(MvExpertLevel.Amateur, new TagEditorViewConfigHint(
                StringTranslator.GetString("clickToAddProjectBinString"),
                StringTranslator.GetString("addToNewProjectBinString"),
                StringTranslator.GetString("notInProjectBinString"),
                StringTranslator.GetString("reallyDeleteProjectBinsString"),
                StringTranslator.GetString("deleteProjectBinsString"))));        

            // The tree view's model must be a TagEditorModel; otherwise the subscription below
            // throws.
            _projectBinEditorModel = projectBinsTreeView.Model as TagEditorModel;
            // The tree's element is hosted inside this control, and no header is shown.
            _userControl.ProjectBinsControl = projectBinsTreeView.UIElement;
            _userControl.ProjectBinsHeaderControl = null;
            
            _projectBinEditorModel.Tags.CollectionChanged += OnProjectBinsChanged;
        }

        /// <summary>
        /// Called when project bins changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnProjectBinsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Called when the task manager state changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnTaskManagerStateChanged(object sender, System.EventArgs e)
        {
            // disable only if task manager is in import mode
            if (_importModel != null && _importModel.TaskManager != null && _importModel.TaskManager.Mode == TaskMode.Import && _userControl != null)
            {
                // Marshalled to the UI thread; IsRunning is read when the delegate runs, not when
                // the event fired.
                _userControl.Dispatcher.BeginInvoke((System.Threading.ThreadStart) delegate
                {
                    if (_userControl != null)
                    {
                        _userControl.IsEnabled = !_importModel.TaskManager.IsRunning;
                    }    
                });
            }
        }

        /// <summary>
        /// Shuts down this instance.
        /// </summary>
        public override void Shutdown()
        {
            // Assumes Initialize ran; the exclusions and the handler added there are undone here.
            _importModel.ShortcutManager.RemoveElementExclusion(_userControl);
            _importModel.TaskManager.StateChanged -= OnTaskManagerStateChanged;
            base.Shutdown();
        }
        #endregion Methods
  }
}
