/*
 * Closes out positions by building stock or futures/options order objects and submitting them
 * through ToggleButtons.TradeAPI. It also keeps the displayed position rows and the quote
 * subscriptions in step with the master position list. CloseAllPosition chooses a path from the
 * symbol prefix, works out the quantity for each side, and passes it to CloseStockPositionAllQty
 * or CloseFutureOptionPositionAllQty. Both helpers map price_type onto OrderType, TimeInForce and
 * Price in the same way. SetFilter reconciles Common.positionDatas with Common.list_all_position,
 * drops rows that fail the filters, and updates m_subSymbolList. It then hands the collected
 * subscribe and unsubscribe lists to DoUnSubAndSub on the thread pool.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using NewOrderBox;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using I4Framework;
using static I4Framework.Define;
using TCoreAPI;
using static I4Framework.Func;
using static TCoreAPI.Quote;
using static TCoreAPI.Util;
using TCQuoteWrapperAPILib;

#pragma warning disable CS0108 // 可能隱藏了繼承的成員。若要明確隱藏成員，請使用 new 關鍵詞。

namespace Order
{
    public partial class UserControl4 : UserControl
    {
        /// <summary>
        ///     清除全部部位
        /// </summary>
        /// <param name="pdata">部位資料</param>
        private int CloseAllPosition(PositionData pdata, int price_type = 0, int tick = 0)
        {
            // Stays 0 unless a close call returns a negative code, and only the first negative
            // code is kept. For example, if the long close returns -3 and the short close returns
            // -5, the method returns -3.
            var ret = 0;
            try
            {
                Func.SystemLogger(LogStatus.Info, this,
                    $"[CloseAllPosition] brokerid={pdata.BrokerID} account={pdata.Account} symbol={pdata.Symbol} GetOrderTypeMatrix start...");
                // A null TradeAPI or a null matrix string yields an empty string. In this method
                // the value is only logged and does not affect which order is built.
                var msg = ToggleButtons.TradeAPI?.GetOrderTypeMatrix(pdata.BrokerID, pdata.Account, pdata.Symbol)
                    ?.ToUpper() ?? "";
                Func.SystemLogger(LogStatus.Info, this,
                    $"[CloseAllPosition] brokerid={pdata.BrokerID} account={pdata.Account} symbol={pdata.Symbol} GetOrderTypeMatrix={msg}");


                msg = msg.ToUpper();
                // price_type is passed unchanged to the close helpers, and tick is used there only
                // when price_type is 2.
                var orderType = price_type;
                // Symbols that match neither the TC.S. prefix nor the TC.F./TC.O. prefixes send
                // nothing, and 0 is returned.
                if (pdata.Symbol.StartsWith("TC.S."))
                {
                    // The stock close quantity is LongAvailable plus WorkingShort. For example,
                    // 3000 + 1000 closes 4000 in one order, always passed with side argument 1.
                    var long_num = pdata.LongAvailable + pdata.WorkingShort;
                    // Stock closes always carry CancelCloseWorking=2 and never the FitOrderFreq
                    // entry that futures/options closes add.
                    var ExtCommands = "CancelCloseWorking=2";
                    if (long_num > 0)
                    {
                        // A zero or negative sum sends nothing. A negative return replaces ret
                        // only if no earlier failure was recorded.
                        var ret_num = CloseStockPositionAllQty(pdata, Math.Abs(long_num), 1, orderType,
                            tick,
                            ExtCommands);
                        if (ret_num < 0 && ret == 0) ret = ret_num;
                    }
                }
                else if (pdata.Symbol.StartsWith("TC.F.") || pdata.Symbol.StartsWith("TC.O."))
                {
                    // Flags for whether a long and/or short quantity remains to be closed, after
                    // any combined positions have been taken out below.
                    var longyn = false;
                    var shortyn = false;


                    //期貨選用一般倉量計算 
                    var longQty = pdata.SumLongQty;
                    // Futures and options use the summed ordinary quantities rather than the
                    // available quantities used for stocks.
                    var shortQty = pdata.SumShortQty;
                    //有組合倉的減去組合倉的數量
                    if (pdata.Symbol.Contains(".SSE.") || pdata.Symbol.Contains(".SZSE."))
                    {
                        // Only symbols containing .SSE. or .SZSE. have positive combined positions
                        // subtracted. For example, SumLongQty 10 with CombLongPosition 4 closes 6,
                        // and if the result reaches 0 or below, that side is skipped.
                        if (pdata.CombLongPosition > 0) longQty -= pdata.CombLongPosition;
                        if (pdata.CombShortPosition > 0) shortQty -= pdata.CombShortPosition;
                    }

                    // A side is closed only when its adjusted quantity is strictly positive.
                    if (longQty > 0) longyn = true;
                    if (shortQty > 0) shortyn = true;


                    // Both sides open: two separate orders go out, long with side argument 1 and
                    // short with side argument 2. They carry CancelCloseWorking=1 instead of 2.
                    // The short order is sent even if the long one fails.
                    if (longyn & shortyn)
                    {
                        var ExtCommands = "CancelCloseWorking=1";
                        ExtCommands += ";FitOrderFreq=1";
                        var l_ret = CloseFutureOptionPositionAllQty(pdata, longQty, 1, orderType,
                            tick, ExtCommands);
                        var s_ret = CloseFutureOptionPositionAllQty(pdata, shortQty, 2, orderType,
                            tick, ExtCommands);
                        if (l_ret < 0 && ret == 0) ret = l_ret;
                        if (s_ret < 0 && ret == 0) ret = s_ret;
                    }
                    else if (longyn)
                    {
                        // Only the long side is open, so a single order with side argument 1 is
                        // sent using CancelCloseWorking=2.
                        var ExtCommands = "CancelCloseWorking=2";
                        ExtCommands += ";FitOrderFreq=1";
                        var l_ret = CloseFutureOptionPositionAllQty(pdata, longQty, 1, orderType,
                            tick, ExtCommands);
                        if (l_ret < 0 && ret == 0) ret = l_ret;
                    }
                    else if (shortyn)
                    {
                        // Only the short side is open, so a single order with side argument 2 is
                        // sent using CancelCloseWorking=2.
                        var ExtCommands = "CancelCloseWorking=2";
                        ExtCommands += ";FitOrderFreq=1";
                        var s_ret = CloseFutureOptionPositionAllQty(pdata, shortQty, 2, orderType,
                            tick, ExtCommands);
                        if (s_ret < 0 && ret == 0) ret = s_ret;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops any remaining submissions. Whatever failure code was recorded
                // before it is still returned.
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return ret;
        }

        /// <summary>
        ///     證券平倉
        /// </summary>
        /// <param name="pdata">部位資料</param>
        /// <param name="qty">平倉數量</param>
        /// <param name="side">多光空平</param>
        /// <param name="extCommands">console command</param>
        private int CloseStockPositionAllQty(PositionData pdata, int qty, int side, int price_type, int tick,
            string extCommands)
        {
            // Returns 0 when the order goes out as a control message, when qty is not positive, or
            // when an exception occurs before submission. Otherwise it returns NewOrder2's result.
            var ret = 0;
            try
            {
                var account = pdata.Account;
                var product = pdata.Product;
                var broker = pdata.BrokerID;

                //建立證券委託書 //建立證券委託物件
                var stock = new TCTradeWrapperAPILib.NOPStock
                {
                    Symbol = pdata.Symbol,
                    BrokerID = broker,
                    Account = account,
                    OrderQty = Convert.ToInt32(qty),
                    UserKey1 = Member.MemberID,
                    //此行加入，記錄Component名稱
                    UserKey3 = "OrderTicket"
                };

                // price_type 0 is market with a time-in-force read from the order-type matrix. 1
                // is a limit at the current bid or ask. 2 is a limit at the traded price shifted
                // by tick steps. 3 and 4 set order types 22 and 20 with TimeInForce 2 and price
                // "0". Any other value leaves OrderType, TimeInForce and Price at the object's
                // defaults.
                switch (price_type)
                {
                    case 0:
                        stock.OrderType = 1;
                        Func.SystemLogger(LogStatus.Info, this,
                            $"[CloseStockPositionAllQty] brokerid={broker} account={account} symbol={stock.Symbol} GetOrderTypeMatrix start...");
                        // The matrix is fetched again here for each order because its parsed
                        // content decides the market order's time-in-force.
                        var msg = ToggleButtons.TradeAPI?.GetOrderTypeMatrix(broker, account, stock.Symbol)
                            ?.ToUpper() ?? "";
                        Func.SystemLogger(LogStatus.Info, this,
                            $"[CloseStockPositionAllQty] brokerid={broker} account={account} symbol={stock.Symbol} GetOrderTypeMatrix={msg}");
                        // The matrix is parsed as semicolon-separated "KEY:V1,V2" entries. For
                        // example, "MARKET:IOC,FOK;LIMIT:ROD" stores MARKET → [IOC, FOK]. A
                        // non-empty entry without a colon throws at tryMsg[1], and the outer catch
                        // then skips the order.
                        string[] tmpMsg = msg.Split(';');
                        foreach (string subMsg in tmpMsg)
                        {
                            if (subMsg != "")
                            {
                                string[] tryMsg = subMsg.Split(':');
                                var types = tryMsg[1].Split(',').ToList();
                                // The dictionary is shared through ToggleButtons. Keys are
                                // overwritten but never cleared, so entries from earlier calls for
                                // other symbols remain in it.
                                ToggleButtons.dict_orderTypeMatrix[tryMsg[0]] = types;
                            }
                        }

                        //有回報接口，判斷是否可用市價單
                        if (ToggleButtons.dict_orderTypeMatrix.ContainsKey("MARKET"))
                        {
                            var types = ToggleButtons.dict_orderTypeMatrix["MARKET"];
                            // Preference order is ROD (1), then IOC (2), then FOK (3). With the
                            // example above, IOC gives TimeInForce 2. If none is listed,
                            // TimeInForce keeps its default.
                            if (types.Contains("ROD"))
                                stock.TimeInForce = 1;
                            else if (types.Contains("IOC"))
                                stock.TimeInForce = 2;
                            else if (types.Contains("FOK"))
                                stock.TimeInForce = 3;
                        }

                        // A market order is sent with price "0".
                        stock.Price = "0";
                        break;
                    case 1:
                        stock.OrderType = 2;
                        stock.TimeInForce = 1;
                        // Closing with side Buy prices the limit at the position's Bid, and the
                        // other side at its Ask. Each is converted through ConvertToTrade for this
                        // symbol.
                        if (side == Define.SIDE.Buy)
                            stock.Price = ConvertToTrade(stock.Symbol, pdata.Bid).ToString();
                        else
                            stock.Price = ConvertToTrade(stock.Symbol, pdata.Ask).ToString();
                        break;
                    case 2:
                    {
                        stock.OrderType = 2;
                        stock.TimeInForce = 1;
                        decimal ref_price = 0;
                        // If TradingPrice does not parse, ref_price stays 0 and is still shifted
                        // and submitted.
                        Decimal.TryParse(pdata.TradingPrice, out ref_price);
                        // For side Buy the tick count is negated. For example, tick 2 calls
                        // GetPriceByTick with -2, while the other side passes +2.
                        if (side == Define.SIDE.Buy)
                            ref_price = GetPriceByTick(stock.Symbol, ref_price, tick * -1);
                        else
                            ref_price = GetPriceByTick(stock.Symbol, ref_price, tick);

                        stock.Price = ConvertToTrade(stock.Symbol, ref_price.ToString()).ToString();
                    }
                        break;
                    case 3:
                        stock.OrderType = 22;
                        stock.TimeInForce = 2;
                        stock.Price = "0";
                        break;
                    case 4:
                        stock.OrderType = 20;
                        stock.TimeInForce = 2;
                        stock.Price = "0";
                        break;
                }

                var sa = "";
                // The order side is the opposite of the position side: Buy gives stock.Side 2 and
                // label "Sell", and Sell gives Side 1 and "Buy". Any other side value leaves Side
                // unset and the label without a direction.
                if (side == Define.SIDE.Buy)
                {
                    stock.Side = 2;
                    sa = "Sell";
                }
                else if (side == Define.SIDE.Sell)
                {
                    stock.Side = 1;
                    sa = "Buy";
                }

                // Yields a label such as "Sell Qty=4000" for the example above.
                sa += " Qty=" + qty;

                // The label is stored as compact JSON in UserKey2, for example {"MSG":"Sell
                // Qty=4000"}.
                var data = new JObject();
                data["MSG"] = sa;
                stock.UserKey2 = data.ToString(Newtonsoft.Json.Formatting.None);
                // The extension commands chosen by CloseAllPosition go through unchanged.
                stock.ExtCommands = extCommands;

                // Without a TradeAPI, the order object is sent as the control message
                // "Order.UserControl4.ClosePosition" instead. That path skips the quantity check
                // and leaves ret at 0.
                if (ToggleButtons.TradeAPI != null)
                {
                    // A non-positive quantity returns 0 without submitting anything.
                    if (stock.OrderQty <= 0) return ret;

                    // The stock order is submitted with 8 as the first argument, where the
                    // futures/options path passes 9. The call's result becomes the return value.
                    ret = ToggleButtons.TradeAPI.NewOrder2(8, stock);
                    Func.SystemLogger(LogStatus.Info, this,
                        $"[CloseStockPositionAllQty] [New Order] ret={ret}" +
                        $"[Exchange]{stock.Exchange}" +
                        $"[Security]{stock.Security}" +
                        $"[Symbol]{stock.Symbol}" +
                        $"[BrokerID]{stock.BrokerID}" +
                        $"[Account]{stock.Account}" +
                        $"[OrderQty]{stock.OrderQty}" +
                        $"[UserKey1]{stock.UserKey1}" +
                        $"[UserKey2]{stock.UserKey2}" +
                        $"[Side]{stock.Side}" +
                        $"[OrderType]{stock.OrderType}" +
                        $"[Price]{stock.Price}" +
                        $"[StopPrice]{stock.StopPrice}" +
                        $"[TimeInForce]{stock.TimeInForce}" +
                        $"[ExtCommands]{stock.ExtCommands}");
                    //request fail
                    if (ret < 0)
                    {
                        var name = GetSymbolName(stock.Symbol);
                        // The error text derived from the negative code is only written to the log
                        // and is not shown to the user.
                        var ret_msg = GetNewOrderErrorMsg(ret);
                        Func.SystemLogger(LogStatus.Info, this,
                            $"[New Order] error message = {ret_msg} symbol = {stock.Symbol}");
                    }
                }
                else
                {
                    Func.SendMessage(this, MessageType.Control, stock, "Order.UserControl4.ClosePosition");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return ret;
        }

        /// <summary>
        ///     期貨/選擇權平倉
        /// </summary>
        /// <param name="pdata">部位資料</param>
        /// <param name="qty">平倉數量</param>
        /// <param name="side">多光空平</param>
        private int CloseFutureOptionPositionAllQty(PositionData pdata, int qty, int side, int price_type, int tick,
            string ExtCommands)
        {
            // Returns 0 unless NewOrder2 is called, in which case its result is returned.
            var ret = 0;
            try
            {
                var account = pdata.Account;
                var product = pdata.Product;
                var broker = pdata.BrokerID;

                //建立期貨/選擇權委託書 //建立期貨/選擇權委託物件
                var futopt = new TCTradeWrapperAPILib.NOPFutOpt
                {
                    Symbol = pdata.Symbol,
                    BrokerID = broker,
                    Account = account,
                    UserKey1 = Member.MemberID,

                    //此行加入，記錄Component名稱
                    UserKey3 = "Blocktrader"
                };

                // Uses the same price_type mapping as the stock helper, covering cases 0 to 4 and
                // defaults for any other value.
                switch (price_type)
                {
                    case 0:
                        futopt.OrderType = 1;
                        Func.SystemLogger(LogStatus.Info, this,
                            $"[CloseFutureOptionPositionAllQty] brokerid={broker} account={account} symbol={futopt.Symbol} GetOrderTypeMatrix start...");
                        // Unlike the stock path, TradeAPI and its result are dereferenced
                        // directly. A null here throws, and the catch logs it, so nothing is sent
                        // and 0 is returned.
                        var msg = ToggleButtons.TradeAPI.GetOrderTypeMatrix(broker, account, futopt.Symbol)
                            .ToUpper();
                        Func.SystemLogger(LogStatus.Info, this,
                            $"[CloseFutureOptionPositionAllQty] brokerid={broker} account={account} symbol={futopt.Symbol} GetOrderTypeMatrix={msg}");
                        string[] tmpMsg = msg.Split(';');
                        foreach (string subMsg in tmpMsg)
                        {
                            if (subMsg != "")
                            {
                                string[] tryMsg = subMsg.Split(':');
                                var types = tryMsg[1].Split(',').ToList();
                                // This writes into the same shared
                                // ToggleButtons.dict_orderTypeMatrix as the stock path, so both
                                // helpers see each other's keys.
                                ToggleButtons.dict_orderTypeMatrix[tryMsg[0]] = types;
                            }
                        }

                        //有回報接口，判斷是否可用市價單
                        if (ToggleButtons.dict_orderTypeMatrix.ContainsKey("MARKET"))
                        {
                            var types = ToggleButtons.dict_orderTypeMatrix["MARKET"];
                            if (types.Contains("ROD"))
                                futopt.TimeInForce = 1;
                            else if (types.Contains("IOC"))
                                futopt.TimeInForce = 2;
                            else if (types.Contains("FOK"))
                                futopt.TimeInForce = 3;
                        }

                        futopt.Price = "0";
                        break;
                    case 1:
                        futopt.OrderType = 2;
                        futopt.TimeInForce = 1;
                        // As with stocks, closing side Buy uses the Bid and the other side uses
                        // the Ask.
                        if (side == Define.SIDE.Buy)
                            futopt.Price = ConvertToTrade(futopt.Symbol, pdata.Bid).ToString();
                        else
                            futopt.Price = ConvertToTrade(futopt.Symbol, pdata.Ask).ToString();
                        break;
                    case 2:
                    {
                        futopt.OrderType = 2;
                        futopt.TimeInForce = 1;
                        decimal ref_price = 0;
                        // An unparsable TradingPrice leaves 0 as the base price. For side Buy, the
                        // tick offset is applied negated.
                        Decimal.TryParse(pdata.TradingPrice, out ref_price);
                        if (side == Define.SIDE.Buy)
                            ref_price = GetPriceByTick(futopt.Symbol, ref_price, tick * -1);
                        else
                            ref_price = GetPriceByTick(futopt.Symbol, ref_price, tick);

                        futopt.Price = ConvertToTrade(futopt.Symbol, ref_price.ToString()).ToString();
                    }
                        break;
                    case 3:
                        futopt.OrderType = 22;
                        futopt.TimeInForce = 2;
                        futopt.Price = "0";
                        break;
                    case 4:
                        futopt.OrderType = 20;
                        futopt.TimeInForce = 2;
                        futopt.Price = "0";
                        break;
                }

                var sa = "";
                // Side Buy gives futopt.Side 2 ("Sell") and Sell gives Side 1 ("Buy"), mirroring
                // the stock helper.
                if (side == Define.SIDE.Buy)
                {
                    futopt.Side = 2;
                    sa = "Sell";
                }
                else if (side == Define.SIDE.Sell)
                {
                    futopt.Side = 1;
                    sa = "Buy";
                }

                futopt.ExtCommands = ExtCommands;


                Func.SystemLogger(LogStatus.Info, this,
                    $"[CloseFutureOptionPositionAllQty] brokerid={broker} account={account} symbol={futopt.Symbol} side={side} qty={qty}");
                // PositionEffect comes from the global setting "AllClosePositionEffect", or "6"
                // when it is absent. A non-numeric stored value makes int.Parse throw, so the
                // order is not sent.
                var effect = Func.GetAppGlobalPermanentData("AllClosePositionEffect", "6");
                futopt.PositionEffect = int.Parse(effect);

                // The quantity is taken as given. CloseAllPosition only passes values above zero,
                // but the check at submission still guards it.
                futopt.OrderQty = qty;

                // For example, a short close of 5 produces the label "Buy Qty=5".
                sa += " Qty=" + futopt.OrderQty;

                var data = new JObject();
                data["MSG"] = sa;
                futopt.UserKey2 = data.ToString(Newtonsoft.Json.Formatting.None);

                // SlicedType and DiscloseQty are set to 0 explicitly on every close order.
                futopt.SlicedType = 0;
                futopt.DiscloseQty = 0;

                // This path has no control-message fallback. With no TradeAPI or a non-positive
                // quantity, nothing is sent and 0 is returned.
                if (ToggleButtons.TradeAPI != null && futopt.OrderQty > 0)
                {
                    // Submitted with 9 as the first argument, and the result becomes the method's
                    // return value.
                    ret = ToggleButtons.TradeAPI.NewOrder2(9, futopt);
                    Func.SystemLogger(LogStatus.Info, this,
                        $"[CloseFutureOptionPositionAllQty] [New Order] ret={ret}" +
                        $" ●[Symbol]{futopt.Symbol}" +
                        $" ●[BrokerID]{futopt.BrokerID}" +
                        $" ●[Account]{futopt.Account}" +
                        $" ●[OrderQty]{futopt.OrderQty}" +
                        $" ●[UserKey1]{futopt.UserKey1}" +
                        $" ●[UserKey2]{futopt.UserKey2}" +
                        $" ●[UserKey3]{futopt.UserKey3}" +
                        $" ●[Side]{futopt.Side}" +
                        $" ●[OrderType]{futopt.OrderType}" +
                        $" ●[PositionEffect]{futopt.PositionEffect}" +
                        $" ●[TimeInForce]{futopt.TimeInForce}" +
                        $" ●[Price]{futopt.Price}" +
                        $" ●[ChasePrice]{futopt.ChasePrice}" +
                        $" ●[StopPrice]{futopt.StopPrice}" +
                        $" ●[TouchPrice]{futopt.TouchPrice}" +
                        $" ●[TouchField]{futopt.TouchField}" +
                        $" ●[TouchCondition]{futopt.TouchCondition}" +
                        $" ●[GroupType]{futopt.GroupType}" +
                        $" ●[GroupID]{futopt.GroupID}" +
                        $" ●[ExtCommands]{futopt.ExtCommands}" +
                        $" ●[Synthetic]{futopt.Synthetic}");
                    //request fail
                    if (ret < 0)
                    {
                        var name = GetSymbolName(futopt.Symbol);
                        // The error description is only logged, and GetSymbolName's result does
                        // not appear in the message.
                        var ret_msg = GetNewOrderErrorMsg(ret);
                        Func.SystemLogger(LogStatus.Info, this,
                            $"[CloseFutureOptionPositionAllQty] [New Order] error message = {ret_msg} symbol = {futopt.Symbol}");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return ret;
        }

        /// <summary>
        ///     使用 Greeks 全推設置報價
        /// </summary>
        private void UseQuoteDataGreeks(PositionData pd)
        {
            // Only when the row has no Greeks yet, any cached Greeks for its symbol are replayed
            // through OnQuoteGreeks. This lets a row for an already-subscribed symbol get values
            // without waiting for the next push.
            try
            {
                if (pd.QuoteDataGreeks == null)
                {
                    if (dict_quoteDataGreeks.ContainsKey(pd.Symbol))
                    {
                        // The product code passed on is 1 for TC.S., 2 for TC.F., 3 for TC.O., and
                        // 0 for any other prefix.
                        var product = 0;
                        if (pd.Symbol.StartsWith("TC.S."))
                            product = 1;
                        else if (pd.Symbol.StartsWith("TC.F."))
                            product = 2;
                        else if (pd.Symbol.StartsWith("TC.O."))
                            product = 3;
                        OnQuoteGreeks(dict_quoteDataGreeks[pd.Symbol], product);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        ///     使用 Quote 全推設置報價
        /// </summary>
        private void UseQuoteData(PositionData pd)
        {
            // This is the quote counterpart of UseQuoteDataGreeks. It replays the cached quote
            // from dict_quoteData through OnQuote only when pd.QuoteData is still null.
            try
            {
                if (pd.QuoteData == null)
                {
                    if (dict_quoteData.ContainsKey(pd.Symbol))
                    {
                        // Uses the same prefix-to-product mapping: 1 stock, 2 future, 3 option, 0
                        // otherwise.
                        var product = 0;
                        if (pd.Symbol.StartsWith("TC.S."))
                            product = 1;
                        else if (pd.Symbol.StartsWith("TC.F."))
                            product = 2;
                        else if (pd.Symbol.StartsWith("TC.O."))
                            product = 3;
                        OnQuote(dict_quoteData[pd.Symbol], product);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        ///     設置過濾
        /// </summary>
        private void SetFilter(List<string> list_symbol = null)
        {
            // Runs in three phases: it appends new master positions, then walks every displayed
            // row to decide whether to keep it, remove it, subscribe it or unsubscribe it, and
            // finally queues the subscription changes and recalculation messages.
            try
            {
                //將新的部位資料放入
                foreach (var pdata in Common.list_all_position.ToList())
                    if (!Common.positionDatas.Contains(pdata))
                    {
                        // Every master position not yet displayed is appended, so the loop below
                        // also evaluates new rows.
                        var ret = false;
                        if (!ret) Common.positionDatas.Add(pdata);
                    }

                //需要解訂閱的列表
                var listUnSub = new List<string>();
                // Greeks lists hold only position symbols. The quote lists also receive each row's
                // Future symbol.
                var listUnSubGreeks = new List<string>();
                var listSub = new List<string>();
                var listSubGreeks = new List<string>();

                // Iterates a snapshot because rows are removed from Common.positionDatas during
                // the loop.
                foreach (var pd in Common.positionDatas.ToList())
                {
                    if (pd == null) continue;
                    //該部位不存在於原始列表，表示部位已不存在
                    if (!Common.list_all_position.Contains(pd))
                    {
                        //列表中還有該商品代號
                        if (m_subSymbolList.Contains(pd.Symbol))
                        {
                            //確認列表中沒有其他顯示中的相同商品
                            var isHasWorking = true;
                            // The symbol is unsubscribed only if no other row with the same symbol
                            // is still shown. Any shown duplicate sets isHasWorking to false.
                            foreach (var pd1 in Common.positionDatas)
                            {
                                if (pd1 == pd) continue; //跳過本身
                                if (pd.Symbol == pd1.Symbol && pd1.IsShow)
                                {
                                    isHasWorking = false;
                                    break;
                                }
                            }

                            if (isHasWorking)
                            {
                                //加入到待解訂
                                try
                                {
                                    // The removed row's symbol is queued for both quote and Greeks
                                    // unsubscription.
                                    listUnSubGreeks.Add(pd.Symbol);
                                    listUnSub.Add(pd.Symbol);
                                }
                                catch (Exception ex)
                                {
                                }

                                //確認算好之後，把符合解訂的從訂閱列表中移除
                                m_subSymbolList.Remove(pd.Symbol);

                                //把符合解訂的從日誌列表移除
                                if (list_log_quote_symbol.Contains(pd.Symbol)) list_log_quote_symbol.Remove(pd.Symbol);

                                // The row's Future is dropped only when no other shown row uses
                                // it, either as its own symbol or as its Future. It is
                                // unsubscribed from quotes only.
                                if (m_subSymbolList.Contains(pd.Future))
                                {
                                    //確認列表中沒有其他使用該期貨的顯示中商品
                                    var isHasFuture = true;
                                    foreach (var pd1 in Common.positionDatas)
                                    {
                                        if (pd1 == pd) continue;
                                        if (pd.Future == pd1.Symbol || pd.Future == pd1.Future)
                                            if (pd1.IsShow)
                                            {
                                                isHasFuture = false;
                                                break;
                                            }
                                    }

                                    if (isHasFuture)
                                    {
                                        //加入到待解訂
                                        try
                                        {
                                            listUnSub.Add(pd.Future);
                                        }
                                        catch (Exception ex)
                                        {
                                        }

                                        //確認算好之後，把符合解訂的從訂閱列表中移除
                                        m_subSymbolList.Remove(pd.Future);

                                        //把符合解訂的從日誌列表移除
                                        if (list_log_quote_symbol.Contains(pd.Future))
                                            list_log_quote_symbol.Remove(pd.Future);
                                    }
                                }
                            }
                        }

                        //從當前畫面移除該商品
                        lock (Common.positionDatas)
                        {
                            // A row whose position has vanished is removed unless it is marked
                            // IsTopMost, whatever the subscription outcome.
                            if (!pd.IsTopMost)
                                Common.positionDatas.Remove(pd);
                        }

                        // A vanished position skips all display filters below.
                        continue;
                    }

                    // A row is kept only if the current groupID has a show list containing its
                    // "BrokerID-Account" key. Otherwise control falls through to the removal at
                    // the end of the loop.
                    if (Common.dict_groupID_showAcc.ContainsKey(ToggleButtons.groupID))
                    {
                        if (Common.dict_groupID_showAcc[ToggleButtons.groupID].Contains(pd.BrokerID + "-" + pd.Account))
                        {
                            // On first sight the symbol is queued for quote and Greeks
                            // subscription and recorded in m_subSymbolList right away. This stops
                            // later rows with the same symbol in this pass from queuing it again.
                            if (!m_subSymbolList.Contains(pd.Symbol))
                            {
                                //加入到待訂閱
                                try
                                {
                                    listSubGreeks.Add(pd.Symbol);
                                    listSub.Add(pd.Symbol);
                                }
                                catch (Exception ex)
                                {
                                }

                                m_subSymbolList.Add(pd.Symbol);

                                // A non-empty Future is subscribed for quotes only, and is
                                // recorded so it is not queued twice.
                                if (pd.Future != null && pd.Future != "" && !m_subSymbolList.Contains(pd.Future))
                                {
                                    //加入到待訂閱
                                    try
                                    {
                                        listSub.Add(pd.Future);
                                    }
                                    catch (Exception ex)
                                    {
                                    }

                                    m_subSymbolList.Add(pd.Future);
                                }
                            }
                            else
                            {
                                // The symbol is already subscribed, so cached quote and Greeks
                                // data are replayed into this row if it has none yet.
                                UseQuoteData(pd);
                                UseQuoteDataGreeks(pd);
                            }

                            //過濾商品
                            if (list_filter_symbol.Count > 0)
                                if (!list_filter_symbol.Contains(pd.Symbol))
                                {
                                    // Subscription happens before these filters, so a row removed
                                    // here keeps its subscription. Unlike the final removal, these
                                    // filter removals ignore IsTopMost.
                                    lock (Common.positionDatas)
                                    {
                                        Common.positionDatas.Remove(pd);
                                        continue;
                                    }
                                }


                            //過濾券商帳號
                            if (list_filter_brokerAcc.Count > 0)
                                if (!list_filter_brokerAcc.Contains(pd.BrokerID + "-" + pd.Account))
                                {
                                    lock (Common.positionDatas)
                                    {
                                        Common.positionDatas.Remove(pd);
                                        continue;
                                    }
                                }


                            //過濾幣別
                            if (list_filter_currency.Count > 0)
                                if (!list_filter_currency.Contains(pd.CurrencyToClient))
                                {
                                    lock (Common.positionDatas)
                                    {
                                        Common.positionDatas.Remove(pd);
                                        continue;
                                    }
                                }

                            // Reaching continue keeps the row. productType 0 keeps any shown row,
                            // 1 keeps shown rows containing TC.S., and 2 keeps shown rows
                            // containing TC.F.; all tests use Contains rather than a prefix match.
                            if (ToggleButtons.productType == 0 && pd.IsShow ||
                                ToggleButtons.productType == 1 && pd.Symbol.Contains("TC.S.") && pd.IsShow ||
                                ToggleButtons.productType == 2 && pd.Symbol.Contains("TC.F.") && pd.IsShow)
                            {
                                continue;
                            }
                            else
                            {
                                if (list_symbol == null || list_symbol.Count == 0)
                                {
                                    // With no list_symbol, productType 3 keeps shown rows
                                    // containing TC.O. or TC.F., and productType 4 keeps nothing.
                                    if (ToggleButtons.productType == 3 &&
                                        (pd.Symbol.Contains("TC.O.") || pd.Symbol.Contains("TC.F.")) && pd.IsShow)
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    // Builds two keys from the dot-separated symbol: sym from the
                                    // first four segments and prod from the first three. For
                                    // example, "A.B.C.D.E" gives sym "A.B.C.D" and prod "A.B.C".
                                    // Symbols with fewer than four segments are never kept here.
                                    var split = pd.Symbol.Split('.');
                                    if (split.Length >= 4)
                                    {
                                        //全部清倉不拿個別商品代號
                                        var sym = $"{split[0]}.{split[1]}.{split[2]}.{split[3]}";
                                        var prod = $"{split[0]}.{split[1]}.{split[2]}";
                                        // Only shown, non-top-most rows can be kept by
                                        // list_symbol. Top-most rows fall through but survive the
                                        // final removal anyway.
                                        if (pd.IsShow && !pd.IsTopMost)
                                        {
                                            if (ToggleButtons.productType == 3)
                                            {
                                                // productType 3 keeps every TC.O. row, plus other
                                                // rows whose sym or prod is in list_symbol.
                                                if (pd.Symbol.Contains("TC.O.") || list_symbol.Contains(sym))
                                                {
                                                    continue;
                                                }
                                                else
                                                {
                                                    if (list_symbol.Contains(prod))
                                                    {
                                                        continue;
                                                    }
                                                }
                                            }
                                            else if (ToggleButtons.productType == 4)
                                            {
                                                // productType 4 keeps only rows whose sym or prod
                                                // appears in list_symbol.
                                                if (list_symbol.Contains(sym) || list_symbol.Contains(prod))
                                                {
                                                    continue;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    lock (Common.positionDatas)
                    {
                        // Every row not kept by an earlier continue is removed here unless it is
                        // IsTopMost.
                        if (!pd.IsTopMost)
                            Common.positionDatas.Remove(pd);
                    }
                }


                //訂閱與解訂報價
                var list = new List<List<string>>();
                // The order matters: DoUnSubAndSub reads the lists by index as unsubscribe quotes,
                // unsubscribe Greeks, subscribe quotes, subscribe Greeks.
                list.Add(listUnSub);
                list.Add(listUnSubGreeks);
                list.Add(listSub);
                list.Add(listSubGreeks);
                //ThreadPool中執行
                System.Threading.ThreadPool.QueueUserWorkItem(DoUnSubAndSub, list);
                // After the row set changes, three recalculation requests are sent: total market
                // value, net market value and leverage ratio.
                Func.SendMessage(this, MessageType.Control, null, "OrderManager_CalcSumMarketValue");
                Func.SendMessage(this, MessageType.Control, null, "OrderManager_CalcNetMarketValue");
                Func.SendMessage(this, MessageType.Control, null, "OrderManager_CalcPositionLeverageRatio");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        ///     執行訂閱與解訂
        /// </summary>
        /// <param name="state"></param>
        private void DoUnSubAndSub(object state)
        {
            try
            {
                // A state that is not the four-list structure becomes null, and the indexing then
                // throws into the catch, so no subscription change is made.
                var list = state as List<List<string>>;

                var listUnSub = list[0];
                var listUnSubGreeks = list[1];
                var listSub = list[2];
                var listSubGreeks = list[3];

                // All unsubscriptions run before any subscriptions. An exception part way through
                // skips every remaining call in this batch.
                foreach (var symbol in listUnSub)
                    UnSubSymbol(QuoteAPI, 1, symbol);
                foreach (var symbol in listUnSubGreeks)
                    UnSubGreeks(QuoteAPI, symbol);
                foreach (var symbol in listSub)
                    SubSymbol(QuoteAPI, 1, symbol);
                foreach (var symbol in listSubGreeks)
                    SubGreeks(QuoteAPI, symbol);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        ///     顯示模式欄位改變時，儲存欄位設定
        /// </summary>
        private void myDataGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            // Any change in a column's display order is saved immediately through
            // SaveColumnSetting.
            SaveColumnSetting();
        }
    }
}
