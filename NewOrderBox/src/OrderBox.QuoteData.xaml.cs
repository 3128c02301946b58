/*
 * Turns each quote-API callback into display state for one order panel. Greeks set the IV, delta
 * and gamma strings and toggle a low-delta warning. Price snapshots for stocks, futures and
 * options are converted from scaled longs, with long.MinValue read as absent, into strings on
 * orderData, symbolData and fiveData. The raw m_ price fields, the limits and the underlying's
 * price are kept for the rest of the class. Data objects are written on the callback thread, while
 * control changes are queued with Dispatcher.BeginInvoke. A needSetPrice flag, cleared here, makes
 * the next matching snapshot fill the price boxes once, and option quotes manage underlying
 * subscriptions through m_list_subSymbol.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using TCoreAPI;
using static I4Framework.Define;
using System.Windows.Threading;
using I4Framework;

namespace NewOrderBox
{
    public partial class OrderBox
    {
        /// <summary>
        /// Handles every quote callback for this panel: option greeks and price snapshots for
        /// stocks, futures and options. Any exception is caught and logged at the bottom, so one
        /// bad packet never escapes to the quote API's caller. Work that touches WPF controls is
        /// queued to the Dispatcher. The orderData and symbolData fields are written directly from
        /// the calling thread.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            // Every branch below casts QuoteData to the class that the DataType and SecurityType
            // codes announce. An object of another class throws InvalidCastException, which the
            // catch at the bottom logs. Fields assigned before a throw keep their new values, so
            // one failing packet can leave orderData or symbolData partly updated for that tick.
            try
            {
                // Only the Greeks and Price data types are handled. Any other DataType value fails
                // both tests, and the method returns without changing any field or control.
                if (DataType == (int)SysParaQuoteDataType.Greeks)
                {
                    // SecurityType is not consulted on the greeks path. This cast therefore relies
                    // on the feed always passing an OptionGreeks object when DataType is Greeks;
                    // anything else ends in the catch.
                    TCQuoteWrapperAPILib.OptionGreeks optionGreeks = (TCQuoteWrapperAPILib.OptionGreeks)QuoteData;

                    // Greeks for any symbol other than the one in the order are ignored.
                    if (optionGreeks.Symbol == orderData.Symbol)
                    {
                        // Greeks arrive as scaled longs, and long.MinValue means no value. ImpVol
                        // is divided by 10^10 and shown as a percentage with two decimals. For
                        // example, 253400000000 gives 25.34, shown as "25.34%".
                        string str_impVol = (optionGreeks.ImpVol == long.MinValue) ?
                            "0%" :
                            string.Format("{0:F2}", Math.Round(Convert.ToDecimal(optionGreeks.ImpVol) / 10000000000, 2)) + "%";
                        // Delta uses the same 10^10 scale plus an extra division by 100, giving a
                        // plain ratio with four decimals. For example, 50000000000 / 10^10 = 5,
                        // then / 100 = 0.05, shown as "0.0500". A missing delta becomes "0", which
                        // then triggers the low-delta warning below.
                        string str_delta = (optionGreeks.Delta == long.MinValue) ? "0" : string.Format("{0:F4}", Math.Round(Convert.ToDecimal(optionGreeks.Delta) / 10000000000 / 100, 4));
                        // Gamma uses only the 10^10 scale, with four decimals.
                        string str_gamma = (optionGreeks.Gamma == long.MinValue) ? "0" : string.Format("{0:F4}", Math.Round(Convert.ToDecimal(optionGreeks.Gamma) / 10000000000, 4));

                        // These are plain string assignments on the callback thread. A missing IV
                        // is stored as "0%" and a missing delta or gamma as "0". After any greeks
                        // packet for the order's symbol, these three fields therefore never hold
                        // an empty string.
                        orderData.IV = str_impVol;
                        orderData.Delta = str_delta;
                        orderData.Gamma = str_gamma;


                        // The delta warning is only evaluated for symbols with the "TC.O." prefix.
                        // It runs only when the formatted delta string differs from the last one
                        // seen. Repeated greeks with the same delta therefore do not queue
                        // redundant UI work.
                        if (m_symbol.StartsWith("TC.O.") && m_delta!=str_delta)
                        {
                            // m_delta is stored before the dispatch so the queued delegates read
                            // the newest value. A later greeks update can overwrite it before an
                            // older delegate runs, and the label then shows the newest delta.
                            m_delta = str_delta;
                            // The greeks matched orderData.Symbol, while the prefix test above
                            // looked at m_symbol. The warning path therefore needs both fields to
                            // describe the same option.
                            double delta = 0;
                            // If parsing fails, delta stays 0, which is at or below any
                            // non-negative min_delta. An unparsable delta therefore shows the
                            // low-delta warning.
                            double.TryParse(str_delta, out delta);
                            // The comparison uses the absolute value so puts with a negative delta
                            // are checked the same way as calls. For example, -0.0300 counts as
                            // 0.0300.
                            if (Math.Abs(delta) <= min_delta)
                            {
                                // ContextIdle runs after normal-priority UI work. The warning
                                // panels therefore update after pending layout and input, not in
                                // the middle of them.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate ()
                                {
                                    // The label is filled from m_delta as it stands when the
                                    // delegate runs, not from the str_delta of this packet.
                                    // grid_msg is made visible together with stackPanel_msg2
                                    // because a WPF child is not shown while its container is
                                    // collapsed.
                                    grid_msg.Visibility = Visibility.Visible;
                                    stackPanel_msg2.Visibility = Visibility.Visible;
                                    text_delta.Text = m_delta;
                                }));
                            }
                            else
                            {
                                // This path runs when the absolute delta is above min_delta. For
                                // example, with a min_delta of 0.05, a delta string of "-0.0800"
                                // gives 0.08 and clears the warning, while "0.0300" would have
                                // shown it.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate ()
                                {
                                    // grid_msg is shared with stackPanel_msg1. The outer grid is
                                    // hidden only when the other message is also collapsed, so
                                    // clearing the delta warning never hides an unrelated message.
                                    if (stackPanel_msg1.Visibility == Visibility.Collapsed)
                                    {
                                        grid_msg.Visibility = Visibility.Collapsed;
                                    }
                                    // On this path the delta panel is collapsed whatever happened
                                    // to the outer grid. The label is still refreshed, so it
                                    // already holds the latest delta if the panel is shown again
                                    // later.
                                    stackPanel_msg2.Visibility = Visibility.Collapsed;
                                    text_delta.Text = m_delta;
                                }));
                            }
                        }
                    }
                }
                else if (DataType == (int)SysParaQuoteDataType.Price)
                {
                    // SecurityType selects the quote class that QuoteData is cast to. Values other
                    // than Stock, Future and Option match no case, so the tick is dropped without
                    // logging and without touching any field.
                    switch (SecurityType)
                    {
                        case (int)TCoreAPI.TSecurityType.Stock:
                            {
                                // Stock snapshot handling starts here. The Future and Option cases
                                // reuse the same local names, which C# allows because each case
                                // body is its own braced block with its own scope.
                                TCQuoteWrapperAPILib.QuoteDataStock quoteData = (TCQuoteWrapperAPILib.QuoteDataStock)QuoteData;

                                // Each symbol's first quote is logged once. Dic_quotesymbol only
                                // records which symbols have been logged, and the key and value
                                // are the same string.
                                if (!Dic_quotesymbol.ContainsKey(quoteData.Symbol))
                                {
                                    // The symbol is recorded before the log call, so every later
                                    // tick for it skips this block. Dic_quotesymbol is shared by
                                    // the Stock, Future and Option cases, and nothing in this
                                    // method removes entries. It therefore grows by one entry per
                                    // distinct symbol, and a symbol logged in one case is not
                                    // logged again in another.
                                    Dic_quotesymbol[quoteData.Symbol] = quoteData.Symbol;
                                    Func.SystemLogger(LogStatus.屬性, this, "[QuoteAPI_OnQuoteData] QuoteData: Symbol=" + quoteData.Symbol +
                                           " TradingPrice=" + quoteData.TradingPrice +
                                           " Bid=" + quoteData.Bid +
                                           " Ask=" + quoteData.Ask);
                                }

                                // The raw price fields used elsewhere in this class, such as the
                                // limits and mid, only follow the panel's own symbol. Other
                                // symbols are logged and still flow into the display strings
                                // below, but those strings are only applied under the
                                // orderData.Symbol check.
                                if (m_symbol == quoteData.Symbol)
                                {
                                    // These raw fields are copied without the long.MinValue test
                                    // that the display strings get below. An absent bid, for
                                    // example, is stored in m_bid as long.MinValue, and any code
                                    // reading these fields has to test for that marker itself.
                                    m_tradingPrice = quoteData.TradingPrice;
                                    m_referenctPrice = quoteData.ReferencePrice;
                                    m_bid = quoteData.Bid;
                                    m_ask = quoteData.Ask;
                                    // Index 1001 is read straight from the quote's generic value
                                    // table into m_mid.
                                    m_mid = quoteData.GetValueFromIndex(1001);
                                    // PriceUpLimit and PriceDnLimit take the scaled upper and
                                    // lower limits of the panel's own symbol. They are also
                                    // unfiltered, so long.MinValue reaches them when the feed
                                    // marks a limit as absent.
                                    PriceUpLimit = quoteData.UpperLimitPrice;
                                    PriceDnLimit = quoteData.LowerLimitPrice;
                                }

                                else
                                {
                                    // This line is written on every tick whose symbol differs from
                                    // m_symbol, unlike the first-quote log above, which fires once
                                    // per symbol. Ticks of any extra symbol this panel subscribes
                                    // to therefore produce a log line each time they arrive.
                                    Func.SystemLogger(LogStatus.屬性, this, "[QuoteAPI_OnQuoteData] Symbol not match!! " + quoteData.Symbol + " " + m_symbol);
                                }

                                // Every price is converted to display form through
                                // ConvertToDisplay using the quote's own symbol, so each
                                // instrument's tick format is applied. long.MinValue means the
                                // field is absent and becomes an empty string. The empty-string
                                // checks further down rely on this.
                                string str_ask = (quoteData.Ask == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.Ask);
                                string str_bid = (quoteData.Bid == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.Bid);
                                string str_trading_price = (quoteData.TradingPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.TradingPrice);
                                string str_reference_price = (quoteData.ReferencePrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.ReferencePrice);
                                string str_opening_price = (quoteData.OpeningPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.OpeningPrice);
                                string str_high_price = (quoteData.HighPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.HighPrice);
                                string str_low_price = (quoteData.LowPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.LowPrice);
                                string str_yclosed_price = (quoteData.YClosedPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.YClosedPrice);
                                // The two limit strings feed orderData.UpperLimitPrice and
                                // LowerLimitPrice below. The raw PriceUpLimit and PriceDnLimit
                                // values were already updated above, but only for the panel's own
                                // symbol.
                                string str_upperlimit_price = (quoteData.UpperLimitPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.UpperLimitPrice);
                                string str_lowerlimit_price = (quoteData.LowerLimitPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.LowerLimitPrice);
                                // Trade quantity uses a different absent marker: any negative
                                // value becomes an empty string.
                                string str_trade_qty = (quoteData.TradeQuantity >= 0) ? "" + quoteData.TradeQuantity : "";
                                // Volume fields are plain integers, so they become strings without
                                // tick formatting. TradeVolume and YTradeVolume use long.MinValue
                                // as their absent marker, which differs from the negative-value
                                // rule used for TradeQuantity.
                                string str_trade_volume = (quoteData.TradeVolume == long.MinValue) ? "" : "" + quoteData.TradeVolume;
                                string str_yesterday_trade_volume = (quoteData.YTradeVolume == long.MinValue) ? "" : "" + quoteData.YTradeVolume;
                                string str_bid1 = (quoteData.Bid1 == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.Bid1);
                                string str_bid2 = (quoteData.Bid2 == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.Bid2);
                                string str_bid3 = (quoteData.Bid3 == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.Bid3);
                                string str_bid4 = (quoteData.Bid4 == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.Bid4);
                                string str_ask1 = (quoteData.Ask1 == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.Ask1);
                                string str_ask2 = (quoteData.Ask2 == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.Ask2);
                                string str_ask3 = (quoteData.Ask3 == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.Ask3);
                                string str_ask4 = (quoteData.Ask4 == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.Ask4);
                                // Book volumes are copied without any absent test. The same raw
                                // numbers take two routes below: divided by 100 for fiveData and
                                // orderData, and unscaled as text for symbolData.
                                int int_bidqty = quoteData.BidVolume;
                                int int_bidqty1 = quoteData.BidVolume1;
                                int int_bidqty2 = quoteData.BidVolume2;
                                int int_bidqty3 = quoteData.BidVolume3;
                                int int_bidqty4 = quoteData.BidVolume4;
                                int int_askqty = quoteData.AskVolume;
                                int int_askqty1 = quoteData.AskVolume1;
                                int int_askqty2 = quoteData.AskVolume2;
                                int int_askqty3 = quoteData.AskVolume3;
                                int int_askqty4 = quoteData.AskVolume4;

                                // The first argument of getColorType is 1 for most fields and 0
                                // for the reference-price colour. The reference colour is computed
                                // from the trading price with mode 0.
                                int int_bidcolor = getColorType(1, quoteData.Bid, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);
                                // Each colour code is computed from the scaled longs, not from the
                                // display strings. A price and its reference, upper and lower
                                // limits are therefore compared in the same integer units, and the
                                // resulting int code is stored as it is.
                                int int_askcolor = getColorType(1, quoteData.Ask, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);
                                int int_tradingpricecolor = getColorType(1, quoteData.TradingPrice, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);
                                int int_referencepricecolor = getColorType(0, quoteData.TradingPrice, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);
                                // Of the colour codes computed in this block, the bid, ask and
                                // trading price codes are the ones that are written to orderData
                                // further down in this case.
                                int int_openingpricecolor = getColorType(1, quoteData.OpeningPrice, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);
                                int int_highpricecolor = getColorType(1, quoteData.HighPrice, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);
                                int int_lowpricecolor = getColorType(1, quoteData.LowPrice, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);
                                int int_yclosedpricecolor = getColorType(1, quoteData.YClosedPrice, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);
                                int int_upperlimitpricecolor = getColorType(1, quoteData.UpperLimitPrice, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);
                                int int_lowerlimitpricecolor = getColorType(1, quoteData.LowerLimitPrice, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);

                                #region 商品類別 & 是否可以顯示的欄位
                                // Index 90 is read and truncated to int before being widened back
                                // to long. The long.MinValue test only matches if the value
                                // survives that round trip.
                                long SYM_OLIPIND = (int)quoteData.GetValueFromIndex(90);

                                if (SYM_OLIPIND != long.MinValue)
                                {
                                    // Only the last two decimal digits are kept as the symbol
                                    // type. For example, 1234 % 100 = 34.
                                    int symbol_type = (int)SYM_OLIPIND % 100;

                                    // Order preferences are reloaded only when this type changes.
                                    // Reloading on every tick would reset the limit price each
                                    // time, because isResetLimitPrice is true.
                                    if (symbol_type != symbolType)
                                    {
                                        symbolType = symbol_type;
                                        // The reload touches controls, so it is queued to the UI
                                        // thread. symbolType is updated first so that following
                                        // ticks of the same type do not queue it again.
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                                        {
                                            // The delegate reads m_symbol, _qty and orderData when
                                            // it runs on the UI thread, not when this tick was
                                            // handled. If the panel's symbol or account changed
                                            // between the two, the reload uses the newer values.
                                            GetTradePreferenceSetting(m_symbol, _qty, true, true);
                                            // The sliced and iceberg settings are keyed by
                                            // "BrokerGroup-Account" plus the symbol, so a type
                                            // change refreshes them for the current account.
                                            SlicedSetting(orderData.BrokerGroup + "-" + orderData.Account, m_symbol);
                                            // The sliced and iceberg settings are reloaded with
                                            // the same account key, after the trade preference
                                            // reload, and in that order within one UI-thread
                                            // delegate.
                                            IcebergSetting(orderData.BrokerGroup + "-" + orderData.Account, m_symbol);
                                        }));
                                    }
                                }

                                #endregion

                                #region 漲跌值 & 漲跌幅

                                string str_changeValue = "-";
                                string str_changeRate = "0.00%";
                                // The CHANGE preference picks the base for the change value and
                                // rate. "0" is yesterday's close, "1" is the feed's own Change
                                // field with the reference price as the base, and "2" is the
                                // opening price. Any other value falls back to "1".
                                string change_type = GetQuotePreferenceSetting(quoteData.Symbol, "CHANGE");

                                // A null, empty or unknown preference value fails all three tests
                                // and becomes "1". For example, a stored "5" is replaced by "1",
                                // so the feed's Change is used and the reference price serves as
                                // the base of the rate.
                                if (change_type != "0" && change_type != "1" && change_type != "2")
                                    change_type = "1";

                                // long.MinValue here means no change could be computed. The
                                // display then keeps "-" and "0.00%".
                                long change = long.MinValue;

                                string underlying = TCoreAPI.Util.GetUnderlying(quoteData.Symbol);
                                // The selectable base only applies when the symbol is its own
                                // underlying. Other stock symbols always use the feed's Change.
                                if (quoteData.Symbol == underlying)
                                {
                                    // Example for CHANGE "0": a trading price of 10150 against
                                    // yesterday's close of 10000, both in the feed's scaled units,
                                    // gives a change of 150. If either price is absent, change
                                    // stays at long.MinValue and the defaults are kept.
                                    if (change_type == "0")
                                    {
                                        // Both prices must be present. Otherwise the subtraction
                                        // would involve long.MinValue and produce a meaningless
                                        // value or overflow.
                                        if (quoteData.TradingPrice != long.MinValue && quoteData.YClosedPrice != long.MinValue)
                                            change = quoteData.TradingPrice - quoteData.YClosedPrice;
                                    }
                                    else if (change_type == "1")
                                    {
                                        // The feed's Change is taken as it is. If the feed itself
                                        // sends long.MinValue, the display keeps the "-" and
                                        // "0.00%" defaults, just as when a computed base is
                                        // missing.
                                        change = quoteData.Change;
                                    }
                                    else if (change_type == "2")
                                    {
                                        // CHANGE "2" measures the move from the opening price. For
                                        // example, a trade at 9900 after an open of 10000 gives
                                        // -100, which is shown below with a down arrow.
                                        if (quoteData.TradingPrice != long.MinValue && quoteData.OpeningPrice != long.MinValue)
                                            change = quoteData.TradingPrice - quoteData.OpeningPrice;
                                    }
                                }
                                else
                                {
                                    // Here the value comes from the feed whatever the preference
                                    // says, but the rate below still divides by the base that
                                    // change_type names. With CHANGE "0", for example, the feed's
                                    // Change is divided by yesterday's close.
                                    change = quoteData.Change;
                                }

                                // Example: a change of -25 formats the absolute value 25 through
                                // ConvertToDisplay and prefixes "▼"; a change of +25 gets "▲".
                                // Math.Abs never receives long.MinValue here, whose absolute value
                                // would overflow, because the test above excluded it.
                                if (change != long.MinValue)
                                {
                                    // The sign is shown as an arrow and the magnitude is formatted
                                    // through the symbol's display rules. A zero change gives an
                                    // empty string rather than "0".
                                    str_changeValue = (change < 0) ?
                                        string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, Math.Abs(change))) :
                                        change > 0 ?
                                        string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, change)) : "";

                                    // The rate keeps its sign. A change of -150 on 10000 therefore
                                    // prints "-1.50%", while the value string shows an arrow
                                    // instead of a minus sign.
                                    if (change_type == "0")
                                    {
                                        // The rate divides the change by the same base that
                                        // produced it, as a percentage with two decimals. For
                                        // example, a change of 150 on a base of 10000 gives
                                        // "1.50%". A zero base gives infinity or NaN from the
                                        // double division instead of throwing an exception.
                                        if (quoteData.YClosedPrice != long.MinValue)
                                            str_changeRate = string.Format("{0:0.00}%", change / (double)quoteData.YClosedPrice * 100);
                                    }
                                    else if (change_type == "1")
                                    {
                                        // Example: a Change of 30 on a reference of 1200 gives
                                        // 2.5, formatted as "2.50%". An absent reference leaves
                                        // "0.00%", even though the value string may already show
                                        // the change.
                                        if (quoteData.ReferencePrice != long.MinValue)
                                            str_changeRate = string.Format("{0:0.00}%", change / (double)quoteData.ReferencePrice * 100);
                                    }
                                    else if (change_type == "2")
                                    {
                                        // The opening price can be absent before the first trade.
                                        // For a symbol that is its own underlying, the value
                                        // string then stays "-" as well, because the change itself
                                        // needed the opening price under this type.
                                        if (quoteData.OpeningPrice != long.MinValue)
                                            str_changeRate = string.Format("{0:0.00}%", change / (double)quoteData.OpeningPrice * 100);
                                    }
                                }

                                // With no movement and no volume traded, there is nothing to show,
                                // so both change fields are blanked instead of showing "" and
                                // "0.00%".
                                if (change == 0 && quoteData.TradeVolume <= 0)
                                {
                                    // A change of long.MinValue never equals zero, so this only
                                    // blanks a genuine zero change. An absent TradeVolume of
                                    // long.MinValue is also at or below zero and counts as no
                                    // volume here.
                                    str_changeValue = "";
                                    str_changeRate = "";
                                }

                                #endregion

                                // Trades of the option's underlying are captured here so the price
                                // of the underlying stays current while another symbol is being
                                // traded.
                                if (quoteData.Symbol == symbol_underlying) price_underlying = str_trading_price;

                                // The display writes follow orderData.Symbol, while the raw fields
                                // above followed m_symbol. When these two fields differ, a tick
                                // can update the raw prices without the display, or the display
                                // without the raw prices.
                                if (orderData.Symbol == quoteData.Symbol)
                                {
                                    // Depth prices go to fiveData exactly as built, so an absent
                                    // level shows as an empty string there, with no "-" mapping.
                                    fiveData.Bid1 = str_bid1;
                                    fiveData.Bid2 = str_bid2;
                                    fiveData.Bid3 = str_bid3;
                                    fiveData.Bid4 = str_bid4;
                                    fiveData.Ask1 = str_ask1;
                                    fiveData.Ask2 = str_ask2;
                                    fiveData.Ask3 = str_ask3;
                                    fiveData.Ask4 = str_ask4;
                                    // Stock depth and best bid/ask volumes are shown divided by
                                    // 100, using integer division. For example, 1250 shows as 12.
                                    // The symbolData volumes below keep the raw numbers.
                                    fiveData.BidVolume1 = int_bidqty1 / 100;
                                    fiveData.BidVolume2 = int_bidqty2 / 100;
                                    fiveData.BidVolume3 = int_bidqty3 / 100;
                                    fiveData.BidVolume4 = int_bidqty4 / 100;
                                    fiveData.AskVolume1 = int_askqty1 / 100;
                                    fiveData.AskVolume2 = int_askqty2 / 100;
                                    fiveData.AskVolume3 = int_askqty3 / 100;
                                    fiveData.AskVolume4 = int_askqty4 / 100;

                                    // The auto-fill delegate further down reads these orderData
                                    // strings, not the locals of this tick, so whatever is stored
                                    // here is what ends up in the price boxes.
                                    orderData.Bid = str_bid;
                                    orderData.Ask = str_ask;
                                    // The best bid and ask volumes use the same integer division
                                    // by 100 as the depth levels, so any volume of 99 or fewer is
                                    // shown as 0.
                                    orderData.BidVolume = quoteData.BidVolume/100;
                                    orderData.AskVolume = quoteData.AskVolume/100;
                                    orderData.TradingPrice = str_trading_price;
                                    orderData.ReferencePrice = str_reference_price;
                                    orderData.OpeningPrice = str_opening_price;
                                    orderData.HighPrice = str_high_price;
                                    orderData.LowPrice = str_low_price;
                                    orderData.UpperLimitPrice = str_upperlimit_price;
                                    orderData.LowerLimitPrice = str_lowerlimit_price;
                                    orderData.ColorBid = int_bidcolor;
                                    orderData.ColorAsk = int_askcolor;
                                    orderData.ColorTrade = int_tradingpricecolor;
                                    // The limit-up and limit-down colours are fixed red and green
                                    // and do not depend on the price.
                                    orderData.ColorUpper = (int)ColorType.Red;
                                    orderData.ColorLower = (int)ColorType.Green;

                                    // The best bid and ask are passed through unmapped, while each
                                    // of the four depth levels below turns "-" into an empty
                                    // string.
                                    symbolData.Bid = str_bid;
                                    // The "-" placeholder is mapped to an empty string for
                                    // symbolData. The depth volume at a level is blanked whenever
                                    // its price is empty or "-", so a quantity never appears
                                    // without a price.
                                    symbolData.Bid1 = str_bid1 == "-" ? "" : str_bid1;
                                    symbolData.Bid2 = str_bid2 == "-" ? "" : str_bid2;
                                    symbolData.Bid3 = str_bid3 == "-" ? "" : str_bid3;
                                    symbolData.Bid4 = str_bid4 == "-" ? "" : str_bid4;

                                    symbolData.Ask = str_ask;
                                    symbolData.Ask1 = str_ask1 == "-" ? "" : str_ask1;
                                    symbolData.Ask2 = str_ask2 == "-" ? "" : str_ask2;
                                    symbolData.Ask3 = str_ask3 == "-" ? "" : str_ask3;
                                    symbolData.Ask4 = str_ask4 == "-" ? "" : str_ask4;

                                    // The best bid and ask volumes are always written as raw
                                    // numbers, even when the matching price is empty. Only the
                                    // depth levels that follow hide a volume beside a missing
                                    // price.
                                    symbolData.BidVolume = int_bidqty.ToString();
                                    // Example: a str_bid1 of "" gives an empty BidVolume1 even
                                    // when int_bidqty1 is 500, while a str_bid1 of "101.5" with
                                    // the same quantity gives "500".
                                    symbolData.BidVolume1 = str_bid1 == "" || str_bid1 == "-" ? "" : int_bidqty1.ToString();
                                    symbolData.BidVolume2 = str_bid2 == "" || str_bid2 == "-" ? "" : int_bidqty2.ToString();
                                    symbolData.BidVolume3 = str_bid3 == "" || str_bid3 == "-" ? "" : int_bidqty3.ToString();
                                    symbolData.BidVolume4 = str_bid4 == "" || str_bid4 == "-" ? "" : int_bidqty4.ToString(); ;

                                    symbolData.AskVolume = int_askqty.ToString();
                                    symbolData.AskVolume1 = str_ask1 == "" || str_ask1 == "-" ? "" : int_askqty1.ToString();
                                    symbolData.AskVolume2 = str_ask2 == "" || str_ask2 == "-" ? "" : int_askqty2.ToString();
                                    symbolData.AskVolume3 = str_ask3 == "" || str_ask3 == "-" ? "" : int_askqty3.ToString();
                                    symbolData.AskVolume4 = str_ask4 == "" || str_ask4 == "-" ? "" : int_askqty4.ToString(); ;

                                    // Open, high and low reuse the strings built above, so an
                                    // absent price shows as empty. Volume is the raw total traded
                                    // count and is not divided by 100 like the book volumes.
                                    symbolData.Open = str_opening_price;
                                    symbolData.High = str_high_price;
                                    symbolData.Low = str_low_price;
                                    symbolData.Volume = str_trade_volume;
                                    // symbolData receives the change strings after the zero-volume
                                    // blanking, so a symbol with no movement and no trades shows
                                    // both change fields empty.
                                    symbolData.Change = str_changeValue;
                                    symbolData.ChangePercent = str_changeRate;

                                    // The change colour follows the feed's Change sign, not the
                                    // computed change. Under CHANGE "0" or "2", the colour can
                                    // therefore disagree with the displayed arrow.
                                    if (quoteData.Change > 0) symbolData.Color_Change = brush_up;
                                    else if (quoteData.Change < 0) symbolData.Color_Change = brush_down;
                                    else symbolData.Color_Change = Func.GetResource("NewOrderBox_FG_Par") as SolidColorBrush;

                                    // This is called after symbolData is filled so it sees the new
                                    // bid and ask.
                                    ShowHideBidAsk();                                    

                                    // The mid is derived from the display strings that were just
                                    // built, so it uses the same formatting as the bid, ask and
                                    // last price.
                                    string str_mid = TCoreAPI.Util.CalcMidPrice(quoteData.Symbol, str_bid, str_ask, str_trading_price);
                                    // CalcMidPrice may receive empty strings for an absent bid,
                                    // ask or last, and whatever it returns for such input is
                                    // stored unchanged in symbolData.Mid.
                                    symbolData.Mid = str_mid;


                                    #region 自動填入
                                    // Auto-fill happens once per request. The flag is cleared
                                    // before dispatching, so ticks arriving before the delegate
                                    // runs do not queue another fill.
                                    if (needSetPrice)
                                    {
                                        needSetPrice = false;

                                        // The delegate reads OrderType, m_side and the orderData
                                        // strings when it runs. If a newer tick updated orderData
                                        // before that, the newer prices are the ones copied into
                                        // the boxes.
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
                                        {
                                            // The order type selects which price box is filled.
                                            // "10", "11", "22" and "23" fill the protect price,
                                            // "2" fills the price, "3" fills the stop, and "4"
                                            // fills the stop and limit. Other types are left
                                            // untouched.
                                            switch (OrderType)
                                            {
                                                // These four order types only have a branch in the
                                                // stock case. The Future and Option switches have no
                                                // case for them, so for those securities such types
                                                // get no auto-fill at all.
                                                case "10":
                                                case "11":
                                                case "22":
                                                case "23":
                                                    {
                                                        // m_side 2 takes the bid and 1 takes the ask. Any
                                                        // other side uses the last trade.
                                                        if (m_side == 2)
                                                            textBox_protectPrice.Text = orderData.Bid;
                                                        else if (m_side == 1)
                                                            textBox_protectPrice.Text = orderData.Ask;
                                                        else
                                                            textBox_protectPrice.Text = orderData.TradingPrice;

                                                        // An empty, "0" or "-" result falls back to the
                                                        // reference price, so the box has a value before the
                                                        // first trade.
                                                        if (textBox_protectPrice.Text == "0" || textBox_protectPrice.Text == "-" || textBox_protectPrice.Text == "")
                                                            textBox_protectPrice.Text = orderData.ReferencePrice;

                                                        break;
                                                    }
                                                // Example for type "2" with m_side 2: a bid of
                                                // "101.5" is copied. If the bid was absent, the box
                                                // gets "" and the check below replaces it with the
                                                // reference price.
                                                case "2":
                                                    {
                                                        if (m_side == 2)
                                                            textBox_price.Text = orderData.Bid;
                                                        else if (m_side == 1)
                                                            textBox_price.Text = orderData.Ask;
                                                        else
                                                        {
                                                            // The last trade is only copied when it parses as a
                                                            // decimal. Otherwise the box keeps its previous
                                                            // text, and the fallback check below still applies.
                                                            decimal dec_price;
                                                            // Absent or placeholder strings such as "" or "-"
                                                            // fail TryParse, so the box keeps its previous text
                                                            // instead of being blanked by the copy.
                                                            if (decimal.TryParse(orderData.TradingPrice, out dec_price))
                                                                textBox_price.Text = orderData.TradingPrice;
                                                        }

                                                        // If the reference price is empty as well, the box
                                                        // ends up empty, because there is no further
                                                        // fallback after this one.
                                                        if (textBox_price.Text == "0" || textBox_price.Text == "-" || textBox_price.Text == "")
                                                            textBox_price.Text = orderData.ReferencePrice;

                                                        break;
                                                    }
                                                // Stop orders copy the chosen price without the
                                                // TryParse guard used for type "2", and rely only on
                                                // the fallback test below it.
                                                case "3":
                                                    {
                                                        if (m_side == 2)
                                                            textBox_stopPrice.Text = orderData.Bid;
                                                        else if (m_side == 1)
                                                            textBox_stopPrice.Text = orderData.Ask;
                                                        else
                                                            textBox_stopPrice.Text = orderData.TradingPrice;

                                                        if (textBox_stopPrice.Text == "0" || textBox_stopPrice.Text == "-" || textBox_stopPrice.Text == "")
                                                            textBox_stopPrice.Text = orderData.ReferencePrice;

                                                        break;
                                                    }
                                                // Type "4" fills the stop and limit boxes from the
                                                // same source string. The two fallbacks are tested
                                                // separately, but with one source their outcomes
                                                // always agree.
                                                case "4":
                                                    {
                                                        if (m_side == 2)
                                                        {
                                                            textBox_stopPrice.Text = orderData.Bid;
                                                            textBox_limitPrice.Text = orderData.Bid;
                                                        }
                                                        else if (m_side == 1)
                                                        {
                                                            textBox_stopPrice.Text = orderData.Ask;
                                                            textBox_limitPrice.Text = orderData.Ask;
                                                        }
                                                        else
                                                        {
                                                            textBox_stopPrice.Text = orderData.TradingPrice;
                                                            textBox_limitPrice.Text = orderData.TradingPrice;
                                                        }

                                                        if (textBox_limitPrice.Text == "0" || textBox_limitPrice.Text == "-" || textBox_limitPrice.Text == "")
                                                            textBox_limitPrice.Text = orderData.ReferencePrice;

                                                        if (textBox_stopPrice.Text == "0" || textBox_stopPrice.Text == "-" || textBox_stopPrice.Text == "")
                                                            textBox_stopPrice.Text = orderData.ReferencePrice;

                                                        break;
                                                    }
                                            }
                                        }));
                                    }
                                    #endregion
                                }
                                // This break ends the Stock case. The Future and Option cases
                                // repeat the same pattern with their own quote classes and the
                                // differences noted in each.
                                break;
                            }

                        case (int)TCoreAPI.TSecurityType.Future:
                            {
                                TCQuoteWrapperAPILib.QuoteDataFuture quoteData = (TCQuoteWrapperAPILib.QuoteDataFuture)QuoteData;
                                // Futures follow the same flow as stocks except for a few points.
                                // Volumes are not divided by 100, the settlement price is
                                // converted, and the base-selection rule differs.
                                if (!Dic_quotesymbol.ContainsKey(quoteData.Symbol))
                                {
                                    // The first-quote log shares Dic_quotesymbol with the other
                                    // cases, so a symbol already logged in any case is not logged
                                    // again here.
                                    Dic_quotesymbol[quoteData.Symbol] = quoteData.Symbol;
                                    Func.SystemLogger(LogStatus.屬性, this, "[QuoteAPI_OnQuoteData] QuoteData: Symbol=" + quoteData.Symbol +
                                           " TradingPrice=" + quoteData.TradingPrice +
                                           " Bid=" + quoteData.Bid +
                                           " Ask=" + quoteData.Ask);
                                }
                                if (m_symbol == quoteData.Symbol)
                                {
                                    // This is the same raw copy as for stocks. The values are
                                    // unfiltered scaled longs and can be long.MinValue when the
                                    // feed marks a field absent.
                                    m_tradingPrice = quoteData.TradingPrice;
                                    m_referenctPrice = quoteData.ReferencePrice;
                                    m_bid = quoteData.Bid;
                                    m_ask = quoteData.Ask;
                                    m_mid = quoteData.GetValueFromIndex(1001);
                                    PriceUpLimit = quoteData.UpperLimitPrice;
                                    PriceDnLimit = quoteData.LowerLimitPrice;
                                }
                                else
                                {
                                    // This line is logged on every future tick whose symbol
                                    // differs from m_symbol. If orderData.Symbol also differs, the
                                    // same tick ends in the else branch at the bottom of this
                                    // case, which writes price_underlying.
                                    Func.SystemLogger(LogStatus.屬性, this, "[QuoteAPI_OnQuoteData] Symbol not match!! " + quoteData.Symbol + " " + m_symbol);
                                }

                                #region 變數宣告

                                // Future prices follow the stock rule: long.MinValue becomes an
                                // empty string, and every other value goes through
                                // ConvertToDisplay with the future's own symbol, so its own tick
                                // format applies.
                                string str_ask = (quoteData.Ask == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.Ask);
                                string str_bid = (quoteData.Bid == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.Bid);
                                string str_trading_price = (quoteData.TradingPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.TradingPrice);
                                string str_reference_price = (quoteData.ReferencePrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.ReferencePrice);
                                string str_opening_price = (quoteData.OpeningPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.OpeningPrice);
                                string str_high_price = (quoteData.HighPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.HighPrice);
                                string str_low_price = (quoteData.LowPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.LowPrice);
                                string str_yclosed_price = (quoteData.YClosedPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.YClosedPrice);
                                string str_upperlimit_price = (quoteData.UpperLimitPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.UpperLimitPrice);
                                string str_lowerlimit_price = (quoteData.LowerLimitPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.LowerLimitPrice);
                                string str_trade_qty = (quoteData.TradeQuantity >= 0) ? "" + quoteData.TradeQuantity : "";
                                string str_trade_volume = (quoteData.TradeVolume == long.MinValue) ? "" : "" + quoteData.TradeVolume;
                                string str_yesterday_trade_volume = (quoteData.YTradeVolume == long.MinValue) ? "" : "" + quoteData.YTradeVolume;
                                // The settlement price is present on the future and option quote
                                // classes used here, and it is converted in the same way as the
                                // other prices.
                                string str_settlement_price = (quoteData.SettlementPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.SettlementPrice);
                                string str_bid1 = (quoteData.Bid1 == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.Bid1);
                                string str_bid2 = (quoteData.Bid2 == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.Bid2);
                                string str_bid3 = (quoteData.Bid3 == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.Bid3);
                                string str_bid4 = (quoteData.Bid4 == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.Bid4);
                                string str_ask1 = (quoteData.Ask1 == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.Ask1);
                                string str_ask2 = (quoteData.Ask2 == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.Ask2);
                                string str_ask3 = (quoteData.Ask3 == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.Ask3);
                                string str_ask4 = (quoteData.Ask4 == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, quoteData.Ask4);
                                // Future book volumes are read raw. Unlike the stock case, none of
                                // them is divided by 100 anywhere in this case.
                                int int_bidqty = quoteData.BidVolume;
                                int int_bidqty1 = quoteData.BidVolume1;
                                int int_bidqty2 = quoteData.BidVolume2;
                                int int_bidqty3 = quoteData.BidVolume3;
                                int int_bidqty4 = quoteData.BidVolume4;
                                int int_askqty = quoteData.AskVolume;
                                int int_askqty1 = quoteData.AskVolume1;
                                int int_askqty2 = quoteData.AskVolume2;
                                int int_askqty3 = quoteData.AskVolume3;
                                int int_askqty4 = quoteData.AskVolume4;

                                // The colour rules match the stock case, with one extra code for
                                // the settlement price. Of these codes, the bid, ask and last ones
                                // are stored in orderData below.
                                int int_bidcolor = getColorType(1, quoteData.Bid, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);
                                int int_askcolor = getColorType(1, quoteData.Ask, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);
                                int int_tradingpricecolor = getColorType(1, quoteData.TradingPrice, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);
                                int int_referencepricecolor = getColorType(0, quoteData.TradingPrice, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);
                                int int_settlementpricecolor = getColorType(1, quoteData.SettlementPrice, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);
                                int int_openingpricecolor = getColorType(1, quoteData.OpeningPrice, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);
                                int int_highpricecolor = getColorType(1, quoteData.HighPrice, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);
                                int int_lowpricecolor = getColorType(1, quoteData.LowPrice, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);
                                int int_yclosedpricecolor = getColorType(1, quoteData.YClosedPrice, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);
                                int int_upperlimitpricecolor = getColorType(1, quoteData.UpperLimitPrice, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);
                                int int_lowerlimitpricecolor = getColorType(1, quoteData.LowerLimitPrice, quoteData.ReferencePrice, quoteData.UpperLimitPrice, quoteData.LowerLimitPrice);

                                #endregion

                                #region 漲跌值 & 漲跌幅

                                // Defaults and the fallback of the CHANGE preference are the same
                                // as in the stock case: "-" and "0.00%" stay when no change can be
                                // computed.
                                string str_changeValue = "-";
                                string str_changeRate = "0.00%";
                                string change_type = GetQuotePreferenceSetting(quoteData.Symbol, "CHANGE");

                                if (change_type != "0" && change_type != "1" && change_type != "2")
                                    change_type = "1";

                                long change = long.MinValue;

                                // For futures, the CHANGE preference applies only when
                                // GetUnderlyingO returns a non-empty underlying. Otherwise the
                                // feed's Change is used.
                                if (!string.IsNullOrEmpty(GetUnderlyingO(quoteData.Symbol)))
                                {
                                    // Example for CHANGE "0": a last of 16850 against a close of
                                    // 16900, in scaled units, gives -50. If either price is
                                    // absent, change stays long.MinValue.
                                    if (change_type == "0")
                                    {
                                        if (quoteData.TradingPrice != long.MinValue && quoteData.YClosedPrice != long.MinValue)
                                            change = quoteData.TradingPrice - quoteData.YClosedPrice;
                                    }
                                    else if (change_type == "1")
                                    {
                                        // The feed's Change is used as it is. A long.MinValue from
                                        // the feed leaves the "-" and "0.00%" defaults in place.
                                        change = quoteData.Change;
                                    }
                                    else if (change_type == "2")
                                    {
                                        if (quoteData.TradingPrice != long.MinValue && quoteData.OpeningPrice != long.MinValue)
                                            change = quoteData.TradingPrice - quoteData.OpeningPrice;
                                    }
                                }
                                else
                                {
                                    // Without an underlying the feed's Change is used, but the
                                    // rate below still divides by the base that change_type names,
                                    // which is not necessarily the reference price.
                                    change = quoteData.Change;
                                }

                                // Formatting follows the stock case: an arrow plus the absolute
                                // value through ConvertToDisplay, and an empty string for a zero
                                // change.
                                if (change != long.MinValue)
                                {
                                    str_changeValue = (change < 0) ?
                                        string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, Math.Abs(change))) :
                                        change > 0 ?
                                        string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(quoteData.Symbol, change)) : "";

                                    // Example: a change of -40 on yesterday's close of 8000 gives
                                    // -0.5, printed as "-0.50%".
                                    if (change_type == "0")
                                    {
                                        if (quoteData.YClosedPrice != long.MinValue)
                                            str_changeRate = string.Format("{0:0.00}%", change / (double)quoteData.YClosedPrice * 100);
                                    }
                                    else if (change_type == "1")
                                    {
                                        if (quoteData.ReferencePrice != long.MinValue)
                                            str_changeRate = string.Format("{0:0.00}%", change / (double)quoteData.ReferencePrice * 100);
                                    }
                                    else if (change_type == "2")
                                    {
                                        if (quoteData.OpeningPrice != long.MinValue)
                                            str_changeRate = string.Format("{0:0.00}%", change / (double)quoteData.OpeningPrice * 100);
                                    }
                                }

                                // A zero change with no trade volume blanks both strings, so a
                                // future that has not traded yet shows no change at all.
                                if (change == 0 && quoteData.TradeVolume <= 0)
                                {
                                    str_changeValue = "";
                                    str_changeRate = "";
                                }

                                #endregion

                                // Only ticks for the order's own future update the display. Any
                                // other future tick goes to the else branch below and is treated
                                // as the underlying's price.
                                if (orderData.Symbol == quoteData.Symbol)
                                {
                                    fiveData.Bid1 = str_bid1;
                                    fiveData.Bid2 = str_bid2;
                                    fiveData.Bid3 = str_bid3;
                                    fiveData.Bid4 = str_bid4;
                                    fiveData.Ask1 = str_ask1;
                                    fiveData.Ask2 = str_ask2;
                                    fiveData.Ask3 = str_ask3;
                                    fiveData.Ask4 = str_ask4;
                                    // Future depth volumes are passed through unscaled.
                                    fiveData.BidVolume1 = int_bidqty1;
                                    fiveData.BidVolume2 = int_bidqty2;
                                    fiveData.BidVolume3 = int_bidqty3;
                                    fiveData.BidVolume4 = int_bidqty4;
                                    fiveData.AskVolume1 = int_askqty1;
                                    fiveData.AskVolume2 = int_askqty2;
                                    fiveData.AskVolume3 = int_askqty3;
                                    fiveData.AskVolume4 = int_askqty4;

                                    // The orderData layout is the same as for stocks, except that
                                    // BidVolume and AskVolume are the raw counts with no division.
                                    orderData.Bid = str_bid;
                                    orderData.Ask = str_ask;
                                    orderData.BidVolume = quoteData.BidVolume;
                                    orderData.AskVolume = quoteData.AskVolume;
                                    orderData.TradingPrice = str_trading_price;
                                    orderData.ReferencePrice = str_reference_price;
                                    orderData.OpeningPrice = str_opening_price;
                                    orderData.HighPrice = str_high_price;
                                    orderData.LowPrice = str_low_price;
                                    orderData.UpperLimitPrice = str_upperlimit_price;
                                    orderData.LowerLimitPrice = str_lowerlimit_price;
                                    orderData.ColorBid = int_bidcolor;
                                    orderData.ColorAsk = int_askcolor;
                                    orderData.ColorTrade = int_tradingpricecolor;
                                    orderData.ColorUpper = (int)ColorType.Red;
                                    orderData.ColorLower = (int)ColorType.Green;
                                    orderData.BidVolume = quoteData.BidVolume;
                                    orderData.AskVolume = quoteData.AskVolume;

                                    // The "-" mapping, and the rule that a depth volume appears
                                    // only beside a price, are the same as in the stock case.
                                    symbolData.Bid = str_bid;
                                    symbolData.Bid1 = str_bid1 == "-" ? "" : str_bid1;
                                    symbolData.Bid2 = str_bid2 == "-" ? "" : str_bid2;
                                    symbolData.Bid3 = str_bid3 == "-" ? "" : str_bid3;
                                    symbolData.Bid4 = str_bid4 == "-" ? "" : str_bid4;
                                    symbolData.Ask = str_ask;
                                    symbolData.Ask1 = str_ask1 == "-" ? "" : str_ask1;
                                    symbolData.Ask2 = str_ask2 == "-" ? "" : str_ask2;
                                    symbolData.Ask3 = str_ask3 == "-" ? "" : str_ask3;
                                    symbolData.Ask4 = str_ask4 == "-" ? "" : str_ask4;

                                    // Example: a str_ask3 of "-" blanks AskVolume3 even when
                                    // int_askqty3 is 12, while the raw best ask volume is always
                                    // written.
                                    symbolData.BidVolume = int_bidqty.ToString();
                                    symbolData.BidVolume1 = str_bid1 == "" || str_bid1 == "-" ? "" : int_bidqty1.ToString();
                                    symbolData.BidVolume2 = str_bid2 == "" || str_bid2 == "-" ? "" : int_bidqty2.ToString();
                                    symbolData.BidVolume3 = str_bid3 == "" || str_bid3 == "-" ? "" : int_bidqty3.ToString();
                                    symbolData.BidVolume4 = str_bid4 == "" || str_bid4 == "-" ? "" : int_bidqty4.ToString(); ;

                                    symbolData.AskVolume = int_askqty.ToString();
                                    symbolData.AskVolume1 = str_ask1 == "" || str_ask1 == "-" ? "" : int_askqty1.ToString();
                                    symbolData.AskVolume2 = str_ask2 == "" || str_ask2 == "-" ? "" : int_askqty2.ToString();
                                    symbolData.AskVolume3 = str_ask3 == "" || str_ask3 == "-" ? "" : int_askqty3.ToString();
                                    symbolData.AskVolume4 = str_ask4 == "" || str_ask4 == "-" ? "" : int_askqty4.ToString(); ;

                                    // Volume is the raw TradeVolume text, and it is blank when the
                                    // feed marks it absent with long.MinValue.
                                    symbolData.Open = str_opening_price;
                                    symbolData.High = str_high_price;
                                    symbolData.Low = str_low_price;
                                    symbolData.Volume = str_trade_volume;
                                    symbolData.Change = str_changeValue;
                                    symbolData.ChangePercent = str_changeRate;

                                    // The colour follows the feed's Change sign. A zero Change
                                    // takes the NewOrderBox_FG_Par resource, and because of the as
                                    // cast a missing or non-brush resource gives null instead of
                                    // an exception.
                                    if (quoteData.Change > 0) symbolData.Color_Change = brush_up;
                                    else if (quoteData.Change < 0) symbolData.Color_Change = brush_down;
                                    else symbolData.Color_Change = Func.GetResource("NewOrderBox_FG_Par") as SolidColorBrush;

                                    ShowHideBidAsk();

                                    // The mid is built from the display strings, so its format
                                    // matches bid, ask and last. An empty string is passed for any
                                    // of them that is absent.
                                    string str_mid = TCoreAPI.Util.CalcMidPrice(quoteData.Symbol, str_bid, str_ask, str_trading_price);
                                    symbolData.Mid = str_mid;

                                    #region 自動填入
                                    // Auto-fill is one-shot here as well: the flag is cleared on
                                    // this thread before the UI work is queued.
                                    if (needSetPrice)
                                    {
                                        needSetPrice = false;

                                        // The delegate is queued at Normal priority, which is
                                        // above the ContextIdle priority of the delta warning, so
                                        // it runs ahead of any such warning update still pending.
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
                                        {
                                            // Futures handle order types "2", "3" and "4" only.
                                            // Any other type, including the four handled in the
                                            // stock case, leaves the boxes untouched.
                                            switch (OrderType)
                                            {
                                                case "2":
                                                    {
                                                        // For futures, the price is auto-filled only while
                                                        // the price field still holds "0". A price the user
                                                        // or the preferences already set is kept.
                                                        if (price == "0")
                                                        {
                                                            // Inside the guard, m_side selects the bid (2), the
                                                            // ask (1) or the parsed last trade, as in the stock
                                                            // case.
                                                            if (m_side == 2)
                                                                textBox_price.Text = orderData.Bid;
                                                            else if (m_side == 1)
                                                                textBox_price.Text = orderData.Ask;
                                                            else
                                                            {
                                                                decimal dec_price;
                                                                if (decimal.TryParse(orderData.TradingPrice, out dec_price))
                                                                    textBox_price.Text = orderData.TradingPrice;
                                                            }

                                                            // The reference fallback is also inside the "0"
                                                            // guard, so while price holds anything other than
                                                            // "0" neither the copy nor the fallback runs.
                                                            if (textBox_price.Text == "0" || textBox_price.Text == "-" || textBox_price.Text == "")
                                                                textBox_price.Text = orderData.ReferencePrice;
                                                        }

                                                        break;
                                                    }
                                                // Stop orders have no such guard: the stop box is
                                                // overwritten on each auto-fill, as in the stock
                                                // case.
                                                case "3":
                                                    {
                                                        if (m_side == 2)
                                                            textBox_stopPrice.Text = orderData.Bid;
                                                        else if (m_side == 1)
                                                            textBox_stopPrice.Text = orderData.Ask;
                                                        else
                                                            textBox_stopPrice.Text = orderData.TradingPrice;

                                                        if (textBox_stopPrice.Text == "0" || textBox_stopPrice.Text == "-" || textBox_stopPrice.Text == "")
                                                            textBox_stopPrice.Text = orderData.ReferencePrice;

                                                        break;
                                                    }
                                                // Type "4" fills stop and limit from the same
                                                // side-chosen price, and each box has its own
                                                // reference fallback.
                                                case "4":
                                                    {
                                                        if (m_side == 2)
                                                        {
                                                            textBox_stopPrice.Text = orderData.Bid;
                                                            textBox_limitPrice.Text = orderData.Bid;
                                                        }
                                                        else if (m_side == 1)
                                                        {
                                                            textBox_stopPrice.Text = orderData.Ask;
                                                            textBox_limitPrice.Text = orderData.Ask;
                                                        }
                                                        else
                                                        {
                                                            textBox_stopPrice.Text = orderData.TradingPrice;
                                                            textBox_limitPrice.Text = orderData.TradingPrice;
                                                        }

                                                        if (textBox_limitPrice.Text == "0" || textBox_limitPrice.Text == "-" || textBox_limitPrice.Text == "")
                                                            textBox_limitPrice.Text = orderData.ReferencePrice;

                                                        if (textBox_stopPrice.Text == "0" || textBox_stopPrice.Text == "-" || textBox_stopPrice.Text == "")
                                                            textBox_stopPrice.Text = orderData.ReferencePrice;

                                                        break;
                                                    }
                                            }
                                        }));
                                    }
                                    #endregion
                                }
                                else
                                {
                                    // A future quote for a symbol other than the order's is
                                    // treated as the underlying's price.
                                    price_underlying = str_trading_price;
                                }

                                // This break ends the Future case after either the display update
                                // or the write of the underlying price.
                                break;
                            }

                        case (int)TCoreAPI.TSecurityType.Option:
                            {
                                // Options follow the same flow, with three differences. Quotes for
                                // other symbols cause an unsubscribe and an early return. The
                                // order display is written for every quote that passes. The
                                // underlying is subscribed on first use.
                                TCQuoteWrapperAPILib.QuoteDataOption quote = (TCQuoteWrapperAPILib.QuoteDataOption)QuoteData;


                                // The first quote is logged before the symbol check, so even a
                                // stale option symbol that is about to be unsubscribed is logged
                                // once.
                                if (!Dic_quotesymbol.ContainsKey(quote.Symbol))
                                {
                                    Dic_quotesymbol[quote.Symbol] = quote.Symbol;
                                    Func.SystemLogger(LogStatus.屬性, this, "[QuoteAPI_OnQuoteData] QuoteData: Symbol=" + quote.Symbol +
                                           " TradingPrice=" + quote.TradingPrice +
                                           " Bid=" + quote.Bid +
                                           " Ask=" + quote.Ask);
                                }

                                // Option quotes for a symbol that is no longer the order's are
                                // dropped. The symbol is then unsubscribed if this panel had added
                                // it.
                                if (quote.Symbol != orderData.Symbol)
                                {
                                    // The log shows m_symbol next to the stray symbol, while the
                                    // test itself compared the quote against orderData.Symbol.
                                    Func.SystemLogger(LogStatus.屬性, this, "[QuoteAPI_OnQuoteData] Symbol not match!! " + quote.Symbol + " " + m_symbol);

                                    // Only symbols that this panel put into m_list_subSymbol are
                                    // unsubscribed. A stray quote for a symbol that is not in the
                                    // list is only logged and dropped.
                                    if (m_list_subSymbol.Contains(quote.Symbol))
                                    {
                                        // The symbol is removed from the list before
                                        // unsubscribing, so a second stray quote does not
                                        // unsubscribe it again.
                                        m_list_subSymbol.Remove(quote.Symbol);

                                        Func.SystemLogger(LogStatus.屬性, this, "[QuoteAPI_OnQuoteData] quote.Symbol != orderData.Symbol");
                                        // The unsubscribe runs on a separate thread, but Join
                                        // blocks this callback until it finishes. Later code here
                                        // can rely on the unsubscribe calls having returned.
                                        Thread thread_unsubscrube_symbol = new Thread(delegate ()
                                        {
                                            Func.SystemLogger(LogStatus.屬性, this, "[QuoteAPI_OnQuoteData] UnSubSymbol: " + quote.Symbol);
                                            Func.SystemLogger(LogStatus.屬性, this, "[QuoteAPI_OnQuoteData] UnSubGreeks: " + quote.Symbol);
                                            // The unsubscribe passes the Stock security type and
                                            // also drops the greeks subscription, matching the
                                            // Stock type used when subscribing.
                                            Quote.UnSubSymbol(QuoteAPI, (int)TCoreAPI.TSecurityType.Stock, quote.Symbol);
                                            Quote.UnSubGreeks(QuoteAPI, quote.Symbol, "");
                                        });
                                        // Start followed by Join makes the unsubscribe synchronous
                                        // for this callback, and the quote thread waits until both
                                        // calls return. An exception thrown on the worker thread
                                        // is not caught by the catch below, because a try block
                                        // only covers the thread it runs on.
                                        thread_unsubscrube_symbol.Start();
                                        thread_unsubscrube_symbol.Join();
                                    }

                                    // This line is written for every stray option quote, whether
                                    // or not an unsubscribe took place.
                                    Func.SystemLogger(LogStatus.屬性, this, "[QuoteAPI_OnQuoteData] UnSub: " + quote.Symbol);

                                    // Returning here skips the display update and the auto-fill.
                                    // needSetPrice therefore stays set until a quote for the
                                    // order's own symbol arrives.
                                    return;
                                }

                                // The raw prices are always copied at this point, because the
                                // early return guarantees the quote matches orderData.Symbol. The
                                // extra m_symbol check additionally needs m_symbol to equal it.
                                if (m_symbol == quote.Symbol)
                                {
                                    m_tradingPrice = quote.TradingPrice;
                                    m_referenctPrice = quote.ReferencePrice;
                                    m_bid = quote.Bid;
                                    m_ask = quote.Ask;
                                    m_mid = quote.GetValueFromIndex(1001);
                                    PriceUpLimit = quote.UpperLimitPrice;
                                    PriceDnLimit = quote.LowerLimitPrice;
                                }

                                #region 變數宣告

                                // Index 145 from the quote's value table is stored in
                                // BreakRefPrice on every option quote.
                                BreakRefPrice = quote.GetValueFromIndex(145);

                                string str_strike_price = (quote.StrikePrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.StrikePrice);

                                // Option prices follow the same absent rule as stocks and futures,
                                // and each is formatted with the option's own symbol.
                                string str_ask = (quote.Ask == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.Ask);
                                string str_bid = (quote.Bid == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.Bid);
                                string str_trading_price = (quote.TradingPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.TradingPrice);
                                string str_reference_price = (quote.ReferencePrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.ReferencePrice);
                                string str_opening_price = (quote.OpeningPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.OpeningPrice);
                                string str_high_price = (quote.HighPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.HighPrice);
                                string str_low_price = (quote.LowPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.LowPrice);
                                string str_yclosed_price = (quote.YClosedPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.YClosedPrice);
                                string str_upperlimit_price = (quote.UpperLimitPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.UpperLimitPrice);
                                string str_lowerlimit_price = (quote.LowerLimitPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.LowerLimitPrice);
                                // Trade quantity keeps the rule that a negative value means
                                // absent, while the trade volumes use long.MinValue.
                                string str_trade_qty = (quote.TradeQuantity >= 0) ? "" + quote.TradeQuantity : "";
                                string str_trade_volume = (quote.TradeVolume == long.MinValue) ? "" : "" + quote.TradeVolume;
                                string str_yesterday_trade_volume = (quote.YTradeVolume == long.MinValue) ? "" : "" + quote.YTradeVolume;
                                string str_settlement_price = (quote.SettlementPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.SettlementPrice);
                                string str_bid1 = (quote.Bid1 == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.Bid1);
                                string str_bid2 = (quote.Bid2 == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.Bid2);
                                string str_bid3 = (quote.Bid3 == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.Bid3);
                                string str_bid4 = (quote.Bid4 == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.Bid4);
                                string str_ask1 = (quote.Ask1 == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.Ask1);
                                string str_ask2 = (quote.Ask2 == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.Ask2);
                                string str_ask3 = (quote.Ask3 == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.Ask3);
                                string str_ask4 = (quote.Ask4 == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.Ask4);
                                // Option volumes are raw counts and are used unscaled in
                                // orderData, symbolData and fiveData below.
                                int int_bidqty = quote.BidVolume;
                                int int_bidqty1 = quote.BidVolume1;
                                int int_bidqty2 = quote.BidVolume2;
                                int int_bidqty3 = quote.BidVolume3;
                                int int_bidqty4 = quote.BidVolume4;
                                int int_askqty = quote.AskVolume;
                                int int_askqty1 = quote.AskVolume1;
                                int int_askqty2 = quote.AskVolume2;
                                int int_askqty3 = quote.AskVolume3;
                                int int_askqty4 = quote.AskVolume4;

                                // The colour codes are computed as for futures, including the
                                // settlement price. Of these, the bid, ask and last codes are
                                // stored in orderData.
                                int int_bidcolor = getColorType(1, quote.Bid, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                                int int_askcolor = getColorType(1, quote.Ask, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                                int int_tradingpricecolor = getColorType(1, quote.TradingPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                                int int_referencepricecolor = getColorType(0, quote.TradingPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                                int int_settlementpricecolor = getColorType(1, quote.SettlementPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                                int int_openingpricecolor = getColorType(1, quote.OpeningPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                                int int_highpricecolor = getColorType(1, quote.HighPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                                int int_lowpricecolor = getColorType(1, quote.LowPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                                int int_yclosedpricecolor = getColorType(1, quote.YClosedPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                                int int_upperlimitpricecolor = getColorType(1, quote.UpperLimitPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);
                                int int_lowerlimitpricecolor = getColorType(1, quote.LowerLimitPrice, quote.ReferencePrice, quote.UpperLimitPrice, quote.LowerLimitPrice);

                                #endregion

                                #region 漲跌值 & 漲跌幅

                                // The change defaults and the preference fallback are the same as
                                // in the other cases.
                                string str_changeValue = "-";
                                string str_changeRate = "0.00%";
                                string change_type = GetQuotePreferenceSetting(quote.Symbol, "CHANGE");

                                if (change_type != "0" && change_type != "1" && change_type != "2")
                                    change_type = "1";
                                long change = long.MinValue;

                                // Options apply the CHANGE preference directly, with no underlying
                                // check.
                                if (change_type == "0")
                                {
                                    // Example for CHANGE "0": an option last of 320 against a
                                    // close of 300 gives +20, shown with an up arrow.
                                    if (quote.TradingPrice != long.MinValue && quote.YClosedPrice != long.MinValue)
                                        change = quote.TradingPrice - quote.YClosedPrice;
                                }
                                else if (change_type == "1")
                                {
                                    // The feed's Change can itself be long.MinValue, which keeps
                                    // the "-" and "0.00%" defaults.
                                    change = quote.Change;
                                }
                                else if (change_type == "2")
                                {
                                    if (quote.TradingPrice != long.MinValue && quote.OpeningPrice != long.MinValue)
                                        change = quote.TradingPrice - quote.OpeningPrice;
                                }

                                // The formatting and rate rules are the same as in the stock and
                                // future cases.
                                if (change != long.MinValue)
                                {
                                    str_changeValue = (change < 0) ?
                                        string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(quote.Symbol, Math.Abs(change))) :
                                        change > 0 ?
                                        string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(quote.Symbol, change)) : "";

                                    // Example: +20 on a close of 300 is 6.666..., which prints as
                                    // "6.67%".
                                    if (change_type == "0")
                                    {
                                        if (quote.YClosedPrice != long.MinValue)
                                            str_changeRate = string.Format("{0:0.00}%", change / (double)quote.YClosedPrice * 100);
                                    }
                                    else if (change_type == "1")
                                    {
                                        if (quote.ReferencePrice != long.MinValue)
                                            str_changeRate = string.Format("{0:0.00}%", change / (double)quote.ReferencePrice * 100);
                                    }
                                    else if (change_type == "2")
                                    {
                                        if (quote.OpeningPrice != long.MinValue)
                                            str_changeRate = string.Format("{0:0.00}%", change / (double)quote.OpeningPrice * 100);
                                    }
                                }

                                // A zero change with no volume blanks both change strings, as in
                                // the other cases.
                                if (change == 0 && quote.TradeVolume <= 0)
                                {
                                    str_changeValue = "";
                                    str_changeRate = "";
                                }

                                #endregion

                                #region 傳遞資料

                                // Unlike the stock and future cases, these writes have no separate
                                // orderData.Symbol test, because the early return above already
                                // required the quote to match.
                                orderData.Bid = str_bid;
                                orderData.Ask = str_ask;
                                // Volumes stay raw for options, as for futures.
                                orderData.BidVolume = quote.BidVolume;
                                orderData.AskVolume = quote.AskVolume;
                                orderData.TradingPrice = str_trading_price;
                                orderData.ReferencePrice = str_reference_price;
                                orderData.OpeningPrice = str_opening_price;
                                orderData.HighPrice = str_high_price;
                                orderData.LowPrice = str_low_price;
                                orderData.UpperLimitPrice = str_upperlimit_price;
                                orderData.LowerLimitPrice = str_lowerlimit_price;
                                orderData.ColorBid = int_bidcolor;
                                orderData.ColorAsk = int_askcolor;
                                orderData.ColorTrade = int_tradingpricecolor;
                                orderData.ColorUpper = (int)ColorType.Red;
                                orderData.ColorLower = (int)ColorType.Green;
                                orderData.BidVolume = quote.BidVolume;
                                orderData.AskVolume = quote.AskVolume;
                                // Depth prices map "-" to an empty string for symbolData, as in
                                // the other cases.
                                symbolData.Bid = str_bid;
                                symbolData.Bid1 = str_bid1 == "-" ? "" : str_bid1;
                                symbolData.Bid2 = str_bid2 == "-" ? "" : str_bid2;
                                symbolData.Bid3 = str_bid3 == "-" ? "" : str_bid3;
                                symbolData.Bid4 = str_bid4 == "-" ? "" : str_bid4;
                                symbolData.Ask = str_ask;
                                symbolData.Ask1 = str_ask1 == "-" ? "" : str_ask1;
                                symbolData.Ask2 = str_ask2 == "-" ? "" : str_ask2;
                                symbolData.Ask3 = str_ask3 == "-" ? "" : str_ask3;
                                symbolData.Ask4 = str_ask4 == "-" ? "" : str_ask4;

                                // A depth volume is blanked beside an empty or "-" price, while
                                // the best bid and ask volumes are always written.
                                symbolData.BidVolume = int_bidqty.ToString();
                                symbolData.BidVolume1 = str_bid1 == "" || str_bid1 == "-" ? "" : int_bidqty1.ToString();
                                symbolData.BidVolume2 = str_bid2 == "" || str_bid2 == "-" ? "" : int_bidqty2.ToString();
                                symbolData.BidVolume3 = str_bid3 == "" || str_bid3 == "-" ? "" : int_bidqty3.ToString();
                                symbolData.BidVolume4 = str_bid4 == "" || str_bid4 == "-" ? "" : int_bidqty4.ToString(); ;

                                symbolData.AskVolume = int_askqty.ToString();
                                symbolData.AskVolume1 = str_ask1 == "" || str_ask1 == "-" ? "" : int_askqty1.ToString();
                                symbolData.AskVolume2 = str_ask2 == "" || str_ask2 == "-" ? "" : int_askqty2.ToString();
                                symbolData.AskVolume3 = str_ask3 == "" || str_ask3 == "-" ? "" : int_askqty3.ToString();
                                symbolData.AskVolume4 = str_ask4 == "" || str_ask4 == "-" ? "" : int_askqty4.ToString(); ;

                                symbolData.Open = str_opening_price;
                                symbolData.High = str_high_price;
                                symbolData.Low = str_low_price;
                                symbolData.Volume = str_trade_volume;
                                symbolData.Change = str_changeValue;
                                symbolData.ChangePercent = str_changeRate;

                                // The change colour again follows the sign of the feed's Change
                                // and does not depend on the CHANGE preference.
                                if (quote.Change > 0) symbolData.Color_Change = brush_up;
                                else if (quote.Change < 0) symbolData.Color_Change = brush_down;
                                else symbolData.Color_Change = Func.GetResource("NewOrderBox_FG_Par") as SolidColorBrush;

                                ShowHideBidAsk();

                                // The mid price is computed from the option's display strings and
                                // stored after ShowHideBidAsk, the same order as in the other
                                // cases.
                                string str_mid = TCoreAPI.Util.CalcMidPrice(quote.Symbol, str_bid, str_ask, str_trading_price);
                                symbolData.Mid = str_mid;

                                // Here fiveData is written after symbolData, while the stock and
                                // future cases fill it first. All of these writes happen on the
                                // callback thread before any auto-fill is queued.
                                fiveData.Bid1 = str_bid1;
                                fiveData.Bid2 = str_bid2;
                                fiveData.Bid3 = str_bid3;
                                fiveData.Bid4 = str_bid4;
                                fiveData.Ask1 = str_ask1;
                                fiveData.Ask2 = str_ask2;
                                fiveData.Ask3 = str_ask3;
                                fiveData.Ask4 = str_ask4;
                                fiveData.BidVolume1 = int_bidqty1;
                                fiveData.BidVolume2 = int_bidqty2;
                                fiveData.BidVolume3 = int_bidqty3;
                                fiveData.BidVolume4 = int_bidqty4;
                                fiveData.AskVolume1 = int_askqty1;
                                fiveData.AskVolume2 = int_askqty2;
                                fiveData.AskVolume3 = int_askqty3;
                                fiveData.AskVolume4 = int_askqty4;

                                #endregion

                                #region 自動填入
                                // One-shot auto-fill: the flag is cleared before dispatch, as in
                                // the other cases.
                                if (needSetPrice)
                                {
                                    needSetPrice = false;
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
                                    {

                                        // Options handle types "2", "3" and "4". Unlike futures,
                                        // type "2" has no guard on the price field, so the price
                                        // box is overwritten as in the stock case.
                                        switch (OrderType)
                                        {
                                            case "2":
                                                {
                                                    // Example with m_side 1: the ask string is copied,
                                                    // and an empty ask then falls back to the reference
                                                    // price.
                                                    if (m_side == 2)
                                                        textBox_price.Text = orderData.Bid;
                                                    else if (m_side == 1)
                                                        textBox_price.Text = orderData.Ask;
                                                    else
                                                    {
                                                        decimal dec_price;
                                                        // A last trade that does not parse leaves the box as
                                                        // it was before the fallback test runs.
                                                        if (decimal.TryParse(orderData.TradingPrice, out dec_price))
                                                            textBox_price.Text = orderData.TradingPrice;
                                                    }

                                                    if (textBox_price.Text == "0" || textBox_price.Text == "-" || textBox_price.Text == "")
                                                        textBox_price.Text = orderData.ReferencePrice;

                                                    break;
                                                }
                                            // The stop price uses the side-chosen source without a
                                            // parse check.
                                            case "3":
                                                {
                                                    if (m_side == 2)
                                                        textBox_stopPrice.Text = orderData.Bid;
                                                    else if (m_side == 1)
                                                        textBox_stopPrice.Text = orderData.Ask;
                                                    else
                                                        textBox_stopPrice.Text = orderData.TradingPrice;

                                                    if (textBox_stopPrice.Text == "0" || textBox_stopPrice.Text == "-" || textBox_stopPrice.Text == "")
                                                        textBox_stopPrice.Text = orderData.ReferencePrice;

                                                    break;
                                                }
                                            // Type "4" fills both boxes from one source, and each
                                            // box has its own fallback.
                                            case "4":
                                                {
                                                    if (m_side == 2)
                                                    {
                                                        textBox_stopPrice.Text = orderData.Bid;
                                                        textBox_limitPrice.Text = orderData.Bid;
                                                    }
                                                    else if (m_side == 1)
                                                    {
                                                        textBox_stopPrice.Text = orderData.Ask;
                                                        textBox_limitPrice.Text = orderData.Ask;
                                                    }
                                                    else
                                                    {
                                                        textBox_stopPrice.Text = orderData.TradingPrice;
                                                        textBox_limitPrice.Text = orderData.TradingPrice;
                                                    }

                                                    if (textBox_limitPrice.Text == "0" || textBox_limitPrice.Text == "-" || textBox_limitPrice.Text == "")
                                                        textBox_limitPrice.Text = orderData.ReferencePrice;

                                                    if (textBox_stopPrice.Text == "0" || textBox_stopPrice.Text == "-" || textBox_stopPrice.Text == "")
                                                        textBox_stopPrice.Text = orderData.ReferencePrice;

                                                    break;
                                                }
                                        }
                                    }));
                                }

                                #endregion

                                // The first option quote that passes the symbol check sets
                                // symbol_underlying from the quote and recalculates the cover
                                // quantity for it. It is set only while the field is empty.
                                if (symbol_underlying == "")
                                {
                                    // Quote.Underlying is taken as given. If it is an empty
                                    // string, symbol_underlying stays empty, and this block runs
                                    // again on the next option quote.
                                    symbol_underlying = quote.Underlying;
                                    // The cover quantity is recalculated for the new underlying
                                    // right after it is set, before the subscription below.
                                    DoCoverQty_Underlying();
                                    // m_list_subSymbol prevents subscribing to the same underlying
                                    // twice. The same list drives the unsubscribe path above.
                                    if (!m_list_subSymbol.Contains(symbol_underlying))
                                    {
                                        // The underlying is listed before the call is made, so the
                                        // list records the request even if SubSymbol returns an
                                        // error string, because that result is only logged.
                                        m_list_subSymbol.Add(symbol_underlying);
                                        // The subscription runs on a worker thread and is joined,
                                        // so the call has returned before this handler exits. Its
                                        // result string is only logged.
                                        Thread thread_subscrube_symbol = new Thread(delegate ()
                                        {
                                            Func.SystemLogger(LogStatus.屬性, this, "SubSymbol underlying in Quoteupdate:" + symbol_underlying);

                                            // The underlying is subscribed with the Stock security
                                            // type, so its ticks are expected in the Stock case,
                                            // where the symbol_underlying test writes
                                            // price_underlying.
                                            string result = Quote.SubSymbol(QuoteAPI, (int)TCoreAPI.TSecurityType.Stock, symbol_underlying);
                                            Func.SystemLogger(LogStatus.屬性, this, "SubSymbol  in Quoteupdate ret=" + result);

                                        });
                                        thread_subscrube_symbol.Start();
                                        // Join blocks the quote callback until SubSymbol returns,
                                        // and no other work of this handler runs in the meantime.
                                        thread_subscrube_symbol.Join();
                                    }
                                }

                                // This break ends the Option case, and the method returns after
                                // the switch.
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                // The message and stack trace are logged together, and the callback returns
                // normally.
                Func.SystemLogger(LogStatus.錯誤, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
