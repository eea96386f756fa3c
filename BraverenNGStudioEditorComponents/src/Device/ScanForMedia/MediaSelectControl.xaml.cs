/*
 * Backs a popup-style media type picker whose four dependency properties carry the caption, the
 * bound collection of media type items, an all-types-valid flag and the popup's open state. The
 * popup button flips ShowPopup. Two paths close the popup: any mouse press on the hosting window,
 * caught by a handler attached when the control loads and removed when it unloads, and keyboard
 * focus leaving the control. Both paths only write ShowPopup, so whatever binds to that property
 * decides what is actually shown.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Import.Controls;

namespace Braveren.NGStudio.EditorComponents.Import.Device.ScanForMedia
{
    /// <summary>
    /// Interaction logic for MediaSelectControl.xaml
    /// </summary>
    public partial class MediaSelectControl
    {
        /// <summary>
        /// Defaults to an empty string rather than null, so a caption binding shows nothing until
        /// set.
        /// </summary>
        public static DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(String), typeof(MediaSelectControl), new FrameworkPropertyMetadata(String.Empty));
        public static DependencyProperty MediaTypesCollectionProperty = DependencyProperty.Register("MediaTypesCollection", typeof(ObservableCollectionEx<MediaTypeItem>), typeof(MediaSelectControl), new FrameworkPropertyMetadata(null));
        public static DependencyProperty IsAllTypesValidProperty = DependencyProperty.Register("IsAllTypesValid", typeof(Boolean), typeof(MediaSelectControl), new FrameworkPropertyMetadata(false));
        public static DependencyProperty ShowPopupProperty = DependencyProperty.Register("ShowPopup", typeof(Boolean), typeof(MediaSelectControl), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Kept so that OnUnloaded detaches the handler from the same window instance OnLoaded
        /// attached it to.
        /// </summary>
        private Window _parentWindow = null;

	    public MediaSelectControl()
	    {
			InitializeComponent();
	    }

	    #region Properties

		[Localizability(LocalizationCategory.Text)]
			public String Caption
		{
			get
			{
				return (String)GetValue(CaptionProperty);
			}
			set
			{
				SetValue(CaptionProperty, value);
			}
		}

		public ObservableCollectionEx<MediaTypeItem> MediaTypesCollection
		{
			get
			{
				return (ObservableCollectionEx<MediaTypeItem>)GetValue(MediaTypesCollectionProperty);
			}
			set
			{
				SetValue(MediaTypesCollectionProperty, value);
			}
		}

		public Boolean IsAllTypesValid
		{
			get
			{
				return (Boolean)GetValue(IsAllTypesValidProperty);
			}
			set
			{
				SetValue(IsAllTypesValidProperty, value);
			}
		}

		public Boolean ShowPopup
		{
			get
			{
				return (Boolean)GetValue(ShowPopupProperty);
			}
			set
			{
				SetValue(ShowPopupProperty, value);
			}
		}

		#endregion

		#region Control handlers

		private void OnPopupBtnClick(Object sender, EventArgs e)
		{
			ShowPopup = !ShowPopup;
		}
		#endregion

        private void OnLoaded(Object sender, EventArgs e)
        {
            _parentWindow = Window.GetWindow(this);
            // A press anywhere in the hosting window closes the popup through
            // OnParentWindowMouseDown.
            _parentWindow.MouseDown += OnParentWindowMouseDown;
        }

        private void OnUnloaded(Object sender, EventArgs e)
        {
            _parentWindow.MouseDown -= OnParentWindowMouseDown;
        }

        private void OnParentWindowMouseDown(Object sender, MouseButtonEventArgs e)
        {
            ShowPopup = false;
        }

        private void OnIsKeyboardFocusWithinChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            Boolean newValue = (Boolean)e.NewValue;
            // Only a loss of keyboard focus closes the popup; gaining focus leaves ShowPopup as it
            // is.
            if(!newValue)
            {
                ShowPopup = false;
            }
        }
    }
}
