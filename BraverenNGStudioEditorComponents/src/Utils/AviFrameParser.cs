/*
 * Reads single frames from an AVI file by walking chunk sizes at fixed header positions. The
 * constructor opens the file and builds a list of (start, length) index entries. GetFrame then
 * copies one frame's bytes into a Bitmap. If the file cannot be opened, the failure is logged and
 * the frame list stays null, so GetFrame returns null. A static helper patches frame-rate fields
 * at fixed byte offsets in the header. Dispose closes the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;

namespace Braveren.NGStudio.EditorComponents.Import.Utils
{
    public class AviFramePos
    {
        int _start;
        public int Start { get { return _start; } }

        int _length;
        public int Length { get { return _length; } }

        /// <summary>
        /// Start is relative to the frame-data base computed by the parser, not to the beginning of
        /// the file.
        /// </summary>
        public AviFramePos(int frameStart, int frameLength)
        {
            _start = frameStart;
            _length = frameLength;
        }
    }

    public class AviParser : IDisposable
    {
        private string _path;
        private int _count;
        private FileStream _file;
        private List<AviFramePos> _framesList;
        private int _framesOffset;

        /// <summary>
        /// framesCount is the number of index entries to read; it is not checked against the file's
        /// contents.
        /// </summary>
        public AviParser(string filePath, int framesCount)
        {
            _path = filePath;
            _count = framesCount;
            _framesOffset = 0;
            Init();
            _framesList = GetFrames();
        }

        public Bitmap GetFrame(int index)
        {
            // An index past the count, or a file that failed to open, yields null; a negative
            // index throws from the list indexer.
            if (_framesList != null && _framesList.Count > index)
            {
                MemoryStream stream = GetFrame(_framesList[index]);
                Bitmap bmpFrame;
                using (Bitmap decoded = new Bitmap(stream))
                {
                    // The decoded image is copied into a new Bitmap so the result does not depend
                    // on the MemoryStream closed below, which GDI+ would otherwise need kept open.
                    bmpFrame = new Bitmap(decoded);
                }
                stream.Close();
                stream.Dispose();
                return bmpFrame;
            }

            return null;
        }

        public void Dispose()
        {
            if (_file != null)
            {
                _file.Close();
                _file.Dispose();
                _file = null;
            }
        }

        public static void AviFileSetFrameRate(string filePath, int framerate)
        {
            try
            {
                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite))
                {
                    // Microseconds per frame: framerate 25 gives 40000. A framerate of 0 throws
                    // DivideByZeroException, which is not caught here.
                    int frameTime = 1000000 / framerate;

                    stream.Seek(32, SeekOrigin.Begin);
                    // Written least significant byte first: 40000 is 0x9C40, giving bytes 0x40,
                    // 0x9C, 0, 0.
                    for (int i = 0; i < 4; i++)
                    {
                        byte frTime = (byte)(frameTime % 256);
                        frameTime = frameTime / 256;
                        stream.WriteByte(frTime);
                    }


                    // The frame rate itself is written the same way; 25 gives bytes 25, 0, 0, 0.
                    stream.Seek(132, SeekOrigin.Begin);
                    for (int i = 0; i < 4; i++)
                    {
                        byte fr = (byte)(framerate % 256);
                        framerate = framerate / 256;
                        stream.WriteByte(fr);
                    }
                }
            }
            catch (IOException)
            {
                Braveren.AppFramework.ResDebug.wPrintf(915u, 5u, String.Format("StopMotion: AviParser Cannot open file IOException: {0}", filePath));
            }
            catch (UnauthorizedAccessException)
            {
                Braveren.AppFramework.ResDebug.wPrintf(915u, 5u, String.Format("StopMotion: AviParser Cannot open file UnauthorizedAccessException: {0}", filePath));
            }
        }

        private void Init()
        {
            try
            {
                _file = new FileStream(_path, FileMode.Open, FileAccess.Read);
            }
            catch (IOException)
            {
                _file = null;
                Braveren.AppFramework.ResDebug.wPrintf(915u, 5u, String.Format("StopMotion: AviParser Cannot open file IOException: {0}", _path));
            }
            catch (UnauthorizedAccessException)
            {
                _file = null;
                Braveren.AppFramework.ResDebug.wPrintf(915u, 5u, String.Format("StopMotion: AviParser Cannot open file UnauthorizedAccessException: {0}", _path));
            }
        }

        private List<AviFramePos> GetFrames()
        {
            if (_file == null)
                return null;

            List<AviFramePos> framesList = new List<AviFramePos>();
            // Each step lands on the size field of the next chunk. For example, if the first two
            // sizes read are 100 and 200, offset goes 16 → 124 → 332 and _framesOffset becomes
            // 344.
            int offset = 0x10;
            _file.Seek(offset, SeekOrigin.Begin);
            offset += GetChunkSize() + 8;
            _file.Seek(offset, SeekOrigin.Begin);
            offset += GetChunkSize() + 8;
            _framesOffset = offset + 12;
            _file.Seek(offset, SeekOrigin.Begin);
            offset += GetChunkSize() + 12;
            _file.Seek(offset, SeekOrigin.Begin);
            for (int i = 0; i < _count; i++)
            {
                // Each index entry spans 16 bytes; the first 8 are skipped, then the start and the
                // length are read.
                offset += 8;
                _file.Seek(offset, SeekOrigin.Begin);
                int start = GetChunkSize();
                int length = GetChunkSize();
                framesList.Add(new AviFramePos(start, length));
                offset += 8;
            }
            return framesList;

        }

        private MemoryStream GetFrame(AviFramePos pos)
        {
            if (_file == null)
                return null;

            MemoryStream ms = new MemoryStream();
            byte[] arr = new byte[pos.Length];
            // Seeks to the frame-data base plus the entry's start and reads Length bytes into the
            // buffer.
            _file.Seek(_framesOffset + pos.Start, SeekOrigin.Begin);
            _file.Read(arr, 0, pos.Length);
            ms.Write(arr, 0, pos.Length);
            ms.Position = 0;
            return ms;
        }

        private int GetChunkSize()
        {
            int result = 0;
            for (int i = 0; i < 4; i++)
            {
                // Assembles four bytes least significant first; at end of file ReadByte's -1 sets
                // every bit, so the result is -1.
                result |= _file.ReadByte() << (i * 8);
            }
            return result;
        }

        }
}
