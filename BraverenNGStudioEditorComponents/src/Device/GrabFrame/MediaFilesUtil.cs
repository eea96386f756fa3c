using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Threading;
using Braveren.NGStudio.EditorComponents.Import.Win32DllImport;

namespace Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame
{
  /// <summary>
  /// Keeps the files of the grabbed frames in the temporary folder: writes each new frame as a
  /// JPEG file, deletes the file of a removed frame, and builds the AVI of the frames on demand.
  /// Every file written stays listed until DeleteMediaFiles, so files of an earlier session are
  /// deleted even after Clear. Made on the UI thread, whose dispatcher raises CurrentFrameSaved.
  /// </summary>
  public class MediaFilesUtil
  {
    public event EventHandler CurrentFrameSaved;

    private readonly List<string> _frameFiles = new List<string>();
    private readonly List<string> _writtenFiles = new List<string>();
    private string _aviFilePath;
    private bool _isAviOutdated = true;
    private int _framerate = 30;
    private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

    /// <summary>
    /// The AVI is &lt;tmpDir&gt;\&lt;filesPrefix&gt;.avi until SetAviFilePath names another.
    /// </summary>
    public MediaFilesUtil(string tmpDir, string filesPrefix)
    {
      _aviFilePath = Path.Combine(tmpDir, filesPrefix + ".avi");
    }

    /// <summary>
    /// With isInsertion the source is written to frameFilePath and placed at frameIndex; otherwise
    /// the frame at frameFilePath is removed with its file. framesCount is the caller's frame
    /// count: a frame at its last index or past it is appended.
    /// </summary>
    public void UpdateFrameFiles(Bitmap source, string frameFilePath, int frameIndex, int framesCount, bool isInsertion)
    {
      FrameUpdateType updateType;
      if (isInsertion)
      {
        Directory.CreateDirectory(Path.GetDirectoryName(frameFilePath));
        source.Save(frameFilePath, ImageFormat.Jpeg);
        _writtenFiles.Add(frameFilePath);
        _frameFiles.Insert(Math.Min(Math.Max(frameIndex, 0), _frameFiles.Count), frameFilePath);
        updateType = frameIndex >= framesCount - 1 ? FrameUpdateType.Appending : FrameUpdateType.Insertion;
      }
      else
      {
        _frameFiles.Remove(frameFilePath);
        _writtenFiles.Remove(frameFilePath);
        if (File.Exists(frameFilePath))
        {
          File.Delete(frameFilePath);
        }
        updateType = frameIndex >= framesCount ? FrameUpdateType.RemoveFromEnd : FrameUpdateType.RemoveFromMiddle;
      }
      _isAviOutdated = true;

      // Raised on the UI thread once the caller's work on the frame is done: stop motion puts the
      // frame into its list only when its insert command has run, after this call.
      _dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
      {
        if (CurrentFrameSaved != null)
        {
          CurrentFrameSaved(this, new FrameSavedEventArgs(updateType, frameIndex));
        }
      }));
    }

    /// <summary>
    /// Bytes of the files of the current frames.
    /// </summary>
    public long GetFramesTotalSize()
    {
      long size = 0;
      foreach (string frameFile in _frameFiles)
      {
        if (File.Exists(frameFile))
        {
          size += new FileInfo(frameFile).Length;
        }
      }
      return size;
    }

    /// <summary>
    /// Forgets the current frames; their files stay until DeleteMediaFiles.
    /// </summary>
    public void Clear()
    {
      _frameFiles.Clear();
      _isAviOutdated = true;
    }

    public void DeleteMediaFiles()
    {
      foreach (string file in _writtenFiles)
      {
        if (File.Exists(file))
        {
          File.Delete(file);
        }
      }
      _writtenFiles.Clear();
      _frameFiles.Clear();

      if (File.Exists(_aviFilePath))
      {
        File.Delete(_aviFilePath);
      }
      _isAviOutdated = true;
    }

    public void SetAviFilePath(string aviFilePath)
    {
      _aviFilePath = aviFilePath;
      _isAviOutdated = true;
    }

    public void SetFramerate(int framerate)
    {
      if (_framerate != framerate)
      {
        _framerate = framerate;
        _isAviOutdated = true;
      }
    }

    /// <summary>
    /// Size of the AVI that shows each frame once at the frame rate; the AVI is written again
    /// when the frames changed since. 0 without frames.
    /// </summary>
    public int GetAviFileSize()
    {
      if (_frameFiles.Count == 0)
      {
        return 0;
      }

      if (_isAviOutdated || !File.Exists(_aviFilePath))
      {
        AviWriter aviWriter = new AviWriter();
        aviWriter.Open(_aviFilePath, _frameFiles[0], (uint)_framerate, 0, 0);
        foreach (string frameFile in _frameFiles)
        {
          aviWriter.AppendFrame(frameFile);
        }
        aviWriter.Close();
        _isAviOutdated = false;
      }
      return (int)new FileInfo(_aviFilePath).Length;
    }
  }
}
