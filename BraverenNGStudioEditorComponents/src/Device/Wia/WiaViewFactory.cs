/*
 * Picks WiaView for WIA models and defines the event arguments that carry a device state string to
 * the view.
 */
using System;
using Braveren.AppFramework.WPF;
using System.Windows;
using System.Windows.Controls;
using Braveren.NGStudio.EditorComponents.Import.Browser.Controls;

namespace Braveren.NGStudio.EditorComponents.Import.Device.Wia
{
    public class WiaViewFactory : IViewFactory
    {
        /// <summary>
        /// Ignores both arguments; the model reaches the view later through its Model setter.
        /// </summary>
        public IView Create(IModel model, MvViewHint hint)
        {
            return new WiaView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // Subclasses of WiaModel match as well, since IsAssignableFrom accepts derived types.
            if (!typeof(WiaModel).IsAssignableFrom(model.GetType()))
                return MvRanking.NoMatch;

            return MvRanking.VeryGood;
        }
    }

    public class DeviceStateEventArgs : EventArgs
    {
        public string DeviceState
        {
            get;
            private set;
        }

        public DeviceStateEventArgs(string deviceState)
        {
            DeviceState = deviceState;
        }
    }


}
