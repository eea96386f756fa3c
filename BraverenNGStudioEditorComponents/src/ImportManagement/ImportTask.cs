/*
 * Holds a queue of import items and runs them one by one inside a single media import job. Callers
 * Enqueue items, then PerformImport builds a job summary from the whole queue, calls BeginJob,
 * dequeues and imports items until the queue is empty or Cancel sets the flag, and calls EndJob in
 * a finally block. The item being imported is kept so Cancel and PauseRun can reach it from
 * another thread. Static helpers group numbered still pictures into image sequences, each written
 * as an .axs description file that replaces its frames in the list to import.
 */
namespace Braveren.NGStudio.EditorComponents.Import.ImportManagement
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.Api.Import.DeviceManagement;
    using Braveren.NGStudio.Api.Import.ImportManagement;
    
    public class ImportTask
    {
        private const string ANIMATIONFILEEXTENSION = ".axs";

        /// <summary>
        /// Held for the whole of PerformImport, so Enqueue blocks while an import is running.
        /// </summary>
        private object _lockObj;
        /// <summary>
        /// Guards only _currentItem, letting Cancel take the running item without waiting for the
        /// import lock.
        /// </summary>
        private object _lockCurrentItem;

        private IMediaImportAccess _mediaImportAccess;
        private Queue<ImportItem> _queue;

        private ImportItem _currentItem;

        private bool _canceled = false;
        private bool _paused = false;

        /// <summary>
        /// Not reset by PerformImport, so like ImportPath a second run continues from the values
        /// left by the first.
        /// </summary>
        public AssetImportFileType PathType = AssetImportFileType.Video;

        /// <summary>
        /// Save Import Path/File
        /// </summary>
        public string ImportPath = string.Empty;

        /// <summary>
        /// The imported files go into the project bin TagName, which the library then shows.
        /// </summary>
        public bool SwitchToProjectBin { get; set; }

        public string TagName { get; set; }
        
        /// <summary>
        /// Collects messages of failed items; the class itself never clears it, so it grows across
        /// runs and PerformImport returns this same list.
        /// </summary>
        private List<string> _unImportedFiles;

        /// <summary>
        /// Constructor
        /// </summary>
        public ImportTask()
        {
            this._mediaImportAccess = AppFramework.PublicInterface.Get<IMediaImportAccess>();

            this._lockObj = new object();
            this._lockCurrentItem = new object();
            this._unImportedFiles = new List<string>();

            this._queue = new Queue<ImportItem>();

            this._canceled = false;
            this._paused = false;            
        }

        /// <summary>
        /// Check if import task is canceled
        /// </summary>
        public bool IsCanceled
        {
            get { return _canceled; }
        }

        /// <summary>
        /// Check if import task is empty
        /// </summary>
        public bool IsEmpty
        {
            get { return _queue.Count == 0; }
        }

        /// <summary>
        /// Get Job Summary
        /// </summary>
        private MediaImportJobSummary GetJobSummary()
        {
            MediaImportJobSummary summary = new MediaImportJobSummary();
            // Count and bytes cover every item queued at the moment the job begins, including
            // items a later cancel leaves unimported.
            summary.TotalFileCount = _queue.Count;
            long summaryTotalBytes = 0;
            foreach (ImportItem item in _queue)
            {
                summaryTotalBytes += item.Size;
            }
            summary.TotalByteCount = summaryTotalBytes;
            // When set, the job asks for the latest import collection to be named TagName and
            // shown as a project bin.
            if (SwitchToProjectBin)
            {
                summary.SwitchToLatestImportCollection = true;
                summary.LatestImportCollectionName = TagName;
                summary.SystemTagsClassType = PinnacleServices.AssetDb.SystemTagsClass.ProjectBin;
            }
            return summary;
        }

        /// <summary>
        /// Add job to queue
        /// </summary>
        public void Enqueue(ImportItem item)
        {
            lock (_lockObj)
            {
                _queue.Enqueue(item);
            }
        }

        /// <summary>
        /// Check if file is already imported
        /// </summary>
        public bool IsItemAlreadyImported(ImportItem item)
        {
            return item.IsAlreadyImported();
        }

        /// <summary>
        /// Cancel operation
        /// </summary>
        public void Cancel()
        {
            // The flag is checked by the PerformImport loop before each item, so nothing further
            // is dequeued once it is set.
            _canceled = true;
            _paused = false;

            ImportItem item = null;

            lock (_lockCurrentItem)
            {
                if (_currentItem != null)
                {
                    item = _currentItem;
                    _currentItem = null;
                }
            }

            // The item is cancelled outside the lock, so a cancel that blocks cannot hold up
            // threads waiting for _lockCurrentItem.
            if (item != null)
            {
                item.Cancel();
            }
        }

        public void PauseRun()
        {
            // Each call flips the pause state; it is copied to the running item, if any, and to
            // each later item before its import starts.
            _paused = !_paused;
            if (_currentItem != null)
            {
                _currentItem.IsPaused = _paused;
            }
        }

        /// <summary>
        /// Perform operation
        /// </summary>
        public List<string> PerformImport()
        {
            lock (_lockObj)
            {
                MediaImportJobSummary jobSummary = this.GetJobSummary();
                jobSummary.AddToLatestImportCollection = true;

                // BeginJob and EndJob bracket the loop; the finally block makes EndJob run even
                // when an item throws something other than MediaImportException.
                this._mediaImportAccess.BeginJob(jobSummary);
                try
                {
                    while (!this.IsEmpty && !this.IsCanceled)
                    {
                        ImportItem item = _queue.Dequeue();

                        //get import directory
                        if (ImportPath == string.Empty || PathType < item.MediaType)
                        {
                            // The folder follows the item whose MediaType is higher than PathType
                            // in enum order, or the first item when ImportPath is empty; a type
                            // outside the four branches changes PathType but leaves ImportPath as
                            // it was.
                            PathType = item.MediaType;

                            if (PathType == AssetImportFileType.Video)
                            {
                                ImportPath = item.Settings.VideoFolder;
                            }
                            else if (PathType == AssetImportFileType.Audio)
                            {
                                ImportPath = item.Settings.AudioFolder;
                            }
                            else if (PathType == AssetImportFileType.PictureStill)
                            {
                                ImportPath = item.Settings.PictureFolder;
                            }
                            else if (PathType == AssetImportFileType.NonMedia)
                            {
                                ImportPath = item.Settings.ProjectFolder;
                            }
                        }

                        lock (_lockCurrentItem)
                        {
                            this._currentItem = item;
                        }

                        // A MediaImportException only records the file and moves on to the next
                        // item; any other exception ends the loop and leaves the rest of the queue
                        // in place.
                        try
                        {
                            item.IsPaused = this._paused;
                            item.PerformImport();
                        }
                        catch (MediaImportException exc)
                        {
                            //collect exceptions
                            _unImportedFiles.Add(exc.Message.Substring(26));
                        }
                    }
                }
                finally
                {
                    this._mediaImportAccess.EndJob();
                }
            }
            return _unImportedFiles;
        }

        /// <summary>
        /// Return current item actions
        /// </summary>
        public ItemActions GetImportActions()
        {
            // Reports the action of the next queued item, or Undefined when the queue is empty.
            ItemActions itemAction = ItemActions.Undefined;
            if (_queue.Count > 0)
            {
                ImportItem item = _queue.Peek();
                if (item != null)
                {
                    return item.Settings.ItemAction;
                }
            }
            return itemAction;
        }

        private static string CreateAnimationDescriptionFile(string destinationDirectoryPath, string sequenceName, string sequenceStartFilePath, int rate, int scale)
        {
            string sequenceFilePath = Path.Combine(destinationDirectoryPath, sequenceName + ANIMATIONFILEEXTENSION);
            // An existing file is never overwritten; a new name is taken from
            // FileNameUtils.GenerateNextFileName in the same folder.
            if (File.Exists(sequenceFilePath))
            {
                sequenceFilePath = Path.Combine(destinationDirectoryPath, FileNameUtils.GenerateNextFileName(destinationDirectoryPath, sequenceName, ANIMATIONFILEEXTENSION));
            }

            // Create file
            XmlWriter writer = new XmlTextWriter(sequenceFilePath, Encoding.Unicode);
            // The file is UTF-16 XML with one ImageSequence element holding the first frame's path
            // and the Rate and Scale values.
            writer.WriteStartElement("ImageSequence");
            writer.WriteAttributeString("ImagePath", sequenceStartFilePath);
            writer.WriteAttributeString("Rate", rate.ToString());
            writer.WriteAttributeString("Scale", scale.ToString());
            writer.WriteEndElement();
            writer.Close();

            return sequenceFilePath;
        }

        /// <summary>
        /// Key for one image sequence: frames belong together only when the path before the digits,
        /// the extension and the digit count all match exactly, so img01.png and img001.png, or
        /// .png and .PNG, form separate sequences.
        /// </summary>
        private class AnimationDescription
        {
            public string Name;
            public string Extension;
            public int DigitsCount;

            public override bool Equals(object obj)
            {
                AnimationDescription objToCheck = obj as AnimationDescription;
                if (objToCheck == null)
                    return false;
                return Name == objToCheck.Name && Extension == objToCheck.Extension && DigitsCount == objToCheck.DigitsCount;
            }

            public override int GetHashCode()
            {
                return Name.GetHashCode() ^ Extension.GetHashCode() ^ DigitsCount;
            }
        }

        private class AnimationData
        {
            /// <summary>
            /// Frames sorted by their number, so First() is the lowest frame; a repeated number
            /// makes Add throw ArgumentException.
            /// </summary>
            public SortedList<uint, ImportItem> ItemIndexes = new SortedList<uint, ImportItem>();
        }

        /// <summary>
        /// Splits a still picture's path into prefix, trailing digit run and extension. For
        /// C:/pics/img0012.png the scan starts at the 2, walks back over 0012 and stops at g,
        /// giving Name C:/pics/img, DigitsCount 4 and index 12.
        /// </summary>
        private static bool CheckItemIsAnimationEntry(ImportItem item, out AnimationDescription animation, out uint itemIndex)
        {
            itemIndex = uint.MaxValue;
            animation = null;

            if (item.MediaType != AssetImportFileType.PictureStill)
            { 
                return false;
            }

            string filePath = item.FileName;
            string extension = Path.GetExtension(filePath);
            if (String.IsNullOrEmpty(extension))
            {
                return false;
            }

            bool isNumeric = false;
            // Starts at the last character before the extension; a non-digit there, as in
            // photo.png, means no frame number.
            for (int i = (filePath.Length - extension.Length - 1); i >= 0; i--)
            {
                if (!isNumeric)
                {
                    // Find last numeric character
                    if (!Char.IsDigit(filePath[i]))
                    {
                        return false;
                    }
                    else
                    {
                        isNumeric = true;
                    }
                }
                else
                {
                    // Find the name of the sequence and frame index
                    if (!Char.IsDigit(filePath[i]))
                    {
                        animation = new AnimationDescription();
                        animation.Name = filePath.Substring(0, i + 1);
                        animation.DigitsCount = filePath.Length - extension.Length - i - 1;
                        animation.Extension = extension;
                        // A digit run larger than uint.MaxValue is not taken as a frame number.
                        if (!UInt32.TryParse(filePath.Substring(i + 1, animation.DigitsCount), out itemIndex))
                        {
                            return false;
                        }
                        return true; // because we now reached non-digit character
                    }
                }
            }

            return false; // whole file name is a number (for example 45.PNG)
        }

        /// <summary>
        /// Returns a new list with one .axs item per sequence of two or more frames first, in
        /// Dictionary enumeration order, then every other item in input order, then single-frame
        /// sequences; frames of a multi-frame sequence appear only through their .axs file.
        /// </summary>
        public static List<ImportItem> GetItemsAsAnimationImport(List<ImportItem> items)
        {
            List<ImportItem> animations = new List<ImportItem>();
            List<ImportItem> finalList = new List<ImportItem>();
            Dictionary<AnimationDescription, AnimationData> sequences = new Dictionary<AnimationDescription, AnimationData>();

            AnimationDescription animation;
            uint itemIndex;
            foreach (ImportItem item in items)
            {
                if (CheckItemIsAnimationEntry(item, out animation, out itemIndex))
                {
                    if (!sequences.ContainsKey(animation))
                    {
                        sequences.Add(animation, new AnimationData());
                    }

                    // Items of one sequence are gathered under the same key no matter where they
                    // appear in the input.
                    sequences[animation].ItemIndexes.Add(itemIndex, item);
                }
                else
                {
                    finalList.Add(item);
                }
            }

            foreach (KeyValuePair<AnimationDescription, AnimationData> kvp in sequences)
            {
                if (kvp.Value.ItemIndexes.Count == 1)
                {
                    finalList.Add(kvp.Value.ItemIndexes.First().Value);
                }
                else
                {
                    ImportItem importItem = kvp.Value.ItemIndexes.First().Value;

                    IFolderSettingsInspectorControlPanelModel documents = AppFramework.PublicInterface.Get<IFolderSettingsInspectorControlPanelModel>();
                    // The description file goes into the temp documents folder, with backslashes
                    // turned to forward slashes and the path lowercased.
                    string temp = documents.TempDocumentsFolder.Replace("\\", "/").ToLower();

                    // The sequence is named after the file part of the prefix (img for
                    // C:/pics/img), points at the source of its lowest frame, and takes rate and
                    // scale from that frame's settings.
                    string sequenceFilePath = CreateAnimationDescriptionFile(temp, Path.GetFileName(kvp.Key.Name), kvp.Value.ItemIndexes.First().Value.GetSourceFilePath(), importItem.Settings.AnimationFrameRate.Rate, importItem.Settings.AnimationFrameRate.Scale);
                    // The .axs item is set to be copied, with its source never deleted.
                    ImportItem pictureItem = new FileItem(sequenceFilePath, importItem.Device, importItem.Settings);
                    pictureItem.Settings.ItemAction = ItemActions.Copy;
                    pictureItem.Settings.DeleteOriginal =  DeleteOriginalType.No;

                    animations.Add(pictureItem);
                }
            }

            // Pictures with digits will be first
            animations.AddRange(finalList.ToArray());
            return animations;
        }
    }
}
