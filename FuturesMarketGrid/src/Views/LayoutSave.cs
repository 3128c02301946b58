using Predefine.Domains.Infrastructure.ConfigData;

namespace FuturesMarketGrid.Views
{
    /// <summary>
    /// Saved state of one grid (FuturesMarketGridView.GetSettingString/SetSettingString): the shown
    /// classes as JSON, the tab tag, the lock flag ("1"/"0") and the locked account.
    /// </summary>
    public class LayoutSave : ConfigJsonData
    {
        public string Data { get; set; }
        public string Tag { get; set; }
        public string IsLockAccount { get; set; }
        public string LockAccMask { get; set; }
    }
}
