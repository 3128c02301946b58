using Predefine.Domains.Infrastructure.ConfigData;

namespace SpreadTrade.DataModels
{
    /// <summary>
    /// Saved layout of one spread ladder (GetSettingString/SetSettingString): the spread's key in
    /// OrderSpread.ini, the window title, the symbol-sync flag ("1"/"0") and the keypad mode.
    /// </summary>
    public class LayoutSave : ConfigJsonData
    {
        public string SpreadGuid { get; set; }

        public string Tag { get; set; }

        public string SyncSymbol { get; set; } = "0";

        public NumberSetterOperatingTypeEnum NumberSetterOperatingType { get; set; }
    }
}
