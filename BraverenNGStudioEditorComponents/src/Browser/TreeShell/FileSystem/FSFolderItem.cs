/*
 * Models one folder of the local file system as a node in the browser tree and fills it lazily.
 * The constructor decides whether a node may have subfolders and, if so, adds a single dummy child
 * so the tree can show it as expandable without reading the disk. LoadFolderItems,
 * LoadFoldersForDummy and ForceLoadFolderItems later replace that placeholder with real children,
 * and LoadImportRecords lists the folder's asset files. Every listing passes through
 * DirectoryAccessAllowed, which hides any folder that carries a deny rule or whose permissions
 * cannot be read. SpecialFolderInfo pairs a label with the resolved path of a special folder.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.LocalizationTools;
using System.ComponentModel;
using Braveren.NGStudio.EditorComponents.Import.Win32DllImport;
using Braveren.NGStudio.ElromexTools;

using System.Windows;
using Braveren.WPFTools;
using System.Security.AccessControl;
using System.Security.Principal;
using CyriRel;

namespace Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.FileSystem
{
  /// <summary>
  /// Tree node for a root, drive, special folder or plain folder; children live in the inherited
  /// _children list and start as a dummy placeholder until loaded.
  /// </summary>
  internal class FSFolderItem : FolderItem
  {
    public FSFolderItem(string name, string fullName, FolderItem parent, FolderType folderType, ITreeShellProvider shellProvider) : base(name, fullName, parent, folderType, shellProvider)
    {
      IsSubfoldersLoaded = false;

      // The root has no disk behind it, so it is marked loaded and is its own first level, with no
      // checkbox.
      if (FolderType == FolderType.root)
      {
        IsSubfoldersLoaded = true;

        FirstLevel = this;
        CheckBoxVisible = Visibility.Collapsed;
        return;
      }

      // The dummy placeholder type matches none of these branches, so building it with a null
      // shell provider never touches the provider.
      if (FolderType == FolderType.drive || FolderType == FolderType.specialFolder || FolderType == FolderType.folder)
      {
        if (FolderType == FolderType.drive || FolderType == FolderType.specialFolder)
        {
          // Drives and special folders start a first level; plain folders inherit their parent's,
          // so each node points at the top node of its branch.
          FirstLevel = this;
        }
        else
        {
          FirstLevel = Parent.FirstLevel;
        }

        if(!shellProvider.CheckBoxVisible)
        {
          CheckBoxVisible = Visibility.Collapsed;
        }
        else
        {
          CheckBoxVisible = Visibility.Visible;
        }

        if (FolderType == FolderType.drive)
        {
          DriveInfo di = new DriveInfo(Identifier);
          DisplayName = GetDriveDisplayName(di);
          // A drive that is not ready, such as an empty CD tray, stops here with no placeholder
          // and IsSubfoldersLoaded still false.
          if (!di.IsReady)
          {
            return;
          }
        }

        if (FolderType == FolderType.folder && OSVersionUtil.IsWindowsVistaOrBetter)
        {
          DisplayName = FilePathHelper.GetDisplayName(fullName.Replace("/","\\"), name);
        }

        try
        {
          // Any failure while probing for subfolders is treated as having none, so the node shows
          // no expander.
          HasChildren = FolderUtil.HasSubfolder(fullName);
        }
        catch
        {
          HasChildren = false;
        }

        if (HasChildren)
        {
          IsSubfoldersLoaded = false;
          // The placeholder keeps the node expandable; it is replaced when the subfolders are
          // really loaded.
          _children.Add(new FSFolderItem("dummy", "dummy", this, FolderType.dummy, null));
        }
        else
        {
          IsSubfoldersLoaded = true;
        }
      }
    }

    /// <summary>
    /// Loads real subfolders only for folders on the path to the provider's saved folder, so the
    /// tree can open down to it.
    /// </summary>
    protected override void LoadFolderItems()
    {
      DebugLog.Trace(DebugLog.TreeShellUser, CyriRel.DebugLog.VerboseLevel, string.Format("Entered to LoadFolderItems: {0}", System.Environment.TickCount));
      DateTime start = DateTime.Now;
      if (this.FolderType == FolderType.root)
      {
        return;
      }

      if(ShellProvider.SavedFolder == null)
      {
        return;
      }

      if(ShellProvider.SavedFolder == Identifier)
      {
        return;
      }

      // The check is a case-insensitive text prefix: with saved folder "C:\Media\Clips", node
      // "C:\Media" loads and node "D:\" returns; the saved folder itself returned just above.
      if(!ShellProvider.SavedFolder.ToLower().StartsWith(Identifier.ToLower()))
      {
        return;
      }


      // Clearing drops the dummy placeholder; HasChildren turns true again only if a visible child
      // is added.
      _children.Clear();
      HasChildren = false;

      DebugLog.Trace(DebugLog.TreeShellUser, CyriRel.DebugLog.VerboseLevel, string.Format("Checking DirectoryAccess: {0}", System.Environment.TickCount));
      if(DirectoryAccessAllowed(Identifier))
      {
        DebugLog.Trace(DebugLog.TreeShellUser, CyriRel.DebugLog.VerboseLevel, string.Format("Access - OK: {0}", System.Environment.TickCount));
        try
        {
          var dirInfo = new DirectoryInfo(Identifier);
          if (dirInfo.Exists)
          {
            IsSubfoldersLoaded = true;
            DebugLog.Trace(DebugLog.TreeShellUser, CyriRel.DebugLog.VerboseLevel, string.Format("Getting Directories List: {0}", System.Environment.TickCount));
            DirectoryInfo[] subDirInfos = dirInfo.GetDirectories("*.*", SearchOption.TopDirectoryOnly);
            DebugLog.Trace(DebugLog.TreeShellUser, CyriRel.DebugLog.VerboseLevel, string.Format("Getting List - Done: {0}", System.Environment.TickCount));
            DebugLog.Trace(DebugLog.TreeShellUser, CyriRel.DebugLog.VerboseLevel, string.Format("Checking every directory from list: {0}", System.Environment.TickCount));
            foreach (var subDirInfo in subDirInfos)
            {
              try
              {
                var subDirPath = subDirInfo.FullName;
                if (DirectoryAccessAllowed(subDirPath))
                {
                  bool hasHiddenAttr = (subDirInfo.Attributes & System.IO.FileAttributes.Hidden) > 0;
                  // Hidden folders are kept only when their full path is shorter than three
                  // characters; all other hidden folders are left out.
                  if (!hasHiddenAttr || subDirPath.Length < 3)
                  {
                    FolderItem childItem = new FSFolderItem(subDirInfo.Name, subDirPath, this, FolderType.folder, ShellProvider);
                    _children.Add(childItem);

                    HasChildren = true;
                  }
                }
              }
              catch (Exception ex_W1)
              {
                DebugLog.Trace(DebugLog.TreeShellUser, CyriRel.DebugLog.VerboseLevel, "[W1] FSFolderItem.LoadFolderItems " + ex_W1.Message);
              }
            }
            DebugLog.Trace(DebugLog.TreeShellUser, CyriRel.DebugLog.VerboseLevel, string.Format("Checking every directory from list - Done: {0}", System.Environment.TickCount));
          }
        }
        catch (Exception ex_W2)
        {
          DebugLog.Trace(DebugLog.TreeShellUser, CyriRel.DebugLog.VerboseLevel, "[W2] FSFolderItem.LoadFolderItems " + ex_W2.Message);
        }
        DebugLog.Trace(DebugLog.TreeShellUser, CyriRel.DebugLog.VerboseLevel, string.Format("Leaving Identifier: {0}", System.Environment.TickCount));
      }
      DebugLog.Trace(DebugLog.TreeShellUser, CyriRel.DebugLog.VerboseLevel, string.Format("Access - Denied: {0}", System.Environment.TickCount));
      TimeSpan ts = DateTime.Now - start;
      // The span accumulates across calls, so the second trace shows total time spent in this
      // method, not this call alone.
      Span.LoadFolderItemsCallTime += ts;
      DebugLog.Trace(DebugLog.TreeShellUser, CyriRel.DebugLog.VerboseLevel, string.Format("[Call All Time(MS)] FSFolderItem.LoadFolderItems {0} {1} \n", Identifier, Span.LoadFolderItemsCallTime.Duration().TotalMilliseconds));
    }

    /// <summary>
    /// Expands a node on demand without the saved-folder conditions of LoadFolderItems.
    /// </summary>
    public override void LoadFoldersForDummy()
    {
      if (!IsSubfoldersLoaded)
      {
        _children.Clear();
        HasChildren = false;

        // Marked loaded before reading the disk, so a denied or failing folder is not retried and
        // is left with no children and no placeholder.
        IsSubfoldersLoaded = true;
        if (DirectoryAccessAllowed(Identifier))
        {
          DebugLog.Trace(DebugLog.TreeShellUser, CyriRel.DebugLog.VerboseLevel, string.Format("Access - OK: {0}", System.Environment.TickCount));
          try
          {
            var dirInfo = new DirectoryInfo(Identifier);
            if (dirInfo.Exists)
            {
              DirectoryInfo[] subDirInfos = dirInfo.GetDirectories("*.*", SearchOption.TopDirectoryOnly);

              foreach (var subDirInfo in subDirInfos)
              {
                try
                {
                  var subDirPath = subDirInfo.FullName;
                  if (DirectoryAccessAllowed(subDirPath))
                  {
                    bool hasHiddenAttr = (subDirInfo.Attributes & System.IO.FileAttributes.Hidden) > 0;
                    if (!hasHiddenAttr || subDirPath.Length < 3)
                    {
                      FolderItem childItem = new FSFolderItem(subDirInfo.Name, subDirPath, this, FolderType.folder, ShellProvider);
                      _children.Add(childItem);

                      HasChildren = true;
                    }
                  }
                }
                catch (Exception ex_W1)
                {
                  DebugLog.Trace(DebugLog.TreeShellUser, CyriRel.DebugLog.VerboseLevel, "[W1] FSFolderItem.LoadFolderItems " + ex_W1.Message);
                }
              }
            }
          }
          catch (Exception ex_W2)
          {
            DebugLog.Trace(DebugLog.TreeShellUser, CyriRel.DebugLog.VerboseLevel, "[W2] FSFolderItem.LoadFolderItems " + ex_W2.Message);
          }
        }
      }
    }

    /// <summary>
    /// Rebuilds the import list from the top-level files of this folder; root and denied folders
    /// end with an empty list.
    /// </summary>
    protected override void LoadImportRecords()
    {
      DateTime start = DateTime.Now;
      _importRecords.Clear();
      if(this.FolderType == FolderType.root)
      {
        return;
      }

      if(DirectoryAccessAllowed(Identifier))
      {
        try
        {
          var dirInfo = new DirectoryInfo(Identifier);

          //get files
          FileInfo[] fileInfos = dirInfo.GetFiles("*.*", SearchOption.TopDirectoryOnly);
          foreach (var fileInfo in fileInfos)
          {
            try
            {
              var filePath = fileInfo.FullName;
              // Only files that FileExtHelper treats as assets become records, each carrying its
              // asset type, creation time and size.
              if (FileExtHelper.Instance.FileIsAsset(filePath))
              {
                _importRecords.Add(new ImportFileRecord(filePath, FileExtHelper.Instance.GetFileAssetType(filePath),
                                                        fileInfo.CreationTime, fileInfo.Length));
              }
            }
            catch { }
          }
        }
        catch
        {

        }

      }

      TimeSpan ts = DateTime.Now - start;
      Span.LoadImportRecordsCallTime += ts;
      DebugLog.Trace(DebugLog.TreeShellUser, CyriRel.DebugLog.VerboseLevel, string.Format("[Call Time(MS)] FSFolderItem.LoadImportRecords {0} {1} \n", Identifier, ts.TotalMilliseconds));
      DebugLog.Trace(DebugLog.TreeShellUser, CyriRel.DebugLog.VerboseLevel, string.Format("[Call All Time(MS)] FSFolderItem.LoadImportRecords {0} {1} \n", Identifier, Span.LoadImportRecordsCallTime.TotalMilliseconds));
    }

    /// <summary>
    /// Creates a new subfolder with a localized base name adjusted by FileNameUtils, adds it as a
    /// child, and returns it, or null if the folder is missing or not created.
    /// </summary>
    public override FolderItem CreateSubfolderItem()
    {
      FSFolderItem fsItem = null;

      string identifier = Identifier;
      if (!string.IsNullOrEmpty(identifier))
      {
        var dirInfo = new DirectoryInfo(identifier);
        if (dirInfo.Exists)
        {
          string newFolderName = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.FileSystem.FSFolderItem.CreateSubfolderItem.NewFolderName");
          newFolderName = FileNameUtils.GenerateNextFolderName(dirInfo.FullName, newFolderName);

          // Collapses doubled backslashes that Path.Combine can produce when the identifier
          // already ends with one.
          string newFolderPath = Path.Combine(identifier, newFolderName).Replace("\\\\", "\\");
          if (Directory.CreateDirectory(newFolderPath).Exists)
          {
            fsItem = new FSFolderItem(newFolderName, newFolderPath, this, FolderType.folder, ShellProvider);
            _children.Add(fsItem);
          }
        }
      }

      return fsItem;
    }

    /// <summary>
    /// Loads a drive only while its single child is still the dummy placeholder, i.e. before it was
    /// ever expanded; LoadFolderItems still applies its saved-folder conditions.
    /// </summary>
    public override void ForceLoadFolderItems()
    {
      if(FolderType == FolderType.drive && _children.Count == 1 && _children[0].FolderType == FolderType.dummy )
      {
        LoadFolderItems();
      }
    }

    /// <summary>
    /// Builds the tree label for a drive from its type, volume label and letter, or returns an
    /// empty string on any error.
    /// </summary>
    private static string GetDriveDisplayName(DriveInfo di)
    {
      try
      {
        string label = string.Empty;
        // Floppy drives and drives that are not ready get no volume label, so they fall back to
        // the generic type name.
        if (!FileNameUtils.IsFDD(di.Name))
        {
          if (di.IsReady)
            label = di.VolumeLabel.Trim();
          else
            label = string.Empty;
        }

        // "C:\" becomes "C:" so labels read "Data (C:)".
        string name = di.Name.Replace('/', '\\').TrimEnd('\\');
        string displayName = string.Empty;
        switch (di.DriveType)
        {
          // CD/DVD drives always show the type name then the letter, followed by the volume label
          // when present: "<CD/DVD name> (D:) Movie".
          case DriveType.CDRom:
            string cdName = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.GetDriveDisplayName.CD/DVD Drive");
            displayName = cdName + " (" + name + ") " + label;
            break;

          case DriveType.Fixed:
            // A fixed disk with label "Data" shows "Data (C:)"; without a label it shows the
            // localized local-disk name, as "<Local Disk> (C:)".
            if (String.IsNullOrEmpty(label))
            {
              string ldName = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.GetDriveDisplayName.Local Disk");
              displayName = ldName + " (" + name + ")";
            }
            else
            {
              displayName = label + " (" + name + ")";
            }
            break;

          case DriveType.Network:
            if (String.IsNullOrEmpty(label))
            {
              string netName = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.GetDriveDisplayName.Network");
              displayName = netName + " (" + name + ")";
            }
            else
            {
              displayName = label + " (" + name + ")";
            }
            break;

          case DriveType.NoRootDirectory:
            string nrdName = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.GetDriveDisplayName.Not Root");
            displayName = nrdName + " (" + name + ")";
            break;

          case DriveType.Ram:
            if (String.IsNullOrEmpty(label))
            {
              string ramName = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.GetDriveDisplayName.Ram");
              displayName = ramName + " (" + name + ")";
            }
            else
            {
              displayName = label + " (" + name + ")";
            }
            break;

          case DriveType.Removable:
            if (String.IsNullOrEmpty(label))
            {
              string removeName = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.GetDriveDisplayName.Removable Disk");
              displayName = removeName + " (" + name + ")";
            }
            else
            {
              displayName = label + " (" + name + ")";
            }
            break;

          // With an empty label this yields " (X:)", starting with a space; drive types not listed
          // here yield an empty string.
          case DriveType.Unknown:
            displayName = label + " (" + name + ")";
            break;
        }

        return displayName;
      }
      catch
      {
        return string.Empty;
      }
    }

        /// <summary>
        /// Reports a folder as accessible only when its explicit and inherited rules contain no
        /// Deny entry, whatever the account or right it names.
        /// </summary>
        private static bool DirectoryAccessAllowed(string folderPath)
        {
            DebugLog.Trace(999, 2, "DirectoryAccessAllowed: " + folderPath + "\n");

            try
            {
                var accRules = Directory.GetAccessControl(folderPath).GetAccessRules(true, true,
                    typeof(NTAccount));
                foreach (FileSystemAccessRule rule in accRules)
                {
                    if (rule.AccessControlType == AccessControlType.Deny)
                        return false;
                }
            }
            catch
            {
                DebugLog.Trace(999, 3, "DirectoryAccessAllowed: " + folderPath + "\n");
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Resolves a special folder once from SpecialFolder.Instance at construction; the path and
    /// DirectoryInfo are fixed afterwards.
    /// </summary>
    public class SpecialFolderInfo : ISpecialFolder
    {
      public string Label { get; private set; }
      public string Path { get; private set; }
      public DirectoryInfo DirInfo { get; private set; }
      public SpecialFolder.CSIDL CSIDL { get; private set; }

      public SpecialFolderInfo(string label, SpecialFolder.CSIDL csidl)
      {
        Label = label;
        Path = SpecialFolder.Instance.FullPath(csidl);
        DirInfo = SpecialFolder.Instance.DirectoryInfo(csidl);
        CSIDL = csidl;
      }
    }
}
