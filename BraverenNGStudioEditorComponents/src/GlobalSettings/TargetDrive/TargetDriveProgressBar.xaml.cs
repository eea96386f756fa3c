/*
 * Exposes a progress value, an import progress value and a low-space flag as dependency properties
 * for its XAML to bind to. The code-behind holds no logic beyond registering these properties and
 * calling InitializeComponent, so any drawing or colouring based on them comes from the markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Import.GlobalSettings.TargetDrive
{ /// <summary>
  /// Interaction logic for TargetDriveProgressBar.xaml
  /// </summary>
  public partial class TargetDriveProgressBar : UserControl
  {
    #region Dependency properties
    /// <summary>
    /// Both progress values are ints defaulting to 0, and nothing here clamps them to a range.
    /// </summary>
    public static DependencyProperty ProgressValueProperty =
      DependencyProperty.Register("ProgressValue", typeof(int), typeof(TargetDriveProgressBar),
        new FrameworkPropertyMetadata(0));

    public static DependencyProperty ImportProgressValueProperty =
      DependencyProperty.Register("ImportProgressValue", typeof(int), typeof(TargetDriveProgressBar),
        new FrameworkPropertyMetadata(0));

    /// <summary>
    /// Defaults to false, so the bar shows the normal state until a caller sets it.
    /// </summary>
    public static DependencyProperty LowSpaceProperty =
      DependencyProperty.Register("LowSpace", typeof(bool), typeof(TargetDriveProgressBar), new FrameworkPropertyMetadata(false));
    #endregion

    public int ProgressValue
    { get { return (int)GetValue(ProgressValueProperty); }
      set { SetValue(ProgressValueProperty, value); }
    }

    public int ImportProgressValue
    { get { return (int)GetValue(ImportProgressValueProperty); }
      set { SetValue(ImportProgressValueProperty, value); }
    }

    /// <summary>
    /// The boolean which provides whether the disk has low space.
    /// </summary>
    public bool LowSpace
    { get { return (bool)GetValue(LowSpaceProperty); }
      set { SetValue(LowSpaceProperty, value);}
    }

    public TargetDriveProgressBar()
    { InitializeComponent(); }
  }
}
