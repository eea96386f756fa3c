/*
 * Window that displays the accumulated test-automation report text held in a dependency property.
 */
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.Import.TAU
{
    public partial class TAU_ReportWindow : Window
    {
        /// <summary>
        /// The default is an empty string, so appending to a new window starts from "" and not from
        /// null.
        /// </summary>
        public static DependencyProperty ReportTextProperty = DependencyProperty.Register("ReportText", typeof (string),
            typeof (TAU_ReportWindow), new FrameworkPropertyMetadata(string.Empty));
            
        public string ReportText
        {
            get { return (string)GetValue(ReportTextProperty); }
            set { SetValue(ReportTextProperty, value); }
        }
        
        public TAU_ReportWindow()
        {
            InitializeComponent();
        }
    }
}
