/*
 * Holds three shared static TimeSpan fields, named for folder-item loading, import-record loading
 * and directory-access checks. Any code can read or write them, and each starts at TimeSpan.Zero
 * until something assigns it.
 */
using System;

using Braveren.AppFramework;
using Braveren.PinnacleServices;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.Import;
using Braveren.NGStudio.EditorComponents.MediaBrowser;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
namespace Braveren.NGStudio.EditorComponents.Import.Browser.TreeShell.FileSystem
{
    public static class Span
    {
        public static TimeSpan LoadFolderItemsCallTime;
        public static TimeSpan LoadImportRecordsCallTime;
        public static TimeSpan DirectoryAccessAllowedCallTime;
    }
}
