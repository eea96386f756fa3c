/*
 * Remembers, for one media device, which items were imported and the file path each was written
 * to. Entries are grouped by parent identifier in memory. Load replaces them from an XML file and
 * Save writes them back. The file is named by the MD5 hex digest of the device identifier and
 * lives in a folder taken from application settings. ItemExist reports a hit only while the
 * recorded file still exists, and drops entries whose file is gone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using Braveren.NGStudio.EditorComponents.Import.DeviceManagement.Devices;
using System.Security.Cryptography;

namespace Braveren.NGStudio.EditorComponents.Import.ItemDuplicationManagement
{
    public class DeviceDuplicationContainer
    {
        MediaDevice _device;
        /// <summary>
        /// Maps a parent identifier to its (identifier, file path) pairs; a list keeps insertion
        /// order and lets one identifier appear with different paths.
        /// </summary>
        Dictionary<String, List<KeyValuePair<String, String>>> _duplicates;
        String _destinationFolderPath;
        String _fileName;

        public DeviceDuplicationContainer(MediaDevice device)
        {
            _device = device;
            _duplicates = new Dictionary<String, List<KeyValuePair<String, String>>>();
            
            AppFramework.ISettings settings = AppFramework.PublicInterface.Get<AppFramework.ISettings>();
            _destinationFolderPath = settings.ExpandSymbolicPath("?{UserCompanyVersData}ItemDuplication/");
            // Hashing maps the device identifier to a file name made only of hex digits.
            _fileName = String.Format("{0}.xml", Encode(_device.Identifier));
        }

        private String Encode(String originalIdentifier)
        {
            MD5CryptoServiceProvider md5Provider = new MD5CryptoServiceProvider();
            byte[] asciiBytes = ASCIIEncoding.ASCII.GetBytes(originalIdentifier);
            byte[] hashBytes = md5Provider.ComputeHash(asciiBytes);

            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < hashBytes.Length; i++)
            {
                // The x2 format writes each of the 16 MD5 bytes as two lowercase hex digits, for
                // example 0x0A as 0a, for 32 characters in all.
                stringBuilder.Append(hashBytes[i].ToString("x2"));
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Creates the parent's list on first use and skips a pair only when the same identifier
        /// and path are already stored. Nothing reaches disk until Save.
        /// </summary>
        public void AddImportedItemIdentifier(String parentIdentifier, String identifier, String filePath)
        {
            if (!_duplicates.ContainsKey(parentIdentifier))
                _duplicates.Add(parentIdentifier, new List<KeyValuePair<String, String>>());
            KeyValuePair<String, String> kvp = new KeyValuePair<String, String>(identifier, filePath);
            if (!_duplicates[parentIdentifier].Contains(kvp))
                _duplicates[parentIdentifier].Add(kvp);
        }

        public bool IsMediaDeviceEqual(MediaDevice device)
        {
            return _device == device;
        }

        /// <summary>
        /// Returns false for null or empty arguments or an unknown parent. Otherwise the first pair
        /// with a matching identifier is checked: true if its file exists, or else the pair is
        /// removed from memory, so the next Save omits it.
        /// </summary>
        public bool ItemExist(String parentIdentifier, String identifier)
        {
            if (!String.IsNullOrEmpty(parentIdentifier) && !String.IsNullOrEmpty(identifier))
            {
                if (_duplicates.ContainsKey(parentIdentifier))
                {
                    KeyValuePair<String, String> keyValuePair = _duplicates[parentIdentifier].Find(x => x.Key == identifier);
                    if (File.Exists(keyValuePair.Value))
                        return true;
                    else
                        _duplicates[parentIdentifier].Remove(keyValuePair);
                }
            }
            return false;
        }

        public void Load()
        {
            // Clearing first means a missing or empty file leaves the container empty instead of
            // keeping earlier entries.
            _duplicates.Clear();

            FileInfo fileInfo = new FileInfo(String.Format(@"{0}\{1}", _destinationFolderPath, _fileName));
            if (fileInfo.Exists)
            {
                String xmlString = null;
                using (StreamReader streamReader = fileInfo.OpenText())
                {
                    xmlString = streamReader.ReadToEnd();                    
                    streamReader.Close();
                }

                if (!String.IsNullOrEmpty(xmlString))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(xmlString);

                    // Matches the layout Save writes: each child's text is the item identifier and
                    // its path attribute is the file path, with an empty string when the attribute
                    // is absent.
                    XmlNodeList parentNodeList = doc.SelectNodes("Dublicates//ParentIdentifier");
                    foreach (XmlNode parentNode in parentNodeList)
                    {
                        XmlAttribute parentIdentifierAttribute = parentNode.Attributes["id"];
                        String parentIdentifier = parentIdentifierAttribute.InnerText;                        

                        _duplicates.Add(parentIdentifier, new List<KeyValuePair<String, String>>());

                        foreach (XmlNode identifierNode in parentNode.ChildNodes)
                        {
                            XmlAttribute filePathAttribute = identifierNode.Attributes["path"];
                            String filePath = filePathAttribute != null ? filePathAttribute.InnerText : String.Empty;
                            String identifier = identifierNode.InnerText;


                            _duplicates[parentIdentifier].Add(new KeyValuePair<String, String>(identifier, filePath));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole file from memory and overwrites earlier contents, creating the
        /// settings folder first if needed.
        /// </summary>
        public void Save()
        {
            XmlDocument doc = new XmlDocument();

            XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", null, null);
            doc.AppendChild(xmldecl);

            XmlElement rootNode = doc.CreateElement("Dublicates");
            doc.AppendChild(rootNode);

            foreach (String parentIdentifier in _duplicates.Keys)
            {
                XmlElement parentIdentifierElement = doc.CreateElement("ParentIdentifier");
                parentIdentifierElement.SetAttribute("id", parentIdentifier);

                foreach (KeyValuePair<String, String> kvp in _duplicates[parentIdentifier])
                {
                    XmlElement identifierElement = doc.CreateElement("Identifier");
                    identifierElement.InnerText = kvp.Key;
                    identifierElement.SetAttribute("path", kvp.Value);
                    parentIdentifierElement.AppendChild(identifierElement);
                }
                rootNode.AppendChild(parentIdentifierElement);
            }

            if (!Directory.Exists(_destinationFolderPath))
                Directory.CreateDirectory(_destinationFolderPath);

            // The path is joined with a backslash exactly as in Load, so both resolve to the same
            // file.
            doc.Save(String.Format(@"{0}\{1}", _destinationFolderPath, _fileName));
        }
    }
}
