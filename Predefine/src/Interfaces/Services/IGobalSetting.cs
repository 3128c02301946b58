using System.Collections.Generic;
using System.ComponentModel;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;

namespace Puzzle.Predefine.Interfaces.Services
{
    /// <summary>
    /// The user's platform-wide display and trading settings, shared by every widget; raises
    /// PropertyChanged when one changes.
    /// </summary>
    public interface IGobalSetting : INotifyPropertyChanged
    {
        int ATMStraddleDisplayType { get; set; }
        int AvgPriceShowDigitLength { get; }
        int BDMode { get; set; }
        Dictionary<string, int> BreakRefMultiple { get; }
        Dictionary<string, decimal> BreakRefPercent { get; }
        int DeltaDisplayType { get; set; }
        string GreeksList { get; set; }
        bool HasOG { get; set; }
        bool HasTG { get; set; }
        int IVDisplayType { get; set; }
        int LeftDayType { get; set; }
        MarginIsIntegerTypeEnum MarginIsIntegerType { get; }
        OrderBoxClickTypeEnum OrderBoxClickType { get; }
        /// <summary>
        /// The order box the user opens from a quote or position.
        /// </summary>
        MenuGroupItems OrderBoxType { get; }
        QuoteTypeEnum QuoteType { get; }
        string ReplayDataType { get; set; }
        string ReplaySpeed { get; set; }
        int ShortDollarGreeks { get; }
        Dictionary<string, List<decimal>> TASPriceLimit { get; }
        List<int> TechnologyChartAutoRefreshSeconds { get; }
        int TechnologyChartSmoothPointCount { get; }
        int UseDirectX { get; set; }
        Dictionary<string, string> WidgetPermission { get; }
        int TimeToUnSub { get; }
        int WingModel { get; set; }

        void ClearAvgPriceShowDigitLength();
        void ClearMarginIsIntegerType();
        void ClearOrderBoxClickType();
        void ClearShortDollarGreeks();
        object GetResource(string key, string defaultValue);
        string GetServerDate();
        string GetServerTime();
        /// <summary>
        /// The user's permission for a widget: "" or "0" means none.
        /// </summary>
        string GetWidgetPermission(string widgetName);
    }
}
