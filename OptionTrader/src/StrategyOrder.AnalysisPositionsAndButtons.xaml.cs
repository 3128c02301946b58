/*
 * Keeps the strategy analysis list, Common.orderDatas, in step with held positions and with the
 * user's delete, new-order and strategy-pick actions. AddPositionDataToAnalysis turns a position's
 * long and short quantities into analysis rows, replacing rows already held for that symbol.
 * RemovePositionDataFromAnalysis and the delete handlers take rows out, unsubscribe them, and
 * announce each removal as a "strike,callput,side" message. Bulk removals detach
 * orderDatas_CollectionChanged first and then reattach it and call it once. After a delete,
 * position P&L, Greeks lists and analysis state are rebuilt from whatever rows remain.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace OptionTrader
{
	public partial class StrategyOrder : UserControl, INotifyPropertyChanged
	{
        #region Position

        //切換部位到分析區
        private void AddPositionDataToAnalysis(Order.PositionData pd)
        {
            // Any exception in this method is swallowed by the empty catch, so a failure part way
            // leaves whatever rows were already written.
            try
            {
                //檢查是否有加入分析區的選項
                bool pass = false;
                decimal strike_price = 0;
                // An empty or non-numeric StrikePrice leaves strike_price at 0, as it is for
                // futures; 0 is then also the key looked up in strike_strikePrice_map.
                decimal.TryParse(pd.StrikePrice, out strike_price);

                // Key of the current trading account in "BrokerID-Account" form, matching the form
                // used for members of an account group.
                string k = Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account;

                // When the trading account heads a group, a position passes only if its own
                // broker-account key is listed in that group; otherwise only the account number is
                // compared and the broker is not checked.
                if (AccountSelector.accountGroupDetail.ContainsKey(k))
                {
                    if (AccountSelector.accountGroupDetail[k].Contains(pd.BrokerID + "-" + pd.Account))
                    {
                        pass = true;
                    }
                }
                else
                {
                    if (pd.Account != Common.m_trade_account.Account)
                    {
                        return;
                    }
                    pass = true;
                }
                if (!pass)
                {
                    return;
                }

                // idx points at an existing held-position row (Position != 0) for this symbol.
                // Such a row is replaced in place instead of being added a second time, and it is
                // not subscribed again. idx2 points at a second such row; when the position has
                // both legs, the long leg takes idx and the short leg idx2.
                int idx = -1;
                int idx2 = -1;
                // IndexOf returns the first equal item, so each index is that row's position in
                // the list at scan time.
                foreach (OrderData orderdata in Common.orderDatas)
                {
                    if (orderdata.Symbol == pd.Symbol && orderdata.Position != 0)
                    {
                        if (idx >= 0)
                        {
                            idx2 = Common.orderDatas.IndexOf(orderdata);
                            break;
                        }
                        idx = Common.orderDatas.IndexOf(orderdata);
                    }
                }
                // An empty CallPut marks a future; such rows carry "－" in place of IV and most
                // Greeks and only a delta value.
                if (pd.CallPut == "")//期貨
                {
                    string fracDeltaString2 = "";
                    // The future's delta is written with frac_Delta decimals. Example: frac_Delta
                    // 2, target_point_value 200 and point_value 50 give "4.00" on GALAXY; on other
                    // systems it is always "1.00".
                    if (Common.TCSystemName == "GALAXY")
                    {
                        fracDeltaString2 = string.Format("{0:F" + Common.frac_Delta.ToString() + "}", (Common.target_point_value / Common.point_value));
                    }
                    else
                    {
                        fracDeltaString2 = string.Format("{0:F" + Common.frac_Delta.ToString() + "}", 1);
                    }


                    // A long leg becomes a Side 1 row whose Position is +SumLongQty and whose
                    // average price is the long average.
                    if (pd.SumLongQty > 0)
                    {
                        string strFormatSymbol = "";
                        Common.strike_strikePrice_map.TryGetValue(strike_price, out strFormatSymbol);
                        OrderData od = new OrderData(pd.Symbol, TCoreAPI.Util.GetProductShowNameWithSetPRIADJ(pd.Symbol, pd.SetPRIADJ), "", 1,
                                                        pd.TradingPrice, pd.LongAvgPriceString, strike_price, strFormatSymbol, "", pd.EndDate,
                                                        "－", "－", "－", fracDeltaString2, "－", "－", "－", pd.Bid, pd.Ask, pd.TradingPrice, pd.BidVolume, pd.AskVolume, pd.SumLongQty, pd.ReferencePrice, true, "", "－", "－", 0);
                        od.dataobj = od;

                        // Symbols beginning "TC.S." trade in steps of 100.
                        if (od.Symbol.StartsWith("TC.S."))
                        {
                            od.QtyIncrement = 100;
                        }
                        od.ChangeOrderTypeByOrderType2();
                        od.TimeInForce = 1;
                        // Reusing an existing held row keeps its index in the list and skips a
                        // second SubSymbol for the symbol.
                        if (idx >= 0)
                        {
                            lock (Common.orderDatas)
                            {
                                Common.orderDatas[idx] = od;
                            }
                        }
                        else
                        {
                            lock (Common.orderDatas)
                            {
                                Common.orderDatas.Add(od);
                            }
                            SubSymbol(od);
                        }

                        // The symbol's PRICE trade preference picks the row's OrderType2: "1"
                        // gives 2, "2" gives 1, "3" gives 3, "0" gives 4; any other value leaves
                        // it as set before.
                        string preference_item = TCoreAPI.Util.GetTradePreferenceSetting(od.Symbol).PRICE;
                        switch (preference_item)
                        {
                            case "1"://referencePrice」:
                                od.OrderType2 = 2;
                                break;
                            case "2"://bidAskPrice」:
                                od.OrderType2 = 1;
                                break;
                            case "3"://tradingPrice」:
                                od.OrderType2 = 3;
                                break;
                            case "0"://每次詢問:
                                od.OrderType2 = 4;
                                break;
                            default:

                                break;
                        }
                    }
                    // A short leg becomes a Side 2 row whose Position is the negated SumShortQty,
                    // so a short of 3 shows as -3.
                    if (pd.SumShortQty > 0)
                    {
                        string strFormatSymbol = "";
                        Common.strike_strikePrice_map.TryGetValue(strike_price, out strFormatSymbol);
                        OrderData od = new OrderData(pd.Symbol, TCoreAPI.Util.GetProductShowNameWithSetPRIADJ(pd.Symbol, pd.SetPRIADJ), "", 2,
                                                        pd.TradingPrice, pd.ShortAvgPriceString, strike_price, strFormatSymbol, "", pd.EndDate,
                                                        "－", "－", "－", fracDeltaString2, "－", "－", "－", pd.Bid, pd.Ask, pd.TradingPrice, pd.BidVolume, pd.AskVolume, -pd.SumShortQty, pd.ReferencePrice, true, "", "－", "－", 0);
                        od.dataobj = od;
                        if (od.Symbol.StartsWith("TC.S."))
                        {
                            od.QtyIncrement = 100;
                        }
                        od.ChangeOrderTypeByOrderType2();
                        od.TimeInForce = 1;
                        // When a long leg was written too, it used idx, so the short leg moves to
                        // idx2; with only one existing row idx2 is -1 and the short leg is added
                        // as a new row.
                        if (pd.SumLongQty > 0) idx = idx2;
                        // Here the subscribe call sits inside the lock, unlike the long-leg branch
                        // above.
                        lock (Common.orderDatas)
                        {
                            if (idx >= 0)
                            {
                                Common.orderDatas[idx] = od;
                            }
                            else
                            {
                                Common.orderDatas.Add(od);
                                SubSymbol(od);
                            }
                        }

                        string preference_item = TCoreAPI.Util.GetTradePreferenceSetting(od.Symbol).PRICE;
                        switch (preference_item)
                        {
                            case "1"://referencePrice」:
                                od.OrderType2 = 2;
                                break;
                            case "2"://bidAskPrice」:
                                od.OrderType2 = 1;
                                break;
                            case "3"://tradingPrice」:
                                od.OrderType2 = 3;
                                break;
                            case "0"://每次詢問:
                                od.OrderType2 = 4;
                                break;
                            default:

                                break;
                        }
                    }

                }
                else
                {
                    // Option rows carry IV, BIV, SIV, Theta and Vega from the position as given;
                    // only delta and gamma are adjusted.
                    string delta2 = "";
                    string gamma2 = "";
                    if (Common.TCSystemName == "GALAXY")
                    {
                        delta2 = pd.Delta;
                        // The rows below are built from gamma2.
                        gamma2 = pd.Gamma;
                    }
                    else
                    {
                        // Outside GALAXY, delta and gamma are divided by target_point_value /
                        // point_value. Example: ratio 200/50 = 4 and Delta "0.5" give 0.125; an
                        // unparsable value becomes 0 and stays 0.
                        double delta_temp = 0, gamma_temp = 0;
                        double.TryParse(pd.Delta, out delta_temp);
                        delta_temp /= (double)(Common.target_point_value / Common.point_value);
                        double.TryParse(pd.Gamma, out gamma_temp);

                        gamma_temp /= (double)(Common.target_point_value / Common.point_value);

                        delta2 = delta_temp.ToString();
                        gamma2 = gamma_temp.ToString();
                    }

                    // Long option leg: Side 1 with Position +SumLongQty, same replace-or-add rule
                    // as for futures.
                    if (pd.SumLongQty > 0)
                    {
                        string strFormatSymbol = "";
                        Common.strike_strikePrice_map.TryGetValue(strike_price, out strFormatSymbol);
                        OrderData od = new OrderData(pd.Symbol, TCoreAPI.Util.GetProductShowNameWithSetPRIADJ(pd.Symbol, pd.SetPRIADJ), "", 1,
                                                        pd.TradingPrice, pd.LongAvgPriceString, strike_price, strFormatSymbol, "", pd.EndDate,
                                                        pd.IV, pd.BIV, pd.SIV, delta2, gamma2, pd.Theta, pd.Vega, pd.Bid, pd.Ask, pd.TradingPrice, pd.BidVolume, pd.AskVolume, pd.SumLongQty, pd.ReferencePrice, true, "", "－", "－", 0);
                        od.dataobj = od;
                        od.ChangeOrderTypeByOrderType2();
                        od.TimeInForce = 1;
                        lock (Common.orderDatas)
                        {
                            if (idx >= 0)
                            {
                                Common.orderDatas[idx] = od;
                            }
                            else
                            {
                                Common.orderDatas.Add(od);
                                SubSymbol(od);
                            }
                        }
                        string preference_item = TCoreAPI.Util.GetTradePreferenceSetting(od.Symbol).PRICE;
                        switch (preference_item)
                        {
                            case "1"://referencePrice」:
                                od.OrderType2 = 2;
                                break;
                            case "2"://bidAskPrice」:
                                od.OrderType2 = 1;
                                break;
                            case "3"://tradingPrice」:
                                od.OrderType2 = 3;
                                break;
                            case "0"://每次詢問:
                                od.OrderType2 = 4;
                                break;
                            default:

                                break;
                        }
                    }
                    if (pd.SumShortQty > 0)
                    {
                        string strFormatSymbol = "";
                        Common.strike_strikePrice_map.TryGetValue(strike_price, out strFormatSymbol);
                        // Short option leg: Side 2 with Position -SumShortQty.
                        OrderData od = new OrderData(pd.Symbol, TCoreAPI.Util.GetProductShowNameWithSetPRIADJ(pd.Symbol, pd.SetPRIADJ), "", 2,
                                                        pd.TradingPrice, pd.ShortAvgPriceString, strike_price, strFormatSymbol, "", pd.EndDate,
                                                        pd.IV, pd.BIV, pd.SIV, delta2, gamma2, pd.Theta, pd.Vega, pd.Bid, pd.Ask, pd.TradingPrice, pd.BidVolume, pd.AskVolume, -pd.SumShortQty, pd.ReferencePrice, true, "", "－", "－", 0);
                        od.dataobj = od;
                        od.ChangeOrderTypeByOrderType2();
                        od.TimeInForce = 1;
                        // Same idx2 switch as the futures short leg, so a position holding both
                        // sides fills two rows.
                        if (pd.SumLongQty > 0) idx = idx2;
                        lock (Common.orderDatas)
                        {
                            if (idx >= 0)
                            {
                                Common.orderDatas[idx] = od;
                            }
                            else
                            {
                                Common.orderDatas.Add(od);
                                SubSymbol(od);
                            }
                        }
                        string preference_item = TCoreAPI.Util.GetTradePreferenceSetting(od.Symbol).PRICE;
                        switch (preference_item)
                        {
                            case "1"://referencePrice」:
                                od.OrderType2 = 2;
                                break;
                            case "2"://bidAskPrice」:
                                od.OrderType2 = 1;
                                break;
                            case "3"://tradingPrice」:
                                od.OrderType2 = 3;
                                break;
                            case "0"://每次詢問:
                                od.OrderType2 = 4;
                                break;
                            default:

                                break;
                        }
                    }

                }
            }
            catch (Exception)
            {
            }
        }
        //刪除分析區部位
        private void RemovePositionDataFromAnalysis(Order.PositionData pd)
        {
            // A flat position, zero on both sides, removes nothing and sends no message.
            if (pd.SumLongQty > 0 || pd.SumShortQty > 0)
            {
                // The loop runs over a copied list because items are removed from
                // Common.orderDatas while iterating.
                List<OrderData> temp = Common.orderDatas.Cast<OrderData>().ToList();
                foreach (OrderData od in temp)
                {
                    // Every held row for the symbol goes, whichever side it carries; rows with
                    // Position 0 stay.
                    if (od.Symbol == pd.Symbol && od.Position != 0)
                    {
                        Common.orderDatas.Remove(od);
                    }
                }

                // One delete message per side held, using side 1 for long and 2 for short, in the
                // same "strike,callput,side" layout used by the other delete paths.
                if (pd.SumLongQty > 0)
                {
                    string data = pd.StrikePrice + "," + pd.CallPut + "," + (1).ToString();
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.MESSAGE_EVENT_SERVER, data, "OptionTrader_DeleteOrder");
                }
                if (pd.SumShortQty > 0)
                {
                    string data = pd.StrikePrice + "," + pd.CallPut + "," + (2).ToString();
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.MESSAGE_EVENT_SERVER, data, "OptionTrader_DeleteOrder");
                }
            }
        }

        /// <summary>
        /// Sets EnableAnalysis on every known position from the current scenario type; any
        /// scenarioType other than 1 or 2 changes nothing.
        /// </summary>
        public static void ChangePositionEnableAnalysis()
        {
            try
            {
                // Scenario type 1 disables analysis for every position.
                if (Common.scenarioType == 1)
                {
                    lock (Order.Common.positionDatas)
                    {
                        foreach (Order.PositionData pd in Order.Common.positionDatas.ToList())
                        {
                            pd.EnableAnalysis = false;
                        }
                    }
                }
                else if (Common.scenarioType == 2)
                {
                    // Scenario type 2 only turns flags on: a position is enabled if its symbol is
                    // subscribed, or if it is the target underlying while futureMonthShift is off.
                    // Positions that match neither keep their previous flag.
                    lock (Order.Common.positionDatas)
                    {
                        foreach (Order.PositionData pd in Order.Common.positionDatas.ToList())
                        {
                            if ((Common.list_sub_symbols.Contains(pd.Symbol)) ||
                                (!Common.futureMonthShift && Common.target_symbol_underlying == pd.Symbol))
                            {
                                pd.EnableAnalysis = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        #endregion

        #region Button Event

        private void SetFilter()
        {

        }

        /// <summary>
        /// Delete button on an analysis row. The button's Tag holds the OrderData; a detail row
        /// removes only itself, while a group row removes every row sharing its Group.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A Tag that is not an OrderData skips the removal but still runs the P&L reset
                // and resend below.
                OrderData od = (sender as Button).Tag as OrderData;
                if (od != null)
                {
                    if (od.IsDetail)
                    {
                        lock (Common.orderDatas)
                        {
                            Common.orderDatas.Remove(od);
                        }
                        UnSubSymbol(od);
                        // Emptying PricePLList.oldparam makes the next price/P&L request differ
                        // from the previous one.
                        PricePLList.oldparam = String.Empty;
                        UnSubCustomGreeks(od.Symbol, od.Side);
                        // Delete message payload: strike, CallPut and Side joined by commas, e.g.
                        // "17000,C,1".
                        string data = od.GetStrikePrice().ToString() + "," + od.CallPut + "," + od.Side.ToString();
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.MESSAGE_EVENT_SERVER, data, "OptionTrader_DeleteOrder");

                        // Only held rows are tied to a position, so only they need to clear the
                        // position's IsAnalysis flag.
                        if (od.Position != 0)
                        {
                            lock (Order.Common.positionDatas)
                            {
                                foreach (Order.PositionData pd in Order.Common.positionDatas.ToList())
                                {
                                    // If the trading account is a group head, every position of a
                                    // member account with this symbol is cleared; otherwise only
                                    // positions of exactly this broker and account.
                                    if (AccountSelector.accountGroupMap.ContainsKey(Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account))
                                    {
                                        if (pd.Symbol == od.Symbol && AccountSelector.accountGroupDetail[Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account].Contains(pd.BrokerID + "-" + pd.Account))
                                        {
                                            pd.IsAnalysis = false;
                                        }
                                    }
                                    else
                                    {
                                        if (pd.Symbol == od.Symbol && pd.BrokerID == Common.m_trade_account.BrokerID && pd.Account == Common.m_trade_account.Account)
                                        {
                                            pd.IsAnalysis = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // The handler is detached so removing a whole group does not trigger a
                        // recalculation for each row; it is reattached and called once after the
                        // loop.
                        Common.orderDatas.CollectionChanged -= orderDatas_CollectionChanged;

                        // The group is dropped from the expanded-group list before its rows are
                        // removed.
                        list_expand_group.Remove(od.Group);
                        List<OrderData> temp = Common.orderDatas.Cast<OrderData>().ToList();
                        foreach (OrderData tempod in temp)
                        {
                            if (tempod.Group == od.Group)
                            {
                                lock (Common.orderDatas)
                                {
                                    Common.orderDatas.Remove(tempod);
                                }
                                UnSubSymbol(tempod);
                                PricePLList.oldparam = String.Empty;
                                UnSubCustomGreeks(tempod.Symbol, tempod.Side);
                                string data = tempod.GetStrikePrice().ToString() + "," + tempod.CallPut + "," + tempod.Side.ToString();
                                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.MESSAGE_EVENT_SERVER, data, "OptionTrader_DeleteOrder");
                                if (tempod.Position != 0)
                                {
                                    lock (Order.Common.positionDatas)
                                    {
                                        foreach (Order.PositionData pd in Order.Common.positionDatas.ToList())
                                        {
                                            if (AccountSelector.accountGroupMap.ContainsKey(Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account))
                                            {
                                                if (pd.Symbol == tempod.Symbol && AccountSelector.accountGroupDetail[Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account].Contains(pd.BrokerID + "-" + pd.Account))
                                                {
                                                    pd.IsAnalysis = false;
                                                }
                                            }
                                            else
                                            {
                                                if (pd.Symbol == tempod.Symbol && pd.BrokerID == Common.m_trade_account.BrokerID && pd.Account == Common.m_trade_account.Account)
                                                {
                                                    pd.IsAnalysis = false;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        Common.orderDatas.CollectionChanged += orderDatas_CollectionChanged;
                        // Called directly with null sender and args to run the list-changed work
                        // once for the whole group removal.
                        orderDatas_CollectionChanged(null, null);
                    }
                }

                //reset AnalysisData.PositionPL
                if (StrategyAnalysis.analysisData == null)
                {
                    StrategyAnalysis.analysisData = new AnalysisData();
                }
                // Position P&L is rebuilt from zero, creating the shared analysis objects first if
                // none exist yet.
                StrategyAnalysis.analysisData.PositionPL = 0;
                if (StrategyAnalysis.self == null)
                {
                    StrategyAnalysis.self = new StrategyAnalysis();
                }
                StrategyAnalysis.self.ClearData();
                // Adds DayPL of each shown, analysed position whose symbol matches a held leg.
                // Only the trading account's own broker and account count here, not group members,
                // and each matching leg adds it again.
                foreach (OrderData leg in Common.orderDatas)
                {
                    lock (Order.Common.positionDatas)
                    {
                        foreach (Order.PositionData pd in Order.Common.positionDatas.ToList())
                        {
                            if (pd.IsShow && pd.IsAnalysis && pd.Symbol == leg.Symbol && pd.BrokerID == Common.m_trade_account.BrokerID && pd.Account == Common.m_trade_account.Account)
                            {
                                if (leg.Position != 0)
                                {
                                    StrategyAnalysis.analysisData.PositionPL += pd.DayPL;
                                }
                            }
                        }
                    }

                }


                // Every remaining leg drops its Greeks list, and each drop is logged at debug
                // level.
                foreach (OrderData leg in Common.orderDatas)
                {
                    leg.GreeksList = null;
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, new string[] { "[Button_Click] 清除 GreeksList " + leg.Symbol });
                }
                // ReSendOrder runs after the rows, P&L and Greeks lists have been reset.
                ReSendOrder();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Opens the order box for the rows marked IsAnalysis. It returns silently when there are
        /// no rows or none are marked.
        /// </summary>
        private void btn_NewOrder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Common.orderDatas.Count == 0)
                {
                    return;
                }

                int count = 0;
                foreach (OrderData od in Common.orderDatas)
                {
                    if (od.IsAnalysis)
                    {
                        count++;
                    }
                }
                if (count == 0)
                {
                    return;
                }

                // Quantities of marked rows are summed; a total of 0 or less shows a message
                // instead of the order box.
                int total_qty = 0;
                foreach (OrderData od in Common.orderDatas)
                {
                    if (od.IsAnalysis)
                    {
                        total_qty += od.Qty;
                    }
                }
                if (total_qty > 0)
                {
                    OptionOrderBoxWindow optionorderbox_window = new OptionOrderBoxWindow();
                    optionorderbox_window.Icon = Application.Current.MainWindow.Icon;
                    OptionOrderBox oob = new OptionOrderBox(0);
                    oob.parent_window = optionorderbox_window;
                    optionorderbox_window.Content = oob;

                    optionorderbox_window.Owner = Application.Current.MainWindow;

                    List<OrderData> list = new List<OrderData>();
                    // Each marked row is copied into a new OrderData flagged IsOrderBox, so the
                    // order box works on its own row objects. The numeric strike is passed as 0,
                    // with the display strike kept in StrikePrice_SetPRIADJ.
                    foreach (OrderData od in Common.orderDatas.Cast<OrderData>().ToList())
                    {
                        if (od.IsAnalysis)
                        {
                            string StrikePrice_SetPRIADJ = od.StrikePrice_SetPRIADJ;
                            OrderData orderdata = new OrderData(od.Symbol, od.Name, od.SecurityName, od.Side, od.Price, od.AvgPrice, 0,
                                                                StrikePrice_SetPRIADJ, od.CallPut, od.EndDate, od.IV, od.BIV, od.SIV, od.Delta, od.Gamma, od.Theta, od.Vega,
                                                                od.Bid, od.Ask, od.TradingPrice, od.BidVolume, od.AskVolume, od.Position, od.ReferencePrice, od.IsDetail, od.StrategyNo, od.HV20, od.PIV,0);
                            // Order settings are carried over field by field after construction,
                            // including order type, time in force, quantity limits, margin and
                            // price limits.
                            orderdata.Mid = od.Mid;
                            orderdata.IsOrderBox = true;

                            orderdata.dataobj = orderdata;

                            orderdata.OrderType = od.OrderType;
                            orderdata.OrderType2 = od.OrderType2;
                            orderdata.OrderTypeIndex = od.OrderTypeIndex;
                            orderdata.PositionEffect = od.PositionEffect;
                            orderdata.PositionIndex = od.PositionIndex;
                            orderdata.TimeInForce = od.TimeInForce;
                            orderdata.Qty = od.Qty;
                            orderdata.OrderQty = od.OrderQty;
                            orderdata.QtyIncrement = od.QtyIncrement;
                            orderdata.QtyMax = od.QtyMax;
                            orderdata.Margin = od.Margin;
                            orderdata.QtyMin = od.QtyMin;
                            orderdata.LimitPrice = od.LimitPrice;
                            orderdata.StopPrice = od.StopPrice;
                            orderdata.UpperLimitPrice = od.UpperLimitPrice;
                            orderdata.LowerLimitPrice = od.LowerLimitPrice;
                            list.Add(orderdata);

                            // The symbol's POSITION_EFFECT preference overrides the copied
                            // PositionIndex: "0" gives 1, "1" gives 0, "2" to "6" map to the same
                            // number, and any other value keeps the copy. The row is already in
                            // the list, and the change still applies to it because the list holds
                            // the same object.
                            switch (TCoreAPI.Util.GetTradePreferenceSetting(orderdata.Symbol).POSITION_EFFECT)
                            {
                                case "0"://open
                                    orderdata.PositionIndex = 1;
                                    break;
                                case "1"://close:
                                    orderdata.PositionIndex = 0;
                                    break;
                                case "2"://closetoday:
                                    orderdata.PositionIndex = 2;
                                    break;
                                case "3"://closehistory:
                                    orderdata.PositionIndex = 3;
                                    break;
                                case "4":
                                    orderdata.PositionIndex = 4;
                                    break;
                                case "5":
                                    orderdata.PositionIndex = 5;
                                    break;
                                case "6":
                                    orderdata.PositionIndex = 6;
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    // The copied rows are sent before the dialog opens, and the summary values are
                    // copied into the order box's shared sodata.
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.MESSAGE_EVENT_SERVER, list, "OptionTrader_AddOrderData");
                    OptionOrderBox.sodata.Equity = sodata.Equity;
                    OptionOrderBox.sodata.Point = sodata.Point;
                    OptionOrderBox.sodata.PointTitle = sodata.PointTitle;
                    OptionOrderBox.sodata.MarketValue = sodata.MarketValue;
                    OptionOrderBox.sodata.MarketValueTitle = sodata.MarketValueTitle;

                    // ShowDialog is modal, so this handler waits here until the order box closes.
                    optionorderbox_window.ShowDialog();
                }
                else
                {
                    // The dialog hides both its OK and No buttons and shows only the localized
                    // "Please select order qty." text.
                    TCoreAPI.DialogWindow dialog = new TCoreAPI.DialogWindow(true)
                    {
                        Owner = Application.Current.MainWindow,
                        btn_ok = { Visibility = Visibility.Collapsed },
                        btn_no = { Visibility = Visibility.Collapsed },
                        txtBlock1 = { Text = I4Framework.Func.GetResource("OptionTrader.k1408", "Please select order qty.").ToString() }
                    };
                    dialog.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }


        /// <summary>
        /// Clears the whole analysis list and resets scenario, position flags, P&amp;L and expanded
        /// groups, then refreshes totals once.
        /// </summary>
        private void btn_DeleteAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsDeteleOrder is set before the empty check, so it is set even when there is
                // nothing to delete.
                Common.IsDeteleOrder = true;
                if (Common.orderDatas.Count == 0)
                {
                    return;
                }

                // Detached during the bulk clear so the list-changed work does not run for the
                // removal, then reattached after the resets.
                Common.orderDatas.CollectionChanged -= orderDatas_CollectionChanged;

                // Scenario selection is disabled before any row is removed.
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.MESSAGE_EVENT_SERVER, "", "OptionTrader_DisableSelectScenario");
                // Each row is unsubscribed and announced as deleted one by one before the list is
                // cleared in a single call.
                foreach (OrderData od in Common.orderDatas.Cast<OrderData>().ToList())
                {
                    od.IsAnalysis = false;
                    UnSubSymbol(od);
                    PricePLList.oldparam = String.Empty;
                    UnSubCustomGreeks(od.Symbol, od.Side);
                    string data = od.GetStrikePrice().ToString() + "," + od.CallPut + "," + od.Side.ToString();
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.MESSAGE_EVENT_SERVER, data, "OptionTrader_DeleteOrder");
                }
                lock (Common.orderDatas)
                {
                    Common.orderDatas.Clear();
                }
                PricePLList.oldparam = String.Empty;
                // The scenario choice is emptied both in Common and in this control's property
                // before ChangeScenarioType runs.
                Common.scenarioSelect = "";
                scenarioSelect = Common.scenarioSelect;
                ChangeScenarioType();
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.MESSAGE_EVENT_SERVER, "", "OptionTrader_DeleteAllOrder");
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.MESSAGE_EVENT_SERVER, "", "OptionTrader_DisableBuySell");
                // The position resets have their own try, so an error there is logged and the
                // handler is still reattached below.
                try
                {
                    // IsAnalysis is cleared on every position in list_all_position, not only on
                    // those of the current account.
                    foreach (Order.PositionData pd in Order.Common.list_all_position.ToList())
                    {
                        pd.IsAnalysis = false;
                    }

                    // EnableAnalysis is then recomputed from the scenario type left by
                    // ChangeScenarioType.
                    ChangePositionEnableAnalysis();
                    sodata.IsAnalysisAll = false;


                    //reset AnalysisData.PositionPL
                    if (StrategyAnalysis.analysisData == null)
                    {
                        StrategyAnalysis.analysisData = new AnalysisData();
                    }
                    StrategyAnalysis.analysisData.PositionPL = 0;
                    if (StrategyAnalysis.self == null)
                    {
                        StrategyAnalysis.self = new StrategyAnalysis();
                    }
                    StrategyAnalysis.self.ClearData();

                    list_expand_group.Clear();
                    SetFilter();
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
                Common.orderDatas.CollectionChanged += orderDatas_CollectionChanged;
                // Point, margin and Greek totals are recomputed once the list is empty and the
                // handler is back.
                UpdatePointAndMargin();
                UpdateGreeksTotal();

                // GC.Collect runs on a separate thread so the click handler does not wait for it;
                // errors there are only logged.
                new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        GC.Collect();
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                })).Start();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Choosing a strategy from a row's dropdown replaces that row's group with the chosen
        /// strategy. The item's Tag names the strategy and the parent ComboBox's Tag holds the row.
        /// </summary>
        private void ComboBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ComboBoxItem cmi = sender as ComboBoxItem;
                if (cmi != null && cmi.Tag != null)
                {
                    string tag = cmi.Tag.ToString();
                    decimal strikeprice = 0;
                    
                    // Without a parent ComboBox carrying an OrderData, no rows are removed and the
                    // strategy is set with strike 0.
                    ComboBox cb = cmi.Parent as ComboBox;
                    if (cb != null && cb.Tag != null)
                    {
                        OrderData od = cb.Tag as OrderData;
                        if (od != null)
                        {
                            // Group rows are removed one at a time with the handler still
                            // attached, and they are not unsubscribed or announced here.
                            list_expand_group.Remove(od.Group);
                            List<OrderData> temp = Common.orderDatas.Cast<OrderData>().ToList();
                            foreach (OrderData tempod in temp)
                            {
                            // The strike is taken from the group's rows only, so the last
                            // positive strike in the group wins.
                            if(tempod.Group == od.Group && tempod.GetStrikePrice()>0)
                                {
                                    strikeprice = tempod.GetStrikePrice();
                                }
                                lock (Common.orderDatas)
                                {
                                    if (tempod.Group == od.Group)
                                        Common.orderDatas.Remove(tempod);
                                }
                            }
                        }
                    }
                    // SetStrategy gets the item's tag and the strike found in the replaced group,
                    // or 0 if none was positive.
                    StrategyItem.SetStrategy(tag, strikeprice);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }


        #endregion

        #region PropertyChanged
        #endregion
    }
}
