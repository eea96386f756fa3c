using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace Braveren.NGStudio.EditorComponents.Import.Win32DllImport
{
	/// <summary>
	/// Writes a video-only AVI whose frames are JPEG images (Motion JPEG). A JPEG frame file is
	/// stored as it is, any other image is encoded to JPEG first.
	/// </summary>
	public class AviWriter
	{
		private BinaryWriter _writer;
		private readonly List<long> _frameOffsets = new List<long>();
		private readonly List<int> _frameSizes = new List<int>();
		private string _lastFramePath;
		private byte[] _lastFrame;
		private long _moviStart;
		private int _maxFrameSize;

		/// <summary>
		/// Creates the file. Width and height that are not given are taken from the first frame.
		/// </summary>
		public void Open(string aviFilePath, string firstFramePath, uint frameRate, int width, int height)
		{
			if (width <= 0 || height <= 0)
			{
				using (Image firstFrame = Image.FromFile(firstFramePath))
				{
					width = firstFrame.Width;
					height = firstFrame.Height;
				}
			}

			_writer = new BinaryWriter(new FileStream(aviFilePath, FileMode.Create));
			WriteFourCC("RIFF"); _writer.Write(0); WriteFourCC("AVI ");
			WriteFourCC("LIST"); _writer.Write(4 + 64 + 12 + 64 + 48); WriteFourCC("hdrl");

			WriteFourCC("avih"); _writer.Write(56);
			_writer.Write((int)(1000000 / frameRate));
			_writer.Write(0); _writer.Write(0);
			_writer.Write(0x10);                          // AVIF_HASINDEX
			_writer.Write(0);                             // total frames, set by Close
			_writer.Write(0); _writer.Write(1);
			_writer.Write(0);                             // suggested buffer size, set by Close
			_writer.Write(width); _writer.Write(height);
			_writer.Write(new byte[16]);

			WriteFourCC("LIST"); _writer.Write(4 + 64 + 48); WriteFourCC("strl");
			WriteFourCC("strh"); _writer.Write(56);
			WriteFourCC("vids"); WriteFourCC("MJPG");
			_writer.Write(0); _writer.Write(0); _writer.Write(0);
			_writer.Write(1); _writer.Write((int)frameRate);  // scale, rate
			_writer.Write(0);
			_writer.Write(0);                             // length, set by Close
			_writer.Write(0);                             // suggested buffer size, set by Close
			_writer.Write(-1); _writer.Write(0);
			_writer.Write((short)0); _writer.Write((short)0); _writer.Write((short)width); _writer.Write((short)height);

			WriteFourCC("strf"); _writer.Write(40);
			_writer.Write(40); _writer.Write(width); _writer.Write(height);
			_writer.Write((short)1); _writer.Write((short)24);
			WriteFourCC("MJPG");
			_writer.Write(width * height * 3);
			_writer.Write(new byte[16]);

			WriteFourCC("LIST"); _writer.Write(0); _moviStart = _writer.BaseStream.Position; WriteFourCC("movi");
		}

		/// <summary>
		/// Appends one frame; appending the same file again repeats it without reading it again.
		/// </summary>
		public void AppendFrame(string framePath)
		{
			if (framePath != _lastFramePath)
			{
				_lastFrame = ReadJpeg(framePath);
				_lastFramePath = framePath;
			}

			_frameOffsets.Add(_writer.BaseStream.Position - _moviStart);
			_frameSizes.Add(_lastFrame.Length);
			_maxFrameSize = Math.Max(_maxFrameSize, _lastFrame.Length);

			WriteFourCC("00dc"); _writer.Write(_lastFrame.Length); _writer.Write(_lastFrame);
			if (_lastFrame.Length % 2 != 0)
			{
				_writer.Write((byte)0);
			}
		}

		/// <summary>
		/// Writes the index and the sizes and counts of the headers, and closes the file.
		/// </summary>
		public void Close()
		{
			if (_writer == null)
			{
				return;
			}

			long moviEnd = _writer.BaseStream.Position;
			WriteFourCC("idx1"); _writer.Write(_frameOffsets.Count * 16);
			for (int i = 0; i < _frameOffsets.Count; i++)
			{
				WriteFourCC("00dc"); _writer.Write(0x10); _writer.Write((int)_frameOffsets[i]); _writer.Write(_frameSizes[i]);
			}
			long fileEnd = _writer.BaseStream.Position;

			WriteAt(4, (int)(fileEnd - 8));
			WriteAt(12 + 12 + 8 + 16, _frameOffsets.Count);                 // avih total frames
			WriteAt(12 + 12 + 8 + 28, _maxFrameSize);                       // avih buffer size
			WriteAt(12 + 12 + 64 + 12 + 8 + 32, _frameOffsets.Count);       // strh length
			WriteAt(12 + 12 + 64 + 12 + 8 + 36, _maxFrameSize);             // strh buffer size
			WriteAt(_moviStart - 4, (int)(moviEnd - _moviStart));

			_writer.Close();
			_writer = null;
		}

		private static byte[] ReadJpeg(string framePath)
		{
			string extension = Path.GetExtension(framePath).ToLowerInvariant();
			if (extension == ".jpg" || extension == ".jpeg")
			{
				return File.ReadAllBytes(framePath);
			}

			using (Image frame = Image.FromFile(framePath))
			using (MemoryStream jpeg = new MemoryStream())
			{
				frame.Save(jpeg, ImageFormat.Jpeg);
				return jpeg.ToArray();
			}
		}

		private void WriteFourCC(string fourCC)
		{
			_writer.Write(Encoding.ASCII.GetBytes(fourCC));
		}

		private void WriteAt(long position, int value)
		{
			_writer.BaseStream.Position = position;
			_writer.Write(value);
			_writer.BaseStream.Position = _writer.BaseStream.Length;
		}
	}
}
