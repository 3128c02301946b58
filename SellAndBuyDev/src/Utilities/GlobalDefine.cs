/*
 * Holds constants shared across the module: a decimal scale value, a text prefix and a default
 * colour palette.
 */
using System.Windows.Media;

namespace SellAndBuyDev.Utilities
{
    public static class GlobalDefine
    {
        /// <summary>
        /// Equal to 10^10, kept as a decimal so it is exact.
        /// </summary>
        public static decimal TCORE_PRICE => 10000000000m;

        /// <summary>
        /// A fixed prefix that other code can add a suffix to.
        /// </summary>
        public static string GREEKS_HEADER => "TC.SP.Algo.IntercommoditySpread.GREEKS.";


        /// <summary>
        /// Fifteen ARGB colours, parsed once when the class is first used. The field is a public,
        /// writable array, so any caller can replace its entries.
        /// </summary>
        public static Color[] DEFAULT_COLORS = new Color[]
        {
            (Color)ColorConverter.ConvertFromString("#FF71FF8B"),
            (Color)ColorConverter.ConvertFromString("#FF2196f3"),
            (Color)ColorConverter.ConvertFromString("#FFff3a00"),
            (Color)ColorConverter.ConvertFromString("#FFff6d00"),// orange
            (Color)ColorConverter.ConvertFromString("#FF26c6da"),
            (Color)ColorConverter.ConvertFromString("#FFfbc02d"),// 黄色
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
    }
}
