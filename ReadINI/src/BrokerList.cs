using System;
using System.Collections.Generic;
using System.Linq;

namespace ReadINI
{
    /// <summary>
    /// The groups of the trading-core login (TCoreLoginWindow5) and the connections of each, read
    /// from BrokerList.ini next to the program. Creating one reloads the shared tables:
    /// [BrokerList] holds "group id=display name" in display order, and a section named after each
    /// group holds comma-separated lists SessionKey, SessionName and (optional) CertificateUrl,
    /// matched by position.
    /// </summary>
    public class BrokerList
    {
        public static Dictionary<string, string> dict_BrokerList = new Dictionary<string, string>();
        public static Dictionary<string, List<string>> dict_BrokerSessionKey = new Dictionary<string, List<string>>();
        public static Dictionary<string, List<string>> dict_BrokerSessionName = new Dictionary<string, List<string>>();
        public static Dictionary<string, List<string>> dict_CertificateUrl = new Dictionary<string, List<string>>();

        public BrokerList(string iniPath = null)
        {
            ReadINIReadOnly ini = new ReadINIReadOnly();
            ini.Open(iniPath ?? ReadINIReadOnly.DefaultPath("BrokerList.ini"));
            dict_BrokerList.Clear();
            dict_BrokerSessionKey.Clear();
            dict_BrokerSessionName.Clear();
            dict_CertificateUrl.Clear();
            foreach (var broker in ini.Entries("BrokerList"))
            {
                string id = broker.Key;
                if (dict_BrokerList.ContainsKey(id))
                {
                    continue;
                }
                dict_BrokerList[id] = broker.Value;
                dict_BrokerSessionKey[id] = SplitList(ini.Read(id, "SessionKey"));
                dict_BrokerSessionName[id] = SplitList(ini.Read(id, "SessionName"));
                string urls = ini.Read(id, "CertificateUrl");
                if (urls != "")
                {
                    dict_CertificateUrl[id] = SplitList(urls);
                }
            }
        }

        internal static List<string> SplitList(string value)
        {
            if (value == "")
            {
                return new List<string>();
            }
            return value.Split(',').Select(s => s.Trim()).ToList();
        }
    }
}
