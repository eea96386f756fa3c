/*
 * Models a mounted drive holding camera media and picks the folder the Import window opens first.
 * GetDefaultSelectedFolder tries a fixed series of folder layouts under DriveLetter. It uses
 * FindDirectory for case-insensitive name matches and falls back to the drive itself. IsHddDevice
 * is a static check that a directory has an AVCHD or DCIM child, and it needs no instance. Refresh
 * only raises Refreshed for listeners and reads no disk state itself.
 */
using System;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.AppFramework.InterOp;
using System.IO;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices
{
    public class HDDDevice : ImportDevice
    {
        #region private constants

        /// <summary>
        /// FindDirectory and IsHddDevice compare folder names against these with OrdinalIgnoreCase,
        /// so Dcim or avchd also match.
        /// </summary>
        private const string PRIVATE = "PRIVATE";
        private const string BDMV = "BDMV";
        private const string AVCHD = "AVCHD";
        private const string DCIM = "DCIM";
        private const string STREAM = "STREAM";

        #endregion    
    
        #region private fields
        private String _driveLetter;
        #endregion

        #region public constructors

        /// <summary>
        /// The drive letter is stored as given and is later used directly as a directory path, and
        /// as the last-resort result of GetDefaultSelectedFolder.
        /// </summary>
        public HDDDevice(string name, string identifier, string driveLetter)
            : base(name, identifier)
        {
            _driveLetter = driveLetter;
        }

        #endregion

        #region public properties

        public String DriveLetter
        {
            get { return _driveLetter; }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Raised by Refresh, so that the model showing this drive reloads its folders.
        /// </summary>
        public event EventHandler Refreshed;

        /// <summary>
        /// With no subscribers the null check makes Refresh do nothing.
        /// </summary>
        public override void Refresh()
        {
            if (Refreshed != null)
            {
                Refreshed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Determines the subfolder which should be initially selected for a HDD device by the Import window.
        /// </summary>
        /// <returns>Fully qualified path of subfolder or volume</returns>
        public string GetDefaultSelectedFolder()
        {
            // Default behaviour should be like this:
            // X:\PRIVATE\AVCHD\BDMV\STREAM - if directory is missing or is empty, try step 2 (next item)
            // X:\AVCHD\STREAM - if directory is missing or is empty, try step 3 (next item)
            // X:\BDMV\STREAM - if directory is missing or is empty, try step 4 (next item)
            // X:\DCIM - if it holds no files, its newest subdirectory has to be selected

            string currentFolder = FindDirectory(DriveLetter, PRIVATE, false);
            // PRIVATE must be a direct child of the drive, but AVCHD, BDMV and STREAM below it may
            // sit at any depth, since those searches recurse.
            if (currentFolder != null)
            {
                currentFolder = FindDirectory(currentFolder, AVCHD, true);
                if (currentFolder != null)
                {
                    currentFolder = FindDirectory(currentFolder, BDMV, true);
                    if (currentFolder != null)
                    {
                        currentFolder = FindDirectory(currentFolder, STREAM, true);
                        if (currentFolder != null)
                        {
                            // STREAM is accepted only if it directly holds files; files in its
                            // subfolders do not count, so an empty STREAM falls through to the
                            // next layout.
                            if (Directory.GetFiles(currentFolder).Length > 0)
                            {
                                return Path.GetFullPath(currentFolder);
                            }
                        }
                    }
                }
            }

            // Second layout: AVCHD at the drive root, with a STREAM anywhere beneath it that holds
            // files.
            currentFolder = FindDirectory(DriveLetter, AVCHD, false);
            if (currentFolder != null)
            {
                currentFolder = FindDirectory(currentFolder, STREAM, true);
                if (currentFolder != null)
                {
                    if (Directory.GetFiles(currentFolder).Length > 0)
                    {
                        return Path.GetFullPath(currentFolder);
                    }
                }
            }

            currentFolder = FindDirectory(DriveLetter, BDMV, false);
            if (currentFolder != null)
            {
                currentFolder = FindDirectory(currentFolder, STREAM, true);
                if (currentFolder != null)
                {
                    if (Directory.GetFiles(currentFolder).Length > 0)
                    {
                        return Path.GetFullPath(currentFolder);
                    }
                }
            }

            // Last layout: DCIM at the drive root. If DCIM holds files it is kept. If it has no
            // files, its newest subfolder by creation time is chosen. If it has neither files nor
            // subfolders, DCIM itself is kept.
            currentFolder = FindDirectory(DriveLetter, DCIM, false);
            if (currentFolder != null)
            {
                if (Directory.GetFiles(currentFolder).Length == 0)
                {
                    String[] dirs = Directory.GetDirectories(currentFolder);
                    if (dirs.Length > 0)
                    {
                        String NewestDirectoryPath = null;
                        // Starting at DateTime.MinValue lets the first folder win the first
                        // comparison, and the strict > keeps the earliest-listed folder among
                        // equal times. For example, times 10:00, 12:00, 12:00 select the first
                        // 12:00 folder.
                        DateTime NewestDirectoryCreationTime = DateTime.MinValue;
                        foreach (String dir in dirs)
                        {
                            DateTime creationTime = Directory.GetCreationTime(dir);
                            if (creationTime > NewestDirectoryCreationTime)
                            {
                                NewestDirectoryCreationTime = creationTime;
                                NewestDirectoryPath = dir;
                            }
                        }
                        if (NewestDirectoryPath != null)
                            currentFolder = NewestDirectoryPath;
                    }
                }
            }

            // currentFolder is null here only when no DCIM was found, because every earlier
            // success has already returned; the unmodified DriveLetter is then returned.
            if (currentFolder != null)
            {
                return Path.GetFullPath(currentFolder);
            }

            return DriveLetter;
        }

        /// <summary>
        /// Depth-first, case-insensitive search for a child named searchDirectory, returning null
        /// if the directory is missing or nothing matches. Each child is tested by name first. When
        /// checkSubfolder is true, that child's whole subtree is searched before the next sibling
        /// is tried, so a deep match under an earlier sibling beats a direct match under a later
        /// one.
        /// </summary>
        private string FindDirectory(string directory, string searchDirectory, bool checkSubfolder)
        {
            String result = null;
            if (Directory.Exists(directory))
            {
                var subdirs = Directory.GetDirectories(directory);
                foreach (String subdir in subdirs)
                {
                    String dirName = new DirectoryInfo(subdir).Name;
                    if (dirName.Equals(searchDirectory, StringComparison.OrdinalIgnoreCase))
                    {
                        result = subdir;
                        break;
                    }
                    if (checkSubfolder)
                    {
                        result = FindDirectory(subdir, searchDirectory, true);
                        if (result != null)
                            break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Verifies if directory contains an AVCHD or DCIM folder
        /// </summary>
        /// <param name="dirInfo">Directory to check</param>
        public static bool IsHddDevice(DirectoryInfo dirInfo)
        {
            bool result = false;

            // Only direct children are inspected. Any exception from reading the directory ends in
            // false, because result is set to true only right before the loop breaks.
            try
            {
                DirectoryInfo[] dirs = dirInfo.GetDirectories();
                foreach (DirectoryInfo d in dirs)
                {
                    if (d.Name.Equals(AVCHD, StringComparison.OrdinalIgnoreCase) || d.Name.Equals(DCIM, StringComparison.OrdinalIgnoreCase))
                    {                        
                        result = true;
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                if (e is IOException || e is UnauthorizedAccessException)
                    return false;
            }
            return result;
        }

        /// <summary>
        /// Only a copy action is offered for items on this device, and a new array is built on each
        /// read.
        /// </summary>
        public override ItemActions[] ItemActions
        {
            get
            {
                return new ItemActions[] { Api.Import.DeviceManagement.ItemActions.Copy };              
            }
        }

        public override bool OnlyItemsWorkable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Reports Hdd, which separates this class from VolumeDevice, which reports Volume.
        /// </summary>
        public override DeviceType Type
        {
            get
            {
                return DeviceType.Hdd;
            }
        }

        public override DeviceGroup Group
        {
            get
            {
                return DeviceGroup.DeviceGroup;
            }
        }
        
        #endregion
    }
}
