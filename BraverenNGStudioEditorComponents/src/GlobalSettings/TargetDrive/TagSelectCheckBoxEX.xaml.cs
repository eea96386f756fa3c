using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.MediaBrowser;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive
{
	/// <summary>
	/// This class represents a checkbox embedded in a tag node
	/// </summary>
	public partial class TagSelectCheckBoxEx : Control
	{
        /// <summary>
        /// Set in OnApplyTemplate; stays null when the template has no PART_textEdit of this type,
        /// and then no key or rename handlers are attached.
        /// </summary>
        private EditTextControl textEdit;

        public static readonly DependencyProperty RootNodeIconProperty =
			DependencyProperty.Register("RootNodeIcon", typeof(Geometry), typeof(TagSelectCheckBoxEx), new UIPropertyMetadata(null));
		public Geometry RootNodeIcon
		{
			get { return (Geometry)GetValue(RootNodeIconProperty); }
			set { SetValue(RootNodeIconProperty, value); }
		}


        public TagSelectCheckBoxEx()
		{
			InitializeComponent();

		}

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The handler is attached only when the DataContext is already a Tag at load time; a
            // DataContext set later is not subscribed.
            Tag tag = this.DataContext as Tag;
            if (null == tag)
            {                
                return;
            }

            // Attached on every Loaded event and never detached, so a control that is loaded again
            // subscribes again to the same tag.
            tag.PropertyChanged += new PropertyChangedEventHandler(OnTagPropertyChanged);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            textEdit = this.Template.FindName("PART_textEdit", this) as EditTextControl;
            if (null != textEdit)
            {
                textEdit.KeyDown += new KeyEventHandler(OnTextBoxKeyDown);
                textEdit.EditTextChanged += new EditTextChangedEventHandler(textEdit_EditTextChanged);
            }
        }
        
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
            SetTreeViewItemSelection(true);
		}

        // Only want one tag selected at any time
        private void SetTreeViewItemSelection(bool selected)
        {
            // Selection is driven through the enclosing TreeViewItem, so the TreeView's own
            // selection keeps a single tag selected at a time.
            TreeViewItem modelItem = VisualTree.FindAssignableParent<TreeViewItem>(this);
            if (null != modelItem)
            {
                // Select the TreeViewItem corresponding to the current Tag
                Tag tag = this.DataContext as Tag;
                modelItem.IsSelected = selected;
            }

        }
		/// <summary>
		/// Changes the text box focus when the tag has been updated as a result of dragged clips
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnTagPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Tag tag = this.DataContext as Tag;

			if (null == tag)
			{                
				return;
			}

			// Focus is taken only when the tag becomes the current item; losing that state leaves
			// focus where it is.
			if (e.PropertyName == "IsCurrentItem")
			{
				if (tag.IsCurrentItem) // Only do this if it's selected
					this.Focus();

			}
			else if (e.PropertyName == "IsFilterSelected")
			{
				// Mirrors the filter state onto the row, so clearing IsFilterSelected also
				// deselects the TreeViewItem.
				SetTreeViewItemSelection(tag.IsFilterSelected);
			}
		}


		/// <summary>
		/// Disables enter and tab handling on the text box
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
		{
			// Only Tab is swallowed; Enter and other keys still reach the edit control.
			if (e.Key == Key.Tab)
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Referves only truly valid characters to be typed in the text box.
		/// A String with valid characters is sent to the tagging engine to rename the tag.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void textEdit_EditTextChanged(object sender, EditTextChangedEventArgs e)
		{
			// The datacontext for the control is the tag itself
			Tag tag = this.DataContext as Tag;

			if (null == tag)
			{
				return;
			}

            string newText = e.NewText; ;
			// Passed by ref, so the rename below uses the text as ValidateTagName leaves it; an
			// invalid name leaves the tag untouched and still in edit mode.
			if (MediaBrowser.Tag.ValidateTagName(ref newText) == TagValidationResult.Valid)
			{
				// The first attempt refuses to rename a busy tag; only then is the user asked,
				// with the new name, the tag's count and its current label in the message.
				if (!tag.RenameShortLabel(newText, TagRenameOptions.FailIfTagIsBusy))
				{
					if (BraverenMessageBox.Show(Window.GetWindow(this),
						string.Format(StringTranslator.GetString("projectBinEditorRenameProjectBinDialogString"), newText, tag.Count, tag.Label),
						StringTranslator.GetString("projectBinEditorRenameProjectBinDialogCaptionString"),
						MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK)
					{
						// The result of the forced rename is not checked, and Cancel leaves the
						// old name in place.
						tag.RenameShortLabel(newText, TagRenameOptions.UpdateToolSilently);
					}
				}

				// Editing ends after any valid name, whether or not the rename happened.
				tag.IsEditing = false;
			}
		}
	}
}
