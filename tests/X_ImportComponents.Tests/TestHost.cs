/*
 * Builds one shared host environment for the importer tests. Static service instances are created
 * once. Init republishes them through PublicInterface, while Folder and Files create uniquely
 * named folders and files under a per-process temporary root. Parallel test execution is turned
 * off for the assembly because these statics and the published services are global state shared by
 * every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Import;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace X_ImportComponents.Tests
{
	/// <summary>What the host publishes before it loads the importer, as the host example does.</summary>
	static class TestHost
	{
		/// <summary>
		/// One instance serves every test. Init publishes it as both the import access and the
		/// import tracker, and publishes its AssetDatabase under four asset-database interfaces.
		/// </summary>
		public static readonly MediaImportAccess MediaImportAccess = new MediaImportAccess();
		public static readonly Desktop Desktop = new Desktop();
		public static readonly IImporterControlPanelModel ControlPanel = new Braveren.NGStudio.EditorComponents.ControlPanelComponents.ImporterControlPanelModel();
		public static readonly IImporterInvisibleControlPanelModel InvisibleControlPanel = new Braveren.NGStudio.EditorComponents.ControlPanelComponents.ImporterInvisibleControlPanelModel();
		/// <summary>
		/// The settings folder path is the same on every run. Root instead gets a new GUID whenever
		/// this class is initialised, so folders from separate runs do not collide.
		/// </summary>
		public static readonly Settings Settings = new Settings(Path.Combine(Path.GetTempPath(), "x_import_tests", "settings"));
		public static readonly string Root = Path.Combine(Path.GetTempPath(), "x_import_tests", Guid.NewGuid().ToString("N"));


		/// <summary>Publishes the host's services again, as other tests may have published their own.</summary>
		public static void Init()
		{
			// The static fields are reused on each call, but the metadata access, cloud connector,
			// feature handler and folder settings below are new objects every time.
			PublicInterface.Publish<IMediaImportAccess>(MediaImportAccess);
			PublicInterface.Publish<IMediaImportTracker>(MediaImportAccess);
			PublicInterface.Publish<IDesktop>(Desktop);
			PublicInterface.Publish<ISettings>(Settings);
			PublicInterface.Publish<IFileMetaDataAccess>(new FileMetaDataAccess());
			PublicInterface.Publish<Braveren.PinnacleServices.AssetDb.IAssetDbQuery>(MediaImportAccess.AssetDatabase);
			PublicInterface.Publish<Braveren.PinnacleServices.AssetDb.IAssetDbImport>(MediaImportAccess.AssetDatabase);
			PublicInterface.Publish<Braveren.PinnacleServices.AssetDb.IAssetDb>(MediaImportAccess.AssetDatabase);
			PublicInterface.Publish<Braveren.PinnacleServices.AssetDb.IAssetTypeRegistry>(MediaImportAccess.AssetDatabase);
			PublicInterface.Publish<Braveren.ULServices.IULSCloudConnector>(new Braveren.ULServices.ULSCloudConnector());
			PublicInterface.Publish<IPixieHandler>(new Features());
			PublicInterface.Publish<IFolderSettingsInspectorControlPanelModel>(new FolderSettings());
			PublicInterface.Publish<IImporterControlPanelModel>(ControlPanel);
			PublicInterface.Publish<IImporterInvisibleControlPanelModel>(InvisibleControlPanel);
		}

		public static string Folder(string name)
		{
			// For example, Folder("in") yields Root\in- followed by the first six hex digits of a
			// new GUID.
			string folder = Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 6));
			Directory.CreateDirectory(folder);
			return folder;
		}

		public static string[] Files(string folder, params string[] names)
		{
			string[] paths = new string[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				paths[i] = Path.Combine(folder, names[i]);
				// Each file's text includes its name, so files in one call differ in content.
				File.WriteAllText(paths[i], "content of " + names[i]);
			}
			return paths;
		}

		class Features : IPixieHandler
		{
			/// <summary>
			/// Reports every feature as enabled.
			/// </summary>
			public bool IsFeatureEnabled(PixieFeatureenum feature)
			{
				return true;
			}
		}

		class FolderSettings : IFolderSettingsInspectorControlPanelModel
		{
			/// <summary>
			/// Evaluated once per FolderSettings instance, so each Init call creates a fresh temp
			/// folder under Root.
			/// </summary>
			public string TempDocumentsFolder { get; } = Folder("temp");
		}
	}
}
