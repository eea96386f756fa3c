/*
 * Keeps three timecode fields (start, duration and end) consistent, so that once the user has
 * entered two of them the third is computed from them. `_input` holds the field set last. When a
 * different field is set, GetDestinationField picks the remaining one as `_destination`, and
 * UpdateValues fills it by adding or subtracting the other two. `_isUpdateFinished` stops that
 * write from re-entering the calculation. UpdateTimecodes loads a device's capture marks, and the
 * buttons raise events so listeners can supply or drop marks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.AppFramework.WPF;
using CyriRel;

namespace Braveren.NGStudio.EditorComponents.Import.Controls.VideoControls {
    /// <summary>
    /// Interaction logic for DurationControl.xaml
    /// </summary>
    public partial class DurationControl : UserControl {

        #region Events

        /// <summary>
        /// The Requested events come from the Start/End buttons, the Reset events from loading and
        /// the clear buttons, and the Changed events follow each start or end recalculation.
        /// </summary>
        public event EventHandler StartTimecodeRequested;
        public event EventHandler EndTimecodeRequested;
        public event EventHandler ResetStartTimecode;
        public event EventHandler ResetEndTimecode;
        public event EventHandler StartTimecodeChanged;
        public event EventHandler EndTimecodeChanged;

        #endregion

        #region Private

        /// <summary>
        /// False only while UpdateValues writes the derived field; the change handlers check it so
        /// that write neither swaps `_input`/`_destination` nor starts a nested update.
        /// </summary>
        private bool _isUpdateFinished = true;

        /// <summary>
        /// Field the user set most recently; None until one is entered or when a clear leaves
        /// nothing set.
        /// </summary>
        private Field _input;
        /// <summary>
        /// Field UpdateValues derives from the other two; None means nothing is derived yet.
        /// </summary>
        private Field _destination;

        private enum Field { None, Start, End, Duration }

        #endregion

        #region Constructor

        public DurationControl() {
            InitializeComponent();
            this.Loaded += DurationControlLoaded;
        }

        /// <summary>
        /// Blanks all three fields and raises ResetEndTimecode, then ResetStartTimecode, so
        /// listeners can discard marks held from before the control was shown.
        /// </summary>
        private void DurationControlLoaded(object sender, RoutedEventArgs e) {
            this._startTimecodeTextBox.ClearTimeCode();
            this._durationTimecodeTextBox.ClearTimeCode();
            this._endTimecodeTextBox.ClearTimeCode();
            if (ResetEndTimecode != null) {
                this.ResetEndTimecode(this, EventArgs.Empty);
            }
            if (ResetStartTimecode != null) {
                ResetStartTimecode(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// True when any one of the three boxes reports focus.
        /// </summary>
        public Boolean IsTimecodeFocused {
            get {
                if (this._startTimecodeTextBox.IsTimecodeFocused) return true;
                if (this._durationTimecodeTextBox.IsTimecodeFocused) return true;
                if (this._endTimecodeTextBox.IsTimecodeFocused) return true;

                return false;
            }
        }

        public TimeCode StartTimecode {
            get {
                return this._startTimecodeTextBox.TimeCode;
            }
            // An empty value is also passed through ClearTimeCode, so an empty start leaves the
            // box in its cleared state.
            set {
                this._startTimecodeTextBox.TimeCode = value;
                if (value.IsEmpty) {
                    this._startTimecodeTextBox.ClearTimeCode();
                }
            }
        }

        public TimeCode EndTimecode {
            get {
                return this._endTimecodeTextBox.TimeCode;
            }
            set {
                this._endTimecodeTextBox.TimeCode = value;
                if (value.IsEmpty) {
                    this._endTimecodeTextBox.ClearTimeCode();
                }
            }
        }

        public TimeCode Duration {
            get {
                return this._durationTimecodeTextBox.TimeCode;
            }
            set {
                this._durationTimecodeTextBox.TimeCode = value;
            }
        }

        /// <summary>
        /// Does nothing unless the device exists and is activated; all boxes first take the frame
        /// rate of the device's current time.
        /// </summary>
        public void UpdateTimecodes(ControllableDevice device) {
            if (device != null && device.IsActivated == true) {
                TimeCode playhead = device.DeviceTime;

                this._startTimecodeTextBox.SetFramerate(playhead.Framerate);
                this._durationTimecodeTextBox.SetFramerate(playhead.Framerate);
                this._endTimecodeTextBox.SetFramerate(playhead.Framerate);

                TimeCode deviceStartTime = device.StartCaptureTime;
                TimeCode deviceEndTime = device.EndCaptureTime;

                if (!deviceStartTime.IsEmpty) {
                    this._startTimecodeTextBox.TimeCode = deviceStartTime;
                } else if (!this._startTimecodeTextBox.TimeCode.IsEmpty) {
                    this._startTimecodeTextBox.ClearTimeCode();
                    this._durationTimecodeTextBox.ClearTimeCode();
                }

                if (!deviceEndTime.IsEmpty) {
                    this._endTimecodeTextBox.TimeCode = deviceEndTime;
                } else if (!this._endTimecodeTextBox.TimeCode.IsEmpty) {
                    this._endTimecodeTextBox.ClearTimeCode();
                    this._durationTimecodeTextBox.ClearTimeCode();
                }

                // Update Duration if possible
                if (!deviceStartTime.IsEmpty && !deviceEndTime.IsEmpty) {
                    // Example: device marks 00:00:10:00 and 00:00:25:00 give a duration of
                    // 00:00:15:00.
                    this._durationTimecodeTextBox.TimeCode = this.EndTimecode - this.StartTimecode;
                }
            }
        }

        /// <summary>
        /// Returns the field that is neither argument, so the third value comes from the last two
        /// the user set; None when previousInput is None or equals currentInput. Example: Start
        /// after Duration gives End.
        /// </summary>
        private Field GetDestinationField(Field previousInput, Field currentInput) {
            Field destination = Field.None;
            if (currentInput == Field.Start) {
                if (previousInput == Field.Duration) { destination = Field.End; }
                if (previousInput == Field.End) { destination = Field.Duration; }
            }

            if (currentInput == Field.End) {
                if (previousInput == Field.Duration) { destination = Field.Start; }
                if (previousInput == Field.Start) { destination = Field.Duration; }
            }

            if (currentInput == Field.Duration) {
                if (previousInput == Field.Start) { destination = Field.End; }
                if (previousInput == Field.End) { destination = Field.Start; }
            }

            return destination;
        }

        /// <summary>
        /// Fills `_destination` from the other two fields, skipping it if either is empty or an
        /// update is already running. Example: start 00:00:10:00 plus duration 00:00:05:00 gives
        /// end 00:00:15:00.
        /// </summary>
        private void UpdateValues() {
            if (this._isUpdateFinished == true) {
                this._isUpdateFinished = false;

                switch (this._destination) {
                    case Field.Start:
                        if (!this.Duration.IsEmpty && !this.EndTimecode.IsEmpty) {
                            // Example: end 00:00:20:00 and a typed duration of 00:00:30:00 become
                            // duration 00:00:20:00 and start 00:00:00:00.
                            if (this.Duration > this.EndTimecode && this._input == Field.Duration) {
                                // disallow duration to go before the start of the film by clamping it
                                this.Duration = this.EndTimecode;
                            }
                            // WARNING: Duration and EndTimeCode must be set *before* setting StartTimecode because otherwise this would create a TimeCode with negative amount of time in it.                                
                            // That's because the "set" has a side effect that calls to UpdateValues() again.
                            if (this.Duration <= this.EndTimecode) {
                                // If the duration exceeds the end but was not the latest input,
                                // the start is left unchanged.
                                this.StartTimecode = this.EndTimecode - this.Duration;
                            }
                        }
                        break;

                    case Field.End:
                        if (!this.Duration.IsEmpty && !this.StartTimecode.IsEmpty) {
                            // WARNING: Duration must be set *before* setting EndTimecode because otherwise this would call UpdateValues again
                            // with a negative value and the Duration will incorrectly get updated.
                            this.EndTimecode = this.StartTimecode + this.Duration;
                        }
                        break;

                    case Field.Duration:
                        if (!this.StartTimecode.IsEmpty && !this.EndTimecode.IsEmpty) {
                            if (this.StartTimecode <= this.EndTimecode) {
                                this.Duration = this.EndTimecode - this.StartTimecode;
                            } else {
                                if (this._input == Field.Start) {
                                    // Start updated last so reset the Duration as well as the End. This ensures that Start/End are
                                    // consistent with the Duration TC (basically the recording is rubbish and we'll show out range warning due to Duration of 0).
                                    this.Duration.SetTime(0, Duration.System);
                                    this.EndTimecode = this.StartTimecode;
                                } else {
                                    // End was set after start: only the duration is zeroed and
                                    // both marks stay as entered.
                                    this.Duration.SetTime(0, Duration.System);
                                }
                            }
                        }
                        break;
                }
                // Reset only after the switch, so changes raised by the writes above still see the
                // update as running.
                this._isUpdateFinished = true;
            }
        }

        /// <summary>
        /// Makes Start the latest input unless it already was or an update is running, then
        /// recomputes and raises StartTimecodeChanged; the event is also raised for changes made by
        /// UpdateValues.
        /// </summary>
        private void OnStartTimecodeChanged(object sender, EventArgs e) {
            if (this._input != Field.Start && this._isUpdateFinished == true) {
                this._destination = GetDestinationField(this._input, Field.Start);
                this._input = Field.Start;
            }
            UpdateValues();
            if (this.StartTimecodeChanged != null) {
                StartTimecodeChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Same steps as the start handler, for the end field.
        /// </summary>
        private void OnEndTimecodeChanged(object sender, EventArgs e) {
            if (this._input != Field.End && this._isUpdateFinished == true) {
                this._destination = GetDestinationField(this._input, Field.End);
                this._input = Field.End;
            }
            UpdateValues();
            if (this.EndTimecodeChanged != null) {
                EndTimecodeChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Same steps for the duration field, without an event of its own.
        /// </summary>
        private void OnDurationTimecodeChanged(object sender, EventArgs e) {
            if (this._input != Field.Duration && this._isUpdateFinished == true) {
                this._destination = GetDestinationField(this._input, Field.Duration);
                this._input = Field.Duration;
            }
            UpdateValues();
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Makes Start the latest input before raising StartTimecodeRequested, so if a listener
        /// then sets the start, the change handler keeps the destination chosen here.
        /// </summary>
        internal void OnStartButtonClick(object sender, RoutedEventArgs e) {
            if (this._input != Field.Start) {
                this._destination = GetDestinationField(this._input, Field.Start);
                this._input = Field.Start;
            }
            if (this.StartTimecodeRequested != null) {
                StartTimecodeRequested(this, EventArgs.Empty);
            }
        }

        internal void OnEndButtonClick(object sender, RoutedEventArgs e) {
            if (this._input != Field.End) {
                this._destination = GetDestinationField(this._input, Field.End);
                this._input = Field.End;
            }
            if (this.EndTimecodeRequested != null) {
                EndTimecodeRequested(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Clears the duration derived from the start too; a remaining end becomes the latest input
        /// and nothing is derived until a second field is entered.
        /// </summary>
        private void OnStartTimecodeClearButtonClick(object sender, RoutedEventArgs e) {
            this._startTimecodeTextBox.ClearTimeCode();
            this._durationTimecodeTextBox.ClearTimeCode();

            if (!this.EndTimecode.IsEmpty) {
                this._input = Field.End;
            } else {
                this._input = Field.None;
            }

            this._destination = Field.None;

            if (this.ResetStartTimecode != null) {
                ResetStartTimecode(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Mirror of the start clear, with a remaining start becoming the latest input.
        /// </summary>
        private void OnEndTimecodeClearButtonClick(object sender, RoutedEventArgs e) {
            this._endTimecodeTextBox.ClearTimeCode();
            this._durationTimecodeTextBox.ClearTimeCode();

            if (!this.StartTimecode.IsEmpty) {
                this._input = Field.Start;
            } else {
                this._input = Field.None;
            }

            this._destination = Field.None;

            if (this.ResetEndTimecode != null) {
                ResetEndTimecode(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Also clears the end and raises ResetEndTimecode, leaving a remaining start as the latest
        /// input.
        /// </summary>
        private void OnDurationTimecodeClearButtonClick(object sender, RoutedEventArgs e) {
            this._durationTimecodeTextBox.ClearTimeCode();
            this._endTimecodeTextBox.ClearTimeCode();

            if (!this.StartTimecode.IsEmpty) {
                this._input = Field.Start;
            } else {
                this._input = Field.None;
            }

            this._destination = Field.None;

            if (this.ResetEndTimecode != null) {
                ResetEndTimecode(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
