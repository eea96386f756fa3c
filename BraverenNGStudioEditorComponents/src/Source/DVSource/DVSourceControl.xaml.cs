/*
 * User control that holds the video standard selector, filled with PAL, NTSC and Default in that
 * order; ResetSettings forwards to the DVSourceView that DVSourceView.Initialize assigns, so it
 * must not be called before then.
 */
using System.Windows;
using System.Windows.Controls;

using Braveren.NGStudio.EditorComponents.Import.Controls;
using Braveren.NGStudio.JohanssonTools;
using Braveren.NGStudio.ElromexTools;


namespace Braveren.NGStudio.EditorComponents.Import.Source.DVSource
{
    public partial class DVSourceControl : UserControl, IResetSettings
    {
        public DVSourceControl()
        {
            InitializeComponent();

            VideoStandardControl.Items.Add(VideoStandard.PAL);
            VideoStandardControl.Items.Add(VideoStandard.NTSC);
            VideoStandardControl.Items.Add(VideoStandard.Default);
        }

        public DVSourceView DVSourceView { get; set; }

        public void ResetSettings()
        {
            DVSourceView.ResetSettings();
        }
    }
}
