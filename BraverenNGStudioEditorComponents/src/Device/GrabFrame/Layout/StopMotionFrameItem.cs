/*
 * Represents one clip on track 1 of a stop-motion sequence as a frame item, with its timing, file
 * record and thumbnail. Properties read the clip's times and record from the model on demand, so
 * they follow whatever clip currently sits at ClipIndex. Slow work runs on two background STA
 * threads: one reloads thumbnails, and the other reads image sizes and then handles deferred
 * thumbnail updates. Items join static queues through the Push methods. StartManagerThread must
 * run before the queues are served, and EndManagerThread stops both loops and waits for them to
 * finish.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.Browser;
using Braveren.NGStudio.EditorComponents.MediaBrowser;
using Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.StopMotion;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.NGStudio.JohanssonTools;
using Braveren.PinnacleServices;
using Braveren.PinnacleServices.AssetDb;
using Braveren.PinnacleServices.AssetWatcherService;
using System.IO;

namespace Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.Layout
{
    public class StopMotionFrameItem : FrameItem
    {
        /// <summary>
        /// Shared converter that Title uses to format the clip start time.
        /// </summary>
        private static ValueConverterSecondsToTime sec2timecover = new ValueConverterSecondsToTime();

        /// <summary>
        /// Records which aspect fit was last applied: Normal is 4:3 for standard formats and Wide
        /// is 16:9 for the others. UpdateThumbnail uses it to refit only when the format kind
        /// changes.
        /// </summary>
        private enum ClipState
        {
            None,
            Normal,
            Wide
        }

        /// <summary>
        /// Stop flag polled by both manager loops. StartManagerThread clears it and
        /// EndManagerThread sets it.
        /// </summary>
        private static bool bClose = false;

        /// <summary>
        /// Count of manager loops that have exited. EndManagerThread waits until it reaches 2.
        /// </summary>
        private static int nExist = 0;
        /// <summary>
        /// Thumbnail reload queue, guarded by _lock and served by ReloadThumbnailManager. The next
        /// two lists are the size and update queues, guarded by _initLock and _updateLock and
        /// served by InitSizeManager.
        /// </summary>
        private static List<StopMotionFrameItem> _requireItemList = new List<StopMotionFrameItem>();
        private static List<StopMotionFrameItem> _requireInitItemList = new List<StopMotionFrameItem>();
        private static List<StopMotionFrameItem> _requireUpdateItemList = new List<StopMotionFrameItem>();
        private static object _lock = new object();
        private static object _initLock = new object();
        private static object _updateLock = new object();

        /// <summary>
        /// GetRecord must run before the placeholder lookup, because the placeholder depends on the
        /// record's asset type and status flags.
        /// </summary>
        public StopMotionFrameItem(uint clipIndex, StopMotionModel model, ModelCommand command)
            : base(command)
        {
            PropertyChanged += model.FrameItemPropertyChanged;
            _clipIndex = clipIndex;
            _model = model;
            GetRecord();
            _thumbnail = MediaLibraryViewConfig.Instance.GetThumbnailPlaceholder(_record.AssetType, _record.StatusFlags);
        }

        private StopMotionFrameItem.ClipState _clipState= StopMotionFrameItem.ClipState.None;

        private uint _clipIndex = uint.MaxValue;

        public uint ClipIndex
        {
            get { return _clipIndex; }
            set 
            { 
                // The record is resolved again only when the index actually changes.
                if (_clipIndex != value)
                {
                    _clipIndex = value;
                    GetRecord();
                }
            }
        }

        private StopMotionModel _model = null;
        public StopMotionModel Model
        {
            set { _model = value; }
        }


        private DbFileRecord _record = null;
        public DbFileRecord Record
        {
            get { return _record; }
        }

        private bool _bNeedUpdateThumbnail = false;
        private bool _bInitSize = false;
        private int _width = 0;
        private int _height = 0;

        public int Width
        {
            get
            {
                return _width;
            }
        }

        public int Height
        {
            get
            {
                return _height;
            }
        }

        /// <summary>
        /// End time of the clip, read from track 1 with selector 1 (ClipIn uses 0). Returns 0 when
        /// the model, sequence, document or track is missing.
        /// </summary>
        public double ClipOut
        {
            get
            {
                if (null == _model || null == _model.Sequence || null == _model.Document)
                    return 0;

                ITrack track = _model.Sequence.GetTrack(1);
                if (null == track)
                    return 0;

                return track.GetClipTime(_clipIndex, 1);
            }
        }

        /// <summary>
        /// Visible only when the path resolves to an existing file. Each read looks up the record
        /// again and checks the file system.
        /// </summary>
        public override Visibility IsPopup
        {
            get
            {
                if (FilePath != null &&
                    FilePath != string.Empty &&
                    File.Exists(FilePath))
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public override object Thumbnail
        {
            get { return _thumbnail; }
            // PopThumbnail mirrors Thumbnail, so change notices are raised for both names.
            set
            {
                if (_thumbnail != value)
                {
                    _thumbnail = value;
                    NotifyPropertyChanged("Thumbnail");
                    NotifyPropertyChanged("PopThumbnail");
                }
            }
        }
        public object PopThumbnail { get { return Thumbnail; } }

        public override double ClipIn
        {
            get
            {
                if (null == _model || null == _model.Sequence || null == _model.Document)
                    return 0;

                ITrack track = _model.Sequence.GetTrack(1);
                if (null == track)
                    return 0;

                return track.GetClipTime(_clipIndex, 0);
            }
            // Assigned values are ignored, because the value always comes from the track.
            set
            {
            }
        }

        public override string Title
        {
            get
            {
                if (null == _model || null == _model.Sequence || null == _model.Document)
                    return string.Empty;

                ITrack track = _model.Sequence.GetTrack(1);
                if (null == track)
                    return string.Empty;

                // The converter parameter is one divided by the video format's frame length, and
                // the result is the clip start time as text.
                return sec2timecover.Convert(track.GetClipTime(_clipIndex, 0), typeof(string), (double)((MTime)1.0 / _model.VideoFormat.FrameLength), null).ToString();
            }
            set
            {
            }
        }

        public override string FilePath
        {
            get
            {
                // The record is fetched again on each read, and forward slashes become
                // backslashes, so "C:/a/b.jpg" reads as "C:\a\b.jpg".
                GetRecord();
                if (null != _record)
                {
                    return _record.FullPath.Replace('/', '\\');
                }
                return string.Empty;
            }
            set
            {
            }
        }


        /// <summary>
        /// Skipped when the size is already known or the item is already queued.
        /// </summary>
        private void PushInitRequire()
        {
            lock (_initLock)
            {
                if (_bInitSize || _requireInitItemList.Contains(this))
                    return;

                _requireInitItemList.Add(this);
            }
        }

        private void PushUpdateRequire()
        {
            lock (_updateLock)
            {
                if (_requireUpdateItemList.Contains(this))
                    return;

                _requireUpdateItemList.Add(this);
            }
        }

        /// <summary>
        /// With bAddToTop, the item is moved to the front so it is served next. Otherwise it is
        /// appended only if it is not already queued.
        /// </summary>
        private void PushRequire(bool bAddToTop = false)
        {
            lock (_lock)
            {
                if (bAddToTop)
                {
                    if (_requireItemList.Contains(this))
                        _requireItemList.Remove(this);

                    _requireItemList.Insert(0, this);
                    return;
                }
                else
                {
                    if (_requireItemList.Contains(this))
                        return;

                    _requireItemList.Add(this);
                }
            }
        }

        /// <summary>
        /// The size queue has priority, and the update queue is read only when the size queue is
        /// empty. Both queue kinds are pushed together by UpdateThumbnail, so an item's InitSize
        /// runs before its queued update. Locks are held only while an item is taken off a queue,
        /// and the work itself runs outside them.
        /// </summary>
        private static void InitSizeManager()
        {
            while (!bClose)
            {
                StopMotionFrameItem item = null;
                lock (_initLock)
                {
                    if (0 != _requireInitItemList.Count)
                    {
                        item = _requireInitItemList[0];
                        _requireInitItemList.RemoveAt(0);
                    }
                }
                if (null != item)
                {
                    item.InitSize(item.Record.FullPath.Replace('/', '\\'));
                }
                else
                {
                    lock (_updateLock)
                    {
                        if (0 != _requireUpdateItemList.Count)
                        {
                            item = _requireUpdateItemList[0];
                            _requireUpdateItemList.RemoveAt(0);
                        }
                    }
                    if (null != item)
                    {
                        // Passes true for bUpdateLonely, which FitImage hands on to the model's
                        // DealCorp.
                        item.UpdateThumbnail(false, true);
                    }
                    else
                    {
                        // Both queues are empty, so the loop polls again after 100 ms.
                        System.Threading.Thread.Sleep(100);
                    }
                }
            }

            // Reports this loop's exit to EndManagerThread.
            lock (_lock)
            {
                ++nExist;
            }
        }

        private static void ReloadThumbnailManager()
        {
            while (!bClose)
            {
                StopMotionFrameItem item = null;
                lock (_lock)
                {
                    if (0 != _requireItemList.Count)
                    {
                        item = _requireItemList[0];
                        _requireItemList.RemoveAt(0);
                    }
                }
                if (null != item)
                {
                    item.ReloadThumbnail();
                }
                else
                {
                    System.Threading.Thread.Sleep(100);
                }
            }

            lock (_lock)
            {
                ++nExist;
            }
        }

        /// <summary>
        /// Starts from the missing-image resource, and the finally block assigns Thumbnail on every
        /// exit path. Any failed lookup or unavailable image therefore shows that resource. This
        /// runs on the reload thread.
        /// </summary>
        private void ReloadThumbnail()
        {
            ImageSource source = Application.Current.FindResource("Skin02_LibThumbMissing_Image") as ImageSource;
            try
            {
                if (null == _model || null == _model.Document)
                    return;

                // Gets the sequence from the document manager by document and root object id,
                // instead of using _model.Sequence.
                ISequence sequence = IQueryInterfaceHelpers.As<ISequence>(
                    PublicInterface.Get<IDocumentManager>().GetDocument(_model.Document.DocumentId).GetObject(_model.Document.RootObjectId));
                if (null == sequence)
                    return;

                IImageSource imageSource = IQueryInterfaceHelpers.As<IImageSource>(sequence);
                if (null == imageSource)
                    return;

                var imageParameters = new ImageParameters();

                ITrack track = sequence.GetTrack(1);
                if (null == track)
                    return;

                imageParameters.TrackIndex = 1;
                // Requests the frame at the clip's start time on track 1.
                imageParameters.Position = (MTime)track.GetClipTime(_clipIndex, 0);

                var thumbnail = new ImportDelayLoadedThumbnail();
                var requestState = imageSource.GetImage(thumbnail, imageParameters, ThumbnailRequestOptions.LowResolution | ThumbnailRequestOptions.ReadyOnly, null).State;

                if (requestState == CacheRequestState.Available)
                {
                    source = thumbnail.BitmapSource;
                }
            }
            finally
            {
                Thumbnail = source;
            }
        }

        private void GetRecord()
        {
            // Cleared first, so any failed step below leaves the record null.
            _record = null;
            if (null == _model || null == _model.Sequence || null == _model.Document)
                return;

            ITrack track = _model.Sequence.GetTrack(1);
            if (null == track)
                return;

            IBaseClip clip = track.GetClip(_clipIndex);
            if (null == clip)
                return;

            IDbObject dbObj = SequenceHelper.GetClipDbObject(clip);
            if (null == dbObj)
                return;

            _record = dbObj.Record as DbFileRecord;
        }

        /// <summary>
        /// Non-picture assets only queue a thumbnail reload and return true. A picture needs a
        /// known, non-zero size. Its fit factor is passed to DealCorp as a percentage, so a
        /// multiple of 1.333 becomes 133.3. The thumbnail is then marked for reload on the next
        /// UpdateThumbnail call.
        /// </summary>
        private bool FitImage(bool toStandard, bool bUpdateLonely)
        {
            IAssetTypeRegistry assetType = PublicInterface.Get<IAssetTypeRegistry>();
            if (Record.AssetType != assetType.GetTypeIdByName("Picture"))
            {
                PushRequire();
                return true;
            }

            if (!_bInitSize)
                return false;

            if (0 == _width || 0 == _height)
            {
                PushRequire();
                return false;
            }

            double fMultiple = GetFitMultiple(toStandard);
            _model.DealCorp(fMultiple * 100, _clipIndex, bUpdateLonely);
            _bNeedUpdateThumbnail = true;

            return true;
        }

        public void ResetThumbnail()
        {
            Thumbnail = MediaLibraryViewConfig.Instance.GetThumbnailPlaceholder(_record.AssetType, _record.StatusFlags);
        }

        /// <summary>
        /// Non-picture assets and missing files are marked as sized while width and height stay at
        /// their current values; the return is false for non-pictures and true for missing files. A
        /// picture takes its pixel size from an existing asset record. Otherwise it is imported
        /// under a temporary id to read the size.
        /// </summary>
        public bool InitSize(string fileName)
        {
            IAssetTypeRegistry assetType = PublicInterface.Get<IAssetTypeRegistry>();
            if (Record.AssetType != assetType.GetTypeIdByName("Picture"))
            {
                _bInitSize = true;
                return false;
            }

            if (!System.IO.File.Exists(fileName))
            {
                _bInitSize = true;
                return true;
            }

            IAssetDbQuery dbQuery = PublicInterface.Get<IAssetDbQuery>();
            uint dbKey;
            if (dbQuery.FindRecord(new DbFileRecordKeyPattern(fileName), out dbKey))
            {
                var dbObj = dbQuery.GetDbObject(dbKey);
                if (null != dbObj && null != dbObj.Record && dbObj.Record is DbFileRecord)
                {
                    DbFileRecord dbFileRecord = dbObj.Record as DbFileRecord;
                    _width = Convert.ToInt32(dbFileRecord.FilePixelX);
                    _height = Convert.ToInt32(dbFileRecord.FilePixelY);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                DbFileRecord outRecord = null;
                var importer = PublicInterface.Get<IAssetDbImport>();
                var info = new ImportInfo();
                // The import adds a record, which is found again and removed. The size values stay
                // available in outRecord.
                if (importer.ImportFile(fileName, /*useTempId*/ true, info, ref outRecord))
                {
                    if (dbQuery.FindRecord(new DbFileRecordKeyPattern(fileName), out dbKey))
                    {
                        PublicInterface.Get<IAssetDb>().RemoveRecord(dbKey);
                    }
                }

                // If no record comes back, _bInitSize stays false, so a later UpdateThumbnail
                // queues the item again.
                if (null == outRecord)
                    return false;

                _width = Convert.ToInt32(outRecord.FilePixelX);
                _height = Convert.ToInt32(outRecord.FilePixelY);
            }

            _bInitSize = true;
            return true;
         }

        /// <summary>
        /// Divides the larger per-axis scale by the smaller one. For a 1920x1080 picture,
        /// toStandard gives 4/1920 and 3/1080, so the result is 1.333; the 16:9 target gives 1.0.
        /// </summary>
        public double GetFitMultiple(bool toStandard)
        {
            double fWidth = toStandard? 4: 16;
            double fHeight = toStandard? 3: 9;

            double actualWidth = _width;
            double actualHeight = _height;

            double multipleX = fWidth / actualWidth;
            double multipleY = fHeight / actualHeight;
            double min = Math.Min(multipleX, multipleY);

            return Math.Max(multipleX, multipleY) / min;
        }

        /// <summary>
        /// Locks are taken in the order _lock, _initLock, _updateLock, so all three queues are
        /// emptied together while pushers wait.
        /// </summary>
        public static void Clear()
        {
            lock (_lock)
            {
                lock (_initLock)
                {
                    lock (_updateLock)
                    {
                        _requireItemList.Clear();
                        _requireInitItemList.Clear();
                        _requireUpdateItemList.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Empties only the reload queue. Pending size and update requests stay queued.
        /// </summary>
        public static void ClearRequireList()
        {
            lock (_lock)
            {
                _requireItemList.Clear();
            }
        }

        /// <summary>
        /// The exit count is reset before the loops start, so EndManagerThread counts only these
        /// two threads.
        /// </summary>
        public static void StartManagerThread()
        {
            lock (_lock)
            {
                nExist = 0;
            }
            bClose = false;
            var reloadThumThread = new System.Threading.Thread(new System.Threading.ThreadStart(ReloadThumbnailManager));
            reloadThumThread.SetApartmentState(System.Threading.ApartmentState.STA);
            reloadThumThread.Start();

            var InitSizeThread = new System.Threading.Thread(new System.Threading.ThreadStart(InitSizeManager));
            InitSizeThread.SetApartmentState(System.Threading.ApartmentState.STA);
            InitSizeThread.Start();
        }

        /// <summary>
        /// Blocks the caller, polling every 100 ms until both loops have exited. Each loop first
        /// finishes the item it is working on.
        /// </summary>
        public static void EndManagerThread()
        {
            bClose = true;
            while (2 != nExist)
            {
                System.Threading.Thread.Sleep(100);
            }
        }

        public void UpdateThumbnail(bool bAddToTop = false, bool bUpdateLonely = false)
        {
            // A reload left pending by an earlier fit is queued first.
            if(_bNeedUpdateThumbnail)
            {
                _bNeedUpdateThumbnail = false;
                PushRequire(bAddToTop);
            }
            // Without a size, both requests are queued. InitSizeManager then reads the size and
            // calls back here with bUpdateLonely set to true.
            if (!_bInitSize)
            {
                PushInitRequire();
                PushUpdateRequire();
                return;
            }

            bool bStandard = VideoFormatPresets.IsStandard(_model.VideoFormat);
            // Fits at most once per change between standard and wide formats, then returns. The
            // reload that this fit marks is queued on the next call.
            if(_clipState != ClipState.Normal && bStandard)
            {
                _clipState = ClipState.Normal;
                FitImage(true, bUpdateLonely);
                return;
            }

            if (_clipState != ClipState.Wide && !bStandard)
            {
                _clipState = ClipState.Wide;
                FitImage(false, bUpdateLonely);
                return;
            }

            // Once fitted, a reload is queued only while the placeholder is still being shown.
            if (_thumbnail == MediaLibraryViewConfig.Instance.GetThumbnailPlaceholder(_record.AssetType, _record.StatusFlags))
                PushRequire();
        }

        /// <summary>
        /// These properties are computed from the track, so bindings are told to read them again.
        /// </summary>
        public void Refresh()
        {
            NotifyPropertyChanged("FilePath");
            NotifyPropertyChanged("Title");
            NotifyPropertyChanged("IsPopup");
        }
    }
}
