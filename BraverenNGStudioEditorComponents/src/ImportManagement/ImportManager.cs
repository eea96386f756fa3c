using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.TaskManagement;

namespace Braveren.NGStudio.EditorComponents.Import.ImportManagement
{
	public delegate void ImportFinishEventHandler(ItemActions action, bool isImportCompleted);

	/// <summary>
	/// Runs the queued import tasks one after another on a worker thread, and tells when it starts
	/// and stops, which files could not be imported and that the import is finished.
	/// </summary>
	public class ImportManager : ITaskManager, IPublicInterface
	{
		#region Private Members

		private readonly Queue<ImportTask> _tasks = new Queue<ImportTask>();
		private ImportTask _currentTask;
		private Thread _thread;
		private bool _isRunning;
		private bool _isCanceled;

		#endregion

		public string Description
		{
			get { return "Import Manager"; }
		}

		/// <summary>
		/// Raised when the user stops a running import; a handler sets Cancel to let it stop.
		/// </summary>
		public event CancelEventHandler CancelImportRequested;

		public event ImportFinishEventHandler NotifyImportFinish;

		/// <summary>
		/// Raised at the end of a run with the messages of the files that could not be imported.
		/// </summary>
		public event EventHandler<NotifyBraverenCollectionChangedEventArgs> GotUnimportedFiles;

		public event EventHandler StateChanged;

		/// <summary>
		/// The folder of the task finished last, which the finish window's Browse opens.
		/// </summary>
		public string ImportPath { get; private set; } = string.Empty;

		public bool IsRunning
		{
			get
			{
				lock (_tasks)
				{
					return _isRunning;
				}
			}
		}

		public void EnqueueTask(ImportTask task)
		{
			lock (_tasks)
			{
				_tasks.Enqueue(task);
			}
		}

		/// <summary>
		/// Starts running the queued tasks; does nothing while running or with an empty queue.
		/// </summary>
		public void Start()
		{
			lock (_tasks)
			{
				if (_isRunning || _tasks.Count == 0)
				{
					return;
				}
				_isRunning = true;
				_isCanceled = false;
			}
			_thread = new Thread(Run);
			_thread.IsBackground = true;
			_thread.Name = "Import";
			RaiseStateChanged();
			_thread.Start();
		}

		/// <summary>
		/// Cancels the running task and drops the queued ones, once CancelImportRequested agrees.
		/// </summary>
		public void Stop()
		{
			if (!IsRunning)
			{
				return;
			}

			CancelEventArgs args = new CancelEventArgs(CancelImportRequested == null);
			if (CancelImportRequested != null)
			{
				CancelImportRequested(this, args);
			}
			if (!args.Cancel)
			{
				return;
			}

			ImportTask task;
			lock (_tasks)
			{
				_isCanceled = true;
				_tasks.Clear();
				task = _currentTask;
			}
			if (task != null)
			{
				task.Cancel();
			}
		}

		private void Run()
		{
			List<string> unimportedFiles = new List<string>();
			while (true)
			{
				ImportTask task;
				lock (_tasks)
				{
					if (_tasks.Count == 0)
					{
						_currentTask = null;
						break;
					}
					task = _currentTask = _tasks.Dequeue();
				}
				// The stop-motion screen queues its task even when it has no frames (null): the
				// import still finishes, and its finish takes the project in.
				if (task != null)
				{
					unimportedFiles.AddRange(task.PerformImport());
					ImportPath = task.ImportPath;
				}
			}

			bool isImportCompleted;
			lock (_tasks)
			{
				_isRunning = false;
				isImportCompleted = !_isCanceled;
			}

			if (GotUnimportedFiles != null)
			{
				GotUnimportedFiles(this, new NotifyBraverenCollectionChangedEventArgs(unimportedFiles));
			}
			RaiseStateChanged();
			if (NotifyImportFinish != null)
			{
				NotifyImportFinish(ItemActions.OnlyShowResult, isImportCompleted);
			}
		}

		private void RaiseStateChanged()
		{
			EventHandler handler = StateChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}
}
