/*
 * Configuration record derived from ConfigJsonData that stores one sheet's saved choices: a tag,
 * exchange, class-type and symbol codes, an alert key, and an account-lock flag with its account
 * mask.
 */
using Predefine.Domains.Infrastructure.ConfigData;

namespace OptionQuoteSheets
{
    class LayoutSettingData : ConfigJsonData
    {
        public string Tag { get; set; }
        public string ExchangeInfoCode { get; set; }
        public string ClassTypeInfoCode { get; set; }
        public string SymbolType { get; set; }

        public string AlertKey { get; set; }

        public bool IsLockAccount { get; set; }
        public string LockAccMask { get; set; }
    }
}
