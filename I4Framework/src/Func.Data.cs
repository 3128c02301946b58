using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using I4Framework.Serializable;

namespace I4Framework
{
    /// <summary>
    /// Persistent data and properties, each kept as &lt;property key value&gt; elements in an XML file:
    /// global permanent data in &lt;AppRootPath&gt;I4Framework.PermanentData.xml (shared by all apps);
    /// the app's permanent data in I4Framework.PermanentData.xml of its user folder (AppUsersRootPath);
    /// the app's common properties in I4Framework.App.xml of that folder, their defaults in the app's
    /// I4Framework.App.xpl beside its exe; the component's own properties in I4Framework.AppProperty.xml of AppUsersPath.
    /// The bool argument re-reads the file first (another process may have written it).
    /// </summary>
    public static partial class Func
    {
        private const string PermanentDataFile = "I4Framework.PermanentData.xml";
        private static readonly object dataLock = new object();
        private static readonly Dictionary<string, Property<string, string>> files = new Dictionary<string, Property<string, string>>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, object> globalData = new Dictionary<string, object>();

        private static string GlobalPermanentDataPath { get { return Prop.AppRootPath + PermanentDataFile; } }
        private static string AppPermanentDataPath { get { return Prop.AppUsersRootPath + PermanentDataFile; } }
        private static string AppCommonPropertyPath { get { return Prop.AppUsersRootPath + "I4Framework.App.xml"; } }
        private static string AppCommonDefaultPropertyPath { get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/') + Path.DirectorySeparatorChar + "I4Framework.App.xpl"; } }
        private static string AppPropertyPath { get { return Prop.AppUsersPath + "I4Framework.AppProperty.xml"; } }

        private static Property<string, string> Load(string path, bool reload)
        {
            Property<string, string> map;
            if (!reload && files.TryGetValue(path, out map))
                return map;
            map = new Property<string, string>();
            try
            {
                if (File.Exists(path))
                    using (XmlReader reader = XmlReader.Create(path))
                        map.ReadXml(reader);
            }
            catch (Exception ex)
            {
                SystemLogger(Define.LogStatus.ERROR, null, "Read " + path + ": " + ex.Message);
            }
            files[path] = map;
            return map;
        }

        private static string Read(string path, string key, string defaultValue, bool reload)
        {
            lock (dataLock)
            {
                string value;
                return key != null && Load(path, reload).TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        /// <summary>Sets the key and saves the file, keeping the other elements and attributes that it holds.</summary>
        private static void Write(string path, string key, string value, bool reload)
        {
            lock (dataLock)
            {
                Load(path, reload)[key] = value ?? "";
                XmlDocument doc = new XmlDocument();
                if (File.Exists(path))
                    doc.Load(path);
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
                    doc.AppendChild(doc.CreateElement("properties"));
                }
                XmlElement entry = null;
                foreach (XmlElement element in doc.GetElementsByTagName("property"))
                    if (element.GetAttribute("key") == key)
                        entry = element;
                if (entry == null)
                {
                    entry = doc.CreateElement("property");
                    entry.SetAttribute("key", key);
                    doc.DocumentElement.AppendChild(entry);
                }
                entry.SetAttribute("value", value ?? "");
                using (XmlTextWriter writer = new XmlTextWriter(path, Encoding.UTF8) { Formatting = Formatting.Indented })
                    doc.Save(writer);
            }
        }

        /// <summary>isEncryptRequired: the values are kept plain in the file, so it changes nothing here.</summary>
        public static string GetAppGlobalPermanentData(string key, string defaultValue = "", bool reload = false, bool isEncryptRequired = false)
        {
            return Read(GlobalPermanentDataPath, key, defaultValue, reload);
        }

        public static void SetAppGlobalPermanentData(string key, string value)
        {
            Write(GlobalPermanentDataPath, key, value, true);
        }

        public static string GetAppPermanentData(string key, string defaultValue = "", bool reload = false)
        {
            return Read(AppPermanentDataPath, key, defaultValue, reload);
        }

        public static void SetAppPermanentData(string key, string value)
        {
            Write(AppPermanentDataPath, key, value, false);
        }

        /// <summary>The user's value, else the app's default from its xpl, else defaultValue.</summary>
        public static object GetAppCommonProperty(string key, object defaultValue = null, bool reload = false)
        {
            return Read(AppCommonPropertyPath, key, null, reload) ?? GetAppCommonDefaultProperty(key, defaultValue);
        }

        /// <summary>A common property of the app whose user folder is usersRootPath (the app manager's: Users\ of the
        /// install root), read afresh from its file, since that app's process writes it.</summary>
        public static object GetAppCommonProperty(string key, object defaultValue, string usersRootPath)
        {
            return Read(usersRootPath + "I4Framework.App.xml", key, null, true) ?? defaultValue;
        }

        public static void SetAppCommonProperty(string key, string value, bool reload = false, object sender = null)
        {
            Write(AppCommonPropertyPath, key, value, reload);
        }

        public static object GetAppCommonDefaultProperty(string key, object defaultValue = null)
        {
            return (object)Read(AppCommonDefaultPropertyPath, key, null, false) ?? defaultValue;
        }

        public static object GetAppProperty(string key, object defaultValue = null, bool reload = false)
        {
            return Read(AppPropertyPath, key, null, reload) ?? defaultValue;
        }

        public static void SetAppProperty(string key, string value)
        {
            Write(AppPropertyPath, key, value, false);
        }

        /// <summary>Drops the cached common properties (true) or the component's properties and data (false), so the
        /// next read comes from the files.</summary>
        public static void ReloadComponentProperty(bool common)
        {
            lock (dataLock)
            {
                if (common)
                {
                    files.Remove(AppCommonPropertyPath);
                    files.Remove(AppCommonDefaultPropertyPath);
                }
                else
                {
                    files.Remove(AppPropertyPath);
                    files.Remove(AppPermanentDataPath);
                }
            }
        }

        public static void ReloadAppCommonProperty()
        {
            ReloadComponentProperty(true);
        }

        /// <summary>Objects the app's parts share in memory, such as the quote API.</summary>
        public static object GetGlobalData(string key)
        {
            lock (globalData)
            {
                object value;
                return globalData.TryGetValue(key, out value) ? value : null;
            }
        }

        /// <summary>The same in-memory data, as the order box reads it.</summary>
        public static object GetClientGlobalData(string key)
        {
            return GetGlobalData(key);
        }

        /// <summary>The text of the element at the dotted path (e.g. "Interface.Menu") of the client configuration file
        /// &lt;AppRootPath&gt;fileName; "" when the file or the element is missing.</summary>
        public static string GetClientConfigData(string fileName, string path)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(Prop.AppRootPath + fileName);
                XmlNode node = doc.DocumentElement;
                foreach (string name in path.Split('.'))
                    node = node?.SelectSingleNode(name);
                return node?.InnerText ?? "";
            }
            catch (Exception ex) when (ex is IOException || ex is XmlException)
            {
                return "";
            }
        }

        public static void SetGlobalData(string key, object value)
        {
            lock (globalData)
                globalData[key] = value;
        }
    
        /// <summary>The profile kept under key in the program-wide settings file (&lt;AppGlobalRootPath&gt;Global.ini,
        /// section Global, where the workspace writes it); "" when there is none. The profile id names whose profile
        /// it is; one machine keeps one.</summary>
        public static string GetProfile(string key, string profileId)
        {
            string path = Prop.AppGlobalRootPath + "Global.ini";
            if (!File.Exists(path))
                return "";
            bool inSection = false;
            foreach (string raw in File.ReadAllLines(path, System.Text.Encoding.UTF8))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    inSection = line.Substring(1, line.Length - 2).Trim().Equals("Global", StringComparison.OrdinalIgnoreCase);
                else if (inSection && line.IndexOf('=') > 0 && line.Substring(0, line.IndexOf('=')).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(line.IndexOf('=') + 1).Trim();
            }
            return "";
        }

        /// <summary>Sets key=value in a properties file of key=value lines (such as an app's GlobalProperties.ini),
        /// replacing the key's line or adding one; the file and its folder are created when missing.</summary>
        public static void SaveIniFile(string path, string key, string value)
        {
            List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path, Encoding.UTF8)) : new List<string>();
            int index = lines.FindIndex(l => l.IndexOf('=') > 0 && l.Substring(0, l.IndexOf('=')).Trim().Equals(key, StringComparison.OrdinalIgnoreCase));
            if (index >= 0)
                lines[index] = key + "=" + value;
            else
                lines.Add(key + "=" + value);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, lines.ToArray(), Encoding.UTF8);
        }
}
}
