/*
 * Formats profit-and-loss and Greek values as display strings. ConvertPLToDisplay simply passes
 * through to ConvertToDollarGreeksString. That method's output depends on the ShortDollarGreeks
 * setting and on the view model's global margin integer setting. GreeksConvertToDisplay turns raw
 * fixed-point longs into strings with four decimals. Both methods treat long.MinValue as "no
 * value" and show "-", and return "---" if formatting throws.
 */
using I4Framework;
using System;
using TCoreAPI;

namespace DeltaSpiritLevel
{
    public class Common
    {
        /// <summary>
        /// 转化为以亿、万为单位的显示字符串
        /// </summary>
        public static string ConvertPLToDisplay(decimal pl)
        {
            return ConvertToDollarGreeksString(pl);
        }

        /// <summary>
        /// Unit labels come from resources, with the Chinese labels as fallbacks when the resource
        /// is absent.
        /// </summary>
        static string DisplayUnitString_100000000 = Func.GetResource("DisplayUnitString.100000000", "亿").ToString();
        static string DisplayUnitString_10000 = Func.GetResource("DisplayUnitString.10000", "万").ToString();
        /// <summary>
        /// Extra divisor applied only to Delta in GreeksConvertToDisplay; being public and static,
        /// any change affects every later Delta display.
        /// </summary>
        public static  decimal delta_multiple = 100;
        static string ConvertToDollarGreeksString(decimal val)
        {
            try
            {
                if (val == long.MinValue)
                {
                    return "-";
                }
                // In the short form, 250000000 becomes 2.5 plus the hundred-million unit and
                // 123456 becomes 12 plus the ten-thousand unit. Values below 100000 stay plain
                // numbers, so the ten-thousand unit appears only from 100000 up.
                if (ShortDollarGreeks == "1")
                {
                    if (Math.Abs(val) >= 100000000)
                    {
                        return Math.Round(val / 100000000, 2) + " " + DisplayUnitString_100000000;
                    }
                    else if (Math.Abs(val) >= 100000)
                    {
                        return Math.Round(val / 10000, 0) + " " + DisplayUnitString_10000;
                    }
                    else
                    {
                        if (ViewModels.DeltaSpiritLevelViewModel.gobalSetting.MarginIsIntegerType == Puzzle.Predefine.Enum.MarginIsIntegerTypeEnum.INTEGER)
                        {
                            return val.ToString("F0");
                        }
                        else
                        {
                            return val.ToString("F2");
                        }
                    }
                }
                else
                {
                    // The long form adds group separators, e.g. N2 turns 1234.5 into 1,234.50
                    // under an English culture.
                    if (ViewModels.DeltaSpiritLevelViewModel.gobalSetting.MarginIsIntegerType == Puzzle.Predefine.Enum.MarginIsIntegerTypeEnum.INTEGER)
                    {
                        return val.ToString("N0");
                    }
                    else
                    {
                        return val.ToString("N2");
                    }
                }
            }
            catch (Exception)
            {
                return "---";
            }
        }

        /// <param name="greeks"></param>
        /// <param name="type">1=Delta，2=其他</param>
        public static string GreeksConvertToDisplay(long greeks, int type)
        {
            string s;
            try
            {
                if (greeks == long.MinValue)
                {
                    s = "-";
                }
                else
                {
                    decimal value;

                    if (type == 1)
                    {
                        // Raw values carry ten implied decimals, and Delta is also divided by
                        // delta_multiple. For example, 12345000000 gives 1.2345 / 100 = 0.012345,
                        // which is shown as 0.0123.
                        value = Math.Round((decimal)greeks / (decimal)10000000000 / delta_multiple, 4, MidpointRounding.AwayFromZero);
                        s = string.Format("{0:F" + 4.ToString() + "}", value);
                        return s;
                    }
                    {
                        // Reached for any type other than 1, because the Delta branch always
                        // returns first; 12345000000 shows as 1.2345.
                        value = Math.Round((decimal)greeks / (decimal)10000000000, 4, MidpointRounding.AwayFromZero);
                        s = string.Format("{0:F" + 4.ToString() + "}", value);
                        return s;
                    }
                }
            }
            catch
            {
                s = "---";
            }

            return s;
        }

        /// <summary>
        /// Read once from UserSetting.ini under the application root when the class is initialized.
        /// Only the exact value "1" turns on the short form.
        /// </summary>
        public static string ShortDollarGreeks = Util.ReadString("Common", "ShortDollarGreeks", "", Prop.AppGlobalRootPath + "UserSetting.ini");
    }
}
