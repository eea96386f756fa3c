/*
 * Snapshot view built on the grab-frame base view. It owns a SnapshotPreviewControl, reports it as
 * the preview control, and after Initialize listens to the model's LiveModeChanged event. Going
 * live shows the video control and collapses the transport buttons; it shows the captured image
 * only when the frame list has items. Leaving live shows the image and collapses the video.
 */
using System;
using System.Windows.Controls;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using Braveren.NGStudio.EditorComponents.Import.Framework;

namespace Braveren.NGStudio.EditorComponents.Import.Device.GrabFrame.Snapshot
{
    class SnapshotView : GrabFrameBaseView
    {

        #region constants
        /// <summary>
        /// Static, so the id is available without an instance. ViewName returns the same string.
        /// </summary>
        public static string ViewId
        {
            get { return "SnapshotView"; }
        }

        #endregion

        public override string ViewName
        {
            get { return SnapshotView.ViewId; }
        }
    
        protected override GrabFramePreviewBaseControl PreviewControl { get { return m_PreviewControl; } }

        #region private ctor
        SnapshotPreviewControl m_PreviewControl;
        #endregion

        #region public ctor
        public SnapshotView()
        {
            // Created in the constructor, so PreviewControl is available from construction onward.
            m_PreviewControl = new SnapshotPreviewControl();
        }       
        #endregion

        #region SnapshotView
        public override void Initialize(Braveren.AppFramework.WPF.MVCInfo info)
        {
            // Live-mode changes are hooked only after base initialization. The next line casts
            // DataModel to SnapshotModel.
            base.Initialize(info);
            (DataModel as SnapshotModel).LiveModeChanged += OnLiveModeChanged;
        }

        protected void SetSnapshotLoop(bool value)
        {
            //do nothing
        }

        private void OnLiveModeChanged(object sender, EventArgs e)
        {
            if ((DataModel as SnapshotModel).LiveMode)
            {
                TurnOnLive();
            }
            else
            {
                //stop live
                StopLive();
            }
        }

        private void TurnOnLive()
        {
            m_PreviewControl.VideoControl.Visibility = System.Windows.Visibility.Visible;
            m_PreviewControl._transportControl.Visibility = System.Windows.Visibility.Collapsed;
            // With no captured frames there is no image to overlay, so the image control collapses
            // and only live video shows.
            if (_framesControl._framesListBox.Items.Count > 0)
            {
                m_PreviewControl.ImageControl.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                m_PreviewControl.ImageControl.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void StopLive()
        {
            // The image layer is shown unconditionally here, even with an empty frame list, unlike
            // in TurnOnLive.
            m_PreviewControl.ImageControl.Visibility = System.Windows.Visibility.Visible;
            m_PreviewControl.VideoControl.Visibility = System.Windows.Visibility.Collapsed;
        }
        #endregion
    }
}
