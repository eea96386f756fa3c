/*
 * Code-behind that only loads the control's XAML-defined content and adds no logic of its own.
 */
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Import.Browser.Controls
{
    /// <summary>
    /// Interaction logic for StatisticsControl.xaml
    /// </summary>
    public partial class StatisticsControl : UserControl
    {
        public StatisticsControl()
        {
            InitializeComponent();
        }
    }
}
