/*
 * Turns quote values into display strings and passes quote-API lookups, custom topics and
 * subscription requests through for the RenneTix quote service. Most Greeks-style inputs arrive as
 * longs multiplied by 10,000,000,000, with long.MinValue meaning no value. The converters scale
 * these back, round them and cache the formatted text in _dctGreeksConvertToDsp, a map shared by
 * GreeksConvertToDisplay, IVConvertToDisplay and CPIVToCPSkew. Display choices come from
 * ShortDollarGreeks and _gobalSetting, and QuoteAPI_OnSetTopic reloads those settings from their
 * topics before forwarding the topic to OnSetTopic subscribers. Lookups call _quoteApi directly,
 * while subscribe and unsubscribe requests are queued on SubUnsubQueue and the worker is resumed
 * only while connected.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Runtime.InteropServices.ComTypes;
using TCQuoteWrapperAPILib;
using Newtonsoft.Json;
using Prism.Events;
using Puzzle.Interfaces.Infrastructure;
using TCoreAPI;
using Puzzle.Predefine;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using I4Framework;
using static I4Framework.Define;
using Puzzle.Predefine.Enum;

namespace RenneTix
{
    /// <summary>
    /// 行情服务功能
    /// </summary>
    public partial class RenneTix : Puzzle.Predefine.Interfaces.Services.Quote.ISymbolInfoService, Puzzle.Predefine.Interfaces.Services.Quote.IQuoteService
    {
        /// <summary>
        /// 通过对最新价和前收的计算获得涨跌和涨跌幅,会自动处理最新价负值(可转换字符)
        /// 如果传入的最新价是-1，计算后会生成"-"横杠。这个函数在涨跌和涨跌幅字符释义后也会添加负值符号
        /// </summary>
        private void CalculateChangedValue(decimal dValue, decimal dYValue, out string strChanged, out string strChangedPercent, int frac = -1)
        {
            // Splits the change into an arrow-prefixed absolute text and a signed percent. For
            // example, dValue 9.5 and dYValue 10 give a change of -0.5, needAdd "-", the arrow ▼
            // and a percent of -0.5 / 10 * 100 = -5, shown as "-5.00%". Any exception sets both
            // outputs to "-", which also gives the out parameters a value.
            try
            {
                decimal dChanged = dValue - dYValue;
                string needAdd = "";
                // The percent stays "-" when the previous value is zero, because the division
                // below is then skipped.
                strChangedPercent = "-";
                // Equal values take the rising branch, so an unchanged price shows ▲ with a zero
                // amount and a percent of "0.00%".
                if (dValue < dYValue)
                {
                    needAdd = "-";
                    // A negative frac means no fixed decimal count, so the number keeps its own
                    // digits; otherwise the F format pads or rounds it to frac places.
                    if (frac < 0)
                    {
                        strChanged = string.Format("▼{0}", Math.Abs(Normalize(dChanged)));
                    }
                    else
                    {
                        strChanged = string.Format("▼{0:F" + frac + "}", Math.Abs(Normalize(dChanged)));
                    }
                }
                else
                {
                    if (frac < 0)
                    {
                        strChanged = string.Format("▲{0}", Normalize(dChanged));
                    }
                    else
                    {
                        strChanged = string.Format("▲{0:F" + frac + "}", Math.Abs(Normalize(dChanged)));
                    }
                }

                // Guards the division; a zero previous value would otherwise throw
                // DivideByZeroException and send both outputs to the catch.
                if (dYValue != 0)
                {
                    decimal dChangedPercent = dChanged / dYValue * 100;
                    // The sign comes from needAdd and the size from Math.Abs, so the percent
                    // always has two decimals: 10.3 against 10 gives 0.3 / 10 * 100 = 3, shown as
                    // "3.00%".
                    strChangedPercent = string.Format("{0}{1:0.00}%", needAdd, Math.Abs(dChangedPercent));
                }
            }
            catch (Exception)
            {
                strChanged = "-";
                strChangedPercent = "-";
            }
        }

        /// <summary>
        /// 转换数量大小(继续加速版)
        /// </summary>
        /// <param name="val">数值</param>
        /// <returns>字符串显示值，三个层级[万级，亿级，千万级]</returns>
        /// <description>支持扩大加速效果无法使用的千亿级(millions)</description>
        public string ConvertAmountString(long val)
        {
            // long.MinValue is the no-value sentinel and shows as an empty string.
            if (val == long.MinValue)
            {
                return "";
            }
            else
            {
                decimal tmp = (decimal)val;

                // Large values are shortened only when ShortDollarGreeks is exactly "1". Any other
                // setting, including an empty one, prints the full number with group separators.
                if (ShortDollarGreeks == "1")
                {
                    // Values of at least 100,000,000 in either sign are shown in units of 亿 with
                    // up to two decimals. For example, 250,000,000 becomes 2.5 followed by the
                    // text of the DisplayUnitString.100000000 resource.
                    if (Math.Abs(tmp) >= 100000000)
                    {
                        return (Math.Round(tmp / 100000000, 2)).ToString() + " " + ((string)I4Framework.Func.GetResource("DisplayUnitString.100000000", "亿")).ToString();
                    }
                    // The 万 tier starts at 100,000, not 10,000, so 99,999 still prints in full.
                    // 125,000 divides to 12.5, and Math.Round with its default banker's rounding
                    // for decimals gives 12.
                    if (Math.Abs(tmp) >= 100000)
                    {
                        return (Math.Round(tmp / 10000, 0)).ToString() + " " + ((string)I4Framework.Func.GetResource("DisplayUnitString.10000", "万")).ToString();
                    }
                }

                // N0 uses the current culture's group separator and shows no decimals.
                return tmp.ToString("N0");
            }
        }

        /// <summary>
        /// 转换美元希腊值的显示
        /// </summary>
        /// <param name="val">数值</param>
        /// <returns>字符串显示值，三个层级[万级，亿级，千万级]</returns>
        /// <description>支持扩大加速效果无法使用的千亿级(millions)</description>
        public string ConvertToDollarGreeksString(long val)
        {
            // Same sentinel rule as ConvertAmountString: long.MinValue gives "".
            if (val == long.MinValue)
            {
                return "";
            }
            else
            {
                decimal tmp;

                if (ShortDollarGreeks == "1")
                {
                    // The long holds the value times 10,000,000,000, so it is scaled back before
                    // the tier checks. For example, 2,000,000,000,000,000 becomes 200,000, falls
                    // in the 万 tier and shows as 20.
                    tmp = (decimal)val / 10000000000;

                    if (Math.Abs(tmp) >= 100000000)
                    {
                        return (Math.Round(tmp / 100000000, 2)).ToString() + " " + ((string)I4Framework.Func.GetResource("DisplayUnitString.100000000", "亿")).ToString();
                    }
                    if (Math.Abs(tmp) >= 100000)
                    {
                        return (Math.Round(tmp / 10000, 0)).ToString() + " " + ((string)I4Framework.Func.GetResource("DisplayUnitString.10000", "万")).ToString();
                    }

                    // Below the tiers, the margin integer setting chooses zero or two decimals;
                    // the F formats add no group separators.
                    if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Yes)
                    {
                        return tmp.ToString("F0");
                    }
                    return tmp.ToString("F2");
                }

                // Without the short setting the same scaling applies, but the N formats add group
                // separators.
                tmp = ((decimal)val / 10000000000);
                if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Yes)
                {
                    return tmp.ToString("N0");
                }
                return tmp.ToString("N2");
            }
        }

        /// <summary>
        /// 转换美元希腊值的显示。+Net，+Exposure类需要大小判断
        /// </summary>
        public string ConvertToDollarGreeksString(decimal val)
        {
            // The decimal is treated as already scaled, so it is not divided by 10,000,000,000.
            // Comparing it with long.MinValue keeps the same no-value sentinel as the long
            // overload.
            if (val == long.MinValue)
            {
                return "";
            }
            else
            {

                // From here the tiers and the decimal choice match the long overload, applied to
                // the unscaled value.
                if (ShortDollarGreeks == "1")
                {
                    if (Math.Abs((decimal)val) >= 100000000)
                    {
                        return (Math.Round(val / 100000000, 2)).ToString() + " " + ((string)I4Framework.Func.GetResource("DisplayUnitString.100000000", "亿")).ToString();
                    }
                    if (Math.Abs((decimal)val) >= 100000)
                    {
                        return (Math.Round(val / 10000, 0)).ToString() + " " + ((string)I4Framework.Func.GetResource("DisplayUnitString.10000", "万")).ToString();
                    }

                    if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Yes)
                    {
                        return val.ToString("F0");
                    }
                    return val.ToString("F2");
                }
                if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Yes)
                {
                    return val.ToString("N0");
                }
                return val.ToString("N2");
            }
        }

        /// <summary>
        /// 转换美元希腊值的显示，支持IE传值类似6500000000.000000000
        /// </summary>
        public string ConvertToDollarGreeksString(string val)
        {
            // Null or empty text gives "", the same as the sentinel in the numeric overloads.
            if (string.IsNullOrEmpty(val))
            {
                return "";
            }
            else
            {

                // NumberStyles.Float with the invariant culture accepts a sign, a dot as decimal
                // point and an exponent, but not group separators. So "6500000000.000000000"
                // parses to 6,500,000,000, scales to 0.65 and shows as "0.65" in two-decimal mode.
                decimal lTmpVal = 0;
                // The text is parsed as a decimal, so values written with a decimal point are accepted.
                if (decimal.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out lTmpVal))
                {
                    // A parsed value equal to long.MinValue still counts as no value.
                    if (lTmpVal == long.MinValue)
                    {
                        return "";
                    }
                    else
                    {
                        decimal tmp;

                        if (ShortDollarGreeks == "1")
                        {
                            // From this point the text behaves exactly like the long overload:
                            // divide by 10,000,000,000, then apply the tiers or the F/N format
                            // chosen by the margin setting.
                            tmp = (decimal)lTmpVal / 10000000000;

                            if (Math.Abs(tmp) >= 100000000)
                            {
                                return (Math.Round(tmp / 100000000, 2)).ToString() + " " + ((string)I4Framework.Func.GetResource("DisplayUnitString.100000000", "亿")).ToString();
                            }
                            if (Math.Abs(tmp) >= 100000)
                            {
                                return (Math.Round(tmp / 10000, 0)).ToString() + " " + ((string)I4Framework.Func.GetResource("DisplayUnitString.10000", "万")).ToString();
                            }

                            if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Yes)
                            {
                                return tmp.ToString("F0");
                            }
                            return tmp.ToString("F2");
                        }

                        tmp = ((decimal)lTmpVal / 10000000000);
                        if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Yes)
                        {
                            return tmp.ToString("N0");
                        }
                        return tmp.ToString("N2");
                    }
                }
                else
                {
                    // Text that cannot be parsed also gives "", so callers cannot tell bad input
                    // from no value.
                    return "";
                }

            }

        }

        /// <summary>
        /// 鉴于经常误用，如果传入10000000000.000001这类带小数点的数，请参考 ConvertGreeksStringToDisplay
        /// </summary>
        /// <param name="nType">nType 1.Greeks 2百分比Greeks 3二阶Greeks 4权力金/保证金 5W 6Rate，7高精度数值(Axys)，21TheoPosition 特殊情况dec</param>
        public string GreeksConvertToDisplay(int nType, long lng, int frac, decimal dec = 0)
        {
            // Types 1, 2, 3, 6 and 21 read the scaled lng and return "-" for long.MinValue. Types
            // 4, 5 and 7 read dec and ignore lng, and any other type returns "-". Each branch
            // first computes the value, then looks for its text in _dctGreeksConvertToDsp and
            // stores new texts, so repeated values skip string formatting.
            decimal decValue;

            decValue = default(decimal);
            string strResult = "-";

            if (nType == 1
                || nType == 2
                || nType == 3
                || nType == 6
                || nType == 21)
            {
                if (lng == long.MinValue)
                {
                    return "-";
                }

                switch (nType)
                {
                    case 1:
                        // Type 1 multiplies the value by 100 and rounds it half away from zero.
                        // For example, lng 5,000,000,000 is 0.5, giving 50 and "50.00" at frac 2.
                        // Rounding happens before the cache key is built, so values that round
                        // alike share one entry.
                        decValue = Math.Round((decimal)lng / 10000000000 * 100, frac, MidpointRounding.AwayFromZero);

                        // The key joins the rounded value and frac, so the same number at
                        // different precisions is cached separately. The block after the if runs
                        // only on a miss, because a hit returns.
                        if (_dctGreeksConvertToDsp.ContainsKey(decValue.ToString() + "," + frac.ToString())) { return _dctGreeksConvertToDsp[decValue.ToString() + "," + frac.ToString()]; }
                        {
                            strResult = string.Format("{0:F" + frac + "}", decValue);
                            _dctGreeksConvertToDsp[decValue.ToString() + "," + frac.ToString()] = strResult;
                            return strResult;
                        }
                    case 2:
                        // Type 2 divides by a further 100. For example, lng 1,234,500,000,000 is
                        // 123.45, which becomes 1.2345 and rounds to 1.23 at frac 2.
                        decValue = Math.Round((decimal)lng / 10000000000 / 100, frac, MidpointRounding.AwayFromZero);
                        if (_dctGreeksConvertToDsp.ContainsKey(decValue.ToString() + "," + frac.ToString())) { return _dctGreeksConvertToDsp[decValue.ToString() + "," + frac.ToString()]; }
                        {
                            strResult = string.Format("{0:F" + frac + "}", decValue);
                            _dctGreeksConvertToDsp[decValue.ToString() + "," + frac.ToString()] = strResult;
                            return strResult;
                        }
                    case 3:
                        // Type 3 uses the plain scaled value, rounded to frac places.
                        decValue = Math.Round((decimal)lng / 10000000000, frac, MidpointRounding.AwayFromZero);
                        if (_dctGreeksConvertToDsp.ContainsKey(decValue.ToString() + "," + frac.ToString())) { return _dctGreeksConvertToDsp[decValue.ToString() + "," + frac.ToString()]; }
                        {
                            strResult = string.Format("{0:F" + frac + "}", decValue);
                            _dctGreeksConvertToDsp[decValue.ToString() + "," + frac.ToString()] = strResult;
                            return strResult;
                        }
                    // Type 6 still rounds to frac but always formats with four decimals and caches
                    // under a key ending in 4. With frac 2, lng 1,234,500,000 is 0.12345, which
                    // rounds to 0.12 and shows "0.1200".
                    case 6://显示时固定四位
                        decValue = Math.Round((decimal)lng / 10000000000, frac, MidpointRounding.AwayFromZero);
                        if (_dctGreeksConvertToDsp.ContainsKey(decValue.ToString() + "," + 4.ToString())) { return _dctGreeksConvertToDsp[decValue.ToString() + "," + 4.ToString()]; }
                        {
                            strResult = string.Format("{0:F" + 4 + "}", decValue);
                            _dctGreeksConvertToDsp[decValue.ToString() + "," + 4.ToString()] = strResult;
                            return strResult;
                        }
                    case 21:
                        // Type 21 follows DeltaDisplayType: 0 divides by a further 100 like type
                        // 2, and any other value keeps the plain scaled value like type 3.
                        if (_gobalSetting.DeltaDisplayType==0)
                        {
                            decValue = Math.Round((decimal)lng / 10000000000 / 100, frac, MidpointRounding.AwayFromZero);
                        }
                        else
                        {
                            decValue = Math.Round((decimal)lng / 10000000000, frac, MidpointRounding.AwayFromZero);
                        }

                        if (_dctGreeksConvertToDsp.ContainsKey(decValue.ToString() + "," + frac.ToString())) { return _dctGreeksConvertToDsp[decValue.ToString() + "," + frac.ToString()]; }
                        {
                            strResult = string.Format("{0:F" + frac + "}", decValue);
                            _dctGreeksConvertToDsp[decValue.ToString() + "," + frac.ToString()] = strResult;
                            return strResult;
                        }
                    default:
                        return strResult;
                }
            }
            else if (nType == 4 || nType == 5)
            {
                // For these types the sentinel is checked on dec, giving "0" for type 5 and "-"
                // for type 4.
                if (dec == long.MinValue)
                {
                    if (nType == 5)
                        return "0";
                    else
                        return "-";
                }
                // No rounding is applied here. decimal.ToString keeps the digits the division
                // leaves and uses the current culture. The key has nothing after the comma because
                // no precision is involved.
                decValue = dec / 10000000000;

                if (_dctGreeksConvertToDsp.ContainsKey(decValue.ToString() + ",")) { return _dctGreeksConvertToDsp[decValue.ToString() + ","]; }
                {
                    strResult = decValue.ToString();
                    _dctGreeksConvertToDsp[decValue.ToString() + ","] = strResult;
                    return strResult;
                }
            }else if (nType == 7)
            {
                // Type 7 shows "0" rather than "-" for a missing value.
                if (dec == long.MinValue)
                {
                        return "0";
                }
                decValue = dec / 10000000000;

                // The key includes the MarginIsIntegerType setting, so changing that setting
                // cannot return text cached under the other format.
                if (_dctGreeksConvertToDsp.TryGetValue(decValue.ToString() + "," + _gobalSetting.MarginIsIntegerType.ToString(), out string strTmp))
                {
                    return strTmp;
                }
                else
                {
                    // Integer margins round to whole numbers with F0; otherwise F2 gives two
                    // decimals. Neither format adds group separators.
                    if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Yes)
                    {
                        strResult = decValue.ToString("F0");
                    }
                    else
                    {
                        strResult = decValue.ToString("F2");
                    }
                    
                    _dctGreeksConvertToDsp[decValue.ToString() + "," + _gobalSetting.MarginIsIntegerType.ToString()] = strResult;
                    return strResult;
                }
            }
            else
            {
                //不支持的类型
                return "-";
            }
        }

        /// <summary>
        /// 鉴于经常误用，如果传入10000000000.000001这类带小数点的数，请参考 ConvertGreeksStringToDisplay
        /// </summary>
        /// <param name="nType">nType 1.Greeks 2百分比Greeks 3二阶Greeks 4权力金/保证金 5W 6Rate，7高精度数值(Axys)，21TheoPosition 特殊情况dec</param>
        public string IVConvertToDisplay(int nType, long lng, int frac, decimal dec = 0)
        {
            // Only types 1 and 3 get IV-specific scaling. Every other type is passed unchanged to
            // GreeksConvertToDisplay, so the sentinel and cache rules there apply.
            if (nType == 1 || nType == 3)
            {
                if (lng == long.MinValue)
                {
                    return "-";
                }

                decimal decValue;

                decValue = default(decimal);
                string strResult = "-";
                switch (nType)
                {
                    case 1:
                        // IVDisplayType 0 gives a percent and 1 a plain fraction. For example, lng
                        // 2,500,000,000 is 0.25, shown as "25.00" or "0.25" at frac 2. Any other
                        // setting leaves decValue at zero, so zero is formatted to frac places.
                        if (_gobalSetting.IVDisplayType == 0)//no hot key change
                        {
                            //输出%
                            decValue = Math.Round((decimal)lng / 10000000000 * 100, frac, MidpointRounding.AwayFromZero);
                        }
                        else if (_gobalSetting.IVDisplayType == 1)//no hot key change
                        {
                            //输出小数
                            decValue = Math.Round((decimal)lng / 10000000000, frac, MidpointRounding.AwayFromZero);
                        }

                        // Uses the same cache and key shape as GreeksConvertToDisplay. Both
                        // methods format a key's value with the precision in the key, so an entry
                        // gives the same text whichever method stored it.
                        if (_dctGreeksConvertToDsp.ContainsKey(decValue.ToString() + "," + frac.ToString())) { return _dctGreeksConvertToDsp[decValue.ToString() + "," + frac.ToString()]; }
                        {
                            strResult = string.Format("{0:F" + frac + "}", decValue);
                            _dctGreeksConvertToDsp[decValue.ToString() + "," + frac.ToString()] = strResult;
                            return strResult;
                        }
                    case 3:
                        // For type 3 the meaning is reversed: setting 0 keeps the plain scaled
                        // value and setting 1 divides by a further 100.
                        if (_gobalSetting.IVDisplayType == 0)//no hot key change
                        {
                            decValue = Math.Round((decimal)lng / 10000000000, frac, MidpointRounding.AwayFromZero);
                        }
                        else if (_gobalSetting.IVDisplayType == 1)//no hot key change
                        {
                            decValue = Math.Round((decimal)lng / 10000000000 / 100, frac, MidpointRounding.AwayFromZero);
                        }

                        if (_dctGreeksConvertToDsp.ContainsKey(decValue.ToString() + "," + frac.ToString())) { return _dctGreeksConvertToDsp[decValue.ToString() + "," + frac.ToString()]; }
                        {
                            strResult = string.Format("{0:F" + frac + "}", decValue);
                            _dctGreeksConvertToDsp[decValue.ToString() + "," + frac.ToString()] = strResult;
                            return strResult;
                        }
                    default:
                        return GreeksConvertToDisplay(nType, lng, frac, dec);
                }
            }
            else
            {
                return GreeksConvertToDisplay(nType, lng, frac, dec);
            }
        }



        /// <summary>
        /// 利用(lCP / lIV) * 100求出Skew
        /// 入参为Int型扩大了10000000000倍的整型
        /// 出参为未缩小了10000000000倍的 整型Skew值，长度为2的指示值，以及显示字符值
        /// 
        /// </summary>
        private void CPIVToCPSkew(long lCP, long lIV, out string strSkewString, out long lSkew)
        {
            // The outputs start as "-" and long.MinValue. They stay that way when either input is
            // the sentinel, the IV is zero, or any step throws.
            strSkewString = "-";
            lSkew = long.MinValue;
            try
            {
                if (lCP != long.MinValue && lIV != long.MinValue && lIV != 0)
                {
                    // Both inputs share the 10,000,000,000 scale, so it cancels in the ratio. For
                    // example, lCP 500,000,000 over lIV 2,500,000,000 is 0.2, times 100 gives 20,
                    // stored as lSkew 200,000,000,000 and shown as "20.00".
                    decimal tmp = (decimal)lCP / (decimal)lIV * 100;
                    // The cast truncates toward zero and throws OverflowException when the
                    // rescaled skew is outside the long range. The catch then logs it, and lSkew
                    // stays at its sentinel because the assignment never completes.
                    lSkew = (long)(tmp * 10000000000);

                    // The key is the scaled long plus a comma, so any CP/IV pair with the same
                    // skew reuses one cached text.
                    if (_dctGreeksConvertToDsp.ContainsKey(lSkew.ToString() + ",")) { strSkewString = _dctGreeksConvertToDsp[lSkew.ToString() + ","]; }
                    else
                    {
                        strSkewString = tmp.ToString("F2");
                        _dctGreeksConvertToDsp[lSkew.ToString() + ","] = strSkewString;
                    }
                }
            }
            catch (Exception e)
            {
                _logManager.Error(this, e);
            }
        }
        #region 企业行情SymbolService
        /// <summary>
        /// 企业行情SDK里面OnSymbolLookupUpdate方法中的内容，去掉了SDK同步操作后内容也无变化
        /// </summary>
        protected void QuoteAPI_OnSymbolLookupUpdate()
        {
            // These SDK callbacks only write an info log tagged with this instance's _shortID;
            // they change no state.
            _logManager.Info(string.Format("[{0}] RenneTix QuoteAPI_OnSymbolLookupUpdate", _shortID));
        }
        #endregion

        /// <summary>
        /// 企业行情SDK里面OnInstrumentInfoUpdate方法中的内容，去掉了SDK同步操作后内容也无变化
        /// </summary>
        protected void QuoteAPI_OnInstrumentInfoUpdate()
        {
            _logManager.Info(string.Format("[{0}] RenneTix QuoteAPI_OnInstrumentInfoUpdate", _shortID));
        }
        /// <summary>
        /// 企业行情SDK里面OnProductCurrencyUpdate方法中的内容，去掉了SDK同步操作后内容也无变化
        /// </summary>
        protected void QuoteAPI_OnProductCurrencyUpdate()
        {
            _logManager.Info(string.Format("[{0}] RenneTix QuoteAPI_OnProductCurrencyUpdate", _shortID));
        }

        #region 企业行情CommonService

        #region 订阅|取消订阅自有频道功能

        public void TopicPublish(string Topic, int Param1, string Param2)
        {
            // The API takes its third argument by reference, so a local null is passed and
            // whatever comes back is discarded.
            object Param3 = null;
            _quoteApi.TopicPublish(Topic, Param1, Param2, ref Param3);
        }

        public void TopicSub(string Topic)
        {
            // Topic calls go straight to _quoteApi with no null check or try, so any failure
            // reaches the caller.
            _quoteApi.TopicSub(Topic);
        }

        public void TopicUnsub(string Topic)
        {
            _quoteApi.TopicUnsub(Topic);
        }

        #endregion

        /// <summary>
        /// 接收自有频道数据
        /// MainFrameView中订阅该频道的实质是[转发]
        /// 除了行情和交易数据 情绪 T型报价 值跨月等其它数据都属于自定义频道以字符串的形式传递 pvParam传递JSON格式对象数组
        /// </summary>
        protected void QuoteAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            // Built-in topics are handled first, then the topic is forwarded to OnSetTopic
            // subscribers, and the spread topic also sends a framework message. An exception at
            // any step, including inside a subscriber, is logged and skips the remaining steps.
            try
            {
                //框架内置频道 没有传入strParam实体
                #region 框架内置频道&自带业务用频道

                if (strTopic == "App_ShortDollarGreeks")
                {
                    _logManager.Info(string.Format("[{0}] RenneTix QuoteAPI_OnTopic strTopic[{1}], lParam[{2}], strParam[{3}]]", _shortID, strTopic, lParam, strParam));
                    // Rereads the value from the Common section of UserSetting.ini under the
                    // application root. Later calls to ConvertAmountString and
                    // ConvertToDollarGreeksString then switch between shortened and full output.
                    ShortDollarGreeks = TCoreAPI.Util.ReadString("Common", "ShortDollarGreeks", "", I4Framework.Prop.AppGlobalRootPath + @"UserSetting.ini", "utf-8", 1024);
                }
                else if (strTopic == "App_UpdateGreeksSetting2")
                {
                    _logManager.Info(string.Format("[{0}] RenneTix QuoteAPI_OnTopic strTopic[{1}], lParam[{2}], strParam[{3}]]", _shortID, strTopic, lParam, strParam));
                    // Only the LeftDayType parameter triggers a read. A missing or non-integer
                    // value leaves _gobalSetting.LeftDayType unchanged.
                    if (strParam == "LeftDayType" && int.TryParse(TCoreAPI.Util.ReadString("Common", "LeftDayType", null, I4Framework.Prop.AppGlobalRootPath + @"UserSetting.ini", "utf-8", 1024), out int output))
                    {
                        _gobalSetting.LeftDayType = output;
                    }
                }
                else if (strTopic == "App_UpdateQuotePreference" && !string.IsNullOrEmpty(strParam))
                {
                    // Removes the entry keyed by strParam from both the default and user quote
                    // preference dictionaries. TryRemove does nothing when the key is absent, and
                    // an empty strParam skips this branch entirely.
                    dictString2dic_default_quote.TryRemove(strParam, out _);
                    dictString2dic_user_quote.TryRemove(strParam, out _);
                }

                #endregion
                // Built-in topics are forwarded too, after the local settings above are updated,
                // so subscribers act on the new values. pvParam is passed as a value, so changes a
                // subscriber makes to it do not reach the API's ref argument.
                if (OnSetTopic != null)
                {
                    OnSetTopic(strTopic, lParam, strParam, pvParam);
                }

                // Runs only after subscribers have been notified and none of them threw.
                if (strTopic == "SpreadSetting_UpdateOrderSpread")
                {
                    //等待通知ViewModel处理
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.MSGServiceTokenProfitLossSetChanged, strParam, strTopic);
                }
            }
            catch (Exception e)
            {
                _logManager.Error(e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        #endregion

        #region IQuoteService接口实现
        /// <summary>
        /// 返回某个商品的到期日的8字符日期，如无返回""
        /// </summary>
        public string GetExpirationDate(string Symbol)
        {
            string ret = "";
            try
            {
                // Here, and in GetSymbolClassifications, being disconnected is only logged; the
                // API is still queried whenever _quoteApi exists.
                if (!_isConnected)
                {
                    _logManager.Info(string.Format("[{0}] RenneTix GetExpirationDate[{1}] fail, not conntected", _shortID, Symbol));
                }
                if (_quoteApi != null)
                {
                    ret = _quoteApi.GetExpirationDate(Symbol);
                    _logManager.Info(string.Format("[{0}] RenneTix GetExpirationDate[{1}]={2}", _shortID, Symbol, ret));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] RenneTix GetExpirationDate[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }

            // Returns "" when _quoteApi is null or the call throws.
            return ret;
        }

        /// <summary>
        /// 返回某个商品的币种，如无返回""
        /// </summary>
        public string GetProductCurrency(string Symbol)
        {
            string ret = "";
            try
            {
                // Here the connection check gates the call, so a disconnected service returns ""
                // without asking the API.
                if (!_isConnected)
                {
                    _logManager.Info(string.Format("[{0}] RenneTix GetProductCurrency[{1}] fail, not conntected", _shortID, Symbol));
                }
                else if (_quoteApi != null)
                {
                    ret = _quoteApi.GetProductCurrency(Symbol);
                    _logManager.Info(string.Format("[{0}] RenneTix GetProductCurrency[{1}]", _shortID, Symbol));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] RenneTix GetProductCurrency[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }

            return ret;
        }

        /// <summary>
        /// 获取某币种的汇率
        /// </summary>
        public string GetCurrencyExchangeRate(string Currency)
        {
            // The rate comes back from the API as text and is passed through without parsing. ""
            // covers disconnection, a missing API or an exception alike.
            string ret = "";
            try
            {
                if (!_isConnected)
                {
                    _logManager.Info(string.Format("[{0}] RenneTix GetCurrencyExchangeRate[{1}] fail, not conntected",
                        _shortID, Currency));
                }

                else if (_quoteApi != null)
                {
                    ret = _quoteApi.GetCurrencyExchangeRate(Currency);
                    _logManager.Info(string.Format("[{0}] RenneTix GetCurrencyExchangeRate[{1}]", _shortID, Currency));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] RenneTix GetCurrencyExchangeRate[{1}] Exception[{2}]", _shortID,
                    Currency, ex.ToString()));
            }

            return ret;
        }

        /// <summary>
        /// 根据给定参数检索商品
        /// </summary>
        public string GetSymbolClassifications(string Classify, string Exchange, string Symbol, string Month, string CallPut)
        {
            string ret = "";
            try
            {
                if (!_isConnected)
                {
                    _logManager.Info(string.Format("[{0}] RenneTix GetSymbolClassifications[{1},{2},{3},{4},{5}] fail, not conntected", _shortID, Classify, Exchange, Symbol, Month, CallPut));
                }

                if (_quoteApi != null)
                {
                    // All five filters are passed through as given; their meaning and any
                    // empty-value handling are left to the API.
                    ret = _quoteApi.GetSymbolClassifications(Classify, Exchange, Symbol, Month, CallPut);
                    _logManager.Info(string.Format("[{0}] RenneTix GetSymbolClassifications[{1},{2},{3},{4},{5}]", _shortID, Classify, Exchange, Symbol, Month, CallPut));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] RenneTix GetSymbolClassifications[{1},{2},{3},{4},{5}] Exception[{6}]", _shortID, Classify, Exchange, Symbol, Month, CallPut, ex.ToString()));
            }

            return ret;

        }

        /// <summary>
        /// 综合接口，供特殊用途
        /// </summary>
        public void DoSomething(int FuncType, int Param1, string Param2, object Param3)
        {
            try
            {
                if (!_isConnected)
                {
                    _logManager.Info(string.Format("[{0}] RenneTix DoSomething[{1} {2} {3}] fail, not conntected", _shortID, FuncType, Param1, Param2));
                }
                else if (_quoteApi != null)
                {
                    // Param3 is passed to the API by reference, but this method takes it by value,
                    // so anything the API writes back is not seen by the caller.
                    _quoteApi.DoSomething(FuncType, Param1, Param2, ref Param3);
                    _logManager.Info(string.Format("[{0}] RenneTix DoSomething[{1} {2} {3}]", _shortID, FuncType, Param1, Param2));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] RenneTix DoSomething[{1} {2} {3}] Exception[{4}]", _shortID, FuncType, Param1, Param2, ex.ToString()));
            }
        }
        #endregion

        /// <summary>
        /// 通用搜索
        /// </summary>
        public string SymbolLookup(int SymbolType, string KeyWord)
        {
            // This lookup has no connection check, null check or try, so a missing API or an API
            // exception reaches the caller.
            return _quoteApi.SymbolLookup(SymbolType, KeyWord);
        }

        /// <summary>
        /// 获取通用服务接口的值，增加新键不需要修改现有代码 用于特殊情况
        /// </summary>
        public string GetGeneralService(string key)
        {
            string ret = "";
            try
            {
                // A null _quoteApi throws here and is caught, so the caller gets "" plus an error
                // log.
                ret = _quoteApi.GetGeneralService(key);
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] RenneTix GetGeneralService[{1}] Exception[{2}]", _shortID, key, ex.ToString()));
            }

            return ret;
        }

        public void SubUserDefine(string Symbol, string ExtParam)
        {
            try
            {
                if (_quoteApi != null)
                {
                    // The request is queued rather than sent at once. The item carries DataType 7
                    // and SubUnsubType 1, while UnSubUserDefine queues the same DataType with 2.
                    QueueObject item = new QueueObject();
                    item.DataType = 7;
                    item.SubUnsubType = 1;
                    item.Symbol = Symbol;
                    item.ExtParam = ExtParam;

                    // The item is enqueued before the worker is resumed so that the worker can
                    // find it. While disconnected there is no resume, and the item stays in
                    // SubUnsubQueue.
                    SubUnsubQueue.Enqueue(item);

                    if (_isConnected)
                    {
                        worker.Resume();
                    }

                    // This success log only means the item was queued, not that the API accepted
                    // it.
                    _logManager.Info(string.Format("[{0}] RenneTix SubUserDefine[{1} {2}]", _shortID, Symbol, ExtParam));
                }
                else
                {
                    _logManager.Info(string.Format("[{0}] RenneTix SubUserDefine[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] RenneTix SubUserDefine[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        public void UnSubUserDefine(string Symbol, string ExtParam)
        {
            try
            {
                if (_quoteApi != null)
                {
                    // Identical to SubUserDefine except for SubUnsubType 2, so both requests go
                    // through the same queue in call order.
                    QueueObject item = new QueueObject();
                    item.DataType = 7;
                    item.SubUnsubType = 2;
                    item.Symbol = Symbol;
                    item.ExtParam = ExtParam;

                    SubUnsubQueue.Enqueue(item);

                    if (_isConnected)
                    {
                        worker.Resume();
                    }

                    _logManager.Info(string.Format("[{0}] RenneTix UnSubUserDefine[{1}]", _shortID, Symbol));
                }
                else
                {
                    _logManager.Info(string.Format("[{0}] RenneTix UnSubUserDefine[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] RenneTix UnSubUserDefine[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        public void SubHistoryTick(string Symbol, int StartTime, int EndTime, string strGreeksType = "")
        {
            try
            {
                if (_quoteApi != null)
                {
                    // The time range and strGreeksType are stored as given, with DataType 10; no
                    // check ties StartTime to EndTime.
                    QueueObject item = new QueueObject();
                    item.DataType = 10;
                    item.SubUnsubType = 1;
                    item.Symbol = Symbol;
                    item.StartTime = StartTime;
                    item.EndTime = EndTime;
                    item.GreeksType = strGreeksType;

                    SubUnsubQueue.Enqueue(item);

                    if (_isConnected)
                    {
                        worker.Resume();
                    }

                    // The log text names this request SubVolT, so searches for it in the logs need
                    // that name.
                    _logManager.Info(string.Format("[{0}] RenneTix SubVolT[{1}]", _shortID, Symbol));
                }
                else
                {
                    _logManager.Info(string.Format("[{0}] RenneTix SubVolT[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] RenneTix SubVolT[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        public void UnSubHistoryTick(string Symbol, int StartTime, int EndTime, string strGreeksType = "")
        {
            try
            {
                if (_quoteApi != null)
                {
                    // Mirrors SubHistoryTick with SubUnsubType 2, carrying the same range and
                    // Greeks type.
                    QueueObject item = new QueueObject();
                    item.DataType = 10;
                    item.SubUnsubType = 2;
                    item.Symbol = Symbol;
                    item.StartTime = StartTime;
                    item.EndTime = EndTime;
                    item.GreeksType = strGreeksType;

                    SubUnsubQueue.Enqueue(item);

                    if (_isConnected)
                    {
                        worker.Resume();
                    }
                }
                else
                {
                    _logManager.Info(string.Format("[{0}] RenneTix UnSubVolT[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                }

                // This success log depends only on the connection and is separate from the enqueue
                // above. With a null API and a live connection, both the failure line and this
                // line are written.
                if (_isConnected)
                {
                    _logManager.Info(string.Format("[{0}] RenneTix UnSubVolT[{1}]", _shortID, Symbol));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format("[{0}] RenneTix UnSubVolT[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }
    }
}
