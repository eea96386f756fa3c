/*
 * Wraps one WIA device found by name and exposes its folders, files, thumbnails, transfer and
 * delete. Connect must run first. It finds the DeviceInfo whose Name, with spaces removed, equals
 * the identifier, and stores the connected device. Until then, the lookups return empty, null or
 * false. Items are addressed by WIA item ID, and "root" means the top level. All methods, in every
 * instance, take one static lock. That lock is reentrant, so nested calls such as
 * GetFolderDeviceItems into GetWiaItems into GetPropertyValue do not block. COM and FileNotFound
 * errors are mostly swallowed and turn into empty or false results. HDDDeviceProfile loads camera
 * and camcorder name lists from an XML file.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.Import.DeviceManagement;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.DeviceItems;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Detectors;
using WIA;

namespace Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices
{
    public class WiaDevice : ImportDevice
    {
        public const string NameProperty = "Name";
        public const string Undefined = "Undefined";

        public const string ThumbnailDataProperty = "Thumbnail Data";
        public const string ThumbnailHeightProperty = "Thumbnail Height";
        public const string ThumbnailWidthProperty = "Thumbnail Width";

        public const string PnPIDString = "PnP ID String";
        /// <summary>
        /// Null until Connect succeeds. IsConnected reports exactly this.
        /// </summary>
        private WIA.Device _device;
        private WIA.DeviceManager _deviceManager;

        /// <summary>
        /// Static, so calls on different WIA devices also run one at a time. The static
        /// GetPropertyValue takes this same lock.
        /// </summary>
        private static object _lockDeviceTask = new object();

        public override bool OnlyItemsWorkable
        {
            get { return false; }
        }

        public override DeviceGroup Group
        {
            get { return DeviceGroup.DeviceGroup; }
        }

        public override ItemActions[] ItemActions
        {
            get { return new ItemActions[] {Api.Import.DeviceManagement.ItemActions.Import}; }
        }

        public override DeviceType Type
        {
            get { return DeviceType.Wia; }
        }

        public bool IsConnected
        {
            get { return _device != null; }
        }

        public WiaDevice(string name, string identifier)
            : base(name, identifier)
        {
        }

        /// <summary>
        /// Raised by Refresh, so that the model showing this device reloads its folders.
        /// </summary>
        public event EventHandler Refreshed;

        /// <summary>
        /// Raises Refreshed at once on the calling thread. It does not touch the device itself.
        /// </summary>
        public override void Refresh()
        {
            if (Refreshed != null)
            {
                Refreshed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns the child items whose "Item Flags" have the FolderItem bit set. Items with no
        /// flags property are skipped. The result is an empty array when the device is not
        /// connected or the identifier is not found.
        /// </summary>
        public WiaFolderDeviceItem[] GetFolderDeviceItems(string identifier)
        {
            var folders = new List<WiaFolderDeviceItem>();
            lock (_lockDeviceTask)
            {
                var items = GetWiaItems(identifier);
                if (items != null && items.Count > 0)
                {
                    foreach (Item item in items)
                    {
                        var itemFlags = GetPropertyValue(item.Properties, "Item Flags");
                        if (itemFlags != null && ((WiaItemFlag) itemFlags & WiaItemFlag.FolderItem) == WiaItemFlag.FolderItem)
                        {
                            var folder = new WiaFolderDeviceItem(this, item);
                            folders.Add(folder);
                        }
                    }
                }
            }

            return folders.ToArray();
        }

        /// <summary>
        /// Returns the child items without the FolderItem bit, each built with the given identifier
        /// as its parent. Items whose construction throws a COM or FileNotFound exception are
        /// skipped. Items with no flags are skipped too.
        /// </summary>
        public WiaFileDeviceItem[] GetFileDeviceItems(string identifier)
        {
            var files = new List<WiaFileDeviceItem>();

            lock (_lockDeviceTask)
            {
                var items = GetWiaItems(identifier);
                if (items != null && items.Count > 0)
                {
                    foreach (Item item in items)
                    {
                        var itemFlags = GetPropertyValue(item.Properties, "Item Flags");
                        if (itemFlags != null &&
                            (((WiaItemFlag) itemFlags & WiaItemFlag.FolderItem) != WiaItemFlag.FolderItem))
                        {
                            WiaFileDeviceItem file = null;
                            try
                            {
                                file = new WiaFileDeviceItem(this, item, identifier);
                            }
                            catch (COMException)
                            {
                            }
                            catch (System.IO.FileNotFoundException)
                            {
                            }

                            if (file != null)
                            {
                                files.Add(file);
                            }
                        }
                    }
                }
            }

            return files.ToArray();
        }

        /// <summary>
        /// "root" gives the device's top-level items. Any other identifier gives the children of
        /// that item. The result is null when not connected, not found, or when the lookup throws a
        /// caught exception. The identifier must not be null, because Equals is called on it.
        /// </summary>
        private Items GetWiaItems(string identifier)
        {
            Items items = null;
            lock (_lockDeviceTask)
            {
                if (_device != null)
                {
                    if (identifier.Equals("root"))
                    {
                        items = _device.Items;
                    }
                    else
                    {
                        try
                        {
                            Item item = _device.GetItem(identifier);
                            if (item != null)
                            {
                                items = item.Items;
                            }
                        }
                        catch (COMException)
                        {
                        }
                        catch (System.IO.FileNotFoundException)
                        {
                        }
                    }
                }

                return items;
            }
        }

        /// <summary>
        /// Stops at the first child that has the FolderItem flag. The result is false when the
        /// children can't be read.
        /// </summary>
        public bool IsChildFolderExist(string identifier)
        {
            lock (_lockDeviceTask)
            {
                bool isChildFolderExist = false;
                var items = GetWiaItems(identifier);

                if (items != null && items.Count > 0)
                {
                    foreach (Item item in items)
                    {
                        var itemFlags = GetPropertyValue(item.Properties, "Item Flags");
                        if (itemFlags != null && ((WiaItemFlag) itemFlags & WiaItemFlag.FolderItem) == WiaItemFlag.FolderItem)
                        {
                            isChildFolderExist = true;
                            break;
                        }
                    }
                }

                return isChildFolderExist;
            }
        }

        /// <summary>
        /// Builds a new DeviceManager on each call and searches its devices by name. A device named
        /// "My Camera" is compared as "MyCamera", exactly and case-sensitively, against the
        /// identifier. If nothing matches, or Connect throws a caught exception, _device keeps its
        /// previous value.
        /// </summary>
        public void Connect()
        {
            lock (_lockDeviceTask)
            {
                _deviceManager = new DeviceManagerClass();
                DeviceInfo selectedDeviceInfo = null;
                foreach (DeviceInfo info in _deviceManager.DeviceInfos)
                {
                    object value = GetPropertyValue(info.Properties, NameProperty);
                    // Convert.ToString turns a missing (null) name into an empty string instead of
                    // throwing.
                    var name = Convert.ToString(value);
                    var tempName = name.Replace(" ", string.Empty);
                    if (tempName.Equals(_identifier))
                    {
                        selectedDeviceInfo = info;
                        break;
                    }
                }

                //Connect to the device
                if (selectedDeviceInfo != null)
                {
                    try
                    {
                        _device = selectedDeviceInfo.Connect();
                    }
                    catch (COMException)
                    {
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Searches depth first through the children already loaded in the item tree, not through
        /// the device. It returns the first file whose identifier matches, or null.
        /// </summary>
        public WiaFileDeviceItem GetFileDeviceItem(WiaFolderDeviceItem parentDeviceItem, string identifier)
        {
            lock (_lockDeviceTask)
            {
                WiaFileDeviceItem findResult = null;

                foreach (var child in parentDeviceItem.Children)
                {
                    var fileChild = child as WiaFileDeviceItem;
                    var folderChild = child as WiaFolderDeviceItem;

                    if (fileChild != null)
                    {
                        if (!fileChild.Identifier.Equals(identifier))
                        {
                            continue;
                        }

                        findResult = fileChild;
                        break;
                    }

                    if (folderChild != null)
                    {
                        findResult = GetFileDeviceItem(folderChild, identifier);

                        if (findResult != null)
                        {
                            break;
                        }
                    }
                }

                return findResult;
            }
        }

        /// <summary>
        /// Fills a buffer with the item's thumbnail bytes and the thumbnail size. When the device
        /// is not connected or the item is missing, the buffer is returned with its defaults.
        /// </summary>
        public FileImportImageBuffer GetImageBuffer(string identifier)
        {
            lock (_lockDeviceTask)
            {
                FileImportImageBuffer buffer = new FileImportImageBuffer();

                if (_device != null)
                {
                    Item item = _device.GetItem(identifier);
                    if (item != null)
                    {
                        var array = GetThumbnailData(identifier);
                        var width = (int)GetPropertyValue(item.Properties, ThumbnailWidthProperty);
                        var height = (int)GetPropertyValue(item.Properties, ThumbnailHeightProperty);
                        // BufferSize is the byte count of the image data returned by
                        // GetThumbnailData.
                        buffer.BufferSize = array.Length;
                        buffer.PixelData = array;
                        buffer.PixelHeight = height;
                        buffer.PixelWidth = width;
                    }
                }

                return buffer;
            }
        }

        /// <summary>
        /// Converts the item's thumbnail vector into an image of the reported width and height, and
        /// returns its file bytes. The result is null unless all three thumbnail properties exist.
        /// Errors from GetItem are not caught here.
        /// </summary>
        public byte[] GetThumbnailData(string identifier)
        {
            lock (_lockDeviceTask)
            {
                byte[] array = null;
                if (_device != null)
                {
                    Item item = _device.GetItem(identifier);
                    if (item != null)
                    {
                        object thumbNailData = GetPropertyValue(item.Properties, ThumbnailDataProperty);
                        object thumbNailWidth = GetPropertyValue(item.Properties, ThumbnailWidthProperty);
                        object thumbNailHeight = GetPropertyValue(item.Properties, ThumbnailHeightProperty);
                        if (thumbNailData != null && thumbNailWidth != null && thumbNailHeight != null)
                        {
                            var vector = (Vector) thumbNailData;
                            var width = (int) thumbNailWidth;
                            var height = (int) thumbNailHeight;
                            array = (byte[]) vector.get_ImageFile(width, height).FileData.BinaryData;
                        }
                    }
                }

                return array;
            }
        }

        /// <summary>
        /// Transfers the item in the format given by wiaFormatJPEG and saves it to fileName. It
        /// returns true only when both steps finish. Caught COM or FileNotFound errors give false.
        /// </summary>
        public bool TransferItem(string identifier, string fileName)
        {
            lock (_lockDeviceTask)
            {
                var result = false;
                try
                {
                    Item item = _device.GetItem(identifier);
                    if (item != null)
                    {
                        var wiaFormatJPEG = "{B96B3CAE-0728-11D3-9D7B-0000F81EF32E}";
                        var imageFile = (ImageFile) item.Transfer(wiaFormatJPEG);

                        imageFile.SaveFile(fileName);

                        // Releases the item and image COM objects as soon as the file is saved.
                        Marshal.ReleaseComObject(item);
                        Marshal.ReleaseComObject(imageFile);
                        result = true;
                    }
                }
                catch (COMException)
                {
                }
                catch (System.IO.FileNotFoundException)
                {
                }

                return result;
            }
        }

        /// <summary>
        /// Finds the item among its parent's children and removes it by position, then sends the
        /// device a command. When the item is not found, nothing happens. Exceptions are not caught
        /// here.
        /// </summary>
        public void DeleteItem(string parentIdentifier, string itemIdentifier)
        {
            lock (_lockDeviceTask)
            {
                //https://msdn.microsoft.com/en-us/library/ms630736.aspx
                //https://technet.microsoft.com/de-ch/library/dd932441.aspx
                Items items = null;
                if (parentIdentifier.Equals("root"))
                {
                    items = _device.Items;
                }
                else
                {
                    items = _device.GetItem(parentIdentifier).Items;
                }

                var deleteIndex = -1;
                // The WIA Items collection is indexed from 1, so the loop runs from 1 through
                // Count. If the match is the third child, deleteIndex is 3.
                for (int i = 1; i <= items.Count; i++)
                {
                    if (items[i].ItemID.Equals(itemIdentifier))
                    {
                        deleteIndex = i;
                        break;
                    }
                }

                //The index of the item in the items collection
                if (deleteIndex != -1)
                {
                    items.Remove(deleteIndex);
                    _device.ExecuteCommand("{9B26B7B2-ACAD-11D2-A093-00C04F72DC3C}");
                }
            }
        }

        /// <summary>
        /// Scans the collection for the first property whose name matches exactly, with case. It
        /// returns the raw value, or null when the name is absent or enumeration throws a caught
        /// exception.
        /// </summary>
        public static object GetPropertyValue(Properties properties, string propertyName)
        {
            lock (_lockDeviceTask)
            {
                object value = null;
                try
                {
                    //loop through each property on the properties object
                    foreach (Property prop in properties)
                    {
                        //if the property name is the same as the passed name
                        if (string.Equals(prop.Name, propertyName))
                        {
                            //set the result value to the value of the found property
                            value = prop.Value;
                            break;
                        }
                    }
                }
                catch (COMException)
                {
                }
                catch (System.IO.FileNotFoundException)
                {
                }

                return value;
            }
        }

        /// <summary>
        /// Shows the device's name, for example in a list control.
        /// </summary>
        public override String ToString()
        {
            return _name;
        }
    }

    /// <summary>
    /// Holds two lists of device names, one for USB still cameras and one for HDD camcorders. They
    /// start empty, SetDefault fills one entry in each, and Load replaces them from XML.
    /// </summary>
    internal class HDDDeviceProfile
    {
        private readonly List<string> _hddCamcorderNames;
        private readonly List<string> _usbStillCameraNames;

        public HDDDeviceProfile()
        {
            _hddCamcorderNames = new List<string>();
            _usbStillCameraNames = new List<string>();
        }

        /// <summary>
        /// Both properties return copies, so callers can't change the stored lists.
        /// </summary>
        public string[] UsbStillCameraNames
        {
            get { return _usbStillCameraNames.ToArray(); }
        }

        public string[] HddCamcorderNames
        {
            get { return _hddCamcorderNames.ToArray(); }
        }

        public void SetDefault()
        {
            _hddCamcorderNames.Clear();
            _hddCamcorderNames.Add("Camcorder");

            _usbStillCameraNames.Clear();
            _usbStillCameraNames.Add("DIGITAL_CAMERA");
        }

        /// <summary>
        /// Reads HDDDeviceProfile.xml from the process's current directory, not from the
        /// application's folder. It returns true only when the file exists, is not empty and
        /// parses. A missing file, or a LoadXml failure, leaves the lists as they were. The method
        /// does not fall back to SetDefault.
        /// </summary>
        public bool Load()
        {
            bool loadResult = false;
            string currentDirectory = System.IO.Directory.GetCurrentDirectory();

            var fi = new System.IO.FileInfo(string.Format(@"{0}\HDDDeviceProfile.xml", currentDirectory));
            if (fi.Exists)
            {
                string xmlString = string.Empty;
                using (System.IO.StreamReader sr = fi.OpenText())
                {
                    xmlString = sr.ReadToEnd();
                    sr.Close();
                }

                if (xmlString != string.Empty)
                {
                    try
                    {
                        var xmlDocument = new System.Xml.XmlDocument();
                        // With no resolver, DTDs and external entities named in the file are not
                        // fetched while loading.
                        xmlDocument.XmlResolver = null;
                        xmlDocument.LoadXml(xmlString);

                        _usbStillCameraNames.Clear();
                        // Collects every Name element at any depth under the root's
                        // USBStillCameraName element. For
                        // <HDDDeviceProfile><USBStillCameraName><Name>X</Name></USBStillCameraName></HDDDeviceProfile>,
                        // the result is X.
                        System.Xml.XmlNodeList usbStillCameraNodes =
                            xmlDocument.SelectNodes("HDDDeviceProfile/USBStillCameraName//Name");
                        foreach (System.Xml.XmlNode node in usbStillCameraNodes)
                        {
                            _usbStillCameraNames.Add(node.InnerText);
                        }

                        _hddCamcorderNames.Clear();
                        System.Xml.XmlNodeList hddCamcorderNodes =
                            xmlDocument.SelectNodes("HDDDeviceProfile/HDDCamcorderName//Name");
                        foreach (System.Xml.XmlNode node in hddCamcorderNodes)
                        {
                            _hddCamcorderNames.Add(node.InnerText);
                        }

                        loadResult = true;
                    }
                    catch
                    {
                    }
                }
            }

            return loadResult;
        }
    }
}
