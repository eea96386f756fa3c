/*
 * Hosts the import model's view inside a movable WPF window and keeps the window's size, position
 * and size limits in step with that view and the screens. The constructor obtains the import
 * model, builds and initialises its view, adds it to the grid and sizes the window, then turns on
 * the device manager's autoplay controller. Window placement either restores the rectangle saved
 * by SaveWindowProperties on the last close or centres a computed width on the screen of the
 * "Studio" process or of the main window. Closing asks the model first and cancels the window
 * close if the model refuses. The unload handler switches autoplay back off.
 */
using System;
using Braveren.NGStudio.EditorComponents.Import.ControlPanelAdapter;
using System.Windows.Threading;
using Braveren.NGStudio.JohanssonTools;
namespace Braveren.NGStudio.EditorComponents.Import
{
    using System;
    using Braveren.AppFramework;
    using Braveren.AppFramework.WPF;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.ComponentModel;
    using UEIPCS;

    public partial class ImportEditor : System.Windows.Window
    {

        #region Nested Items

        /// <summary>
        /// View created for the import model; the constructor casts it to ImportView, and the
        /// closing code calls Shutdown on it.
        /// </summary>
        private Braveren.AppFramework.WPF.IView MyView;
		/// <summary>
		/// Null when the view's UIElement is not an ImportControl; the sizing and event-wiring
		/// steps check for that.
		/// </summary>
		private ImportControl _importControl;
        private bool _JohanssonUIMode = false;
        private IntPtr _hwndStudio = new IntPtr();
        private bool _isClosed = false;
        /// <summary>
        /// Set when a saved rectangle was applied, so the pre-load OnSizeChanged handler does not
        /// re-centre over it.
        /// </summary>
        private bool _windowPositionRestored = false;
        private Win7AeroSnap _winAero;

        public ImportEditor(Braveren.NGStudio.Api.Import.ImportMode importMode, bool johanssonUIMode)
        {
            UEIPAdapter.Trace("Import", "Open");

			InitializeComponent();

            // The model's ImportClose event lets a close requested by the model also close this
            // window.
            IImportModel importModel = PublicInterface.Get<IImportModel>();
            importModel.ImportClose += OnImportControlClose;
            MyView = ModelViewManager.GetView(importModel, new MvViewHint(MvExpertLevel.Tab, null));
            if (MyView is ImportView)
            {
                ((ImportView)MyView).JohanssonUIMode = johanssonUIMode;
                _JohanssonUIMode = johanssonUIMode;
                _hwndStudio = new IntPtr(0);
                importModel.JohanssonUIMode = johanssonUIMode;
            }
			MVCInfo mvcinfo = new MVCInfo();
			MyView.Initialize(mvcinfo);

            _importControl = MyView.UIElement as ImportControl;
            if (_importControl != null)
            {
                // The handlers are attached only when the view's element is an ImportControl.
                this.MainGrid.Children.Add((UIElement)MyView.UIElement);
                _importControl.ImportControlDragMove += new EventHandler(OnImportControlDragMove);
                _importControl.InternalSizeChanged += OnImportControlInternalSizeChanged;
            }

            InitImportMode(importMode);              

            if (_importControl != null)
            {
                // Adjust the window size
                _importControl.Measure(MinSpecResolution);
                // Measuring and arranging against the 1280x1024 minimum resolution gives the
                // preview holder real ActualWidth/ActualHeight and the control a DesiredSize
                // before the window is shown, so AdjustWindowSize can use them.
                _importControl.Arrange(new Rect(MinSpecResolution));
                Size previewContentHolderSize = new Size(_importControl.previewContentHolder.ActualWidth, _importControl.previewContentHolder.ActualHeight);
                AdjustWindowSize(MinSpecResolution, previewContentHolderSize, _importControl.DesiredSize);

                // Attached after the initial sizing so that later size changes before loading
                // re-centre the window.
                this.SizeChanged += new System.Windows.SizeChangedEventHandler(OnSizeChanged);
            }

            // turn on autoplay
            PublicInterface.Get<IImportModel>().DeviceManager.AutoplayController.CancelAutoplayByDefault = true;
            // Unloading the window sets these two flags back to false, in reverse order.
            PublicInterface.Get<IImportModel>().DeviceManager.AutoplayController.IsEnabled = true;
       }

        void OnImportControlInternalSizeChanged(object sender, EventArgs e)
        {
            SizeChangedInternalEventArgs sizeChangedArgs = e as SizeChangedInternalEventArgs;

            if(sizeChangedArgs == null)
                return;
           
            // Both limits move by the same amount, so a control growing by 50 raises MinHeight and
            // Height by 50 each and the window cannot be shrunk below the new content.
            this.MinHeight += sizeChangedArgs.HeightDiff;
            this.Height += sizeChangedArgs.HeightDiff;
        }

        private void InitImportMode(Braveren.NGStudio.Api.Import.ImportMode importMode)
        {
            ((ImportView)this.MyView).SetCurrentImport(importMode);
        }

		//called when the import model closes
		void OnImportControlClose(object sender, EventArgs e)
		{
			// Skips the call once OnClosing has completed a close.
			if (!_isClosed)
			{
				Close();
			}
		}

		void OnImportControlDragMove(object sender, EventArgs e)
		{
            this.DragMove();
		}


        private void OnClosing(object sender, CancelEventArgs e)
        {
            IImportModel importModel = PublicInterface.Get<IImportModel>();
            importModel.ImportClose -= OnImportControlClose;
			// Set before asking the model, then overwritten by the model's answer on the next
			// statement.
			_isClosed = true;

			// A newly created delegate for the same method and target compares equal, so this
			// removes the one added in the constructor.
			_importControl.ImportControlDragMove -= new EventHandler(OnImportControlDragMove);
            _importControl.InternalSizeChanged -= OnImportControlInternalSizeChanged;

			// Assignment, not comparison: the model's reply decides both whether state is saved
			// and the view shut down, and whether the close is cancelled below.
			if (_isClosed = importModel.Close())
            {
                // save window properties
                SaveWindowProperties();

                // shutdown the MVs
                MyView.Shutdown();
            }

            // A model that refuses to close keeps the window open; the handlers removed above are
            // attached again in that case.
            if (!_isClosed)
            {
                importModel.ImportClose += OnImportControlClose;
                _importControl.ImportControlDragMove += new EventHandler(OnImportControlDragMove);
                _importControl.InternalSizeChanged += OnImportControlInternalSizeChanged;
            }
            // Cancelling keeps the window open whenever the model returned false.
            e.Cancel = !_isClosed;
        }

        private void SaveWindowProperties()
        {
            Rect rect = new Rect();
            rect.X = this.Left;
            rect.Y = this.Top;
            rect.Width = this.ActualWidth;
            rect.Height = this.ActualHeight;
            
            if (_importControl != null && _importControl.BottomControlPresenter != null)
            {
                // The bottom presenter's height is left out of the stored rectangle;
                // AdjustWindowSize adds its current DesiredSize height back on restore.
                rect.Height -= _importControl.BottomControlPresenter.DesiredSize.Height;
            }
            
            ImportControlPanelAdapter.Instance.ImportWindowLastRect = rect;
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateMaxSize();
            _winAero = new Win7AeroSnap(this);
        }

        // 720 SD resolution
        static readonly Size FullSDSize = new Size(720, 576);
        // Min screen resolution to support import design
        static readonly Size MinSpecResolution = new Size(1280, 1024);

        // Adjust main window size according to the resolution of the screen
        // where the mouse is pointing to.
        public void AdjustWindowSize(Size importControlSize, Size previewPresenterSize, Size importControlDesiredSize)
        {
            // check last saved window position and size
            Rect windowRect = ImportControlPanelAdapter.Instance.ImportWindowLastRect;
            // An all-zero rectangle means nothing has been saved yet, so the code falls through to
            // computing a width and centring.
            if (!windowRect.Equals(new Rect(0, 0, 0, 0)))
            {
                // set the coordinates
                this.Left = windowRect.X;
                this.Top = windowRect.Y;

                // set width and height
                this.Width = windowRect.Width;
                this.Height = windowRect.Height;

                // restore the bottom control height
                if (_importControl != null && _importControl.BottomControlPresenter != null)
                {
                    this.Height += _importControl.BottomControlPresenter.DesiredSize.Height;
                }

                _windowPositionRestored = true;
                return;
            }

            Screen currentScreen;
            if (!_JohanssonUIMode)
            {
                // Find screen of process
                if (_hwndStudio == new IntPtr(0))
                {
                    // If several processes share that name, the last one's main window handle is
                    // kept.
                    foreach (Process process in Process.GetProcessesByName("Studio"))
                        _hwndStudio = process.MainWindowHandle;
                }

                // A zero handle, for example when no such process exists, falls back to the
                // application's main window.
                if (_hwndStudio == new IntPtr(0))
                    currentScreen = Screen.FromVisual(Application.Current.MainWindow);
                else
                    currentScreen = Screen.FromHandle(_hwndStudio);
            }
            else
            {
                // For the Import UI, no "process" so use MainWindow directly
                currentScreen = Screen.FromVisual(Application.Current.MainWindow);
            }

            // Last fallback: the screen containing pixel (0,0).
            if (currentScreen == null)
                currentScreen = Screen.FromPixelPoint(new System.Windows.Point(0, 0));


            // adjust width to fit narrower resolutions, such as 1280x1024
            // Max width if 80% of the screen width
            double windowMaxWidth = currentScreen.WorkingArea.Width * 0.8;

            // "import control size" = "preview control size" + "full SD size resolution",
            // so for 720x576, import control width will always result the expected size.
            // for higher resolutions, will take the proportion of the control
            double importControlWidth = importControlSize.Width - previewPresenterSize.Width + FullSDSize.Width;

            // should be the minimum width
            this.Width = Math.Min(importControlWidth, windowMaxWidth);

            // Centring uses the control's desired size from the 1280x1024 measure, not the width
            // just assigned.
            CenterWindow(currentScreen, importControlDesiredSize);
        }

        private void OnSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // After loading, size changes leave the position alone.
            if(!this.IsLoaded)
            {
                if(_windowPositionRestored)
                    return;

                Screen currentScreen = Screen.FromVisual(this);
                // Re-centres using the window's current actual size on the screen it is on now.
                CenterWindow(currentScreen, new Size(this.ActualWidth, this.ActualHeight));
            }
        }

        private void CenterWindow(Screen currentScreen, Size importControlDesiredSize)
        {
            // Center main window on process screen
            this.Left = (currentScreen.WorkingArea.Width - importControlDesiredSize.Width) / 2 + currentScreen.WorkingArea.X;
            // Example: a working area of 1920x1040 at (0,0) and a size of 1040x800 give Left = 440
            // and Top = 120; the working area's X and Y offsets place it correctly on a secondary
            // monitor.
            this.Top = (currentScreen.WorkingArea.Height - importControlDesiredSize.Height) / 2 + currentScreen.WorkingArea.Y;
        }

        /// <summary>
        /// Limits the window to the working area of the chosen screen; runs on load and on every
        /// move.
        /// </summary>
        void UpdateMaxSize() // set MaxWidth and MaxHeight Properties
        {
            Screen currentScreen;
            if (!_JohanssonUIMode)
            {
                // Find screen of studio process
                if (_hwndStudio == new IntPtr(0))
                {
                    foreach (Process process in Process.GetProcessesByName("Studio"))
                        _hwndStudio = process.MainWindowHandle;
                }

                if (_hwndStudio == new IntPtr(0))
                    currentScreen = Screen.FromVisual(Application.Current.MainWindow);
                else
                    currentScreen = Screen.FromHandle(_hwndStudio);
            }
            else
            {
                // Unlike AdjustWindowSize, this mode prefers the screen the window itself is on.
                currentScreen = Screen.FromVisual(this) ?? Screen.FromVisual(Application.Current.MainWindow);
            }

            if (currentScreen == null)
                currentScreen = Screen.FromPixelPoint(new System.Windows.Point(0, 0));

            this.MaxWidth = currentScreen.WorkingArea.Width;
            this.MaxHeight = currentScreen.WorkingArea.Height;
        }

		private void Window_LocationChanged(object sender, EventArgs e)
		{
			// Moving to another monitor re-applies the maximum size for the screen it is now on.
			UpdateMaxSize();
		}

        void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            PublicInterface.Get<IImportModel>().DeviceManager.AutoplayController.IsEnabled = false;
            PublicInterface.Get<IImportModel>().DeviceManager.AutoplayController.CancelAutoplayByDefault = false;

			// Clearing these references drops the control and the snap helper after unloading.
			_importControl = null;

			_winAero = null;
            UEIPAdapter.Trace("Import", "Close");
        }
        #endregion

        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clicking an empty part of the window removes keyboard focus from any focused input
            // control.
            System.Windows.Input.Keyboard.ClearFocus();
        }
    }
}
