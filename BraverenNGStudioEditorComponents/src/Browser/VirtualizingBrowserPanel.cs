/*
 * Tile panel that reacts to its own visibility: becoming visible calls ScheduleRefreshVisual, and
 * becoming hidden calls PurgeContainers(true), both members of the VirtualizingTilePanel base.
 */
using System.Windows;
using System.Windows.Controls;

using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Import.Browser
{
    class VirtualizingBrowserPanel : VirtualizingTilePanel
    {
        #region Protected Methods

        protected override void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                ScheduleRefreshVisual();
            }
            else
            {
                PurgeContainers(true);
            }
        }
        #endregion
    }
}
