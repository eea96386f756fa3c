/*
 * Imports one title from a disc through the DiscImporterWrapper taken from the device. The
 * constructor caches the title's size, recording time and metadata. PrepareForImport must succeed
 * before Copy, because Copy reads from the title stream it obtains. Copy picks a destination path
 * that does not clash with an existing file and streams the title in 32 KiB reads. The copy loop
 * honours pause, cancel and low disk space, and reports the running byte count through
 * SetTransferedBytesCount.
 */
using System;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.InteropServices;
using DiscImporter;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.Api;
using System.IO;
using System.Threading;

namespace Braveren.NGStudio.EditorComponents.Import.ImportManagement
{
    public class DVDItem : ImportItem
    {
        private string _fileName;
        private int _titleIndex;
        private long _titleSize;
        private DateTime _creationTime;
        private IStream _titleStream;
        private DiscImporterWrapper _discImporter;
        MediaImportFileMetaData _fileMetaData;
        #region IsValid
        public bool IsValid
        {
            get { return _discImporter.IsTitleValid(_titleIndex); }
        }
        #endregion

        /// <summary>
        /// 2048-byte sectors; the copy loop reads 16 of them at a time, 16 × 2048 = 32768 bytes per
        /// read.
        /// </summary>
        private int _LBS = 2048; // Logical Block Size (sector)
        public DVDItem(DVDBDDevice device, string itemName, int titleIndex, ImportSettings settings)
        : base(device, settings)
        {
            _titleIndex = titleIndex;
            _discImporter = device.GetCurrentDiscImporter();

            _fileName = itemName;
            _titleSize = _discImporter.GetTitleSize(_titleIndex);
            // The unboxing cast throws unless the wrapper returns a boxed DateTime.
            _creationTime = (DateTime)_discImporter.GetTitleRecordingTime(_titleIndex);

            _fileMetaData = GetMetaData();
        }

        #region Properties

        public override ImportItemType ItemType
        {
            get
            {
                return ImportItemType.DVD;
            }
        }

        public override string FileName
        {
            get
            {
                return _fileName;
            }
        }

        public override long Size
        {
            get
            {
                return GetSizeLong();
            }
        }

        public override DateTime CreationTime
        {
            get
            {
                return _creationTime;
            }
        }
        
        public override MediaImportFileMetaData FileMetaData
        {
            get
            {
                return _fileMetaData;
            }
        }

        #endregion

        /// <summary>
        /// IncrementFilePathIfExist changes the name when the path is taken, so an existing file is
        /// never overwritten.
        /// </summary>
        public override string GetDestinationFilePath()
        {
            // get destination file path
            string destFilePath = base.GenerateFilePath(true);
            // if file is exist in target folder - autoname it
            base.IncrementFilePathIfExist(ref destFilePath);
            return destFilePath;
        }

        protected override Braveren.NGStudio.Api.MediaImportFilePostMetaData Copy()
        {
            Braveren.NGStudio.Api.MediaImportFilePostMetaData postMetadata = new Braveren.NGStudio.Api.MediaImportFilePostMetaData(); 

            string destFilePath = GetDestinationFilePath();

            PerformCopyingLoop(destFilePath);

            return postMetadata;
        }

        public bool PrepareForImport()
        {
            // Returns false when the wrapper yields null or an object that is not an IStream; Copy
            // needs this stream set.
            _titleStream = _discImporter.GetTitleStreamObject(_titleIndex) as IStream;
            return _titleStream != null;
        }

        public void SetFileName(string fileName)
        {
            _fileName = fileName;
        }

        public void SetFileNameExtension(string extension)
        {
            // Replaces only the extension; for example "Title1.vob" with ".mpg" becomes
            // "Title1.mpg".
            _fileName = Path.GetFileNameWithoutExtension(_fileName) + extension;
        }

        public override void AddIgnoreDuplicateItem()
        {
            // do nothing
        }

        int PerformCopyingLoop(string destFilePath)
        {
            int operationResult = 0;

            // FileMode.Create truncates any existing file at this path.
            FileStream fsDest = new FileStream(destFilePath, FileMode.Create);

            long lTransfered = 0;
            long lBlocks = 16;
            long lTransfer = lBlocks * _LBS;
            byte[] bufPtr = new byte[(int)lTransfer];
            // Unmanaged int that IStream.Read fills with the byte count; it is freed on each exit
            // path the loop takes.
            IntPtr nread = Marshal.AllocHGlobal(sizeof(int));

            while (true)
            {
                if (IsCanceled || IsLowDiskSpace)
                {
                    // Cancellation or low disk space stops the loop with result 3, and the partial
                    // file is closed below.
                    operationResult = 3; // cancel operations and delete the file
                    break;
                }

                if (!IsPaused)
                {
                    try
                    {
                        _titleStream.Read(bufPtr, (int)lTransfer, nread);
                    }
                    catch (COMException e)
                    {
                        // This single error code ends the copy as if the stream had run out. Any
                        // other COM error closes the file, frees the counter and raises
                        // MediaImportException.
                        if (e.ErrorCode == -2147467259)
                        {
                            break;
                        }
                        fsDest.Close();
                        Marshal.FreeHGlobal(nread);
                        throw new MediaImportException("Title stream read failed: " + destFilePath);
                    }

                    int cb = Marshal.ReadInt32(nread);
                    // A read of zero bytes marks the end of the title.
                    if (cb == 0)
                    {
                        break;   // We can't read any more, so break long.
                    }

                    fsDest.Write(bufPtr, 0, cb);
                    // Running total; for example, three full reads report 98304 bytes.
                    lTransfered += cb;

                    SetTransferedBytesCount(lTransfered);
                }
                else
                {
                    // While paused, the loop polls every 20 ms without reading, and still checks
                    // for cancellation on each pass.
                    Thread.Sleep(20);
                }
            }

            fsDest.Close();
            Marshal.FreeHGlobal(nread);

            return operationResult;
        }

        private MediaImportFileMetaData GetMetaData()
        {
            MediaImportFileMetaData metaData = new MediaImportFileMetaData()
            {
                FileSize = GetSizeLong()
            };
            return metaData;
        }

        /// <summary>
        /// Returns the size cached in the constructor; the disc is not queried again.
        /// </summary>
        private long GetSizeLong()
        {
            return _titleSize;
        }
    }
}
