/*
 * Supplies a new TargetDriveView for any model assignable to TargetDriveModel, ranking Highest for
 * those and NoMatch otherwise; Create does not look at the model itself.
 */
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive
{ public class TargetDriveViewFactory : IViewFactory
  {
    public IView Create(IModel model, MvViewHint hint)
    {
      return new TargetDriveView();
    }

    public MvRanking GetRanking(IModel model, MvViewHint hint)
    {
      if(typeof(TargetDriveModel).IsAssignableFrom(model.GetType()) == false)
        return MvRanking.NoMatch;

      return MvRanking.Highest;
    }
  }
}
