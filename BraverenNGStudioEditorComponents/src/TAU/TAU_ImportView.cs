/*
 * Invisible test-automation view that shows model reports in a separate window. Initialize
 * subscribes to the model's ReportAdded. The first report creates and shows the window, and each
 * later report is appended to its text.
 */
using System.Windows;
using Braveren.AppFramework.WPF;
using System;


namespace Braveren.NGStudio.EditorComponents.Import.TAU
{
    public class TAU_ImportView : View
    {
        private TAU_ImportModel _model;
        private TAU_ReportWindow _reportWindow;

        public override IModel Model
        {
            set
            {
                base.Model = value;
                // The cast gives null for any other model type, so Initialize would then fail when
                // it subscribes.
                _model = Model as TAU_ImportModel;
            }
        }

        public override FrameworkElement UIElement
        {
            // A new empty element is returned on each get, so the view has no visible content of
            // its own.
            get { return new FrameworkElement(); }
        }

        public override string ViewName
        {
            get { return "Test Automation ImportView";  }

        }

        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);
            _model.ReportAdded += OnReportAdded;
        }

        private void OnReportAdded(object sender, EventArgs e)
        {
            var args = e as ReportEventArgs;

            if (args == null)
            {
                return;
            }

            // The first report becomes the window's initial text rather than being appended.
            if (_reportWindow == null)
            {
                InitReportWindow(args.Text);
                return;
            }

            AddReportText(args.Text);
        }

        private void InitReportWindow(string reportText)
        {
            _reportWindow = new TAU_ReportWindow();
            _reportWindow.ReportText = reportText;
            // Owned by the main window and not focusable, so the report does not take focus from
            // the application.
            _reportWindow.Owner = Application.Current.MainWindow;
            _reportWindow.Focusable = false;
            _reportWindow.Show();
        }

        private void AddReportText(string reportText)
        {
            // Text is concatenated as given, with no separator added.
            _reportWindow.ReportText += reportText;
        }
    }
}
