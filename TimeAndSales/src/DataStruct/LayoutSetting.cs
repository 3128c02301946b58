/*
 * Config data record holding a layout tag, its data string and a symbol-sync flag that defaults to
 * "0".
 */
using System.Xml.Serialization;
using Predefine.Domains.Infrastructure.ConfigData;

namespace TimeAndSales.DataStruct
{
    class LayoutSetting : ConfigJsonData
    {
        public string Tag { get; set; }

        public string Data { get; set; }

        public string SyncSymbol { get; set; } = "0";
    }
}
