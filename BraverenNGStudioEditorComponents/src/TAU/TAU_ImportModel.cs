/*
 * Test-automation model that exposes import state and file checks, and raises report text to its
 * view. Initialize fetches the media import tracker and subscribes to it. From then on, tracker
 * events update the running flag and the latest progress status, which the read-only properties
 * return.
 */
using System;
using System.ComponentModel;
using System.IO;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;


namespace Braveren.NGStudio.EditorComponents.Import.TAU
{
    class ReportEventArgs : EventArgs
    {
        public string Text;

        public ReportEventArgs(string text)
        {
            Text = text;
        }
    }

    public class TAU_ImportModel : Model, ITAU_ImportModel, IPublicInterface
    {
        /// <summary>
        /// Set only in Initialize, so the properties reflect tracker events only after that call.
        /// </summary>
        private IMediaImportTracker _importTracker;
        private bool _isImportRunning;
        private ImportStatusEventArgs _importStatus;

        public event EventHandler ReportAdded;

        public string Description
        {
            get
            {
                return "Test Automation ImportModel";
            }
        }

        public override void Initialize(MVCInfo info)
        {
            _importTracker = PublicInterface.Get<IMediaImportTracker>();

            _importTracker.ImportProgressChanged += OnImportProgressChanged;
            _importTracker.ImportJobStarted += OnImportJobStarted;
            _importTracker.ImportJobEnded += OnImportJobEnded;
        }

        public bool IsImportRunning
        {
            get { return _isImportRunning; }
        }

        /// <summary>
        /// Holds the most recent progress event; it stays null until the first progress update
        /// arrives.
        /// </summary>
        public ImportStatusEventArgs ImportStatus
        {
            get { return _importStatus; }
        }

        public void DoReport(string text)
        {
            var e = new ReportEventArgs(text);

            // With no subscriber the report text is dropped. TAU_ImportView subscribes and appends
            // the text to its report window.
            if (ReportAdded != null)
            {
                ReportAdded(this, e);
            }
        }

        public bool IsFileExist(string filePath)
        {
            return File.Exists(filePath);
        }

        /// <summary>
        /// A missing file returns 0, the same result as an existing empty file.
        /// </summary>
        public long GetFileSize(string filePath)
        {
            var fileInfo = new FileInfo(filePath);

            if (!fileInfo.Exists)
            {
                return 0;
            }

            return fileInfo.Length;
        }

        private void OnImportProgressChanged(object sender, ImportStatusEventArgs e)
        {
            _importStatus = e;
        }

        private void OnImportJobStarted(object sender, ImportStatusEventArgs e)
        {
            _isImportRunning = true;
        }

        /// <summary>
        /// Only the running flag is cleared; the last progress status is kept.
        /// </summary>
        private void OnImportJobEnded(object sender, ImportJobEndedEventArgs e)
        {
            _isImportRunning = false;
        }
    }
}
