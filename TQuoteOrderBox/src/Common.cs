/*
 * Formats numbers for display and caches per-symbol point values. ConvertPLToDisplay passes a
 * profit-and-loss value to the private formatter. The formatter uses the ShortDollarGreeks setting
 * and the view model's global margin setting to choose unit-abbreviated, fixed or grouped output.
 * GreeksConvertToDisplay turns scaled integer greeks into four-decimal strings. GetPointValue
 * answers from a static dictionary and fills it from instrument info on first request.
 */
using System;
using System.Collections.Generic;
using I4Framework;
using System.Windows;

using TQuoteOrderBox.ViewModels;
using Puzzle.Predefine.Enum;
using TCoreAPI;


namespace TQuoteOrderBox
{
    public class Common
    {
        public static string ConvertPLToDisplay(decimal pl)
        {
            return ConvertToDollarGreeksString(pl);
        }


        /// <summary>
        /// These static initializers run once, when the class is first used: the unit labels come
        /// from resources with the given literals as fallback, and ShortDollarGreeks comes from
        /// UserSetting.ini under the application root, which this class never re-reads.
        /// </summary>
        private static string DisplayUnitString_100000000 = Func.GetResource("DisplayUnitString.100000000", "亿").ToString();
        private static string DisplayUnitString_10000 = Func.GetResource("DisplayUnitString.10000", "万").ToString();
        public static string ShortDollarGreeks = TCoreAPI.Util.ReadString("Common", "ShortDollarGreeks", "", Prop.AppGlobalRootPath + "UserSetting.ini", "utf-8", 1024);

        private static string ConvertToDollarGreeksString(decimal val)
        {

            try
            {
                // A value equal to long.MinValue marks missing data and shows as "-".
                if (val == long.MinValue)
                {
                    return "-";
                }

                // Only the exact setting "1" enables unit labels. Example: 250000 is at least
                // 100000, so it becomes Math.Round(25, 0), a space and the ten-thousand label;
                // 123456789 becomes 1.23 with the hundred-million label.
                if (ShortDollarGreeks == "1")
                {
                    if (Math.Abs(val) >= 100000000)         //大于1亿的显示"亿"
                    {
                        return Math.Round(val / 100000000, 2).ToString() + " " + DisplayUnitString_100000000;
                    }
                    else if (Math.Abs(val) >= 100000)      //大于10万显示"万"
                    {
                        return Math.Round(val / 10000, 0).ToString() + " " + DisplayUnitString_10000;
                    }
                    else
                    {
                        if (TQuoteOrderBoxViewModel.gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Integer)
                            return val.ToString("F0");
                        else
                            return val.ToString("F2");
                    }
                }
                else
                {
                    // N formats add culture group separators; two decimals are used unless the
                    // global setting asks for integers.
                    if (TQuoteOrderBoxViewModel.gobalSetting != null)
                    {

                        if (TQuoteOrderBoxViewModel.gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Integer)
                            return val.ToString("N0");
                        else
                            return val.ToString("N2");
                    }
                    else
                    {
                        return val.ToString("N2");
                    }
                }
            }
            catch (Exception)
            {
                // Any exception while formatting yields "---", so callers get a string instead of
                // an error.
                return "---";
            }

        }



        public static string GreeksConvertToDisplay(long greeks,int type)
        {
            try
            {
                if (greeks == long.MinValue)
                {
                    return "-";
                }
                else
                {
                    decimal t=0;
                    if (type == 1)
                    {

                        // Greeks arrive scaled by 10^10, and type 1 is divided again by
                        // delta_multiple. Example: 5000000000 gives 0.5, so type 1 shows 0.0050
                        // and other types show 0.5000, with midpoints rounded away from zero.
                        t = (decimal)Math.Round((decimal)greeks / 10000000000 / delta_multiple, 4, System.MidpointRounding.AwayFromZero);
                        
                        return string.Format("{0:F" + 4 + "}", t);
                    }
                    else

                    {
                        t = (decimal)Math.Round((decimal)greeks / 10000000000, 4, System.MidpointRounding.AwayFromZero);
                        return string.Format("{0:F" + 4 + "}", t);
                    }
                }
            }
            catch
            {
                return "---";
            }

        }

        /// <summary>
        /// Public and mutable, and read on every type 1 conversion, so changing it affects all
        /// later output.
        /// </summary>
        public static decimal delta_multiple = 100;

        public static Dictionary<string, decimal> dict_PointValue = new Dictionary<string, decimal>();

        public static decimal GetPointValue(string symbol)
        {
            decimal pointValue;
            if (dict_PointValue.TryGetValue(symbol, out pointValue))
            {
                return pointValue;
            }
            string str = Util.GetSingleInstrumentInfo("6", symbol);

            // A failed parse leaves 0, which like any non-positive value falls back to 1 without
            // being cached, so the lookup repeats on the next call; only positive values are
            // stored.
            pointValue = 0; 
            decimal.TryParse(str, out pointValue);
            if (pointValue <= 0)
            {
                pointValue = 1;
            }
            else
            {
                dict_PointValue[symbol] = pointValue;
            }
            return pointValue;
        }


    }
}
