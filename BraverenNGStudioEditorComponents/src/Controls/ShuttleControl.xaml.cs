/*
 * Jog shuttle slider that publishes a new SliderValue only once the thumb has rested near one
 * speed while the left button is held. On release it snaps back to the default 2.0. Each drag
 * change runs CheckForFixedPosition, which restarts a rest timer while the thumb moves between
 * speeds and publishes once the timer passes its threshold.
 */
using Braveren.AppFramework.WPF;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Braveren.NGStudio.EditorComponents.Import.Controls
{
    /// <summary>
    /// Interaction logic for ShuttleControl.xaml
    /// </summary>
    public partial class ShuttleControl : UserControl
    {
        private static double _defaultSliderValue = 2.0;
        private static System.Object _lock = new object();
        private long _previouseTime = 0;

        private int _ticksCount = 5;
        private double _tickRangeRatio = 0.5;
        /// <summary>
        /// DateTime ticks are 100 ns long, so this threshold is 0.3 seconds of rest.
        /// </summary>
        private long _checkTime = 3000000L;

        public ShuttleControl()
        {
            InitializeComponent();
            InitJogShuttleParams();
        }

        private void InitJogShuttleParams()
        {
            _slider.AccelerationStrength = 1.0;
            // The ticks are spread evenly over the full range. For a range of 4 with five ticks,
            // the step is 1 and the snap tolerance is 0.5 * 4 / 5 = 0.4.
            _slider.JogRange = _slider.Maximum - _slider.Minimum;

            DoubleCollection ticks = new DoubleCollection();
            double step = _slider.JogRange / (_ticksCount - 1);
            for (int i = 0; i < _ticksCount; i++)
            {
                ticks.Add(_slider.Minimum + step * i);
            }
            _slider.PlaySpeedTicks = ticks;
            _slider.PlaySpeedTickRange = _tickRangeRatio * _slider.JogRange / _ticksCount;
        }

        public double SliderValue
        {
            get { return (double)GetValue(SliderValueProperty); }
            set { SetValue(SliderValueProperty, value); }
        }

        public static DependencyProperty SliderValueProperty =
            DependencyProperty.Register("SliderValue", typeof(double), typeof(ShuttleControl),
            new FrameworkPropertyMetadata(_defaultSliderValue));

        private void OnSliderPreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Zeroing the time lets the next drag start a fresh rest timer.
            _previouseTime = 0;
            SliderValue = _defaultSliderValue;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        private void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Value changes made while the left button is up, including changes from code, are
            // ignored.
            if (Mouse.LeftButton != MouseButtonState.Pressed)
                return;

            lock (_lock)
            {
                if (_previouseTime == 0)
                    _previouseTime = DateTime.Now.Ticks;
                CheckForFixedPosition();
            }
        }

        private void UpdateSliderValueProperty()
        {
            SliderValue = GetSliderValue();
        }

        private double GetSliderValue()
        {
            // For a range of 4 with five ticks, a PlaySpeed of 1 gives 1 * (4 / 4) + 4 = 5.
            return _slider.PlaySpeed * ((_ticksCount - 1) / _slider.JogRange) + _slider.JogRange;
        }

        private bool IsPlaySpeedChanged
        {
            get
            {
                double newValue = GetSliderValue();

                // A difference below 0.99 counts as the same speed.
                if (SliderValue > newValue - 0.99 && SliderValue < newValue + 0.99)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        private void CheckForFixedPosition()
        {
            long time = DateTime.Now.Ticks;

            // When the thumb is away from a tick and the speed has changed, the rest timer
            // restarts instead of publishing.
            if (!_slider.IsValueNearPlayTicks && IsPlaySpeedChanged)
            {
                _previouseTime = time;
                return;
            }

            if (time - _previouseTime > _checkTime)
            {
                 _previouseTime = time;
                UpdateSliderValueProperty();
            }
        }
    }
}
