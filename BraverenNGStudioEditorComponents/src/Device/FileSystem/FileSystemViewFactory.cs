using System;
using Braveren.AppFramework.WPF;
using CyriRel;

namespace Braveren.NGStudio.EditorComponents.Import.Device.FileSystem
{
    /// <summary>
    /// Creates the file-system browser view and ranks it as best only for FileSystemModel instances
    /// and types derived from it.
    /// </summary>
    public class FileSystemViewFactory : IViewFactory
    {
        #region IViewFactory Members

        /// <summary>
        /// Create the IView instance.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="hint">The hint.</param>
        /// <returns>
        /// An <see cref="IView"/>.
        /// </returns>
        public IView Create(IModel model, MvViewHint hint)
        {
            // The construction time of the view is measured and written to the debug trace in
            // milliseconds.
            System.DateTime start = System.DateTime.Now;
            FileSystemView v = new FileSystemView();
            System.TimeSpan tempTime = System.DateTime.Now - start;
            DebugLog.Trace(DebugLog.TraceUser, CyriRel.DebugLog.VerboseLevel, string.Format("[Call Time(MS)] {0}\n", "FileSystemViewFactory.Create " + tempTime.TotalMilliseconds));
            return v;
        }

        /// <summary>
        /// Gets the ranking.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <param name="hint">The hint.</param>
        /// <returns>
        /// An <see cref="MvRanking"/>.
        /// </returns>
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // IsAssignableFrom also accepts subclasses of FileSystemModel. Any other model gets
            // NoMatch so a different factory can be chosen.
            if (!typeof(FileSystemModel).IsAssignableFrom(model.GetType()))
            {
                return MvRanking.NoMatch;
            }

            return MvRanking.BestMatch;
        }

        #endregion
    }
}
