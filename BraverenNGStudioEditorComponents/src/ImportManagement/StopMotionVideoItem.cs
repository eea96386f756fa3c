/*
 * Turns a folder of numbered stop-motion frame images into one AVI file. Copy reads the size of
 * frame 0 to open the writer, then appends frames in index order. Each frame is repeated so that a
 * playback rate below the video rate still fills every second of video, and a running byte total
 * is reported as progress. Size and meta-data come from the estimate passed in, not from the
 * frames. The base PerformImport wraps Copy with cancellation cleanup and date correction when the
 * action is not Link.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.Win32DllImport;
using Braveren.NGStudio.Api;
using System.Xml.XPath;
using System.Drawing;
using System.Threading;

namespace Braveren.NGStudio.EditorComponents.Import.ImportManagement
{
    public class StopMotionVideoItem : ImportItem
    {
        private string _fileName;
        private string _framesDirPath;
        private DateTime _creationTime;
        private MediaImportFileMetaData _fileMetaData;
        private string _framesNamePrefix;
        private string _framesFileExtension;
        private int _videoFramerate;
        private int _playbackFramerate;
        private long _estimatedSize;

        public override ImportItemType ItemType
        {
            get { return ImportItemType.StopMotion; }
        }

        public override string FileName
        {
            get { return _fileName; }
        }

        public override long Size
        {
            get { return _estimatedSize; }
        }

        public override DateTime CreationTime
        {
            get { return _creationTime; }
        }

        public override MediaImportFileMetaData FileMetaData
        {
            get { return _fileMetaData; }
        }

        public override void AddIgnoreDuplicateItem()
        {
        }

        protected override MediaImportFilePostMetaData Copy()
        {
            MediaImportFilePostMetaData postMetaData = new MediaImportFilePostMetaData();

            // The base flow deletes or date-corrects the path from its own call, so this call must
            // give the same free name.
            string aviFilePath = GetDestinationFilePath();
            string frame0Path = GetFrameFilePath(0);
            // Frame 0 must exist; its physical dimensions set the video size, and its path is also
            // passed to Open. The bitmap is disposed at once so the file is not held open.
            Bitmap img = new Bitmap(frame0Path);
            SizeF size = img.PhysicalDimension;
            img.Dispose();

            AviWriter aviWriter = new AviWriter();
            aviWriter.Open(aviFilePath, frame0Path, (uint)_videoFramerate, (int)size.Width, (int)size.Height);

            // Counts the files with the frame extension. Frames are then fetched by index 0 to
            // count minus 1, so their names must run without gaps.
            int framesCount = GetFramesCount();
            // Integer repeats per frame, e.g. a video rate of 30 and a playback rate of 7 give 4.
            // A playback rate of zero divides by zero here, and a playback rate above the video
            // rate gives 0.
            int speedCoeff = (int)(Math.Truncate((double)_videoFramerate / _playbackFramerate));
            
            /// необходимо для воспроизведения фреймрейта, не кратного 30
            int balance = _videoFramerate - speedCoeff * _playbackFramerate;
            // Running total of bytes appended, counting a frame file's length once for each copy
            // written. It is reported as progress after every frame.
            long size_ = 0;
            
            int i = 0;
            // Worked example: video 30 and playback 7 give speedCoeff 4 and balance 2. Each group
            // of 7 source frames then yields 7 × 4 + 2 = 30 video frames, one second of video.
            int k = balance;
            // Cancellation ends the loop but the AVI is still closed, and the base flow then
            // deletes it. While paused, the loop sleeps without advancing i.
            while (i < framesCount && IsCanceled == false)
            {
                if (IsPaused == false)
                {
                    var currentFilePath = GetFrameFilePath(i);
                    for (int j = 0; j < speedCoeff; j++)
                        aviWriter.AppendFrame(currentFilePath);

                    FileInfo finfo = new FileInfo(currentFilePath);
                    size_ += finfo.Length * speedCoeff;

                    int remainder;
                    // k is reset to the balance at the start of every group of _playbackFramerate frames
                    // (one second of playback), so the first balance frames of each group get one extra copy.
                    Math.DivRem(i, _playbackFramerate, out remainder);
                    if (remainder == 0)
                        k = balance;
                    if (k > 0)
                    {
                        aviWriter.AppendFrame(currentFilePath);
                        k--;
                        size_ += finfo.Length;
                    }
                    i++;
                    SetTransferedBytesCount(size_);
                }
                else
                {
                    Thread.Sleep(20);
                }
            }

            aviWriter.Close();

            return postMetaData;
        }

        public StopMotionVideoItem(string itemName, string framesDirPath, string framesNamePrefix, string framesFileExtension, int videoFramerate, int playbackFramerate,
                                    long estimSize, MediaDevice device, ImportSettings settings)
            : base(device, settings)
        {
            _fileName = itemName;
            _framesDirPath = framesDirPath;
            _framesNamePrefix = framesNamePrefix;
            _framesFileExtension = framesFileExtension;
            _videoFramerate = videoFramerate;
            _playbackFramerate = playbackFramerate;
            _estimatedSize = estimSize;
            // Creation time is the moment the item is built. The CreationTimeStamp name rule and
            // time-zone date correction use this value.
            _creationTime = DateTime.Now;
            // Must follow the size assignment, because the meta-data copies Size.
            _fileMetaData = GetMetaData();
        }

        private MediaImportFileMetaData GetMetaData()
        {
            MediaImportFileMetaData md = new MediaImportFileMetaData();
            md.FileSize = Size;
            return md;
        }

        private int GetFramesCount()
        {
            int framesCount = 0;

            DirectoryInfo d = new DirectoryInfo(_framesDirPath);
            System.IO.FileInfo[] xFiles = d.GetFiles();
            foreach (System.IO.FileInfo aFile in xFiles)
            {
                // FileInfo.Extension includes the dot, and Equals compares case-sensitively. So
                // _framesFileExtension must match exactly, for example ".png" and not "png" or
                // ".PNG".
                if (aFile.Extension.Equals(_framesFileExtension))
                {
                    framesCount++;
                }
            }
            return framesCount;
        }

        private string GetFrameFilePath(int frameIndex)
        {
            // Example: prefix "frame", index 3 and extension ".png" give "frame(3).png" under the
            // frames folder.
            return Path.Combine(_framesDirPath, _framesNamePrefix + "(" + frameIndex.ToString() + ")" + _framesFileExtension);
        }
    }
}
