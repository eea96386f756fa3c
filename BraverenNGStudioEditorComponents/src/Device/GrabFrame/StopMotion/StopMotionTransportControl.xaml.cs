/*
 * Stop-motion transport bar. Its PrepareShutdown detaches the bar from its data: it first clears
 * the DataContext, then removes every binding on the transport buttons. Any exception thrown while
 * clearing is swallowed, so shutdown carries on.
 */
using System;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.StopMotion
{
    public partial class StopMotionTransportControl : UserControl
    {
        public StopMotionTransportControl()
        {
            InitializeComponent();
        }

        public void PrepareShutdown()
        {
            // ClearValue removes the local DataContext value, so the property falls back to
            // whatever it would inherit.
            ClearValue(DataContextProperty);

            try
            {
               System.Windows.Data.BindingOperations.ClearAllBindings(FramePlayPauseButton);
               System.Windows.Data.BindingOperations.ClearAllBindings(GoToStartButton);
               System.Windows.Data.BindingOperations.ClearAllBindings(FrameBackButton);
               System.Windows.Data.BindingOperations.ClearAllBindings(FrameForwardButton);
               System.Windows.Data.BindingOperations.ClearAllBindings(PlayLoopButton);
               System.Windows.Data.BindingOperations.ClearAllBindings(FrameForwardButton);
            }
            catch (Exception)
            {

            }
        }
    }
}
