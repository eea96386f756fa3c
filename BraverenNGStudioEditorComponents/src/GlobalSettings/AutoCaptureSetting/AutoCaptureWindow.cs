/*
 * Shows a modal dialog for two hour-minute-second durations kept under the "AutoCapture" settings
 * section: the Capture fields and the TotalCapture fields. The constructor loads all six values
 * with -1 as the missing marker and, if any is missing, fills in and saves defaults of 0:0:3 and
 * 0:1:0. While the dialog is open, typed input is limited to digits, each box clamps its upper
 * bound when its text changes, and spin buttons step either duration by one second through
 * IncreaseTime and DecreaseTime. OK sets DialogResult only when the total is at least the capture
 * duration and the capture duration is nonzero. ShowWindow then writes the six boxes back to the
 * settings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.AutoCaptureSetting
{
    /// <summary>
    /// 自動キャプチャ設定ウィンドウ
    /// </summary>
    public partial class AutoCaptureWindow : BraverenWindow
    {
        public AutoCaptureWindow()
        {
            // Must run first, because the init code writes into the text boxes this call creates.
            this.InitializeComponent();
            InitAutoCaptureWindow();
        }
        /// <summary>
        /// 自動キャプチャ設定ウィンドウ初期化
        /// </summary>
        private void InitAutoCaptureWindow()
        {
            // Without a settings service the boxes keep their initial text, and
            // InitAutoCaptureSetting then leaves them untouched as well.
            var setting = AppFramework.PublicInterface.Get<AppFramework.ISettings>();
            if (setting != null)
            {
                // -1 is the value returned for a missing key, so a box showing "-1" marks an unset
                // value for InitAutoCaptureSetting.
                this.CaptureHour.Text = setting.ReadSettingInt("AutoCapture", "CaptureHour", -1).ToString();
                this.CaptureMinute.Text = setting.ReadSettingInt("AutoCapture", "CaptureMinute", -1).ToString();
                this.CaptureSec.Text = setting.ReadSettingInt("AutoCapture", "CaptureSec", -1).ToString();
                this.TotalCaptureHour.Text = setting.ReadSettingInt("AutoCapture", "TotalCaptureHour", -1).ToString();
                this.TotalCaptureMinute.Text = setting.ReadSettingInt("AutoCapture", "TotalCaptureMinute", -1).ToString();
                this.TotalCaptureSec.Text = setting.ReadSettingInt("AutoCapture", "TotalCaptureSec", -1).ToString();
            }
            InitAutoCaptureSetting();
        }
        /// <summary>
        /// 自動で番組の切れ目を判断して、毎回新規素材で取り込む設定の初期化
        /// </summary>
        private void InitAutoCaptureSetting()
        {
            var setting = AppFramework.PublicInterface.Get<AppFramework.ISettings>();
            // レジストリ登録値がなければ、デフォルトの設定で初期化する
            if (setting != null)
            {
                // A single "-1" in any box resets all six boxes and all six stored settings
                // together, replacing stored values that were present. The values written match
                // the text set above, so the store and the boxes agree.
                if (this.CaptureHour.Text == "-1" || this.CaptureMinute.Text == "-1" || this.CaptureSec.Text == "-1"
                || this.TotalCaptureHour.Text == "-1" || this.TotalCaptureMinute.Text == "-1" || this.TotalCaptureSec.Text == "-1")
                {
                    this.CaptureHour.Text = "0";
                    this.CaptureMinute.Text = "0";
                    this.CaptureSec.Text = "3";
                    this.TotalCaptureHour.Text = "0";
                    this.TotalCaptureMinute.Text = "1";
                    this.TotalCaptureSec.Text = "0";

                    setting.WriteSettingInt("AutoCapture", "CaptureHour", 0);
                    setting.WriteSettingInt("AutoCapture", "CaptureMinute", 0);
                    setting.WriteSettingInt("AutoCapture", "CaptureSec", 3);
                    setting.WriteSettingInt("AutoCapture", "TotalCaptureHour", 0);
                    setting.WriteSettingInt("AutoCapture", "TotalCaptureMinute", 1);
                    setting.WriteSettingInt("AutoCapture", "TotalCaptureSec", 0);
                }
            }
        }

        /// <summary>
        /// okをクリックした時テキストボックスの値が正しいかどうかのチェック
        /// </summary>
        private void AutoCaptureWindowOK_Click(object sender, RoutedEventArgs e)
        {
            // A box that fails to parse counts as 0. Both durations are compared in seconds:
            // capture 0:0:3 is 3 and total 0:1:0 is 60, so 60 < 3 is false and, with a nonzero
            // capture, the dialog closes with true.
            int.TryParse(this.CaptureHour.Text, out int captureHour);
            int.TryParse(this.CaptureMinute.Text, out int captureMinute);
            int.TryParse(this.CaptureSec.Text, out int captureSec);
            int.TryParse(this.TotalCaptureHour.Text, out int totalCaptureHour);
            int.TryParse(this.TotalCaptureMinute.Text, out int totalCaptureMinute);
            int.TryParse(this.TotalCaptureSec.Text, out int totalCaptureSec);

            if (totalCaptureHour * 3600 + totalCaptureMinute * 60 + totalCaptureSec < captureHour * 3600 + captureMinute * 60 + captureSec)
            {
                BraverenMessageBox.Show(StringTranslator.GetString("MNS.MovieEditor.AutoCapture.DurationError"),
                    StringTranslator.GetString("MNS.MovieEditor.OpenMovieFromNetwork.Caption"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            // captureMinute/captureSecが0分0秒に設定してはいけない
            else if (captureHour == 0 && captureMinute == 0 && captureSec == 0)
            {
                BraverenMessageBox.Show(StringTranslator.GetString("MNS.MovieEditor.AutoCapture.FrequencyError"),
                    StringTranslator.GetString("MNS.MovieEditor.OpenMovieFromNetwork.Caption"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                // Setting DialogResult closes the modal window and makes ShowDialog return true,
                // which ShowWindow uses to decide whether to save.
                this.DialogResult = true;
            }
        }
        /// <summary>
        /// 時間自動加算
        /// </summary>
        private void IncreaseTime(ref int hour, ref int minute, ref int sec)
        {
            // Adds one second and carries upward: 0:59:59 becomes sec 60, then minute 60, then
            // hour 1, and the remainders leave 1:00:00. The hour has no upper limit here.
            sec += 1;

            minute += sec / 60;

            hour += minute / 60;

            sec = sec % 60;

            minute = minute % 60;
        }
        /// <summary>
        /// 時間自動減算
        /// </summary>
        private void DecreaseTime(ref int hour, ref int minute, ref int sec)
        {
            // Subtracts one second and borrows: 1:00:00 gives sec 59, minute 59 and hour 0. From
            // 0:00:00 the borrows drive hour to -1, so all three are reset and the value stays at
            // 0:00:00.
            sec -= 1;
            if (sec < 0)
            {
                sec = sec + 60;
                minute -= 1;
            }
            if (minute < 0)
            {
                minute = minute + 60;
                hour -= 1;
            }
            if (hour < 0)
            {
                hour = 0;
                minute = 0;
                sec = 0;
            }
        }
        /// <summary>
        /// 二つ目の設定の時間を1秒増やす
        /// </summary>
        private void AttackIncreaseButton1_Click(object sender, RoutedEventArgs e)
        {
            // Reads the Capture boxes, with unparsable text read as 0, steps by one second and
            // writes all three back, so a carry out of the seconds or minutes shows up in the next
            // box.
            int.TryParse(this.CaptureHour.Text, out int captureHour);
            int.TryParse(this.CaptureMinute.Text, out int captureMinute);
            int.TryParse(this.CaptureSec.Text, out int captureSec);

            IncreaseTime(ref captureHour, ref captureMinute, ref captureSec);
            this.CaptureHour.Text = captureHour.ToString();
            this.CaptureMinute.Text = captureMinute.ToString();
            this.CaptureSec.Text = captureSec.ToString();
        }
        /// <summary>
        /// 二つ目の設定の時間を1秒減らす
        /// </summary>
        private void AttackDecreaseButton1_Click(object sender, RoutedEventArgs e)
        {
            // Same round trip as the increase button, borrowing across the Capture boxes and
            // stopping at zero.
            int.TryParse(this.CaptureHour.Text, out int captureHour);
            int.TryParse(this.CaptureMinute.Text, out int captureMinute);
            int.TryParse(this.CaptureSec.Text, out int captureSec);

            DecreaseTime(ref captureHour, ref captureMinute, ref captureSec);
            this.CaptureHour.Text = captureHour.ToString();
            this.CaptureMinute.Text = captureMinute.ToString();
            this.CaptureSec.Text = captureSec.ToString();
        }
        /// <summary>
        /// 三つ目の設定の時間を1秒増やす
        /// </summary>
        private void AttackIncreaseButton2_Click(object sender, RoutedEventArgs e)
        {
            // Same round trip as the Capture buttons, applied to the TotalCapture boxes.
            int.TryParse(this.TotalCaptureHour.Text, out int totalCaptureHour);
            int.TryParse(this.TotalCaptureMinute.Text, out int totalCaptureMinute);
            int.TryParse(this.TotalCaptureSec.Text, out int totalCaptureSec);

            IncreaseTime(ref totalCaptureHour, ref totalCaptureMinute, ref totalCaptureSec);
            this.TotalCaptureHour.Text = totalCaptureHour.ToString();
            this.TotalCaptureMinute.Text = totalCaptureMinute.ToString();
            this.TotalCaptureSec.Text = totalCaptureSec.ToString();
        }
        /// <summary>
        /// 三つ目の設定の時間を1秒減らす
        /// </summary>
        private void AttackDecreaseButton2_Click(object sender, RoutedEventArgs e)
        {
            // Steps the TotalCapture duration down one second, stopping at 0:00:00.
            int.TryParse(this.TotalCaptureHour.Text, out int totalCaptureHour);
            int.TryParse(this.TotalCaptureMinute.Text, out int totalCaptureMinute);
            int.TryParse(this.TotalCaptureSec.Text, out int totalCaptureSec);

            DecreaseTime(ref totalCaptureHour, ref totalCaptureMinute, ref totalCaptureSec);
            this.TotalCaptureHour.Text = totalCaptureHour.ToString();
            this.TotalCaptureMinute.Text = totalCaptureMinute.ToString();
            this.TotalCaptureSec.Text = totalCaptureSec.ToString();
        }
        /// <summary>
        /// 時間を入力したら、時間部分に99をオーバーしたら強制に99に設定
        /// </summary>
        private void CaptureHour_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text that does not parse as an Int32, including an empty box after deleting its
            // digits or a number beyond Int32 range, shows the integer warning and is left as
            // typed. Otherwise only the upper bound is applied: 150 becomes 99, while smaller
            // values, -1 included, are written back unchanged.
            if (!Int32.TryParse(this.CaptureHour.Text, out var newHour))
            {
                BraverenMessageBox.Show(StringTranslator.GetString("MNS.MovieEditor.AutoCapture.EnterInteger"),
                    StringTranslator.GetString("MNS.MovieEditor.OpenMovieFromNetwork.Caption"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                newHour = Math.Min(newHour, 99);
                this.CaptureHour.Text = newHour.ToString();
                // カーソルを先頭に動かさないように、末尾に強制移動
                this.CaptureHour.SelectionStart = this.CaptureHour.Text.Length;
            }
        }
        /// <summary>
        /// 時間を入力したら、分部分に59をオーバーしたら強制に59に設定
        /// </summary>
        private void CaptureMinute_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same rule for minutes with a 59 cap, so 75 becomes 59; unparsable text brings up the
            // warning, and the caret is kept at the end as in the hour box.
            if (!Int32.TryParse(this.CaptureMinute.Text, out var newMinute))
            {
                BraverenMessageBox.Show(StringTranslator.GetString("MNS.MovieEditor.AutoCapture.EnterInteger"),
                    StringTranslator.GetString("MNS.MovieEditor.OpenMovieFromNetwork.Caption"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                newMinute = Math.Min(newMinute, 59);
                this.CaptureMinute.Text = newMinute.ToString();
                this.CaptureMinute.SelectionStart = this.CaptureMinute.Text.Length;
            }
        }
        /// <summary>
        /// 時間を入力したら、秒部分に59をオーバーしたら強制に59に設定
        /// </summary>
        private void CaptureSec_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same rule for seconds with a 59 cap, so 60 becomes 59 even though the spin buttons
            // would carry it into a minute.
            if (!Int32.TryParse(this.CaptureSec.Text, out var newSec))
            {
                BraverenMessageBox.Show(StringTranslator.GetString("MNS.MovieEditor.AutoCapture.EnterInteger"),
                    StringTranslator.GetString("MNS.MovieEditor.OpenMovieFromNetwork.Caption"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                newSec = Math.Min(newSec, 59);
                this.CaptureSec.Text = newSec.ToString();
                this.CaptureSec.SelectionStart = this.CaptureSec.Text.Length;
            }
        }
        /// <summary>
        /// 時間を入力したら、時間部分に99をオーバーしたら強制に99に設定
        /// </summary>
        private void TotalCaptureHour_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same rule as the CaptureHour box, applied to the TotalCapture hour with the 99 cap.
            if (!Int32.TryParse(this.TotalCaptureHour.Text, out var newHour))
            {
                BraverenMessageBox.Show(StringTranslator.GetString("MNS.MovieEditor.AutoCapture.EnterInteger"),
                    StringTranslator.GetString("MNS.MovieEditor.OpenMovieFromNetwork.Caption"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                newHour = Math.Min(newHour, 99);
                this.TotalCaptureHour.Text = newHour.ToString();
                // カーソルを先頭に動かさないように、末尾に強制移動
                this.TotalCaptureHour.SelectionStart = this.TotalCaptureHour.Text.Length;
            }
        }
        /// <summary>
        /// 時間を入力したら、分部分に59をオーバーしたら強制に59に設定
        /// </summary>
        private void TotalCaptureMinute_TextChanged(object sender, TextChangedEventArgs e)
        {
            // TotalCapture minutes follow the CaptureMinute rule with the 59 cap.
            if (!Int32.TryParse(this.TotalCaptureMinute.Text, out var newMinute))
            {
                BraverenMessageBox.Show(StringTranslator.GetString("MNS.MovieEditor.AutoCapture.EnterInteger"),
                    StringTranslator.GetString("MNS.MovieEditor.OpenMovieFromNetwork.Caption"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                newMinute = Math.Min(newMinute, 59);
                this.TotalCaptureMinute.Text = newMinute.ToString();
                this.TotalCaptureMinute.SelectionStart = this.TotalCaptureMinute.Text.Length;
            }
        }
        /// <summary>
        /// 時間を入力したら、秒部分に59をオーバーしたら強制に59に設定
        /// </summary>
        private void TotalCaptureSec_TextChanged(object sender, TextChangedEventArgs e)
        {
            // TotalCapture seconds follow the CaptureSec rule with the 59 cap.
            if (!Int32.TryParse(this.TotalCaptureSec.Text, out var newSec))
            {
                BraverenMessageBox.Show(StringTranslator.GetString("MNS.MovieEditor.AutoCapture.EnterInteger"),
                    StringTranslator.GetString("MNS.MovieEditor.OpenMovieFromNetwork.Caption"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                newSec = Math.Min(newSec, 59);
                this.TotalCaptureSec.Text = newSec.ToString();
                this.TotalCaptureSec.SelectionStart = this.TotalCaptureSec.Text.Length;
            }
        }
        #region テキストボックスに入力できるものは数字だけ
        private void AutoCapture_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // An empty composition is swallowed as well.
            if(string.IsNullOrEmpty(e.Text))
            {
                e.Handled = true;
                return;
            }
            String tStr = e.Text;
            // Marking the event handled keeps the text out of the box, so one non-digit character
            // rejects the whole input; accepted digits go on to the TextChanged clamps.
            for (int i = 0; i < tStr.Length; i++)
            {
                if (!Char.IsDigit(tStr[i]))
                {
                    e.Handled = true;
                    return;
                }
            }
        }
        #endregion
        /// <summary>
        /// 自動キャプチャ設定ウィンドウ表示
        /// </summary>
        public static void ShowWindow()
        {
            // Opens modally with the main window as owner. Nothing is saved when the dialog is
            // cancelled or no settings service exists.
            AutoCaptureWindow window = new AutoCaptureWindow();
            window.Owner = Application.Current.MainWindow;
            if (window.ShowDialog() == true)
            {
                var setting = AppFramework.PublicInterface.Get<AppFramework.ISettings>();
                if (setting != null)
                {
                    // The boxes are parsed again after close, and any value that fails to parse is
                    // saved as 0.
                    int.TryParse(window.CaptureHour.Text, out int captureHour);
                    int.TryParse(window.CaptureMinute.Text, out int captureMinute);
                    int.TryParse(window.CaptureSec.Text, out int captureSec);

                    setting.WriteSettingInt("AutoCapture", "CaptureHour", captureHour);
                    setting.WriteSettingInt("AutoCapture", "CaptureMinute", captureMinute);
                    setting.WriteSettingInt("AutoCapture", "CaptureSec", captureSec);

                    int.TryParse(window.TotalCaptureHour.Text, out int totalCaptureHour);
                    int.TryParse(window.TotalCaptureMinute.Text, out int totalCaptureMinute);
                    int.TryParse(window.TotalCaptureSec.Text, out int totalCaptureSec);

                    setting.WriteSettingInt("AutoCapture", "TotalCaptureHour", totalCaptureHour);
                    setting.WriteSettingInt("AutoCapture", "TotalCaptureMinute", totalCaptureMinute);
                    setting.WriteSettingInt("AutoCapture", "TotalCaptureSec", totalCaptureSec);
                }
            }
        }
    }
}
