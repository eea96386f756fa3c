/*
 * Shows the managed heap size in megabytes, refreshed every 500 ms by a System.Timers.Timer. Its
 * Elapsed handler runs on a thread-pool thread and hands the update to the UI dispatcher. The
 * button forces a full garbage collection so the drop shows on the next tick.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Timers;

namespace Braveren.NGStudio.EditorComponents.Import.Controls
{
    public partial class MemoryGauge : UserControl
    {
        private delegate void TimerEventHandler();

        public MemoryGauge()
        {
            this.InitializeComponent();
            Timer timer = new Timer();
            timer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            timer.Interval = 500d;
            timer.Enabled = true;
            bar.Minimum = 0;
            bar.Maximum = 100;
        }

        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            // Elapsed fires off the UI thread, so bar and text may only be touched through the
            // Dispatcher; Send is its highest priority.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Send, new TimerEventHandler(() =>
            {
                // GetTotalMemory(false) does not force a collection; integer division by 1048576
                // truncates, so 157,286,400 bytes gives 150, and the bar, ranged 0 to 100, coerces
                // that to 100 while the text still reads 150MB.
                long num = GC.GetTotalMemory(false) / 1048576L;
                this.bar.Value = (double)num;
                this.text.Text = num.ToString() + "MB";
            }));
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            GC.Collect();
        }
    }
}
