/*
 * Lets the user pick how dates are corrected, either by a time-zone offset or by a specific date
 * and time, and edit that date and time through day, month, year, hour, minute and AM/PM combo
 * boxes taken from the control template. Dependency properties hold the chosen values, and the
 * combo boxes are located and filled in OnApplyTemplate, where month and year changes are wired to
 * rebuild the valid day list. The current culture decides between 12-hour and 24-hour display and
 * whether the day column comes before the month; both are checked again each time the popup opens.
 * Losing keyboard focus closes the popup and raises DateCorrectionAccepted, and
 * GetSpecificDateTime turns the stored fields back into a 24-hour DateTime.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Braveren.NGStudio.EditorComponents.Import.ImportManagement;

namespace Braveren.NGStudio.EditorComponents.Import.Controls.DateCorrection
{
    /// <summary>
    /// Interaction logic for DateCorrectionControl.xaml
    /// </summary>
    public partial class DateCorrectionControl : UserControl
    {
        /// <summary>
        /// These template parts stay null until OnApplyTemplate runs. UpdateAmPmState and
        /// UpdateDayLocation check for null, but UpdateDayRange uses _dayCombo directly, so it must
        /// only run after the template is applied.
        /// </summary>
        private ComboBox _dayCombo;
        private ComboBox _monthCombo;
        private ComboBox _yearCombo;
        private ComboBox _hourCombo;
        private ComboBox _minuteCombo;
        private ComboBox _ampmCombo;

        public DateCorrectionControl()
        {
            InitializeComponent();
            // Defaults are set before any template is applied. If the culture changes IsAmPmState
            // here, its callback finds the combo fields still null and does nothing.
            SetDefaultParameters();
        }

        /// <summary>
        /// Starts false. PopupBtn_Click toggles it, and the popup closes when keyboard focus leaves
        /// the control.
        /// </summary>
        public static DependencyProperty ShowPopupProperty = DependencyProperty.Register("ShowPopup", typeof(bool), typeof(DateCorrectionControl), new FrameworkPropertyMetadata(false));

        public bool ShowPopup
        {
            get { return (bool)GetValue(ShowPopupProperty); }
            set { SetValue(ShowPopupProperty, value); }
        }

        public static DependencyProperty IsCorrectTimeZoneProperty = DependencyProperty.Register("IsCorrectTimeZone", typeof(bool), typeof(DateCorrectionControl), new FrameworkPropertyMetadata(true));

        public bool IsCorrectTimeZone
        {
            get { return (bool)GetValue(IsCorrectTimeZoneProperty); }
            set { SetValue(IsCorrectTimeZoneProperty, value); }
        }

        public static DependencyProperty IsSpecificDateTimeProperty = DependencyProperty.Register("IsSpecificDateTime", typeof(bool), typeof(DateCorrectionControl), new FrameworkPropertyMetadata(false));

        public bool IsSpecificDateTime
        {
            get { return (bool)GetValue(IsSpecificDateTimeProperty); }
            set { SetValue(IsSpecificDateTimeProperty, value); }
        }

        /// <summary>
        /// A caller that needs a specific date and time must also read GetSpecificDateTime, because
        /// this property gives only the mode.
        /// </summary>
        public ImportManagement.DateCorrectionType DateCorrectionType
        {
            get
            {
                // Starts as None. When both flags are true, the later SpecificDateTime check
                // wins over CorrectTimeZone.
                var result = DateCorrectionType.None;
                if (IsCorrectTimeZone)
                    result = DateCorrectionType.CorrectTimeZone;
                if (IsSpecificDateTime)
                    result = DateCorrectionType.SpecificDateTime;
                return result;
            }
        }

        public static DependencyProperty CorrectTimeZoneValueProperty = DependencyProperty.Register("CorrectTimeZoneValue", typeof(int), typeof(DateCorrectionControl), new FrameworkPropertyMetadata(0));

        public int CorrectTimeZoneValue
        {
            get { return (int)GetValue(CorrectTimeZoneValueProperty); }
            set { SetValue(CorrectTimeZoneValueProperty, value); }
        }

        public static DependencyProperty InitialDateProperty = DependencyProperty.Register("InitialDate", typeof(DateTime?), typeof(DateCorrectionControl), new FrameworkPropertyMetadata(null));

        public DateTime? InitialDate
        {
            get { return (DateTime?)GetValue(InitialDateProperty); }
            set { SetValue(InitialDateProperty, value); }
        }

        public static DependencyProperty EndDateProperty = DependencyProperty.Register("EndDate", typeof(DateTime?), typeof(DateCorrectionControl), new FrameworkPropertyMetadata(null));

        public DateTime? EndDate
        {
            get { return (DateTime?)GetValue(EndDateProperty); }
            set { SetValue(EndDateProperty, value); }
        }

        /// <summary>
        /// Day, Month and Year default to 0, but the constructor overwrites them with today's date.
        /// That way DateTime.DaysInMonth in UpdateDayRange receives a real year and month.
        /// </summary>
        public static DependencyProperty DayProperty = DependencyProperty.Register("Day", typeof(int), typeof(DateCorrectionControl), new FrameworkPropertyMetadata(0));

        public int Day
        {
            get { return (int)GetValue(DayProperty); }
            set { SetValue(DayProperty, value); }
        }

        public static DependencyProperty MonthProperty = DependencyProperty.Register("Month", typeof(int), typeof(DateCorrectionControl), new FrameworkPropertyMetadata(0));

        public int Month
        {
            get { return (int)GetValue(MonthProperty); }
            set { SetValue(MonthProperty, value); }
        }

        public static DependencyProperty YearProperty = DependencyProperty.Register("Year", typeof(int), typeof(DateCorrectionControl), new FrameworkPropertyMetadata(0));

        public int Year
        {
            get { return (int)GetValue(YearProperty); }
            set { SetValue(YearProperty, value); }
        }

        /// <summary>
        /// Holds 1 to 12 when IsAmPmState is true, paired with AmPmState, and 0 to 23 otherwise.
        /// </summary>
        public static DependencyProperty HourProperty = DependencyProperty.Register("Hour", typeof(int), typeof(DateCorrectionControl), new FrameworkPropertyMetadata(0));

        public int Hour
        {
            get { return (int)GetValue(HourProperty); }
            set { SetValue(HourProperty, value); }
        }

        public static DependencyProperty MinuteProperty = DependencyProperty.Register("Minute", typeof(int), typeof(DateCorrectionControl), new FrameworkPropertyMetadata(0));

        public int Minute
        {
            get { return (int)GetValue(MinuteProperty); }
            set { SetValue(MinuteProperty, value); }
        }

        /// <summary>
        /// Holds "AM" or "PM". It is set only in 12-hour mode; in 24-hour mode it keeps its last
        /// value, which UpdateAmPmState reads when converting back.
        /// </summary>
        public static DependencyProperty AmPmStateProperty = DependencyProperty.Register("AmPmState", typeof(string), typeof(DateCorrectionControl), new FrameworkPropertyMetadata(null));
        public string AmPmState
        {
            get { return (string)GetValue(AmPmStateProperty); }
            set { SetValue(AmPmStateProperty, value); }
        }

        /// <summary>
        /// Converts Hour between 12-hour and 24-hour form whenever the clock format flips.
        /// </summary>
        private static void IsAmPmStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as DateCorrectionControl;
            if (control != null)
            {
                control.UpdateAmPmState(true);
            }
        }

        /// <summary>
        /// The default is true, so building the control under a 12-hour culture causes no change
        /// and fires no callback.
        /// </summary>
        public static DependencyProperty IsAmPmStateProperty = DependencyProperty.Register("IsAmPmState", typeof(bool), typeof(DateCorrectionControl), new FrameworkPropertyMetadata(true,IsAmPmStateChanged));

        public bool IsAmPmState
        {
            get { return (bool)GetValue(IsAmPmStateProperty); }
            set { SetValue(IsAmPmStateProperty, value); }
        }

        /// <summary>
        /// Changing this moves the day and month combo boxes between grid columns 1 and 2.
        /// </summary>
        public static DependencyProperty IsDayFirstProperty = DependencyProperty.Register("IsDayFirst", typeof(bool), typeof(DateCorrectionControl), new FrameworkPropertyMetadata(true, IsDayFirstChanged));

        private static void IsDayFirstChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as DateCorrectionControl;
            if (control != null)
            {
                control.UpdateDayLocation();
            }
        }

        public bool IsDayFirst
        {
            get { return (bool)GetValue(IsDayFirstProperty); }
            set { SetValue(IsDayFirstProperty, value); }
        }

        /// <summary>
        /// These item lists are replaced with new collections instead of being cleared.
        /// DayItemsCollection is rebuilt on every month or year change.
        /// </summary>
        private static DependencyProperty DayItemsCollectionProperty = DependencyProperty.Register("DayItemsCollection", typeof(System.Collections.ObjectModel.ObservableCollection<int>), typeof(DateCorrectionControl), new FrameworkPropertyMetadata(null));
        private System.Collections.ObjectModel.ObservableCollection<int> DayItemsCollection
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<int>)GetValue(DayItemsCollectionProperty); }
            set { SetValue(DayItemsCollectionProperty, value); }
        }

        private static DependencyProperty MonthItemsCollectionProperty = DependencyProperty.Register("MonthItemsCollection", typeof(System.Collections.ObjectModel.ObservableCollection<int>), typeof(DateCorrectionControl), new FrameworkPropertyMetadata(null));
        private System.Collections.ObjectModel.ObservableCollection<int> MonthItemsCollection
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<int>)GetValue(MonthItemsCollectionProperty); }
            set { SetValue(MonthItemsCollectionProperty, value); }
        }

        private static DependencyProperty HourItemsCollectionProperty = DependencyProperty.Register("HourItemsCollection", typeof(System.Collections.ObjectModel.ObservableCollection<int>), typeof(DateCorrectionControl), new FrameworkPropertyMetadata(null));
        private System.Collections.ObjectModel.ObservableCollection<int> HourItemsCollection
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<int>)GetValue(HourItemsCollectionProperty); }
            set { SetValue(HourItemsCollectionProperty, value); }
        }

        private static DependencyProperty MinuteItemsCollectionProperty = DependencyProperty.Register("MinuteItemsCollection", typeof(System.Collections.ObjectModel.ObservableCollection<int>), typeof(DateCorrectionControl), new FrameworkPropertyMetadata(null));
        private System.Collections.ObjectModel.ObservableCollection<int> MinuteItemsCollection
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<int>)GetValue(MinuteItemsCollectionProperty); }
            set { SetValue(MinuteItemsCollectionProperty, value); }
        }

        /// <summary>
        /// Resets everything to the current local time and the current culture's clock format. For
        /// example, at 00:30 under a 12-hour culture this gives Hour 12 with AM, and at 13:05 it
        /// gives Hour 1 with PM.
        /// </summary>
        private void SetDefaultParameters()
        {
            IsCorrectTimeZone = true;
            CorrectTimeZoneValue = 0;
            Day = DateTime.Now.Day;
            Month = DateTime.Now.Month;
            Year = DateTime.Now.Year;
            Minute = DateTime.Now.Minute;
            var newCi = new CultureInfo(CultureInfo.CurrentCulture.Name);
            IsAmPmState = GetAmPmState(newCi);
            if (IsAmPmState)
            {
                // Folds 13 to 23 down to 1 to 11, then turns 0 (midnight) into 12 for 12-hour
                // display.
                int hour = DateTime.Now.Hour >= 12 ? DateTime.Now.Hour - 12 : DateTime.Now.Hour;
                hour = hour == 0 ? 12 : hour;
                Hour = hour;
                AmPmState = DateTime.Now.Hour >= 12 ? "PM" : "AM";
            }
            else
            {
                Hour = DateTime.Now.Hour;
            }
        }

        /// <summary>
        /// Builds a DateTime with seconds set to 0. In 12-hour mode, 12 AM becomes hour 0, 12 PM
        /// becomes 12, and 3 PM becomes 15. The DateTime constructor throws if the day does not
        /// exist in the month; UpdateDayRange clamps Day to avoid that.
        /// </summary>
        public DateTime GetSpecificDateTime()
        {
            var hour = Hour;
            if (IsAmPmState)
            {
                hour = hour == 12 ? 0 : hour;
                if (AmPmState == "PM")
                    hour = hour + 12;
            }
            return new DateTime(Year, Month, Day, hour, Minute, 0);
        }

        /// <summary>
        /// Fires whenever keyboard focus leaves the control and its children, even if the popup was
        /// already closed. Each such time it hides the popup and raises DateCorrectionAccepted.
        /// </summary>
        private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue)
            {
                ShowPopup = false;
                if(DateCorrectionAccepted != null)
                    DateCorrectionAccepted(this, EventArgs.Empty);
            }
        }

        private void PopupBtn_Click(object sender, RoutedEventArgs e)
        {
            // Clock format and day order are read again from the culture only when the popup
            // opens, not when it closes.
            if (!ShowPopup)
            {
                var newCi = new CultureInfo(CultureInfo.CurrentCulture.Name);
                IsAmPmState = GetAmPmState(newCi);
                IsDayFirst = GetDayFirstState(newCi);
            }
            ShowPopup = !ShowPopup;
        }

        /// <summary>
        /// Compares where the first "d" and the first "m" appear, ignoring case, so the month's "M"
        /// is found. "dd/MM/yyyy" gives 0 &lt; 3, which is true; "M/d/yyyy" gives 2 &lt; 0, which
        /// is false. The method returns true for an empty pattern or a pattern with no month.
        /// </summary>
        private bool GetDayFirstState(CultureInfo newCi)
        {
            var shortDatePattern = newCi.DateTimeFormat.ShortDatePattern;
            if (!string.IsNullOrEmpty(shortDatePattern))
            {
                var dayIndex = shortDatePattern.IndexOf("d", StringComparison.OrdinalIgnoreCase);
                var monthIndex = shortDatePattern.IndexOf("m", StringComparison.OrdinalIgnoreCase);
                if (dayIndex == -1)
                    return false;
                if (monthIndex == -1)
                    return true;
                return dayIndex < monthIndex;
            }
            return true;
        }

        /// <summary>
        /// The check is case-sensitive and looks for "h" first. "h:mm:ss tt" gives 12-hour mode and
        /// "HH:mm:ss" gives 24-hour mode. A pattern with neither letter stays in 12-hour mode.
        /// </summary>
        private bool GetAmPmState(CultureInfo newCi)
        {
            var result = true;
            var timePattern = newCi.DateTimeFormat.LongTimePattern;
            if (timePattern.Contains("h"))
                result = true;
            else if (timePattern.Contains("H"))
                result = false;
            return result;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// _dayCombo must be found before the month and year handlers are attached, because setting
        /// their SelectedItem can raise SelectionChanged, which runs UpdateDayRange. Every named
        /// part must exist in the template; a missing one is null and the next use of it throws.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _dayCombo = Template.FindName("dayCombo", this) as ComboBox;
            _monthCombo = Template.FindName("monthCombo", this) as ComboBox;
            _monthCombo.SelectionChanged += OnUpdateDayRange;
            _yearCombo = Template.FindName("yearCombo", this) as ComboBox;
            _yearCombo.SelectionChanged += OnUpdateDayRange;

            _hourCombo = Template.FindName("hourCombo", this) as ComboBox;
            _minuteCombo = Template.FindName("minuteCombo", this) as ComboBox;
            _ampmCombo = Template.FindName("ampmCombo", this) as ComboBox;

            MonthItemsCollection = new System.Collections.ObjectModel.ObservableCollection<int>();
            for (int i = 1; i <= 12; i++)
                MonthItemsCollection.Add(i);
            _monthCombo.SelectedItem = Month;

            // The year list runs from 1970 up to the current Year value.
            int start = 1970;
            _yearCombo.Items.Clear();
            for (int i = start; i <= Year; i++)
                _yearCombo.Items.Add(i);
            _yearCombo.SelectedItem = Year;
            
            // Called directly because setting SelectedItem raises SelectionChanged only when the
            // selection actually changes.
            UpdateDayRange();

            // AmPmState is saved and written back so that clearing and refilling the AM/PM items
            // cannot leave it changed.
            var mode = AmPmState;
            _ampmCombo.Items.Clear();
            _ampmCombo.Items.Add("AM");
            _ampmCombo.Items.Add("PM");
            _ampmCombo.SelectedItem = AmPmState;
            AmPmState = mode;

            // Passes false because Hour is already in display form, so only the hour list and the
            // selection need building.
            UpdateAmPmState(false);

            MinuteItemsCollection = new System.Collections.ObjectModel.ObservableCollection<int>();
            for (int i = 0; i <= 59; i++)
                MinuteItemsCollection.Add(i);
            _minuteCombo.SelectedItem = Minute;
        }

        /// <summary>
        /// Rebuilds the hour list as 1 to 12 or 0 to 23. When updateHour is true, it also converts
        /// Hour: going to 12-hour, 15 becomes 3 PM and 0 becomes 12 AM; going to 24-hour, 12 AM
        /// becomes 0 and 3 PM becomes 15. Hidden, unlike Collapsed, keeps the AM/PM combo's layout
        /// space.
        /// </summary>
        private void UpdateAmPmState(bool updateHour)
        {
            if (_ampmCombo != null && _hourCombo != null )
            {
                var time = Hour;
                _ampmCombo.Visibility = IsAmPmState ? Visibility.Visible : Visibility.Hidden;
                var start = IsAmPmState ? 1 : 0;
                var end = IsAmPmState? 12 : 23;
                HourItemsCollection = new System.Collections.ObjectModel.ObservableCollection<int>();
                for (int i = start; i <= end; i++)
                    HourItemsCollection.Add(i);

                if (updateHour)
                {
                    if (IsAmPmState)
                    {
                        AmPmState = time >= 12 ? "PM" : "AM";
                        time = time >= 12 ? time - 12 : time;
                        time = time == 0 ? 12 : time;
                        Hour = time;
                    }
                    else
                    {
                        // This branch depends on AmPmState still holding the value from the
                        // earlier 12-hour mode.
                        time = time == 12 ? 0 : time;
                        time = AmPmState == "PM" ? time + 12 : time;
                        Hour = time;
                    }
                }

                _hourCombo.SelectedItem = Hour;
            }
        }

        private void UpdateDayLocation()
        {
            if (_dayCombo != null && _monthCombo != null)
            {
                if (IsDayFirst)
                {
                    Grid.SetColumn(_dayCombo, 1);
                    Grid.SetColumn(_monthCombo, 2);
                }
                else
                {
                    Grid.SetColumn(_dayCombo, 2);
                    Grid.SetColumn(_monthCombo, 1);
                }
            }
        }

        /// <summary>
        /// Clamps Day to the length of the month. For example, Day 31 becomes 28 in February 2023
        /// and 29 in February 2024. The method reads the Month and Year properties, not the combo
        /// selections.
        /// </summary>
        private void UpdateDayRange()
        {
            DayItemsCollection = new System.Collections.ObjectModel.ObservableCollection<int>();
            var maxday = DateTime.DaysInMonth(Year, Month);
            if (Day > maxday)
                Day = maxday;
            for (int i = 1; i <= maxday; i++)
                DayItemsCollection.Add(i);
            _dayCombo.SelectedItem = Day;
        }

        private void OnUpdateDayRange(object sender, SelectionChangedEventArgs e)
        {
            UpdateDayRange();
        }

        /// <summary>
        /// Applies the same defaults as the constructor: today's date and time plus the culture's
        /// clock format.
        /// </summary>
        private void OnResetSettingsBtnClick(object sender, RoutedEventArgs e)
        {
            SetDefaultParameters();
        }

        /// <summary>
        /// Raised with EventArgs.Empty each time keyboard focus leaves the control.
        /// </summary>
        public event System.EventHandler DateCorrectionAccepted;
    }
}
