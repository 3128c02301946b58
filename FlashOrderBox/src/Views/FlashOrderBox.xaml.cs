/*
 * Builds one order from the flash order box on a worker thread, sends it, and can follow it with
 * extra strategy orders. NewOrderStockFutureOption first checks the symbol, quantity, account and
 * trade API. It then turns the integer side, position effect and order type codes into an
 * OrderData and adds sub-account legs for group accounts. The order is then either parked in the
 * OCO dictionaries or sent, after an optional confirm dialog and an optional trade cost check. UI
 * controls and dialogs are reached only through Dispatcher calls, and the cost check blocks on the
 * shared Done signal while it holds tradeCostLock. After the parent goes out, ATM_Strategy and uid
 * decide whether copies follow as a stop loss, a trailing stop, an alternating grid, a price
 * ladder or a paired leg.
 */
using Prism.Events;
using Prism.Mvvm;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using TCoreAPI;
using static TCoreAPI.Util;
using FlashOrderBox.DataModels;
using System.Diagnostics;
using static I4Framework.Define;
using I4Framework;
using System.Timers;
using System.IO.Pipes;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Domains.Services.Quote;
using Xceed.Wpf;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// FlashOrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class FlashOrderBoxView : Puzzle.Predefine.Domains.SimpleSymbolWidget
    {
        /// <summary>
        /// Guards checkTradeCostResult, Done and dict_timer during the trade cost check. Each call
        /// runs on its own thread, so without this lock two sells placed close together could both
        /// reset Done and overwrite the shared result. With it, each thread reads the value that
        /// was set while it held the lock.
        /// </summary>
        private readonly object tradeCostLock = new object();
        /// <summary>
        /// Returns as soon as the worker thread starts, so the caller gets no result; failures show
        /// up only as log entries, dialogs or an order that is never sent. qty must be above zero,
        /// side is 1 for buy and 2 for sell, and price is text that is parsed where a number is
        /// needed. SlicedType, DiscloseQty and Variance use -1 to mean "leave the OrderData field
        /// as it is". synthetic is copied onto the order unchanged.
        /// </summary>
        public void NewOrderStockFutureOption(int qty, int side, int positionEffect, int orderType, int timeInForce, string price = "0", int synthetic = 0, int SlicedType = -1, int DiscloseQty = -1, int Variance = -1)
        {
            // Each call creates a new thread, so two clicks in quick succession build and send
            // orders at the same time, and both read shared fields such as uid, ATM_Strategy and
            // the OCO dictionaries. A new Thread is a foreground thread by default, so a thread
            // blocked in the cost check below keeps the process running until it is released.
            Thread thread = new Thread(() =>
            {
                try
                {
                    // The broker and account are read once at the start, so every later step,
                    // including the OCO key and the group legs, uses the same pair even if the
                    // selection changes while this thread runs.
                    var brokerId = SelectedAccount.BrokerID;
                    var account = SelectedAccount.Account;
                    // Each guard below calls ClearATMStrategyUID before returning without sending
                    // anything. The finally block at the end calls it again, so every exit path
                    // runs it at least once.
                    if (this.Symbol == string.Empty || qty <= 0)
                    {
                        ClearATMStrategyUID();
                        return;
                    }
                    if(account == string.Empty || brokerId == string.Empty)
                    {
                        ClearATMStrategyUID();
                        return;
                    }
                    if(TradeAPI == null)
                    {
                        ClearATMStrategyUID();
                        return;
                    }
                    // The inner try/catch logs exceptions from building, confirming and sending
                    // the order. The outer one covers the guards above. Both log through
                    // commonLogs, and neither shows the user a dialog.
                    try
                    {
                        OrderData order = new OrderData();
                        // Tags the order with the text "FlashOrderBoxView" in UserKey3; nothing
                        // else in this method reads that field.
                        order.UserKey3 = "FlashOrderBoxView";

                        order.Synthetic = synthetic;
                        order.Symbol = this.Symbol;
                        order.BrokerId = brokerId;
                        order.AccountId = account;
                        order.OrderQty = qty;
                        // The -1 default means "not given". For example, a caller that passes only
                        // qty, side and the type codes leaves SlicedType, DiscloseQty and Variance
                        // at whatever OrderData sets them to.
                        if (SlicedType != -1)
                            order.SlicedType = SlicedType;
                        if (DiscloseQty != -1)
                            order.DiscloseQty = DiscloseQty;
                        if (Variance != -1)
                            order.Variance = Variance;

                        // Both casts accept any integer. C# does not check that an enum value is
                        // defined, so an unknown code becomes an undefined OrderType or
                        // TimeInForce instead of throwing here.
                        order.OrderType = (OrderType)orderType;
                        order.TimeInForce = (TimeInForce)timeInForce;


                        // Only 1 and 2 are accepted. Any other side code is logged and the call
                        // ends before any order object leaves this method. Later branches test
                        // side == 1 and treat every other case as sell, which depends on this
                        // filter.
                        switch (side)
                        {
                            case 1: // Buy
                                order.BSType = BSType.Buy;
                                break;
                            case 2: // Sell
                                order.BSType = BSType.Sell;
                                break;
                            default:
                                commonLogs.Error(this, $"unknow Side = {side}");
                                ClearATMStrategyUID();
                                return;
                        }

                        // OpenClose is set only for symbols that start with "TC.F" or "TC.O".
                        // Every other symbol keeps the OpenClose value OrderData starts with, and
                        // its positionEffect argument is ignored.
                        if (this.Symbol.StartsWith("TC.F") || this.Symbol.StartsWith("TC.O"))
                        {
                            switch (positionEffect)
                            {
                                case 0: // New
                                    order.OpenClose = OpenCloseType.Open;
                                    break;
                                case 1: // Close
                                    order.OpenClose = OpenCloseType.Close;
                                    break;
                                case 4: // Club close today
                                    order.OpenClose = OpenCloseType.CloseToday;
                                    break;
                                case 5: // Exchange close today
                                    order.OpenClose = OpenCloseType.CloseToday_Exchange;
                                    break;
                                // Code 401 depends on side. A sell becomes Open and a buy becomes
                                // CloseToday, so side 2 with 401 opens a position while side 1
                                // with 401 closes today's position.
                                case 401: // 當沖平倉
                                    if (side == 2)
                                        order.OpenClose = OpenCloseType.Open;
                                    else
                                        order.OpenClose = OpenCloseType.CloseToday;
                                    break;
                                case 2: // CoveredClose
                                    order.OpenClose = OpenCloseType.CoveredClose;
                                    break;
                                case 3: // NakedClose
                                    order.OpenClose = OpenCloseType.NakedClose;
                                    break;
                                case 10: // 自動平倉(預設)
                                    order.OpenClose = OpenCloseType.Auto_Detect;
                                    break;
                                case 11: // 自動開倉(預設)
                                    order.OpenClose = OpenCloseType.Auto_New;
                                    break;
                                // An unrecognised positionEffect for these symbols is logged and
                                // the order is dropped. The same switch used later for follow-up
                                // orders instead leaves the copied value in place.
                                default:
                                    commonLogs.Error(this, $"unknow PositionEffect = {positionEffect}");
                                    ClearATMStrategyUID();
                                    return;
                            }
                        }

                        // Sets the price fields for each order type. Any order type code not
                        // listed here leaves every price field as OrderData set it, and the order
                        // is still sent.
                        switch (orderType)
                        {
                            case (int)OrderType.Marketable:
                                // Market orders carry a price of 0. The price argument is not used
                                // for them, even in the confirm dialog, which shows the market
                                // label instead.
                                order.Price = 0;
                                break;
                            case (int)OrderType.Limit:
                                order.DisplayPrice = price;
                                break;
                            case (int)OrderType.Stop:
                                // A plain stop puts the argument only in StopPrice and leaves
                                // DisplayPrice unset. The confirm dialog therefore shows the
                                // market label as the order price.
                                order.StopPrice = price;
                                // The trigger field depends on side and StopPriceType. For a buy,
                                // Down gives Price1, Up gives Price3 and Trade gives Price2. For a
                                // sell, Down gives Price1, Up gives Price2 and Trade gives Price3.
                                // If StopPriceType matches none of the three, TouchField keeps its
                                // previous value. The same table is repeated in each branch below.
                                if (side == 1)
                                {
                                    if (StopPriceType == (int)StopPriceTypeSetting.Down)
                                    {
                                        order.TouchField = (int)TouchField.Price1;
                                    }
                                    else if (StopPriceType == (int)StopPriceTypeSetting.Up)
                                    {
                                        order.TouchField = (int)TouchField.Price3;
                                    }
                                    else if (StopPriceType == (int)StopPriceTypeSetting.Trade)
                                    {
                                        order.TouchField = (int)TouchField.Price2;
                                    }
                                }
                                else
                                {
                                    if (StopPriceType == (int)StopPriceTypeSetting.Down)
                                    {
                                        order.TouchField = (int)TouchField.Price1;
                                    }
                                    else if (StopPriceType == (int)StopPriceTypeSetting.Up)
                                    {
                                        order.TouchField = (int)TouchField.Price2;
                                    }
                                    else if (StopPriceType == (int)StopPriceTypeSetting.Trade)
                                    {
                                        order.TouchField = (int)TouchField.Price3;
                                    }
                                }
                                break;
                            case (int)OrderType.StopLimit:
                                order.StopPrice = price;
                                // The stop price is the argument, and the limit price is moved by
                                // the tick count from the UI. With price "100" and a tick setting
                                // of 2, a buy limit is GetPriceByTick(100, -2), two ticks below,
                                // and a sell limit is two ticks above. If the text does not parse,
                                // TryParse leaves 0 and the offset starts from 0.
                                decimal dPrice = 0;
                                decimal.TryParse(price, out dPrice);
                                // The control belongs to the UI thread, so this worker reads it
                                // through Dispatcher.Invoke and waits until the UI thread returns
                                // the value. If the control holds no value, reading .Value throws,
                                // the inner catch logs the exception, and nothing is sent.
                                int tick = Dispatcher.Invoke(() => intUpDown_stl_tick.Value.Value);
                                if (order.BSType == BSType.Buy)
                                {
                                    dPrice = Util.GetPriceByTick(this.Symbol, dPrice, -tick);
                                }
                                else if (order.BSType == BSType.Sell)
                                {
                                    dPrice = Util.GetPriceByTick(this.Symbol, dPrice, tick);
                                }
                                order.DisplayPrice = dPrice.ToString();
                                if (side == 1)
                                {
                                    if (StopPriceType == (int)StopPriceTypeSetting.Down)
                                    {
                                        order.TouchField = (int)TouchField.Price1;
                                    }
                                    else if (StopPriceType == (int)StopPriceTypeSetting.Up)
                                    {
                                        order.TouchField = (int)TouchField.Price3;
                                    }
                                    else if (StopPriceType == (int)StopPriceTypeSetting.Trade)
                                    {
                                        order.TouchField = (int)TouchField.Price2;
                                    }
                                }
                                else
                                {
                                    if (StopPriceType == (int)StopPriceTypeSetting.Down)
                                    {
                                        order.TouchField = (int)TouchField.Price1;
                                    }
                                    else if (StopPriceType == (int)StopPriceTypeSetting.Up)
                                    {
                                        order.TouchField = (int)TouchField.Price2;
                                    }
                                    else if (StopPriceType == (int)StopPriceTypeSetting.Trade)
                                    {
                                        order.TouchField = (int)TouchField.Price3;
                                    }
                                }
                                break;
                            // Touch once puts the argument in StopPrice as the trigger and sends
                            // DisplayPrice "0" with a trailing amount of 0 in absolute terms, so
                            // the order carries trailing fields but does not move.
                            case (int)OrderType.TouchOnce://T.i.F.

                                order.StopPrice = price;
                                order.DisplayPrice = "0";
                                order.TrailingAmount = 0;
                                order.TrailingType = (int)TrailingType.Abosolute;
                                if (side == 1) {
                                    if (StopPriceType == (int)StopPriceTypeSetting.Down)
                                    {
                                        order.TouchField = (int)TouchField.Price1;
                                    }
                                    else if (StopPriceType == (int)StopPriceTypeSetting.Up)
                                    {
                                        order.TouchField = (int)TouchField.Price3;
                                    }
                                    else if (StopPriceType == (int)StopPriceTypeSetting.Trade)
                                    {
                                        order.TouchField = (int)TouchField.Price2;
                                    }
                                }
                                else
                                {
                                    if (StopPriceType == (int)StopPriceTypeSetting.Down)
                                    {
                                        order.TouchField = (int)TouchField.Price1;
                                    }
                                    else if (StopPriceType == (int)StopPriceTypeSetting.Up)
                                    {
                                        order.TouchField = (int)TouchField.Price2;
                                    }
                                    else if (StopPriceType == (int)StopPriceTypeSetting.Trade)
                                    {
                                        order.TouchField = (int)TouchField.Price3;
                                    }
                                }
                                // TrailingField is copied only after the side and StopPriceType
                                // table has chosen TouchField, so both fields point at the same
                                // price. Moving this line above the table would copy the old
                                // value.
                                order.TrailingField = order.TouchField;
                                break;

                            // This combines the stop-limit offset with the touch-once trailing
                            // fields. For a buy at "100" with a tick setting of 3, StopPrice is
                            // "100", DisplayPrice is three ticks below, and TrailingAmount is 0.
                            case (int)OrderType.TouchGivesStopLimit: // T.i.F.Limit
                                order.StopPrice = price;
                                decimal dPrice2 = 0;
                                decimal.TryParse(price, out dPrice2);
                                int tick2 = Dispatcher.Invoke(() => intUpDown_stl_tick.Value.Value);
                                if (order.BSType == BSType.Buy)
                                {
                                    dPrice2 = Util.GetPriceByTick(this.Symbol, dPrice2, -tick2);
                                }
                                else if (order.BSType == BSType.Sell)
                                {
                                    dPrice2 = Util.GetPriceByTick(this.Symbol, dPrice2, tick2);
                                }
                                order.DisplayPrice = dPrice2.ToString();
                                order.TrailingAmount = 0;
                                order.TrailingType = (int)TrailingType.Abosolute;
                                if (side == 1)
                                {
                                    if (StopPriceType == (int)StopPriceTypeSetting.Down)
                                    {
                                        order.TouchField = (int)TouchField.Price1;
                                    }
                                    else if (StopPriceType == (int)StopPriceTypeSetting.Up)
                                    {
                                        order.TouchField = (int)TouchField.Price3;
                                    }
                                    else if (StopPriceType == (int)StopPriceTypeSetting.Trade)
                                    {
                                        order.TouchField = (int)TouchField.Price2;
                                    }
                                }
                                else
                                {
                                    if (StopPriceType == (int)StopPriceTypeSetting.Down)
                                    {
                                        order.TouchField = (int)TouchField.Price1;
                                    }
                                    else if (StopPriceType == (int)StopPriceTypeSetting.Up)
                                    {
                                        order.TouchField = (int)TouchField.Price2;
                                    }
                                    else if (StopPriceType == (int)StopPriceTypeSetting.Trade)
                                    {
                                        order.TouchField = (int)TouchField.Price3;
                                    }
                                }
                                order.TrailingField = order.TouchField;
                                break;

                            // Unlike the stop types, TOL puts the argument in DisplayPrice and
                            // leaves StopPrice empty, but it still sets the trigger and trailing
                            // fields from the same table.
                            case (int)OrderType.TOL://不加這個TOL不知道為什麼怪怪的
                                order.DisplayPrice = price;
                                order.TrailingAmount = 0;
                                order.TrailingType = (int)TrailingType.Abosolute;
                                if (side == 1)
                                {
                                    if (StopPriceType == (int)StopPriceTypeSetting.Down)
                                    {
                                        order.TouchField = (int)TouchField.Price1;
                                    }
                                    else if (StopPriceType == (int)StopPriceTypeSetting.Up)
                                    {
                                        order.TouchField = (int)TouchField.Price3;
                                    }
                                    else if (StopPriceType == (int)StopPriceTypeSetting.Trade)
                                    {
                                        order.TouchField = (int)TouchField.Price2;
                                    }
                                }
                                else
                                {
                                    if (StopPriceType == (int)StopPriceTypeSetting.Down)
                                    {
                                        order.TouchField = (int)TouchField.Price1;
                                    }
                                    else if (StopPriceType == (int)StopPriceTypeSetting.Up)
                                    {
                                        order.TouchField = (int)TouchField.Price2;
                                    }
                                    else if (StopPriceType == (int)StopPriceTypeSetting.Trade)
                                    {
                                        order.TouchField = (int)TouchField.Price3;
                                    }
                                }
                                order.TrailingField = order.TouchField;
                                break;
                        }

                        // For a group account, the order carries one SubAcctOrdData per entry in
                        // accountDatas, and the checks below decide whether the order is sent at
                        // all.
                        if (m_tradingAccount.AccountGroupType == AccountGroupType.Group)
                        {
                            int acc_count = 0;
                            bool error = false;
                            foreach (var accountData in accountDatas)
                            {
                                var subAcctOrd = new SubAcctOrdData();
                                // Disabled accounts are still added, with SendOrder false, so the
                                // list always has one entry per entry in accountDatas. Only
                                // enabled accounts count toward acc_count.
                                subAcctOrd.SendOrder = accountData.Enable;
                                subAcctOrd.SubBrokerId = accountData.BrokerID;
                                subAcctOrd.SubAccount = accountData.Account;
                                // In MultVsShare mode, a MultiplierType of "1" takes
                                // QtyOrMultiplier and any other value takes QtyOrMultiplier2.
                                // Every other group order type always uses QtyOrMultiplier.
                                if (m_tradingAccount.GrpAcctOrdType == GrpAcctOrdTypeType.MultVsShare)
                                {
                                    if (m_tradingAccount.MultiplierType == "1")
                                        subAcctOrd.QtyOrMtpl = accountData.QtyOrMultiplier;
                                    else
                                        subAcctOrd.QtyOrMtpl = accountData.QtyOrMultiplier2;
                                    // This check runs only in MultVsShare mode. One enabled
                                    // account with an OrderQty of zero or less marks the whole
                                    // order as an error, while disabled accounts with zero
                                    // quantity are ignored.
                                    if (accountData.OrderQty <= 0 && accountData.Enable == true)
                                    {
                                        error = true;
                                    }
                                }
                                else
                                {
                                    subAcctOrd.QtyOrMtpl = accountData.QtyOrMultiplier;
                                }
                                // For sells only, an account flagged ShortSell gets its own
                                // OpenClose, overriding the parent value for that leg. Buys never
                                // change a leg's OpenClose.
                                if (accountData.ShortSell == true && order.BSType == BSType.Sell)
                                {
                                    subAcctOrd.OpenClose = (OpenCloseType)1;
                                }
                                order.SubAcctOrder.Add(subAcctOrd);
                                if (accountData.Enable == true)
                                {
                                    acc_count += 1;
                                }
                            }
                            // The dialog is shown through Invoke, and ShowDialog is modal, so this
                            // worker thread waits until the user closes the quantity error dialog.
                            // It then returns without sending. The loop finishes before this test,
                            // so the error applies to the whole group.
                            if (error)
                            {
                                this.Dispatcher.Invoke(new Action(() => {
                                    DialogWindow dialog = new DialogWindow(false);
                                    dialog.txtBlock1.Text = I4Framework.Func.GetResource("OrderError.k-24", "下单数量错误").ToString();
                                    dialog.Owner = Window.GetWindow(this);
                                    dialog.btn_no.Visibility = Visibility.Hidden;
                                    dialog.ShowDialog();
                                }));
                                return;
                            }
                            // A group with every account disabled sends nothing. This case is only
                            // logged at debug level, with no dialog.
                            if(acc_count == 0)
                            {
                                commonLogs.Debug($"[NewOrder] 群組帳號 acc_count={acc_count} --> 不下單");
                                return;
                            }
                        }

                        // Chasing, from OrderSetting.EnableChase, applies to every order type
                        // except Marketable and Stop, including types that the price switch above
                        // left without a price.
                        if (orderType != (int)OrderType.Marketable && orderType != (int)OrderType.Stop)
                            order.AutoAdditional = OrderSetting.EnableChase;

                        // uid selects strategy handling. Spread symbols skip this block entirely,
                        // so for them the parent is sent as a plain order. The follow-up switch
                        // after sending does not test IsSpread.
                        if (uid != "" && IsSpread == false)
                        {
                            if (!String.IsNullOrEmpty(ATM_Strategy))
                            {
                                switch (ATM_Strategy)
                                {
                                    // Case "1" puts the parent in an OTOID contingent group named
                                    // by uid. The stop or trailing-stop child is built after
                                    // sending, in the second switch.
                                    case "1": // 策略單
                                        order.GroupID = "OTOID=" + uid;
                                        order.GroupType = (int)GroupType.Contingent;
                                        break;
                                    case "2": // 策略單
                                        order.GroupID = "OTOSID=" + uid;
                                        order.GroupType = (int)GroupType.SubContingent;
                                        break;
                                    case "3": // 策略單
                                        // Case "3" only adds ExtCommands to the parent. The ladder
                                        // legs are built after sending.
                                        order.ExtCommands = "FitOrderFreq=1";
                                        break;
                                    case "4": // 策略單
                                        // Case "4" turns the parent into a forced buy below the
                                        // entered price. The matching sell above it is sent after
                                        // the parent. Both legs share the uid in an OCOs group,
                                        // whose spread is ATM_Gamma_Tick.
                                        order.GroupID = "OCOID=" + uid;
                                        order.GroupType = (int)GroupType.OCOs;
                                        // ChasePrice is built as text: with ATM_Gamma_Tick 2 and
                                        // ATM_Gamma_Time 5 it reads "2|1|5|L|HIT".
                                        order.ChasePrice = viewModel.ATM_Gamma_Tick + "|1|" + viewModel.ATM_Gamma_Time + "|L|HIT";
                                        order.ExtCommands = "OCOsDiff=" + viewModel.ATM_Gamma_Tick;
                                        order.BSType = BSType.Buy;
                                        decimal price4 = 0;
                                        decimal.TryParse(price, out price4);
                                        // The buy is priced from the price argument, not from
                                        // DisplayPrice. With price "100" and a gamma tick of 2,
                                        // DisplayPrice becomes GetPriceByTick(100, -2), two ticks
                                        // below 100, and the sell leg later becomes two ticks
                                        // above.
                                        price4 = Util.GetPriceByTick(this.Symbol, price4, -viewModel.ATM_Gamma_Tick);
                                        order.DisplayPrice = price4.ToString();
                                        break;
                                    default:
                                        break;
                                }
                            }
                            else
                            {
                                // With a uid but no strategy code, the order is not sent. It is
                                // stored by account, broker and symbol under an OCO group ID, its
                                // quantity is added to the price ladder shown in the grid, and the
                                // method returns.
                                order.GroupType = (int)Puzzle.Predefine.Domains.Services.Order.GroupType.OCO;
                                order.GroupID = "OCOID=" + uid;
                                // For account "A", broker "B" and symbol "S", the key is "A,B,S".
                                // All OCO dictionaries use this same key, so changing the format
                                // here alone would leave entries that the other lookups cannot
                                // find.
                                string key_oco = account + "," + brokerId + "," + this.Symbol;
                                if (!dict_oco_order.ContainsKey(key_oco))
                                {
                                    List<OrderData> lst = new List<OrderData>();
                                    dict_oco_order[key_oco] = lst;
                                }
                                dict_oco_order[key_oco].Add(order);
                                // The price key starts at 0. StopPrice is parsed first, then
                                // DisplayPrice, so when both parse, DisplayPrice wins. A market
                                // order with neither set is grouped at price 0.
                                decimal dPrice_oco = 0;
                                if (order.StopPrice != null && order.StopPrice != "")
                                    decimal.TryParse(order.StopPrice, out dPrice_oco);
                                if (order.DisplayPrice != null && order.DisplayPrice != "")
                                    decimal.TryParse(order.DisplayPrice, out dPrice_oco);
                                if (order.BSType == BSType.Buy)
                                {
                                    if (!dict_oco_buy.ContainsKey(key_oco))
                                    {
                                        Dictionary<decimal, int> dic = new Dictionary<decimal, int>();
                                        dict_oco_buy[key_oco] = dic;
                                    }
                                    if (!dict_oco_buy[key_oco].ContainsKey(dPrice_oco))
                                    {
                                        dict_oco_buy[key_oco][dPrice_oco] = 0;
                                    }
                                    // Quantities add up per price. Two buys of 3 and 2 at price
                                    // 100 under the same key leave dict_oco_buy[key][100] at 5,
                                    // while the two orders stay as separate entries in
                                    // dict_oco_order.
                                    dict_oco_buy[key_oco][dPrice_oco] += order.OrderQty;
                                }
                                else if (order.BSType == BSType.Sell)
                                {
                                    if (!dict_oco_sell.ContainsKey(key_oco))
                                    {
                                        Dictionary<decimal, int> dic = new Dictionary<decimal, int>();
                                        dict_oco_sell[key_oco] = dic;
                                    }
                                    if (!dict_oco_sell[key_oco].ContainsKey(dPrice_oco))
                                    {
                                        dict_oco_sell[key_oco][dPrice_oco] = 0;
                                    }
                                    dict_oco_sell[key_oco][dPrice_oco] += order.OrderQty;
                                }
                                // The grid is refreshed after the dictionaries change. The
                                // explicit ClearATMStrategyUID call and the return skip sending,
                                // and the finally block runs the clear again.
                                UpdateBidAskGrid();
                                ClearATMStrategyUID();
                                return;
                            }
                        }

                        // This callback takes the message it is given and shows it in a modal
                        // dialog on the UI thread. Invoke blocks the thread that raises the
                        // callback until the dialog is closed.
                        order.OnErrorCallback = (message) => {
                            this.Dispatcher.Invoke(new Action(() => {
                                DialogWindow dialog_error = new DialogWindow(false);
                                dialog_error.Owner = Window.GetWindow(this);
                                dialog_error.txtBlock1.Text = message;
                                dialog_error.checkBox.Visibility = Visibility.Hidden;
                                dialog_error.btn_no.Visibility = Visibility.Hidden;
                                dialog_error.ShowDialog();
                            }));
                        };
                        // For market orders, TradeAPI.GetNoMktTransByOrderMatrix decides whether
                        // the order may go out at all. A false result ends the call silently, with
                        // no log. A true result sets UserKey1 to "DoNotGetNoMktTransByOrderMatrix"
                        // before sending.
                        if (order.OrderType == OrderType.Marketable)
                        {
                            bool canSend = TradeAPI.GetNoMktTransByOrderMatrix(order);
                            if (!canSend)
                            {
                                return;
                            }
                            else
                            {
                                order.UserKey1 = "DoNotGetNoMktTransByOrderMatrix";
                            }
                        }
                        try
                        {
                            // The confirm window is optional. It is shown only when the
                            // FlashOrderBox section of user_setting_file holds exactly "1", and a
                            // missing entry reads as "0".
                            string ShowOrderConfirmWindow = Util.ReadString("FlashOrderBox", "ShowOrderConfirmWindow", "0", user_setting_file, "utf-8", 1024);
                            bool bCancel = false;
                            if (ShowOrderConfirmWindow == "1")
                            {
                                // The whole confirm step runs on the UI thread through Invoke,
                                // which waits for the modal window, so the worker resumes only
                                // after the user answers.
                                Dispatcher.Invoke(new Action(() => {
                                    I4Framework.Func.SystemLogger(LogStatus.System, this, $"[NewOrder] ShowOrderConfirmWindow={ShowOrderConfirmWindow}");
                                    string Side = "";
                                    if (order.BSType == BSType.Buy)
                                    {
                                        Side = I4Framework.Func.GetResource("FlashOrderBox.Bid", "买").ToString();
                                    }
                                    else
                                    {
                                        Side = I4Framework.Func.GetResource("FlashOrderBox.Ask", "卖").ToString();
                                    }
                                    // The position text shown comes from the combobox's current
                                    // selection, not from the positionEffect argument this order
                                    // was built with.
                                    string posEffect = (combobox_PositionEffect.SelectedItem as ComboBoxItem).Content.ToString();
                                    string price0 = "";
                                    decimal dPrice;
                                    // The price shown is DisplayPrice whenever it parses as a
                                    // number. When it does not, all three remaining branches show
                                    // the same market label, whatever the order type.
                                    if (decimal.TryParse(order.DisplayPrice, out dPrice))
                                    {
                                        price0 = order.DisplayPrice;
                                    }
                                    else if (order.OrderType == OrderType.Stop)
                                    {
                                        price0 = I4Framework.Func.GetResource("FlashOrderBox.Market", "市价").ToString();
                                    }
                                    else if (order.OrderType == OrderType.Marketable)
                                    {
                                        price0 = I4Framework.Func.GetResource("FlashOrderBox.Market", "市价").ToString();
                                    }
                                    else
                                    {
                                        price0 = I4Framework.Func.GetResource("FlashOrderBox.Market", "市价").ToString();
                                    }

                                    string stopPrice = "";
                                    if (decimal.TryParse(order.StopPrice, out dPrice))
                                    {
                                        stopPrice = order.StopPrice;
                                    }
                                    string touchPrice = "";
                                    if (decimal.TryParse(order.TouchPrice, out dPrice))
                                    {
                                        touchPrice = order.TouchPrice;
                                    }
                                    // In group mode, the confirmed quantity is the sum of OrderQty
                                    // over enabled accounts, not the qty argument. Three enabled
                                    // accounts with 1, 2 and 2 show 5.
                                    int total_qty = 0;
                                    if (m_tradingAccount.AccountGroupType == AccountGroupType.Group)
                                    {
                                        foreach (var accountData in accountDatas)
                                        {
                                            if (accountData.Enable == true)
                                            {
                                                total_qty += accountData.OrderQty;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        total_qty = order.OrderQty;
                                    }

                                    OrderConfirmWindow dialog = new OrderConfirmWindow(m_tradingAccount, order.Symbol, Side, posEffect, price0, stopPrice, touchPrice, total_qty, this, null);
                                    // Only one extra column is opened. A stop price takes
                                    // priority, and the touch price column widens only when no
                                    // stop price parsed.
                                    if (!string.IsNullOrEmpty(stopPrice) || (!string.IsNullOrEmpty(touchPrice)))
                                    {
                                        if (!string.IsNullOrEmpty(stopPrice))
                                        {
                                            dialog.col_stopPrice1.Width = new GridLength(20.0);
                                            dialog.col_stopPrice2.Width = new GridLength(1.0, GridUnitType.Star);
                                        }
                                        else if (!string.IsNullOrEmpty(touchPrice))
                                        {
                                            dialog.col_touchPrice1.Width = new GridLength(20.0);
                                            dialog.col_touchPrice2.Width = new GridLength(1.0, GridUnitType.Star);
                                        }
                                    }
                                    I4Framework.Func.SystemLogger(LogStatus.System, this, $"[NewOrder] OrderConfirmWindow ShowDialog...");
                                    dialog.ShowDialog();
                                    // DialogResult is null when the window closes without a
                                    // result, and that counts as a cancel just like false.
                                    if (dialog.DialogResult == null || dialog.DialogResult == false)
                                    {
                                        I4Framework.Func.SystemLogger(LogStatus.System, this, $"[NewOrder] OrderConfirmWindow DialogResult=false --> return");
                                        bCancel = true;
                                        // This return leaves only the lambda passed to Invoke.
                                        // bCancel carries the cancel back to the worker, which
                                        // checks it right after Invoke returns.
                                        return;
                                    }
                                }));
                                if (bCancel)
                                    return;
                            }
                        }
                        catch (Exception e3)
                        {
                            // Any exception while reading the setting or showing the window is
                            // logged, and the order is not sent.
                            commonLogs.Error($"{e3.Message}{Environment.NewLine}{e3.StackTrace}");
                            return;
                        }
                        // Defaults to allowing the send, so orders that skip the cost check go
                        // through. The field is shared, so orders on separate threads take the
                        // check one at a time under a lock.
                        bool tradeCostOk;
                        lock (tradeCostLock)
                        {
                        checkTradeCostResult = true;
                        // The cost check runs only when CheckTradeCost is "1" and the order is a
                        // sell. An empty UserOrderID from DoCheckTradeCost means there is nothing
                        // to wait for, so checkTradeCostResult stays true and the order goes out.
                        if(CheckTradeCost == "1" && order.BSType == BSType.Sell)
                        {
                            string UserOrderID = TradeAPI.DoCheckTradeCost(order);
                            if (!string.IsNullOrEmpty(UserOrderID))
                            {
                                // The timer fires CheckTradeCostTimeout once, 5000 ms from now,
                                // with UserOrderID as its state; a period of 0 disables repeats.
                                // The timer is stored under that ID in dict_timer.
                                System.Threading.Timer timer = new System.Threading.Timer(CheckTradeCostTimeout, UserOrderID, 5000, 0);
                                dict_timer[UserOrderID] = timer;
                                checkTradeCostResult = false;
                                // The loading overlay is shown, and the view is disabled through
                                // BeginInvoke, so the worker does not wait for the UI thread
                                // before it starts blocking.
                                viewModel.LoadingVisibility = Visibility.Visible;
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                {
                                    this.IsEnabled = false;
                                }));
                                // Reset clears any signal left over from an earlier check, so
                                // WaitOne blocks until Done is set again. The thread holds
                                // tradeCostLock while it waits, so other sell orders queue behind
                                // it.
                                Done.Reset();
                                Done.WaitOne();
                            }
                        }
                        // The result is copied into a local while the lock is still held, because
                        // the next thread to enter resets the shared field to true.
                        tradeCostOk = checkTradeCostResult;
                        }
                        if (!tradeCostOk)
                        {
                            ClearATMStrategyUID();
                            return;
                        }
                        // The parent is sent here. Every later step only builds follow-up orders
                        // and never recalls this one, even if a follow-up fails or hits a price
                        // limit.
                        TradeAPI.SendOrder(order);
                        // order2 starts as a copy of the parent made after sending, so it inherits
                        // GroupID, GroupType, ExtCommands, price and OpenClose unless a case below
                        // overwrites them.
                        OrderData order2 = CopyOrderData(order);
                        // Follow-up orders need both a uid and a strategy code. This test does not
                        // check IsSpread, so a spread order with a uid can still receive them.
                        if (uid != "" && !String.IsNullOrEmpty(ATM_Strategy))
                        {
                            switch (ATM_Strategy)
                            {
                                case "1": // 策略單
                                    // atm1 picks the type of stop child: 1 for a fixed stop and 2
                                    // for a trailing stop. Any other value sends no child for case
                                    // "1".
                                    if (atm1 == 1)
                                    {
                                        order2.Synthetic = 1;
                                        order2.OrderType = OrderType.Stop;
                                        // The time in force comes from the synthetic order type
                                        // matrix entry for STOP. The first match in the fixed
                                        // order ROD, IOC, FOK, GTC, GTD, OPG, GIS, TFXQ wins. If
                                        // the entry is missing or matches none, the parent's time
                                        // in force is kept.
                                        if (dict_orderTypeMatrix_synthetic.ContainsKey("STOP"))
                                        {
                                            List<string> stopTifs = dict_orderTypeMatrix_synthetic["STOP"];
                                            if (stopTifs.Contains("ROD"))
                                            {
                                                order2.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                                            }
                                            else if (stopTifs.Contains("IOC"))
                                            {
                                                order2.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.IOC;
                                            }
                                            else if (stopTifs.Contains("FOK"))
                                            {
                                                order2.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.FOK;
                                            }
                                            else if (stopTifs.Contains("GTC"))
                                            {
                                                order2.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.GTC;
                                            }
                                            else if (stopTifs.Contains("GTD"))
                                            {
                                                order2.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.GTD;
                                            }
                                            else if (stopTifs.Contains("OPG"))
                                            {
                                                order2.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.OPG;
                                            }
                                            else if (stopTifs.Contains("GIS"))
                                            {
                                                order2.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.GIS;
                                            }
                                            else if (stopTifs.Contains("TFXQ"))
                                            {
                                                order2.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.TFXQ;
                                            }
                                        }
                                        int StopLoss = viewModel.ATM_StopLoss;
                                        if (order.BSType == BSType.Buy)
                                        {
                                            order2.BSType = BSType.Sell;
                                            // The stop is sent as text relative to the fill, on
                                            // the opposite side. With an ATM_StopLoss of 5, a buy
                                            // parent gets a sell child with StopPrice "FILLED-5T",
                                            // and a sell parent gets a buy child with "FILLED+5T".
                                            // This also overwrites the captured price variable.
                                            price = $"FILLED-{StopLoss}T";
                                        }
                                        else
                                        {
                                            order2.BSType = BSType.Buy;
                                            price = $"FILLED+{StopLoss}T";
                                        }
                                        order2.DisplayPrice = "";
                                        order2.StopPrice = price;
                                        order2.TouchPrice = "";
                                        // The position effect is mapped again from the child's
                                        // side, so code 401 gives a sell child Open and a buy
                                        // child CloseToday. Codes 10 and 11 and any other value
                                        // keep OpenClose as copied from the parent.
                                        if (this.Symbol.StartsWith("TC.F") || this.Symbol.StartsWith("TC.O"))
                                        {
                                            switch (positionEffect)
                                            {
                                                case 0: // New
                                                    order2.OpenClose = OpenCloseType.Open;
                                                    break;
                                                case 1: // Close
                                                    order2.OpenClose = OpenCloseType.Close;
                                                    break;
                                                case 4: // Club close today
                                                    order2.OpenClose = OpenCloseType.CloseToday;
                                                    break;
                                                case 5: // Exchange close today
                                                    order2.OpenClose = OpenCloseType.CloseToday_Exchange;
                                                    break;
                                                case 401: // 當沖平倉
                                                    if (order2.BSType == BSType.Sell)
                                                        order2.OpenClose = OpenCloseType.Open;
                                                    else
                                                        order2.OpenClose = OpenCloseType.CloseToday;
                                                    break;
                                                case 2: // CoveredClose
                                                    order2.OpenClose = OpenCloseType.CoveredClose;
                                                    break;
                                                case 3: // NakedClose
                                                    order2.OpenClose = OpenCloseType.NakedClose;
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                        TradeAPI.SendOrder(order2); //1:1停損
                                    }
                                    else if (atm1 == 2)
                                    {
                                        // The trailing child uses the same FILLED-relative stop
                                        // text as the fixed stop, but as a synthetic TouchedStop
                                        // that trails by ATM_TrackStep ticks.
                                        if (order.BSType == BSType.Buy)
                                        {
                                            order2.BSType = BSType.Sell;
                                            order2.StopPrice = $"FILLED-{viewModel.ATM_StopLoss}T";
                                        }
                                        else
                                        {
                                            order2.BSType = BSType.Buy;
                                            order2.StopPrice = $"FILLED+{viewModel.ATM_StopLoss}T";
                                        }
                                        order2.Synthetic = 1;
                                        order2.OrderType = OrderType.TouchedStop;
                                        order2.TrailingField = 1;//Last
                                        order2.TrailingType = 3;//Ticks
                                        // With an ATM_TrackStep of 4, the stop follows the
                                        // trailing field by four ticks.
                                        order2.TrailingAmount = viewModel.ATM_TrackStep;
                                        // The time in force is chosen from the TSTOP entry in the
                                        // same way as for STOP, in the order ROD, IOC, FOK, GTC,
                                        // GTD, OPG, GIS, TFXQ.
                                        if (dict_orderTypeMatrix_synthetic.ContainsKey("TSTOP"))
                                        {
                                            List<string> trailingStopTifs = dict_orderTypeMatrix_synthetic["TSTOP"];
                                            if (trailingStopTifs.Contains("ROD"))
                                            {
                                                order2.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                                            }
                                            else if (trailingStopTifs.Contains("IOC"))
                                            {
                                                order2.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.IOC;
                                            }
                                            else if (trailingStopTifs.Contains("FOK"))
                                            {
                                                order2.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.FOK;
                                            }
                                            else if (trailingStopTifs.Contains("GTC"))
                                            {
                                                order2.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.GTC;
                                            }
                                            else if (trailingStopTifs.Contains("GTD"))
                                            {
                                                order2.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.GTD;
                                            }
                                            else if (trailingStopTifs.Contains("OPG"))
                                            {
                                                order2.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.OPG;
                                            }
                                            else if (trailingStopTifs.Contains("GIS"))
                                            {
                                                order2.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.GIS;
                                            }
                                            else if (trailingStopTifs.Contains("TFXQ"))
                                            {
                                                order2.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.TFXQ;
                                            }
                                        }
                                        if (this.Symbol.StartsWith("TC.F") || this.Symbol.StartsWith("TC.O"))
                                        {
                                            switch (positionEffect)
                                            {
                                                case 0: // New
                                                    order2.OpenClose = OpenCloseType.Open;
                                                    break;
                                                case 1: // Close
                                                    order2.OpenClose = OpenCloseType.Close;
                                                    break;
                                                case 4: // Club close today
                                                    order2.OpenClose = OpenCloseType.CloseToday;
                                                    break;
                                                case 5: // Exchange close today
                                                    order2.OpenClose = OpenCloseType.CloseToday_Exchange;
                                                    break;
                                                case 401: // 當沖平倉
                                                    if (order2.BSType == BSType.Sell)
                                                        order2.OpenClose = OpenCloseType.Open;
                                                    else
                                                        order2.OpenClose = OpenCloseType.CloseToday;
                                                    break;
                                                case 2: // CoveredClose
                                                    order2.OpenClose = OpenCloseType.CoveredClose;
                                                    break;
                                                case 3: // NakedClose
                                                    order2.OpenClose = OpenCloseType.NakedClose;
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                        TradeAPI.SendOrder(order2); //1:1停損
                                    }
                                    break;
                                case "2": // 策略單
                                    // Case "2" is a grid. It sends ATM_CycleCount limit legs in an
                                    // OTOSID group, and only when the parent was not a market
                                    // order. A count of zero or less sends no legs.
                                    if (order.OrderType != OrderType.Marketable)
                                    {
                                        order2.GroupID = "OTOSID=" + uid;
                                        order2.GroupType = (int)GroupType.SubContingent;
                                        order2.Synthetic = 0;
                                        order2.OrderType = OrderType.Limit;
                                        order2.TimeInForce = Puzzle.Predefine.Enum.Services.Order.TimeInForce.ROD;
                                        int ATM_CycleCount = viewModel.ATM_CycleCount;
                                        // tmpPrice starts from the price argument and carries over
                                        // between iterations, so with fixed prices each leg is
                                        // offset from the previous leg's price, not from the
                                        // parent's.
                                        decimal.TryParse(price, out decimal tmpPrice);
                                        bool flagOverLimit = false;
                                        // If a limit string does not parse, TryParse leaves 0, and
                                        // the positive-value tests below then skip that limit.
                                        decimal uLimit = -1; decimal.TryParse(this.strUpperLimitPrice, out uLimit);
                                        decimal lLimit = -1; decimal.TryParse(this.strLowerLimitPrice, out lLimit);
                                        int j = 1;
                                        while (j <= ATM_CycleCount)
                                        {
                                            // Each pass copies the previous leg and flips its
                                            // side, so the legs alternate. A buy parent at 100
                                            // with an up setting of 3 and a down setting of 2
                                            // gives a sell three ticks above 100, then a buy two
                                            // ticks below that, then a sell three ticks above
                                            // again.
                                            order2 = CopyOrderData(order2);
                                            // The quantity is reset to the parent's each pass, so
                                            // every grid leg has the same size.
                                            order2.OrderQty = order.OrderQty;
                                            if (order2.BSType == BSType.Buy)
                                            {
                                                order2.BSType = BSType.Sell;
                                                // With trigger type 0, DisplayPrice is a fixed
                                                // number stepped from tmpPrice. With any other type,
                                                // it is text relative to the fill, such as
                                                // "FILLED+3T", and tmpPrice stays at the parsed
                                                // price for the limit check.
                                                if (this.ATM_Strategy2_TriggerPriceType == 0)
                                                {
                                                    tmpPrice = GetPriceByTick(order2.Symbol, tmpPrice, viewModel.ATM_UpParam);
                                                    order2.DisplayPrice = tmpPrice.ToString();
                                                }
                                                else
                                                {
                                                    order2.DisplayPrice = $"FILLED+{viewModel.ATM_UpParam}T";
                                                }
                                            }
                                            else
                                            {
                                                order2.BSType = BSType.Buy;
                                                if (this.ATM_Strategy2_TriggerPriceType == 0)
                                                {
                                                    tmpPrice = GetPriceByTick(order2.Symbol, tmpPrice, -viewModel.ATM_DownParam);
                                                    order2.DisplayPrice = tmpPrice.ToString();
                                                }
                                                else
                                                {
                                                    order2.DisplayPrice = $"FILLED-{viewModel.ATM_DownParam}T";
                                                }
                                            }
                                            // A leg is over the limit when its price is above a
                                            // positive upper limit or below a positive lower
                                            // limit. The flag never clears, so the first breach
                                            // ends the loop.
                                            if (uLimit != long.MinValue && uLimit > 0 && tmpPrice > uLimit)
                                            {
                                                flagOverLimit = true;
                                            }
                                            if (lLimit != long.MinValue && lLimit > 0 && tmpPrice < lLimit)
                                            {
                                                flagOverLimit = true;
                                            }
                                            // The stop and touch prices copied from the parent are
                                            // cleared so each grid leg is a plain limit order.
                                            order2.StopPrice = "";
                                            order2.TouchPrice = "";
                                            if (this.Symbol.StartsWith("TC.F") || this.Symbol.StartsWith("TC.O"))
                                            {
                                                switch (positionEffect)
                                                {
                                                    case 0: // New
                                                        order2.OpenClose = OpenCloseType.Open;
                                                        break;
                                                    case 1: // Close
                                                        order2.OpenClose = OpenCloseType.Close;
                                                        break;
                                                    case 4: // Club close today
                                                        order2.OpenClose = OpenCloseType.CloseToday;
                                                        break;
                                                    case 5: // Exchange close today
                                                        order2.OpenClose = OpenCloseType.CloseToday_Exchange;
                                                        break;
                                                    case 401: // 當沖平倉
                                                        if (order2.BSType == BSType.Sell)
                                                            order2.OpenClose = OpenCloseType.Open;
                                                        else
                                                            order2.OpenClose = OpenCloseType.CloseToday;
                                                        break;
                                                    case 2: // CoveredClose
                                                        order2.OpenClose = OpenCloseType.CoveredClose;
                                                        break;
                                                    case 3: // NakedClose
                                                        order2.OpenClose = OpenCloseType.NakedClose;
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }
                                            // When a leg breaches a limit, that leg is not sent
                                            // and the loop stops. Legs sent in earlier passes stay
                                            // live. The warning uses BeginInvoke, so the worker
                                            // returns without waiting for the dialog.
                                            if (flagOverLimit)
                                            {
                                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                                {
                                                    DialogWindow dialog_error_limit = new DialogWindow(false);
                                                    dialog_error_limit.Width = 300;
                                                    var window1 = Window.GetWindow(Window.GetWindow(this));
                                                    if (window1 != null)
                                                    {
                                                        dialog_error_limit.Owner = window1;
                                                    }
                                                    else
                                                    {
                                                        dialog_error_limit.Owner = Application.Current.MainWindow;
                                                    }
                                                    dialog_error_limit.txtBlock1.Text = I4Framework.Func.GetResource("FlashOrderBox.Error.2", "网格策略价格超过涨跌停限制").ToString();
                                                    dialog_error_limit.checkBox.Visibility = Visibility.Hidden;
                                                    dialog_error_limit.btn_no.Visibility = Visibility.Hidden;
                                                    dialog_error_limit.ShowDialog();
                                                }));

                                                ClearATMStrategyUID();
                                                return;
                                            }
                                            else
                                            {
                                                TradeAPI.SendOrder(order2); //網格1
                                            }
                                            j++;
                                        }
                                    }
                                    break;
                                case "3": // 策略單
                                    // Case "3" is a ladder. It sends ATM_Count legs on the same
                                    // side as the parent, each one further from the entered price,
                                    // and only for non-market orders.
                                    if (order.OrderType != OrderType.Marketable && viewModel.ATM_Count > 0)
                                    {
                                        bool flagOverLimit = false;
                                        decimal uLimit = -1; decimal.TryParse(this.strUpperLimitPrice, out uLimit);
                                        decimal lLimit = -1; decimal.TryParse(this.strLowerLimitPrice, out lLimit);
                                        int i = 1;
                                        while (i <= viewModel.ATM_Count)
                                        {
                                            order2 = CopyOrderData(order2);
                                            order2.OrderQty = order.OrderQty;
                                            decimal tmpPrice;
                                            tmpPrice = default(decimal);
                                            // Every leg is priced again from the price argument,
                                            // not from the previous leg, so leg i moves i times
                                            // ATM_Gear ticks from the entered price.
                                            decimal.TryParse(price, out tmpPrice);
                                            if (viewModel.ATM_Gear > 0)
                                            {
                                                // Buys step down and sells step up. For a sell at
                                                // 100 with a gear of 2, leg 3 takes six upward
                                                // steps, and a buy would take six downward steps.
                                                int tg = viewModel.ATM_Gear;
                                                if (order.BSType == BSType.Buy)
                                                {
                                                    tg = -viewModel.ATM_Gear * i;
                                                }
                                                else
                                                {
                                                    tg = viewModel.ATM_Gear * i;
                                                }
                                                decimal tmpPrice2 = tmpPrice;
                                                if (tg > 0)
                                                {
                                                    while (tg > 0)
                                                    {
                                                        // The tick size is looked up again at each step for
                                                        // the current price. Element 1 is the step used
                                                        // going up and element 0 the step used going down,
                                                        // so a ladder that crosses a price band changes its
                                                        // step size there.
                                                        var list_tickSize = Util.GetPriceTickSize2(order2.Symbol, tmpPrice2);
                                                        tmpPrice2 += list_tickSize[1];
                                                        // If a step would pass a positive limit, stepping
                                                        // stops. tmpPrice keeps the last price still inside
                                                        // the limit, but the flag set here stops this leg
                                                        // from being sent.
                                                        if (uLimit != long.MinValue && uLimit > 0 && tmpPrice2 > uLimit)
                                                        {
                                                            flagOverLimit = true;
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            tmpPrice = tmpPrice2;
                                                        }
                                                        tg--;
                                                    }
                                                }
                                                else if (tg < 0)
                                                {
                                                    while (tg < 0)
                                                    {
                                                        var list_tickSize = Util.GetPriceTickSize2(order2.Symbol, tmpPrice2);
                                                        tmpPrice2 -= list_tickSize[0];
                                                        if (lLimit != long.MinValue && lLimit > 0 && tmpPrice2 < lLimit)
                                                        {
                                                            flagOverLimit = true;
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            tmpPrice = tmpPrice2;
                                                        }
                                                        tg++;
                                                    }
                                                }
                                            }
                                            // When ATM_Gear is zero or less, no stepping happens
                                            // and every leg is priced at the entered price.
                                            order2.DisplayPrice = tmpPrice.ToString();
                                            // Extra volume grows with the leg number. With a
                                            // parent quantity of 1 and an add volume of 1, legs 1,
                                            // 2 and 3 get 2, 3 and 4. Spread symbols use
                                            // ATM_AddVolume2 instead.
                                            if (viewModel.ATM_Enable_AddVolume == true)
                                            {
                                                if (IsSpread)
                                                    order2.OrderQty += viewModel.ATM_AddVolume2 * i;
                                                else
                                                    order2.OrderQty += viewModel.ATM_AddVolume * i;
                                            }
                                            order.ExtCommands = "FitOrderFreq=1"; // 完全調整
                                            if (this.Symbol.StartsWith("TC.F") || this.Symbol.StartsWith("TC.O"))
                                            {
                                                switch (positionEffect)
                                                {
                                                    case 0: // New
                                                        order2.OpenClose = OpenCloseType.Open;
                                                        break;
                                                    case 1: // Close
                                                        order2.OpenClose = OpenCloseType.Close;
                                                        break;
                                                    case 4: // Club close today
                                                        order2.OpenClose = OpenCloseType.CloseToday;
                                                        break;
                                                    case 5: // Exchange close today
                                                        order2.OpenClose = OpenCloseType.CloseToday_Exchange;
                                                        break;
                                                    case 401: // 當沖平倉
                                                        if (order2.BSType == BSType.Sell)
                                                            order2.OpenClose = OpenCloseType.Open;
                                                        else
                                                            order2.OpenClose = OpenCloseType.CloseToday;
                                                        break;
                                                    case 2: // CoveredClose
                                                        order2.OpenClose = OpenCloseType.CoveredClose;
                                                        break;
                                                    case 3: // NakedClose
                                                        order2.OpenClose = OpenCloseType.NakedClose;
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }
                                            // A breach stops the ladder at this leg, and the legs
                                            // already sent stay live. The ladder uses its own
                                            // warning text, separate from the grid's.
                                            if (flagOverLimit)
                                            {
                                                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                                {
                                                    DialogWindow dialog_error_limit = new DialogWindow(false);
                                                    dialog_error_limit.Width = 300;
                                                    var window1 = Window.GetWindow(Window.GetWindow(this));
                                                    if (window1 != null)
                                                    {
                                                        dialog_error_limit.Owner = window1;
                                                    }
                                                    else
                                                    {
                                                        dialog_error_limit.Owner = Application.Current.MainWindow;
                                                    }
                                                    dialog_error_limit.txtBlock1.Text = I4Framework.Func.GetResource("FlashOrderBox.Error.1", "铺价委托价格超过涨跌停限制").ToString();
                                                    dialog_error_limit.checkBox.Visibility = Visibility.Hidden;
                                                    dialog_error_limit.btn_no.Visibility = Visibility.Hidden;
                                                    dialog_error_limit.ShowDialog();
                                                }));
                                                ClearATMStrategyUID();
                                                return;
                                            }
                                            else
                                            {
                                                TradeAPI.SendOrder(order2); //網格
                                            }
                                            i++;
                                        }
                                    }
                                    break;
                                case "4":
                                    {
                                        // Case "4" sends the sell half of the pair. Its price is
                                        // GetPriceByTick(price, ATM_Gamma_Tick) from the price
                                        // argument, mirroring the buy that was moved down by the
                                        // same number of ticks. The group ID and ChasePrice are
                                        // copied from the parent.
                                        if (order.OrderType != OrderType.Marketable)
                                        {
                                            order2.ExtCommands = "OCOsDiff=" + viewModel.ATM_Gamma_Tick;
                                            order2.BSType = BSType.Sell;
                                            decimal price2 = 0;
                                            decimal.TryParse(price, out price2);
                                            price2 = Util.GetPriceByTick(this.Symbol, price2, viewModel.ATM_Gamma_Tick);
                                            order2.DisplayPrice = price2.ToString();
                                            TradeAPI.SendOrder(order2);
                                        }
                                        break;
                                    }
                                default:
                                    break;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Exceptions from building, confirming, the cost check or sending are
                        // logged here. Follow-up orders not yet sent when the exception occurred
                        // are not sent, while any order already sent stays sent.
                        commonLogs.Error(this, e);
                    }

                }
                catch (Exception e)
                {
                    // This catches exceptions from the early guards, for example reading
                    // SelectedAccount, and logs them the same way.
                    commonLogs.Error(this, e);
                }
                finally
                {
                    // This runs on every exit, including the early returns and the parked OCO
                    // path, so every return above also ends with this call.
                    ClearATMStrategyUID();
                }
            });
            // The thread starts at once and is not joined or stored, so nothing later in the
            // program can wait for this order to finish.
            thread.Start();
        }

    }
}
