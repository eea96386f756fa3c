/*
 * Fans one autoplay-controller interface out over several controllers. Commands and setters go to
 * every child, in the order passed in. Boolean getters read true when any child reports true. The
 * children's two events are re-raised from this object with the child kept as sender. Dispose
 * disposes every child, so the composite owns the controllers it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.CancelAutoplay
{
    class CompositeAutoplayController : IAutoplayController
    {
        private List<IAutoplayController> _autoplayControllers;

        public CompositeAutoplayController(params IAutoplayController[] autoplayControllers)
        {
            _autoplayControllers = new List<IAutoplayController>();

            // Each child is subscribed before it is added to the list. The handlers stay attached
            // for the composite's lifetime; Dispose only disposes the children.
            foreach (var autoplayController in autoplayControllers)
            {
                autoplayController.AutoplayDialogShowing += controller_AutoplayDialogShowing;
                autoplayController.IsRegisteredInROTChanged += controller_IsRegisteredInROTChanged;

                _autoplayControllers.Add(autoplayController);
            }
        }

        public void RegisterAutoplayMonitor()
        {
            foreach (var autoplayController in _autoplayControllers)
            {
                autoplayController.RegisterAutoplayMonitor();
            }
        }

        public void UnregisterAutoplayMonitor()
        {
            foreach (var autoplayController in _autoplayControllers)
            {
                autoplayController.UnregisterAutoplayMonitor();
            }
        }

        public bool IsRegisteredInROT
        {
            // With no children this reads false; with one registered child among several it reads
            // true.
            get { return _autoplayControllers.Any(c => c.IsRegisteredInROT); }
        }

        public bool CancelAutoplayByDefault
        {
            get { return _autoplayControllers.Any(c => c.CancelAutoplayByDefault); }
            // Writes the same value to every child. The getter then reads true as soon as any
            // single child holds true.
            set { _autoplayControllers.ForEach(c => c.CancelAutoplayByDefault = value); }
        }

        public bool IsEnabled
        {
            get { return _autoplayControllers.Any(c => c.IsEnabled); }
            set { _autoplayControllers.ForEach(c => c.IsEnabled = value); }
        }

        void controller_AutoplayDialogShowing(object sender, AutoplayEventArgs e)
        {
            // The child is passed on as sender, so handlers can see which controller raised the
            // event.
            if (AutoplayDialogShowing != null)
                AutoplayDialogShowing(sender, e);
        }

        void controller_IsRegisteredInROTChanged(object sender, EventArgs e)
        {
            if (IsRegisteredInROTChanged != null)
                IsRegisteredInROTChanged(sender, e);
        }

        public event EventHandler<AutoplayEventArgs> AutoplayDialogShowing;
        public event EventHandler IsRegisteredInROTChanged;

        public void Dispose()
        {
            _autoplayControllers.ForEach(c => c.Dispose());
        }
    }
}
