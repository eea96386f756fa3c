namespace Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell
{
    /// <summary>
    /// wrapper for CheckFolderRecurseLogic() parameters
    /// </summary>
    public class CheckFolderParam
    {
        /// <summary>
        /// folder or drive node that had its check updated
        /// </summary>
        public FolderItem Item { get; private set; }
        /// <summary>
        /// new check value for node
        /// </summary>
        public bool? NewValue { get; private set; }

        /// <summary>
        /// parameters for CheckFolderRecurseLogic()
        /// </summary>
        /// <param name="item">folder item to recurse</param>
        /// <param name="newValue">new check value</param>
        public CheckFolderParam(FolderItem item, bool? newValue)
        {
            // Both values are stored as given; a null NewValue stays null, so the three-state
            // value passes through unchanged.
            NewValue = newValue;
            Item = item;
        }

    }
}
