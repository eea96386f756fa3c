using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive
{
    /// <summary>
    /// TargetDriveView instances TargetDriveControl. Each destination row shows and edits the
    /// target folder of the control panel settings and shows the space figures of the
    /// TargetDriveModel, which watches the drives while the view lives.
    /// </summary>
    public class TargetDriveView : View
    {
        /// <summary>
        /// Identifies this view for MVC
        /// </summary>
        public const string ViewId = "TargetDriveView";

        public TargetDriveView()
        {
            _userControl = new TargetDriveControl();
        }

        public override IModel Model
        {
            set
            {
                base.Model = value;
                _model = value as TargetDriveModel;
                _userControl.DataContext = value;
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

        /// <summary>
        /// Binds the destination rows of the control's template and starts the drive watch.
        /// </summary>
        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);

            // The rows are template parts, so the template is applied before they are bound.
            _userControl.ApplyTemplate();
            BindRow(_userControl._videoDriveProgress, "TargetVideoPath", "TargetVideoSubfolderPath", "TargetVideoSubfolderType", "Video");
            BindRow(_userControl._audioDriveProgress, "TargetAudioPath", "TargetAudioSubfolderPath", "TargetAudioSubfolderType", "Audio");
            BindRow(_userControl._photoDriveProgress, "TargetImagePath", "TargetImageSubfolderPath", "TargetImageSubfolderType", "Photo");
            BindRow(_userControl._projectDriveProgress, "TargetProjectPath", "TargetProjectSubfolderPath", "TargetProjectSubfolderType", "Project");
            BindRow(_userControl._stopMotionProjectDriveProgress, "StopMotionTargetProjectPath", "StopMotionTargetProjectSubfolderPath", "StopMotionTargetProjectSubfolderType", "StopMotionProject");

            if (_model != null)
            {
                _model.CalculateProgress();
                _model.StartDriveWatch();
            }
        }

        public override void Shutdown()
        {
            if (_model != null)
            {
                _model.StopDriveWatch();
            }

            base.Shutdown();
        }

        /// <summary>
        /// Folder, subfolder and subfolder type go two-way to the control panel settings; the
        /// space figures and the low-space flag come one-way from the model (the DataContext).
        /// </summary>
        private static void BindRow(TargetDriveProgress row, string folder, string subfolder, string subfolderType, string media)
        {
            if (row == null)
            {
                return;
            }

            var settings = ImportControlPanelAdapter.Instance;
            row.SetBinding(TargetDriveProgress.FolderNameProperty, new Binding(folder) { Source = settings, Mode = BindingMode.TwoWay });
            row.SetBinding(TargetDriveProgress.SubfolderProperty, new Binding(subfolder) { Source = settings, Mode = BindingMode.TwoWay });
            row.SetBinding(TargetDriveProgress.SubfolderTypeProperty, new Binding(subfolderType) { Source = settings, Mode = BindingMode.TwoWay });
            row.SubfolderCombo.SetBinding(Selector.SelectedItemProperty, new Binding("SubfolderType") { Source = row, Mode = BindingMode.TwoWay });

            row.SetBinding(TargetDriveProgress.ProgressValueProperty, new Binding(media + "ProgressValue"));
            row.SetBinding(TargetDriveProgress.ImportProgressValueProperty, new Binding(media + "ImportProgressValue"));
            row.SetBinding(TargetDriveProgress.FreeDiskSpaceProperty, new Binding(media + "FreeSpaceGb"));
            row.SetBinding(TargetDriveProgress.UsedDiskSpaceProperty, new Binding(media + "UsedSpaceGb"));
            row.SetBinding(TargetDriveProgress.LowSpaceProperty, new Binding(media + "LowDiskSpace"));
        }

        private readonly TargetDriveControl _userControl;
        private TargetDriveModel _model;
    }
}
