/*
 * Fills a combo box with asset-type filter entries when the control loads, and writes the chosen
 * entry back to the data context's VisibleAsset. OnLoaded clears the list and adds the entries
 * All, Picture, Audio, Video and Project in that order, each with its extension list as a tooltip.
 * It then selects the entry for the model's current VisibleAsset. The selection handler casts the
 * selected index straight to ImportItemAssetType, so the add order must line up with the enum's
 * numeric values.
 */
using System.Windows;
using System.Windows.Controls;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.NGStudio.EditorComponents.Import.Browser;

namespace Braveren.NGStudio.EditorComponents.Import.Browser.Controls
{
    /// <summary>
    /// Interaction logic for MediaFilterControl.xaml
    /// </summary>
    public partial class MediaFilterControl
    {
        #region Private properties

        /// <summary>
        /// The `as` cast yields null when DataContext is missing or is not an ImportSourceModel.
        /// </summary>
        private ImportSourceModel SourceModel
        {
            get { return DataContext as ImportSourceModel; }
        }

        #endregion

        #region Constructor

        public MediaFilterControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Private methodes

        /// <summary>
        /// The content is the enum value itself, and the tooltip is a wrapping TextBlock capped at
        /// 400 pixels so a long extension list breaks onto several lines.
        /// </summary>
        private void AddItem(object text, string toolTip)
        {
            var tooltipTxt = new TextBlock();
            tooltipTxt.TextWrapping = TextWrapping.Wrap;
            tooltipTxt.MaxWidth = 400;
            tooltipTxt.Text = toolTip;
            var cbItem = new ComboBoxItem { Content = text, ToolTip = tooltipTxt };

            this.filterCombobox.Items.Add(cbItem);
        }

        #endregion

        #region Events

        private void filterCombobox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The index check skips the -1 that WPF reports when nothing is selected, for example
            // right after the items are cleared.
            if (SourceModel != null && filterCombobox.SelectedIndex >= 0)
            {
                SourceModel.VisibleAsset = (ImportItemAssetType)filterCombobox.SelectedIndex;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            filterCombobox.Items.Clear();

            AddItem(ImportItemAssetType.All, FileExtHelper.Instance.AssetExtensionsString);
            AddItem(ImportItemAssetType.Picture, FileExtHelper.Instance.PictureExtensionsString);
            AddItem(ImportItemAssetType.Audio, FileExtHelper.Instance.AudioExtensionsString);
            AddItem(ImportItemAssetType.Video, FileExtHelper.Instance.VideoExtensionsString);
            AddItem(ImportItemAssetType.Project, FileExtHelper.Instance.ProjectExtensionsString);

            // Setting the index fires the selection handler, which writes the same value back to
            // the model.
            filterCombobox.SelectedIndex = (int)SourceModel.VisibleAsset;
        }

       #endregion

    }
}
