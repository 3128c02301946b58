/*
 * Holds app-wide constants: a numeric factor, fixed identifier strings, and localized display
 * texts for indicator titles, style options, parameters and pane-move menu items. Every localized
 * field is a static readonly value read from TechChartModule.LanguageSupport during the class's
 * static initialization, before its fields are first used. The texts therefore reflect the
 * language loaded at that moment and keep those values if the language changes later.
 * LanguageSupport has to be ready before this class is touched; an exception during any lookup
 * surfaces as a TypeInitializationException on every later access.
 */
using System;
using System.Text;

namespace TechChart.Utilities
{
    static class GlobalDefine
    {
        /// <summary>
        /// Ten to the tenth, computed by Math.Pow at initialization and held as a double;
        /// 10,000,000,000 is exactly representable.
        /// </summary>
        public static readonly double TCORE_PRICE = Math.Pow(10, 10);

        /// <summary>
        /// The only const member, so unlike the readonly fields it is a compile-time value usable
        /// in switch cases and attribute arguments.
        /// </summary>
        public const string STRING_DEFAULT = "Default";
        /// <summary>
        /// A plain literal, not looked up through LanguageSupport, so it is identical in every
        /// language.
        /// </summary>
        public static readonly string USER_DEFINE_TITLE = "UD.AEQ.TechChart.";
        /// <summary>
        /// The two axis ids are fixed literals; unlike the TITLE_ and STYLE_ fields they never vary
        /// with language.
        /// </summary>
        public static readonly string DEFAULT_AXISID = "DefaultAxisId";     // kchart 指標的 axisId

        /// <summary>
        /// Must stay different from DEFAULT_AXISID for the two ids to be distinguishable by string
        /// comparison.
        /// </summary>
        public static readonly string VOL_AXISID = "VolumeYAxis";       // volume 的 axisId

        /// <summary>
        /// Each indicator title is the LanguageSupport text for a key of the form
        /// TechChart.Indicator.&lt;name&gt;. The key names differ from some field names, such as
        /// OI_PC_Ratio and Volume_PC_Ratio.
        /// </summary>
        public static readonly string TITLE_VOL = TechChartModule.LanguageSupport.GetString("TechChart.Indicator.Volume");
        public static readonly string TITLE_ATM_IV = TechChartModule.LanguageSupport.GetString("TechChart.Indicator.ATM_IV");
        public static readonly string TITLE_BOLL = TechChartModule.LanguageSupport.GetString("TechChart.Indicator.BOLL");      // BOLL
        public static readonly string TITLE_SMA = TechChartModule.LanguageSupport.GetString("TechChart.Indicator.SMA");       // SMA
        public static readonly string TITLE_EMA = TechChartModule.LanguageSupport.GetString("TechChart.Indicator.EMA");       // EMA
        public static readonly string TITLE_MACD = TechChartModule.LanguageSupport.GetString("TechChart.Indicator.MACD");      // MACD
        public static readonly string TITLE_DMI = TechChartModule.LanguageSupport.GetString("TechChart.Indicator.DMI");       // DMI
        public static readonly string TITLE_OI_PC_RATIO = TechChartModule.LanguageSupport.GetString("TechChart.Indicator.OI_PC_Ratio");// OI_PC_Ratio
        public static readonly string TITLE_RSI = TechChartModule.LanguageSupport.GetString("TechChart.Indicator.RSI");       // RSI
        public static readonly string TITLE_SKD = TechChartModule.LanguageSupport.GetString("TechChart.Indicator.SKD");       // Stochastic
        public static readonly string TITLE_VOL_PC_RATIO = TechChartModule.LanguageSupport.GetString("TechChart.Indicator.Volume_PC_Ratio");   // Volume_PC_Ratio
        public static readonly string TITLE_ATM_STD_TV = TechChartModule.LanguageSupport.GetString("TechChart.Indicator.ATM_STD_TV");// ATM_STD_TV
        public static readonly string TITLE_CSKEW = TechChartModule.LanguageSupport.GetString("TechChart.Indicator.CSkew");   // CSkew
        public static readonly string TITLE_PSKEW = TechChartModule.LanguageSupport.GetString("TechChart.Indicator.PSkew");   // PSkew
        public static readonly string TITLE_CTAIL = TechChartModule.LanguageSupport.GetString("TechChart.Indicator.CTail");   // CTail
        public static readonly string TITLE_PTAIL = TechChartModule.LanguageSupport.GetString("TechChart.Indicator.PTail");   // PTail
        public static readonly string TITLE_FIV = TechChartModule.LanguageSupport.GetString("TechChart.Indicator.FIV");         // FIV
        public static readonly string TITLE_SPREAD = TechChartModule.LanguageSupport.GetString("TechChart.Indicator.Spread");  // Spread 
        /// <summary>
        /// Price labels read the short keys TechChart.Open, High, Low and Close, with no sub-group.
        /// </summary>
        public static readonly string STRING_OPEN = TechChartModule.LanguageSupport.GetString("TechChart.Open");     // Open
        public static readonly string STRING_HIGH = TechChartModule.LanguageSupport.GetString("TechChart.High");     // High
        public static readonly string STRING_LOW = TechChartModule.LanguageSupport.GetString("TechChart.Low");      // Low
        public static readonly string STRING_CLOSE = TechChartModule.LanguageSupport.GetString("TechChart.Close");    // Close

        /// <summary>
        /// Style labels come from TechChart.Style.* keys. BOLL, MACD, DMI and SKD entries use a
        /// further sub-key per line of the indicator, such as BOLL.UpperBand.
        /// </summary>
        public static readonly string STYLE_FILL_COLOR = TechChartModule.LanguageSupport.GetString("TechChart.Style.FillColor");       // 漲跌K棒, 成交量
        public static readonly string STYLE_WICK_COLOR = TechChartModule.LanguageSupport.GetString("TechChart.Style.WickColor");       // K線陰陽線
        public static readonly string STYLE_LINE_THICKNESS = TechChartModule.LanguageSupport.GetString("TechChart.Style.LineThickness");  // 各指標線寬
        public static readonly string STYLE_LINE_COLOR = TechChartModule.LanguageSupport.GetString("TechChart.Style.LineColor");      // 各指標顏色
        public static readonly string STYLE_SMA = TechChartModule.LanguageSupport.GetString("TechChart.Style.SMA");             // 各指標標題
        public static readonly string STYLE_EMA = TechChartModule.LanguageSupport.GetString("TechChart.Style.EMA");
        public static readonly string STYLE_RSI = TechChartModule.LanguageSupport.GetString("TechChart.Style.RSI");
        public static readonly string STYLE_BOLL_UPPERBAND = TechChartModule.LanguageSupport.GetString("TechChart.Style.BOLL.UpperBand");
        public static readonly string STYLE_BOLL_MIDDLEBAND = TechChartModule.LanguageSupport.GetString("TechChart.Style.BOLL.MiddleBand");
        public static readonly string STYLE_BOLL_LOWERBAND = TechChartModule.LanguageSupport.GetString("TechChart.Style.BOLL.LowerBand");
        public static readonly string STYLE_MACD = TechChartModule.LanguageSupport.GetString("TechChart.Style.MACD");
        public static readonly string STYLE_MACD_HISTOGRAM = TechChartModule.LanguageSupport.GetString("TechChart.Style.MACD.Histogram");
        public static readonly string STYLE_MACD_SIGNAL = TechChartModule.LanguageSupport.GetString("TechChart.Style.MACD.Signal");
        public static readonly string STYLE_DMI_ADX = TechChartModule.LanguageSupport.GetString("TechChart.Style.DMI.ADX");
        public static readonly string STYLE_DMI_PLUSDI = TechChartModule.LanguageSupport.GetString("TechChart.Style.DMI.PlusDI");
        public static readonly string STYLE_DMI_MINUSDI = TechChartModule.LanguageSupport.GetString("TechChart.Style.DMI.MinusDI");
        public static readonly string STYLE_SKD_SK = TechChartModule.LanguageSupport.GetString("TechChart.Style.SKD.SK");
        public static readonly string STYLE_SKD_SD = TechChartModule.LanguageSupport.GetString("TechChart.Style.SKD.SD");
        public static readonly string STYLE_OI_PC_RATIO = TechChartModule.LanguageSupport.GetString("TechChart.Style.OI_PC_Ratio");
        public static readonly string STYLE_VOLUMN_PC_RATIO = TechChartModule.LanguageSupport.GetString("TechChart.Style.Volume_PC_Ratio"); 
        public static readonly string STYLE_ATM_IV = TechChartModule.LanguageSupport.GetString("TechChart.Style.ATM_IV");
        public static readonly string STYLE_SPREAD = TechChartModule.LanguageSupport.GetString("TechChart.Style.Spread");

        /// <summary>
        /// Parameter labels come from TechChart.Parameter.* keys. PARAM_SIGNAL_PERIOD reads the
        /// SignalSmoothing key rather than one named after the field.
        /// </summary>
        public static readonly string PARAM_PERIOD = TechChartModule.LanguageSupport.GetString("TechChart.Parameter.Period");            // 參數
        public static readonly string PARAM_FAST_LENGTH = TechChartModule.LanguageSupport.GetString("TechChart.Parameter.FastLength");      // 指標的參數
        public static readonly string PARAM_SLOW_LENGTH = TechChartModule.LanguageSupport.GetString("TechChart.Parameter.SlowLength");      // 指標的參數
        public static readonly string PARAM_SIGNAL_PERIOD = TechChartModule.LanguageSupport.GetString("TechChart.Parameter.SignalSmoothing");  // 指標的參數

        /// <summary>
        /// Pane move menu texts. The _NEW pair reads the *NewWindow keys and the plain pair reads
        /// the *Window keys.
        /// </summary>
        public static readonly string MOVE_UP_TO_NEW = TechChartModule.LanguageSupport.GetString("TechChart.MoveUpNewWindow");      // 上移到新窗格
        public static readonly string MOVE_DOWN_TO_NEW = TechChartModule.LanguageSupport.GetString("TechChart.MoveDownNewWindow");  // 下移到新窗格
        public static readonly string MOVE_UP = TechChartModule.LanguageSupport.GetString("TechChart.MoveUpWindow");                // 上移
        public static readonly string MOVE_DOWN = TechChartModule.LanguageSupport.GetString("TechChart.MoveDownWindow");            // 下移
    }
}
