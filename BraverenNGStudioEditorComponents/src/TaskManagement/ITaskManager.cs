using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Xml.Serialization;
using Braveren.AppFramework;


namespace Braveren.NGStudio.EditorComponents.Import.TaskManagement
{
	public interface ITaskManager : IPublicInterface
	{
    void Start();
    void Stop();

    /// <summary>
    /// Callers can watch StateChanged to learn when this value may have changed.
    /// </summary>
    bool IsRunning { get; }

    /// <summary>
    /// Occurs when the task manager starts or stops a task.
    /// </summary>
    event EventHandler StateChanged;
  }

  // TaskMode indentifies what kind of round task can be requested from the AudioVideoCommand handler
  public enum TaskMode
  {
    None = 0,
    Import = 1,
    Capture = 2,
    StopMotion = 3,
    Snapshot = 4,
    ScanAndImport = 5,
	DownloadAndImport = 6
  }

}
