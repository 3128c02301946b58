/*
 * Holds the chart module's shared constants: a fixed price scale, a default name, localized labels
 * for indicators, candle fields, style entries and parameters, and the paths of two settings
 * files. Every label is fetched by key from LanguageSupport, reached through the static import of
 * SpreadTechChartModule, and static readonly fields are initialized in the order they are written.
 */
using static SpreadTechChart.SpreadTechChartModule;
using System.IO;
using System.Reflection;

namespace SpreadTechChart.Utilities
{
    /// <summary>
    /// Labels are read from LanguageSupport once, when the class is first used, so a language
    /// changed afterwards does not show here until the process restarts.
    /// </summary>
    internal static class GlobalDefine
    {
        /// <summary>
        /// Static readonly rather than const, so callers read the value at run time instead of
        /// having it copied in when they compile.
        /// </summary>
        public readonly static double TCORE_PRICE = 10000000000.0;
        /// <summary>
        /// A const, so it is compiled into each caller; it is plain text that is never passed to
        /// LanguageSupport, so it reads the same in every language.
        /// </summary>
        public const string STRING_DEFAULT = "Default";

        // 取得指標名稱
        public readonly static string TITLE_VOL = LanguageSupport.GetString("SpreadTechChart.Indicator.Volume");
        /// <summary>
        /// If any GetString call here throws, the whole type initializer fails, and every later use
        /// of GlobalDefine, the file paths included, throws TypeInitializationException.
        /// </summary>
        public readonly static string TITLE_ATM_IV = LanguageSupport.GetString("SpreadTechChart.Indicator.ATM_IV");
        public readonly static string TITLE_BOLL = LanguageSupport.GetString("SpreadTechChart.Indicator.BOLL");
        public readonly static string TITLE_SMA = LanguageSupport.GetString("SpreadTechChart.Indicator.SMA");
        public readonly static string TITLE_EMA = LanguageSupport.GetString("SpreadTechChart.Indicator.EMA");
        public readonly static string TITLE_MACD = LanguageSupport.GetString("SpreadTechChart.Indicator.MACD");
        public readonly static string TITLE_DMI = LanguageSupport.GetString("SpreadTechChart.Indicator.DMI");
        public readonly static string TITLE_OI_PC_RATIO = LanguageSupport.GetString("SpreadTechChart.Indicator.OI_PC_Ratio");
        public readonly static string TITLE_RSI = LanguageSupport.GetString("SpreadTechChart.Indicator.RSI");
        public readonly static string TITLE_SKD = LanguageSupport.GetString("SpreadTechChart.Indicator.SKD");
        public readonly static string TITLE_VOL_PC_RATIO = LanguageSupport.GetString("SpreadTechChart.Indicator.Volume_PC_Ratio");

        // 取得蠟燭圖K棒文字
        public readonly static string STRING_OPEN = LanguageSupport.GetString("SpreadTechChart.Open");
        /// <summary>
        /// Candle field labels, each looked up under the SpreadTechChart key with the same word.
        /// </summary>
        public readonly static string STRING_HIGH = LanguageSupport.GetString("SpreadTechChart.High");
        public readonly static string STRING_LOW = LanguageSupport.GetString("SpreadTechChart.Low");
        public readonly static string STRING_CLOSE = LanguageSupport.GetString("SpreadTechChart.Close");

        public readonly static string STYLE_FILL_COLOR = LanguageSupport.GetString("SpreadTechChart.Style.FillColor");
        public readonly static string STYLE_WICK_COLOR = LanguageSupport.GetString("SpreadTechChart.Style.WickColor");
        public readonly static string STYLE_LINE_THICKNESS = LanguageSupport.GetString("SpreadTechChart.Style.LineThickness");
        public readonly static string STYLE_LINE_COLOR = LanguageSupport.GetString("SpreadTechChart.Style.LineColor");
        public readonly static string STYLE_SMA = LanguageSupport.GetString("SpreadTechChart.Style.SMA");
        public readonly static string STYLE_EMA = LanguageSupport.GetString("SpreadTechChart.Style.EMA");
        public readonly static string STYLE_RSI = LanguageSupport.GetString("SpreadTechChart.Style.RSI");
        public readonly static string STYLE_BOLL_UPPERBAND = LanguageSupport.GetString("SpreadTechChart.Style.BOLL.UpperBand");
        public readonly static string STYLE_BOLL_MIDDLEBAND = LanguageSupport.GetString("SpreadTechChart.Style.BOLL.MiddleBand");
        public readonly static string STYLE_BOLL_LOWERBAND = LanguageSupport.GetString("SpreadTechChart.Style.BOLL.LowerBand");
        public readonly static string STYLE_MACD = LanguageSupport.GetString("SpreadTechChart.Style.MACD");
        public readonly static string STYLE_MACD_HISTOGRAM = LanguageSupport.GetString("SpreadTechChart.Style.MACD.Histogram");
        public readonly static string STYLE_MACD_SIGNAL = LanguageSupport.GetString("SpreadTechChart.Style.MACD.Signal");
        /// <summary>
        /// IndicatorDataParser.ParseToDMI uses these three translated texts as its dictionary keys,
        /// so readers must look up with these fields, not literal text; if two of them translate to
        /// the same text, the later indexer assignment there overwrites the earlier series.
        /// </summary>
        public readonly static string STYLE_DMI_ADX = LanguageSupport.GetString("SpreadTechChart.Style.DMI.ADX");
        public readonly static string STYLE_DMI_PLUSDI = LanguageSupport.GetString("SpreadTechChart.Style.DMI.PlusDI");
        public readonly static string STYLE_DMI_MINUSDI = LanguageSupport.GetString("SpreadTechChart.Style.DMI.MinusDI");
        /// <summary>
        /// ParseToSKD keys its result by the literal texts "SK" and "SD", not by these two fields.
        /// </summary>
        public readonly static string STYLE_SKD_SK = LanguageSupport.GetString("SpreadTechChart.Style.SKD.SK");
        public readonly static string STYLE_SKD_SD = LanguageSupport.GetString("SpreadTechChart.Style.SKD.SD");
        public readonly static string STYLE_OI_PC_RATIO = LanguageSupport.GetString("SpreadTechChart.Style.OI_PC_Ratio");
        /// <summary>
        /// Read from the key ending in Volume_PC_Ratio, despite the field's spelling.
        /// </summary>
        public readonly static string STYLE_VOLUMN_PC_RATIO = LanguageSupport.GetString("SpreadTechChart.Style.Volume_PC_Ratio");
        public readonly static string STYLE_ATM_IV = LanguageSupport.GetString("SpreadTechChart.Style.ATM_IV");

        /// <summary>
        /// Parameter labels; PARAM_SIGNAL_PERIOD is read from the SignalSmoothing key.
        /// </summary>
        public readonly static string PARAM_PERIOD = LanguageSupport.GetString("SpreadTechChart.Parameter.Period");
        public readonly static string PARAM_FAST_LENGTH = LanguageSupport.GetString("SpreadTechChart.Parameter.FastLength");
        public readonly static string PARAM_SLOW_LENGTH = LanguageSupport.GetString("SpreadTechChart.Parameter.SlowLength");
        public readonly static string PARAM_SIGNAL_PERIOD = LanguageSupport.GetString("SpreadTechChart.Parameter.SignalSmoothing");

        // 檔案路徑
        public readonly static string ORDER_SPREAD_PATH = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\OrderSpread.ini";
        /// <summary>
        /// Both settings files sit in the entry executable's folder, not in a per-user folder. This
        /// needs a managed entry assembly; without one GetEntryAssembly is null and the class
        /// cannot be initialized.
        /// </summary>
        public readonly static string USER_SETTING_PATH = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\UserSetting.ini";
    }
}
