/*
 * Model with a fixed description and no state; DVSourceViewFactory ranks it best match to build a
 * DVSourceView.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.Source.DVSource
{
    public class DVSourceModel : Braveren.AppFramework.WPF.Model, IPublicInterface, IDVSourceModel
    {
        public string Description
        {
            get { return "DV Source Model"; }
        }
    }
}
