/*
 * Hosts the target-folder settings for imported video, audio, photo, project and stop-motion
 * project files, exposing each section's visibility, folder name and subfolder type as dependency
 * properties for the template to bind to. OnApplyTemplate finds the five TargetDriveProgress parts
 * and fills each subfolder combo with every SubfolderType value. UpdateUI then picks which
 * sections appear and how tall the shadow border is, based on the device type of the
 * TargetDriveModel in DataContext. UpdateUI runs on template apply, on Loaded and on every model
 * StateChanged. Register keeps one StateChanged subscription on the current model and drops it on
 * Unloaded, while the folder dialog path sets FreezePopup so the popup survives the dialog taking
 * focus.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.Controls.Dialog;
using Braveren.AppFramework.WPF;
using System.Windows.Media;
using System.Threading;
using System.Windows.Threading;
using Braveren.NGStudio.Api.Import.DeviceManagement;
namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive
{
	/// <summary>
	/// Interaction logic for TargetDriveControl.xaml
	/// </summary>
	public partial class TargetDriveControl : UserControl
	{
		#region Proprties
        /// <summary>
        /// Shows or hides the project-name entry; UpdateUI turns it on only for stop-motion devices
        /// and off for the default device case.
        /// </summary>
        public static DependencyProperty ProjectNameVisbilityProperty = DependencyProperty.Register("ProjectNameVisbility",
                                                                                                    typeof(Visibility), typeof(TargetDriveControl), new FrameworkPropertyMetadata(Visibility.Visible));
        public static DependencyProperty NewStopMotionProjectNameProperty = DependencyProperty.Register("NewStopMotionProjectName",
                                                                                                    typeof(string), typeof(TargetDriveControl), new FrameworkPropertyMetadata(string.Empty));
        //Video
        public static DependencyProperty VideoVisibilityProperty = DependencyProperty.Register( "VideoVisibility",
                                                                                                    typeof(Visibility), typeof(TargetDriveControl), new FrameworkPropertyMetadata(Visibility.Visible));

		//Audio
		public static DependencyProperty AudioVisibilityProperty = DependencyProperty.Register( "AudioVisibility",
																									typeof(Visibility), typeof(TargetDriveControl), new FrameworkPropertyMetadata(Visibility.Visible));

		//Photo
		public static DependencyProperty PhotoVisibilityProperty = DependencyProperty.Register( "PhotoVisibility",
																									typeof(Visibility), typeof(TargetDriveControl), new FrameworkPropertyMetadata(Visibility.Visible));

		//Project
		public static DependencyProperty ProjectVisibilityProperty = DependencyProperty.Register( "ProjectVisibility",
																									typeof(Visibility), typeof(TargetDriveControl), new FrameworkPropertyMetadata(Visibility.Visible));

		//StopMotionProject
		public static DependencyProperty StopMotionProjectVisibilityProperty = DependencyProperty.Register("StopMotionProjectVisibility",
																									typeof(Visibility), typeof(TargetDriveControl), new FrameworkPropertyMetadata(Visibility.Visible));

        //VideoSpace
        public static DependencyProperty VideoSpaceVisibilityProperty = DependencyProperty.Register( "VideoSpaceVisibility",
                                                                                                    typeof(Visibility), typeof(TargetDriveControl), new FrameworkPropertyMetadata(Visibility.Visible));

		//PopupButtonProperty

		public static DependencyProperty ShowPopupProperty = DependencyProperty.Register("ShowPopup",
																									typeof(bool), typeof(TargetDriveControl), new FrameworkPropertyMetadata(false));


		//Video
		public static DependencyProperty VideoFolderNameProperty = DependencyProperty.Register( "VideoFolderName",
																									typeof(string), typeof(TargetDriveControl), new FrameworkPropertyMetadata(string.Empty));

		public static DependencyProperty VideoSubFolderNameProperty = DependencyProperty.Register( "VideoSubFolderName",
																									typeof(string), typeof(TargetDriveControl), new FrameworkPropertyMetadata(string.Empty));

		/// <summary>
		/// Defaults to SubfolderType.Root, like every other subfolder-type property here, so an
		/// unset section places files directly in its folder name.
		/// </summary>
		public static DependencyProperty VideoSubFolderTypeProperty = DependencyProperty.Register("VideoSubFolderType",
																									typeof(SubfolderType), typeof(TargetDriveControl), new FrameworkPropertyMetadata(SubfolderType.Root));

		//Audio
		public static DependencyProperty AudioFolderNameProperty = DependencyProperty.Register( "AudioFolderName",
																									typeof(string), typeof(TargetDriveControl), new FrameworkPropertyMetadata(string.Empty));

		public static DependencyProperty AudioSubFolderNameProperty = DependencyProperty.Register( "AudioSubFolderName",
																									typeof(string), typeof(TargetDriveControl), new FrameworkPropertyMetadata(string.Empty));

		public static DependencyProperty AudioSubFolderTypeProperty = DependencyProperty.Register("AudioSubFolderType",
																									typeof(SubfolderType), typeof(TargetDriveControl), new FrameworkPropertyMetadata(SubfolderType.Root));

		//Photo
		public static DependencyProperty PhotoFolderNameProperty = DependencyProperty.Register( "PhotoFolderName",
									 												typeof(string), typeof(TargetDriveControl), new FrameworkPropertyMetadata(string.Empty));

		public static DependencyProperty PhotoSubFolderNameProperty = DependencyProperty.Register( "PhotoSubFolderName",
									 												typeof(string), typeof(TargetDriveControl), new FrameworkPropertyMetadata(string.Empty));

		public static DependencyProperty PhotoSubFolderTypeProperty = DependencyProperty.Register(	"PhotoSubFolderType",
																										typeof(SubfolderType), typeof(TargetDriveControl), new FrameworkPropertyMetadata(SubfolderType.Root));

		//Project
		public static DependencyProperty ProjectFolderNameProperty = DependencyProperty.Register( "ProjectFolderName", 
																									typeof(string), typeof(TargetDriveControl), new FrameworkPropertyMetadata(string.Empty));

        //StopMotion Project
        public static DependencyProperty StopMotionProjectFolderNameProperty = DependencyProperty.Register("StopMotionProjectFolderName",
                                                                                                    typeof(string), typeof(TargetDriveControl), new FrameworkPropertyMetadata(string.Empty));

        public static DependencyProperty ProjectSubFolderNameProperty = DependencyProperty.Register( "ProjectSubFolderName",
                                                                                                    typeof(string), typeof(TargetDriveControl), new FrameworkPropertyMetadata(string.Empty));

        public static DependencyProperty StopMotionProjectSubFolderNameProperty = DependencyProperty.Register("StopMotionProjectSubFolderName",
                                                                                                    typeof(string), typeof(TargetDriveControl), new FrameworkPropertyMetadata(string.Empty));

        public static DependencyProperty ProjectSubFolderTypeProperty = DependencyProperty.Register("ProjectSubFolderType",
																										typeof(SubfolderType), typeof(TargetDriveControl), new FrameworkPropertyMetadata(SubfolderType.Root));
		//StopMotion Project
		public static DependencyProperty StopMotionProjectSubFolderTypeProperty = DependencyProperty.Register("StopMotionProjectSubFolderType",
																										typeof(SubfolderType), typeof(TargetDriveControl), new FrameworkPropertyMetadata(SubfolderType.Root));

		//SpaceSeparatorVisibility
		public static DependencyProperty SpaceSeparatorsVisibilityProperty = DependencyProperty.Register("SpaceSeparatorsVisibility",
																									typeof(Visibility), typeof(TargetDriveControl), new FrameworkPropertyMetadata(Visibility.Visible));

        //StopMotionView
        public static DependencyProperty StopMotionViewProperty = DependencyProperty.Register("StopMotionView",
                                                                                                    typeof(UIElement), typeof(TargetDriveControl), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Cast with "as", so this is null whenever DataContext is missing or is not a
        /// TargetDriveModel; most callers check for null first, but ChangeFolderPath and
        /// Register(true) rely on a model being present.
        /// </summary>
        public TargetDriveModel Model
		{
			get { return this.DataContext as TargetDriveModel; }
		}


		/// <summary>
		/// While true, losing keyboard focus does not close the popup; GetFolderPath raises it for
		/// exactly the lifetime of the modal folder dialog.
		/// </summary>
		public bool FreezePopup
		{
			get 
			{
				return _freezePopup;
			}
			set
			{
				if(value != _freezePopup)
					_freezePopup = value;
			}
		}

        public Visibility ProjectNameVisbility
        {
            get
            {
                return (Visibility)GetValue(TargetDriveControl.ProjectNameVisbilityProperty);
            }
            set
            {
                SetValue(TargetDriveControl.ProjectNameVisbilityProperty, value);
            }
        }

        public string NewStopMotionProjectName
        {
            get
            {
                return (string)GetValue(TargetDriveControl.NewStopMotionProjectNameProperty);
            }
            set
            {
                SetValue(TargetDriveControl.NewStopMotionProjectNameProperty, value);
            }
        }

        public Visibility VideoVisibility
        {
            get
            {
                return (Visibility)GetValue(TargetDriveControl.VideoVisibilityProperty);
            }
            set
            {
                SetValue(TargetDriveControl.VideoVisibilityProperty, value);
            }
        }

		public Visibility AudioVisibility
		{
			get
			{
				return (Visibility)GetValue(TargetDriveControl.AudioVisibilityProperty);
			}
			set
			{
				SetValue(TargetDriveControl.AudioVisibilityProperty, value);
			}
		}

		public Visibility PhotoVisibility
		{
			get
			{
				return (Visibility)GetValue(TargetDriveControl.PhotoVisibilityProperty);
			}
			set
			{
				SetValue(TargetDriveControl.PhotoVisibilityProperty, value);
			}
		}

		public Visibility ProjectVisibility
		{
			get
			{
				return (Visibility)GetValue(TargetDriveControl.ProjectVisibilityProperty);
			}
			set
			{
				SetValue(TargetDriveControl.ProjectVisibilityProperty, value);
			}
		}

		public Visibility StopMotionProjectVisibility
		{
			get
			{
				return (Visibility)GetValue(TargetDriveControl.StopMotionProjectVisibilityProperty);
			}
			set
			{
				SetValue(TargetDriveControl.StopMotionProjectVisibilityProperty, value);
			}
		}

        public Visibility VideoSpaceVisibility
        {
            get
            {
                return (Visibility)GetValue(TargetDriveControl.VideoSpaceVisibilityProperty);
            }
            set
            {
                SetValue(TargetDriveControl.VideoSpaceVisibilityProperty, value);
            }
        }

		/// <summary>
		/// Opened by OpenSubfolderPopup, toggled by OnPopupBtnClick and cleared by
		/// OnIsKeyboardFocusWithinChanged when focus leaves the control.
		/// </summary>
		public bool ShowPopup
		{
			get
			{
				return (bool)GetValue(TargetDriveControl.ShowPopupProperty);
			}
			set
			{
				SetValue(TargetDriveControl.ShowPopupProperty, value);
			}
		}



		//Video
		public string VideoFolderName
		{
			get
			{
				return (string)GetValue(TargetDriveControl.VideoFolderNameProperty);
			}
			set
			{
				SetValue(TargetDriveControl.VideoFolderNameProperty, value);
			}
		}

		public string VideoSubFolderName
		{
			get
			{
				return (string)GetValue(TargetDriveControl.VideoSubFolderNameProperty);
			}
			set
			{
				SetValue(TargetDriveControl.VideoSubFolderNameProperty, value);
			}
		}

		public SubfolderType VideoSubFolderType
		{
			get
			{
				return (SubfolderType)GetValue(TargetDriveControl.VideoSubFolderTypeProperty);
			}
			set
			{
				SetValue(TargetDriveControl.VideoSubFolderTypeProperty, value);
			}
		}

		//Audio
		public string AudioFolderName
		{
			get
			{
				return (string)GetValue(TargetDriveControl.AudioFolderNameProperty);
			}
			set
			{
				SetValue(TargetDriveControl.AudioFolderNameProperty, value);
			}
		}

		public string AudioSubFolderName
		{
			get
			{
				return (string)GetValue(TargetDriveControl.AudioSubFolderNameProperty);
			}
			set
			{
				SetValue(TargetDriveControl.AudioSubFolderNameProperty, value);
			}
		}

		public SubfolderType AudioSubFolderType
		{
			get
			{
				return (SubfolderType)GetValue(TargetDriveControl.AudioSubFolderTypeProperty);
			}
			set
			{
				SetValue(TargetDriveControl.AudioSubFolderTypeProperty, value);
			}
		}

		//Photo
		public string PhotoFolderName
		{
			get
			{
				return (string)GetValue(TargetDriveControl.PhotoFolderNameProperty);
			}
			set
			{
				SetValue(TargetDriveControl.PhotoFolderNameProperty, value);
			}
		}

		public string PhotoSubFolderName
		{
			get
			{
				return (string)GetValue(TargetDriveControl.PhotoSubFolderNameProperty);
			}
			set
			{
				SetValue(TargetDriveControl.PhotoSubFolderNameProperty, value);
			}
		}

		//Project
		public string ProjectFolderName
		{
			get
			{
				return (string)GetValue(TargetDriveControl.ProjectFolderNameProperty);
			}
			set
			{
				SetValue(TargetDriveControl.ProjectFolderNameProperty, value);
			}
		}

        //StopMotion Project
        public string StopMotionProjectFolderName
        {
            get
            {
                return (string)GetValue(TargetDriveControl.StopMotionProjectFolderNameProperty);
            }
            set
            {
                SetValue(TargetDriveControl.StopMotionProjectFolderNameProperty, value);
            }
        }

		public string ProjectSubFolderName
		{
			get
			{
				return (string)GetValue(TargetDriveControl.ProjectSubFolderNameProperty);
			}
			set
			{
				SetValue(TargetDriveControl.ProjectSubFolderNameProperty, value);
			}
		}

		//StopMotion Project
		public string StopMotionProjectSubFolderName
		{
			get
			{
				return (string)GetValue(TargetDriveControl.StopMotionProjectSubFolderNameProperty);
			}
			set
			{
				SetValue(TargetDriveControl.StopMotionProjectSubFolderNameProperty, value);
			}
		}


		public SubfolderType ProjectSubFolderType
		{
			get
			{
				return (SubfolderType)GetValue(TargetDriveControl.ProjectSubFolderTypeProperty);
			}
			set
			{
				SetValue(TargetDriveControl.ProjectSubFolderTypeProperty, value);
			}
		}

		//StopMotion Project
		public SubfolderType StopMotionProjectSubFolderType
		{
			get
			{
				return (SubfolderType)GetValue(TargetDriveControl.StopMotionProjectSubFolderTypeProperty);
			}
			set
			{
				SetValue(TargetDriveControl.StopMotionProjectSubFolderTypeProperty, value);
			}
		}

		public Visibility SpaceSeparatorsVisibility
		{
			get
			{
				return (Visibility)GetValue(TargetDriveControl.SpaceSeparatorsVisibilityProperty);
			}
			set
			{
				SetValue(TargetDriveControl.SpaceSeparatorsVisibilityProperty, value);
			}
		}

        //StopMotion
        public UIElement StopMotionView
        {
            get
            {
                return (UIElement)GetValue(TargetDriveControl.StopMotionViewProperty);
            }
            set
            {
                SetValue(TargetDriveControl.StopMotionViewProperty, value);
            }
        }

		#endregion Proprties

		/// <summary>
		/// Loaded and Unloaded are hooked before InitializeComponent, so the model subscription
		/// follows the control's time in the visual tree rather than its construction.
		/// </summary>
		public TargetDriveControl()
		{
			this.Loaded += new RoutedEventHandler(OnLoaded);
			this.Unloaded += new RoutedEventHandler(OnUnloaded);
			InitializeComponent();


		}

		/// <summary>
		/// Measures the translated resource text in the button's own typeface and size, then pads
		/// it; e.g. minWidth 80 and margin 20 give 80 for text 45 px wide, but 110 for text 90 px
		/// wide.
		/// </summary>
		private double GetButtonContentPixels(Button button, string resource, double minWidth, double margin)
		{
			var typeface = new Typeface(button.FontFamily, button.FontStyle, button.FontWeight, button.FontStretch);
			var formattedText = new FormattedText(StringTranslator.GetString(resource), System.Globalization.CultureInfo.CurrentCulture,
													FlowDirection.LeftToRight, typeface, button.FontSize, Brushes.Black);
			return Math.Max(minWidth, margin + formattedText.Width);


		}

		//override needed to also support user designed template for the control
		public override void OnApplyTemplate()
		{
			// The base call builds the visual tree first, so the named parts below can be found in
			// it.
			base.OnApplyTemplate();

			
			// FindName with "as" yields null for a missing or differently typed part, and the loop
			// below dereferences all five, so a custom template must supply every one of them.
			_videoDriveProgress = this.Template.FindName("VideoDriveProgress", this) as TargetDriveProgress;
			_audioDriveProgress = this.Template.FindName("AudioDriveProgress", this) as TargetDriveProgress;
			_photoDriveProgress = this.Template.FindName("PhotoDriveProgress", this) as TargetDriveProgress;
			_projectDriveProgress = this.Template.FindName("ProjectDriveProgress", this) as TargetDriveProgress;
			_stopMotionProjectDriveProgress = this.Template.FindName("StopMotionProjectDriveProgress", this) as TargetDriveProgress;


			// Enum.GetValues returns the values sorted by number, so each combo's item index
			// matches the value's place in the enum; UpdateUI's re-insert of Project relies on
			// that order.
			foreach(var type in Enum.GetValues(typeof(SubfolderType)))
			{
				_videoDriveProgress.SubfolderCombo.Items.Add(type);
				_photoDriveProgress.SubfolderCombo.Items.Add(type);
				_audioDriveProgress.SubfolderCombo.Items.Add(type);
				_projectDriveProgress.SubfolderCombo.Items.Add(type);
				_stopMotionProjectDriveProgress.SubfolderCombo.Items.Add(type);
			}
			
			// Cached here so ShadowBorderHeight can resize it; if the lookup fails, that setter
			// retries it.
			_shadowBorder = this.GetTemplateChild("ShadowBorder") as Border;

			_videoSpaceControl = this.Template.FindName("VideoSpaceControl", this) as VideoSpaceControl;

			
			// Covers a template applied after Loaded; if the control is not loaded yet, UpdateUI
			// does nothing and OnLoaded runs it later.
			UpdateUI();
		}

		/// <summary>
		/// Unsubscribing on unload means StateChanged no longer reaches this control, and the model
		/// holds no handler pointing to it, once the control leaves the tree.
		/// </summary>
		void OnUnloaded(object sender, RoutedEventArgs e)
		{
			Register(false);
		}

		private void OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
		
			// Only a loss of focus closes the popup, and not while FreezePopup is set, because the
			// modal folder dialog takes focus away while it is open.
			if(((bool)e.NewValue) == false && _freezePopup == false)
			{
				ShowPopup = false;
			}
		}

		#region Events

		/// <summary>
		/// Each section's popup button opens the shared popup and then drops down that section's
		/// own subfolder combo.
		/// </summary>
		void OnVideoSubfolderPopupBtnClick(object sender, RoutedEventArgs e)
		{
			OpenSubfolderPopup(_videoDriveProgress);

		}

		private void OnAudioSubfolderPopupBtnClick(object sender, RoutedEventArgs e)
		{
			OpenSubfolderPopup(_audioDriveProgress);

		}

		private void OnPhotoSubfolderPopupBtnClick(object sender, RoutedEventArgs e)
		{
			OpenSubfolderPopup(_photoDriveProgress);

		}

		private void OnProjectSubfolderPopupBtnClick(object sender, RoutedEventArgs e)
		{
			OpenSubfolderPopup(_projectDriveProgress);
		}

		private void OnStopMotionProjectSubfolderPopupBtnClick(object sender, RoutedEventArgs e)
		{
			OpenSubfolderPopup(_stopMotionProjectDriveProgress);
		}


		private void OpenSubfolderPopup(TargetDriveProgress progress)
		{
			// The expression is true for either current value, so this always opens the popup
			// rather than toggling it.
			ShowPopup = (ShowPopup == false) || (ShowPopup);

			var combo = progress.SubfolderCombo;

			if(combo != null)
			{
				// Queued at Input priority, which the dispatcher runs after pending layout and
				// render work, so the combo opens its drop-down only once the newly shown popup
				// content is laid out.
				this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new ThreadStart(() =>
				{ combo.IsDropDownOpen = true; }));
			}
		}

		private void OnPopupBtnClick(object sender, RoutedEventArgs e)
		{
			// Unlike the subfolder buttons, the main popup button toggles the popup open and
			// closed.
			ShowPopup = !ShowPopup;
		}

		#endregion Events


		/// <summary>
		/// Each section's change button routes through ChangeFolderPath with its own progress part,
		/// so all sections share one dialog flow.
		/// </summary>
		private void VideoPathChangeClick(object sender, RoutedEventArgs e)
		{
			 ChangeFolderPath(_videoDriveProgress);
		}

		private void PhotoPathChangeClick(object sender, RoutedEventArgs e)
		{
			 ChangeFolderPath(_photoDriveProgress);
		}

		private void ProjectPathChangeClick(object sender, RoutedEventArgs e)
		{
			 ChangeFolderPath(_projectDriveProgress);
		}

		private void StopMotionProjectPathChangeClick(object sender, RoutedEventArgs e)
		{
			 ChangeFolderPath(_stopMotionProjectDriveProgress);
		}

		private void AudioPathChangeClick(object sender, RoutedEventArgs e)
		{
			 ChangeFolderPath(_audioDriveProgress);
		}

		/// <summary>
		/// An empty result means the dialog was cancelled, and the folder stays as it was;
		/// otherwise the new path is written to the progress part and the model recalculates
		/// progress, which needs Model to be non-null.
		/// </summary>
		private void ChangeFolderPath(TargetDriveProgress targetDriveProgress)
		{
			
			var folderPath = GetFolderPath(targetDriveProgress.FolderName);

			if(folderPath != string.Empty)
			{
				targetDriveProgress.FolderName = folderPath;
				this.Model.CalculateProgress();
			}
			
		}

		/// <summary>
		/// Opens a modal folder dialog owned by this control's window and starting at the section's
		/// current folder; returns the chosen folder, or an empty string for anything but an OK
		/// result.
		/// </summary>
		private string GetFolderPath(string initialSelectedFolder)
		{
			var path = string.Empty;

			FolderDialog folderDialog = new FolderDialog();
			folderDialog.Owner = Window.GetWindow(this);
			folderDialog.ShowInTaskbar = false;
			folderDialog.InitialSelectedFolder = initialSelectedFolder;
			// Set before ShowDialog because the dialog takes keyboard focus, which would otherwise
			// close the popup; the finally block clears it even if the dialog throws.
			FreezePopup = true;
			try
			{
				folderDialog.ShowDialog();
			}
			finally
			{
				FreezePopup = false;
			}

			// DialogResult is nullable; null (closed without a result) and false both leave path
			// empty.
			if(folderDialog.DialogResult.HasValue)
			{
				if(folderDialog.DialogResult == true)
				{
					path = folderDialog.GetCurrentSelectedFolder();
				}
			}

			return path;
		}


		/// <summary>
		/// A DataContext that is not a TargetDriveModel leaves the subscription as it is; a model
		/// one is subscribed through Register(true).
		/// </summary>
		private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			if(Model != null)
			{
				Register(true);
			}
		}

		/// <summary>
		/// Register(true) unsubscribes before subscribing, so the Loaded and DataContextChanged
		/// paths can both call it and still leave a single handler on the current model;
		/// Register(false) skips a null model.
		/// </summary>
		private void Register(bool state)
		{
			if(state)
			{
				Register(false);

					// No null check here: both callers test Model before passing true.
					Model.StateChanged += OnModelStateChanged;
			}
			else
			{
				if(Model != null)
					Model.StateChanged -= OnModelStateChanged;
			}
		}
		/// <summary>
		/// Write-only. When the border is not yet cached, the value is discarded and only the
		/// lookup is retried, so the height takes effect on the next assignment after the border is
		/// found.
		/// </summary>
		private double ShadowBorderHeight
		{
			set
			{
				if(_shadowBorder != null)
				{
					_shadowBorder.Height = value;
				}
				else
				{
					_shadowBorder = this.GetTemplateChild("ShadowBorder") as Border;
				}
			}
		}

		#region Member Functions 

		/// <summary>
		/// Subscribes and refreshes here, since DataContext may already be set before the control
		/// loads and OnDataContextChanged then will not fire again.
		/// </summary>
		void OnLoaded(object sender, RoutedEventArgs e)
		{
			if(Model != null)
			{
				Register(true);
			}
			UpdateUI();
		}

		private void UpdateUI()
		{
			// Does nothing until the control is loaded and has a model; OnApplyTemplate, OnLoaded
			// and StateChanged all call it, so the first call that meets both conditions builds
			// the UI.
			if(this.IsLoaded && Model != null)
			{
				SpaceSeparatorsVisibility = Visibility.Visible;

				// With no device selected, every section is shown except the webcam video-space
				// area, and the border gets its tallest height, 220.
				if(Model.Device == null)
				{
					SetAllTargetDriveVisibility(Visibility.Visible);
					VideoSpaceVisibility = Visibility.Collapsed ;
					ShadowBorderHeight = 220;
				}
				else
				{
					switch(Model.Device.Type)
					{
						// Disc, controllable and the SDigital device types import video only, so
						// just the video section remains and the border shrinks to 140.
						case DeviceType.DVDBD:
						case DeviceType.Controllable:
						case DeviceType.SDigital:
							SetAllTargetDriveVisibility(Visibility.Collapsed);
							VideoVisibility = Visibility.Visible;
				            VideoSpaceVisibility = Visibility.Collapsed ;
							ShadowBorderHeight = 140;
							break;

                        // Stop motion shows the photo section plus the project name and
                        // stop-motion project; ShadowBorderHeight is not set, so it keeps whatever
                        // height the last case gave it.
                        case DeviceType.StopMotion:
                            SetAllTargetDriveVisibility(Visibility.Collapsed);
                            PhotoVisibility = Visibility.Visible;
                            ProjectNameVisbility = Visibility.Visible;
							StopMotionProjectVisibility = Visibility.Visible;
                            break;

						// Frame grabbing yields photos only, so only the photo section is kept, at
						// the shortest height, 115.
						case DeviceType.GrabFrame:
							SetAllTargetDriveVisibility(Visibility.Collapsed);
							PhotoVisibility = Visibility.Visible;
							ShadowBorderHeight = 115;
							break;
						// Webcam is the only case that shows the video-space control alongside the
						// video section.
						case DeviceType.Webcam:
							SetAllTargetDriveVisibility(Visibility.Collapsed);
							VideoVisibility = Visibility.Visible;
							VideoSpaceVisibility = Visibility.Visible;
							ShadowBorderHeight = 140;					
							break;




						// Any other device type shows all sections like the no-device case, except
						// the project-name entry, which is hidden.
						default:
							SetAllTargetDriveVisibility(Visibility.Visible);
				            VideoSpaceVisibility = Visibility.Collapsed ;
							ShadowBorderHeight = 220;
							ProjectNameVisbility = Visibility.Collapsed;
							break;
					}

					
					// For stop motion the photo combo loses the Project option; if Project was the
					// current choice, selection falls back to index 0, the first enum value.
					// Comparing SelectedItem's text needs an item to be selected.
					if(Model.Device.Type == DeviceType.StopMotion)
					{
						if(_photoDriveProgress != null)
						{
							var preDelete = _photoDriveProgress.SubfolderCombo.SelectedItem.ToString() == SubfolderType.Project.ToString();
							_photoDriveProgress.SubfolderCombo.Items.Remove(SubfolderType.Project);
							if(preDelete)
							{
								_photoDriveProgress.SubfolderCombo.SelectedIndex = 0;
							}
						}
					}
					else
					{
						// For other devices, a combo with fewer items than SubfolderType has names
						// lacks Project, so it is inserted back at the index equal to its numeric
						// value. That index matches its original place only when the enum values
						// run consecutively from zero.
						if(_photoDriveProgress != null && _photoDriveProgress.SubfolderCombo.Items.Count !=Enum.GetNames(typeof(SubfolderType)).Length)
						{
							_photoDriveProgress.SubfolderCombo.Items.Insert(Convert.ToInt32(SubfolderType.Project),SubfolderType.Project);
						}
					}
				}


			}
		}

		/// <summary>
		/// Also sets VideoSpaceVisibility and ProjectNameVisbility, so the switch cases in UpdateUI
		/// set those after this call to make their exceptions stick.
		/// </summary>
		private void SetAllTargetDriveVisibility(Visibility visibility)
		{
			VideoVisibility = visibility;
			AudioVisibility = visibility;
			PhotoVisibility = visibility;
			ProjectVisibility = visibility;
			StopMotionProjectVisibility = visibility;
            VideoSpaceVisibility = visibility;
            ProjectNameVisbility = visibility;
		}

		#endregion Member Functions

		#region Event Handling

		/// <summary>
		/// Any state change on the model, such as a new device, re-runs the whole visibility and
		/// height layout.
		/// </summary>
		private void OnModelStateChanged(object sender, EventArgs e)
		{
			UpdateUI();
		}

		/// <summary>
		/// Does nothing without a model; resetting the settings is left wholly to TargetDriveModel.
		/// </summary>
		private void OnResetSettingsClick(object sender, RoutedEventArgs e)
		{
			if(Model != null)
			{
				Model.ResetSettings();
			}
		}
		#endregion Event Handling

		#region Data Members

		/// <summary>
		/// Backing field for FreezePopup; read directly by the focus handler.
		/// </summary>
		private bool						_freezePopup;
		internal PopupTargetDriveControl	_videoTargetDrive;
		internal PopupTargetDriveControl	_audioTargetDrive;
		internal PopupTargetDriveControl	_photoTargetDrive;
		internal PopupTargetDriveControl	_projectTargetDrive;
		/// <summary>
		/// Set from the template in OnApplyTemplate; UpdateUI null-checks the photo one, while the
		/// other handlers use them without checks.
		/// </summary>
		internal TargetDriveProgress		_videoDriveProgress;
		internal TargetDriveProgress		_audioDriveProgress;
		internal TargetDriveProgress		_photoDriveProgress;
		internal TargetDriveProgress		_projectDriveProgress;
		internal TargetDriveProgress		_stopMotionProjectDriveProgress;

		/// <summary>
		/// Found from the template and may be re-resolved by the ShadowBorderHeight setter.
		/// </summary>
		private Border						_shadowBorder;

		/// <summary>
		/// Assigned from the template in OnApplyTemplate.
		/// </summary>
		internal VideoSpaceControl			_videoSpaceControl;

		#endregion Data Members
	}
}
