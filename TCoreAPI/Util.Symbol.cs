using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using I4Framework;
using TCQuoteWrapperAPILib;

namespace TCoreAPI
{
    /// <summary>
    /// Symbol and price helpers over the trading core's quote API.
    /// Symbols are dot-separated ids: "TC.&lt;type&gt;.&lt;exchange&gt;.&lt;product&gt;[.&lt;month&gt;[.&lt;C|P&gt;.&lt;strike&gt;]]",
    /// for example "TC.F.TWF.TXF.202312" or "TC.O.TWF.TXO.202312.C.17000"; a spread joins two ids with '^'.
    /// Prices travel as long integers scaled by 10^10 (long.MinValue: no price).
    /// Instrument fields are asked from the core by key; the core keeps most of them per product
    /// or product month, so a field missing for a full id is asked again for the id's shorter
    /// prefixes, down to the product ("TC.O.TWF.TXO").
    /// </summary>
    public static partial class Util
    {
        /// <summary>The scale of the core's long prices.</summary>
        private const decimal PriceScale = 10000000000m;

        private static TCQuoteAPIEx quoteApi;
        private static readonly object quoteApiLock = new object();

        /// <summary>This library's own connection to the core's quote API.</summary>
        private static TCQuoteAPIEx QuoteApi
        {
            get
            {
                lock (quoteApiLock)
                {
                    return quoteApi ?? (quoteApi = new TCQuoteAPIEx());
                }
            }
        }

        /// <summary>Instrument fields of a symbol, as the core gives them (strings; "" when unknown).</summary>
        public class InstrumentInfo
        {
            public string Instrument = "";
            public string TickSize = "";
            public string TradableTime = "";
            public string PointValue = "";
            public string SetPRIADJ = "";
            public string HotMonth = "";
            public string HotMonth2 = "";
            public string Underlying = "";
            public string Underlying_F = "";
            public string Numerator = "";
            public string Denominator = "";
            public string Currency = "";
            public string PositionEffect = "";
            public string SettlementTime = "";
            public string NewFormatOCT = "";
            public string SpecificOCT = "";
        }

        /// <summary>One instrument field by key ("2" tick size, "3" trading hours, "6" point value, or a field name such as "SetPRIADJ", "Underlying.G").</summary>
        public static string GetSingleInstrumentInfo(string key, string symbol)
        {
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(symbol))
            {
                return "";
            }
            string id = symbol;
            while (true)
            {
                string value = Convert.ToString((object)QuoteApi.GetInstrumentInfo(key, id)) ?? "";
                if (value != "")
                {
                    return value;
                }
                int dot = id.LastIndexOf('.');
                if (dot < 0 || id.Split('.').Length <= 4)
                {
                    return "";
                }
                id = id.Substring(0, dot);
            }
        }

        public static InstrumentInfo GetInstrumentInfo(string symbol)
        {
            return new InstrumentInfo
            {
                Instrument = GetSingleInstrumentInfo("Instrument", symbol),
                TickSize = GetSingleInstrumentInfo("2", symbol),
                TradableTime = GetSingleInstrumentInfo("3", symbol),
                PointValue = GetSingleInstrumentInfo("6", symbol),
                SetPRIADJ = GetSingleInstrumentInfo("SetPRIADJ", symbol),
                HotMonth = GetSingleInstrumentInfo("HotMonth", symbol),
                HotMonth2 = GetSingleInstrumentInfo("HotMonth2", symbol),
                Underlying = GetSingleInstrumentInfo("Underlying", symbol),
                Underlying_F = GetSingleInstrumentInfo("Underlying.F", symbol),
                Numerator = GetSingleInstrumentInfo("Numerator", symbol),
                Denominator = GetSingleInstrumentInfo("Denominator", symbol),
                Currency = GetSingleInstrumentInfo("Currency", symbol),
                PositionEffect = GetSingleInstrumentInfo("PositionEffect", symbol),
                SettlementTime = GetSingleInstrumentInfo("SettlementTime", symbol),
                NewFormatOCT = GetSingleInstrumentInfo("NewFormatOCT", symbol),
                SpecificOCT = GetSingleInstrumentInfo("SpecificOCT", symbol),
            };
        }

        /// <summary>The underlying of a derivative (an option's underlying contract).</summary>
        public static string GetUnderlying(string symbol)
        {
            return GetSingleInstrumentInfo("Underlying", symbol);
        }

        /// <summary>The futures contract that stands for the option's underlying.</summary>
        public static string GetUnderlying_F(string symbol)
        {
            return GetSingleInstrumentInfo("Underlying.F", symbol);
        }

        public static string GetUnderlying_G(string symbol)
        {
            return GetSingleInstrumentInfo("Underlying.G", symbol);
        }

        /// <summary>The symbol's name from the core ("" when the core has none).</summary>
        public static string GetSymbolName(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return "";
            }
            return Convert.ToString((object)QuoteApi.GetSymbolName(symbol)) ?? "";
        }

        /// <summary>Expiry date as the core gives it ("yyyyMMdd"; "" when none).</summary>
        public static string GetExpirationDate(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return "";
            }
            return Convert.ToString((object)QuoteApi.GetExpirationDate(symbol)) ?? "";
        }

        public static string GetCurrencyExchangeRate(string currency)
        {
            return Convert.ToString((object)QuoteApi.GetCurrencyExchangeRate(currency)) ?? "";
        }

        public static List<string> SymbolLookup(int type, string keyword)
        {
            return Quote.SymbolLookup(QuoteApi, type, keyword);
        }

        /// <summary>The product show name: the id without its "TC.&lt;type&gt;.&lt;exchange&gt;" head, e.g. "TXF.202312" for "TC.F.TWF.TXF.202312".</summary>
        public static string GetProductShowName(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return "";
            }
            string[] parts = symbol.Split('.');
            if (parts.Length <= 3)
            {
                return symbol;
            }
            return string.Join(".", parts.Skip(3));
        }

        /// <summary>The product show name with the product's price-adjustment mark taken into account (the core's SetPRIADJ).</summary>
        public static string GetProductShowName2(string symbol)
        {
            return GetProductShowNameWithSetPRIADJ(symbol, GetSingleInstrumentInfo("SetPRIADJ", symbol));
        }

        /// <summary>The short name of a product: its product code, e.g. "TXF".</summary>
        public static string GetProductShowName3(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return "";
            }
            string[] parts = symbol.Split('.');
            return parts.Length > 3 ? parts[3] : symbol;
        }

        /// <summary>
        /// The product show name of an adjusted contract: the product code ends with one of the
        /// adjustment marks listed in setPRIADJ (comma-separated), which is dropped from the name.
        /// </summary>
        public static string GetProductShowNameWithSetPRIADJ(string symbol, string setPRIADJ)
        {
            string name = GetProductShowName(symbol);
            if (string.IsNullOrEmpty(setPRIADJ) || string.IsNullOrEmpty(symbol))
            {
                return name;
            }
            string[] parts = symbol.Split('.');
            if (parts.Length <= 3)
            {
                return name;
            }
            foreach (string mark in setPRIADJ.Split(','))
            {
                if (mark != "" && parts[3].Length > mark.Length && parts[3].EndsWith(mark))
                {
                    parts[3] = parts[3].Substring(0, parts[3].Length - mark.Length);
                    return string.Join(".", parts.Skip(3));
                }
            }
            return name;
        }

        /// <summary>Product and product name of a position or report, spreads included (spread names from the resources "TCoreAPI.SpreadType.k&lt;type&gt;[.&lt;exchange&gt;]").</summary>
        public static void GetProductAndProductName(string _Symbol, string _SymbolA, string _SymbolB, string _SpreadType, string _SpreadTypeString, ref string _Product, ref string _ProductName)
        {
            string spreadName = "";
            string[] currencyInfo = _Symbol.Split('.');
            if (currencyInfo.Length >= 3)
            {
                spreadName = Func.GetResource("TCoreAPI.SpreadType.k" + _SpreadType + "." + currencyInfo[2], "").ToString();
            }
            if (!string.IsNullOrEmpty(_SpreadTypeString))
            {
                spreadName = _SpreadTypeString;
            }
            if (spreadName == "")
            {
                spreadName = Func.GetResource("TCoreAPI.SpreadType.k" + _SpreadType, "").ToString();
            }
            if (string.IsNullOrEmpty(_SpreadType) || _SpreadType == "0" || string.IsNullOrEmpty(spreadName))
            {
                if (_Symbol.IndexOf("^") > 0)
                {
                    if (_SymbolA != "" && _SymbolB != "")
                    {
                        _Product = GetProductShowName(_SymbolA) + " & " + GetProductShowName(_SymbolB);
                        _ProductName = GetSymbolName(_SymbolA) + " & " + GetSymbolName(_SymbolB);
                    }
                    else
                    {
                        _Product = _Symbol;
                    }
                }
                else
                {
                    _Product = GetProductShowName(_Symbol);
                    _ProductName = GetSymbolName(_Symbol);
                }
                return;
            }
            _Product = spreadName;
            _ProductName = spreadName;
            string pA = GetProductShowName(_SymbolA);
            string pB = GetProductShowName(_SymbolB);
            string[] legs = _Symbol.Split('^');
            if (pA != "" && pB != "")
            {
                _Product += " " + pA + " & " + pB;
            }
            else if (legs.Length > 1)
            {
                _Product += " " + GetProductShowName(legs[0]) + " & " + legs[1];
            }
            else
            {
                string product = GetProductShowName(_Symbol);
                _Product = product != "" ? product : _Symbol;
            }
            string nA = GetSymbolName(_SymbolA);
            string nB = GetSymbolName(_SymbolB);
            if (nA != "" && nB != "")
            {
                _ProductName += " " + nA + " & " + nB;
            }
            else if (legs.Length > 1)
            {
                _ProductName += " " + GetProductShowName(legs[0]) + " & " + legs[1];
            }
        }

        /// <summary>Bond category of a stock-market symbol ("" for a plain stock).</summary>
        public static string GetBondsType(string symbol)
        {
            return GetSingleInstrumentInfo("BondsType", symbol);
        }

        /// <summary>Smallest buy lot of a bond (1 when the core has none).</summary>
        public static int GetBondsLongTradingUnit(string symbol)
        {
            return int.TryParse(GetSingleInstrumentInfo("BUnit", symbol), out int unit) && unit > 0 ? unit : 1;
        }

        /// <summary>Smallest short-sell lot of a bond (1 when the core has none).</summary>
        public static int GetBondsShortTradingUnit(string symbol)
        {
            return int.TryParse(GetSingleInstrumentInfo("SUnit", symbol), out int unit) && unit > 0 ? unit : 1;
        }

        /// <summary>Tick size of the symbol as a number (0 when unknown).</summary>
        private static decimal TickOf(string symbol)
        {
            decimal.TryParse(GetSingleInstrumentInfo("2", symbol), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal tick);
            return tick > 0 ? tick : 0m;
        }

        /// <summary>Decimal places of the symbol's tick size as the core writes it ("0.25" gives 2, "5" gives 0); 4 when the core has no tick size.</summary>
        private static int TickDigits(string symbol)
        {
            string tick = GetSingleInstrumentInfo("2", symbol);
            if (!decimal.TryParse(tick, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal value))
            {
                return 4;
            }
            string text = value.ToString(CultureInfo.InvariantCulture);
            return text.IndexOf('.') < 0 ? 0 : text.Length - text.IndexOf('.') - 1;
        }

        /// <summary>True for products quoted in fractions (numerator or denominator above one), shown with all their digits.</summary>
        private static bool IsFractional(string symbol)
        {
            decimal.TryParse(GetSingleInstrumentInfo("Numerator", symbol), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal numerator);
            decimal.TryParse(GetSingleInstrumentInfo("Denominator", symbol), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal denominator);
            return numerator > 1 || denominator > 1;
        }

        /// <summary>Drops trailing zeros: 1.500 gives 1.5, 2.000 gives 2.</summary>
        public static decimal Normalize(decimal value)
        {
            return value / 1.000000000000000000000000000000000m;
        }

        /// <summary>
        /// A core price for display: price / 10^10 with the decimal places of the symbol's tick size
        /// ("-" for no price or no symbol); fractional products show all their digits.
        /// </summary>
        public static string ConvertToDisplay(string symbol, long price)
        {
            if (string.IsNullOrEmpty(symbol) || price == long.MinValue)
            {
                return "-";
            }
            if (IsFractional(symbol))
            {
                return ConvertToDisplay2(symbol, price, true);
            }
            return (price / PriceScale).ToString("F" + TickDigits(symbol), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A core price for display, second form: with digit above 0, that many decimal places;
        /// else with normalize all significant digits, without it the tick size's places.
        /// </summary>
        public static string ConvertToDisplay2(string symbol, long price, bool normalize = false, int digit = 0)
        {
            if (price == long.MinValue)
            {
                return "-";
            }
            decimal value = price / PriceScale;
            if (digit > 0)
            {
                return value.ToString("F" + digit, CultureInfo.InvariantCulture);
            }
            if (normalize)
            {
                return Normalize(value).ToString(CultureInfo.InvariantCulture);
            }
            return value.ToString("F" + TickDigits(symbol), CultureInfo.InvariantCulture);
        }

        /// <summary>A displayed price back to the core's long form (price * 10^10); long.MinValue when the text is no number.</summary>
        public static long ConvertToTrade(string symbol, string price)
        {
            if (!decimal.TryParse(price, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal value))
            {
                return long.MinValue;
            }
            return (long)Math.Round(value * PriceScale);
        }

        /// <summary>The tick size that applies at price, as the core gives it (the core gives one per instrument; 0 when unknown).</summary>
        public static decimal GetPriceTickSize(string symbol, decimal price)
        {
            return TickOf(symbol);
        }

        /// <summary>The step of one tick: the tick size times the numerator of fractional products (0.01 with numerator 5 gives 0.05).</summary>
        private static decimal StepOf(string symbol)
        {
            int.TryParse(GetSingleInstrumentInfo("Numerator", symbol), out int numerator);
            return TickOf(symbol) * (numerator > 1 ? numerator : 1);
        }

        /// <summary>The step below and the step above price: { down, up }.</summary>
        public static decimal[] GetPriceTickSize2(string symbol, decimal price)
        {
            decimal step = StepOf(symbol);
            return new[] { step, step };
        }

        /// <summary>price moved by ticks steps, up for a positive count and down for a negative one (100 with -3 and tick 0.25 gives 99.25); unchanged when the tick size is unknown.</summary>
        public static decimal GetPriceByTick(string symbol, decimal price, int ticks)
        {
            return price + ticks * StepOf(symbol);
        }

        /// <summary>
        /// The mid of bid and ask (display strings) in the symbol's display form; a mid between two
        /// ticks goes to the one on the last trade's side. "-" when bid or ask is missing.
        /// </summary>
        public static string CalcMidPrice(string symbol, string bid, string ask, string tradingPrice)
        {
            if (!decimal.TryParse(bid, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal b)
                || !decimal.TryParse(ask, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal a))
            {
                return "-";
            }
            decimal mid = (b + a) / 2;
            decimal tick = StepOf(symbol);
            if (tick > 0 && mid % tick != 0)
            {
                decimal down = Math.Floor(mid / tick) * tick;
                bool up = decimal.TryParse(tradingPrice, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal trade) && trade > mid;
                mid = up ? down + tick : down;
            }
            return ConvertToDisplay(symbol, (long)Math.Round(mid * PriceScale));
        }

        /// <summary>
        /// Compares two displayed values: change gets new - old (with the places of the longer of the two,
        /// "+" when up) and color 1 up, 2 down, 0 unchanged; color -1 when either is no number.
        /// </summary>
        public static void GetPriceChangeStringAndColor(string oldValue, string newValue, ref string change, ref int color)
        {
            if (!decimal.TryParse(oldValue, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal o)
                || !decimal.TryParse(newValue, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal n))
            {
                color = -1;
                return;
            }
            int places = Math.Max(Places(oldValue), Places(newValue));
            decimal diff = n - o;
            change = (diff > 0 ? "+" : "") + diff.ToString("F" + places, CultureInfo.InvariantCulture);
            color = diff > 0 ? 1 : diff < 0 ? 2 : 0;
        }

        private static int Places(string number)
        {
            int dot = number.Trim().IndexOf('.');
            return dot < 0 ? 0 : number.Trim().Length - dot - 1;
        }
    }
}
