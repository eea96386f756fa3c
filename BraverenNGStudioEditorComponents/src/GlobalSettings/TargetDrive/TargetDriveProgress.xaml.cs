/*
 * Shows a target drive's progress, free and used space and a subfolder choice as dependency
 * properties, and re-raises its inner click handlers as its own events with the control as sender.
 * The constructor binds ResultFolderName to FolderName, Subfolder and SubfolderType through a
 * FolderMultiValueConvertor, so the result is recomputed whenever any of the three changes.
 * IsExpanded and the subfolder combo's selection decide whether the combo and the new-folder text
 * box are visible. Text typed into the box passes through FileNameUtils.Normalize into Subfolder.
 * OnLoaded fills the box from Subfolder before attaching the text handlers, so that first fill
 * does not write back into Subfolder.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api.Import;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.NGStudio.JohanssonTools;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive
{ /// <summary>
  /// Interaction logic for TargetDriveProgress.xaml
  /// </summary>
  public partial class TargetDriveProgress : UserControl
  {
    #region Dependency properties
    public static DependencyProperty CaptionProperty =
      DependencyProperty.Register("Caption", typeof(string), typeof(TargetDriveProgress),
        new FrameworkPropertyMetadata(string.Empty));

    public static DependencyProperty LowSpaceProperty =
      DependencyProperty.Register("LowSpace", typeof(bool), typeof(TargetDriveProgress), new FrameworkPropertyMetadata(false));

    /// <summary>
    /// Each change goes through IsExpandedExanged, which shows or hides the subfolder combo and
    /// text box; the default false matches both starting hidden.
    /// </summary>
    public static DependencyProperty IsExpandedProperty =
      DependencyProperty.Register("IsExpanded", typeof(bool), typeof(TargetDriveProgress),
        new FrameworkPropertyMetadata(false, IsExpandedExanged));

    #endregion
    /// <summary>
    /// Holds the normalized text of NewFolderTextBox and is one of the three inputs to
    /// ResultFolderName.
    /// </summary>
    public static DependencyProperty SubfolderProperty =
      DependencyProperty.Register("Subfolder", typeof(string), typeof(TargetDriveProgress),
        new FrameworkPropertyMetadata(string.Empty));

    /// <summary>
    /// ProgressValue and ImportProgressValue are plain ints defaulting to 0, with no range check or
    /// coercion here.
    /// </summary>
    public static DependencyProperty ProgressValueProperty =
      DependencyProperty.Register("ProgressValue", typeof(int), typeof(TargetDriveProgress),
        new FrameworkPropertyMetadata(0));

    public static DependencyProperty ImportProgressValueProperty =
      DependencyProperty.Register("ImportProgressValue", typeof(int), typeof(TargetDriveProgress),
        new FrameworkPropertyMetadata(0));

    public static DependencyProperty FolderNameProperty =
      DependencyProperty.Register("FolderName", typeof(string), typeof(TargetDriveProgress),
        new FrameworkPropertyMetadata(string.Empty));

    public static DependencyProperty SubfolderTypeProperty =
      DependencyProperty.Register("SubfolderType", typeof(SubfolderType), typeof(TargetDriveProgress),
        new FrameworkPropertyMetadata(SubfolderType.Root));

    /// <summary>
    /// Filled by the multibinding set in the constructor; assigning it directly sets a local value
    /// that replaces that binding.
    /// </summary>
    public static readonly DependencyProperty ResultFolderNameProperty =
      DependencyProperty.Register("ResultFolderName", typeof(string), typeof(TargetDriveProgress),
        new FrameworkPropertyMetadata(string.Empty));

    /// <summary>
    /// The (double) cast is required because a metadata default must match the registered type
    /// exactly; a plain int 0 would make registration throw.
    /// </summary>
    public static readonly DependencyProperty UsedDiskSpaceProperty =
      DependencyProperty.Register("UsedDiskSpace", typeof(double), typeof(TargetDriveProgress), new FrameworkPropertyMetadata((double)0));

    public static readonly DependencyProperty FreeDiskSpaceProperty =
      DependencyProperty.Register("FreeDiskSpace", typeof(double), typeof(TargetDriveProgress), new FrameworkPropertyMetadata((double)0));

    /// <summary>
    /// Each event is raised by the matching private handler with this control as sender and fresh
    /// RoutedEventArgs, so listeners never see the inner button.
    /// </summary>
    public event RoutedEventHandler PopupClick;
    public event RoutedEventHandler ChangeSubfolderClick;

    public event RoutedEventHandler SelectFolderClick;

    /// <summary>
    /// The text to go with the progress bar.
    /// </summary>
    [Localizability(LocalizationCategory.Text)]
    public string Caption
    { get { return (string)GetValue(CaptionProperty); }
      set { SetValue(CaptionProperty, value); }
    }

    /// <summary>
    /// The boolean which provides whether the disk has low space.
    /// </summary>
    public bool LowSpace
    { get { return (bool)GetValue(LowSpaceProperty); }
      set { SetValue(LowSpaceProperty, value); }
    }

    /// <summary>
    /// NewValue is turned into a string and parsed, so a boxed true becomes "True" and parses; if
    /// parsing fails, visibility is left unchanged. Hidden keeps the layout space of both elements,
    /// unlike Collapsed.
    /// </summary>
    public static void IsExpandedExanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    { bool isExpanded = false;
      if (!Boolean.TryParse(Convert.ToString(e.NewValue), out isExpanded))
        return;

      // The cast holds because the callback is only registered on TargetDriveProgress's own
      // IsExpanded property.
      TargetDriveProgress userControl = (TargetDriveProgress)d;
      if (isExpanded)
      { userControl.SubfolderCombo.Visibility = Visibility.Visible;
        userControl.NewFolderTextBox.Visibility = Visibility.Visible;
      }
      else
      { userControl.SubfolderCombo.Visibility = Visibility.Hidden;
        userControl.NewFolderTextBox.Visibility = Visibility.Hidden; }
    }

    public bool IsExpanded
    { get { return (bool)GetValue(IsExpandedProperty); }
      set { SetValue(IsExpandedProperty, value); }
    }

    public string Subfolder
    { get { return (string)GetValue(SubfolderProperty); }
      set { SetValue(SubfolderProperty, value); }
    }

    public int ProgressValue
    { get { return (int)GetValue(ProgressValueProperty); }
      set { SetValue(ProgressValueProperty, value); }
    }

    public int ImportProgressValue
    { get { return (int)GetValue(ImportProgressValueProperty); }
      set { SetValue(ImportProgressValueProperty, value); }
    }

    public string FolderName
    { get { return (string)GetValue(FolderNameProperty); }
      set { SetValue(FolderNameProperty, value); }
    }

    public SubfolderType SubfolderType
    { get { return (SubfolderType)GetValue(SubfolderTypeProperty); }
      set { SetValue(SubfolderTypeProperty, value); }
    }

    public string ResultFolderName
    { get { return (string)GetValue(ResultFolderNameProperty); }
      set { SetValue(ResultFolderNameProperty, value); }
    }

    public double UsedDiskSpace
    { get { return (double)GetValue(UsedDiskSpaceProperty); }
      set { SetValue(UsedDiskSpaceProperty, value); }
    }

    public double FreeDiskSpace
    { get { return (double)GetValue(FreeDiskSpaceProperty); }
      set { SetValue(FreeDiskSpaceProperty, value); }
    }

    public TargetDriveProgress()
    { InitializeComponent();

      // All three source bindings are OneWay from this control, so the converter only reads the
      // values and never pushes anything back.
      Binding folderNameBinding = new Binding();
      folderNameBinding.Source = this;
      folderNameBinding.Path = new PropertyPath("FolderName");
      folderNameBinding.Mode = BindingMode.OneWay;

      Binding subfolderBinding = new Binding();
      subfolderBinding.Source = this;
      subfolderBinding.Path = new PropertyPath("Subfolder");
      subfolderBinding.Mode = BindingMode.OneWay;

      Binding subfolderTypeBinding = new Binding();
      subfolderTypeBinding.Source = this;
      subfolderTypeBinding.Path = new PropertyPath("SubfolderType");
      subfolderTypeBinding.Mode = BindingMode.OneWay;

      MultiBinding multibinding = new MultiBinding();
      multibinding.Bindings.Add(folderNameBinding);
      multibinding.Bindings.Add(subfolderBinding);
      multibinding.Bindings.Add(subfolderTypeBinding);
      multibinding.Converter = new FolderMultiValueConvertor();

      // For example, changing SubfolderType from Root to Custom re-runs the converter with the
      // current FolderName and Subfolder and updates ResultFolderName.
      SetBinding(ResultFolderNameProperty, multibinding);
    }

    //
    // Events
    //
    void OnSetSubfloderClick(object sender, RoutedEventArgs e)
    { if (ChangeSubfolderClick != null)
        ChangeSubfolderClick(this, new RoutedEventArgs());
    }

    void OnPopupClickClick(object sender, RoutedEventArgs e)
    { if (PopupClick != null)
        PopupClick(this, new RoutedEventArgs()); }

    void OnSelectFolderClick(object sender, RoutedEventArgs e)
    { if (SelectFolderClick != null)
        SelectFolderClick(this, new RoutedEventArgs());
    }

    /// <summary>
    /// Each keystroke stores the normalized text in Subfolder but leaves the box unchanged, so the
    /// user sees raw input until focus leaves.
    /// </summary>
    private void OnTextBoxTextChanged(object sender, TextChangedEventArgs e)
    {
      string normalizedSubfolder = FileNameUtils.Normalize(NewFolderTextBox.Text);
      Subfolder = normalizedSubfolder;
    }

    private void OnNewFolderTextBoxLostFocus(object sender, RoutedEventArgs e)
    { 
      // Writing the normalized text back raises TextChanged again, which stores the same
      // normalized value into Subfolder.
      string normalizedText = FileNameUtils.Normalize(NewFolderTextBox.Text);
      NewFolderTextBox.Text = normalizedText;
    }

    /// <summary>
    /// If NewFolderTextBox is still null when selection changes, the handler does nothing.
    /// </summary>
    private void OnSubfolderComboSelectionChanged(object sender, SelectionChangedEventArgs e)
    { if (NewFolderTextBox!=null)
      { if (SubfolderCombo.SelectedItem is SubfolderType)
        { SubfolderType selectedType = (SubfolderType)SubfolderCombo.SelectedItem;
          // Choosing Custom shows the box whatever IsExpanded says; any other SubfolderType hides
          // it.
          if (selectedType == SubfolderType.Custom)
          { NewFolderTextBox.Visibility = Visibility.Visible;

            // Refilling the box from Subfolder raises TextChanged once OnLoaded has attached the
            // handler, so Subfolder is normalized again.
            if (NewFolderTextBox.Visibility == Visibility.Visible)
              NewFolderTextBox.Text = Subfolder;
          }
          else
            NewFolderTextBox.Visibility = Visibility.Hidden;
        }
      }
    }

    /// <summary>
    /// The text is set before TextChanged is attached, so this initial fill does not trigger
    /// OnTextBoxTextChanged.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    { NewFolderTextBox.Text = Subfolder;
      NewFolderTextBox.TextChanged += OnTextBoxTextChanged;
      NewFolderTextBox.LostFocus += OnNewFolderTextBoxLostFocus;
    }
  }
}
