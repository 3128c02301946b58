/*
 * Order-entry support for the OrderBox control: two price checks, a path that resumes a held
 * order, and input handlers. CheckOrderPriceShift and CheckBreakRefPrice each return true when an
 * order price goes past a limit. The first compares against the latest market price, using
 * percentages read from RiskSetting.ini on every call. The second uses a band around a reference
 * price, built from per-exchange percent and tick-multiple settings. CheckTradeCostTimeout asks
 * the user whether to go on and, on yes, calls ContinueSendOrder, which takes the order and timer
 * stored under one id in MutilControl's dictionaries, sends the order, then adds any stop-loss and
 * take-profit orders. The other handlers copy clicked prices and volumes into entry boxes, shape
 * the order-type list and drive symbol lookup.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NewOrderBox
{
    public partial class OrderBox : UserControl
    {
        #region [I4_mod][v1.0.5] 今小買單高於現價5%及今小賣單低於現價5%提醒客戶避免變成漲跌停板掛單 >> 每次從 RiskSetting.ini 讀取設定, 可避免還要重開桌面
        /// <summary>
        /// 【I4】判斷是否有
        /// 【允許】新增賣單掛較當日平均成交價高 >>%的掛單及新增買單掛較當日平均成交價低 >>%的掛單
        /// </summary>
        /// <param name="broker_acc"></param>
        /// <param name="symbol"></param>
        /// <param name="side"></param>
        /// <param name="price"></param>
        /// <param name="tradingPrice"></param>
        /// <param name="bid"></param>
        /// <param name="ask"></param>
        /// <param name="mid"></param>
        /// <param name="breakPrice"></param>
        /// <returns></returns>
        private bool CheckOrderPriceShift(string broker_acc, string symbol, int side, decimal price, decimal tradingPrice, decimal bid, decimal ask, decimal mid, decimal breakPrice)
        {
            // Returns true when the new order price lies beyond the configured shift from a
            // current market price. It returns false otherwise, including when RiskSetting.ini is
            // absent, when it yields no sections, or when any step throws. The settings are read
            // on every call, so edits to the file take effect on the next order.
            TCoreAPI.Logger.Debug(this, $"[CheckOrderPriceShift] broker_acc={broker_acc} symbol={symbol} side={side} price={price} tradingPrice={tradingPrice} bid={bid} ask={ask}");

            bool ret = false;
            try
            {
                string riskSettingPath;
                // The file name is appended straight to AppGlobalRootPath with no separator, so
                // that path has to end with its own separator for the file to be found.
                riskSettingPath = $@"{I4Framework.Prop.AppGlobalRootPath}RiskSetting.ini";

                if (System.IO.File.Exists(riskSettingPath))
                {
                    string[] nodes = TCoreAPI.Util.ReadSections(riskSettingPath);
                    if (nodes != null)
                    {
                        // The product names the entry read inside the chosen section: a TC.F
                        // prefix reads FUTURE, TC.O reads OPTION and TC.S reads STOCK. A symbol
                        // with none of the three prefixes leaves the key empty.
                        string product = "";
                        if (symbol.StartsWith("TC.F"))
                        {
                            product = "FUTURE";
                        }
                        else if (symbol.StartsWith("TC.O"))
                        {
                            product = "OPTION";
                        }
                        else if (symbol.StartsWith("TC.S"))
                        {
                            product = "STOCK";
                        }

                        // The broker account is replaced by its group name from
                        // MutilControl.dict_brokerGroup when it is mapped. Whichever name results
                        // then falls back to the shared ALL section when RiskSetting.ini has no
                        // section of that name.
                        string acc = broker_acc;
                        if (MutilControl.dict_brokerGroup.ContainsKey(broker_acc))
                        {
                            acc = MutilControl.dict_brokerGroup[broker_acc];
                            TCoreAPI.Logger.Debug(this, $"[CheckOrderPriceShift] 1 change acc={acc}");
                        }

                        if (!nodes.Contains(acc))
                        {
                            acc = "ALL";
                            TCoreAPI.Logger.Debug(this, $"[CheckOrderPriceShift] 2 change acc={acc}");
                        }

                        // The entry must hold a JSON object whose values convert to strings. A
                        // missing entry comes back as the empty default, which JObject.Parse
                        // rejects; the catch then logs the exception and the method returns false.
                        string info = TCoreAPI.Util.ReadString(acc, product, "", riskSettingPath);
                        JObject jObjResult = JObject.Parse(info);
                        Dictionary<string, string> result = jObjResult.ToObject<Dictionary<string, string>>();

                        // OrderPriceShift_Ratio_Buy : 
                        // 1. 今小買單高於現價 >>% 的掛單
                        // 2. 買單掛價大於今日最新成交價 
                        decimal ratio1 = 50;
                        decimal ratioValue1;
                        // Ratios are whole percentages, not fractions. A missing or unparsable
                        // value keeps the default of 50, and the sell ratio below follows the same
                        // rule.
                        if (result.ContainsKey("OrderPriceShift_Ratio_Buy") == true && decimal.TryParse(result["OrderPriceShift_Ratio_Buy"], out ratioValue1))
                        {
                            ratio1 = ratioValue1;
                        }

                        // OrderPriceShift_Ratio_Sell : 
                        // 1. 今小賣單低於現價 >>% 的掛單
                        // 2. 賣單掛價小於今日最新成交價
                        decimal ratio2 = 50;
                        decimal ratioValue2;
                        if (result.ContainsKey("OrderPriceShift_Ratio_Sell") == true && decimal.TryParse(result["OrderPriceShift_Ratio_Sell"], out ratioValue2))
                        {
                            ratio2 = ratioValue2;
                        }

                        TCoreAPI.Logger.Debug(this, $"[CheckOrderPriceShift] OrderPriceShift_Ratio_Buy={ratio1} OrderPriceShift_Ratio_Sell={ratio2}");

                        // The reference price p is the first positive value in the order listed
                        // below. For example, tradingPrice 0, mid 0 and bid 99.5 give p = 99.5.
                        decimal p = 0;
                        //1. 今日最新成交價 trading_price
                        //2. 今日最新市場價 mid_price
                        //3. bid
                        //4. ask
                        //5. 產品停板價 breakPrice
                        p = tradingPrice;
                        if (p <= 0)
                        {
                            p = mid;
                        }
                        if (p <= 0)
                        {
                            p = bid;
                        }
                        if (p <= 0)
                        {
                            p = ask;
                        }
                        if (p <= 0)
                        {
                            p = breakPrice;
                        }

                        TCoreAPI.Logger.Debug(this, $"[CheckOrderPriceShift] p={p} tradingPrice={tradingPrice} mid={mid} bid={bid} ask={ask} breakPrice={breakPrice}");
                        // Each side's check stays on unless its Enable1 value is present and is
                        // not exactly the string "1"; "0", an empty string or "true" all turn that
                        // side off.
                        string enable1_buy = "1";
                        string enable1_sell = "1";
                        if (result.ContainsKey("OrderPriceShift_Enable1_Buy"))
                        {
                            enable1_buy = result["OrderPriceShift_Enable1_Buy"];
                        }
                        if (result.ContainsKey("OrderPriceShift_Enable1_Sell"))
                        {
                            enable1_sell = result["OrderPriceShift_Enable1_Sell"];
                        }
                        TCoreAPI.Logger.Debug(this, $"[CheckOrderPriceShift] OrderPriceShift_Enable1_Buy={enable1_buy} OrderPriceShift_Enable1_Sell={enable1_sell}");

                        // With both sides off, no price is examined and the method returns false.
                        if (enable1_buy == "1" || enable1_sell == "1")
                        {
                            // With a positive reference, a buy is flagged at or above
                            // p*(1+ratio1/100) and a sell at or below p*(1-ratio2/100). For
                            // example, p=100 and ratio1=5 give p1=105, so a buy at 105 returns
                            // true and one at 104.9 does not. A ratio of zero or below skips that
                            // side.
                            if (p > 0)
                            {
                                if (side == I4Framework.Define.SIDE.Buy && enable1_buy == "1" && ratio1 > 0) // 買單
                                {
                                    decimal p1 = p + ((p * ratio1) / 100);
                                    if (price >= p1)
                                    {
                                        TCoreAPI.Logger.Debug(this, $"[CheckOrderPriceShift] 1-1... p1={p1} price={price}");
                                        ret = true;
                                    }
                                }
                                else if (side == I4Framework.Define.SIDE.Sell && enable1_sell == "1" && ratio2 > 0) // 賣單
                                {
                                    // For example, p=100 and ratio2=5 give p2=95. With ratio2 of
                                    // 100 or more, p2 drops to zero or below, so only a
                                    // non-positive price can be flagged.
                                    decimal p2 = p - ((p * ratio2) / 100);
                                    if (price <= p2)
                                    {
                                        TCoreAPI.Logger.Debug(this, $"[CheckOrderPriceShift] 1-2... p2={p2} price={price}");
                                        ret = true;
                                    }
                                }
                            }
                            else
                            {
                                // When none of the five prices is positive, any order on an
                                // enabled side is flagged, regardless of its price or the ratios.
                                if (side == I4Framework.Define.SIDE.Buy && enable1_buy == "1")
                                {
                                    TCoreAPI.Logger.Debug(this, $"[CheckOrderPriceShift] 1-1... p <= 0");
                                    ret = true;
                                }
                                else if (side == I4Framework.Define.SIDE.Sell && enable1_sell == "1")
                                {
                                    TCoreAPI.Logger.Debug(this, $"[CheckOrderPriceShift] 1-2... p <= 0");
                                    ret = true;
                                }
                            }

                        }
                        else
                        {
                            TCoreAPI.Logger.Debug(this, $"[CheckOrderPriceShift] OrderPriceShift_Enable1_Buy=0 & OrderPriceShift_Enable1_Sell=0");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
            return ret;
        }
        #endregion

        #region [I4_mod][v1.0.3] 限制「新增市價單及觸價市價單」的「委託價格」不得高於或低於「漲停／跌停價格」
        /// <summary>
        /// 【I4】判斷價格是否低於「跌停價」或高於「漲停價」
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="price"></param>
        /// <param name="referencePrice"></param>
        /// <param name="side"></param>
        /// <returns></returns>
        private bool CheckBreakRefPrice(string symbol, decimal price, decimal referencePrice, int side)
        {
            // Returns true when a buy price reaches the upper band or a sell price reaches the
            // lower band around referencePrice. Any of these give false: a zero or negative input,
            // a tick size that is unparsable or zero, an exchange missing from either static
            // dictionary, or a thrown exception.
            TCoreAPI.Logger.Debug(this, $"[CheckBreakRefPrice] symbol={symbol} price={price} referencePrice={referencePrice}");

            bool ret = false;
            try
            {
                if (price > 0 && referencePrice > 0)
                {
                    // The info string for key "2" is parsed as the tick size, as the log label
                    // shows. If TryParse fails, tick_size stays 0 and the whole check is skipped.
                    string info = TCoreAPI.Util.GetSingleInstrumentInfo("2", symbol);
                    decimal tick_size = 0;
                    decimal.TryParse(info, out tick_size);
                    TCoreAPI.Logger.Debug(this, $"[CheckBreakRefPrice] TickSize={info} tick_size={tick_size}");

                    if (tick_size > 0)
                    {
                        // The exchange code is the third dot-separated part of the symbol. A
                        // symbol with fewer than three parts throws here, and the catch leaves the
                        // result false.
                        string exchange = symbol.Split('.')[2];

                        int BreakRefMultiple = 0;
                        decimal BreakRefPercent = 0;
                        // The locals share the names of the static per-exchange dictionaries, so
                        // those are reached through the OrderBox qualifier. Both dictionaries must
                        // hold the exchange for the check to run.
                        if (OrderBox.BreakRefMultiple.TryGetValue(exchange, out BreakRefMultiple))
                        {
                            if (OrderBox.BreakRefPercent.TryGetValue(exchange, out BreakRefPercent))
                            {
                                TCoreAPI.Logger.Debug(this, $"[CheckBreakRefPrice] exchange={exchange} multiple={BreakRefMultiple} percent={BreakRefPercent}");

                                // BreakRefPercent is a fraction (0.1 means 10%), since the band
                                // below multiplies the reference by 1 plus or minus it.
                                if (BreakRefPercent >= 1)
                                {
                                    //比例設定為100%，此功能失效
                                    return ret;
                                }

                                // There are two candidates per side, one a percentage of the
                                // reference and one a fixed number of ticks, and the wider of each
                                // pair wins. For example, ref 100, percent 0.1, tick 0.5 and
                                // multiple 10 give up1=110 and up2=105, so up=110, and down1=90
                                // and down2=95, so down=90. A buy at 110 or a sell at 90 then
                                // returns true.
                                decimal referencePrice_up1 = referencePrice * (1 + BreakRefPercent);
                                decimal referencePrice_down1 = referencePrice * (1 - BreakRefPercent);
                                TCoreAPI.Logger.Debug(this, $"[CheckBreakRefPrice] up1={referencePrice_up1} down1={referencePrice_down1}");

                                decimal referencePrice_up2 = referencePrice + (tick_size * BreakRefMultiple);
                                decimal referencePrice_down2 = referencePrice - (tick_size * BreakRefMultiple);
                                TCoreAPI.Logger.Debug(this, $"[CheckBreakRefPrice] up2={referencePrice_up2} down2={referencePrice_down2}");

                                decimal referencePrice_up = Math.Max(referencePrice_up1, referencePrice_up2);
                                decimal referencePrice_down = Math.Min(referencePrice_down1, referencePrice_down2);
                                TCoreAPI.Logger.Debug(this, $"[CheckBreakRefPrice] up={referencePrice_up} down={referencePrice_down}");
                                // The tick candidate can push the floor below zero; for example,
                                // ref 10, tick 1 and multiple 20 give down2=-10. The floor is
                                // clamped to 0, and because price must already be positive, no
                                // sell is flagged in that case.
                                if (referencePrice_down < 0)
                                {
                                    referencePrice_down = 0;
                                }

                                // Only Buy and Sell are examined; any other side value returns
                                // false.
                                if (side == I4Framework.Define.SIDE.Buy) // 漲停
                                {
                                    if (price >= referencePrice_up) // 漲停或超過漲停
                                    {
                                        ret = true;
                                    }
                                }
                                else if (side == I4Framework.Define.SIDE.Sell) // 跌停
                                {
                                    if (price <= referencePrice_down) // 跌停或超過跌停
                                    {
                                        ret = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
            return ret;
        }
        #endregion

        #region [I4_mod][v1.0.2] 接心跳回應的時間後20秒內沒收到 -- 檢查交易成本逾時，是否繼續下單？
        /// <summary>
        /// The object parameter fits the System.Threading.Timer callback shape. The string form of
        /// state is the id that keys the held order in MutilControl.dict_futopt and its timer in
        /// dict_timer.
        /// </summary>
        private void CheckTradeCostTimeout(object state)
        {
            try
            {
                // LoadingVisibility is set before switching to the dispatcher; the control's
                // IsEnabled is only changed inside the dispatched block.
                orderData.LoadingVisibility = Visibility.Collapsed;
                string id = state.ToString();

                // UI work is marshalled to the dispatcher. Wait blocks the calling thread until
                // the user has answered the modal dialog and the rest of the block has run.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(delegate
                {
                    this.IsEnabled = true;

                    TCoreAPI.DialogWindow dialog = new TCoreAPI.DialogWindow(false);
                    dialog.txtBlock1.Text = I4Framework.Func.GetResource("ClosePositionWindow.CheckTradeCostTimeout", "检查交易成本逾时，是否继续下单？").ToString();
                    // The owner is the hosting OrderBoxWindow. If the control sits in any other
                    // parent, the cast gives null and the dialog has no owner.
                    OrderBoxWindow w = this.Parent as OrderBoxWindow;
                    dialog.Owner = w as Window;
                    dialog.ShowDialog();
                    // Only an explicit yes sends the held order; any other result sends nothing.
                    if (dialog.DialogResult == true)
                    {
                        ContinueSendOrder(id);
                    }

                    // With AutoHide off, the order window stays open after either answer.
                    // Otherwise subscriptions are dropped and the window is closed, and the main
                    // window is brought forward if it is visible.
                    if (AutoHide == false) { return; }

                    if (w != null)
                    {
                        UnSubAll();
                        w.WindowClose();
                        if (Application.Current.MainWindow.Visibility == Visibility.Visible)
                        {
                            System.Threading.Thread.Sleep(10);
                            Application.Current.MainWindow.Activate();
                        }
                    }
                })).Wait();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Sends the order held under id. If the stop-loss or take-profit options are set, it then
        /// sends one follow-up order for each, built by editing and resending the same futopt
        /// object.
        /// </summary>
        private void ContinueSendOrder(string id)
        {
            // The timer for this id is disposed and removed first, so it is not left to fire its
            // timeout for an order that is already being sent.
            System.Threading.Timer timer;
            if (MutilControl.dict_timer.TryGetValue(id, out timer) == true)
            {
                if (timer != null)
                {
                    timer.Dispose();
                }

                MutilControl.dict_timer.Remove(id);
            }

            // The loading indicator is hidden and the control re-enabled before sending, whatever
            // the outcome of the send.
            orderData.LoadingVisibility = Visibility.Collapsed;
            this.IsEnabled = true;

            TCTradeWrapperAPILib.NOPFutOpt futopt;
            // The entry is removed before sending, so a second call with the same id finds nothing
            // and sends nothing. An id with no entry only re-enables the control.
            if (MutilControl.dict_futopt.TryGetValue(id, out futopt) == true)
            {
                MutilControl.dict_futopt.Remove(id);
                int ret = MutilControl.TradeAPI.NewOrder2(9, futopt);
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this,
                    "[New Order] ret=" + ret +
                    " ●[Symbol]" + futopt.Symbol.ToString() +
                    " ●[BrokerID]" + futopt.BrokerID.ToString() +
                    " ●[Account]" + futopt.Account.ToString() +
                    " ●[OrderQty]" + futopt.OrderQty.ToString() +
                    " ●[UserKey1]" + futopt.UserKey1.ToString() +
                    " ●[UserKey2]" + futopt.UserKey2.ToString() +
                    " ●[UserKey3]" + futopt.UserKey3.ToString() +
                    " ●[Side]" + futopt.Side.ToString() +
                    " ●[OrderType]" + futopt.OrderType.ToString() +
                    " ●[PositionEffect]" + futopt.PositionEffect.ToString() +
                    " ●[TimeInForce]" + futopt.TimeInForce.ToString() +
                    " ●[Price]" + futopt.Price.ToString() +
                    " ●[StopPrice]" + futopt.StopPrice.ToString() +
                    " ●[TouchPrice]" + futopt.TouchPrice.ToString() +
                    " ●[TouchField]" + futopt.TouchField.ToString() +
                    " ●[TouchCondition]" + futopt.TouchCondition.ToString() +
                    " ●[GroupType]" + futopt.GroupType.ToString() +
                    " ●[GroupID]" + futopt.GroupID.ToString() +
                    " ●[ExtCommands]" + futopt.ExtCommands.ToString() +
                    " ●[Synthetic]" + futopt.Synthetic.ToString() +
                    " ●[SlicedType]" + futopt.SlicedType.ToString() +
                    " ●[DiscloseQty]" + futopt.DiscloseQty.ToString() +
                    " ●[DayTrade]" + futopt.DayTrade.ToString() +
                    " ●[Consecutive]" + futopt.Consecutive.ToString() +
                    " ●[NumberOfRetries]" + futopt.NumberOfRetries.ToString() +
                    " ●[RetryInterval]" + futopt.RetryInterval.ToString());

                // 盤中零股不能掛"當沖交易" with Error Code --> 19065 Day Trade not support in Odd-Lot trading
                futopt.DayTrade = 0;

                string msg = "";
                // A negative return is an error code. Its message is shown in a dialog,
                // auto_close_order_window is cleared, and no stop-loss or take-profit order
                // follows.
                if (ret < 0)
                {
                    msg = TCoreAPI.Util.GetNewOrderErrorMsg(ret);
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this, $"[New Order] error message = {msg}");

                    TCoreAPI.DialogWindow d = new TCoreAPI.DialogWindow(false) { txtBlock1 = { Text = msg }, Owner = this.Parent as Window, checkBox = { Visibility = Visibility.Collapsed }, btn_no = { Visibility = Visibility.Collapsed } };
                    d.ShowDialog();

                    auto_close_order_window = false;
                    return;
                }

                // The entry order's side is saved here because the blocks below overwrite
                // futopt.Side with the opposite side. The take-profit block must still read the
                // entry side, not the side the stop-loss block left behind.
                int side = futopt.Side;
                #region [OrderType]
                //    1: Limit order 
                //    2: Market order 
                //    3: StopLimit order 
                //    4: Stop order 
                //    5: MIT order 
                //    6: BOC order 
                //    7: LOC Order
                //    8: LIT Order
                //    9: MOL Order
                //    10: FOK Market order
                //    11: IOC Market order
                //    12: Switch Vol Order
                //    13: FOK Limit order
                //    14: IOC Limit order
                //    15: BLIT order
                //    16: SLIT order
                //    100: Manual order 
                #endregion
                #region [TimeInForce]
                //    1: Rest of the day 
                //    2: Immediate or cancel 
                //    3: Fill or kill 
                //    4: Good till date 
                #endregion
                #region 1. 進場掛停損單設定--> STOP/LIT
                int stopLossPoint = 0;
                // Value is nullable; a null or non-positive value leaves the point count at 0,
                // which skips that order. The take-profit value below works the same way.
                if (checkBox_stopLoss.IsChecked == true && intUpDown_stopLoss.Value > 0)
                {
                    stopLossPoint = intUpDown_stopLoss.Value.Value;
                }
                #endregion
                #region 2. 進場掛停利單設定--> LIT
                int stopProfitPoint = 0;
                if (checkBox_stopProfit.IsChecked == true && intUpDown_stopProfit.Value > 0)
                {
                    stopProfitPoint = intUpDown_stopProfit.Value.Value;
                }
                #endregion
                // The stop-loss is a synthetic stop order on the opposite side with PositionEffect
                // 4. For example, a buy with 5 points gives Side 2 and StopPrice "FILLED-5T", and
                // a sell gives Side 1 and "FILLED+5T". DayTrade is already 0 from above, and
                // fields not set here keep the entry order's values.
                if (stopLossPoint != 0)
                {
                    futopt.Synthetic = 1;
                    futopt.OrderType = 3; //STOP
                    futopt.TimeInForce = 2;
                    // TimeInForce starts at 2 and is replaced by the first of ROD, IOC and FOK
                    // (codes 1, 2, 3, checked in that order) that the synthetic STOP filter
                    // contains. The LIT block below uses the same preference with a default of 1.
                    if (dict_orderTypeMatrix_synthetic.ContainsKey("STOP"))
                    {
                        var filter = dict_orderTypeMatrix_synthetic["STOP"];

                        if (filter.Contains("ROD"))
                        {
                            futopt.TimeInForce = 1;
                        }
                        else if (filter.Contains("IOC"))
                        {
                            futopt.TimeInForce = 2;
                        }
                        else if (filter.Contains("FOK"))
                        {
                            futopt.TimeInForce = 3;
                        }
                    }

                    string stopPrice = "";
                    if (side == I4Framework.Define.SIDE.Buy)
                    {
                        futopt.Side = 2; //-->反向--> SHORT
                        stopPrice = "FILLED-" + stopLossPoint + "T";
                    }
                    else
                    {
                        futopt.Side = 1; //-->反向--> BUY
                        stopPrice = "FILLED+" + stopLossPoint + "T";
                    }

                    futopt.Price = "";
                    futopt.StopPrice = stopPrice;
                    futopt.TouchPrice = "";
                    futopt.PositionEffect = 4;
                    // The return code of this send and of the take-profit send is only logged,
                    // never checked.
                    ret = MutilControl.TradeAPI.NewOrder2(9, futopt);
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this,
                        "[New Order - StopLoss] ret=" + ret +
                        " ●[Symbol]" + futopt.Symbol.ToString() +
                        " ●[BrokerID]" + futopt.BrokerID.ToString() +
                        " ●[Account]" + futopt.Account.ToString() +
                        " ●[OrderQty]" + futopt.OrderQty.ToString() +
                        " ●[UserKey1]" + futopt.UserKey1.ToString() +
                        " ●[UserKey2]" + futopt.UserKey2.ToString() +
                        " ●[UserKey3]" + futopt.UserKey3.ToString() +
                        " ●[Side]" + futopt.Side.ToString() +
                        " ●[OrderType]" + futopt.OrderType.ToString() +
                        " ●[PositionEffect]" + futopt.PositionEffect.ToString() +
                        " ●[TimeInForce]" + futopt.TimeInForce.ToString() +
                        " ●[Price]" + futopt.Price.ToString() +
                        " ●[StopPrice]" + futopt.StopPrice.ToString() +
                        " ●[TouchPrice]" + futopt.TouchPrice.ToString() +
                        " ●[TouchField]" + futopt.TouchField.ToString() +
                        " ●[TouchCondition]" + futopt.TouchCondition.ToString() +
                        " ●[GroupType]" + futopt.GroupType.ToString() +
                        " ●[GroupID]" + futopt.GroupID.ToString() +
                        " ●[ExtCommands]" + futopt.ExtCommands.ToString() +
                        " ●[Synthetic]" + futopt.Synthetic.ToString() +
                        " ●[Consecutive]" + futopt.Consecutive.ToString() +
                        " ●[NumberOfRetries]" + futopt.NumberOfRetries.ToString() +
                        " ●[RetryInterval]" + futopt.RetryInterval.ToString());
                }
                // The take-profit is a synthetic LIT order whose Price and TouchPrice are both set
                // to the fill text, with the sign opposite to the stop-loss; for example, a buy
                // with 8 points gives "FILLED+8T". Because futopt is shared, StopPrice is blanked
                // here to clear the stop-loss value.
                if (stopProfitPoint != 0)
                {
                    futopt.Synthetic = 1;
                    futopt.OrderType = 8; //LIT
                    futopt.TimeInForce = 1;
                    if (dict_orderTypeMatrix_synthetic.ContainsKey("LIT"))
                    {
                        var filter = dict_orderTypeMatrix_synthetic["LIT"];

                        if (filter.Contains("ROD"))
                        {
                            futopt.TimeInForce = 1;
                        }
                        else if (filter.Contains("IOC"))
                        {
                            futopt.TimeInForce = 2;
                        }
                        else if (filter.Contains("FOK"))
                        {
                            futopt.TimeInForce = 3;
                        }
                    }

                    string price = "";
                    if (side == I4Framework.Define.SIDE.Buy)
                    {
                        futopt.Side = 2; //-->反向--> SHORT
                        price = "FILLED+" + stopProfitPoint + "T";
                    }
                    else
                    {
                        futopt.Side = 1; //-->反向--> BUY
                        price = "FILLED-" + stopProfitPoint + "T";
                    }

                    futopt.Price = price;
                    futopt.StopPrice = "";
                    futopt.TouchPrice = price;
                    futopt.TouchField = 1;
                    // TouchCondition follows the reversed side now held in futopt.Side: it is 2
                    // when that side is Sell (the entry was a buy) and 4 otherwise.
                    if (futopt.Side == I4Framework.Define.SIDE.Sell) //-->反向--> SHORT
                    {
                        futopt.TouchCondition = 2;
                    }
                    else // Buy
                    {
                        futopt.TouchCondition = 4;
                    }
                    futopt.PositionEffect = 4;
                    ret = MutilControl.TradeAPI.NewOrder2(9, futopt);
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.DEBUG, this,
                        "[New Order - StopProfit] ret=" + ret +
                        " ●[Symbol]" + futopt.Symbol.ToString() +
                        " ●[BrokerID]" + futopt.BrokerID.ToString() +
                        " ●[Account]" + futopt.Account.ToString() +
                        " ●[OrderQty]" + futopt.OrderQty.ToString() +
                        " ●[UserKey1]" + futopt.UserKey1.ToString() +
                        " ●[UserKey2]" + futopt.UserKey2.ToString() +
                        " ●[UserKey3]" + futopt.UserKey3.ToString() +
                        " ●[Side]" + futopt.Side.ToString() +
                        " ●[OrderType]" + futopt.OrderType.ToString() +
                        " ●[PositionEffect]" + futopt.PositionEffect.ToString() +
                        " ●[TimeInForce]" + futopt.TimeInForce.ToString() +
                        " ●[Price]" + futopt.Price.ToString() +
                        " ●[StopPrice]" + futopt.StopPrice.ToString() +
                        " ●[TouchPrice]" + futopt.TouchPrice.ToString() +
                        " ●[TouchField]" + futopt.TouchField.ToString() +
                        " ●[TouchCondition]" + futopt.TouchCondition.ToString() +
                        " ●[GroupType]" + futopt.GroupType.ToString() +
                        " ●[GroupID]" + futopt.GroupID.ToString() +
                        " ●[ExtCommands]" + futopt.ExtCommands.ToString() +
                        " ●[Synthetic]" + futopt.Synthetic.ToString() +
                        " ●[Consecutive]" + futopt.Consecutive.ToString() +
                        " ●[NumberOfRetries]" + futopt.NumberOfRetries.ToString() +
                        " ●[RetryInterval]" + futopt.RetryInterval.ToString());
                }
            }
        }
        #endregion

        /// <summary>
        /// Copies one of the five quoted prices from the floating tip into the entry box that
        /// price_list_flag names, then resets the flag to 0 and closes the tip. A Tag outside 1 to
        /// 5 leaves s empty, so the target box is cleared. A flag of 0 copies nothing.
        /// </summary>
        private void border_price_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Border border = sender as Border;
                string s = "";
                switch (border.Tag.ToString())
                {
                    case "1":
                        {
                            s = text_price1.Text;
                            break;
                        }
                    case "2":
                        {
                            s = text_price2.Text;
                            break;
                        }
                    case "3":
                        {
                            s = text_price3.Text;
                            break;
                        }
                    case "4":
                        {
                            s = text_price4.Text;
                            break;
                        }
                    case "5":
                        {
                            s = text_price5.Text;
                            break;
                        }
                }

                if (price_list_flag == 1) // 【委買-委賣】單
                {
                    textBox_price.Text = s;
                }
                else if (price_list_flag == 2) // 觸及停損單
                {
                    textBox_stopPrice.Text = s;
                }
                else if (price_list_flag == 3) // 觸及停利單
                {
                    textBox_limitPrice.Text = s;
                }
                else if (price_list_flag == 4) // 保護價格
                {
                    textBox_protectPrice.Text = s;
                }
                // Because the flag is reset here, a later click copies nothing until
                // price_list_flag is set again.
                price_list_flag = 0;
                this.floatingTip.IsOpen = false;

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Prepares the order-type list before opening it: items tagged "+" are hidden and items
        /// tagged "300" and "400" are shown. Entries that are not ComboBoxItem are skipped.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (var item in combobox_OrderType.Items)
                {
                    var ci = item as ComboBoxItem;
                    if (ci != null)
                    {
                        string tag = ci.Tag.ToString();

                        if (tag == "+")
                        {
                            ci.Visibility = System.Windows.Visibility.Collapsed;
                        }

                        if (tag == "300" || tag == "400")
                        {
                            ci.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                }
                combobox_OrderType.IsDropDownOpen = true;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Hides the clicked item, then makes the "300" and "400" items visible again, so clicking
        /// either of those two leaves it visible. Marking the event handled keeps the mouse-up from
        /// going on to the item's normal handling.
        /// </summary>
        private void ComboBoxItem_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                (sender as ComboBoxItem).Visibility = System.Windows.Visibility.Collapsed;
                foreach (ComboBoxItem item in combobox_OrderType.Items)
                {
                    if (item.Tag != null)
                    {
                        string tag = item.Tag.ToString();
                        if (tag == "300" || tag == "400")
                        {
                            item.Visibility = System.Windows.Visibility.Visible;
                        }
                    }
                }

                e.Handled = true;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Marking the preview wheel event handled stops it here, so neither this combo box nor a
        /// scrolling parent acts on wheel input over it. The TimeInForce handler below does the
        /// same.
        /// </summary>
        private void combobox_OrderType_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        private void combobox_TimeInForce_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The clicked border's Tag carries a price, which goes into one entry box chosen by the
        /// selected order type's Tag. Types 22, 23, 10 and 11 fill the protect price, but only for
        /// symbols starting with TC.S.SSE. Types 3, 4, 300, 400, 7 and 8 fill the stop price.
        /// Anything else, including the first four types on other symbols, fills textBox_price.
        /// With no selected order type, the call throws and the exception is only logged.
        /// </summary>
        private void border_price_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Border border = sender as Border;
                string price = border.Tag.ToString();
                ComboBoxItem order_type = combobox_OrderType.SelectedItem as ComboBoxItem;
                if (order_type.Tag.ToString() == "22" ||
                    order_type.Tag.ToString() == "23" ||
                    order_type.Tag.ToString() == "10" ||
                    order_type.Tag.ToString() == "11")
                {
                    if (m_symbol.StartsWith("TC.S.SSE") == true)
                    {
                        textBox_protectPrice.Text = price;
                        return;
                    }
                }

                if (order_type.Tag.ToString() == "3"
                  || order_type.Tag.ToString() == "4"
                  || order_type.Tag.ToString() == "300" || order_type.Tag.ToString() == "400"
                  || order_type.Tag.ToString() == "7"
                  || order_type.Tag.ToString() == "8"
                  )
                {
                    textBox_stopPrice.Text = price;
                    return;
                }

                textBox_price.Text = price;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// The clicked border's Tag holds a volume. It becomes the order quantity only if it parses
        /// as an int; otherwise the quantity is left as it was.
        /// </summary>
        private void border_volume_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Border border = sender as Border;
                string volume = border.Tag.ToString();

                int v = 0;
                if (int.TryParse(volume, out v))
                {
                    intUpDown_qty.Value = v;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// When the lookup list closes with a selection, the control is reloaded for the chosen
        /// symbol through SetData, using the current account and broker. OrderType is parsed to an
        /// int and becomes 0 if it is not numeric. With nothing selected, the list closes with no
        /// change.
        /// </summary>
        private void textBox_contract_DropDownClosing(object sender, System.Windows.Controls.RoutedPropertyChangingEventArgs<bool> e)
        {
            try
            {
                if (textBox_contract.SelectedItem == null)
                {
                    return;
                }
                SymbolLookupData data = textBox_contract.SelectedItem as SymbolLookupData;
                string symbol = data.ID;
                string name = data.Name;
                int ot = 0;
                int.TryParse(OrderType, out ot);
                SetData(1, m_account, m_brokerid, data.ID, 0, ot, "", null, 0, "0", false);
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, "[textBox_contract_DropDownClosing]");
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Starts a lookup from page "1" with the typed text, but only when isDoSymbolLookup is
        /// false; otherwise the event passes without starting a new lookup.
        /// </summary>
        private void textBox_contract_Populating(object sender, System.Windows.Controls.PopulatingEventArgs e)
        {
            try
            {
                if (isDoSymbolLookup == false)
                {
                    PageSelectedValue = "1";
                    DoSymbolLookup(textBox_contract.Text);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
