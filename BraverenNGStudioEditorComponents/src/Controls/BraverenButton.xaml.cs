/*
 * A composite button control with a main button, a purchase button and a toggled popup, exposing
 * dependency properties for icon style, state, content, items, selected item and popup size.
 * Main-button clicks are re-raised as the Click event. The purchase button first calls
 * PurchaseClickEvent, then notifies IsPurchase, raises Click with null arguments, and notifies
 * IsInstaller. ShowPopup is flipped by the popup button and cleared by the focus-within handler
 * when focus leaves. SelectedItem changes are checked against the MediaDevice held in Tag, and the
 * device's own selection is pushed back asynchronously. IsPurchase and IsInstaller ask their
 * callbacks and return true when none is set.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Braveren.AppFramework.WPF;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using System.Threading;

namespace Braveren.NGStudio.EditorComponents.Import.Controls
{
    public partial class BraverenButton : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; it lets bindings re-read the
        /// computed IsPurchase and IsInstaller getters, which have no dependency property behind
        /// them.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public delegate void PruchaseClickEventHandle(object sender);

        public PruchaseClickEventHandle PurchaseClickEvent;

        /// <summary>
        /// 用于判断是否购买
        /// </summary>
        public IsPurchaseCallBackHandle IsPurchaseCallBack;

        public delegate bool IsPurchaseCallBackHandle();

        /// <summary>
        /// 判断当前是否是发行版
        /// </summary>
        public IsInstallerCallBackHandle IsInstallerCallBack;

        public delegate bool IsInstallerCallBackHandle();


        /// <summary>
        /// 执行安装的升级
        /// </summary>
        public InstallerCallBackHandle InstallerCallBack;

        public delegate bool InstallerCallBackHandle();


        public event PropertyChangedEventHandler PropertyChanged;

        public BraverenButton()
        {
            this.InitializeComponent();
            // FindResource searches the resource hierarchy and throws if the key is absent; a
            // resource that is not a Style leaves IconStyle null through the as cast.
            this.IconStyle = this.FindResource("Skin02_ImportStateButton_Style") as Style;
        }

        private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to false matters: when focus leaves the control and its children the
            // popup closes, while gaining focus leaves ShowPopup as it is.
            if ((bool)e.NewValue == false)
                this.ShowPopup = false;
        }

        /// <summary>
        /// The purchase delegate runs first so the IsPurchase notification reflects any change it
        /// made; Click is then raised with a null RoutedEventArgs, so Click subscribers must accept
        /// a null e; IsInstaller is notified last.
        /// </summary>
        private void PurchaseButton_Click(object sender, RoutedEventArgs e)
        {
            if (PurchaseClickEvent != null)
            {
                PurchaseClickEvent(this);
            }

            OnPropertyChanged("IsPurchase");
            this.OnMainButtonClick(null, null);
            OnPropertyChanged("IsInstaller");
        }


        public Style IconStyle
        {
            get { return this.GetValue(IconStyleProperty) as Style; }
            set { this.SetValue(IconStyleProperty, value); }
        }

        public static readonly DependencyProperty IconStyleProperty =
            DependencyProperty.Register("IconStyle", typeof(Style), typeof(BraverenButton));

        public bool OnlyItemsWorkable
        {
            get { return (bool)this.GetValue(OnlyItemsWorkableProperty); }
            set { this.SetValue(OnlyItemsWorkableProperty, value); }
        }

        public static DependencyProperty OnlyItemsWorkableProperty =
            DependencyProperty.Register("OnlyItemsWorkable", typeof(bool), typeof(BraverenButton),
            new FrameworkPropertyMetadata(false));


        public bool ShowPopup
        {
            get { return (bool)this.GetValue(ShowPopupProperty); }
            set { this.SetValue(ShowPopupProperty, value); }
        }

        public static DependencyProperty ShowPopupProperty =
            DependencyProperty.Register("ShowPopup", typeof(bool), typeof(BraverenButton),
            new FrameworkPropertyMetadata(false));


        /// <summary>
        /// A plain CLR event rather than a routed event, so it does not bubble through the visual
        /// tree.
        /// </summary>
        public event RoutedEventHandler Click;

        private void OnMainButtonClick(object sender, RoutedEventArgs e)
        {
            if (this.Click != null)
                this.Click(this, e);
        }


        public object PopupContent
        {
            get { return this.GetValue(PopupContentProperty); }
            set { this.SetValue(PopupContentProperty, value); }
        }

        public static DependencyProperty PopupContentProperty =
            DependencyProperty.Register("PopupContent", typeof(object), typeof(BraverenButton),
            new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        private void OnPopupBtnClick(object sender, RoutedEventArgs e)
        {
            // Works together with the focus handler: a second click or loss of focus closes the
            // popup.
            this.ShowPopup = !this.ShowPopup;
        }

        private void OnResetSettingsBtnClick(object sender, RoutedEventArgs e)
        {
            // Reset only acts when the popup content implements IResetSettings; any other content,
            // or none, makes this click do nothing.
            IResetSettings target = this.PopupContent as IResetSettings;
            if (target != null)
                target.ResetSettings();
        }

        //State---------------------

        public System.Windows.Media.Geometry StateDefaultIcon
        {
            get { return (System.Windows.Media.Geometry)GetValue(StateDefaultIconProperty); }
            set { SetValue(StateDefaultIconProperty, value); }
        }

        public static readonly DependencyProperty StateDefaultIconProperty =
            DependencyProperty.Register("StateDefaultIcon", typeof(System.Windows.Media.Geometry), typeof(BraverenButton),
            new UIPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Values of State: Pressed marks the selected source, Normal the others.
        /// </summary>
        public static class ButtonState
        {
            public const int Normal = 0;
            public const int Pressed = 1;
        }

        /// <summary>
        /// Holds one of the ButtonState values; the default 0 equals Normal.
        /// </summary>
        public int State
        {
            get { return (int)this.GetValue(StateProperty); }
            set { this.SetValue(StateProperty, value); }
        }

        public static DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(int), typeof(BraverenButton),
            new FrameworkPropertyMetadata(0));

        //Content--------------------
        public object Content
        {
            get { return this.GetValue(ContentProperty); }
            set { this.SetValue(ContentProperty, value); }
        }

        public static DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(object), typeof(BraverenButton),
            new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        //Items-------------------------------

        public IEnumerable<object> Items
        {
            get { return (IEnumerable<object>)this.GetValue(ItemsProperty); }
            set { this.SetValue(ItemsProperty, value); }
        }

        public static DependencyProperty ItemsProperty =
            DependencyProperty.Register("Items", typeof(IEnumerable<object>), typeof(BraverenButton),
            new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        //SelectedItem------------------------

        public object SelectedItem
        {
            get { return this.GetValue(SelectedItemProperty); }
            set { this.SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// This is the only property here with a change callback; the others are stored without any
        /// reaction in this class.
        /// </summary>
        public static DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(BraverenButton),
           new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnSelectedItemChanged)));

        public int PopupWidth
        {
            get { return (int)GetValue(PopupWidthProperty); }
            set { SetValue(PopupWidthProperty, value); }
        }

        /// <summary>
        /// Popup defaults are 300 wide here and 260 high below.
        /// </summary>
        public static DependencyProperty PopupWidthProperty = DependencyProperty.Register("PopupWidth", typeof(int), typeof(BraverenButton),
          new PropertyMetadata(300));

        public int PopupHeight
        {
            get { return (int)GetValue(PopupHeightProperty); }
            set { SetValue(PopupHeightProperty, value); }
        }

        public static DependencyProperty PopupHeightProperty = DependencyProperty.Register("PopupHeight", typeof(int), typeof(BraverenButton),
           new PropertyMetadata(260));

        /// <summary>
        /// Keeps the control's selection in line with the device in Tag. Example: the device has A
        /// selected and the binding sets B; a Background-priority dispatcher call sets SelectedItem
        /// back to A. That set runs this callback again, which finds the values equal and stops, so
        /// it does not loop. When the device selection is null, or Tag is not a MediaDevice, any
        /// new value stands.
        /// </summary>
        private static void OnSelectedItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            BraverenButton thidButton = sender as BraverenButton;
            if (thidButton == null)
                return;

            MediaDevice device = thidButton.Tag as MediaDevice;
            if (device == null)
                return;

            // The != here compares object references, so two distinct but equal objects count as
            // different.
            if (device.SelectedItem != null && device.SelectedItem != thidButton.SelectedItem)
            {
                // Deferring lets the current property change finish before the device's selection
                // is written back.
                thidButton.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate ()
                {
                    thidButton.SelectedItem = device.SelectedItem;
                }));
            }
        }

        /// <summary>
        /// 判断是否是购买版本
        /// </summary>
        public bool IsPurchase
        {
            get
            {
                // With no callback set the control counts as purchased; IsInstaller uses the same
                // default.
                if (IsPurchaseCallBack == null)
                    return true;
                return IsPurchaseCallBack();
            }
        }

        /// <summary>
        /// 判断是否是发行版
        /// </summary>
        public bool IsInstaller
        {
            get
            {
                if (IsInstallerCallBack == null)
                    return true;
                return IsInstallerCallBack();
            }
        }
    }
}
