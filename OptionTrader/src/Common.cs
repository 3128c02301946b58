/*
 * Holds the static state that the option trader's panels read and write (the underlying, the
 * T-board's strikes and rows, the strategy legs, the account and the display settings), along with
 * helpers built on that state. GetStrikePrice turns strike text into numbers, SetPrices picks the
 * strikes around a price, and CalcCost, CalcMarketValue and CalcUsedMargin total the legs in
 * orderDatas or any other list. Many helpers only pass their arguments on to Order.Common, Util,
 * Func or the order ticket. ChangeScenarioType stores the new mode before it broadcasts, so
 * listeners read scenarioType already switched.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using I4Framework;
using TCoreAPI;
using TCTradeWrapperAPILib;

namespace OptionTrader
{
    /// <summary>How a price column is coloured against the reference price (Order.Common.getColorType: 1 with the
    /// limit colours, 2 plain).</summary>
    public enum ColumnType
    {
        Id_Bid = 1,
    }

    /// <summary>Price colour classes of the quote panels (as Order.Common.getColorType gives them: 1 up, 2 down).</summary>
    public enum ColorType
    {
        ColorRed = 1,
        ColorGreen = 2,
    }

    /// <summary>The strategy panel's mode: Simulation builds from the strategy templates, ASPEN from free legs
    /// (Common.scenarioType, switched by Common.ChangeScenarioType).</summary>
    public enum ScenarioType
    {
        Simulation = 1,
        ASPEN = 2,
    }

    /// <summary>
    /// The option trader's shared state: the underlying (target) and its quote, the T-board's strikes and rows, the
    /// strategy legs, the trade account, display settings, and the helpers the panels share.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Several names share one value, which makes them aliases: change, highPrice and the other
        /// limit-coloured prices all equal 1, and yClosedPrice and settlment equal 2. A cast to int
        /// tells the two groups apart, while turning 1 back into a name yields only one of the
        /// aliased names.
        /// </summary>
        public enum Column3_Color
        {
            change = 1,
            highPrice = 1,
            lowPrice = 1,
            openingPrice = 1,
            upperLimitPrice = 1,
            lowerLimitPrice = 1,
            yClosedPrice = 2,
            settlment = 2,
        }

        #region underlying (target)
        /// <summary>
        /// One shared instance that every panel reads, so replacing it, rather than changing its
        /// members, leaves holders of the old reference with stale data.
        /// </summary>
        public static TargetData target = new TargetData();
        public static string target_symbol_underlying = "";
        public static string target_symbol_future = "";
        public static string target_symbol_hot = "";
        public static string target_symbol_hotMonth = "";
        public static string symbol_use_to_get_underlying = "";
        public static string Underlying = "";
        public static string UnderlyingG = "";
        public static string Future = "";
        public static string Hot = "";
        public static string HotMonth = "";
        /// <summary>
        /// Stays 0 until it is set; the chart's price marker hides while it is 0 or below.
        /// </summary>
        public static decimal target_price;
        public static decimal target_price_underlying;
        public static decimal target_price_underlyingG;
        public static decimal target_price_future;
        public static decimal target_reference_underlying;
        public static decimal target_upperlimit_underlying;
        public static decimal target_lowerlimit_underlying;
        public static decimal target_tick_underlying;
        public static decimal target_point_value;
        public static decimal point_value;
        public static int tick_size_len_underlying;
        public static double target_vix;
        public static bool futureMonthShift;
        public static bool enableSubUDQuote;
        #endregion

        #region T-board
        /// <summary>
        /// These collections hold the rows the grids show; the dictionaries below reach the same
        /// rows by strike.
        /// </summary>
        public static ObservableCollection<PriceData> priceDatas = new ObservableCollection<PriceData>();
        public static ObservableCollection<OptionData> optionDatasCall = new ObservableCollection<OptionData>();
        public static ObservableCollection<OptionData> optionDatasPut = new ObservableCollection<OptionData>();
        /// <summary>
        /// Keyed by decimal strike: decimal equality ignores trailing zeros, so 2.5m and 2.50m find
        /// the same entry whichever way the text was written.
        /// </summary>
        public static Dictionary<decimal, PriceData> dict_priceDatas = new Dictionary<decimal, PriceData>();
        public static Dictionary<decimal, OptionData> dict_optionDatas_call = new Dictionary<decimal, OptionData>();
        public static Dictionary<decimal, OptionData> dict_optionDatas_put = new Dictionary<decimal, OptionData>();
        /// <summary>Strike (as a number) to the strike text the option symbols carry.</summary>
        public static Dictionary<decimal, string> strike_strikePrice_map = new Dictionary<decimal, string>();
        /// <summary>Suffixes of adjusted strikes (a strike text ending with one is an adjusted contract).</summary>
        public static List<string> SetPRIADJ = new List<string>();
        /// <summary>
        /// The strikes that SetPrices searches; when this list is empty, price_S, price_L and
        /// price_H keep their last values.
        /// </summary>
        public static List<decimal> list_price = new List<decimal>();
        public static List<string> list_sub_symbols = new List<string>();
        public static Dictionary<string, long> dict_symbol_tradingPrice = new Dictionary<string, long>();
        /// <summary>
        /// ConcurrentDictionary lets several threads read and write these maps without a lock of
        /// their own.
        /// </summary>
        public static ConcurrentDictionary<string, string> dict_symbol_greeksType = new ConcurrentDictionary<string, string>();
        public static ConcurrentDictionary<string, string> dict_symbol_greeksType_subbed = new ConcurrentDictionary<string, string>();
        public static ConcurrentDictionary<string, Dictionary<string, string>> dictString2dic_user_quote = new ConcurrentDictionary<string, Dictionary<string, string>>();
        public static ConcurrentDictionary<string, Dictionary<string, string>> dictString2dic_default_quote = new ConcurrentDictionary<string, Dictionary<string, string>>();
        public static EndDateData enddata = new EndDateData();
        /// <summary>
        /// Set by SetPrices: the strike nearest the price, and its neighbours below and above.
        /// </summary>
        public static decimal price_S;
        public static decimal price_L;
        public static decimal price_H;
        public static decimal atm_price;
        public static decimal atm_price_close;
        public static decimal atm_price_prime1;
        public static decimal atm_price_prime2;
        public static double atm_iv;
        public static double defalut_iv;
        public static double defalut_hv;
        public static double max_barValue;
        public static string option_style = "0";
        public static string end_date = "";
        public static string end_date_future = "";
        public static string end_date_option = "";
        public static int left_day;
        public static int left_day_future;
        public static int left_day_option;
        public static int left_day_option_TDate;
        public static int select_left_day;
        public static bool isScrollIntoView;
        public static int ATMPriceType;
        public static string TCoreGreeksType = "TCore";
        #endregion

        #region strategy and analysis
        public static ObservableCollection<OrderData> orderDatas = new ObservableCollection<OrderData>();
        public static int order_uid;
        /// <summary>
        /// Stored as an int, not as ScenarioType; it holds 1 or 2 as the enum defines them.
        /// </summary>
        public static int scenarioType = (int)ScenarioType.Simulation;
        public static string scenarioSelect = "";
        /// <summary>Strategy templates sent as one spread order when newOrderType is 1.</summary>
        public static List<string> array_spread = new List<string>();
        public static int newOrderType;
        public static bool flag_RendSendOrder;
        public static bool enable_spread_order;
        public static bool IsDeteleOrder;
        public static bool isreload;
        public static int pre_plchart_ordercount;
        public static int analysis_type;
        public static int undate_type;
        public static int sigma_type;
        public static int hide_show_status;
        /// <summary>
        /// The number of decimals in the probability percentages on the density chart.
        /// </summary>
        public static int prob_digit = 2;
        public static double market_rate;
        /// <summary>
        /// The divisor CalcTime uses to turn days into years.
        /// </summary>
        public static double YearDays = 365;
        /// <summary>
        /// The price range of the charts; the price marker hides when max is not above min.
        /// </summary>
        public static decimal min_TCore;
        public static decimal max_TCore;
        /// <summary>
        /// list_S and list_PDF run in parallel, one density per price; the density chart draws only
        /// when both have the same count, at least two.
        /// </summary>
        public static List<decimal> list_S = new List<decimal>();
        public static List<decimal> list_TCoreS = new List<decimal>();
        /// <summary>
        /// Kept in any order; the density chart sorts a copy before it labels the prices.
        /// </summary>
        public static List<decimal> list_bep_price = new List<decimal>();
        public static List<double> list_PDF = new List<double>();
        public static Dictionary<decimal, decimal> Delta_dict_data = new Dictionary<decimal, decimal>();
        public static Dictionary<decimal, decimal> Gamma_dict_data = new Dictionary<decimal, decimal>();
        public static Dictionary<decimal, decimal> Theta_dict_data = new Dictionary<decimal, decimal>();
        public static Dictionary<decimal, decimal> Vega_dict_data = new Dictionary<decimal, decimal>();
        #endregion

        #region account and market
        /// <summary>
        /// Null until an account is chosen; ShowOrderBox then sends an empty account and broker.
        /// </summary>
        public static ADIAccount m_trade_account;
        public static ConcurrentDictionary<string, ADIMarginData> dict_accountMargin = new ConcurrentDictionary<string, ADIMarginData>();
        public static List<string> OrderExchange = new List<string>();
        public static string base_currency = "";
        public static string TCSystemName = "";
        public static List<string> M2_TCSystemName = new List<string>();
        public static bool IsM2;
        public static bool IsSSE;
        public static bool IsCFFEX;
        public static bool is_ETF_Ver;
        public static bool ApiLoader_is_ready;
        public static int diff_servertime;
        #endregion

        #region display settings
        /// <summary>
        /// Built once, when the class is first used, from the application root path at that moment.
        /// </summary>
        public static string user_setting = Prop.AppRootPath + "UserSetting.ini";
        public static string strAppExtendedResources = "";
        public static string DollarSign = "$";
        public static string ShortDollarGreeks = "";
        public static string MarginIsInteger = "0";
        public static string DeltaDisplayType = "0";
        public static string IVDisplayType = "0";
        public static string ShowSetPRIADJ = "1";
        public static string BarValuePropertyName = "OpenInterest";
        public static string BarValueShowHide = "1";
        public static string UpdateChangeColor = "0";
        public static int frac_Delta = 4;
        public static int frac_Gamma = 4;
        public static int frac_Theta = 4;
        public static int frac_Vega = 4;
        public static int frac_Rho = 4;
        public static int frac_IV = 2;
        public static int frac_HV = 2;
        public static int iv_multiple = 1;
        public static int delta_multiple = 1;
        /// <summary>
        /// Rising prices are red and falling ones green unless a setting replaces these brushes.
        /// </summary>
        public static SolidColorBrush brush_up = Brushes.Red;
        public static SolidColorBrush brush_down = Brushes.Green;
        #endregion

        /// <summary>Switches the strategy panel between templates (1) and free legs (2).</summary>
        public static void ChangeScenarioType(int type)
        {
            // Set first, so every handler of the broadcast below sees the new mode.
            scenarioType = type;
            Func.SendMessage(Application.Current, Define.MessageType.Update, "", "OptionTrader_ChangeScenarioType");
        }

        /// <summary>Days to years, as the pricing models take time.</summary>
        public static double CalcTime(double days)
        {
            // Example: 30 days gives 30 / 365 ≈ 0.0822 years.
            return days / YearDays;
        }

        /// <summary>The strike as a number from its text (adjusted-strike suffixes dropped); 0 when it is not one.</summary>
        public static decimal GetStrikePrice(string strike)
        {
            decimal value;
            // Only the first matching suffix is removed. Empty entries are skipped because every
            // string ends with "": such an entry would strip nothing and still stop the search.
            foreach (string adj in SetPRIADJ)
            {
                if (adj != "" && strike.EndsWith(adj))
                {
                    strike = strike.Substring(0, strike.Length - adj.Length);
                    break;
                }
            }
            // A failed parse leaves value at 0, so text that is not a number gives 0. Example:
            // "2500A" with "A" in SetPRIADJ becomes "2500" and then 2500.
            decimal.TryParse(strike, out value);
            return value;
        }

        /// <summary>A dollar greek in short form: thousands as K, millions as M, billions as B.</summary>
        public static string GetShortDollarGreeksString(decimal value)
        {
            // The magnitude picks the unit, so negative values get a suffix too: -2500 gives
            // "-2.5K", and 1234567 gives "1.23M" because "0.##" rounds to two decimals.
            decimal abs = Math.Abs(value);
            if (abs >= 1000000000m)
                return (value / 1000000000m).ToString("0.##") + "B";
            if (abs >= 1000000m)
                return (value / 1000000m).ToString("0.##") + "M";
            if (abs >= 1000m)
                return (value / 1000m).ToString("0.##") + "K";
            return value.ToString("0.##");
        }

        /// <summary>The strikes of the board around the target price: price_S the strike nearest to it, price_L and
        /// price_H the strikes below and above.</summary>
        public static void SetPrices(decimal price)
        {
            if (list_price.Count == 0)
                return;
            // A sorted copy, so list_price keeps its own order; the neighbours are taken by
            // position in this copy.
            List<decimal> sorted = list_price.OrderBy(p => p).ToList();
            int index = 0;
            for (int i = 1; i < sorted.Count; i++)
            {
                // The comparison is strict, so on a tie the lower strike, found first, wins.
                // Example: strikes 100, 110 and 120 with price 105 give index 0, so S = 100, L =
                // 100 and H = 110.
                if (Math.Abs(sorted[i] - price) < Math.Abs(sorted[index] - price))
                    index = i;
            }
            price_S = sorted[index];
            // Clamped at both ends: at the lowest strike price_L equals price_S, and at the
            // highest price_H equals price_S (price 117 gives S = 120, L = 110, H = 120).
            price_L = sorted[Math.Max(0, index - 1)];
            price_H = sorted[Math.Min(sorted.Count - 1, index + 1)];
        }

        /// <summary>The premium of the legs: paid (buy) counts positive, received (sell) negative.</summary>
        public static decimal CalcCost(IEnumerable<OrderData> legs)
        {
            decimal total = 0;
            foreach (OrderData od in legs)
            {
                // Stock legs, those whose symbol starts with "TC.S.", are left out here and
                // counted by CalcMarketValue instead, so the two sums split the legs between them.
                if (od.Symbol.StartsWith("TC.S."))
                    continue;
                total += SignedAmount(od);
            }
            return total;
        }

        /// <summary>The market value of the stock legs: bought counts positive, sold negative.</summary>
        public static decimal CalcMarketValue(List<OrderData> legs)
        {
            decimal total = 0;
            foreach (OrderData od in legs)
            {
                if (od.Symbol.StartsWith("TC.S."))
                    total += SignedAmount(od);
            }
            return total;
        }

        /// <summary>The margin the legs use: the sum of their margins.</summary>
        public static decimal CalcUsedMargin(IEnumerable<OrderData> legs)
        {
            decimal total = 0;
            foreach (OrderData od in legs)
            {
                decimal margin;
                // A margin that does not parse, such as empty text, adds nothing.
                if (decimal.TryParse(od.Margin, out margin))
                    total += margin;
            }
            return total;
        }

        private static decimal SignedAmount(OrderData od)
        {
            decimal price, pointValue;
            // A price that does not parse counts as 0, which makes the amount 0; a point value
            // that does not parse counts as 1.
            decimal.TryParse(od.Price, out price);
            if (!decimal.TryParse(od.PointValue, out pointValue))
                pointValue = 1;
            decimal amount = price * od.Qty * pointValue;
            // Example: buying at 2.5 with quantity 3 and point value 50 gives 375, and selling
            // gives -375. Any side other than Buy counts as a sale.
            return od.Side == Define.SIDE.Buy ? amount : -amount;
        }

        /// <summary>
        /// From here to GetMarginItem, each helper hands its arguments to Order.Common unchanged
        /// and returns its result.
        /// </summary>
        public static int getColorType(int type, long value, long reference, long upper, long lower)
        {
            return Order.Common.getColorType(type, value, reference, upper, lower);
        }

        public static string GetQuotePreferenceSetting(string symbol, string key)
        {
            return Order.Common.GetQuotePreferenceSetting(symbol, key);
        }

        public static string GetUnderlyingO(string symbol)
        {
            return Order.Common.GetUnderlyingO(symbol);
        }

        public static decimal Normalize(decimal value)
        {
            return Order.Common.Normalize(value);
        }

        public static bool IsTextAllowed_PosNum(string text)
        {
            return Order.Common.IsTextAllowed_PosNum(text);
        }

        public static bool IsTextAllowed_PosInt(string text)
        {
            return Order.Common.IsTextAllowed_PosInt(text);
        }

        public static ADIPosition GetPositionItem()
        {
            return Order.Common.GetPositionItem();
        }

        public static ADIAccount GetAccountItem()
        {
            return Order.Common.GetAccountItem();
        }

        public static ADIMargin GetMarginItem()
        {
            return Order.Common.GetMarginItem();
        }

        /// <summary>
        /// Reads the "TradingDate" field of the instrument's information.
        /// </summary>
        public static string GetTradingDate(string symbol)
        {
            return Util.GetSingleInstrumentInfo("TradingDate", symbol);
        }

        public static string ReadValue(string section, string key, string path, string defaultValue)
        {
            return Util.ReadValue(section, key, path, defaultValue);
        }

        public static string[] ReadSections(string path)
        {
            return Util.ReadSections(path);
        }

        public static string[] ReadKeys(string section, string path)
        {
            return Util.ReadKeys(section, path);
        }

        public static ImageSource GetImageFromFile(string path, ImageFormat format)
        {
            return Func.GetImageFromFile(null, path, format, true);
        }

        /// <summary>The strategy panel's quote API (StrategyOrder.QuoteAPI): its own connection, with the panel's quote,
        /// connection and topic handlers attached.</summary>
        public static TCQuoteWrapperAPILib.TCQuoteAPIEx GetQuoteAPI()
        {
            // Dereferences StrategyOrder.self, so the strategy panel's instance has to be set
            // before this is called.
            return StrategyOrder.self.ConnectQuote();
        }

        public static TCQuoteAdvAPILib.QuoteAdvAPI GetQuoteAdvAPI()
        {
            // Each call makes a new instance, which belongs to the caller.
            return new TCQuoteAdvAPILib.QuoteAdvAPI();
        }

        /// <summary>Opens the order ticket for the symbol with the trade account of the panel (quantity 0: the
        /// ticket's own default).</summary>
        public static void ShowOrderBox(string symbol, int side, int qty = 0, int price = 0)
        {
            string account = m_trade_account != null ? m_trade_account.Account : "";
            string brokerid = m_trade_account != null ? m_trade_account.BrokerID : "";
            // The ticket takes the quantity before the side, which is the reverse of this method's
            // parameter order. The underlying is also passed, with 0 and an empty list for the
            // remaining arguments.
            NewOrderBox.MutilControl.ShowOrderBox(0, account, brokerid, symbol, qty, side, target_symbol_underlying, new List<string>(), 0, price);
        }

        /// <summary>The ticket that accumulates the last five orders (UseLastFiveOrderBox); it opens as the order
        /// ticket.</summary>
        public static void ShowOrderBox2(string symbol, int side)
        {
            // Opens the same ticket as ShowOrderBox, with the default quantity and price.
            ShowOrderBox(symbol, side);
        }

        /// <summary>Points the open order tickets at the symbol (no side given).</summary>
        public static void ChangeOrderBoxSymbol(string symbol)
        {
            // The second slot of the message data is the side, and it is left empty.
            Func.SendMessage(Application.Current, Define.MessageType.General, new string[] { symbol, "" }, "NewOrderBox_ChangeSymbol");
        }

        /// <summary>Opens the symbol's intraday trend chart: in the one shared chart window, or in a new window of its
        /// own.</summary>
        public static void ShowTechWindow(string symbol, string name, bool newWindow = false)
        {
            if (newWindow)
                TargetQuote.ShowDayTrendMultiChart(symbol, name);
            else
                TargetQuote.ShowDayTrendChart(symbol, name);
        }

        /// <summary>Tells how many orders the legs are sent as; the sending goes on meanwhile.</summary>
        public static void ShowNewOrderPlaceCountMessage()
        {
            // The count is read now and fixed in the text, so legs added or removed later do not
            // change the message.
            string text = string.Format(Func.GetResource("OptionTrader.NewOrderPlaceCount", "{0} orders are being placed.").ToString(), orderDatas.Count);
            // BeginInvoke queues the box on the UI thread and returns at once, so the caller's
            // sending goes on while the box is open.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => MessageBox.Show(Application.Current.MainWindow, text)));
        }
    }
}
