using System;
using System.Collections.Generic;

namespace ReadINI
{
    /// <summary>
    /// The brokers' own texts for the trading core's "ERRCODE_broker(code)" messages, read once
    /// from ErrCode.ini next to the program: one section per broker id, "code=text" inside.
    /// </summary>
    public static class ErrCode
    {
        public static Dictionary<string, Dictionary<string, string>> dict_broker_errCode = Load(ReadINIReadOnly.DefaultPath("ErrCode.ini"));

        public static Dictionary<string, Dictionary<string, string>> Load(string iniPath)
        {
            ReadINIReadOnly ini = new ReadINIReadOnly();
            ini.Open(iniPath);
            var table = new Dictionary<string, Dictionary<string, string>>();
            foreach (string broker in ini.Sections)
            {
                var codes = new Dictionary<string, string>();
                foreach (var entry in ini.Entries(broker))
                {
                    if (!codes.ContainsKey(entry.Key))
                    {
                        codes[entry.Key] = entry.Value;
                    }
                }
                table[broker] = codes;
            }
            return table;
        }
    }
}
