/*
 * Configuration record derived from ConfigJsonData that holds a single string Key.
 */
using Predefine.Domains.Infrastructure.ConfigData;

namespace OptionQuoteSheets
{
    class AlertSettingData : ConfigJsonData
    {
        public string Key { get; set; }
    }
}
