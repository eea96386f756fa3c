namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive
{
    using System;
    using System.Collections.Generic;
    using Braveren.AppFramework;
    using Braveren.AppFramework.WPF;
    using Braveren.NGStudio.EditorComponents.Import.Device;
    using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
    using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
    using Braveren.NGStudio.EditorComponents.MediaBrowser;
    using Braveren.NGStudio.EditorComponents.Util;
    using Braveren.NGStudio.ElromexTools;
    using Braveren.NGStudio.JohanssonTools;
    using Braveren.PinnacleServices.AssetDb;

    /// <summary>
    /// The Bin tree Model.
    /// </summary>
    public class ProjectBinsTagTreeModel : TagEditorModel, IProjectBinsTagTreeModel, IPublicInterface
    {
        #region Fields
        /// <summary>
        /// The import model object.
        /// </summary>
        private ImportModel _rootModel;

        /// <summary>
        /// The current device model.
        /// </summary>
        private IDeviceModel _currentDeviceModel;

        /// <summary>
        /// The current device changer.
        /// </summary>
        private ICurrentDeviceChanger _deviceChanger;

        /// <summary>
        /// The tag tree.
        /// </summary>
        private TreeBuilder<Tag> _treeBuilder;

        /// <summary>
        /// The Asset Database query manager
        /// </summary>
        private IAssetDbQuery _assetDbQuery;

        /// <summary>
        /// The selected bin tag.
        /// </summary>
        private Tag _selectedTag;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectBinsTagTreeModel" /> class.
        /// </summary>
        public ProjectBinsTagTreeModel()
            : base(SystemTagsClass.ProjectBin)
        {
            _deviceChanger = PublicInterface.Get<ICurrentDeviceChanger>();

            // The sequence notifies through the application dispatcher, so this constructor needs
            // a running WPF application with a current dispatcher.
            ICommandSequence commandSequence = PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("ProjectBinsTreeTag", true, new Braveren.AppFramework.WPF.WPFCommandNotificationDispatcher(System.Windows.Application.Current.Dispatcher));
            // Assigned through base because the overridden CommandSequence setter below ignores
            // every value.
            base.CommandSequence = commandSequence;

            _treeBuilder = new TreeBuilder<Tag>();
            // Sorting is switched on so children are kept in label order.
            _treeBuilder.IsSorted = true;

            _assetDbQuery = PublicInterface.Get<IAssetDbQuery>();

            // Published so other components can look this model up as IProjectBinsTagTreeModel.
            PublicInterface.Publish<IProjectBinsTagTreeModel>(this);
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Creates bin tag tree.
        /// </summary>
        public void InitTagTree()
        {
            // With no child collection there is nothing to rebuild, and the previous selection is
            // kept.
            if (TagTree.Children == null)
            {
                return;
            }
            // Rebuilt from the asset database on every call, so the tree always reflects the
            // stored bins and drops unsaved nodes.
            TagTree.Children.Clear();
            // Copied into a list because the labels are walked twice.
            var binLabels = new List<string>(_assetDbQuery.GetSystemTags(SystemTagsClass.ProjectBin));
            // First pass adds only the default sample bin, through the plain node insert, before
            // any other bin.
            foreach (var l in binLabels)
            {
                if (IsProjectBinsDefaultBin(l))
                {
                    Tag tag = CreateTag();
                    if (tag != null)
                    {
                        tag.Label = l;
                        _treeBuilder.AddNodeInstance(tag.Label, tag);
                    }
                }
            }

            // Second pass adds every other bin through the project bin insert.
            foreach (var l in binLabels)
            {
                if (!IsProjectBinsDefaultBin(l))
                {
                    Tag tag = CreateTag();
                    if (tag != null)
                    {
                        tag.Label = l;
                        _treeBuilder.AddProjrctBinNodeInstance(tag.Label, tag);
                    }
                }
            }

            // The selection is cleared because the old tag object is no longer in the rebuilt
            // tree.
            _selectedTag = null;
        }

        /// <summary>
        /// Called when activated.
        /// </summary>
        public override void Activate()
        {
            base.Activate();
            // The tree is rebuilt on every activation so bins added elsewhere show up.
            InitTagTree();
            // "Activate" is not a real property; the view control listens for this name to restore
            // the remembered selection.
            OnPropertyChanged("Activate");
        }

        /// <summary>
        /// Gets the command sequence. Setting it has no effect.
        /// </summary>
        public override ICommandSequence CommandSequence
        {
            get
            {
                return base.CommandSequence;
            }
            set
            {
            }
        }

        /// <summary>
        /// Checks whether the label is the one of the default sample bin.
        /// </summary>
        /// <param name="binLabel"></param>
        /// <returns></returns>
        private bool IsProjectBinsDefaultBin(string binLabel)
        {
            // Compared against the translated sample bin name, so the match follows the current UI
            // language and is case-sensitive.
            if (StringTranslator.GetString("createProjectBinSamplesTag") == binLabel)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the tag tree.
        /// </summary>
        public Tag TagTree
        {
            get { return _treeBuilder.RootNode; }
        }

        /// <summary>
        /// Gets or sets the selected bin tag.
        /// </summary>
        public Tag SelectedTag
        {
            get
            {
                return _selectedTag;
            }
            set
            {
                // Setting the same tag again does nothing.
                if (_selectedTag != value)
                {
                    _selectedTag = value;

                    // A null selection leaves the last import bin setting unchanged.
                    if (_selectedTag != null)
                    {
                        BraverenStudio.ImportProjectBinsTag = _selectedTag.Label;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the current device model.
        /// </summary>
        /// <value>The current device model object.</value>
        public IDeviceModel CurrentDeviceModel
        {
            get
            {
                return _currentDeviceModel;
            }
        }

        /// <summary>
        /// Gets the current device.
        /// </summary>
        /// <value>
        /// The device.
        /// </value>
        public MediaDevice Device 
        {
            get
            {
                return _deviceChanger.CurrentDevice;
            }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Called when [current device begin change].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnCurrentDeviceBeginChange(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Called when [current device end change].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnCurrentDeviceEndChange(object sender, EventArgs e)
        {
            _currentDeviceModel = _rootModel.CurrentDeviceModel;
            OnPropertyChanged("Device");
            OnPropertyChanged("CurrentDeviceModel");
        }

        /// <summary>
        /// Add new tag.
        /// </summary>
        /// <param name="label"></param>
        public void AddNewTag(string label)
        {
            // Null or empty labels are ignored; nothing is stored or added.
            if (String.IsNullOrEmpty(label))
            {
                return;
            }

            IAssetDbAddTagPathCmd cmd = CreateCommand<IAssetDbAddTagPathCmd>();
            cmd.Tag = label;
            cmd.SysTagClassId = SystemTagClassId;
            cmd.PathSeparator = TreeNode.PathSeparator;
            // The tag path is stored in the asset database before the tree node is added.
            CommandSequence.Execute(cmd);

            // Adds the node and makes it the only selection.
            AddProjectBinsTag(label);

            SendAddTagExecuted(label);
        }

        /// <summary>
        /// Check wether project bins tag contains the tag name 
        /// </summary>
        /// <returns></returns>
        public bool IsContainProjectBinsTag(string labelName)
        {
            return _treeBuilder.FindNode(labelName) != null;
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description string.</value>
        public string Description
        {
            get
            {
                return "Project Bins Tag Tree Model";
            }
        }

        /// <summary>
        /// Performs an iteration of the AddTag operation (given a tag). 
        /// </summary>
        protected override void AddTagExec(object tagObj)
        {
            // A non-string argument turns into null, which AddNewTag ignores.
            string newTag = tagObj as string;
            AddNewTag(newTag);
        }

        /// <summary>
        /// Adds the new project bins tag - and set selection to it.
        /// </summary>
        /// <param name="label">The label.</param>
        private void AddProjectBinsTag(string label)
        {
            // add new tag into the View    
           var newTag = CreateTag();
            // If CreateTag returns null nothing is added or selected.
            if (newTag != null)
            {
                newTag.Label = label;
                List<Tag> addedTags = new List<Tag>();
                addedTags.Add(newTag);

                // The same list passed twice, nothing removed, so this goes through the tree merge
                // below.
                UpdateTagsOverride(addedTags, new List<Tag>());
                // remove existing selection first ( if any ) and then select it
                FilterSelectionModel.SelectedItems.Clear();
                FilterSelectionModel.SelectedItems.Add(newTag);

                // Also stores the label as the import bin setting.
                SelectedTag = newTag;
            }
        }

        /// <summary>
        /// update tags override
        /// </summary>
        /// <param name="addedTags"></param>
        /// <param name="removedTags"></param>
        protected override void UpdateTagsOverride(List<Tag> addedTags, List<Tag> removedTags)
        {
            // Guards against a call from the base constructor, before the field initializer in
            // this constructor has run.
            if (this._treeBuilder == null)
            {
                this._treeBuilder = new TreeBuilder<Tag>();
                this._treeBuilder.IsSorted = true;
            }
            base.UpdateTagsOverride(addedTags, removedTags);

            var addedProjectBinsTags = new List<Tag>(addedTags);
            // Sorted case-insensitively so new bins are inserted in label order.
            addedProjectBinsTags.Sort((a, b) => { return String.Compare(a.Label, b.Label, true); });

            foreach (var tag in removedTags)
            {
                // FindNode returns the path from the root; the last node is removed from its
                // parent, the second-to-last. A path of one element is the root alone and is left.
                var nodes = this._treeBuilder.FindNode(tag.Label);
                if (nodes != null && nodes.Count > 1)
                {
                    int count = nodes.Count;
                    nodes[count - 2].Children.Remove(nodes[count - 1]);
                }
            }

            foreach (var tag in addedProjectBinsTags)
            {
                // Labels already in the tree are skipped, so a duplicate add creates no second
                // node.
                if (this._treeBuilder.FindNode(tag.Label) == null)
                {
                    this._treeBuilder.AddProjrctBinNodeInstance(tag.Label, tag);
                }
            }
        }

        /// <summary>
        /// Performs shutdown operatons.
        /// </summary>
        /// <returns>True</returns>
        public override bool Shutdown()
        {
            _deviceChanger.CurrentDeviceBeginChange -= OnCurrentDeviceBeginChange;
            _deviceChanger.CurrentDeviceEndChange -= OnCurrentDeviceEndChange;
            return base.Shutdown();
        }

        /// <summary>
        /// Initializes the specified info.
        /// </summary>
        /// <param name="info">The <see cref="AppFramework.WPF.MVCInfo"/> instance containing the event data.</param>
        public override void Initialize(AppFramework.WPF.MVCInfo info)
        {
            _rootModel = (ImportModel)this.FindRootModel();
            _deviceChanger.CurrentDeviceBeginChange += OnCurrentDeviceBeginChange;
            _deviceChanger.CurrentDeviceEndChange += OnCurrentDeviceEndChange;
            base.Initialize(info);
        }

        /// <summary>
        /// Checks whether "filtering by tags" is enabled in the settings.
        /// </summary>
        /// <returns>true if enabled, false otherwise</returns>
        public override bool IsLibraryFilteringByTagsEnabled()
        {
            // Always on, regardless of the setting.
            return true;
        }
        #endregion Methods
  }
}
