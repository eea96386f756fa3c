/*
 * Plugs the import editor into the application framework as an extender. GetDependencies reports
 * the interface names it needs and the one it publishes. Init then does the setup: it pairs each
 * import model interface with its implementing class and registers a matching view factory,
 * skipping some pairs when the feature handler reports a feature off. It also creates and
 * publishes the ImportTool and merges the command and localization resource dictionaries. ShutDown
 * clears the tool that Init created, so Init must run first.
 */
using System;
using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.Device.Cloud;
using Braveren.NGStudio.EditorComponents.Import.Device.DVDBD;
using Braveren.NGStudio.EditorComponents.Import.Device.FileSystem;
using Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.Snapshot;
using Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.StopMotion;
using Braveren.NGStudio.EditorComponents.Import.Device.HDDDevice;
using Braveren.NGStudio.EditorComponents.Import.Device.MCLiveCapture;
using Braveren.NGStudio.EditorComponents.Import.Device.Preview;
using Braveren.NGStudio.EditorComponents.Import.Device.ScanForMedia;
using Braveren.NGStudio.EditorComponents.Import.Device.VideoDevice;
using static Braveren.NGStudio.EditorComponents.Import.Device.VideoDevice.VideoDeviceView;
using Braveren.NGStudio.EditorComponents.Import.Device.Wpd;
using Braveren.NGStudio.EditorComponents.Import.Device.Wia;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.Presets;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings.ImportMode.Scenedetection;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings.Metadata;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings.NameSettings;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings.StopMotionSettings;
using Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive;
using Braveren.NGStudio.EditorComponents.Import.Source;
using Braveren.NGStudio.EditorComponents.Import.Source.DeviceSource;
using Braveren.NGStudio.EditorComponents.Import.Source.DVSource;
using Braveren.NGStudio.EditorComponents.Import.Source.PinnacleSource;
using Braveren.NGStudio.EditorComponents.Import.TAU;
using Braveren.NGStudio.JohanssonTools;

namespace Braveren.NGStudio.EditorComponents.Import
{
    public class ImportExtenderRegistration : ExtenderRegistration
    {
        /// <summary>
        /// Created in Init and published as IImportTool; it stays null until Init runs, and
        /// ShutDown depends on it being set.
        /// </summary>
        private ImportTool _importTool;
        /// <summary>
        /// Names of the interfaces this extender depends on, returned as they are by
        /// GetDependencies.
        /// </summary>
        private static string[] dependon = { "ISkin",
                                             "IMediaImportAccess",
                                             "IMediaImportTracker",
                                             "ISkinPackageDefault",
                                             "ISettings"};
        /// <summary>
        /// The single interface name this extender reports as published.
        /// </summary>
        private static string[] publish = { "IImportModel"
                                          };

        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            // Hands out the static arrays themselves, not copies, so a caller that writes into
            // them changes what every later call reports.
            depending = dependon;
            publishing = publish;
            return Error.EXR_OK;
        }

        public override Error Init()
        {
            // Fetched once and queried for each optional feature below, so all feature checks in
            // Init go through this one handler.
            IPixieHandler pixieHandler = PublicInterface.Get<IPixieHandler>();

            //Publish IImportModel
            ClassTypeImplementingInterface.Publish<IImportModel>(typeof(ImportModel));

            // Every model below follows this pattern: the interface is bound to its concrete
            // class, then the matching view factory is registered with ModelViewManager.
            ModelViewManager.RegisterView(new ImportViewFactory());

            //Preview model and views
            ClassTypeImplementingInterface.Publish<IPreviewModel>(typeof(PreviewModel));

            ModelViewManager.RegisterView(new PreviewViewFactory());

            //Device model and views
            ClassTypeImplementingInterface.Publish<IHDDDeviceModel>(typeof(HDDDeviceModel));

            ModelViewManager.RegisterView(new HDDDeviceViewFactory());

            ClassTypeImplementingInterface.Publish<IMCLiveCaptureModel>(typeof(MCLiveCaptureModel));

            ModelViewManager.RegisterView(new MCLiveCaptureViewFactory());

            // Scan-for-media and cloud import are optional: when their features are off, neither
            // the model nor its view factory is registered, so those interfaces are not published
            // at all.
            if (pixieHandler.IsFeatureEnabled(PixieFeatureenum.ScanForMedia))
            {
                ClassTypeImplementingInterface.Publish<IScanForMediaModel>(typeof(ScanForMediaModel));

                ModelViewManager.RegisterView(new ScanForMediaViewFactory());
            }

            if (pixieHandler.IsFeatureEnabled(PixieFeatureenum.Import_Cloud))
            {
                ClassTypeImplementingInterface.Publish<ICloudModel>(typeof(CloudModel));

                ModelViewManager.RegisterView(new CloudModelViewFactory());
            }

            //Global settings model and views
            ClassTypeImplementingInterface.Publish<IImportModeModel>(typeof(ImportModeModel));

            // Unlike the blocks above, the import mode model is always published and only its view
            // factory depends on the feature, so IImportModeModel stays available while no view
            // for it is registered.
            if (pixieHandler.IsFeatureEnabled(PixieFeatureenum.PIXIE_IMPORT_UI_IMPORT_MODE_ENABLE))
            {
                ModelViewManager.RegisterView(new ImportModeViewFactory());
            }

            ClassTypeImplementingInterface.Publish<IPresetsModel>(typeof(PresetsModel));

            ModelViewManager.RegisterView(new PresetsViewFactory());

            ClassTypeImplementingInterface.Publish<IScenedetectionModel>(typeof(ScenedetectionModel));

            ModelViewManager.RegisterView(new ScenedetectionViewFactory());

            ClassTypeImplementingInterface.Publish<IMetadataModel>(typeof(MetadataModel));

            // Same split as import mode: the metadata model is published regardless, and only the
            // view factory waits on the feature.
            if (pixieHandler.IsFeatureEnabled(PixieFeatureenum.PIXIE_IMPORT_UI_IMPORT_METADATA_ENABLE))
            {
                ModelViewManager.RegisterView(new MetadataViewFactory());
            }

            ClassTypeImplementingInterface.Publish<INameSettingsModel>(typeof(NameSettingsModel));

            ModelViewManager.RegisterView(new NameSettingsViewFactory());

            ClassTypeImplementingInterface.Publish<IStopMotionSettingsModel>(typeof(StopMotionSettingsModel));

            ModelViewManager.RegisterView(new StopMotionSettingsViewFactory());

            ClassTypeImplementingInterface.Publish<ITargetDriveModel>(typeof(TargetDriveModel));

            ModelViewManager.RegisterView(new TargetDriveViewFactory());

            ClassTypeImplementingInterface.Publish<IProjectBinsTagModel>(typeof(ProjectBinsTagModel));

            ModelViewManager.RegisterView(new ProjectBinsTagFactory());

            ClassTypeImplementingInterface.Publish<IProjectBinsTagTreeModel>(typeof(ProjectBinsTagTreeModel));

            ModelViewManager.RegisterView(new ProjectBinsTagTreeFactory());

            //Source model and views
            ClassTypeImplementingInterface.Publish<ISourceModel>(typeof(SourceModel));

            ModelViewManager.RegisterView(new SourceViewFactory());

            ClassTypeImplementingInterface.Publish<IPinnacleSourceModel>(typeof(PinnacleSourceModel));

            ModelViewManager.RegisterView(new PinnacleSourceViewFactory());

            ClassTypeImplementingInterface.Publish<IPinnacleSourceCropModel>(typeof(PinnacleSourceCropModel));

            ModelViewManager.RegisterView(new PinnacleSourceCropViewFactory());

            ClassTypeImplementingInterface.Publish<IDVSourceModel>(typeof(DVSourceModel));

            ModelViewManager.RegisterView(new DVSourceViewFactory());

            ClassTypeImplementingInterface.Publish<IDeviceItemsSourceModel>(typeof(DeviceItemsSourceModel));

            ModelViewManager.RegisterView(new DeviceItemsSourceViewFactory());

            ClassTypeImplementingInterface.Publish<IDVDBDModel>(typeof(DVDBDModel));

            ModelViewManager.RegisterView(new DVDBDViewFactory());

            ClassTypeImplementingInterface.Publish<IWpdModel>(typeof(WpdModel));

            ModelViewManager.RegisterView(new WpdViewFactory());

            ClassTypeImplementingInterface.Publish<IWiaModel>(typeof(WiaModel));

            ModelViewManager.RegisterView(new WiaViewFactory());

            ClassTypeImplementingInterface.Publish<IFileSystemModel>(typeof(FileSystemModel));

            ModelViewManager.RegisterView(new FileSystemViewFactory());

            ClassTypeImplementingInterface.Publish<IVideoDeviceModel>(typeof(VideoDeviceModel));

            ModelViewManager.RegisterView(new VideoDeviceViewFactory());

            // The stop motion model and its view are registered only when the StopMotion feature
            // is on.
            if (pixieHandler.IsFeatureEnabled(PixieFeatureenum.StopMotion))
            {
                ClassTypeImplementingInterface.Publish<IStopMotionModel>(typeof(StopMotionModel));

                ModelViewManager.RegisterView(new StopMotionViewFactory());

                ClassTypeImplementingInterface.Publish<IStopMotionSettingsModel>(typeof(StopMotionSettingsModel));

                ModelViewManager.RegisterView(new StopMotionSettingsViewFactory());
            }

            //Snapshot model and views
            ClassTypeImplementingInterface.Publish<ISnapshotModel>(typeof(SnapshotModel));

            ModelViewManager.RegisterView(new SnapshotViewFactory());

            ClassTypeImplementingInterface.Publish<ITAU_ImportModel>(typeof(TAU_ImportModel));

            ModelViewManager.RegisterView(new TAU_ImportViewFactory());

            // Kept in a field so ShutDown clears the same instance that is published here.
            _importTool = new ImportTool();

            // Publish this as an ImportTool provider

            PublicInterface.Publish<IImportTool>(_importTool);

            //Commands
            ResourceDictionary importCommands = new ResourceDictionary();
            // Loads the command definitions from the component's XAML resource; the
            // ImportEditorCommands entry is cast with as, so if it is missing or of another type
            // AddCommands receives null.
            importCommands.Source = new Uri("pack://application:,,,/X_ImportComponents;Component/ImportCommands.xaml");
            CommandRegistry.AddCommands(importCommands["ImportEditorCommands"] as ViewCommandList, typeof(ImportCommands));


            //Localization
            ResourceDictionary resource = new ResourceDictionary();
            // Merged into the application's resources so the localized strings resolve
            // application-wide; Application.Current is dereferenced directly and must be set.
            resource.Source = new Uri("pack://application:,,,/X_ImportLogic;component/Localization/LocalizableStrings.xaml", UriKind.Absolute);
            Application.Current.Resources.MergedDictionaries.Add(resource);
            return Error.EXR_OK;
        }

        public override Error ShutDown()
        {
            // Assumes Init has completed; otherwise _importTool is still null and this throws
            // NullReferenceException.
            _importTool.Clear();

            return Error.EXR_OK;
        }
    }
}
