using System;
using System.Collections.Generic;

namespace ReadINI
{
    /// <summary>
    /// The brokers of the trade-account login (TradeAccountLoginWindow2) and the connections of
    /// each, read from global.ini next to the program. Creating one reloads the shared tables:
    /// [BrokerList] holds "broker id=display name" in display order, and a section named after each
    /// broker holds comma-separated lists SessionKey and SessionName matched by position, and an
    /// optional SessionType (e.g. SIM, Production) that the login window compares with the
    /// program's own session type.
    /// </summary>
    public class BrokerList2
    {
        public static Dictionary<string, string> dict_BrokerList = new Dictionary<string, string>();
        public static Dictionary<string, string> dict_BrokerSessionType = new Dictionary<string, string>();
        public static Dictionary<string, List<string>> dict_BrokerSessionKey = new Dictionary<string, List<string>>();
        public static Dictionary<string, List<string>> dict_BrokerSessionName = new Dictionary<string, List<string>>();

        public BrokerList2(string iniPath = null)
        {
            ReadINIReadOnly ini = new ReadINIReadOnly();
            ini.Open(iniPath ?? ReadINIReadOnly.DefaultPath("global.ini"));
            dict_BrokerList.Clear();
            dict_BrokerSessionType.Clear();
            dict_BrokerSessionKey.Clear();
            dict_BrokerSessionName.Clear();
            foreach (var broker in ini.Entries("BrokerList"))
            {
                string id = broker.Key;
                if (dict_BrokerList.ContainsKey(id))
                {
                    continue;
                }
                dict_BrokerList[id] = broker.Value;
                dict_BrokerSessionKey[id] = BrokerList.SplitList(ini.Read(id, "SessionKey"));
                dict_BrokerSessionName[id] = BrokerList.SplitList(ini.Read(id, "SessionName"));
                string sessionType = ini.Read(id, "SessionType");
                if (sessionType != "")
                {
                    dict_BrokerSessionType[id] = sessionType;
                }
            }
        }
    }
}
