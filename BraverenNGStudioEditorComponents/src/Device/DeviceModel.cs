/*
 * Serves as the shared base for import device models. It tracks which model is active through one
 * static slot shared by every instance. On Activate or Refresh it records the device's type,
 * selected-item ID and import-mode ID in the ImportControlPanelAdapter singleton before raising
 * the matching event. Subclasses supply the task, description and size or rate figures, and call
 * the protected Fire methods to raise change events. Initialize subscribes to the adapter's
 * PropertyChanged so IsLinkMode notifications follow ItemAction, and Shutdown removes that
 * subscription, so the two must be paired. It also carries async load state, a cancel-scan command
 * gated by a flag, and a cancellable check run before original items are deleted.
 */
using System;
using System.IO;
using System.Windows.Input;
using Braveren.PinnacleServices;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.JohanssonTools;
using Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.TaskManagement;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using Braveren.NGStudio.EditorComponents.Import.ImportManagement;
using Braveren.AppFramework;
using System.ComponentModel;

namespace Braveren.NGStudio.EditorComponents.Import.Device
{
    public abstract class DeviceModel
        : CommandEnabledModel, IDeviceModel, IAsyncLoad
    {
        #region キャンセルイベント設定

        #region 変数

        /// <summary>
        /// Backing command for CmdCancelCheckScan. The IsEnabledExecuteCancelCheckScan setter calls
        /// its OnCanExecuteChanged, so it must be assigned before that flag is set, otherwise that
        /// call throws NullReferenceException.
        /// </summary>
        protected ModelCommand _cmdCancelCheckScan;
        #endregion

        public ICommand CmdCancelCheckScan
        {
            get
            {
                return _cmdCancelCheckScan;
            }
            protected set
            {
                // The cast requires a ModelCommand: any other ICommand throws
                // InvalidCastException, while null is stored as is.
                _cmdCancelCheckScan = (ModelCommand)value;
                this.OnPropertyChanged("CmdCancelCheckScan");
            }
        }

        /// <summary>
        /// Does nothing when no TreeShellProvider has been set; otherwise asks the provider to
        /// abort building its checked list.
        /// </summary>
        protected virtual void ExecuteCancelCheckScan(object param)
        {
            if (TreeShellProvider != null)
            {
                TreeShellProvider.ForceCancelCreateCheckedList();
            }
        }

        private bool _isEnabledExecuteCancelCheckScan = false;
        /// <summary>
        /// キャンセルボタン表示フラグ
        /// </summary>
        public bool IsEnabledExecuteCancelCheckScan
        {
            get
            {
                return this._isEnabledExecuteCancelCheckScan;
            }
            set
            {
                this._isEnabledExecuteCancelCheckScan = value;

                this.OnPropertyChanged("IsEnabledExecuteCancelCheckScan");
                // Notifies the command so its CanExecute state, which CanExecuteCancelCheckScan
                // takes straight from this flag, is evaluated again.
                this._cmdCancelCheckScan.OnCanExecuteChanged();
            }
        }

        protected bool CanExecuteCancelCheckScan(object param)
        {
            return this.IsEnabledExecuteCancelCheckScan;
        }
        #endregion

        public abstract bool ModelActionEnabled { get; }

        public abstract TaskMode TaskMode { get; }

        /// <summary>
        /// True only for the instance last passed through Activate or Refresh, because _activeModel
        /// is static and holds one model for all subclasses; a Deactivate call on any instance
        /// clears it.
        /// </summary>
        public virtual bool IsActive
        {
            get
            {
                // 自分がアクティブかどうか
                return (_activeModel == this);
            }
        }

        /// <summary>
        /// ImportMemoryCardModel と ImportDiskModel のプロパティと重複していたので、この場所に追加
        /// </summary>
        public TreeShellProvider TreeShellProvider { get; protected set; }


        /// <summary>
        /// 元メディアアイテムを削除するチェックを行う
        /// </summary>
        /// <returns>元メディアアイテムを削除したら true, そうでない場合は false.</returns>
        public bool CheckDeleteOriginalItemState()
        {
            // Starts uncancelled; any DeleteOriginalItemCheck handler may set Cancel to true to
            // veto the flush below.
            CancelEventArgs e = new CancelEventArgs(false);

            if (DeleteOriginalItemCheck != null)
            {
                DeleteOriginalItemCheck(this, e);
            }

            // イベントがキャンセルされなければメディアデータを flush する.
            if (!e.Cancel)
            {
                // The runtime is looked up on each call, and the flush is skipped when none is
                // registered.
                var runtime = PublicInterface.Get<IRuntime>();

                if (runtime != null)
                {
                    runtime.Flush();
                }
            }

            // Returns true when a handler cancelled, in which case nothing was flushed; with no
            // handlers attached it flushes and returns false.
            return e.Cancel;
        }
        #region IDeviceModel メンバー
        public event EventHandler ImportSizeChanged;
        /// <summary>
        /// Each of the three Fire methods raises its event only when a handler is attached, with
        /// this model as sender and empty args.
        /// </summary>
        protected void FireImportSizeChangedEvent()
        {
            if (ImportSizeChanged != null)
            {
                ImportSizeChanged(this, EventArgs.Empty);
            }
        }
        public event EventHandler DataRateChanged;
        protected void FireDataRateChangedEvent()
        {
            if(DataRateChanged != null)
            {
                DataRateChanged(this, EventArgs.Empty);
            }
        }
        public event EventHandler ModelActionStateChanged;
        internal void FireModelActionStateChangedEvent()
        {
            if (ModelActionStateChanged != null)
            {
                ModelActionStateChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler Activated;
        public event EventHandler Deactivated;
        public event EventHandler Refreshed;
        public event CancelEventHandler DeleteOriginalItemCheck;

        protected MediaDevice GetLastSelectedItem(MediaDevice device)
        {
            // Looks for the item whose Identifier matches the last ID saved for this
            // device type. If none matches, falls back to the first item, and returns null when
            // the device has no items.
            string id = ImportControlPanelAdapter.Instance.GetLastDeviceID(device.Type);

            foreach (var container in device.Items)
            {
                var item = container as MediaDevice;
                if (null != item)
                {
                    if (item.Identifier.Equals(id))
                    {
                        return item;
                    }
                }
            }

            // Entries that are not MediaDevice are skipped in the search, but this fallback still
            // casts Items[0] to MediaDevice, which throws InvalidCastException for any other type.
            if (device.Items.Count > 0)
            {
                return (MediaDevice)device.Items[0];
            }

            return null;
        }

        public abstract ImportTask GetImportTask();

        /// <summary>
        /// Order matters: the three IDs are written to the adapter and the static slot is set
        /// before Activated fires, so handlers already see IsActive true and the new last-device
        /// IDs.
        /// </summary>
        public virtual void Activate(MediaDevice device)
        {
            SetCurrentDeviceType(device);
            SetCurrentDeviceId(device);
            SetCurrentImportModeDeviceId(device);
            _activeModel = this;
            if (Activated != null)
            {
                Activated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Clears the shared slot whichever model currently holds it, then raises Deactivated.
        /// </summary>
        public virtual void Deactivate()
        {
            _activeModel = null;
            if (Deactivated != null)
            {
                Deactivated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Default hooks for subclasses: device changing is always allowed, LowDiskSpace does
        /// nothing, and GetImportSize and GetDataRate report 0.
        /// </summary>
        public virtual bool IsDeviceChangingValid()
        {
            return true;
        }

        public virtual void LowDiskSpace(AssetImportFileType itemType)
        {
        }

        public virtual long GetImportSize(AssetImportFileType itemType)
        {
            return 0;
        }

        public virtual long GetDataRate()
        {
            return 0;
        }

        public bool IsLinkMode
        {
            // Computed on each read; OnControlPanelModelPropertyChanged raises its change
            // notification whenever ItemAction changes.
            get { return (ImportControlPanelAdapter.Instance.ItemAction == Braveren.NGStudio.Api.Import.DeviceManagement.ItemActions.Link); }
        }

        #region アイテム切り替え
        /// <summary>
        /// Only the first character is used, upper-cased, as the drive letter: "d:\clips" yields
        /// "D" and that drive's type. Null or empty names, and a first character that DriveInfo
        /// rejects with ArgumentException, give DriveType.Unknown.
        /// </summary>
        protected DriveType GetDriveType(string driveName)
        {
            if (driveName == null || driveName == string.Empty)
            {
                return DriveType.Unknown;
            }

            string drive = driveName.Substring(0, 1).ToUpper();
            try
            {
                DriveInfo driveInfo = new DriveInfo(drive);
                return driveInfo.DriveType;
            }
            catch (ArgumentException)
            {
                return DriveType.Unknown;
            }
        }

        #endregion
        /// <summary>
        /// Runs the same recording steps as Activate and sets the static slot, but raises Refreshed
        /// rather than Activated.
        /// </summary>
        protected virtual void Refresh(MediaDevice device)
        {
            SetCurrentDeviceType(device);
            SetCurrentDeviceId(device);
            SetCurrentImportModeDeviceId(device);
            _activeModel = this;
            if (Refreshed != null)
            {
                Refreshed(this, EventArgs.Empty);
            }
        }

        public virtual void Report(DeviceReportInformation deviceInfo)
        {
        }

        /// <summary>
        /// 上位モデルである DeviceManager を取得、または設定します。
        /// </summary>
        /// <remarks>
        /// このプロパティを参照しているクラスはアプリケーションの構造を
        /// 逸脱しているため、リファクタリングを行なう必要がある。
        /// </remarks>
        public DeviceManager DeviceManage
        { get; set; }

        private void SetCurrentDeviceType(MediaDevice device)
        {
            ImportControlPanelAdapter.Instance.LastDeviceType = device.Type;
        }

        /// <summary>
        /// With no MediaDevice selected, the device's own Identifier is saved unless it is in the
        /// Network group, which leaves the saved ID unchanged. Otherwise the selected item's
        /// Identifier is saved. Both are keyed by device.Type, the key GetLastSelectedItem reads
        /// back.
        /// </summary>
        private void SetCurrentDeviceId(MediaDevice device)
        {
            if (device.SelectedItem == null || !(device.SelectedItem is MediaDevice))
            {
                if (device.Group != DeviceGroup.Network)
                {
                    // remote server は device の Group は Network, Type は network. それ以外の場合は、何もしない.
                    ImportControlPanelAdapter.Instance.SetLastDeviceID(device.Type, device.Identifier);
                }
            }
            else
            {
                MediaDevice selectedItem = device.SelectedItem as MediaDevice;
                if (selectedItem != null)
                {
                    ImportControlPanelAdapter.Instance.SetLastDeviceID(device.Type, selectedItem.Identifier);
                }
            }
        }

        private void SetCurrentImportModeDeviceId(MediaDevice device)
        {
            // When the root model is not an ImportModel nothing is recorded. Otherwise the
            // device's own Identifier, not its selected item's, is stored under the import mode
            // for this device type.
            ImportModel root = FindRootModel() as ImportModel;
            if (root == null)
            {
                return;
            }
            var mode = root.GetImportMode(device.Type);
            ImportControlPanelAdapter.Instance.SetLastDeviceID(mode, device.Identifier);
        }

        /// <summary>
        /// Static, so one active model is shared by every DeviceModel subclass and instance.
        /// </summary>
        private static DeviceModel _activeModel = null;
        #endregion

        // コントロールパネルのプロパティ変更を監視する
        void OnControlPanelModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only ItemAction is checked because it is the sole input of IsLinkMode.
            if (e.PropertyName.Equals("ItemAction"))
            {
                this.OnPropertyChanged("IsLinkMode");
            }
        }

        #region implements IAsyncLoad
        /// <summary>
        /// Starts as Finished with an empty message; both setters raise PropertyChanged only when
        /// the value actually changes.
        /// </summary>
        private AsyncLoadState _loadState = AsyncLoadState.Finished;
        private string _loadMessage = string.Empty;

        public AsyncLoadState LoadState
        {
            get
            {
                return _loadState;
            }
            set
            {
                if (_loadState != value )
                {
                    _loadState = value;
                    this.OnPropertyChanged("LoadState");
                }
            }
        }

        public string LoadMessage
        {
            get
            {
                return _loadMessage;
            }
            set
            {
                if (!_loadMessage.Equals(value))
                {
                    _loadMessage = value;
                    this.OnPropertyChanged("LoadMessage");
                }
            }
        }
        #endregion

        #region override base class
        public override void Initialize(MVCInfo info)
        {
            // The removal in Shutdown uses a new delegate, which still detaches this handler
            // because delegates compare equal by target and method, so Shutdown must run on the
            // same instance that was initialized.
            ImportControlPanelAdapter.Instance.PropertyChanged += new PropertyChangedEventHandler(OnControlPanelModelPropertyChanged);
            base.Initialize(info);
        }

        public override bool Shutdown()
        {
            ImportControlPanelAdapter.Instance.PropertyChanged -= new PropertyChangedEventHandler(OnControlPanelModelPropertyChanged);
            return base.Shutdown();
        }

        #endregion

        #region static properties

        public abstract string Description { get; }

        #endregion
    }
}
