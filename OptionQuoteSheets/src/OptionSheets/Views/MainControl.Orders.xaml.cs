/*
 * Builds the option sheet's order ticket figures and restores its display settings. Four methods
 * read a per-class integer from the user settings file, store it in the view model and set a Greek
 * column header on the UI thread. CalcOrderCost and CalcOrderGreeks total price, dollar Delta and
 * dollar Vega over list_buy_symbol and list_sell_symbol, reading quote and Greek dictionaries
 * filled elsewhere in the class, and write strings into uc1.greeksData. SetBuySymbol and
 * SetSellSymbol rerun both calculations whenever a leg changes. NewOrder shows its dialogs on the
 * caller's thread, then prices and sends one limit order per leg on a new thread, so sending
 * happens after it returns.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OptionQuoteSheets;
using OptionQuoteSheets.ViewModels;
using Prism.Events;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Enum.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using TCoreAPI;

namespace OptionSheets.Views
{
    /// <summary>
    /// MainControl.xaml 的互動邏輯
    /// </summary>
    public partial class MainControl : SimpleSymbolWidget
    {
        /// <summary>
        /// Restores the Vanna display mode for one class. The key is "VannaTypeIndex_" plus the
        /// exchange code, "_" and the class code, and the default is "0". Example: exchange code
        /// "EX" and class code "C1" give the key "VannaTypeIndex_EX_C1". The parsed integer goes
        /// into viewModel.VannaTypeIndex and then chooses the text of the Vanna column header.
        /// </summary>
        public void SetVannaTypeIndex(ClassTypeInfo classTypeInfo)
        {
            try
            {
                // A null class skips everything, so both the view model index and the header keep
                // their current values.
                if (classTypeInfo != null)
                {
                    string user_str = Util.ReadString("OptionQuoteSheets", "VannaTypeIndex_" + classTypeInfo.ExchangeInfo.Code + "_" + classTypeInfo.Code, "0", user_setting);
                    int user_int = 0;
                    // Only a value that parses as an integer is applied. A stored number outside 0
                    // to 5 is still kept in the view model, and the switch below then shows the
                    // plain label for it.
                    if (int.TryParse(user_str, out user_int))
                    {
                        viewModel.VannaTypeIndex = user_int;
                        // Dispatcher.Invoke runs the switch on the UI thread and blocks until it
                        // finishes, so the header can be updated whichever thread calls this
                        // method.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // Cases 1 to 3 pick the per-tick labels and cases 4 and 5 the
                            // percentage labels. Each text comes from Func.GetResource, with the
                            // shown text as its second argument.
                            switch (viewModel.VannaTypeIndex)
                            {
                                case 0:
                                    uc2.text_vanna.Text = Func.GetResource("OptionSheets.Vanna.Ori", "Vanna").ToString();
                                    break;
                                case 1:
                                    uc2.text_vanna.Text = Func.GetResource("OptionSheets.Vanna.tick.1", "1 tick Vanna").ToString();
                                    break;
                                case 2:
                                    uc2.text_vanna.Text = Func.GetResource("OptionSheets.Vanna.tick.10", "10 tick Vanna").ToString();
                                    break;
                                case 3:
                                    uc2.text_vanna.Text = Func.GetResource("OptionSheets.Vanna.tick.100", "100 tick Vanna").ToString();
                                    break;
                                case 4:
                                    uc2.text_vanna.Text = Func.GetResource("OptionSheets.Vanna.per.01", "0.1% Vanna").ToString();
                                    break;
                                case 5:
                                    uc2.text_vanna.Text = Func.GetResource("OptionSheets.Vanna.per.1", "1% Vanna").ToString();
                                    break;
                                default:
                                    uc2.text_vanna.Text = Func.GetResource("OptionSheets.Vanna.Ori", "Vanna").ToString();
                                    break;
                            }
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures, such as a class whose ExchangeInfo is null, are logged here and are
                // not passed to the caller.
                logger.Error(this, ex);
            }
        }
        /// <summary>
        /// Same flow as SetVannaTypeIndex, for the $Gamma header. The key prefix is
        /// "DGammaTypeIndex_", the value goes into viewModel.DGammaTypeIndex, and the text goes
        /// into uc2.text_dgamma.
        /// </summary>
        public void SetDGammaTypeIndex(ClassTypeInfo classTypeInfo)
        {
            try
            {
                if (classTypeInfo != null)
                {
                    string user_str = Util.ReadString("OptionQuoteSheets", "DGammaTypeIndex_" + classTypeInfo.ExchangeInfo.Code + "_" + classTypeInfo.Code, "0", user_setting);
                    int user_int = 0;
                    // An unparsable stored value leaves both the index and the header unchanged.
                    if (int.TryParse(user_str, out user_int))
                    {
                        viewModel.DGammaTypeIndex = user_int;
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // Index 0 and any value outside 0 to 5 both show the plain $Gamma
                            // label, so an unknown stored index falls back to the default header.
                            switch (viewModel.DGammaTypeIndex)
                            {
                                case 0:
                                    uc2.text_dgamma.Text = Func.GetResource("OptionSheets.DGamma.Ori", "$Gamma").ToString();
                                    break;
                                case 1:
                                    uc2.text_dgamma.Text = Func.GetResource("OptionSheets.DGamma.tick.1", "1 tick $Gamma").ToString();
                                    break;
                                case 2:
                                    uc2.text_dgamma.Text = Func.GetResource("OptionSheets.DGamma.tick.10", "10 tick $Gamma").ToString();
                                    break;
                                case 3:
                                    uc2.text_dgamma.Text = Func.GetResource("OptionSheets.DGamma.tick.100", "100 tick $Gamma").ToString();
                                    break;
                                case 4:
                                    uc2.text_dgamma.Text = Func.GetResource("OptionSheets.DGamma.per.01", "0.1% $Gamma").ToString();
                                    break;
                                case 5:
                                    uc2.text_dgamma.Text = Func.GetResource("OptionSheets.DGamma.per.1", "1% $Gamma").ToString();
                                    break;
                                default:
                                    uc2.text_dgamma.Text = Func.GetResource("OptionSheets.DGamma.Ori", "$Gamma").ToString();
                                    break;
                            }
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }
        /// <summary>
        /// Same flow as SetVannaTypeIndex, for the $Vanna header. The key prefix is
        /// "DVannaTypeIndex_", and the text goes into uc2.text_dvanna.
        /// </summary>
        public void SetDVannaTypeIndex(ClassTypeInfo classTypeInfo)
        {
            try
            {
                if (classTypeInfo != null)
                {
                    string user_str = Util.ReadString("OptionQuoteSheets", "DVannaTypeIndex_" + classTypeInfo.ExchangeInfo.Code + "_" + classTypeInfo.Code, "0", user_setting);
                    int user_int = 0;
                    if (int.TryParse(user_str, out user_int))
                    {
                        viewModel.DVannaTypeIndex = user_int;
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // Cases 0 and default share the plain $Vanna label. Indexes 1 to 5 map
                            // to the same five tick and percentage variants as the other Greek
                            // headers.
                            switch (viewModel.DVannaTypeIndex)
                            {
                                case 0:
                                    uc2.text_dvanna.Text = Func.GetResource("OptionSheets.DVanna.Ori", "$Vanna").ToString();
                                    break;
                                case 1:
                                    uc2.text_dvanna.Text = Func.GetResource("OptionSheets.DVanna.tick.1", "1 tick $Vanna").ToString();
                                    break;
                                case 2:
                                    uc2.text_dvanna.Text = Func.GetResource("OptionSheets.DVanna.tick.10", "10 tick $Vanna").ToString();
                                    break;
                                case 3:
                                    uc2.text_dvanna.Text = Func.GetResource("OptionSheets.DVanna.tick.100", "100 tick $Vanna").ToString();
                                    break;
                                case 4:
                                    uc2.text_dvanna.Text = Func.GetResource("OptionSheets.DVanna.per.01", "0.1% $Vanna").ToString();
                                    break;
                                case 5:
                                    uc2.text_dvanna.Text = Func.GetResource("OptionSheets.DVanna.per.1", "1% $Vanna").ToString();
                                    break;
                                default:
                                    uc2.text_dvanna.Text = Func.GetResource("OptionSheets.DVanna.Ori", "$Vanna").ToString();
                                    break;
                            }
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }
        /// <summary>
        /// Same flow as SetVannaTypeIndex, for the $Speed header. The key prefix is
        /// "DSpeedTypeIndex_", the value goes into viewModel.DSpeedTypeIndex, and the text goes
        /// into uc2.text_dspeed.
        /// </summary>
        public void SetDSpeedTypeIndex(ClassTypeInfo classTypeInfo)
        {
            try
            {
                if (classTypeInfo != null)
                {
                    string user_str = Util.ReadString("OptionQuoteSheets", "DSpeedTypeIndex_" + classTypeInfo.ExchangeInfo.Code + "_" + classTypeInfo.Code, "0", user_setting);
                    int user_int = 0;
                    if (int.TryParse(user_str, out user_int))
                    {
                        viewModel.DSpeedTypeIndex = user_int;
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // The index-to-label mapping matches the other three setters, so one
                            // stored index means the same variant in every column.
                            switch (viewModel.DSpeedTypeIndex)
                            {
                                case 0:
                                    uc2.text_dspeed.Text = Func.GetResource("OptionSheets.DSpeed.Ori", "$Speed").ToString();
                                    break;
                                case 1:
                                    uc2.text_dspeed.Text = Func.GetResource("OptionSheets.DSpeed.tick.1", "1 tick $Speed").ToString();
                                    break;
                                case 2:
                                    uc2.text_dspeed.Text = Func.GetResource("OptionSheets.DSpeed.tick.10", "10 tick $Speed").ToString();
                                    break;
                                case 3:
                                    uc2.text_dspeed.Text = Func.GetResource("OptionSheets.DSpeed.tick.100", "100 tick $Speed").ToString();
                                    break;
                                case 4:
                                    uc2.text_dspeed.Text = Func.GetResource("OptionSheets.DSpeed.per.01", "0.1% $Speed").ToString();
                                    break;
                                case 5:
                                    uc2.text_dspeed.Text = Func.GetResource("OptionSheets.DSpeed.per.1", "1% $Speed").ToString();
                                    break;
                                default:
                                    uc2.text_dspeed.Text = Func.GetResource("OptionSheets.DSpeed.Ori", "$Speed").ToString();
                                    break;
                            }
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }
        public void ResetColumnWidth()
        {
        }
        /// <summary>
        /// Flips the layout flag: "0" becomes "1", and any other value, "1" included, becomes "0".
        /// The cached quote table data is then cleared before GetSymbolClassifications is called
        /// for the current m_classTypeInfo, so the rebuild starts from an empty
        /// dict_quoteTableDatas.
        /// </summary>
        public void DoTransWay()
        {
            try
            {
                if (IsVertical == "0")
                {
                    IsVertical = "1";
                }
                else
                {
                    IsVertical = "0";
                }
                dict_quoteTableDatas.Clear();
                logger.Debug(this, "[DoTransWay] start GetSymbolClassifications");
                GetSymbolClassifications(m_classTypeInfo);
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }
        private void UpdateMonthATM(decimal strikePrice, decimal strikePrice2 = 0m, decimal UnderlyingTradingPrice = 0, string month = "")
        {
        }
        /// <summary>
        /// Copies one expiry month's at-the-money implied volatilities into every row registered
        /// for that month in dic_Month2DGFV. dic_Month2ATM[month] holds four lookup keys, in the
        /// order call 1, put 1, call 2, put 2. Each key is looked up in dict_MonthNStrike2iv.
        /// </summary>
        private void UpdateMonthIV(string month, decimal ratio = 0)
        {
            try
            {
                // When IsVertical is "0" the method returns at once, so these row fields are
                // refreshed only in the other layout.
                if (IsVertical == "0")
                {
                    return;
                }
                // A month with no at-the-money entry is ignored. The four indexed reads need at
                // least four stored keys; a shorter list throws, and the catch below logs it.
                if (dic_Month2ATM.ContainsKey(month))
                {
                    string call1 = dic_Month2ATM[month][0];
                    string put1 = dic_Month2ATM[month][1];
                    string call2 = dic_Month2ATM[month][2];
                    string put2 = dic_Month2ATM[month][3];

                    if (dic_Month2DGFV.ContainsKey(month))
                    {
                        // Each row of the month receives the same month-level values. A key with
                        // no IV in the dictionary leaves that field of the row as it was.
                        foreach (var item in dic_Month2DGFV[month])
                        {
                            if (dict_MonthNStrike2iv.ContainsKey(call1))
                            {
                                item.m_qtvd.CallIV1 = dict_MonthNStrike2iv[call1];
                            }
                            if (dict_MonthNStrike2iv.ContainsKey(put1))
                            {
                                item.m_qtvd.PutIV1 = dict_MonthNStrike2iv[put1];
                            }
                            if (dict_MonthNStrike2iv.ContainsKey(call2))
                            {
                                item.m_qtvd.CallIV2 = dict_MonthNStrike2iv[call2];
                            }
                            if (dict_MonthNStrike2iv.ContainsKey(put2))
                            {
                                item.m_qtvd.PutIV2 = dict_MonthNStrike2iv[put2];
                            }
                            // ratio defaults to 0, which means keep the current value; only a
                            // nonzero argument overwrites it. Example: a call with ratio 0
                            // refreshes the four IVs and leaves each row's ratio untouched.
                            if (ratio != 0)
                            {
                                item.m_qtvd.ratio = ratio;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }
        /// <summary>
        /// Estimates the premium of the selected legs at the ticket quantity and writes it to
        /// uc1.greeksData.Order_Cost. Buy legs add price × quantity × point value, and sell legs
        /// subtract it. When PriceType is 1, buys use the ask and sells the bid; any other
        /// PriceType uses the mid for both sides. The total is then negated, so a net debit shows
        /// as a negative number.
        /// </summary>
        public void CalcOrderCost()
        {
            try
            {
                // Without greeksData there is nowhere to write the result, so the method returns
                // early.
                if (uc1 == null || uc1.greeksData == null)
                {
                    return;
                }
                string cost = "-";
                decimal cost1;
                cost1 = 0m;
                // hasCostValue records whether at least one leg had a parsable price. If none did,
                // the result stays "-" instead of a misleading 0.
                bool hasCostValue = false;

                // The same ticket quantity is applied to every leg.
                int p_qty = 0;
                if (uc1 != null)
                {
                    p_qty = uc1.greeksData.OrderQty;
                }
                foreach (var symbol in list_buy_symbol)
                {
                    // The point value is looked up per symbol, so legs with different multipliers
                    // are each scaled by their own.
                    decimal p_symbol_pointvalue = GetPointValue(symbol);
                    if (PriceType == 1)
                    {
                        // A leg with no quote, or with a quote string that does not parse as a
                        // decimal, is skipped and adds nothing to the total.
                        if (dict_ask.ContainsKey(symbol))
                        {
                            string priceText = dict_ask[symbol];
                            decimal price;
                            price = 0;
                            if (decimal.TryParse(priceText, out price))
                            {
                                hasCostValue = true;
                                cost1 += price * p_qty * p_symbol_pointvalue;
                            }
                        }
                    }
                    else
                    {
                        if (dict_mid.ContainsKey(symbol))
                        {
                            string priceText = dict_mid[symbol];
                            decimal price;
                            price = 0;
                            if (decimal.TryParse(priceText, out price))
                            {
                                hasCostValue = true;
                                cost1 += price * p_qty * p_symbol_pointvalue;
                            }
                        }
                    }
                }
                // Sell legs are priced at the bid when PriceType is 1 and at the mid otherwise,
                // and each one is subtracted from the running total.
                foreach (var symbol in list_sell_symbol)
                {
                    decimal p_symbol_pointvalue = GetPointValue(symbol);
                    if (PriceType == 1)
                    {
                        if (dict_bid.ContainsKey(symbol))
                        {
                            string priceText = dict_bid[symbol];
                            decimal price;
                            price = 0;
                            if (decimal.TryParse(priceText, out price))
                            {
                                hasCostValue = true;
                                cost1 -= price * p_qty * p_symbol_pointvalue;
                            }
                        }
                    }
                    else
                    {
                        if (dict_mid.ContainsKey(symbol))
                        {
                            string priceText = dict_mid[symbol];
                            decimal price;
                            price = 0;
                            if (decimal.TryParse(priceText, out price))
                            {
                                hasCostValue = true;
                                cost1 -= price * p_qty * p_symbol_pointvalue;
                            }
                        }
                    }
                }
                // Worked example: buying 2 at an ask of 10 with point value 50 adds 1,000. Selling
                // 2 at a bid of 4 with the same point value subtracts 400. cost1 is 600 before
                // this line and -600 after it.
                cost1 = -cost1;
                if (uc1 != null)
                {
                    if (hasCostValue)
                    {
                        // Math.Round rounds to a whole number using banker's rounding. "N" adds
                        // group separators and the current culture's default decimals, so -600
                        // shows as "-600.00" in a culture with two decimals.
                        cost = Math.Round(cost1).ToString("N");
                    }
                    uc1.greeksData.Order_Cost = cost;
                }
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }
        /// <summary>
        /// Computes dollar Delta and dollar Vega separately for the buy legs and the sell legs, and
        /// writes the four strings into uc1.greeksData. Raw values in dict_delta_long,
        /// dict_vega_long and dict_tradingPrice_long are longs that are divided by 10^10 here. A
        /// raw Greek equal to long.MinValue is skipped. Sell totals are negated, and each figure
        /// stays "-" unless at least one leg contributed to it.
        /// </summary>
        public void CalcOrderGreeks()
        {
            try
            {
                if (uc1 == null || uc1.greeksData == null)
                {
                    return;
                }
                string Buy_Delta = "-";
                string Buy_Vega = "-";
                string Sell_Delta = "-";
                string Sell_Vega = "-";
                // With no legs selected, all four figures are reset to "-" and nothing else is
                // computed.
                if (list_buy_symbol.Count == 0 && list_sell_symbol.Count == 0)
                {
                    uc1.greeksData.Order_Buy_Delta = Buy_Delta;
                    uc1.greeksData.Order_Buy_Vega = Buy_Vega;
                    uc1.greeksData.Order_Sell_Delta = Sell_Delta;
                    uc1.greeksData.Order_Sell_Vega = Sell_Vega;
                    return;
                }

                decimal Buy_Delta_N;
                Buy_Delta_N = 0;
                decimal Buy_Vega_N;
                Buy_Vega_N = 0;
                decimal Sell_Delta_N;
                Sell_Delta_N = 0;
                decimal Sell_Vega_N;
                Sell_Vega_N = 0;

                // Every leg is scaled by the same ticket quantity.
                int p_qty = 0;
                if (uc1 != null)
                {
                    p_qty = uc1.greeksData.OrderQty;
                }
                bool hasBuyDelta = false;
                bool hasBuyVega = false;
                bool hasSellDelta = false;
                bool hasSellVega = false;
                foreach (var symbol in list_buy_symbol)
                {
                    // The price is reset for each leg, so a leg whose underlying has no price
                    // never reuses the previous leg's value.
                    decimal symbol_TradingPrice = 0;
                    // Delta needs the underlying's price, so the option symbol is mapped to its
                    // underlying id through Common.GetUnderlyingG. A missing price keeps
                    // symbol_TradingPrice at 0, which excludes the leg from Delta but not from
                    // Vega.
                    string symbol_underlyingid = Common.GetUnderlyingG(symbol, false);
                    if (dict_tradingPrice_long.ContainsKey(symbol_underlyingid))
                    {
                        symbol_TradingPrice = (decimal)dict_tradingPrice_long[symbol_underlyingid] / (decimal)(10000000000);
                    }
                    long rawDelta = 0;
                    long rawVega = 0;
                    if (dict_delta_long.TryGetValue(symbol, out rawDelta))
                    {
                        // Worked example: a rawDelta of 5,000,000,000 gives 0.5, and dividing by
                        // 100 gives 0.005. With point value 50, quantity 2 and underlying price
                        // 18,000, the leg adds 0.005 × 50 × 2 × 18,000 = 9,000.
                        if (rawDelta != long.MinValue && symbol_TradingPrice > 0)
                        {
                            hasBuyDelta = true;
                            decimal p_symbol_pointvalue = GetPointValue(symbol);
                            decimal symbol_delta = (decimal)rawDelta / (decimal)(10000000000) / 100 * p_symbol_pointvalue * p_qty * symbol_TradingPrice;
                            Buy_Delta_N += symbol_delta;
                        }
                    }
                    // Vega does not use the underlying price. Example: a rawVega of 2,000,000,000
                    // gives 0.2, and with point value 50 and quantity 2 the leg adds 20.
                    if (dict_vega_long.TryGetValue(symbol, out rawVega))
                    {
                        if (rawVega != long.MinValue)
                        {
                            hasBuyVega = true;
                            decimal p_symbol_pointvalue = GetPointValue(symbol);
                            decimal symbol_vega = (decimal)rawVega / (decimal)(10000000000) * p_symbol_pointvalue * p_qty;
                            Buy_Vega_N += symbol_vega;
                        }
                    }
                }
                hasSellDelta = false;
                hasSellVega = false;
                // Sell legs use the same formulas as buy legs, but each result is multiplied by -1
                // before it is added. A sell leg with a positive raw delta therefore lowers
                // Sell_Delta_N.
                foreach (var symbol in list_sell_symbol)
                {
                    decimal symbol_TradingPrice = 0;
                    string symbol_underlyingid = Common.GetUnderlyingG(symbol, false);
                    if (dict_tradingPrice_long.ContainsKey(symbol_underlyingid))
                    {
                        symbol_TradingPrice = (decimal)dict_tradingPrice_long[symbol_underlyingid] / (decimal)(10000000000);
                    }
                    long rawDelta = 0;
                    long rawVega = 0;
                    if (dict_delta_long.TryGetValue(symbol, out rawDelta))
                    {
                        if (rawDelta != long.MinValue && symbol_TradingPrice > 0)
                        {
                            hasSellDelta = true;
                            decimal p_symbol_pointvalue = GetPointValue(symbol);
                            decimal symbol_delta = (decimal)rawDelta / (decimal)(10000000000) / 100 * p_symbol_pointvalue * p_qty * symbol_TradingPrice;
                            symbol_delta *= -1;
                            Sell_Delta_N += symbol_delta;
                        }
                    }
                    if (dict_vega_long.TryGetValue(symbol, out rawVega))
                    {
                        if (rawVega != long.MinValue)
                        {
                            hasSellVega = true;
                            decimal p_symbol_pointvalue = GetPointValue(symbol);
                            decimal symbol_vega = (decimal)rawVega / (decimal)(10000000000) * p_symbol_pointvalue * p_qty;
                            symbol_vega *= -1;
                            Sell_Vega_N += symbol_vega;
                        }
                    }
                }
                if (uc1 != null)
                {
                    // Only totals with at least one contributing leg are formatted through
                    // orderService.ConvertToDollarGreeksString. The rest keep "-", so a true zero
                    // total can be told apart from missing data.
                    if (hasBuyDelta)
                    {
                        Buy_Delta = orderService.ConvertToDollarGreeksString(Buy_Delta_N);
                    }
                    if (hasBuyVega)
                    {
                        Buy_Vega = orderService.ConvertToDollarGreeksString(Buy_Vega_N);
                    }
                    if (hasSellDelta)
                    {
                        Sell_Delta = orderService.ConvertToDollarGreeksString(Sell_Delta_N);
                    }
                    if (hasSellVega)
                    {
                        Sell_Vega = orderService.ConvertToDollarGreeksString(Sell_Vega_N);
                    }
                    uc1.greeksData.Order_Buy_Delta = Buy_Delta;
                    uc1.greeksData.Order_Buy_Vega = Buy_Vega;
                    uc1.greeksData.Order_Sell_Delta = Sell_Delta;
                    uc1.greeksData.Order_Sell_Vega = Sell_Vega;
                }
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }
        /// <summary>
        /// Shows a modal message box owned by the application's main window, with only the OK
        /// button, and uses the localized text for key as the message.
        /// </summary>
        public void ShowDialogWindow(string key)
        {
            try
            {
                string msg = Func.GetResource(key, "").ToString();
                // Nothing is shown when the resource text for the key is empty.
                if (msg != "")
                {
                    DialogWindow dialog = new DialogWindow(false)
                    {
                        Owner = Application.Current.MainWindow,
                        txtBlock1 = { Text = msg },
                        btn_no = { Visibility = Visibility.Collapsed },
                        btn_ok = { Margin = new Thickness(0) }
                    };
                    // ShowDialog blocks the caller until the user closes the box.
                    dialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }
        /// <summary>
        /// Decides whether NewOrder should show its order-rate notice. The value comes from the
        /// "Common" / "ShowNewOrderPlaceCountMessage" entry in global_user_setting: "0" means no
        /// and "1" means yes.
        /// </summary>
        private bool ShowNewOrderPlaceCountMessage()
        {
            string controlConfig = "null";
            string content = controlConfig;

            // When the settings file does not exist, the read is skipped and the text "null" goes
            // to the default branch, as does any value other than "0" or "1".
            if (File.Exists(global_user_setting))
            {
                content = Util.ReadString("Common", "ShowNewOrderPlaceCountMessage", controlConfig, global_user_setting);
            }

            switch (content)
            {
                case "0":
                    return false;
                case "1":
                    return true;
                default:
                    // The default branch takes the application-wide value (default "0") and writes
                    // it back to the user file, so later calls answer from the file. Example: a
                    // global value of "1" is copied to the file and the notice is shown.
                    string settingValue = Func.GetAppGlobalPermanentData("ShowNewOrderPlaceCountMessage", "0", true);
                    Util.WriteString("Common", "ShowNewOrderPlaceCountMessage", settingValue, global_user_setting);
                    return settingValue == "1"; // 字符串转换成布尔值
            }
        }
        /// <summary>
        /// Places one open, good-till-cancelled limit order of qty for each buy leg and each sell
        /// leg on account. chase with chaseType chooses the price. enableSliced with discloseQty
        /// and discloseType chooses sliced sending.
        /// </summary>
        public void NewOrder(TradingAccount account, int qty, decimal chase, int orderType = 2, bool enableSliced = false, int discloseQty = 0, int discloseType = 0, int chaseType = 0)
        {
            try
            {
                // Without an account, a localized dialog is shown and nothing is sent.
                if (account == null)
                {
                    ShowDialogWindow("OptionSheets.OrderConfirmWindow.DialogWindow.k01");
                    return;
                }

                // The notice is considered only when at least one leg exists. It is modal, so the
                // sending thread starts only after the user closes it.
                if (list_buy_symbol.Count > 0 || list_sell_symbol.Count > 0)
                {
                    if (ShowNewOrderPlaceCountMessage())
                    {
                        // The notice is owned by the window that holds this control. Its check box
                        // offers to stop showing it next time.
                        DialogWindow dialog = new DialogWindow(false)
                        {
                            Width = 350,
                            Height = 200,
                            Owner = Window.GetWindow(this),
                            txtBlock1 = { Text = Func.GetResource("CommonDialogMsg.1", "触发每秒下单数限制设定，程式开启自适应，延迟发单。").ToString() }, /*触发每秒下单数限制设定，程式开启自适应，延迟发单。*/
                            btn_no = { Visibility = Visibility.Collapsed },
                            checkBox = { Visibility = Visibility.Visible, Content = Func.GetResource("CommonDialogMsg.2", "下次不再提示").ToString() }  /* 下次不再提示 */
                        };
                        dialog.ShowDialog();

                        // Ticking the box writes "0", which ShowNewOrderPlaceCountMessage reads
                        // the next time so it skips the notice.
                        if (dialog.checkBox.IsChecked == true)
                        {
                            Util.WriteString("Common", "ShowNewOrderPlaceCountMessage", "0", global_user_setting);
                        }
                    }
                }

                // Orders are built and sent on a new thread, so NewOrder returns right after
                // Start. The thread's own catch logs failures, because the outer catch cannot see
                // them. One exception stops all remaining legs in that run.
                Thread testThread = new Thread(() =>
                {
                    try
                    {
                        // The lambda reads list_buy_symbol and list_sell_symbol when the thread
                        // runs, not at the moment NewOrder was called.
                        foreach (var symbol in list_buy_symbol)
                        {
                            OrderData order = new OrderData()
                            {
                                OpenClose = OpenCloseType.Open,
                                OrderType = OrderType.Limit,
                                TimeInForce = TimeInForce.GTC,
                                AccountId = account.AccountId,
                                BrokerId = account.BrokerId,
                                OrderQty = qty,
                                Symbol = symbol,
                                BSType = BSType.Buy,
                            };
                            // Sliced sending sets SlicedType 4 and a disclosed quantity. That
                            // quantity keeps its sign for discloseType 0, is negated for 1, and is
                            // 0 for any other type. Unsliced orders carry the FitOrderFreq=1
                            // extension command instead.
                            if (enableSliced == true)
                            {
                                order.SlicedType = 4;
                                int DiscloseQty = 0;
                                {
                                    if (discloseType == 0)
                                    {
                                        DiscloseQty = discloseQty;
                                    }
                                    else if (discloseType == 1)
                                    {
                                        DiscloseQty = -discloseQty;
                                    }
                                }
                                order.DiscloseQty = DiscloseQty;
                            }
                            else
                            {
                                order.ExtCommands = "FitOrderFreq=1";
                            }
                            string _temp = "";
                            // PriceType 0 prices off the mid. With chase 0 or chaseType 0 the
                            // price is a symbolic string such as "MID+3T" for a buy. chaseType 1
                            // computes a concrete price from the quote dictionaries.
                            if (PriceType == 0)
                            {
                                // A zero chase always produces "MID+0T" or "MID-0T", whatever
                                // chaseType is, so the percentage branch runs only for a nonzero
                                // chase.
                                if (chase == 0)
                                {
                                    if (order.BSType == BSType.Buy)
                                    {
                                        _temp = "MID" + "+" + chase.ToString() + "T";
                                    }
                                    else if (order.BSType == BSType.Sell)
                                    {
                                        _temp = "MID" + "-" + chase.ToString() + "T";
                                    }
                                }
                                // Buy 輸入為正 +MID+10T
                                // Sell 輸入為負 -MID-10T
                                else if (chaseType == 0)
                                {
                                    if (order.BSType == BSType.Buy)
                                    {
                                        _temp = "MID" + "+" + chase.ToString() + "T";
                                    }
                                    else if (order.BSType == BSType.Sell)
                                    {
                                        _temp = "MID" + "-" + chase.ToString() + "T";
                                    }
                                }
                                else if (chaseType == 1)
                                {
                                    // Percentage chase moves the price from the mid toward the
                                    // opposite quote by chase percent of the gap between them.
                                    if (dict_mid.ContainsKey(symbol))
                                    {
                                        _temp = dict_mid[symbol];
                                    }
                                    decimal _temp_n;
                                    _temp_n = 0;
                                    // A failed parse means there is no mid price yet, so this leg
                                    // is not sent. The mid string is used as-is
                                    // in _temp only until this point, and _temp is overwritten at
                                    // the end of the branch.
                                    if (!decimal.TryParse(_temp, out _temp_n))
                                    {
                                        logger.Debug(this, "[NewOrder] no mid price ●[Symbol]" + symbol);
                                        continue;
                                    }

                                    decimal symbol_ask_n;
                                    symbol_ask_n = 0;
                                    decimal symbol_bid_n;
                                    symbol_bid_n = 0;
                                    if (dict_ask.ContainsKey(symbol))
                                    {
                                        decimal.TryParse(dict_ask[symbol], out symbol_ask_n);
                                    }
                                    if (dict_bid.ContainsKey(symbol))
                                    {
                                        decimal.TryParse(dict_bid[symbol], out symbol_bid_n);
                                    }

                                    decimal p_n;
                                    p_n = 0;
                                    // Worked example for a buy: a mid of 10.00, an ask of 10.40
                                    // and a chase of 50 give 10.00 + 0.40 × 50 / 100 = 10.20.
                                    if (order.BSType == BSType.Buy)
                                    {
                                        // 买单与卖一对比
                                        p_n = _temp_n + (Math.Abs(_temp_n - symbol_ask_n)) * chase / 100;
                                    }
                                    else
                                    {
                                        // 卖单与买一对比
                                        p_n = _temp_n - (Math.Abs(_temp_n - symbol_bid_n)) * chase / 100;
                                    }
                                    // 向下取整点
                                    decimal symbol_TickSize = Common.GetTickSize(symbol);
                                    // The move is converted to whole ticks by an int cast, which
                                    // truncates toward zero and therefore toward the mid. Example:
                                    // a move of -0.09 with tick size 0.05 is -1.8 ticks, truncated
                                    // to -1, and GetPriceByTick steps one tick from the mid. A
                                    // tick size of 0 throws, ending the run.
                                    int p_tick_num = (int)((p_n - _temp_n) / symbol_TickSize);
                                    p_n = Util.GetPriceByTick(symbol, _temp_n, p_tick_num);
                                    // round p_n
                                    long p_absolutevalue = Util.ConvertToTrade(symbol, p_n.ToString());
                                    // The stepped price is compared as the long value from
                                    // Util.ConvertToTrade. A stored upper limit of 0 skips the
                                    // cap, and any nonzero limit below the price replaces it.
                                    if (dict_upperLimitPrice_long.ContainsKey(symbol))
                                    {
                                        // <=0則允許委託
                                        if (dict_upperLimitPrice_long[symbol] != 0 && dict_upperLimitPrice_long[symbol] < p_absolutevalue)
                                        {
                                            p_absolutevalue = dict_upperLimitPrice_long[symbol];
                                        }
                                    }
                                    // The capped long value is turned back into the display text
                                    // that is sent as DisplayPrice.
                                    _temp = Util.ConvertToDisplay(symbol, p_absolutevalue);
                                }
                            }
                            else if (PriceType == 1)
                            {
                                // PriceType 1 ignores chaseType and always sends a quote-relative
                                // string: "ASK+{chase}T" for buys and "BID-{chase}T" for sells.
                                if (order.BSType == BSType.Buy)
                                {
                                    _temp = "ASK" + "+" + chase.ToString() + "T";
                                }
                                else if (order.BSType == BSType.Sell)
                                {
                                    _temp = "BID" + "-" + chase.ToString() + "T";
                                }
                            }
                            // _temp stays empty when PriceType is neither 0 nor 1, or when chase
                            // is nonzero and chaseType is neither 0 nor 1. The order is still sent
                            // with that empty price.
                            order.DisplayPrice = _temp;
                            {
                                orderService.SendOrder(order);
                                // The log line lists every field of the submitted order, including
                                // those this method leaves at their defaults.
                                logger.Debug(this, "[NewOrder] ●[Symbol]" + order.Symbol + " ●[BrokerId]" + order.BrokerId + " ●[AccountId]" + order.AccountId + " ●[OrderQty]" + order.OrderQty.ToString()
                                    + " ●[UserKey1]" + order.UserKey1 + " ●[UserKey2]" + order.UserKey2 + " ●[UserKey3]" + order.UserKey3 + " ●[BSType]" + order.BSType.ToString() + " ●[OrderType]" + order.OrderType.ToString()
                                    + " ●[OpenClose]" + order.OpenClose.ToString() + " ●[TimeInForce]" + order.TimeInForce.ToString()
                                    + " ●[DisplayPrice]" + order.DisplayPrice + " ●[StopPrice]" + order.StopPrice
                                    + " ●[TouchPrice]" + order.TouchPrice + " ●[TouchField]" + order.TouchField.ToString()
                                    + " ●[TouchCondition]" + order.TouchCondition.ToString() + " ●[GroupType]" + order.GroupType.ToString() + " ●[GroupID]" + order.GroupID +
                                    " ●[ExtCommands]" + order.ExtCommands + " ●[Synthetic]" + order.Synthetic.ToString() + " ●[SlicedType]" + order.SlicedType.ToString() + " ●[DiscloseQty]" + order.DiscloseQty.ToString());
                            }
                        }

                        // The sell loop repeats the buy loop with BSType.Sell. Here the sell
                        // branches apply: MID minus chase ticks, the bid-relative percentage, and
                        // "BID-{chase}T".
                        foreach (var symbol in list_sell_symbol)
                        {
                            OrderData order = new OrderData()
                            {
                                OpenClose = OpenCloseType.Open,
                                OrderType = OrderType.Limit,
                                TimeInForce = TimeInForce.GTC,
                                AccountId = account.AccountId,
                                BrokerId = account.BrokerId,
                                OrderQty = qty,
                                Symbol = symbol,
                                BSType = BSType.Sell
                            };
                            if (enableSliced == true)
                            {
                                order.SlicedType = 4;
                                int DiscloseQty = 0;
                                {
                                    if (discloseType == 0)
                                    {
                                        DiscloseQty = discloseQty;
                                    }
                                    else if (discloseType == 1)
                                    {
                                        DiscloseQty = -discloseQty;
                                    }
                                }
                                order.DiscloseQty = DiscloseQty;
                            }
                            else
                            {
                                order.ExtCommands = "FitOrderFreq=1";
                            }
                            string _temp = "";
                            if (PriceType == 0)
                            {
                                if (chase == 0)
                                {
                                    if (order.BSType == BSType.Buy)
                                    {
                                        _temp = "MID" + "+" + chase.ToString() + "T";
                                    }
                                    else if (order.BSType == BSType.Sell)
                                    {
                                        _temp = "MID" + "-" + chase.ToString() + "T";
                                    }
                                }
                                // Buy 輸入為正 +MID+10T
                                // Sell 輸入為負 -MID-10T
                                else if (chaseType == 0)
                                {
                                    if (order.BSType == BSType.Buy)
                                    {
                                        _temp = "MID" + "+" + chase.ToString() + "T";
                                    }
                                    else if (order.BSType == BSType.Sell)
                                    {
                                        _temp = "MID" + "-" + chase.ToString() + "T";
                                    }
                                }
                                else if (chaseType == 1)
                                {
                                    if (dict_mid.ContainsKey(symbol))
                                    {
                                        _temp = dict_mid[symbol];
                                    }
                                    decimal _temp_n;
                                    _temp_n = 0;
                                    // A sell leg with no parsable mid is skipped, as on the buy
                                    // side, and the loop moves on to the next sell symbol.
                                    if (!decimal.TryParse(_temp, out _temp_n))
                                    {
                                        logger.Debug(this, "[NewOrder] no mid price ●[Symbol]" + symbol);
                                        continue;
                                    }

                                    decimal symbol_ask_n;
                                    symbol_ask_n = 0;
                                    decimal symbol_bid_n;
                                    symbol_bid_n = 0;
                                    if (dict_ask.ContainsKey(symbol))
                                    {
                                        decimal.TryParse(dict_ask[symbol], out symbol_ask_n);
                                    }
                                    if (dict_bid.ContainsKey(symbol))
                                    {
                                        decimal.TryParse(dict_bid[symbol], out symbol_bid_n);
                                    }

                                    decimal p_n;
                                    p_n = 0;
                                    // Worked example for a sell: a mid of 10.00, a bid of 9.60 and
                                    // a chase of 50 give 10.00 - 0.40 × 50 / 100 = 9.80, which is
                                    // then cut to whole ticks toward the mid.
                                    if (order.BSType == BSType.Buy)
                                    {
                                        // 买单与卖一对比
                                        p_n = _temp_n + (Math.Abs(_temp_n - symbol_ask_n)) * chase / 100;
                                    }
                                    else
                                    {
                                        // 卖单与买一对比
                                        p_n = _temp_n - (Math.Abs(_temp_n - symbol_bid_n)) * chase / 100;
                                    }
                                    // 向下取整点
                                    decimal symbol_TickSize = Common.GetTickSize(symbol);
                                    int p_tick_num = (int)((p_n - _temp_n) / symbol_TickSize);
                                    p_n = Util.GetPriceByTick(symbol, _temp_n, p_tick_num);
                                    // round p_n
                                    long p_absolutevalue = Util.ConvertToTrade(symbol, p_n.ToString());
                                    // Sell prices are capped by the same upper-limit rule as buy
                                    // prices.
                                    if (dict_upperLimitPrice_long.ContainsKey(symbol))
                                    {
                                        // <=0則允許委託
                                        if (dict_upperLimitPrice_long[symbol] != 0 && dict_upperLimitPrice_long[symbol] < p_absolutevalue)
                                        {
                                            p_absolutevalue = dict_upperLimitPrice_long[symbol];
                                        }
                                    }
                                    _temp = Util.ConvertToDisplay(symbol, p_absolutevalue);
                                }
                            }
                            else if (PriceType == 1)
                            {
                                if (order.BSType == BSType.Buy)
                                {
                                    _temp = "ASK" + "+" + chase.ToString() + "T";
                                }
                                else if (order.BSType == BSType.Sell)
                                {
                                    _temp = "BID" + "-" + chase.ToString() + "T";
                                }
                            }
                            order.DisplayPrice = _temp;

                            {
                                // Sell orders go out only after every buy leg has been sent, each
                                // in list order.
                                orderService.SendOrder(order);
                                logger.Debug(this, "[NewOrder] ●[Symbol]" + order.Symbol + " ●[BrokerId]" + order.BrokerId + " ●[AccountId]" + order.AccountId + " ●[OrderQty]" + order.OrderQty.ToString()
                                    + " ●[UserKey1]" + order.UserKey1 + " ●[UserKey2]" + order.UserKey2 + " ●[UserKey3]" + order.UserKey3 + " ●[BSType]" + order.BSType.ToString() + " ●[OrderType]" + order.OrderType.ToString()
                                    + " ●[OpenClose]" + order.OpenClose.ToString() + " ●[TimeInForce]" + order.TimeInForce.ToString()
                                    + " ●[DisplayPrice]" + order.DisplayPrice + " ●[StopPrice]" + order.StopPrice
                                    + " ●[TouchPrice]" + order.TouchPrice + " ●[TouchField]" + order.TouchField.ToString()
                                    + " ●[TouchCondition]" + order.TouchCondition.ToString() + " ●[GroupType]" + order.GroupType.ToString() + " ●[GroupID]" + order.GroupID +
                                    " ●[ExtCommands]" + order.ExtCommands + " ●[Synthetic]" + order.Synthetic.ToString() + " ●[SlicedType]" + order.SlicedType.ToString() + " ●[DiscloseQty]" + order.DiscloseQty.ToString());
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        logger.Error(this, ex);
                    }
                });
                testThread.Start();
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }
        /// <summary>
        /// 設置LegSymbol1的合约代码
        /// </summary>
        /// <param name="symbol">合约的代码</param>
        public void SetBuySymbol(string symbol)
        {
            try
            {
                // Totals are recomputed from list_buy_symbol and list_sell_symbol as they stand,
                // so those lists must already include the change before this is called. The
                // argument is only stored in m_symbol.
                m_symbol = symbol;
                CalcOrderGreeks();
                CalcOrderCost();
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }

        /// <summary>
        /// 设置LegSymbol2的合约代码
        /// </summary>
        /// <param name="symbol">合约的代码</param>
        public void SetSellSymbol(string symbol)
        {
            try
            {
                // Same steps as SetBuySymbol: m_symbol is overwritten, then Greeks and cost are
                // recomputed over the current leg lists, Greeks first.
                m_symbol = symbol;
                CalcOrderGreeks();
                CalcOrderCost();
            }
            catch (Exception ex)
            {
                logger.Error(this, ex);
            }
        }
    }
}
