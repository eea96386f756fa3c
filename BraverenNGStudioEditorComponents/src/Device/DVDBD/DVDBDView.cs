/*
 * Adapts DVDBDControl to the DeviceView framework. The Model setter keeps a typed copy, which
 * Initialize needs before it subscribes to three model events, registers the control's volume
 * control with the import model's volume manager and hands the model to the control as its
 * DataContext. Shutdown undoes these steps in reverse and then lets the control drop its
 * references. Activation events select the current device and turn the model's read result into a
 * browser message or purchase state, while reading events show or clear a reading notice.
 */
using System;
using System.Text;
using Braveren.AppFramework.WPF;
using System.Windows;
using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.Import.VolumeManagement;
using Braveren.NGStudio.JohanssonTools;
using Braveren.LocalizationTools;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement;

namespace Braveren.NGStudio.EditorComponents.Import.Device.DVDBD
{
    public class DVDBDView : DeviceView
    {
        public const String ViewId = "DVDBDView";

        private DVDBDControl _userControl;
        private DVDBDModel _model;

        public String Description
        {
            get { return "DVDBD View"; }
        }

        public DVDBDView()
        {
            _userControl = new DVDBDControl();
        }

        #region IEditorComponentView overrides

        public override string ViewName
        {
            get { return ViewId; }
        }

        /// <summary>
        /// Only the setter is overridden; _model is null when the value is not a DVDBDModel, and
        /// Initialize then fails on its first event subscription.
        /// </summary>
        public override IModel Model
        {
            set
            {
                base.Model = value;
                _model = Model as DVDBDModel;
            }
        }

        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }

        /// <summary>
        /// The DataContext is set last, after the handlers are attached, so the control's child
        /// bindings are made with a fully wired model.
        /// </summary>
        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);

            PublicInterface.Get<IImportModel>().VolumeManager.RegisterVolumeControl(_userControl._volumeControl as IVolumeControl);

            _model.ActivateEvent += OnModelActivateEvent;
            _model.Deactivated += OnModelDiactivateEvent;
            _model.DVDBDReadingEvent += OnModelReadingEvent;

            _userControl.DataContext = Model;
        }

        /// <summary>
        /// The control is told to release its parts before the view drops its own reference and the
        /// base view shuts down.
        /// </summary>
        public override void Shutdown()
        {
            PublicInterface.Get<IImportModel>().VolumeManager.UnregisterVolumeControl(_userControl._volumeControl as IVolumeControl);

            _model.ActivateEvent -= OnModelActivateEvent;
            _model.Deactivated -= OnModelDiactivateEvent;
            _model.DVDBDReadingEvent -= OnModelReadingEvent;

            _userControl.PrepareShutdown();
            _userControl = null;

            base.Shutdown();
        }

        #endregion

        private void OnModelDiactivateEvent(object sender, EventArgs e)
        {
            _userControl.Diactivate();
        }

        /// <summary>
        /// Activations whose arguments are not DVDBDReadingEventArgs are ignored; the tree view is
        /// forced visible when the model reports zero actual devices.
        /// </summary>
        private void OnModelActivateEvent(object sender, EventArgs e)
        {
            DVDBDReadingEventArgs eventArgs = e as DVDBDReadingEventArgs;
            if (eventArgs == null)
            {
                return;
            }

            _userControl.Activate();
            _userControl.SelectCurrentDevice();
            if (_model.ActualDevicesCount == 0)
            {
                _userControl.SetTreeViewState(true);
            }

            if (eventArgs.ReadResult == DVDBDReadResult.Protected)
            {
                _userControl.ShowBrowserMessage(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Device.DVDBD.DVDBDReadResult.Protected"));
            }
            else if (eventArgs.ReadResult == DVDBDReadResult.Error)
            {
                // This is the reverse of the test in GetFileSystemReadResultMessage: the DVDBD key
                // is used only when registered and not Std or Plus.
                if (!BraverenStudio.IsPinnacleTypeStdOrPlus() && BraverenStudio.GetIPPRegistration())
                {
                    _userControl.ShowBrowserMessage(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Device.DVDBD.DVDBDReadResult.Error"));
                }
                else
                {
                    _userControl.ShowBrowserMessage(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Device.DVD.DVDBDReadResult.Error"));
                }
            }
            else if (eventArgs.ReadResult == DVDBDReadResult.CanNotBeOpened)
            {
                _userControl.ShowBrowserMessage(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Device.DVDBD.DVDBDReadResult.CanNotBeOpened"));
            }
            else if (eventArgs.ReadResult == DVDBDReadResult.FileSystem)
            {
                _userControl.ShowBrowserMessage(_userControl.GetFileSystemReadResultMessage());
            }
            else if (eventArgs.ReadResult == DVDBDReadResult.Purchase)
            {
                _userControl.SetBrowserPurchaseState(true);
            }
        }

        /// <summary>
        /// Only Reading and EndReading change the display; other results are handled on activation.
        /// </summary>
        private void OnModelReadingEvent(object sender, EventArgs e)
        {
            DVDBDReadingEventArgs eventArgs = e as DVDBDReadingEventArgs;
            if (eventArgs == null)
            {
                return;
            }

            if (eventArgs.ReadResult == DVDBDReadResult.Reading)
            {
                _userControl.ShowBrowserMessage(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Device.DVDBD.DVDBDReadResult.Reading"));
            }
            else if (eventArgs.ReadResult == DVDBDReadResult.EndReading)
            {
                _userControl.UpdateBrowserText(String.Empty);
            }
        }
    }

    /// <summary>
    /// Used as the arguments for both ActivateEvent and DVDBDReadingEvent; the view's handlers
    /// ignore events whose arguments are of any other type.
    /// </summary>
    class DVDBDReadingEventArgs : EventArgs
    {
        public DVDBDReadResult ReadResult;
        public DVDBDReadingEventArgs(DVDBDReadResult readResult)
        {
            ReadResult = readResult;
        }
    }
}
