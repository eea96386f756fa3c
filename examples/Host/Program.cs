using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.Import;
using Braveren.NGStudio.EditorComponents.ControlPanelComponents;
using Braveren.NGStudio.EditorComponents.Import;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.Commands.Sequence;

namespace ImportHost
{
	/// <summary>
	/// The host's part: it publishes the services that the importer asks for, loads the importer as the host loads a
	/// plug-in (GetDependencies, Init) and opens it. Its window offers the importer's commands as the host's menu would.
	/// </summary>
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application application = new Application();
			application.Resources.MergedDictionaries.Add(new ResourceDictionary
			{
				Source = new Uri("pack://application:,,,/AfWPFTools;component/Skin.xaml")
			});

			string dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ImportHost");
			MediaImportAccess mediaImportAccess = new MediaImportAccess();
			Desktop desktop = new Desktop();
			Features features = new Features();
			PublicInterface.Publish<ISettings>(new Settings(dataFolder));
			PublicInterface.Publish<IMediaImportAccess>(mediaImportAccess);
			PublicInterface.Publish<IMediaImportTracker>(mediaImportAccess);
			PublicInterface.Publish<IErrorHandler>(new ErrorHandler());
			PublicInterface.Publish<IPixieHandler>(features);
			PublicInterface.Publish<IPixieHelper>(features);
			PublicInterface.Publish<IDesktop>(desktop);
			// The host's library folders, where imported media and stop-motion projects go until the user chooses others.
			string library = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ImportHost");
			PublicInterface.Publish<IImporterControlPanelModel>(new ImporterControlPanelModel
			{
				TargetVideoPath = Path.Combine(library, "Video"),
				TargetAudioPath = Path.Combine(library, "Audio"),
				TargetImagePath = Path.Combine(library, "Pictures"),
				TargetProjectPath = Path.Combine(library, "Projects"),
				StopMotionProjectFolder = Path.Combine(library, "Projects")
			});
			PublicInterface.Publish<IImporterInvisibleControlPanelModel>(new ImporterInvisibleControlPanelModel());
			PublicInterface.Publish<IFolderSettingsInspectorControlPanelModel>(new FolderSettings(Path.Combine(dataFolder, "Documents")));
			PublicInterface.Publish<ICommandSequenceManager>(new CommandSequenceManager());
			PublicInterface.Publish<Braveren.PinnacleServices.AssetDb.IAssetDbQuery>(mediaImportAccess.AssetDatabase);
			PublicInterface.Publish<Braveren.PinnacleServices.AssetDb.IAssetDbImport>(mediaImportAccess.AssetDatabase);
			PublicInterface.Publish<Braveren.PinnacleServices.AssetDb.IAssetDb>(mediaImportAccess.AssetDatabase);
			PublicInterface.Publish<Braveren.PinnacleServices.AssetDb.IAssetTypeRegistry>(mediaImportAccess.AssetDatabase);
			PublicInterface.Publish<Braveren.PinnacleServices.IFileMetaDataAccess>(new Braveren.PinnacleServices.FileMetaDataAccess());
			PublicInterface.Publish<Braveren.ULServices.IULSCloudConnector>(new Braveren.ULServices.ULSCloudConnector());
			ClassTypeImplementingInterface.Publish<Braveren.PinnacleServices.AssetDb.IAssetDbAddTagPathCmd>(typeof(Braveren.PinnacleServices.AssetDb.AssetDbAddTagPathCmd));
			// The host's editor: its documents, the player of a document, the library and the commands that edit documents.
			PublicInterface.Publish<IDocumentManager>(new DocumentManager());
			PublicInterface.Publish<Braveren.PinnacleServices.AssetWatcherService.IAssetMessageTransceiver>(new Braveren.PinnacleServices.AssetWatcherService.AssetMessageTransceiver());
			PublicInterface.Publish<IRichLibraryModel>(new RichLibraryModel());
			ClassTypeImplementingInterface.Publish<IBasePlayerModel>(typeof(BasePlayerModel));
			ClassTypeImplementingInterface.Publish<ISequenceStopMotionInsertFrame>(typeof(SequenceStopMotionInsertFrame));
			ClassTypeImplementingInterface.Publish<ISequenceStopMotionDeleteFrame>(typeof(SequenceStopMotionDeleteFrame));
			ClassTypeImplementingInterface.Publish<ISequenceStopMotionReplaceClip>(typeof(SequenceStopMotionReplaceClip));
			ClassTypeImplementingInterface.Publish<ISequenceStopMotionDealCropCommand>(typeof(SequenceStopMotionDealCropCommand));
			ClassTypeImplementingInterface.Publish<ISequenceStopMotionSmoothCommand>(typeof(SequenceStopMotionSmoothCommand));
			ClassTypeImplementingInterface.Publish<ISetVideoFormatCommand>(typeof(SetVideoFormatCommand));
			ClassTypeImplementingInterface.Publish<Braveren.PinnacleServices.Commands.Documents.ISaveDocumentCommand>(typeof(Braveren.PinnacleServices.Commands.Documents.SaveDocumentCommand));
			ClassTypeImplementingInterface.Publish<Braveren.PinnacleServices.Commands.IObjectSetMetadataCommand>(typeof(Braveren.PinnacleServices.Commands.ObjectSetMetadataCommand));

			ImportExtenderRegistration importer = new ImportExtenderRegistration();
			string[] depending, publishing;
			importer.GetDependencies(out depending, out publishing);
			importer.Init();

			Window window = new Window { Title = "Import host", Width = 320, SizeToContent = SizeToContent.Height };
			StackPanel menu = new StackPanel { Margin = new Thickness(8) };
			ResourceDictionary commands = new ResourceDictionary
			{
				Source = new Uri("pack://application:,,,/X_ImportComponents;Component/ImportCommands.xaml")
			};
			ViewCommandList list = (ViewCommandList)commands["ImportEditorCommands"];
			foreach (ViewCommand entry in list)
			{
				ICommand command = CommandRegistry.GetActiveModelCommand(list.ViewName + "." + entry.Name);
				menu.Children.Add(new Button { Content = entry.Name, Command = command, Margin = new Thickness(2) });
			}
			window.Content = menu;
			window.Closing += (sender, e) => e.Cancel = !desktop.OnPreviewClosing();
			// A screen capture handed over by WM_COPYDATA is imported (the capture tool finds the host's main window).
			window.SourceInitialized += (sender, e) => VSSCapImportManager.initMessageHandler(window);
			window.Loaded += (sender, e) => PublicInterface.Get<IImportTool>().Open(ImportMode.Generic, false);
			application.Exit += (sender, e) => importer.ShutDown();
			application.Run(window);
		}

		/// <summary>The host's feature switches: every feature the importer knows is on.</summary>
		class Features : IPixieHandler, IPixieHelper
		{
			public bool IsFeatureEnabled(PixieFeatureenum feature)
			{
				return Enum.IsDefined(typeof(PixieFeatureenum), feature);
			}

			public bool this[PixieFeatureenum feature]
			{
				get { return IsFeatureEnabled(feature); }
			}
		}

		class FolderSettings : IFolderSettingsInspectorControlPanelModel
		{
			public FolderSettings(string folder)
			{
				Directory.CreateDirectory(folder);
				TempDocumentsFolder = folder;
			}

			public string TempDocumentsFolder { get; private set; }
		}
	}
}
