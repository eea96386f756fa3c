using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.Device.Preview
{
    /// <summary>
    /// Shows a message in the preview area in place of a device view: "select a source", "no
    /// devices", or the loading text of a device model.
    /// </summary>
    public class PreviewView : View
    {
        public const string ViewId = "PreviewView";

        private TextBlock _message;
        private Grid _userControl;

        public PreviewView()
        {
            _message = new TextBlock();
            _message.HorizontalAlignment = HorizontalAlignment.Center;
            _message.VerticalAlignment = VerticalAlignment.Center;
            _message.TextWrapping = TextWrapping.Wrap;
            _userControl = new Grid();
            _userControl.Children.Add(_message);
        }

        public override string ViewName
        {
            get { return ViewId; }
        }

        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }

        public void SetMessage(string message)
        {
            _message.Text = message;
        }
    }
}
