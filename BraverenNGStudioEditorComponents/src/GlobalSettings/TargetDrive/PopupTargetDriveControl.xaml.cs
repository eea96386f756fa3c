/*
 * Code-behind for the popup that edits the target folder. Its dependency properties are set by the
 * hosting combobox. The Subfolder property receives the normalized text of the new-folder text box
 * whenever that text changes. Focus loss normalizes the box's own text as well. Changing the
 * subfolder combo shows the text box only for the Custom type. Handlers are attached in OnLoaded
 * after the box is seeded from Subfolder.
 */
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api.Import.ImportManagement;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive
{
    /// <summary>
    /// Implements the popup content for the popup combobox
    /// </summary>
    public partial class PopupTargetDriveControl
    {
        #region Dependency properties

        /// <summary>
        /// Caption and ActionCaption are marked as modifiable localizable text so localization
        /// tooling can translate them. Both default to an empty string.
        /// </summary>
        public static DependencyProperty CaptionProperty =
            DependencyProperty.Register("Caption", typeof(string), typeof(PopupTargetDriveControl), new FrameworkPropertyMetadata(string.Empty));


        [Localizability(LocalizationCategory.Text, Modifiability = Modifiability.Modifiable, Readability = Readability.Readable)]
        public string Caption
        {
            get
            {
                return (string)GetValue(CaptionProperty);
            }
            set
            {
                SetValue(CaptionProperty, value);
            }
        }


        public static DependencyProperty ActionCaptionProperty =
            DependencyProperty.Register("ActionCaption", typeof(string), typeof(PopupTargetDriveControl), new FrameworkPropertyMetadata(string.Empty));

        [Localizability(LocalizationCategory.Text, Modifiability = Modifiability.Modifiable, Readability = Readability.Readable)]
        public string ActionCaption
        {
            get
            {
                return (string)GetValue(ActionCaptionProperty);
            }
            set
            {
                SetValue(ActionCaptionProperty, value);
            }
        }


        public static DependencyProperty FolderNameProperty = DependencyProperty.Register("FolderName", typeof(string), typeof(PopupTargetDriveControl), new FrameworkPropertyMetadata(string.Empty));
        public string FolderName
        {
            get
            {
                return (string)GetValue(FolderNameProperty);
            }
            set
            {
                SetValue(FolderNameProperty, value);
            }
        }

        /// <summary>
        /// Holds the normalized form of the typed name, not the raw text. This is the value the
        /// folder converter combines with the root.
        /// </summary>
        public static DependencyProperty SubfolderProperty =
                DependencyProperty.Register("Subfolder", typeof(string), typeof(PopupTargetDriveControl), new FrameworkPropertyMetadata(string.Empty));
        public string Subfolder
        {
            get 
            {
                return (string)GetValue(SubfolderProperty);
            }
            set
            {
                SetValue(SubfolderProperty, value);
            }
        }

        /// <summary>
        /// Defaults to Root, so with nothing bound the destination is the root folder itself.
        /// </summary>
        public static DependencyProperty SubfolderTypeProperty =
            DependencyProperty.Register("SubfolderType", typeof(SubfolderType), typeof(PopupTargetDriveControl), new FrameworkPropertyMetadata(SubfolderType.Root));
        public SubfolderType SubfolderType
        {
            get
            {
                return (SubfolderType)GetValue(SubfolderTypeProperty);
            }
            set
            {
                SetValue(SubfolderTypeProperty, value);
            }
        }


        #endregion

        public PopupTargetDriveControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Update the subfolder name
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            // Runs on every keystroke, so Subfolder is kept current even if the user picks a
            // drop-down item without leaving the box.
            string newFolderPath = FileNameUtils.Normalize(NewFolderTextBox.Text);
            Subfolder = newFolderPath;
        }

        /// <summary>
        /// Handles the visibility of the new folder textbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSubfolderComboSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes can arrive while InitializeComponent is still building the tree,
            // before the text box field has been assigned.
            if (null != NewFolderTextBox)
            {
                if (SubfolderCombo.SelectedItem is SubfolderType)
                {
                    SubfolderType selectedSubfolderType = (SubfolderType)SubfolderCombo.SelectedItem;
                    // Hidden rather than Collapsed keeps the box's layout space, so the popup does
                    // not resize when switching types.
                    NewFolderTextBox.Visibility = (selectedSubfolderType == SubfolderType.Custom) ? Visibility.Visible : Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Replace the accentuated characters to avoid corrupt paths saving to setting-file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnNewFolderTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            string normalized = FileNameUtils.Normalize(NewFolderTextBox.Text);
            // Writing the normalized text back raises TextChanged when it differs, which pushes
            // the same value into Subfolder again.
            NewFolderTextBox.Text = normalized;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The box is seeded before TextChanged is subscribed, so this initial assignment does
            // not write back into Subfolder.
            NewFolderTextBox.Text = this.Subfolder;
            NewFolderTextBox.TextChanged += OnTextBoxTextChanged;

            // Sometimes the user doesn't explicitly exit the edit box before choosing an item from the drop-down so the 
            // resulting path doesn't have the correct folder.  Add a LostFocus handler as well as a TextChanged handler,
            NewFolderTextBox.LostFocus += new RoutedEventHandler(OnNewFolderTextBoxLostFocus);
        }

    }
}
