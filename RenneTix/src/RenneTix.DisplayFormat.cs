/*
 * Turns the fixed-point long integers that quotes carry into display strings, and builds the
 * user-defined quote record with all its formatted fields. Prices are divided by a divisor of
 * 10^10. That divisor is kept per key in the shared _convertDict_, under the static _coverterLock_
 * reader/writer lock. The result is printed with as many decimals as the instrument's tick size
 * has, while instruments whose numerator or denominator exceeds 1 are handed to
 * Util.ConvertToDisplay2 instead. Each result is memoized in _dctConvertToDsp, a per-key map from
 * raw value to string, keyed by the product prefix in TCoreConvertToDisplay and by the full symbol
 * in TCoreConvertToDisplay_Spread. GetUserDefineQuote reads fields 1, 2 and 8 through 79 of a
 * UsedefQuote, sending prices through TCoreConvertToDisplay and the volatility-style figures
 * through a fixed frac_IV rounding.
 */
using I4Framework;
using Newtonsoft.Json.Linq;
using Prism.Events;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TCoreAPI;
using TCQuoteWrapperAPILib;


namespace RenneTix
{
    /// <summary>
    /// 報價服務。
    /// </summary>
    public partial class RenneTix : ISymbolInfoService, IQuoteService
    {
        #region ConvertToDisplay
        /// <summary>
        /// 轉換至顯示
        /// </summary>
        /// <param name="symbolkey">The symbolkey.</param>
        /// <param name="lng">The long.</param>
        /// <returns>System.String.</returns>
        /// <seealso cref="_dctConvertToDsp"/>
        private string ConvertToDisplay(string symbolkey, long lng,decimal tick_size)
        {
            // -1 is the sentinel for no spread tick size. Such calls get the product-keyed cache
            // and tick digits from GetTickSizeDigit, while any other value goes to the per-symbol
            // path, whose decimals come from that value's own text, e.g. 0.05m gives two decimals.
            if (tick_size == -1.0m)
            {
                return TCoreConvertToDisplay(symbolkey, lng);
            }
            return TCoreConvertToDisplay_Spread(symbolkey, lng, tick_size);
        }
        /// <summary>
        /// 轉換檔商品
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        private string ConvertSymbolToProduct(string symbol)
        {
            // Null or empty input returns an empty string rather than throwing.
            if (string.IsNullOrEmpty(symbol))
            {
                return "";
            }
            string product = "";
            try
            {
                // Characters are copied up to but excluding the fourth '.', so "A.B.C.D.E" gives
                // "A.B.C.D", and a symbol with fewer than four dots comes back whole. The dot
                // count rises before the break test, which is why the fourth dot itself is never
                // added.
                List<char> charlist = new List<char>();
                int dotCount = 0;
                foreach (char c in symbol)
                {
                    if (c == '.')
                    {
                        dotCount++;//點+1
                    }
                    if (dotCount == 4)//到第四個點就break 就是到序號了
                    {
                        break;
                    }
                    charlist.Add(c);//原本的字串
                }
                product = new string(charlist.ToArray());
            }
            catch (Exception e)
            {
            }
            // If the copy throws, the empty product set before the try is returned.
            return product;
        }
        /// <summary>
        /// 動態取得　數位位數
        /// </summary>
        /// <param name="symbolkey"></param>
        /// <returns></returns>
        private int GetTickSizeDigit(string symbolkey)
        {
            // Digits are cached per product, not per full symbol, so every symbol sharing the
            // first four dot-separated parts reuses the first digit count worked out for any of
            // them.
            string product = ConvertSymbolToProduct(symbolkey);
            if (dict_digit.TryGetValue(product, out int result))
            {
                return result;
            }
            int digit = -1;
            // The digit count is the number of characters after the '.' in the instrument's
            // TickSize text: "0.25" gives 2, "0.005" gives 3, and a whole tick such as "5" gives
            // 0.
            var info = Util.GetInstrumentInfo(symbolkey);
            if (info.TickSize != null && info.TickSize != "")
            {

                if (info.TickSize.Contains("."))
                {
                    digit = info.TickSize.Split('.')[1].Length;
                }
                else
                {
                    digit = 0;
                }
            }
            // A missing or empty TickSize leaves digit at -1, and four decimals are used instead.
            // That fallback is cached too, so later TickSize data for the same product is not
            // consulted.
            if (digit < 0)
            {
                digit = 4;
            }
            dict_digit[product] = digit;
            return digit;
        }
        /// <summary>
        /// 轉至顯示
        /// </summary>
        /// <param name="symbolkey">The symbolkey.</param>
        /// <param name="lng">The LNG.</param>
        /// <returns>System.String.</returns>
        public string TCoreConvertToDisplay(string symbolkey, long lng)
        {
            try
            {
                // A null or empty symbol and long.MinValue, which marks a field with no value,
                // both print as "-" and touch no cache.
                if (string.IsNullOrEmpty(symbolkey))
                {
                    return "-";
                }
                if (lng == long.MinValue)
                {
                    return "-";
                }
                // Both the display cache and the divisor table are keyed by the product prefix, so
                // all series of one product share formatted strings for equal raw values.
                string product = ConvertSymbolToProduct(symbolkey);
                Dictionary<long, string> tmp = null;
                // _dctConvertToDsp maps a product to a dictionary from raw value to finished text,
                // and a hit returns at once without locking or instrument lookups. A miss creates
                // the inner dictionary on first sight of the product so the steps below can fill
                // it.
                if (_dctConvertToDsp.ContainsKey(product))
                {
                    //轉換報單檔快取長度。
                    tmp = _dctConvertToDsp[product];
                    if (tmp.ContainsKey(lng))
                    {
                        return tmp[lng];
                    }
                }
                else
                {
                    tmp = new Dictionary<long, string>();
                    _dctConvertToDsp[product] = tmp;
                }
                string str;
                // The digit count comes from GetTickSizeDigit outside the shared lock and is used
                // by both the reader and the writer branch below.
                int digit = GetTickSizeDigit(symbolkey);
                try
                {
                    // The reader path serves products whose divisor is already registered, and the
                    // -1 timeout waits without limit. Example: divisor 10^10 and lng 123400000000
                    // give 12.34, printed "12.34" for two digits or "12.3400" for four.
                    RenneTix._coverterLock_.AcquireReaderLock(-1);
                    if (RenneTix._convertDict_.ContainsKey(product))
                    {
                        str = Normalize((decimal)lng / RenneTix._convertDict_[product]).ToString("f" + digit.ToString());
                        lock (tmp)
                        {
                            tmp[lng] = str;
                        }
                        return str;
                    }
                }
                finally
                {
                    // The reader lock is released before the writer lock is requested, as a thread
                    // still holding a reader lock of a ReaderWriterLock would wait on itself in
                    // AcquireWriterLock.
                    RenneTix._coverterLock_.ReleaseReaderLock();
                }

                try
                {
                    // Only products with no registered divisor reach this block, one thread at a
                    // time under the writer lock.
                    RenneTix._coverterLock_.AcquireWriterLock(-1);
                    // 20181223 修正 如果分子大於1的就是其它商品算法
                    bool is_other = false;
                    // is_other becomes true when the instrument's Numerator or Denominator parses
                    // to a number above 1. Text that fails to parse leaves 0 and does not set it,
                    // and a null field is skipped.
                    if (Util.GetInstrumentInfo(symbolkey).Numerator != null)
                    {
                        decimal numerator = 0;
                        decimal.TryParse(Util.GetInstrumentInfo(symbolkey).Numerator, out numerator);
                        if (numerator > 1)
                        {
                            is_other = true;
                        }
                    }
                    if (Util.GetInstrumentInfo(symbolkey).Denominator != null)
                    {
                        decimal denominator = 0;
                        decimal.TryParse(Util.GetInstrumentInfo(symbolkey).Denominator, out denominator);
                        if (denominator > 1)
                        {
                            is_other = true;
                        }
                    }
                    // Such instruments are formatted entirely by Util.ConvertToDisplay2, and no
                    // divisor is registered for the product. Each new raw value of theirs
                    // therefore takes this writer-locked path again, and only the per-product
                    // string cache saves repeat work.
                    if (is_other)
                    {
                        str = Util.ConvertToDisplay2(symbolkey, lng, true);  //改用第二版normalize string in all digit
                        tmp[lng] = str;
                        return str;
                    }
                    else
                    {
                        // Registering 10^10 as the product's divisor lets later values of the same
                        // product take the reader path above.
                        RenneTix._convertDict_.Add(product, 10000000000L);
                        str = Normalize((decimal)lng / 10000000000L).ToString("f" + digit.ToString());
                        tmp[lng] = str;
                        return str;
                    }

                }
                finally
                {
                    RenneTix._coverterLock_.ReleaseWriterLock();
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the instrument lookups or the formatting, is
                // logged and shown as "-", so callers always get a string.
                _logManager.Error(this, ex);
                return "-";
            }

        }

        /// <summary>
        /// 轉至顯示（全部小數位）
        /// </summary>
        /// <param name="lng">The LNG.</param>
        /// <returns>System.String.</returns>
        private string TCoreConvertToDisplayAllDigit(long lng)
        {

            // Unlike the symbol-based methods this has no tick-size width: it shows every
            // significant decimal of lng / 10^10, so 123400000000 gives "12.34" and 123456789012
            // gives "12.3456789012".
            if (lng == long.MinValue)
            {
                return "-";
            }
            // Results are memoized in dict_longToPriceAllDigit keyed only by the raw value, since
            // the output depends on no instrument.
            if (dict_longToPriceAllDigit.TryGetValue(lng, out string aa))
            {
                return aa;
            }
            // Normalize drops trailing zeros, so the default ToString prints no padding.
            var value = Normalize((decimal)lng / 10000000000L).ToString();
            dict_longToPriceAllDigit[lng] = value;  // keep dict
            return value;


        }
        /// <summary>
        /// 轉換至顯示2
        /// </summary>
        /// <param name="symbolkey">The symbolkey.</param>
        /// <param name="lng">The LNG.</param>
        /// <returns>System.String.</returns>
        public string TCoreConvertToDisplay2(string symbolkey, long lng)//成交價格如果 Commodity Key 為 UnderlyingForec 呼叫此函式
        {
            try
            {
                // Symbols not starting with "TC.F.U_" are formatted as themselves. Those that do
                // are formatted with the rules of the symbol found in their "Underlying.O"
                // instrument field. A null symbolkey throws at StartsWith and ends in the catch,
                // giving "-".
                if (!symbolkey.StartsWith("TC.F.U_"))
                {
                    return TCoreConvertToDisplay(symbolkey, lng);// 改用新版格式化法 方便所有人開發
                }
                else
                {
                    String key = "";
                    // The underlying lookup is cached in dict_underlying_o, empty results
                    // included, so Util.GetSingleInstrumentInfo is not asked again for a symbol
                    // already in the cache.
                    if (dict_underlying_o.TryGetValue(symbolkey, out key) == false)
                    {
                        key = Util.GetSingleInstrumentInfo("Underlying.O", symbolkey);
                        dict_underlying_o[symbolkey] = key;
                    }
                    // With no underlying recorded, the symbol's own rules are used as the
                    // fallback.
                    if (string.IsNullOrEmpty(key))
                    {
                        return TCoreConvertToDisplay(symbolkey, lng);// 改用新版格式化法 方便所有人開發
                    }
                    // The cache entry and digits used here are those of the underlying's product,
                    // not of the TC.F.U_ symbol.
                    return TCoreConvertToDisplay(key, lng);
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
                return "-";
            }

        }

        /// <summary>
        /// 價格價位顯示value
        /// </summary>
        /// <param name="symbolkey">The symbolkey.</param>
        /// <param name="lng">The LNG.</param>
        /// <returns>System.String.</returns>
        public string TCoreConvertToDisplay_Spread(string symbolkey, long lng, decimal spread_tick_size)
        {
            try
            {
                // The same "-" rules for empty symbols and long.MinValue apply as in
                // TCoreConvertToDisplay.
                if (string.IsNullOrEmpty(symbolkey))
                {
                    return "-";
                }
                if (lng == long.MinValue)
                {
                    return "-";
                }
                // This variant keys _dctConvertToDsp and _convertDict_ by the full symbolkey
                // rather than the product prefix, so each spread or series keeps its own strings.
                // The dictionaries are the ones TCoreConvertToDisplay uses, so an entry is shared
                // whenever a full symbol equals some symbol's product prefix, as with a symbol of
                // fewer than four dots.
                Dictionary<long, string> tmp = null;
                if (_dctConvertToDsp.ContainsKey(symbolkey))
                {
                    //轉換報單檔快取長度。
                    tmp = _dctConvertToDsp[symbolkey];
                    // A cached string is returned whatever spread_tick_size is passed, so the
                    // first tick size used for a symbol and value decides its decimals.
                    if (tmp.ContainsKey(lng))
                    {
                        return tmp[lng];
                    }
                }
                else
                {
                    tmp = new Dictionary<long, string>();
                    _dctConvertToDsp[symbolkey] = tmp;
                }
                string str;


                int digit = -1;
                // With the -1 sentinel the digits come straight from the instrument's TickSize
                // text on every miss, without dict_digit's product cache.
                if (spread_tick_size == -1.0m)
                {
                    var info = Util.GetInstrumentInfo(symbolkey);
                    if (info.TickSize != null && info.TickSize != "")
                    {
                        if (info.TickSize.Contains("."))
                        {
                            digit = info.TickSize.Split('.')[1].Length;
                        }
                        else
                        {
                            digit = 0;
                        }
                    }
                }
                else  // 單一商品
                {
                    // Otherwise the digits are read from the decimal's own text, which keeps its
                    // scale. 0.05m gives "0.05" and 2 digits, 0.50m gives 2, 0.5m gives 1, and a
                    // whole value such as 5m gives 0.
                    string s_tick_size = spread_tick_size.ToString();
                    if (s_tick_size.Contains("."))
                    {
                        digit = s_tick_size.Split('.')[1].Length;
                    }
                    else
                    {
                        digit = 0;
                    }

                }
                // Four decimals are the fallback when TickSize is missing or empty.
                if (digit < 0)
                {
                    digit = 4;
                }
                try
                {
                    RenneTix._coverterLock_.AcquireReaderLock(-1);
                    // From here the flow matches TCoreConvertToDisplay. A registered divisor is
                    // reused under the reader lock; otherwise the writer lock decides between
                    // Util.ConvertToDisplay2 and registering 10^10 for this symbol.
                    if (RenneTix._convertDict_.ContainsKey(symbolkey))
                    {
                        str = Normalize((decimal)lng / RenneTix._convertDict_[symbolkey]).ToString("f" + digit.ToString());
                        lock (tmp)
                        {
                            tmp[lng] = str;
                        }
                        return str;
                    }
                }
                finally
                {
                    RenneTix._coverterLock_.ReleaseReaderLock();
                }

                try
                {
                    RenneTix._coverterLock_.AcquireWriterLock(-1);
                    // 20181223 修正 如果分子大於1的就是其它商品算法
                    bool is_other = false;
                    if (Util.GetInstrumentInfo(symbolkey).Numerator != null)
                    {
                        decimal numerator = 0;
                        decimal.TryParse(Util.GetInstrumentInfo(symbolkey).Numerator, out numerator);
                        if (numerator > 1)
                        {
                            is_other = true;
                        }
                    }
                    if (Util.GetInstrumentInfo(symbolkey).Denominator != null)
                    {
                        decimal denominator = 0;
                        decimal.TryParse(Util.GetInstrumentInfo(symbolkey).Denominator, out denominator);
                        if (denominator > 1)
                        {
                            is_other = true;
                        }
                    }
                    if (is_other)
                    {
                        str = Util.ConvertToDisplay2(symbolkey, lng, true); //改用第二版因normalize 可能會在不同 region 時會有少一位數
                        tmp[lng] = str;
                        return str;
                    }
                    else
                    {
                        RenneTix._convertDict_.Add(symbolkey, 10000000000L);
                        str = Normalize((decimal)lng / 10000000000L).ToString("f" + digit.ToString());
                        tmp[lng] = str;
                        return str;
                    }

                }
                finally
                {
                    RenneTix._coverterLock_.ReleaseWriterLock();
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
                return "-";
            }

        }
        /// <summary>
        /// Dividing by one written with 28 zero decimals keeps the value but strips trailing zeros
        /// from the decimal's scale, e.g. 12.3400m becomes 12.34m. This shows in the default
        /// ToString of TCoreConvertToDisplayAllDigit, whereas the "f" formats pad to a fixed digit
        /// count anyway.
        /// </summary>
        private decimal Normalize(decimal value)
        {
            return value / 1.0000000000000000000000000000m;
        }
        #endregion


        /// <summary>
        /// 從TCQuote API 返回的TCQuoteWrapperAPILib.UsedefQuote 轉換至UserDefineData(使用者自訂參數報價)
        /// </summary>
        /// <param name="quote"></param>
        /// <returns></returns>
        protected UserDefineData GetUserDefineQuote(UsedefQuote quote)
        {
            // Indices 1 and 2 carry the contract ID and month that seed the UserDefineData, and 8
            // and 9 carry date and time. Indices 10 to 79 hold seven blocks of ten series values
            // each.
            string contractID = quote.GetStringFromIndex(1);
            string contractMonth = quote.GetStringFromIndex(2);
            UserDefineData data = new UserDefineData(contractID, contractMonth);
            data.Date = quote.GetValueFromIndex(8);
            data.Time = quote.GetValueFromIndex(9);

            #region 隱波
            data.RTHV1 = quote.GetValueFromIndex(10);
            data.RTHV2 = quote.GetValueFromIndex(11);
            data.RTHV3 = quote.GetValueFromIndex(12);
            data.RTHV4 = quote.GetValueFromIndex(13);
            data.RTHV5 = quote.GetValueFromIndex(14);
            data.RTHV6 = quote.GetValueFromIndex(15);
            data.RTHV7 = quote.GetValueFromIndex(16);
            data.RTHV8 = quote.GetValueFromIndex(17);
            data.RTHV9 = quote.GetValueFromIndex(18);
            data.RTHV10 = quote.GetValueFromIndex(19);

            // Each non-price figure is a fixed-point value over 10^10. long.MinValue shows "-";
            // otherwise it is rounded to frac_IV decimals with Math.Round's default
            // midpoint-to-even rule and padded to that width. Example: frac_IV 2 and 253456000000
            // give 25.3456, shown as "25.35".
            data.RTHV1String = data.RTHV1 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.RTHV1 / 10000000000, frac_IV));
            data.RTHV2String = data.RTHV2 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.RTHV2 / 10000000000, frac_IV));
            data.RTHV3String = data.RTHV3 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.RTHV3 / 10000000000, frac_IV));
            data.RTHV4String = data.RTHV4 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.RTHV4 / 10000000000, frac_IV));
            data.RTHV5String = data.RTHV5 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.RTHV5 / 10000000000, frac_IV));
            data.RTHV6String = data.RTHV6 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.RTHV6 / 10000000000, frac_IV));
            data.RTHV7String = data.RTHV7 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.RTHV7 / 10000000000, frac_IV));
            data.RTHV8String = data.RTHV8 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.RTHV8 / 10000000000, frac_IV));
            data.RTHV9String = data.RTHV9 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.RTHV9 / 10000000000, frac_IV));
            data.RTHV10String = data.RTHV10 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.RTHV10 / 10000000000, frac_IV));
            #endregion

            #region 成交價
            // Indices 20 to 29 are prices, so unlike the other blocks they go through the
            // symbol-aware TCoreConvertToDisplay.
            data.Price1 = quote.GetValueFromIndex(20);
            data.Price2 = quote.GetValueFromIndex(21);
            data.Price3 = quote.GetValueFromIndex(22);
            data.Price4 = quote.GetValueFromIndex(23);
            data.Price5 = quote.GetValueFromIndex(24);
            data.Price6 = quote.GetValueFromIndex(25);
            data.Price7 = quote.GetValueFromIndex(26);
            data.Price8 = quote.GetValueFromIndex(27);
            data.Price9 = quote.GetValueFromIndex(28);
            data.Price10 = quote.GetValueFromIndex(29);

            // data.Symbol of the constructed record selects the product cache and tick digits. A
            // missing value still prints "-" because TCoreConvertToDisplay checks long.MinValue
            // itself.
            data.Price1String = TCoreConvertToDisplay(data.Symbol, data.Price1);
            data.Price2String = TCoreConvertToDisplay(data.Symbol, data.Price2);
            data.Price3String = TCoreConvertToDisplay(data.Symbol, data.Price3);
            data.Price4String = TCoreConvertToDisplay(data.Symbol, data.Price4);
            data.Price5String = TCoreConvertToDisplay(data.Symbol, data.Price5);
            data.Price6String = TCoreConvertToDisplay(data.Symbol, data.Price6);
            data.Price7String = TCoreConvertToDisplay(data.Symbol, data.Price7);
            data.Price8String = TCoreConvertToDisplay(data.Symbol, data.Price8);
            data.Price9String = TCoreConvertToDisplay(data.Symbol, data.Price9);
            data.Price10String = TCoreConvertToDisplay(data.Symbol, data.Price10);
            #endregion

            //HV波動度數值，收盤後更新
            #region 波動率
            data.HV1 = quote.GetValueFromIndex(30);
            // HV block, indices 30 to 39, formatted by the same frac_IV rule as the RTHV block
            // rather than by the instrument's tick size.
            data.HV2 = quote.GetValueFromIndex(31);
            data.HV3 = quote.GetValueFromIndex(32);
            data.HV4 = quote.GetValueFromIndex(33);
            data.HV5 = quote.GetValueFromIndex(34);
            data.HV6 = quote.GetValueFromIndex(35);
            data.HV7 = quote.GetValueFromIndex(36);
            data.HV8 = quote.GetValueFromIndex(37);
            data.HV9 = quote.GetValueFromIndex(38);
            data.HV10 = quote.GetValueFromIndex(39);

            data.HV1String = data.HV1 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV1 / 10000000000, frac_IV));
            data.HV2String = data.HV2 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV2 / 10000000000, frac_IV));
            data.HV3String = data.HV3 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV3 / 10000000000, frac_IV));
            data.HV4String = data.HV4 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV4 / 10000000000, frac_IV));
            data.HV5String = data.HV5 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV5 / 10000000000, frac_IV));
            data.HV6String = data.HV6 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV6 / 10000000000, frac_IV));
            data.HV7String = data.HV7 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV7 / 10000000000, frac_IV));
            data.HV8String = data.HV8 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV8 / 10000000000, frac_IV));
            data.HV9String = data.HV9 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV9 / 10000000000, frac_IV));
            data.HV10String = data.HV10 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV10 / 10000000000, frac_IV));
            #endregion

            //GVX波動度revision (分母為5天)
            #region 波動率revision 
            data.GVX1 = quote.GetValueFromIndex(40);
            // GVX block, indices 40 to 49, again formatted with frac_IV decimals.
            data.GVX2 = quote.GetValueFromIndex(41);
            data.GVX3 = quote.GetValueFromIndex(42);
            data.GVX4 = quote.GetValueFromIndex(43);
            data.GVX5 = quote.GetValueFromIndex(44);
            data.GVX6 = quote.GetValueFromIndex(45);
            data.GVX7 = quote.GetValueFromIndex(46);
            data.GVX8 = quote.GetValueFromIndex(47);
            data.GVX9 = quote.GetValueFromIndex(48);
            data.GVX10 = quote.GetValueFromIndex(49);

            data.GVX1String = data.GVX1 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.GVX1 / 10000000000, frac_IV));
            data.GVX2String = data.GVX2 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.GVX2 / 10000000000, frac_IV));
            data.GVX3String = data.GVX3 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.GVX3 / 10000000000, frac_IV));
            data.GVX4String = data.GVX4 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.GVX4 / 10000000000, frac_IV));
            data.GVX5String = data.GVX5 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.GVX5 / 10000000000, frac_IV));
            data.GVX6String = data.GVX6 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.GVX6 / 10000000000, frac_IV));
            data.GVX7String = data.GVX7 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.GVX7 / 10000000000, frac_IV));
            data.GVX8String = data.GVX8 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.GVX8 / 10000000000, frac_IV));
            data.GVX9String = data.GVX9 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.GVX9 / 10000000000, frac_IV));
            data.GVX10String = data.GVX10 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.GVX10 / 10000000000, frac_IV));
            #endregion

            //YZ_HV波動度
            #region YZ波動率
            data.HV_YZ1 = quote.GetValueFromIndex(50);
            // HV_YZ block, indices 50 to 59, formatted with frac_IV decimals.
            data.HV_YZ2 = quote.GetValueFromIndex(51);
            data.HV_YZ3 = quote.GetValueFromIndex(52);
            data.HV_YZ4 = quote.GetValueFromIndex(53);
            data.HV_YZ5 = quote.GetValueFromIndex(54);
            data.HV_YZ6 = quote.GetValueFromIndex(55);
            data.HV_YZ7 = quote.GetValueFromIndex(56);
            data.HV_YZ8 = quote.GetValueFromIndex(57);
            data.HV_YZ9 = quote.GetValueFromIndex(58);
            data.HV_YZ10 = quote.GetValueFromIndex(59);

            data.HV_YZ1String = data.HV_YZ1 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV_YZ1 / 10000000000, frac_IV));
            data.HV_YZ2String = data.HV_YZ2 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV_YZ2 / 10000000000, frac_IV));
            data.HV_YZ3String = data.HV_YZ3 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV_YZ3 / 10000000000, frac_IV));
            data.HV_YZ4String = data.HV_YZ4 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV_YZ4 / 10000000000, frac_IV));
            data.HV_YZ5String = data.HV_YZ5 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV_YZ5 / 10000000000, frac_IV));
            data.HV_YZ6String = data.HV_YZ6 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV_YZ6 / 10000000000, frac_IV));
            data.HV_YZ7String = data.HV_YZ7 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV_YZ7 / 10000000000, frac_IV));
            data.HV_YZ8String = data.HV_YZ8 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV_YZ8 / 10000000000, frac_IV));
            data.HV_YZ9String = data.HV_YZ9 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV_YZ9 / 10000000000, frac_IV));
            data.HV_YZ10String = data.HV_YZ10 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV_YZ10 / 10000000000, frac_IV));
            #endregion
            //波動度EWMA
            #region EWMA波動率

            data.HV_EWMA1 = quote.GetValueFromIndex(60);
            // HV_EWMA block, indices 60 to 69, formatted with frac_IV decimals.
            data.HV_EWMA2 = quote.GetValueFromIndex(61);
            data.HV_EWMA3 = quote.GetValueFromIndex(62);
            data.HV_EWMA4 = quote.GetValueFromIndex(63);
            data.HV_EWMA5 = quote.GetValueFromIndex(64);
            data.HV_EWMA6 = quote.GetValueFromIndex(65);
            data.HV_EWMA7 = quote.GetValueFromIndex(66);
            data.HV_EWMA8 = quote.GetValueFromIndex(67);
            data.HV_EWMA9 = quote.GetValueFromIndex(68);
            data.HV_EWMA10 = quote.GetValueFromIndex(69);

            data.HV_EWMA1String = data.HV_EWMA1 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV_EWMA1 / 10000000000, frac_IV));
            data.HV_EWMA2String = data.HV_EWMA2 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV_EWMA2 / 10000000000, frac_IV));
            data.HV_EWMA3String = data.HV_EWMA3 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV_EWMA3 / 10000000000, frac_IV));
            data.HV_EWMA4String = data.HV_EWMA4 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV_EWMA4 / 10000000000, frac_IV));
            data.HV_EWMA5String = data.HV_EWMA5 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV_EWMA5 / 10000000000, frac_IV));
            data.HV_EWMA6String = data.HV_EWMA6 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV_EWMA6 / 10000000000, frac_IV));
            data.HV_EWMA7String = data.HV_EWMA7 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV_EWMA7 / 10000000000, frac_IV));
            data.HV_EWMA8String = data.HV_EWMA8 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV_EWMA8 / 10000000000, frac_IV));
            data.HV_EWMA9String = data.HV_EWMA9 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV_EWMA9 / 10000000000, frac_IV));
            data.HV_EWMA10String = data.HV_EWMA10 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.HV_EWMA10 / 10000000000, frac_IV));
            #endregion
            //盤中49檔編號
            #region 盤中49檔編號
            data.RTRV1 = quote.GetValueFromIndex(70);
            // RTRV block, indices 70 to 79, the last one read from the quote and formatted with
            // frac_IV decimals.
            data.RTRV2 = quote.GetValueFromIndex(71);
            data.RTRV3 = quote.GetValueFromIndex(72);
            data.RTRV4 = quote.GetValueFromIndex(73);
            data.RTRV5 = quote.GetValueFromIndex(74);
            data.RTRV6 = quote.GetValueFromIndex(75);
            data.RTRV7 = quote.GetValueFromIndex(76);
            data.RTRV8 = quote.GetValueFromIndex(77);
            data.RTRV9 = quote.GetValueFromIndex(78);
            data.RTRV10 = quote.GetValueFromIndex(79);

            data.RTRV1String = data.RTRV1 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.RTRV1 / 10000000000, frac_IV));
            data.RTRV2String = data.RTRV2 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.RTRV2 / 10000000000, frac_IV));
            data.RTRV3String = data.RTRV3 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.RTRV3 / 10000000000, frac_IV));
            data.RTRV4String = data.RTRV4 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.RTRV4 / 10000000000, frac_IV));
            data.RTRV5String = data.RTRV5 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.RTRV5 / 10000000000, frac_IV));
            data.RTRV6String = data.RTRV6 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.RTRV6 / 10000000000, frac_IV));
            data.RTRV7String = data.RTRV7 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.RTRV7 / 10000000000, frac_IV));
            data.RTRV8String = data.RTRV8 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.RTRV8 / 10000000000, frac_IV));
            data.RTRV9String = data.RTRV9 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.RTRV9 / 10000000000, frac_IV));
            data.RTRV10String = data.RTRV10 == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)data.RTRV10 / 10000000000, frac_IV));
            #endregion
            // All seventy raw series values and their strings are set before return, each absent
            // one as "-".
            return data;
        }
    }
}
