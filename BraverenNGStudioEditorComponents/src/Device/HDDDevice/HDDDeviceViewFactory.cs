/*
 * Creates HDDDeviceView instances and logs how long construction took in milliseconds. GetRanking
 * offers this view as a better match for HDDDeviceModel and its subclasses, and as no match for
 * any other model.
 */
namespace Braveren.NGStudio.EditorComponents.Import.Device.HDDDevice
{
    using System;

    using Braveren.AppFramework.WPF;

    public class HDDDeviceViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            DateTime timetime = DateTime.Now;
            var view = new HDDDeviceView();
            TimeSpan duration = DateTime.Now - timetime;
            CyriRel.DebugLog.Trace(CyriRel.DebugLog.TraceUser, CyriRel.DebugLog.VerboseLevel, String.Format("[Call Time(MS)] HDDDeviceViewFactory.Create {0}\n", duration.TotalMilliseconds));           
            return view;
        }

        /// <summary>
        /// IsAssignableFrom also accepts subclasses of HDDDeviceModel.
        /// </summary>
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if (!typeof(HDDDeviceModel).IsAssignableFrom(model.GetType()))
                return MvRanking.NoMatch;

            return MvRanking.Better;
        }
    }
}
