/*
 * Shared settings for every widget, held in three ways. Four user settings are read lazily from
 * UserSetting.ini and cached in nullable fields until a matching Clear method resets them.
 * OrderBoxType and QuoteType are read again on every access. The rest are plain values or
 * collections that other code writes. Every setter and Clear method raises PropertyChanged, so
 * bound views pick up a change by re-reading the getter.
 */
using I4Framework;
using Prism.Mvvm;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Services;
using System;
using System.Collections.Generic;

namespace WidgetsContainer.Services
{
    /// <summary>
    /// The settings every widget shares. The user's general settings are read from UserSetting.ini when first
    /// asked for and kept until the order service clears them on the core's notice that they changed
    /// (App_AvgPriceShowDigitLength, App_MarginIsInteger, ...); the others are set by the workspace and the
    /// services as the core reports them. Each change is announced through PropertyChanged.
    /// </summary>
    public class GobalSetting : BindableBase, IGobalSetting
    {
        /// <summary>
        /// Null means the value has not been read yet: the getter fills it from the file on first
        /// use, and the Clear method sets it back to null so the next read goes to the file again.
        /// </summary>
        private int? avgPriceShowDigitLength;
        private MarginIsIntegerTypeEnum? marginIsIntegerType;
        private OrderBoxClickTypeEnum? orderBoxClickType;
        private int? shortDollarGreeks;
        private int atmStraddleDisplayType, bdMode, deltaDisplayType, ivDisplayType, leftDayType, useDirectX, wingModel;
        private string greeksList = "", replayDataType = "", replaySpeed = "";
        private bool hasOG, hasTG;

        private static string UserSettingPath { get { return Prop.AppGlobalRootPath + "UserSetting.ini"; } }

        /// <summary>
        /// The TryParse result is ignored, so a missing key (default "0") and text that does not
        /// parse both give 0; for example "abc" yields 0.
        /// </summary>
        private static int ReadInt(string section, string key)
        {
            int.TryParse(TCoreAPI.Util.ReadString(section, key, "0", UserSettingPath), out int value);
            return value;
        }

        /// <summary>
        /// The assignment inside ?? reads the file once and stores the result. If the file holds
        /// "3", the first call stores and returns 3, and later calls skip the file until
        /// ClearAvgPriceShowDigitLength runs.
        /// </summary>
        public int AvgPriceShowDigitLength { get { return (int)(avgPriceShowDigitLength ?? (avgPriceShowDigitLength = ReadInt("AppManager", "AvgPriceShowDigitLength"))); } }
        /// <summary>
        /// The int is cast to the enum without a range check, so a number with no named member
        /// passes through unchanged.
        /// </summary>
        public MarginIsIntegerTypeEnum MarginIsIntegerType { get { return (MarginIsIntegerTypeEnum)(marginIsIntegerType ?? (marginIsIntegerType = (MarginIsIntegerTypeEnum)ReadInt("AppManager", "MarginIsInteger"))); } }
        public OrderBoxClickTypeEnum OrderBoxClickType { get { return (OrderBoxClickTypeEnum)(orderBoxClickType ?? (orderBoxClickType = (OrderBoxClickTypeEnum)ReadInt("AppManager", "OrderBoxClickType"))); } }
        public int ShortDollarGreeks { get { return (int)(shortDollarGreeks ?? (shortDollarGreeks = ReadInt("Common", "ShortDollarGreeks"))); } }

        /// <summary>The order box the widgets open: the [AppManager] OrderBoxType setting the app manager's general
        /// setting writes (else its permanent data), "0" type one the order ticket, "1" type two the flash order box.</summary>
        public MenuGroupItems OrderBoxType
        {
            // Nothing is cached here, so a changed file is seen on the next read. For example, an
            // empty entry falls back to the permanent data "0", which gives OrderTicket; any value
            // other than "1" gives OrderTicket.
            get
            {
                string value = TCoreAPI.Util.ReadString("AppManager", "OrderBoxType", "", UserSettingPath);
                if (string.IsNullOrEmpty(value)) value = Func.GetAppGlobalPermanentData("OrderBoxType", "0");
                return value == "1" ? MenuGroupItems.FlashOrderBoxView : MenuGroupItems.OrderTicket;
            }
        }

        /// <summary>The kind of quotes this run shows (the QuoteType of the program's permanent data).</summary>
        public QuoteTypeEnum QuoteType
        {
            get
            {
                // Enum.TryParse accepts either a member name or a number; text it cannot parse
                // gives QuoteTypeEnum.Default.
                string value = Func.GetAppGlobalPermanentData("QuoteType", "0");
                return Enum.TryParse(value, out QuoteTypeEnum type) ? type : QuoteTypeEnum.Default;
            }
        }

        /// <summary>
        /// Clearing first and then raising PropertyChanged means listeners that re-read the getter
        /// trigger a fresh read of the file.
        /// </summary>
        public void ClearAvgPriceShowDigitLength() { avgPriceShowDigitLength = null; RaisePropertyChanged(nameof(AvgPriceShowDigitLength)); }
        public void ClearMarginIsIntegerType() { marginIsIntegerType = null; RaisePropertyChanged(nameof(MarginIsIntegerType)); }
        public void ClearOrderBoxClickType() { orderBoxClickType = null; RaisePropertyChanged(nameof(OrderBoxClickType)); }
        public void ClearShortDollarGreeks() { shortDollarGreeks = null; RaisePropertyChanged(nameof(ShortDollarGreeks)); }

        /// <summary>
        /// SetProperty raises PropertyChanged only when the new value differs from the stored one.
        /// </summary>
        public int ATMStraddleDisplayType { get { return atmStraddleDisplayType; } set { SetProperty(ref atmStraddleDisplayType, value); } }
        public int BDMode { get { return bdMode; } set { SetProperty(ref bdMode, value); } }
        public int DeltaDisplayType { get { return deltaDisplayType; } set { SetProperty(ref deltaDisplayType, value); } }
        public int IVDisplayType { get { return ivDisplayType; } set { SetProperty(ref ivDisplayType, value); } }
        public int LeftDayType { get { return leftDayType; } set { SetProperty(ref leftDayType, value); } }
        public int UseDirectX { get { return useDirectX; } set { SetProperty(ref useDirectX, value); } }
        public int WingModel { get { return wingModel; } set { SetProperty(ref wingModel, value); } }
        public string GreeksList { get { return greeksList; } set { SetProperty(ref greeksList, value); } }
        public string ReplayDataType { get { return replayDataType; } set { SetProperty(ref replayDataType, value); } }
        public string ReplaySpeed { get { return replaySpeed; } set { SetProperty(ref replaySpeed, value); } }
        public bool HasOG { get { return hasOG; } set { SetProperty(ref hasOG, value); } }
        public bool HasTG { get { return hasTG; } set { SetProperty(ref hasTG, value); } }

        /// <summary>
        /// These are get-only, so the reference is fixed, but other code can change the contents,
        /// and nothing here locks them.
        /// </summary>
        public Dictionary<string, int> BreakRefMultiple { get; } = new Dictionary<string, int>();
        public Dictionary<string, decimal> BreakRefPercent { get; } = new Dictionary<string, decimal>();
        public Dictionary<string, List<decimal>> TASPriceLimit { get; } = new Dictionary<string, List<decimal>>();
        public List<int> TechnologyChartAutoRefreshSeconds { get; } = new List<int>();
        public int TechnologyChartSmoothPointCount { get; set; }
        public int TimeToUnSub { get; set; }

        /// <summary>The member's widget permissions by widget name ("name" or "name,startUpParam"): "1" allowed.</summary>
        public Dictionary<string, string> WidgetPermission { get; } = new Dictionary<string, string>();

        public string GetWidgetPermission(string widgetName)
        {
            // A missing widget name gives "" rather than null, so callers can compare the result
            // without a null check.
            return WidgetPermission.TryGetValue(widgetName, out string value) ? value : "";
        }

        public object GetResource(string key, string defaultValue)
        {
            return Func.GetResource(key, defaultValue);
        }

        public string GetServerDate()
        {
            // Despite the name, this is taken from the local clock: eight digits, year first.
            return DateTime.Now.ToString("yyyyMMdd");
        }

        public string GetServerTime()
        {
            // Also the local clock, on a 24-hour format.
            return DateTime.Now.ToString("HH:mm:ss");
        }
    }
}
