using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Puzzle.Predefine.Domains.Services
{
    /// <summary>Where a settings file named without a folder is looked for: the program's own folder.</summary>
    public enum TITLE_MODE { OWNER_ID }

    /// <summary>
    /// The key/value entries of a settings file (AppInfo.xml, I4Framework.PermanentData.xml): elements named
    /// entryName with "key" and "value" attributes, read when looked up.
    /// </summary>
    public class XmlDictionary
    {
        private readonly string _path;
        private readonly XName _entryName;

        public XmlDictionary(string folder, string fileName, XName entryName)
        {
            _path = Path.Combine(folder ?? string.Empty, fileName);
            _entryName = entryName;
        }

        public XmlDictionary(string fileName, string entryName, TITLE_MODE mode)
            : this(AppDomain.CurrentDomain.BaseDirectory, fileName, entryName)
        {
        }

        /// <summary>The value of the entry with this key; null when the file or the entry is missing.</summary>
        public string LookupXml(string key)
        {
            if (!File.Exists(_path)) return null;
            return XDocument.Load(_path).Descendants(_entryName)
                .Where(e => (string)e.Attribute("key") == key)
                .Select(e => (string)e.Attribute("value"))
                .FirstOrDefault();
        }
    }
}
