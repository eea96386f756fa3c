using System.Windows;
using Braveren.NGStudio.JohanssonTools;

namespace Braveren.NGStudio.EditorComponents.Import.Source
{
  /// <summary>
  /// The multicam live capture add-on, a program of its own that the host sells: whether it is
  /// bought and installed, buying and installing it, and starting it. The host keeps the
  /// purchase; an add-on that is not bought is neither installed nor started.
  /// </summary>
  public static class PurchaseMCLiveCapture
  {
    public static bool IsPurchased()
    {
      return BraverenStudio.IsMCLiveCapturePurchased();
    }

    public static bool IsInstalled()
    {
      return IsPurchased() && BraverenStudio.IsMCLiveCaptureInstalled();
    }

    /// <summary>
    /// A bought add-on can be got (installed) even while it is not installed yet.
    /// </summary>
    public static bool CanGetItem()
    {
      return IsPurchased();
    }

    /// <summary>
    /// Opens the host's offer to buy the add-on; source tells where it was opened from.
    /// </summary>
    public static void TryToPurchase(Window owner, string source)
    {
      if (!IsPurchased())
      {
        BraverenStudio.StartMCLiveCapturePurchase(source);
      }
    }

    /// <summary>
    /// Installs a bought add-on that is not installed yet; true when it is installed afterwards.
    /// </summary>
    public static bool TryToInstaller()
    {
      if (IsPurchased() && !IsInstalled())
      {
        BraverenStudio.StartMCLiveCaptureInstaller();
      }
      return IsInstalled();
    }

    /// <summary>
    /// Thread start: starts the installed add-on. The parameter is the caller's dispatcher.
    /// </summary>
    public static void StartMCLiveCapture(object dispatcher)
    {
      if (IsInstalled())
      {
        BraverenStudio.StartMCLiveCapture();
      }
    }
  }
}
