/*
 * Shared constants: a palette of fifteen opaque default line colors, a price scale factor, two
 * name prefixes, and the path of UserSetting.ini in the entry executable's folder. The palette and
 * the path are computed once, when the class is first used.
 */
using System.IO;
using System.Reflection;
using System.Windows.Media;

namespace IntercommoditySpread.Utilities
{
    public static class GlobalDefine
    {
        public static Color[] DEFAULT_COLORS = new[]
        {
            (Color)ColorConverter.ConvertFromString("#FF61CC6B"),
            (Color)ColorConverter.ConvertFromString("#FF2196f3"),
            (Color)ColorConverter.ConvertFromString("#FFff3a00"),
            (Color)ColorConverter.ConvertFromString("#FFff6d00"),
            (Color)ColorConverter.ConvertFromString("#FF26c6da"),
            (Color)ColorConverter.ConvertFromString("#FFfbc02d"),
            (Color)ColorConverter.ConvertFromString("#FF673ab7"),
            (Color)ColorConverter.ConvertFromString("#FFaa00ff"),
            (Color)ColorConverter.ConvertFromString("#FF4caf50"),
            (Color)ColorConverter.ConvertFromString("#FF00bfa5"),
            (Color)ColorConverter.ConvertFromString("#FFff5252"),
            (Color)ColorConverter.ConvertFromString("#FFf48fb1"),
            (Color)ColorConverter.ConvertFromString("#FF82b1ff"),
            (Color)ColorConverter.ConvertFromString("#FF902525"),
            (Color)ColorConverter.ConvertFromString("#FF0B7BAF"),
        };

        //T4级别的价格都要放大10^10倍
        public static decimal TCORE_PRICE => 10000000000;

        /// <summary>
        /// Fixed prefix text; the two prefixes differ only in their last segment.
        /// </summary>
        public static string GREEKS_HEADER => "TC.SP.Algo.IntercommoditySpread.GREEKS.";
        public static string SPREAD_HEADER => "TC.SP.Algo.IntercommoditySpread.SPREAD.";
        /// <summary>
        /// Built from the entry assembly's directory plus a backslash and the file name.
        /// </summary>
        public static string USER_SETTING_PATH { get; } = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\UserSetting.ini";
    }
}
