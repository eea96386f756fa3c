/*
 * Exposes the import entry points as static WPF model commands and runs file imports on
 * thread-pool workers. Each command either opens the modal import tool in a given mode or, for
 * quick import, shows a file dialog and queues the chosen paths; DoImportFiles queues paths handed
 * in by other code such as the screen-capture handler. Every batch travels as an ImportJobData
 * object to ImportFileListWaitCallback, which waits until the tracker reports no active import and
 * then runs a job through IMediaImportAccess file by file. The static fields IsScreenCapture,
 * isBreakImport, filesImportThread and importFileParam are shared between the UI thread and those
 * workers. They decide how a batch ends and whether its leftovers are split off into a later job
 * through ImportFileRemain.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework.WPF.Shell;
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.Import;
using Braveren.NGStudio.EditorComponents.Import.Browser;
using Braveren.PinnacleServices.AssetDb;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Text;
using System.Threading;

namespace Braveren.NGStudio.EditorComponents.Import
{
    public class ImportCommands
    {
        private static ModelCommand _importAnalogCaptureCmd;
        private static ModelCommand _importDvCaptureCmd;
        /// <summary>
        /// Unlike the other commands this one carries a State, which ImportGeneralExec sets from
        /// Open's result and ImportToolClosed resets to false; the constructor below starts it at
        /// false.
        /// </summary>
        private static StateModelCommand _importGeneralCmd;
        private static ModelCommand _importDvdCmd;
        private static ModelCommand _importDigiCamCmd;
        private static ModelCommand _importStopMotionCmd;
        private static ModelCommand _quickImportCmd;
        //transform
        public static bool IsScreenCapture = false;
        private static IMediaImportTracker _tracker;

        private static IImportTool _importTool;
        //screen capture
        static bool isBreakImport = false;//当前存储连续截图时的状态
        /// <summary>
        /// Last quick-import parameters, kept so that ImportFileRemain can apply the same target
        /// collection when it restarts leftover files.
        /// </summary>
        static Braveren.NGStudio.Api.Import.ImportCommandParameters importFileParam;
        static string[] needImportFile;
        /// <summary>
        /// Entries are the very string[] instances passed to DoImportFiles; ArrayList.Remove
        /// compares arrays by reference, so only the same array object is removed. A non-zero count
        /// keeps ImportFileRemain waiting and makes a finishing batch take the screen-capture
        /// ending.
        /// </summary>
        static ArrayList filesImportThread = new ArrayList();//缓存连续截图导入时的files队列

        /// <summary>
        /// Runs once before the first static member access and requires IMediaImportTracker to be
        /// registered, since its events are subscribed without a null check.
        /// </summary>
        static ImportCommands()
        {
            _importAnalogCaptureCmd = new ModelCommand(new ModelCommandExecute(ImportAnalogCaptureExec),
                new ModelCommandCanExecute(ImportCanExec));

            _importDvCaptureCmd = new ModelCommand(new ModelCommandExecute(ImportDvCaptureExec),
                new ModelCommandCanExecute(ImportCanExec));

            _importGeneralCmd = new StateModelCommand(new ModelCommandExecute(ImportGeneralExec),
                    new ModelCommandCanExecute(ImportCanExec), false);

            _importDvdCmd = new ModelCommand(new ModelCommandExecute(ImportDvdExec),
                new ModelCommandCanExecute(ImportCanExec));

            _importDigiCamCmd = new ModelCommand(new ModelCommandExecute(ImportDigiCamExec),
                new ModelCommandCanExecute(ImportCanExec));
            
            _importStopMotionCmd = new ModelCommand(new ModelCommandExecute(ImportStopMotionExec),
                new ModelCommandCanExecute(ImportCanExec));

            _quickImportCmd = new ModelCommand(new ModelCommandExecute(QuickImportExec),
                new ModelCommandCanExecute(QuickImportCanExec));

            _tracker = PublicInterface.Get<IMediaImportTracker>();
            _importTool = PublicInterface.Get<IImportTool>();

            // Both handlers only call CommandManager.InvalidateRequerySuggested, which asks WPF to
            // re-evaluate CanExecute of bound commands whenever a job starts or ends.
            _tracker.ImportJobStarted += new EventHandler<ImportStatusEventArgs>(OnImportStatusChanged);
            _tracker.ImportJobEnded += new EventHandler<ImportJobEndedEventArgs>(OnImportJobEnded);

            isBreakImport = false;
        }

        public static ModelCommand ImportAnalogCapture
        {
            get
            {
                return _importAnalogCaptureCmd;
            }
        }

        public static ModelCommand ImportDvCapture
        {
            get
            {
                return _importDvCaptureCmd;
            }
        }

        public static StateModelCommand ImportGeneral
        {
            get
            {
                return _importGeneralCmd;
            }
        }

        public static ModelCommand ImportDvd
        {
            get
            {
                return _importDvdCmd;
            }
        }

        public static ModelCommand ImportDigiCam
        {
            get
            {
                return _importDigiCamCmd;
            }
        }

        public static ModelCommand ImportStopMotion
        {
            get
            {
                return _importStopMotionCmd;
            }
        }

        public static ModelCommand QuickImport
        {
            get
            {
                return _quickImportCmd;
            }
        }

        //transform
        public static void DoImportFiles(string[] files)
        {
            // A null array is ignored and only the first path is checked for emptiness. No target
            // collection or tags are set, so the job keeps the summary defaults.
            if (files != null && files[0].Length > 0)
            {
                ImportCommands.ImportJobData state = new ImportCommands.ImportJobData();

                MediaImportJobSummary summary = new MediaImportJobSummary();
                summary.TotalFileCount = files.Length;
                summary.KeepLatestImportCollection = true;
                summary.AddToLatestImportCollection = true;
                state.Summary = summary;
                state.Files = files;

                IMediaImportTracker _tracker = PublicInterface.Get<IMediaImportTracker>();
                // For screen capture the batch array is registered in filesImportThread so the
                // worker ends it as a screen-capture job; a capture arriving while another import
                // runs sets isBreakImport to true.
                if (IsScreenCapture)
                {
                    isBreakImport = _tracker.IsImportActive;
                    filesImportThread.Add(files);
                }

                System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(ImportFileListWaitCallback), state);
            }
        }

        #region tracker events

        private static void OnImportStatusChanged(object sender, ImportStatusEventArgs e)
        {
            CommandManager.InvalidateRequerySuggested();
        }

        private static void OnImportJobEnded(object sender, ImportJobEndedEventArgs e)
        {
            CommandManager.InvalidateRequerySuggested();
        }

        #endregion

        #region command exec methods

        private static void ImportAnalogCaptureExec(object param)
        {
            _importTool.Open(ImportMode.AnalogCapture);
        }

        private static void ImportDvCaptureExec(object param)
        {
            _importTool.Open(ImportMode.DigitalVideo);
        }

        private static void ImportGeneralExec(object param)
        {
            PublicInterface.Get<IDesktop>().StopPlayer();

            // One handler is added per call and ImportToolClosed removes one; removal with a new
            // delegate works because delegates compare equal by target and method. Open is modal,
            // so the closed event normally fires before Open returns and before State is assigned.
            _importTool.ImportToolClosed += new System.Action(ImportToolClosed);

            // A string parameter names the collection to preselect; any other parameter leaves
            // whatever name the tool already holds.
            string collectionName = param as string;
            if (!string.IsNullOrEmpty(collectionName))
            {
                _importTool.SetCurrentCollectionName(collectionName);
            }

            // A uint parameter is an asset database id: when it resolves to a file record, its
            // full path becomes the stop-motion project, and stop-motion mode is opened even when
            // it does not.
            if (param is uint)
            {
                IAssetDbQuery dbQuery = PublicInterface.Get<IAssetDbQuery>();
                uint id = (uint)param;
                IDbObject dbObject = dbQuery.GetDbObject(id);
                if (dbObject != null && dbObject.Record != null && dbObject.Record is DbFileRecord)
                {
                    DbFileRecord fileRecord = dbObject.Record as DbFileRecord;
                    _importTool.SetStopMotionProjectFile(fileRecord.FullPath);
                }
                _importGeneralCmd.State = _importTool.Open(ImportMode.StopMotion);
            }
            else
            {
                _importGeneralCmd.State = _importTool.Open(ImportMode.Generic);
            }
        }

        private static void ImportToolClosed()
        {
            _importTool.ImportToolClosed -= new System.Action(ImportToolClosed);
            _importGeneralCmd.State = false;
        }

        private static void ImportDvdExec(object param)
        {
            _importTool.Open(ImportMode.DvdBd);
        }

        private static void ImportDigiCamExec(object param)
        {
            _importTool.Open(ImportMode.DigitalCamera);
        }

        private static void ImportStopMotionExec(object param)
        {
            _importTool.Open(ImportMode.StopMotion);
        }

        private static bool ImportCanExec(object param)
        {
            return true;
        }

        private static void QuickImportExec(object param)
        {
            // Null when the command is invoked without ImportCommandParameters; every later use of
            // importParams checks for that.
            ImportCommandParameters importParams = param as ImportCommandParameters;

            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Title = LocalizationHelper.GetString("Import.QuickImport.ImportMediaFiles");

            // Each filter entry is a localized label, a '|', and a ';'-separated pattern list; the
            // extension strings are comma-separated, so commas are swapped for semicolons only in
            // the pattern part. Entry order: all asset types, video, picture, audio, project, all
            // files.
            StringBuilder filter = new StringBuilder(1024);
            filter.Append(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.ImportItemAssetType/Unknown"));
            filter.AppendFormat("|{0}|", FileExtHelper.Instance.AssetExtensionsString.Replace(',', ';'));
            filter.Append(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.ImportItemAssetType/Video"));
            filter.AppendFormat(" ({0})|{1}|", FileExtHelper.Instance.VideoExtensionsString, FileExtHelper.Instance.VideoExtensionsString.Replace(',', ';'));
            filter.Append(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.ImportItemAssetType/Picture"));
            filter.AppendFormat(" ({0})|{1}|", FileExtHelper.Instance.PictureExtensionsString, FileExtHelper.Instance.PictureExtensionsString.Replace(',', ';'));
            filter.Append(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.ImportItemAssetType/Audio"));
            filter.AppendFormat(" ({0})|{1}|", FileExtHelper.Instance.AudioExtensionsString, FileExtHelper.Instance.AudioExtensionsString.Replace(',', ';'));
            filter.Append(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.ImportItemAssetType/Project"));
            filter.AppendFormat(" ({0})|{1}|", FileExtHelper.Instance.ProjectExtensionsString, FileExtHelper.Instance.ProjectExtensionsString.Replace(',', ';'));
            filter.Append(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.ImportItemAssetType/All"));
            filter.Append(" (*.*)|*.*");
            dialog.Filter = filter.ToString();

            //Set default filter index, depends on the filter names sequence defined above.
            dialog.FilterIndex = 0;
            // The WinForms FilterIndex is 1-based, so 2, 3 and 4 pick the video, picture and audio
            // entries. Only a single one of these three types selects its entry; any mix of them
            // keeps 0. Example: AssetTypes {Picture} gives hasVideo false, hasPicture true,
            // hasAudio false, so index 3. AssetTypes must really be a HashSet<uint>, as the casts
            // assume.
            if (importParams != null
                && importParams.AssetTypes != null)
            {
                IAssetTypeRegistry typeRegistry = PublicInterface.Get<IAssetTypeRegistry>();
                bool hasVideo = ((HashSet<uint>)importParams.AssetTypes).Contains(typeRegistry.GetTypeIdByName("Video"));
                bool hasPicture = ((HashSet<uint>)importParams.AssetTypes).Contains(typeRegistry.GetTypeIdByName("Picture"));
                bool hasAudio = ((HashSet<uint>)importParams.AssetTypes).Contains(typeRegistry.GetTypeIdByName("Audio"));

                if (hasVideo)
                {
                    if (!hasAudio && !hasPicture)
                        dialog.FilterIndex = 2;
                }
                else if (hasPicture)
                {
                    if (!hasAudio)
                        dialog.FilterIndex = 3;
                }
                else if (hasAudio)
                {
                    dialog.FilterIndex = 4;
                }
            }
            ISettings settings = PublicInterface.Get<ISettings>();
            string settingPath = "QuickImport";
            string settingKey = "LastPath";
            // The last folder comes from the QuickImport settings section; when nothing is stored,
            // the current desktop folder is fetched through SHGetFolderPath into a 512-character
            // buffer.
            string lastPath = settings.ReadSettingString(settingPath, settingKey, "");
            if (lastPath.Length == 0)
            {
                StringBuilder sbBuffer = new StringBuilder(512);
                ShellAPI.SHGetFolderPath(
                    IntPtr.Zero,
                    ShellAPI.CSIDL.DESKTOP,
                    IntPtr.Zero,
                    ShellAPI.SHGFP.SHGFP_TYPE_CURRENT,
                    sbBuffer);
                lastPath = sbBuffer.ToString();
            }
            dialog.InitialDirectory = lastPath;
            dialog.Multiselect = true;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                IMediaImportTracker tracker = PublicInterface.Get<IMediaImportTracker>();
                // When the tracker is missing or an import is already active the selection is
                // dropped without notice, yet the folder is still remembered below.
                if (tracker != null && !tracker.IsImportActive)
                {
                    string[] files = dialog.FileNames;

                    if (files != null && files[0].Length > 0)
                    {
                        // Only the first selected file is tested for a UNC network path; a hit
                        // shows a warning and returns before the folder setting is written.
                        if (FileUtil.IsUncPath(files[0]))
                        {
                            BraverenMessageBox.Show(
                                   Application.Current.MainWindow,
                                   LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.ImportCommands.InvalidNetworkPath"),
                                   LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.Warning.Header"),
                                   MessageBoxButton.OK,
                                   MessageBoxImage.Exclamation);
                            return;
                        }

                        ImportCommands.ImportJobData state = new ImportCommands.ImportJobData();

                        MediaImportJobSummary summary = new MediaImportJobSummary();
                        summary.TotalFileCount = files.Length;
                        summary.KeepLatestImportCollection = true;
                        summary.AddToLatestImportCollection = true;
                        // Files go to the latest import collection only when no target collection
                        // was given; the next check also forces it when the target equals the
                        // summary's latest import collection name.
                        summary.SwitchToLatestImportCollection = (importParams == null || string.IsNullOrEmpty(importParams.TargetCollection));

                        //BUG FIX: New Import files moved to latest collection, not collection specified while import happens when user's preference is targeting the latest collection for the first time 
                        if (importParams != null && importParams.TargetCollection != null
                            && summary.LatestImportCollectionName != null && importParams.TargetCollection == summary.LatestImportCollectionName)
                        {
                            summary.SwitchToLatestImportCollection = true;
                        }
                        //BUG FIX END

                        state.Summary = summary;
                        state.Files = files;

                        // SystemTagsClassType reaches the job only through these parameters; the
                        // worker copies it onto the summary before BeginJob.
                        if (importParams != null)
                        {
                            state.TargetCollection = importParams.TargetCollection;
                            state.SystemTagsClassType = importParams.SystemTagsClassType;
                        }

                        importFileParam = importParams;
                        System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(ImportFileListWaitCallback), state);
                    }
                }

                // FileName is the first selected file, so its folder becomes the next initial
                // directory.
                settings.WriteSettingString(settingPath, settingKey, System.IO.Path.GetDirectoryName(dialog.FileName));
            }
        }

        #region classes/methods for transform
        /// <summary>
        /// Runs on a pool thread with the leftover paths of a split batch. It polls every 300 ms
        /// until no import is active and every registered screen-capture batch is gone from
        /// filesImportThread, then repeats the UNC check and builds a fresh job, taking only the
        /// target collection from importFileParam.
        /// </summary>
        private static void ImportFileRemain(object state)
        {
            IMediaImportTracker _tracker = PublicInterface.Get<IMediaImportTracker>();
            while (_tracker.IsImportActive || filesImportThread.Count != 0)
            {
                System.Threading.Thread.Sleep(300);
            }
            string[] files = (string[])state;

            if (files != null && files[0].Length > 0)
            {
                if (FileUtil.IsUncPath(files[0]))
                {
                    // The warning must run on the UI thread, so it is sent through the dispatcher
                    // with a synchronous Invoke; the worker waits for the box to close and then
                    // returns without importing.
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Threading.DispatcherOperationCallback(
                          delegate
                         {
                             BraverenMessageBox.Show(
                                    Application.Current.MainWindow,
                                    LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.ImportCommands.InvalidNetworkPath"),
                                    LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.Warning.Header"),
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Exclamation);
                             return null;
                         })
                      , null);
                    return;
                }

                ImportCommands.ImportJobData data = new ImportCommands.ImportJobData();

                MediaImportJobSummary summary = new MediaImportJobSummary();
                summary.TotalFileCount = files.Length;
                summary.KeepLatestImportCollection = true;
                summary.AddToLatestImportCollection = true;
                summary.SwitchToLatestImportCollection = (importFileParam == null || string.IsNullOrEmpty(importFileParam.TargetCollection));

                //BUG FIX: New Import files moved to latest collection, not collection specified while import happens when user's preference is targeting the latest collection for the first time 
                if (importFileParam != null && importFileParam.TargetCollection != null
                    && summary.LatestImportCollectionName != null && importFileParam.TargetCollection == summary.LatestImportCollectionName)
                {
                    summary.SwitchToLatestImportCollection = true;
                }
                //BUG FIX END

                data.Summary = summary;
                data.Files = files;

                if (importFileParam != null)
                {
                    data.TargetCollection = importFileParam.TargetCollection;
                }

                System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(ImportFileListWaitCallback), data);
            }
        } 
        #endregion

        /// <summary>
        /// Worker body for every batch: it polls every 300 ms while the tracker reports an active
        /// import, so batches queued during an import start after it, then opens a job, imports
        /// each file and closes the job.
        /// </summary>
        private static void ImportFileListWaitCallback(object state)
        {
            IMediaImportTracker _tracker = PublicInterface.Get<IMediaImportTracker>();
            while (_tracker.IsImportActive)
            {
                System.Threading.Thread.Sleep(300);
            }

            ImportCommands.ImportJobData data = state as ImportCommands.ImportJobData;
            if (data == null)
            {
                return;
            }
            MediaImportJobSummary summary = data.Summary;
            string[] files = data.Files;
            // Pending paths, used when the loop stops early; a file whose import throws stays in
            // this list.
            ArrayList lastFilesPath = new ArrayList(files);//store the files not yet imported

            IMediaImportAccess access = PublicInterface.Get<IMediaImportAccess>();
            if (access == null || summary == null || files == null)
            {
                return;
            }

            // BeginJob must come before the per-file calls, and each file goes through
            // PrepareFileImport before ImportFile.
            summary.SystemTagsClassType = data.SystemTagsClassType;
            access.BeginJob(summary);

            for (int i = 0; i < files.Length; i++)
            {
                string filePath = files[i];
                GetCompatibleProjectPath(ref filePath);
                access.PrepareFileImport(filePath, null);
                // A MediaImportException skips just that file and the loop goes on with the next
                // one.
                try
                {
                    MediaImportFilePostMetaData postData = null;
                    // Per-file metadata is sent only when the job does not switch to the latest
                    // import collection and a target collection exists; it then lists that one
                    // collection and the tag class. Otherwise null is passed.
                    if (!summary.SwitchToLatestImportCollection && !string.IsNullOrEmpty(data.TargetCollection))
                    {
                        postData = new MediaImportFilePostMetaData();
                        List<string> list = new List<string>();
                        list.Add(data.TargetCollection);
                        postData.Collections = list;
                        postData.SystemTagsClassType = data.SystemTagsClassType;
                    }
                    access.ImportFile(postData);
                    lastFilesPath.Remove(filePath);
                    // Example: batch [a, b, c] with isBreakImport true imports a, queues [b, c] to
                    // ImportFileRemain and breaks; the closing branch then clears the flag and
                    // ends this job with EndJob. With nothing left, the loop just goes on.
                    if (ImportCommands.isBreakImport == true)
                    {
                        if (lastFilesPath.Count != 0)
                        {
                            needImportFile = (string[])lastFilesPath.ToArray(typeof(string));
                            ThreadPool.QueueUserWorkItem(new WaitCallback(ImportFileRemain), needImportFile);
                            break;
                        }
                    }
                    // A shared stop flag checked after each file ends the loop; it is reset to
                    // false when this method finishes.
                    if (NGStudio.JohanssonTools.BraverenStudio.IsBreakImportFile == true)
                    {
                        break;
                    }
                }
                catch (MediaImportException)
                {
                }
            }
            // The screen-capture ending is chosen when any batch is still registered and
            // isBreakImport is false: IsScreenCapture is reset, the job ends as a screen-capture
            // job and MovieCommandFun(null) runs synchronously on the UI thread. Otherwise
            // isBreakImport is cleared and EndJob closes the job.
            if (ImportCommands.filesImportThread.Count != 0 && !isBreakImport)
            {
                ImportCommands.filesImportThread.Remove(files);
                ImportCommands.IsScreenCapture = false;
                access.EndScreenCaptureJob();

                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Threading.DispatcherOperationCallback(
                      delegate
                     {
                         MovieEditorNS.MovieEditorModelFactory.MovieCommandFun(null);
                         return null;
                     })
                  , null);
            }
            else
            {
                ImportCommands.filesImportThread.Remove(files);
                ImportCommands.isBreakImport = false;
                access.EndJob(false, null, false);
            }
            NGStudio.JohanssonTools.BraverenStudio.IsBreakImportFile = false;
        }
        //T3-7002 Importing Pinnacle 7.0 Project Fails in Pinnacle Studio
        public static void GetCompatibleProjectPath(ref string projectPath)
        {
            // Leaves the path unchanged unless the feature handler is present and reports the
            // checked feature as disabled; then the document manager classifies the file, and a
            // DVD project is saved as a sequence project whose returned path replaces the
            // argument.
            NGStudio.JohanssonTools.IPixieHandler _UISpecializedPixie = PublicInterface.Get<NGStudio.JohanssonTools.IPixieHandler>();
            if (_UISpecializedPixie != null && !_UISpecializedPixie.IsFeatureEnabled(NGStudio.JohanssonTools.PixieFeatureenum.e_T3_7002_RemovePinnacleDeviceDriver))
            {
                string pathClassID;
                PinnacleServices.IDocumentManager _DocumentManager = PublicInterface.Get<PinnacleServices.IDocumentManager>();
                _DocumentManager.QueryDocumentClass(projectPath, out pathClassID);
                if (pathClassID == ProjectFileTypes.DVDProjectFileType)
                {
                    IConvertDVDToSequence _DVDToSequenceConverter = PublicInterface.Get<IConvertDVDToSequence>();
                    projectPath = _DVDToSequenceConverter.SaveAsSequenceProject(projectPath);
                }
            }
        }

        #region helper classes

        /// <summary>
        /// State object for one batch handed to a pool thread; TargetCollection and
        /// SystemTagsClassType keep their defaults when a caller does not set them, as in
        /// DoImportFiles.
        /// </summary>
        private class ImportJobData
        {
            public MediaImportJobSummary Summary;
            public string[] Files;
            public string TargetCollection;
            public SystemTagsClass SystemTagsClassType;
        }

        #endregion

        private static bool QuickImportCanExec(object param)
        {
            return true;
        }

        #endregion
    }
}
