/*
 * Closes one position: quotes for its symbol keep bid and ask current, the user picks side,
 * quantity, chase ticks and time-in-force, and one of three buttons sends a close order through
 * TradeAPI.NewOrder2. ClosePosition routes by symbol prefix to CloseStockPosition or
 * CloseFutureOptionPosition, which fill a new COM order object, send it and show a dialog on a
 * negative return code. In CloseFutureOptionPosition a sell-side close may instead be parked under
 * an id from a trade-cost check with a five-second timer, until the result message or the timeout
 * prompt calls ContinueSendOrder. The matrix, parked orders and timers live in static dictionaries
 * shared by all open windows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Runtime.InteropServices;
using I4Framework;
using TCoreAPI;
using TCTradeWrapperAPILib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;

namespace Order
{
    /// <summary>
    /// ClosePositionWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ClosePositionWindow : Window
    {
        /// <summary>
        /// Source of the order-type matrix and of every NewOrder2 submission. Both close builders
        /// test it for null before sending, and CloseStockPosition then forwards the order as a
        /// framework message instead.
        /// </summary>
        TCTradeWrapperAPILib.CTCTradeAPIEx TradeAPI;
        /// <summary>
        /// Handed to SubSymbol and UnSubSymbol for pdata.Symbol. The constructor subscribes inline
        /// when it is set and on a background thread when it is null.
        /// </summary>
        TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI;
        /// <summary>
        /// The position this window closes. It is the window's DataContext, the quote handler
        /// writes Bid and Ask into it, and the close path reads Symbol, Account, BrokerID and the
        /// available and covered quantities from it.
        /// </summary>
        PositionData pdata;
        /// <summary>
        /// View model for the bid/ask button grid. SetButton writes BidQty, AskQty, the chase
        /// captions and their visibility, and the quote handler copies Bid and Ask here after
        /// writing them to pdata.
        /// </summary>
        ClosePositionWindowData closeData;

        /// <summary>
        /// These dictionaries are static, so every open close-position window shares them.
        /// </summary>
        static Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();
        /// <summary>
        /// Orders parked while a trade-cost check is pending, keyed by the id that DoCheckTradeCost
        /// returned. CloseFutureOptionPosition adds an entry and ContinueSendOrder removes it just
        /// before sending.
        /// </summary>
        public static Dictionary<string, TCTradeWrapperAPILib.NOPFutOpt> dict_futopt = new Dictionary<string, TCTradeWrapperAPILib.NOPFutOpt>();
        /// <summary>
        /// One-shot timeout timers keyed by the same ids as dict_futopt. Whichever of
        /// ContinueSendOrder or OnFrameworkMessageEx runs first disposes the timer and removes the
        /// entry.
        /// </summary>
        public static Dictionary<string, Timer> dict_timer = new Dictionary<string, Timer>();
        /// <summary>
        /// Id of the cost check this window started last. Because dict_futopt and dict_timer are
        /// static, OnFrameworkMessageEx compares incoming ids with this one to ignore results meant
        /// for another window.
        /// </summary>
        private string checkTradeCostId;

        /// <summary>
        /// The window shows bid and ask for one position. It subscribes to quotes for the symbol
        /// and loads the supported time-in-force values.
        /// </summary>
        public ClosePositionWindow(PositionData data)
        {
            closeData = new ClosePositionWindowData();
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);
            pdata = data;
            DataContext = pdata;
            // Bid and ask are copied so the buttons show prices before the first quote arrives;
            // each later quote overwrites both copies.
            closeData.Bid = pdata.Bid;
            closeData.Ask = pdata.Ask;
            // The buttons bind to closeData, while the rest of the window binds to pdata.
            grid_bid_ask_button.DataContext = closeData;
            // When QuoteAPI is null, subscribing and loading time-in-force run on a new thread
            // whose body checks QuoteAPI and pdata again, so the constructor returns without
            // waiting; exceptions on that thread are only logged.
            if (QuoteAPI == null)
            {
                new Thread(delegate()
                {
                    try
                    {
                        if (QuoteAPI != null && pdata != null)
                        {
                            // Subscribing pdata.Symbol is what makes QuoteAPI_OnQuoteData receive
                            // updates for this position; ClosePositionWindow_Closed undoes it.
                            TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, pdata.Symbol);
                            SetTimeInForce();
                        }
                    }
                    catch (Exception exc)
                    {
                        Func.SystemLogger(Define.LogStatus.EXCEPTION, this, exc.Message + System.Environment.NewLine + exc.StackTrace);
                    }
                }).Start();
            }
            else
            {
                // Same subscribe-then-load order as the background path. SetTimeInForce queues its
                // combobox changes on the dispatcher, so its UI work reaches the UI thread
                // whichever thread calls it.
                TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, pdata.Symbol);
                SetTimeInForce();
            }
            if (TradeAPI == null)
            {
                new Thread(delegate()
                {
                    try
                    {
                    }
                    catch (Exception exc)
                    {
                        Func.SystemLogger(Define.LogStatus.EXCEPTION, this, exc.Message + System.Environment.NewLine + exc.StackTrace);
                    }
                }).Start();
            }
            // Handlers are attached before SetData runs, so SetData's writes to the quantity boxes
            // and radio buttons already fire them, running SetButton and the long-quantity clamp.
            this.Closed += ClosePositionWindow_Closed;
            intUpDown_longQty.ValueChanged += intUpDown_longQty_ValueChanged;
            intUpDown_shortQty.ValueChanged += intUpDown_shortQty_ValueChanged;
            radioButton_long.Checked += radioButton_long_Checked;
            radioButton_short.Checked += radioButton_short_Checked;
            checkBox_tick.Click += checkBox_tick_Click;
            intUpDown_tick.ValueChanged += intUpDown_tick_ValueChanged;
            btn_bid.Click += btn_bid_Click;
            btn_ask.Click += btn_ask_Click;
            btn_market.Click += btn_market_Click;

            // With the "Dark" resource set, the window and both price buttons get the dark and
            // square styles and the separator line is shown; otherwise the XAML defaults stay.
            if (Common.AppExtendedResources == "Dark")
            {
                Style = Func.GetResource("BlackWindow", null) as Style;
                line.Visibility = Visibility.Visible;
                btn_bid.Style = Func.GetResource("ButtonSquare", null) as Style;
                btn_ask.Style = Func.GetResource("ButtonSquare", null) as Style;
            }

            // SetData fills the quantities and selects a side; it runs before the block below,
            // which replaces the Minimum of 1 that SetData sets on each box.
            SetData();

            //% 檢查證劵現股餘額(腳了或是零股做為單位)
            if (pdata.Symbol.StartsWith("TC.S"))
            {
                // For "TC.S" symbols quantities step by 100 and the minimum is the remainder below
                // a full 100, so the odd part stays reachable. LongAvailable 250 gives minimum 50
                // and steps 250, 150, 50; LongAvailable 300 has no remainder and gives minimum
                // 100.
                intUpDown_longQty.Increment = 100;
                intUpDown_shortQty.Increment = 100;
                if (pdata.LongAvailable % 100 > 0)
                    intUpDown_longQty.Minimum = (pdata.LongAvailable % 100);
                else
                    intUpDown_longQty.Minimum = (100);
                if (pdata.ShortAvailable % 100 > 0)
                    intUpDown_shortQty.Minimum = (pdata.ShortAvailable % 100);
                else
                    intUpDown_shortQty.Minimum = (100);
            }
            else
            {
                // Every other prefix steps by single units with a minimum of 1.
                intUpDown_longQty.Increment = 1;
                intUpDown_shortQty.Increment = 1;
                intUpDown_longQty.Minimum = 1;
                intUpDown_shortQty.Minimum = 1;
            }

            // Both texts fall back to resource lookups, with built-in default strings, only when
            // the XAML leaves them empty.
            if (checkBox_checkTradeCost.Content == null || string.IsNullOrEmpty(checkBox_checkTradeCost.Content.ToString()))
            {
                checkBox_checkTradeCost.Content = Func.GetResource("ClosePositionWindow.CheckTradeCost", "检查交易成本").ToString();
            }
            if (string.IsNullOrEmpty(text_checkingTradeCost.Text))
            {
                text_checkingTradeCost.Text = Func.GetResource("ClosePositionWindow.CheckingTradeCost", "正在检查交易成本...").ToString();
            }
            // The cost-check checkbox is shown only when the global setting "EnableCheckTradeCost"
            // reads "1" (default "0") and the symbol starts with "TC.O". CloseFutureOptionPosition
            // reads its IsChecked without looking at Visibility.
            string EnableCheckTradeCost = Func.GetAppGlobalPermanentData("EnableCheckTradeCost", "0", false);
            if (EnableCheckTradeCost == "1" && pdata.Symbol.StartsWith("TC.O"))
            {
                checkBox_checkTradeCost.Visibility = Visibility.Visible;
            }
            else
            {
                checkBox_checkTradeCost.Visibility = Visibility.Collapsed;
            }

            // Cost-check results arrive as framework messages in the "CheckTradeCostResult" group,
            // which OnFrameworkMessageEx filters on; ClosePositionWindow_Closed and the finalizer
            // both unregister it.
            Func.RegisterMessage(this, "CheckTradeCostResult", false);
        }

        /// <summary>
        /// The message registration is also removed here, in case the window is collected without
        /// being closed.
        /// </summary>
        ~ClosePositionWindow()
        {
            Func.UnRegisterMessage(this, "CheckTradeCostResult");
        }

        /// <summary>
        /// Reloads the order-type matrix through SetOrderTypeMatrix only for the pair nMsgType 2
        /// and nMsgCode 1; every other pair is ignored and any exception is logged.
        /// </summary>
        private void TradeAPI_OnCommandMsg(int nMsgType, int nMsgCode, string strMsgString)
        {
            try
            {
                if (nMsgType == 2 && nMsgCode == 1)
                {
                    SetOrderTypeMatrix();
                }
            }
            catch (Exception exc)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, exc.Message + System.Environment.NewLine + exc.StackTrace);
            }
        }

        /// <summary>
        /// Only nonzero codes of MsgType 2 reach the switch, and only code 1 acts: it repeats the
        /// constructor's subscribe-and-load step on a new thread, checking QuoteAPI and pdata again
        /// there.
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                if (MsgType == 2 && MsgCode != 0)
                {
                    switch (MsgCode)
                    {
                        case 1:
                            new Thread(delegate()
                            {
                                try
                                {
                                    if (QuoteAPI != null && pdata != null)
                                    {
                                        TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, pdata.Symbol);
                                        SetTimeInForce();
                                    }
                                }
                                catch (Exception exc)
                                {
                                    Func.SystemLogger(Define.LogStatus.EXCEPTION, this, exc.Message + System.Environment.NewLine + exc.StackTrace);
                                }
                            }).Start();
                            break;
                    }
                }
            }
            catch (Exception exc)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, exc.Message + System.Environment.NewLine + exc.StackTrace);
            }
        }
        /// <summary>
        /// The short quantity is only re-captioned; unlike the long box it is not clamped here, and
        /// the close builders cap it against the available quantities later.
        /// </summary>
        private void intUpDown_shortQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SetButton();
        }
        /// <summary>
        /// Refreshes captions first, then clamps the long quantity to pdata.LongAvailable.
        /// </summary>
        private void intUpDown_longQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SetButton();
            // Value is int?, so an empty box gives null; a lifted comparison with null is false
            // and no reset is queued.
            int? longQty = intUpDown_longQty.Value;
            int avail = pdata.LongAvailable;
            // The long quantity is clamped to LongAvailable. The reset is queued rather than set
            // inside ValueChanged itself.
            if (longQty > avail)
            {
                // Queued at Normal priority, the reset runs after this handler returns and raises
                // ValueChanged once more, which then finds the value in range. Example:
                // LongAvailable 5 and a typed 9 set the box back to 5.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                {
                    intUpDown_longQty.Value = pdata.LongAvailable;
                }));
            }
        }
        /// <summary>
        /// Unsubscribes the quote on a background thread, so closing the window does not wait on
        /// the quote API.
        /// </summary>
        private void ClosePositionWindow_Closed(object sender, EventArgs e)
        {
            // Unregistering first stops later cost-check results from reaching a window that is
            // already closed.
            Func.UnRegisterMessage(this, "CheckTradeCostResult");
            new Thread(delegate()
            {
                try
                {
                    if (pdata != null)
                    {
                        // Mirrors the SubSymbol call made when the window opened; an exception
                        // from the quote API is logged on this thread and does not hold up the
                        // close.
                        TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, pdata.Symbol);
                    }
                }
                catch (Exception exc)
                {
                    Func.SystemLogger(Define.LogStatus.EXCEPTION, this, exc.Message + System.Environment.NewLine + exc.StackTrace);
                }
            }).Start();
        }
        /// <summary>
        /// Hides the time-in-force items that LIMIT orders do not support, then selects the first
        /// visible item. The final selection is queued at ContextIdle, after the UI is ready.
        /// </summary>
        private void SetTimeInForce()
        {
            try
            {
                // The matrix for this account and symbol is upper-cased so the lookups of "LIMIT",
                // "ROD", "IOC" and "FOK" below match whatever case the API returns.
                string strOrderTypeMatrixResult = TradeAPI.GetOrderTypeMatrix(pdata.BrokerID, pdata.Account, pdata.Symbol, 0).ToUpper();
                Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[SetTimeInForce] brokerid=" + pdata.BrokerID + " account=" + pdata.Account + " symbol=" + pdata.Symbol + " GetOrderTypeMatrix=" + strOrderTypeMatrixResult);
                // Example: "LIMIT:ROD,IOC;MARKET:IOC;" yields LIMIT → [ROD, IOC] and MARKET →
                // [IOC]; the trailing empty piece is skipped.
                string[] arrOrderTypeMatrixResult = strOrderTypeMatrixResult.Split(';');
                // Each ';'-separated entry has the form "ORDERTYPE:TIF,TIF,...". Empty entries are
                // skipped, and a later entry with the same order type replaces an earlier one.
                foreach (string strOrderTypeMatrix in arrOrderTypeMatrixResult)
                {
                    // This loop does not clear the shared dictionary first, so order types absent
                    // from this result keep entries from earlier calls, unlike
                    // OrderTypeMatrixConver2Dict_OrderTypeMatrix.
                    if (strOrderTypeMatrix != "")
                    {
                        string[] arrOrderTypeSupportTIF = strOrderTypeMatrix.Split(':');
                        // Index 1 exists only when the entry contains ':'; an entry without one
                        // throws, the outer catch logs it, and neither the remaining entries nor
                        // the queued combobox update run.
                        List<string> list_chaseConditionTypeSupport = arrOrderTypeSupportTIF[1].Split(',').ToList<string>();
                        dict_orderTypeMatrix[arrOrderTypeSupportTIF[0]] = list_chaseConditionTypeSupport;
                    }
                }

                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate ()
                {
                    try
                    {
                        // Without a "LIMIT" entry nothing is hidden. This method only collapses
                        // items; SetOrderTypeMatrix is the one that also makes them visible again.
                        if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                        {
                            List<string> list_TimeInForceType = dict_orderTypeMatrix["LIMIT"];
                            if (list_TimeInForceType.Contains("ROD") == false)
                                comboBoxItem_rod.Visibility = Visibility.Collapsed;
                            if (list_TimeInForceType.Contains("IOC") == false)
                                comboBoxItem_ioc.Visibility = Visibility.Collapsed;
                            if (list_TimeInForceType.Contains("FOK") == false)
                                comboBoxItem_fok.Visibility = Visibility.Collapsed;
                        }
                        // Each item is cast to ComboBoxItem and the first still visible becomes
                        // the selection, so with ROD collapsed and IOC kept, IOC is selected.
                        foreach (ComboBoxItem item in combobox_tif.Items)
                        {
                            if (item.Visibility == Visibility.Visible)
                            {
                                combobox_tif.SelectedItem = item;
                                break;
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        Func.SystemLogger(Define.LogStatus.EXCEPTION, this, exc.Message + System.Environment.NewLine + exc.StackTrace);
                    }
                }));
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        /// <summary>
        /// Turns a button press into one close order: type 0 is the bid button, 1 the ask button
        /// and 2 the market button. It refreshes the matrix, reads tick and quantity, confirms
        /// market orders when needed, dispatches by symbol prefix and closes the window unless the
        /// order was deferred. Any exception is logged and leaves the window open.
        /// </summary>
        private void ClosePosition(int type)
        {
            try
            {
                //type=0::買價委託
                //type=1::賣價委託
                //type=2::市價委託
                Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[ClosePosition] brokerid=" + pdata.BrokerID + " account=" + pdata.Account + " symbol=" + pdata.Symbol + " GetOrderTypeMatrix start...");
                // Rebuilding the shared matrix here, cleared first, means the builders below read
                // this symbol's order types even if another window last filled the dictionary for
                // a different symbol.
                string strOrderTypeMatrixResult = TradeAPI.GetOrderTypeMatrix(pdata.BrokerID, pdata.Account, pdata.Symbol, 0).ToUpper();
                Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[ClosePosition] brokerid=" + pdata.BrokerID + " account=" + pdata.Account + " symbol=" + pdata.Symbol + " GetOrderTypeMatrix=" + strOrderTypeMatrixResult);
                strOrderTypeMatrixResult = strOrderTypeMatrixResult.ToUpper();
                OrderTypeMatrixConver2Dict_OrderTypeMatrix(strOrderTypeMatrixResult);

                // checkTick stays 0 when the tick box is unchecked, and 0 sends both builders into
                // their non-chase branches. Checked with value 3, chase orders carry 3 as the
                // chase count.
                int checkTick = 0;
                if ((bool)checkBox_tick.IsChecked == true)
                {
                    // An empty tick box makes Value.Value throw InvalidOperationException; the
                    // catch below logs it and nothing is sent.
                    checkTick = intUpDown_tick.Value.Value;
                }

                //檢查無行情區     
                if (type == 2)
                {
                    // Only market closes consult GetNoMarketTrans, keyed by "BrokerID-Account" and
                    // the symbol. An empty result skips the dialog; otherwise the order continues
                    // unless the dialog returns DialogResult false, and a null dialog or null
                    // result also continues.
                    string trans = TradeAPI.GetNoMarketTrans(pdata.BrokerID + "-" + pdata.Account, pdata.Symbol);
                    Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[GetNoMarketTrans] brokerid=" + pdata.BrokerID + " account=" + pdata.Account + " symbol=" + pdata.Symbol + " result=" + trans);
                    if (trans != "")
                    {
                        Window dialog = TCoreAPI.Util.ShowMarketDialogMessage(trans, Window.GetWindow(this), pdata.Symbol);
                        if (dialog != null)
                        {
                            Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[dialog.DialogResult] DialogResult=" + dialog.DialogResult);
                            if (dialog.DialogResult.HasValue == true && dialog.DialogResult == false)
                            {
                                return;
                            }
                        }
                    }
                }

                // Button types are remapped to price_type codes. Bid (0) becomes 1, Ask (1)
                // becomes 2, and Market (2) becomes 0, which is the market case in
                // CloseStockPosition and CloseFutureOptionPosition.
                int checkType = 0;
                if (type == 0)
                    checkType = 1;
                else if (type == 1)
                    checkType = 2;
                else if (type == 2)
                    checkType = 0;
                // The quantity comes from the selected side's box only; an empty box throws here
                // and is logged like the tick case.
                int checkQty = 0;
                // Only a checked long radio button picks the long side; anything else, including
                // neither button checked, reads the short box.
                if (radioButton_long.IsChecked == true)
                    checkQty = intUpDown_longQty.Value.Value;
                else
                    checkQty = intUpDown_shortQty.Value.Value;
                // The stock branch never changes this flag, and a symbol matching none of the
                // prefixes sends nothing yet still closes the window.
                bool isContinueClosePosition = true;
                if (pdata.Symbol.StartsWith("TC.S.") == true)
                {
                    if ((bool)radioButton_long.IsChecked == true)
                    {
                        string extCommands = "";
                        int checkSide = 1; //多方平倉
                        // A stock close never asks for more than the available quantity on the
                        // chosen side; any excess is capped to the available amount.
                        if (checkQty <= pdata.LongAvailable)
                        {
                            CloseStockPosition(pdata, checkQty, checkSide, checkType, checkTick, extCommands);
                        }
                        else
                        {
                            // Example: LongAvailable 300 with 500 requested sends 300.
                            CloseStockPosition(pdata, pdata.LongAvailable, checkSide, checkType, checkTick, extCommands);
                        }
                    }
                    else
                    {
                        string extCommands = "";
                        int checkSide = 2; //空方平倉
                        if (checkQty <= pdata.ShortAvailable)
                        {
                            CloseStockPosition(pdata, checkQty, checkSide, checkType, checkTick, extCommands);
                        }
                        else
                        {
                            CloseStockPosition(pdata, pdata.ShortAvailable, checkSide, checkType, checkTick, extCommands);
                        }
                    }
                }
                else if (pdata.Symbol.StartsWith("TC.F.") == true || pdata.Symbol.StartsWith("TC.O.") == true)
                {
                    // No capping here; CloseFutureOptionPosition splits the quantity into normal
                    // and day-trade parts itself and returns false when it parks the order.
                    if ((bool)radioButton_long.IsChecked == true)
                    {
                        string extCommands = "";
                        int checkSide = 1; //多方平倉
                        // checkSide 1 goes with the long radio button and 2 with the short one,
                        // the same values the stock branch passes.
                        isContinueClosePosition = CloseFutureOptionPosition(pdata, checkQty, checkSide, checkType, checkTick, extCommands);
                    }
                    else
                    {
                        string extCommands = "";
                        int checkSide = 2; //空方平倉
                        isContinueClosePosition = CloseFutureOptionPosition(pdata, checkQty, checkSide, checkType, checkTick, extCommands);
                    }
                }

                // The window closes only when the order path did not defer to the cost check.
                if (isContinueClosePosition == true)
                {
                    Close();
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        /// <summary>
        /// Builds and sends one close order for a symbol routed to this path; price_type 0 is
        /// market, 1 bid and 2 ask, and side is compared with Define.SIDE.Buy and Define.SIDE.Sell.
        /// A non-positive quantity returns without sending, a negative NewOrder2 result shows a
        /// failure dialog, and without a TradeAPI the order is posted as a framework message.
        /// Exceptions are logged and swallowed, so ClosePosition still closes the window
        /// afterwards.
        /// </summary>
        private void CloseStockPosition(PositionData pdata, int qty, int side, int price_type, int tick, string extCommands)
        {
            try
            {
                string userAccount = pdata.Account;
                string userProduct = pdata.Product;
                string userBrokerId = pdata.BrokerID;

                //局部下單元件
                TCTradeWrapperAPILib.NOPStock newOrder = (TCTradeWrapperAPILib.NOPStock)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new System.Guid("26A9FCF9-93E2-486F-8139-A3D2772957B9")));
                // A new COM object per call means no field carries over from an earlier order;
                // fields this method does not set keep the object's own defaults.
                newOrder.Symbol = pdata.Symbol;
                newOrder.BrokerID = userBrokerId;
                newOrder.Account = userAccount;
                newOrder.OrderQty = Convert.ToInt32(qty);
                // UserKey1 carries the logged-in member id and UserKey3 the fixed tag
                // "OrderTicket"; UserKey2 is filled after the switch.
                newOrder.UserKey1 = TCoreAPI.Member.MemberID;
                newOrder.UserKey3 = "OrderTicket";
                // Cases 3 and 4 are not reached from ClosePosition, which passes only 0 to 2.
                switch (price_type)
                {
                    // Market: TimeInForce comes from the MARKET list in the order ROD, IOC, FOK;
                    // with no MARKET entry, or none of the three listed, TimeInForce keeps the
                    // object's default.
                    case 0:// 市價
                        newOrder.OrderType = (int)NOP10OrderType.MARKET;
                        //新版已經無法用this.TradeAPE.GetDefaultOrderType()來取得OrderType了,改由GetOrderTypeMatrix()自行判斷市價有支援的time_in_force type
                        Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[CloseStockPosition] brokerid=" + userBrokerId + " account=" + userAccount + " symbol=" + newOrder.Symbol + " GetOrderTypeMatrix start...");
                        string strOrderTypeMatrixResult = TradeAPI.GetOrderTypeMatrix(userBrokerId, userAccount, newOrder.Symbol, 0).ToUpper();
                        Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[CloseStockPosition] brokerid=" + userBrokerId + " account=" + userAccount + " symbol=" + newOrder.Symbol + " GetOrderTypeMatrix=" + strOrderTypeMatrixResult);
                        // Same parsing as SetTimeInForce; it re-reads the matrix and overwrites
                        // the entries ClosePosition just rebuilt.
                        string[] arrOrderTypeMatrixResult = strOrderTypeMatrixResult.Split(';');
                        foreach (string strOrderTypeMatrix in arrOrderTypeMatrixResult)
                        {
                            if (strOrderTypeMatrix != "")
                            {
                                string[] arrOrderTypeSupportTIF = strOrderTypeMatrix.Split(':');
                                List<string> list_chaseConditionTypeSupport = arrOrderTypeSupportTIF[1].Split(',').ToList<string>();
                                dict_orderTypeMatrix[arrOrderTypeSupportTIF[0]] = list_chaseConditionTypeSupport;
                            }
                        }
                        if (dict_orderTypeMatrix.ContainsKey("MARKET"))
                        {
                            List<string> list_TimeInForceType = dict_orderTypeMatrix["MARKET"];
                            if (list_TimeInForceType.Contains("ROD"))
                                newOrder.TimeInForce = (int)TCTradeWrapperAPILib.NOPStockTimeInForceConstants.TCNOPSTOCKTIMEINFORCE_ROD;
                            else if (list_TimeInForceType.Contains("IOC"))
                                newOrder.TimeInForce = (int)TCTradeWrapperAPILib.NOPStockTimeInForceConstants.TCNOPSTOCKTIMEINFORCE_IOC;
                            else if (list_TimeInForceType.Contains("FOK"))
                                newOrder.TimeInForce = (int)TCTradeWrapperAPILib.NOPStockTimeInForceConstants.TCNOPSTOCKTIMEINFORCE_FOK;
                        }
                        newOrder.Price = "0";
                        break;
                    // Bid button. A long close with ticks becomes a LIMITCHASE order at the bid
                    // with chase condition "M", a short close with ticks becomes FOK_OR_LIMIT;
                    // without ticks long uses FAK_OR_LIMIT and short FOK_OR_LIMIT, each of these
                    // last three with Synthetic 1.
                    case 1:// 買價委託
                        // Index 0 is the hidden blank item, so only indexes 1 to 3 are sent. The
                        // selected index itself is used as the TimeInForce value.
                        if (combobox_tif.SelectedIndex > 0)
                            newOrder.TimeInForce = combobox_tif.SelectedIndex;
                        // The displayed bid string is converted to the trade price format; when no
                        // bid was quoted, the empty string is what gets converted.
                        newOrder.Price = TCoreAPI.Util.ConvertToTrade(pdata.Symbol, pdata.Bid).ToString();
                        if (tick != 0)
                        {
                            if (side == Define.SIDE.Buy)
                            {//多平
                                newOrder.OrderType = (int)NOP10OrderType.LIMITCHASE;
                                TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(pdata.Symbol);
                                decimal tickSize = 0;
                                decimal.TryParse(info.TickSize, out tickSize);
                                // The tick size is scaled by 10^10 for the chase string. For
                                // example, 0.05 becomes 500000000. If TickSize does not parse, the
                                // value is 0.
                                Int64 tickSize2 = (long)(tickSize * 10000000000m);
                                //追價格式：商品最小跳動價差|追跳次數|追跳時間(秒)|追跳條件((bid+)M, (ask+)F, (last+)L)
                                string chasePrice = tickSize2.ToString() + "|" + tick.ToString() + "|1" + "|" + "M";
                                // Example: TickSize "0.05" and tick 3 give "500000000|3|1|M",
                                // meaning tick size, chase count 3, chase time 1 second and
                                // condition M.
                                newOrder.ChasePrice = chasePrice;
                            }
                            else if (side == Define.SIDE.Sell)
                            {//空平
                                newOrder.OrderType = (int)NOP10OrderType.FOK_OR_LIMIT;
                                newOrder.Synthetic = 1;
                            }
                        }
                        else
                        {
                            if (side == Define.SIDE.Buy)
                            {
                                newOrder.OrderType = (int)NOP10OrderType.FAK_OR_LIMIT;
                                newOrder.Synthetic = 1;
                            }
                            else
                            {
                                newOrder.OrderType = (int)NOP10OrderType.FOK_OR_LIMIT;
                                newOrder.Synthetic = 1;
                            }
                        }
                        break;
                    // Ask button, mirroring the bid case with sides swapped: a short close with
                    // ticks chases from the ask with condition "F", a long close with ticks gets
                    // FOK_OR_LIMIT, and without ticks long uses FOK_OR_LIMIT and short
                    // FAK_OR_LIMIT.
                    case 2:// 賣價委託
                        if (combobox_tif.SelectedIndex > 0)
                            newOrder.TimeInForce = combobox_tif.SelectedIndex;
                        newOrder.Price = TCoreAPI.Util.ConvertToTrade(pdata.Symbol, pdata.Ask).ToString();
                        if (tick != 0)
                        {
                            if (side == Define.SIDE.Buy)
                            {//多平
                                newOrder.OrderType = (int)NOP10OrderType.FOK_OR_LIMIT;
                                newOrder.Synthetic = 1;
                            }
                            else if (side == Define.SIDE.Sell)
                            {//空平
                                newOrder.OrderType = (int)NOP10OrderType.LIMITCHASE;
                                TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(pdata.Symbol);
                                decimal tickSize = 0;
                                decimal.TryParse(info.TickSize, out tickSize);
                                Int64 tickSize2 = (long)(tickSize * 10000000000m);
                                //追價格式：商品最小跳動價差|追跳次數|追跳時間(秒)|追跳條件((bid+)M, (ask+)F, (last+)L)
                                string chasePrice = tickSize2.ToString() + "|" + tick.ToString() + "|1" + "|" + "F";
                                // Example: TickSize "0.01" and tick 2 give "100000000|2|1|F".
                                newOrder.ChasePrice = chasePrice;
                            }
                        }
                        else
                        {
                            if (side == Define.SIDE.Buy)
                            {
                                newOrder.OrderType = (int)NOP10OrderType.FOK_OR_LIMIT;
                                newOrder.Synthetic = 1;
                            }
                            else
                            {
                                newOrder.OrderType = (int)NOP10OrderType.FAK_OR_LIMIT;
                                newOrder.Synthetic = 1;
                            }
                        }
                        break;
                    case 3:// 一鍵回補
                        newOrder.OrderType = (int)NOP10OrderType.STOP_LOSS_LIMIT;
                        newOrder.TimeInForce = (int)TCTradeWrapperAPILib.NOPFutOptTimeInForceConstants.TCNOPFUTOPTTIMEINFORCE_IOC;
                        newOrder.Price = "0";
                        break;
                    case 4:// 一鍵平倉
                        newOrder.OrderType = (int)NOP10OrderType.MIT;
                        newOrder.TimeInForce = (int)TCTradeWrapperAPILib.NOPFutOptTimeInForceConstants.TCNOPFUTOPTTIMEINFORCE_IOC;
                        newOrder.Price = "0";
                        break;
                }
                string Prefix = "";
                // Side 1 closes a long position, so it sells. Side 2 closes a short position, so
                // it buys.
                if (side == Define.SIDE.Buy)
                {
                    newOrder.Side = (int)TCTradeWrapperAPILib.NOPSide.TCNOPSIDE_SELL;
                    Prefix = "Sell";
                }
                else if (side == Define.SIDE.Sell)
                {
                    newOrder.Side = (int)TCTradeWrapperAPILib.NOPSide.TCNOPSIDE_BUY;
                    Prefix = "Buy";
                }
                // Example: a long close of 5 gives Prefix "Sell Qty=5", stored in UserKey2 as the
                // compact JSON {"MSG":"Sell Qty=5"}.
                Prefix = Prefix + " Qty=" + qty;
                JObject obj = new JObject();
                obj["MSG"] = Prefix;
                newOrder.UserKey2 = obj.ToString(Formatting.None);
                // ClosePosition passes an empty string in every branch, so ExtCommands is set to
                // "".
                newOrder.ExtCommands = extCommands;

                if (TradeAPI != null)
                {
                    // A zero or negative quantity is dropped without sending an order or showing a
                    // message.
                    if (newOrder.OrderQty <= 0)
                    {
                        return;
                    }

                    //送出委託
                    int nReq = TradeAPI.NewOrder2((int)TCTradeWrapperAPILib.NOPServices.TCNOPSERVICES_NEW_ORDER2_STOCK,ref newOrder);
                    // The return code is logged with every order field after NewOrder2 returns; a
                    // negative code is handled as a failure below.
                    Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[New Order] ret=" + nReq
                        + " ●[Exchange]" + newOrder.Exchange.ToString()
                        + " ●[Security]" + newOrder.Security.ToString()
                        + " ●[Symbol]" + newOrder.Symbol.ToString()
                        + " ●[BrokerID]" + newOrder.BrokerID.ToString()
                        + " ●[Account]" + newOrder.Account.ToString()
                        + " ●[OrderQty]" + newOrder.OrderQty.ToString()
                        + " ●[UserKey1]" + newOrder.UserKey1.ToString()
                        + " ●[UserKey2]" + newOrder.UserKey2.ToString()
                        + " ●[UserKey3]" + newOrder.UserKey3.ToString()
                        + " ●[Side]" + newOrder.Side.ToString()
                        + " ●[OrderType]" + newOrder.OrderType.ToString()
                        + " ●[Price]" + newOrder.Price.ToString()
                        + " ●[ChasePrice]" + newOrder.ChasePrice.ToString()
                        + " ●[StopPrice]" + newOrder.StopPrice.ToString()
                        + " ●[TimeInForce]" + newOrder.TimeInForce.ToString()
                        + " ●[ExtCommands]" + newOrder.ExtCommands.ToString()
                        + " ●[Synthetic]" + newOrder.Synthetic.ToString()
                        );

                    //if post error message.
                    if (nReq < 0)
                    {
                        // The code is turned into text, logged and shown in a modal OrderFail
                        // dialog owned by the main window, with the product name on a second line;
                        // ShowDialog blocks, so ClosePosition closes this window only after it is
                        // dismissed.
                        string ErrorMsg = TCoreAPI.Util.GetNewOrderErrorMsg(nReq);
                        Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[New Order] error message = " + ErrorMsg + " symbol = " + newOrder.Symbol);

                        //彈出下單失敗的警示窗
                        DialogWindow dialog = new DialogWindow(type: (int)DialogWindow.DialogResourceConstant.OrderFail, showButton: true);
                        dialog.Owner = Prop.MainWindow;
                        dialog.text1.Text = ErrorMsg + System.Environment.NewLine + "(" + pdata.ProductName + ")";
                        dialog.ShowDialog();
                    }
                }
                else
                {
                    // Without a TradeAPI the built order is handed off as an OrderOCX framework
                    // message to "Order.UserControl4.ClosePosition"; the non-positive quantity
                    // check applies only to the direct path above.
                    Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[CloseStockPosition] TradeAPI is null");
                    Func.SendMessage(this, Define.MessageType.OrderOCX, newOrder, "Order.UserControl4.ClosePosition");
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        /// <summary>
        /// Builds the close order for a "TC.F." or "TC.O." symbol and sends it in up to two parts,
        /// a COMMON_CLOSE for the normal quantity and a DAYTRADE_CLOSE for the covered remainder.
        /// Returns false only when the first part was parked for a cost check, telling
        /// ClosePosition to keep the window open; an exception thrown before parking is logged and
        /// still returns true.
        /// </summary>
        private bool CloseFutureOptionPosition(PositionData pdata, int qty, int side, int price_type, int tick, string extCommands)
        {
            bool isContinueClosePosition = true;
            try
            {
                string userAccount = pdata.Account;
                string userProduct = pdata.Product;
                string userBrokerId = pdata.BrokerID;

                //局部下單元件
                TCTradeWrapperAPILib.NOPFutOpt newOrder = (TCTradeWrapperAPILib.NOPFutOpt)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new System.Guid("FD1350F3-7D1B-4DAF-840F-B7BF6DE06607")));
                // Same COM-object pattern as CloseStockPosition; OrderQty is left unset here
                // because the split below assigns it per part.
                newOrder.Symbol = pdata.Symbol;
                newOrder.BrokerID = userBrokerId;
                newOrder.Account = userAccount;
                newOrder.UserKey1 = TCoreAPI.Member.MemberID;
                newOrder.UserKey3 = "OrderTicket";
                // The price_type and tick branches match CloseStockPosition case for case, except
                // that the market TimeInForce uses the NOPFutOpt constants.
                switch (price_type)
                {
                    case 0:// 市價
                        newOrder.OrderType = (int)NOP10OrderType.MARKET;
                        //新版已經無法用this.TradeAPE.GetDefaultOrderType()來取得OrderType了,改由GetOrderTypeMatrix()自行判斷市價有支援的time_in_force type
                        Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[CloseFutureOptionPosition] brokerid=" + userBrokerId + " account=" + userAccount + " symbol=" + newOrder.Symbol + " GetOrderTypeMatrix start...");
                        string strOrderTypeMatrixResult = TradeAPI.GetOrderTypeMatrix(userBrokerId, userAccount, newOrder.Symbol, 0).ToUpper();
                        Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[CloseFutureOptionPosition] brokerid=" + userBrokerId + " account=" + userAccount + " symbol=" + newOrder.Symbol + " GetOrderTypeMatrix=" + strOrderTypeMatrixResult);
                        string[] arrOrderTypeMatrixResult = strOrderTypeMatrixResult.Split(';');
                        foreach (string strOrderTypeMatrix in arrOrderTypeMatrixResult)
                        {
                            if (strOrderTypeMatrix != "")
                            {
                                string[] arrOrderTypeSupportTIF = strOrderTypeMatrix.Split(':');
                                List<string> list_chaseConditionTypeSupport = arrOrderTypeSupportTIF[1].Split(',').ToList<string>();
                                dict_orderTypeMatrix[arrOrderTypeSupportTIF[0]] = list_chaseConditionTypeSupport;
                            }
                        }
                        if (dict_orderTypeMatrix.ContainsKey("MARKET"))
                        {
                            List<string> list_TimeInForceType = dict_orderTypeMatrix["MARKET"];
                            if (list_TimeInForceType.Contains("ROD"))
                                newOrder.TimeInForce = (int)TCTradeWrapperAPILib.NOPFutOptTimeInForceConstants.TCNOPFUTOPTTIMEINFORCE_ROD;
                            else if (list_TimeInForceType.Contains("IOC"))
                                newOrder.TimeInForce = (int)TCTradeWrapperAPILib.NOPFutOptTimeInForceConstants.TCNOPFUTOPTTIMEINFORCE_IOC;
                            else if (list_TimeInForceType.Contains("FOK"))
                                newOrder.TimeInForce = (int)TCTradeWrapperAPILib.NOPFutOptTimeInForceConstants.TCNOPFUTOPTTIMEINFORCE_FOK;
                        }
                        newOrder.Price = "0";
                        break;
                    case 1:// 買價委託
                        if (combobox_tif.SelectedIndex > 0)
                            newOrder.TimeInForce = combobox_tif.SelectedIndex;
                        newOrder.Price = TCoreAPI.Util.ConvertToTrade(pdata.Symbol, pdata.Bid).ToString();
                        if (tick != 0)
                        {
                            if (side == Define.SIDE.Buy)
                            {//多平
                                newOrder.OrderType = (int)NOP10OrderType.LIMITCHASE;
                                TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(pdata.Symbol);
                                decimal tickSize = 0;
                                decimal.TryParse(info.TickSize, out tickSize);
                                Int64 tickSize2 = (long)(tickSize * 10000000000m);
                                //追價格式：商品最小跳動價差|追跳次數|追跳時間(秒)|追跳條件((bid+)M, (ask+)F, (last+)L)
                                string chasePrice = tickSize2.ToString() + "|" + tick.ToString() + "|1" + "|" + "M";
                                newOrder.ChasePrice = chasePrice;
                            }
                            else if (side == Define.SIDE.Sell)
                            {//空平
                                newOrder.OrderType = (int)NOP10OrderType.FOK_OR_LIMIT;
                                newOrder.Synthetic = 1;
                            }
                        }
                        else
                        {
                            if (side == Define.SIDE.Buy)
                            {
                                newOrder.OrderType = (int)NOP10OrderType.FAK_OR_LIMIT;
                                newOrder.Synthetic = 1;
                            }
                            else
                            {
                                newOrder.OrderType = (int)NOP10OrderType.FOK_OR_LIMIT;
                                newOrder.Synthetic = 1;
                            }
                        }
                        break;
                    case 2:// 賣價委託
                        if (combobox_tif.SelectedIndex > 0)
                            newOrder.TimeInForce = combobox_tif.SelectedIndex;
                        newOrder.Price = TCoreAPI.Util.ConvertToTrade(pdata.Symbol, pdata.Ask).ToString();
                        if (tick != 0)
                        {
                            if (side == Define.SIDE.Buy)
                            {//多平
                                newOrder.OrderType = (int)NOP10OrderType.FOK_OR_LIMIT;
                                newOrder.Synthetic = 1;
                            }
                            else if (side == Define.SIDE.Sell)
                            {//空平
                                newOrder.OrderType = (int)NOP10OrderType.LIMITCHASE;
                                TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(pdata.Symbol);
                                decimal tickSize = 0;
                                decimal.TryParse(info.TickSize, out tickSize);
                                Int64 tickSize2 = (long)(tickSize * 10000000000m);
                                //追價格式：商品最小跳動價差|追跳次數|追跳時間(秒)|追跳條件((bid+)M, (ask+)F, (last+)L)
                                string chasePrice = tickSize2.ToString() + "|" + tick.ToString() + "|1" + "|" + "F";
                                newOrder.ChasePrice = chasePrice;
                            }
                        }
                        else
                        {
                            if (side == Define.SIDE.Buy)
                            {
                                newOrder.OrderType = (int)NOP10OrderType.FOK_OR_LIMIT;
                                newOrder.Synthetic = 1;
                            }
                            else
                            {
                                newOrder.OrderType = (int)NOP10OrderType.FAK_OR_LIMIT;
                                newOrder.Synthetic = 1;
                            }
                        }
                        break;
                    case 3:// 一鍵回補
                        newOrder.OrderType = (int)NOP10OrderType.STOP_LOSS_LIMIT;
                        newOrder.TimeInForce = (int)TCTradeWrapperAPILib.NOPFutOptTimeInForceConstants.TCNOPFUTOPTTIMEINFORCE_IOC;
                        newOrder.Price = "0";
                        break;
                    case 4:// 一鍵平倉
                        newOrder.OrderType = (int)NOP10OrderType.MIT;
                        newOrder.TimeInForce = (int)TCTradeWrapperAPILib.NOPFutOptTimeInForceConstants.TCNOPFUTOPTTIMEINFORCE_IOC;
                        newOrder.Price = "0";
                        break;
                }
                Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[CloseFutureOptionPosition] brokerid=" + userBrokerId + " account=" + userAccount + " symbol=" + newOrder.Symbol + " GetOrderTypeMatrix break...");
                string Prefix = "";
                // Same side inversion as the stock path: Define.SIDE.Buy sells and
                // Define.SIDE.Sell buys, and only a selling order can reach the cost check below.
                if (side == Define.SIDE.Buy)
                {
                    newOrder.Side = (int)TCTradeWrapperAPILib.NOPSide.TCNOPSIDE_SELL;
                    Prefix = "Sell";
                }
                else if (side == Define.SIDE.Sell)
                {
                    newOrder.Side = (int)TCTradeWrapperAPILib.NOPSide.TCNOPSIDE_BUY;
                    Prefix = "Buy";
                }

                // The futures/options close is split in two orders. The first is a common close of
                // the normal position. The second is a day-trade close of the remainder.
                int idx_long = 0;
                int idx_dayTrade = 0;
                // Long close: the whole LongAvailable is the normal part and idx_dayTrade stays 0.
                // Short close: ShortAvailable 10 with Covered 3 gives a normal part of 7 and a
                // day-trade part of 3.
                if (side == Define.SIDE.Buy)
                {
                    //不含沖銷多方庫存
                    idx_long = pdata.LongAvailable;
                }
                else
                {
                    //不含沖銷空方庫存
                    idx_long = pdata.ShortAvailable - pdata.Covered;
                    idx_dayTrade = pdata.Covered;
                }
                Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[CloseFutureOptionPosition] brokerid=" + userBrokerId + " account=" + userAccount + " symbol=" + newOrder.Symbol + " side=" + side + " qty_normal=" + idx_long + " qty_covered=" + idx_dayTrade);
                newOrder.PositionEffect = (int)NOP10OrderPositionEffect.COMMON_CLOSE;
                // The first order never exceeds the normal part. With qty 8 and a normal part of
                // 7, the common close is for 7 lots.
                newOrder.OrderQty = System.Math.Min(idx_long, qty);
                // Prefix becomes, for example, "Buy Qty=7" here, and the second part appends
                // another " Qty=" to this same text.
                Prefix = Prefix + " Qty=" + newOrder.OrderQty;
                JObject obj = new JObject();
                obj["MSG"] = Prefix;
                newOrder.UserKey2 = obj.ToString(Formatting.None);
                // Both parts use the default slicing with no disclosed quantity and the
                // extCommands the caller passed.
                newOrder.SlicedType = (int)NOP10AlgoUsageConstants.DEFAULT;
                newOrder.DiscloseQty = 0;
                newOrder.ExtCommands = extCommands;
                if (TradeAPI != null)
                {
                    // A first part of 0, such as a short close whose whole available quantity is
                    // covered, skips both the first order and the cost check, while the day-trade
                    // part below can still be sent.
                    if (newOrder.OrderQty > 0)
                    {
                        // costResult stays empty unless the cost check runs and returns an id.
                        string costResult = "";
                        // The cost check runs only for sell-side closes, and only when the
                        // checkbox is checked. The checkbox is visible only for "TC.O" symbols
                        // with EnableCheckTradeCost set to "1". An empty result means send now.
                        if (checkBox_checkTradeCost.IsChecked == true && newOrder.Side == (int)TCTradeWrapperAPILib.NOPSide.TCNOPSIDE_SELL)
                        {
                            Int64 long_price = 0;
                            Int64.TryParse(newOrder.Price, out long_price);
                            // The order price is an integer scaled by 10^10. For example,
                            // "12345000000000" becomes 1234.5. If parsing fails, the price is 0.
                            decimal price = (decimal)long_price / 10000000000m;
                            // A non-empty return is the id that OnFrameworkMessageEx later matches
                            // through checkTradeCostId. For a market order Price is "0", so the
                            // checked price is 0.
                            costResult = Common.DoCheckTradeCost(newOrder.BrokerID, newOrder.Account, newOrder.Symbol, newOrder.OrderQty, price.ToString(),
                                newOrder.OrderType, newOrder.PositionEffect, newOrder.TimeInForce);
                        }
                        // An empty costResult covers three cases, the checkbox unchecked, a
                        // buy-side order or a check that returned nothing, and each sends at once.
                        if (string.IsNullOrEmpty(costResult))
                        {
                            //送出委託
                            Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[CloseFutureOptionPosition] brokerid=" + userBrokerId + " account=" + userAccount + " symbol=" + newOrder.Symbol + " NewOrder2 start...");
                            // Uses the STOCKFUTURE service code, the same one ContinueSendOrder
                            // uses for a parked order.
                            int nReq = TradeAPI.NewOrder2((int)TCTradeWrapperAPILib.NOPServices.TCNOPSERVICES_NEW_ORDER2_STOCKFUTURE, ref newOrder);
                            Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[CloseFutureOptionPosition] brokerid=" + userBrokerId + " account=" + userAccount + " symbol=" + newOrder.Symbol + " NewOrder2 end...");
                            Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[New Order] ret=" + nReq
                                + " ●[Symbol]" + newOrder.Symbol.ToString()
                                + " ●[BrokerID]" + newOrder.BrokerID.ToString()
                                + " ●[Account]" + newOrder.Account.ToString()
                                + " ●[OrderQty]" + newOrder.OrderQty.ToString()
                                + " ●[UserKey1]" + newOrder.UserKey1.ToString()
                                + " ●[UserKey2]" + newOrder.UserKey2.ToString()
                                + " ●[UserKey3]" + newOrder.UserKey3.ToString()
                                + " ●[Side]" + newOrder.Side.ToString()
                                + " ●[OrderType]" + newOrder.OrderType.ToString()
                                + " ●[PositionEffect]" + newOrder.PositionEffect.ToString()
                                + " ●[TimeInForce]" + newOrder.TimeInForce.ToString()
                                + " ●[Price]" + newOrder.Price.ToString()
                                + " ●[ChasePrice]" + newOrder.ChasePrice.ToString()
                                + " ●[StopPrice]" + newOrder.StopPrice.ToString()
                                + " ●[TouchPrice]" + newOrder.TouchPrice.ToString()
                                + " ●[TouchField]" + newOrder.TouchField.ToString()
                                + " ●[TouchCondition]" + newOrder.TouchCondition.ToString()
                                + " ●[GroupType]" + newOrder.GroupType.ToString()
                                + " ●[GroupID]" + newOrder.GroupID.ToString()
                                + " ●[ExtCommands]" + newOrder.ExtCommands.ToString()
                                + " ●[Synthetic]" + newOrder.Synthetic.ToString()
                                );
                            //if post error message.
                            if (nReq < 0)
                            {
                                // Same modal failure dialog as the stock path, so the day-trade
                                // part below is sent only after it is dismissed.
                                string ErrorMsg = TCoreAPI.Util.GetNewOrderErrorMsg(nReq);
                                Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[New Order] error message = " + ErrorMsg + " symbol = " + newOrder.Symbol);

                                //彈出下單失敗的警示窗
                                DialogWindow dialog = new DialogWindow(type: (int)DialogWindow.DialogResourceConstant.OrderFail, showButton: true);
                                dialog.Owner = Prop.MainWindow;
                                dialog.text1.Text = ErrorMsg + System.Environment.NewLine + "(" + pdata.ProductName + ")";
                                dialog.ShowDialog();
                            }
                        }
                        else
                        {
                            // The loading overlay and disabled window block further clicks while
                            // the check is pending; both stay until ContinueSendOrder or a
                            // declined prompt closes the window.
                            border_loading.Visibility = Visibility.Visible;
                            this.IsEnabled = false;
                            // The order is parked under the id returned by the cost check. It is
                            // sent later by ContinueSendOrder, either from the result message or
                            // after the timeout prompt.
                            dict_futopt[costResult] = newOrder;
                            // Parking happens only on the sell side, the long close, where
                            // idx_dayTrade is 0, so the day-trade block below never changes this
                            // parked object.
                            checkTradeCostId = costResult;
                            // This is a one-shot 5000 ms timer, since the period is 0. If no
                            // result arrives within 5 seconds, CheckTradeCostTimeout asks the user
                            // whether to send anyway.
                            Timer timer = new Timer(new TimerCallback(CheckTradeCostTimeout), costResult, 5000, 0);
                            // Stored so the result handler can dispose the timer before it fires;
                            // the same id is the callback state.
                            dict_timer[costResult] = timer;
                            // Returning false keeps the window open behind the loading overlay
                            // until the cost check is resolved.
                            isContinueClosePosition = false;
                        }
                    }

                    // Only the short side sets idx_dayTrade, so only a short close can produce the
                    // second order.
                    if (idx_dayTrade > 0)
                    {
                        // Reuses the same COM object as the first part with DAYTRADE_CLOSE; on
                        // this short-close path the first part has already been sent or skipped,
                        // since parking cannot happen here.
                        newOrder.PositionEffect = (int)NOP50OrderPositionEffect.DAYTRADE_CLOSE;
                        // The second order takes what the first could not, up to the covered
                        // amount. With qty 8 and a normal part of 7, it is for 1 lot. If qty is at
                        // most the normal part, the result is at most 0 and nothing is sent.
                        newOrder.OrderQty = System.Math.Min(qty - idx_long, idx_dayTrade);
                        // Example: qty 8, normal part 7 and covered 3 give OrderQty 1 and Prefix
                        // "Buy Qty=7 Qty=1", because the text keeps the first part's quantity.
                        Prefix = Prefix + " Qty=" + newOrder.OrderQty;
                        obj = new JObject();
                        obj["MSG"] = Prefix;
                        newOrder.UserKey2 = obj.ToString(Formatting.None);
                        newOrder.SlicedType = (int)NOP10AlgoUsageConstants.DEFAULT;
                        newOrder.DiscloseQty = 0;
                        newOrder.ExtCommands = extCommands;
                        if (TradeAPI != null)
                        {
                            if (newOrder.OrderQty > 0)
                            {
                                // This part is logged before sending, and its return code is only
                                // checked below, not written to the log.
                                Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[New Order] ●[Symbol]" + newOrder.Symbol.ToString()
                                + " ●[BrokerID]" + newOrder.BrokerID.ToString()
                                + " ●[Account]" + newOrder.Account.ToString()
                                + " ●[OrderQty]" + newOrder.OrderQty.ToString()
                                + " ●[UserKey1]" + newOrder.UserKey1.ToString()
                                + " ●[UserKey2]" + newOrder.UserKey2.ToString()
                                + " ●[UserKey3]" + newOrder.UserKey3.ToString()
                                + " ●[Side]" + newOrder.Side.ToString()
                                + " ●[OrderType]" + newOrder.OrderType.ToString()
                                + " ●[PositionEffect]" + newOrder.PositionEffect.ToString()
                                + " ●[TimeInForce]" + newOrder.TimeInForce.ToString()
                                + " ●[Price]" + newOrder.Price.ToString()
                                + " ●[ChasePrice]" + newOrder.ChasePrice.ToString()
                                + " ●[StopPrice]" + newOrder.StopPrice.ToString()
                                + " ●[TouchPrice]" + newOrder.TouchPrice.ToString()
                                + " ●[TouchField]" + newOrder.TouchField.ToString()
                                + " ●[TouchCondition]" + newOrder.TouchCondition.ToString()
                                + " ●[GroupType]" + newOrder.GroupType.ToString()
                                + " ●[GroupID]" + newOrder.GroupID.ToString()
                                + " ●[ExtCommands]" + newOrder.ExtCommands.ToString()
                                + " ●[Synthetic]" + newOrder.Synthetic.ToString()
                                );
                                //送出委託
                                Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[CloseFutureOptionPosition] brokerid=" + userBrokerId + " account=" + userAccount + " symbol=" + newOrder.Symbol + " NewOrder2 start...");
                                int nReq = TradeAPI.NewOrder2((int)TCTradeWrapperAPILib.NOPServices.TCNOPSERVICES_NEW_ORDER2_STOCKFUTURE, ref newOrder);
                                Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[CloseFutureOptionPosition] brokerid=" + userBrokerId + " account=" + userAccount + " symbol=" + newOrder.Symbol + " NewOrder2 end...");
                                //if post error message.
                                if (nReq < 0)
                                {
                                    string ErrorMsg = TCoreAPI.Util.GetNewOrderErrorMsg(nReq);
                                    Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[New Order] error message = " + ErrorMsg + " symbol = " + newOrder.Symbol);

                                    //彈出下單失敗的警示窗
                                    DialogWindow dialog = new DialogWindow(type: (int)DialogWindow.DialogResourceConstant.OrderFail, showButton: true);
                                    dialog.Owner = Prop.MainWindow;
                                    dialog.text1.Text = ErrorMsg + System.Environment.NewLine + "(" + pdata.ProductName + ")";
                                    dialog.ShowDialog();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, e.Message + Environment.NewLine + e.StackTrace);
            }
            // ClosePosition closes the window only when this is true.
            return isContinueClosePosition;
        }
        /// <summary>
        /// Runs on a timer thread. The prompt is queued on the UI dispatcher, and Wait blocks this
        /// thread until the user has answered.
        /// </summary>
        private void CheckTradeCostTimeout(object state)
        {
            try
            {
                // state is the cost-check id passed to the Timer constructor.
                string id = state.ToString();
                // The prompt creates and owns a window, so it runs on the UI thread through the
                // dispatcher rather than on this timer thread.
                var dop = this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                {
                    // Accepting sends the parked order through ContinueSendOrder; any other answer
                    // closes the window without sending it.
                    TCoreAPI.DialogWindow Message = new TCoreAPI.DialogWindow(false);
                    Message.txtBlock1.Text = Func.GetResource("ClosePositionWindow.CheckTradeCostTimeout", "检查交易成本逾时，是否继续下单？").ToString();
                    Message.Owner = this;
                    Message.ShowDialog();
                    if (Message.DialogResult.HasValue == true &&
                        Message.DialogResult == true)
                    {
                        ContinueSendOrder(id);
                    }
                    else
                    {
                        Close();
                    }
                }));
                // Wait blocks the timer thread until the delegate finishes, including all the time
                // the modal prompt stays open.
                dop.Wait();
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, e.Message + System.Environment.NewLine + e.StackTrace);
            }
        }
        /// <summary>
        /// Stops and removes the timer for the id, then sends the parked order once and closes the
        /// window. The order is removed before sending, so a second call with the same id sends
        /// nothing.
        /// </summary>
        private void ContinueSendOrder(string id)
        {
            // Reached from both the result handler and the timeout prompt. An id with no parked
            // order sends nothing, yet the close below is still queued.
            try
            {
                Timer timer;
                // Disposing stops a pending timeout prompt from firing after the result has
                // arrived; an id without a timer skips this step.
                if (dict_timer.TryGetValue(id, out timer))
                {
                    if (timer != null)
                    {
                        timer.Dispose();
                    }
                    dict_timer.Remove(id);
                }

                TCTradeWrapperAPILib.NOPFutOpt newOrder;
                if (dict_futopt.TryGetValue(id, out newOrder))
                {
                    // Removing before NewOrder2 ensures the timeout path and the result-message
                    // path cannot both send the same order.
                    dict_futopt.Remove(id);
                    Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[ContinueSendOrder] brokerid=" + newOrder.BrokerID + " account=" + newOrder.Account + " symbol=" + newOrder.Symbol + " NewOrder2 start...");
                    // Sent with the same service code as the direct path in
                    // CloseFutureOptionPosition.
                    int nReq = TradeAPI.NewOrder2((int)TCTradeWrapperAPILib.NOPServices.TCNOPSERVICES_NEW_ORDER2_STOCKFUTURE, ref newOrder);
                    Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[ContinueSendOrder] brokerid=" + newOrder.BrokerID + " account=" + newOrder.Account + " symbol=" + newOrder.Symbol + " NewOrder2 end...");
                    Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[New Order] ●[Symbol]" + newOrder.Symbol.ToString()
                    + " ●[BrokerID]" + newOrder.BrokerID.ToString()
                    + " ●[Account]" + newOrder.Account.ToString()
                    + " ●[OrderQty]" + newOrder.OrderQty.ToString()
                    + " ●[UserKey1]" + newOrder.UserKey1.ToString()
                    + " ●[UserKey2]" + newOrder.UserKey2.ToString()
                    + " ●[UserKey3]" + newOrder.UserKey3.ToString()
                    + " ●[Side]" + newOrder.Side.ToString()
                    + " ●[OrderType]" + newOrder.OrderType.ToString()
                    + " ●[PositionEffect]" + newOrder.PositionEffect.ToString()
                    + " ●[TimeInForce]" + newOrder.TimeInForce.ToString()
                    + " ●[Price]" + newOrder.Price.ToString()
                    + " ●[ChasePrice]" + newOrder.ChasePrice.ToString()
                    + " ●[StopPrice]" + newOrder.StopPrice.ToString()
                    + " ●[TouchPrice]" + newOrder.TouchPrice.ToString()
                    + " ●[TouchField]" + newOrder.TouchField.ToString()
                    + " ●[TouchCondition]" + newOrder.TouchCondition.ToString()
                    + " ●[GroupType]" + newOrder.GroupType.ToString()
                    + " ●[GroupID]" + newOrder.GroupID.ToString()
                    + " ●[ExtCommands]" + newOrder.ExtCommands.ToString()
                    + " ●[Synthetic]" + newOrder.Synthetic.ToString()
                    );

                    //if post error message.
                    if (nReq < 0)
                    {
                        // Same failure dialog as the direct paths; it is dismissed before the
                        // queued close runs.
                        string ErrorMsg = TCoreAPI.Util.GetNewOrderErrorMsg(nReq);
                        Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[New Order] error message = " + ErrorMsg + " symbol = " + newOrder.Symbol);

                        //彈出下單失敗的警示窗
                        DialogWindow dialog = new DialogWindow(type: (int)DialogWindow.DialogResourceConstant.OrderFail, showButton: true);
                        dialog.Owner = Prop.MainWindow;
                        dialog.text1.Text = ErrorMsg + System.Environment.NewLine + "(" + pdata.ProductName + ")";
                        dialog.ShowDialog();
                    }
                }
                // The close is queued on the dispatcher rather than called directly, because this
                // method can be reached from a dialog callback.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                {
                    // The close has its own try so a failure while closing is logged apart from
                    // the send.
                    try
                    {
                        Close();
                    }
                    catch (Exception exc)
                    {
                        Func.SystemLogger(Define.LogStatus.EXCEPTION, this, exc.Message + System.Environment.NewLine + exc.StackTrace);
                    }
                }));
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, e.Message + System.Environment.NewLine + e.StackTrace);
            }
        }
        /// <summary>
        /// Each button maps to a fixed ClosePosition type: market 2, ask 1, bid 0.
        /// </summary>
        private void btn_market_Click(object sender, RoutedEventArgs e)
        {
            ClosePosition(2);
        }

        private void btn_ask_Click(object sender, RoutedEventArgs e)
        {
            ClosePosition(1);
        }

        private void btn_bid_Click(object sender, RoutedEventArgs e)
        {
            ClosePosition(0);
        }
        /// <summary>
        /// The tick value, the tick checkbox and both radio buttons all lead to SetButton, so
        /// captions and the chase preview follow each change of input.
        /// </summary>
        private void intUpDown_tick_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SetButton();
        }
        private void checkBox_tick_Click(object sender, RoutedEventArgs e)
        {
            SetButton();
        }
        private void radioButton_short_Checked(object sender, RoutedEventArgs e)
        {
            SetButton();
        }

        private void radioButton_long_Checked(object sender, RoutedEventArgs e)
        {
            SetButton();
        }
        /// <summary>
        /// Refreshes the button captions and the chase-price preview from the current side,
        /// quantity and tick. This runs whenever any of those inputs changes.
        /// </summary>
        private void SetButton()
        {
            try
            {
                // Value.Value throws on an empty box; the catch logs it and the captions keep
                // their previous text.
                int checkQty = 0;
                if ((bool)radioButton_long.IsChecked == true)
                    checkQty = intUpDown_longQty.Value.Value;
                else
                    checkQty = intUpDown_shortQty.Value.Value;
                // Bid and ask captions carry the same text, the action word for the side plus the
                // quantity: a long close of 5 shows "Sell 5" with the fallback strings, a short
                // close "Buy 5".
                if ((bool)radioButton_long.IsChecked == true)
                {
                    closeData.BidQty = ((string)Func.GetResource("ClosePositionWindow.k18", "Sell")).ToString() + " " + checkQty;
                    closeData.AskQty = ((string)Func.GetResource("ClosePositionWindow.k18", "Sell")).ToString() + " " + checkQty;
                    // The market button shows only the action word from its own resource key,
                    // without the quantity.
                    btn_market.Content = ((string)Func.GetResource("ClosePositionWindow.k14", "Sell")).ToString();
                }
                else
                {
                    closeData.BidQty = ((string)Func.GetResource("ClosePositionWindow.k17", "Buy")).ToString() + " " + checkQty;
                    closeData.AskQty = ((string)Func.GetResource("ClosePositionWindow.k17", "Buy")).ToString() + " " + checkQty;
                    btn_market.Content = ((string)Func.GetResource("ClosePositionWindow.k13", "Buy")).ToString();
                }
                // Checking the tick box enables the tick input and the time-in-force combobox. The
                // combobox keeps its selection while disabled, and the order builders read
                // SelectedIndex either way.
                if ((bool)checkBox_tick.IsChecked == true)
                {
                    intUpDown_tick.IsEnabled = true;
                    combobox_tif.IsEnabled = true;

                    // A long close sells against the bid, so a positive tick moves the price down.
                    // A short close buys against the ask, so a positive tick moves the price up.
                    // For example, tick 2 on a long close becomes "-2".
                    string tick = Math.Abs(intUpDown_tick.Value.Value).ToString();
                    if (radioButton_long.IsChecked == true)
                    {
                        if (intUpDown_tick.Value.Value >= 0)
                            tick = "-" + tick;
                        else
                            tick = "+" + tick;
                        decimal bid = 0;
                        // If the bid does not parse, it is treated as 0, and the chase price is
                        // computed from 0.
                        decimal.TryParse(pdata.Bid, out bid);
                        // int.Parse turns the signed text back into an int, so "-2" becomes -2 and
                        // "+0" or "-0" becomes 0, which leaves the preview at the bid.
                        decimal chaseBid = TCoreAPI.Util.GetPriceByTick(pdata.Symbol, bid, int.Parse(tick));
                        // Only the preview for the current side is shown; the other is collapsed,
                        // so switching sides swaps which chase caption is visible.
                        closeData.ChaseBid = ((string)Func.GetResource("ClosePositionWindow.k12", "")).ToString() + " " + chaseBid;
                        closeData.ChaseBidVisibility = Visibility.Visible;
                        closeData.ChaseAskVisibility = Visibility.Collapsed;
                    }
                    else if (radioButton_short.IsChecked == true)
                    {
                        // Short close mirrors the long case: a positive tick gets "+", so tick 2
                        // becomes "+2" applied to the ask.
                        if (intUpDown_tick.Value.Value >= 0)
                            tick = "+" + tick;
                        else
                            tick = "-" + tick;
                        decimal ask = 0;
                        decimal.TryParse(pdata.Ask, out ask);
                        decimal chaseAsk = TCoreAPI.Util.GetPriceByTick(pdata.Symbol, ask, int.Parse(tick));
                        closeData.ChaseAsk = ((string)Func.GetResource("ClosePositionWindow.k12", "")).ToString() + " " + chaseAsk;
                        closeData.ChaseAskVisibility = Visibility.Visible;
                        closeData.ChaseBidVisibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    // Unchecked: both inputs are disabled and neither chase preview is shown.
                    intUpDown_tick.IsEnabled = false;
                    combobox_tif.IsEnabled = false;
                    closeData.ChaseBidVisibility = Visibility.Collapsed;
                    closeData.ChaseAskVisibility = Visibility.Collapsed;
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        private void SetData()
        {
            try
            {
                if (pdata == null)
                    return;
                try
                {
                    // SetButton runs once here with whatever the XAML set, then again through the
                    // handlers as the writes below change quantity and side.
                    SetButton();
                    // Title is the resource text, default "Close Position", then " - " and
                    // pdata.Product.
                    Title = Func.GetResource("ClosePositionWindow.k01", "Close Position").ToString() + " - " + pdata.Product;
                    #region 修改多單空單數量
                    // If both sides have a position, long is preferred. Short is selected only
                    // when long was not checked.
                    if (pdata.LongAvailable > 0)
                    {
                        // Each side with a positive available quantity is enabled and prefilled
                        // with its full amount, so by default the whole position is closed.
                        stackPanel_long.IsEnabled = true;
                        intUpDown_longQty.Minimum = (1);
                        // This write fires intUpDown_longQty_ValueChanged, whose clamp finds the
                        // value equal to LongAvailable and queues nothing.
                        intUpDown_longQty.Value = (pdata.LongAvailable);
                        radioButton_long.IsChecked = true;
                    }
                    if (pdata.ShortAvailable > 0)
                    {
                        stackPanel_short.IsEnabled = true;
                        intUpDown_shortQty.Minimum = (1);
                        intUpDown_shortQty.Value = pdata.ShortAvailable;
                        // When neither side has a position, no radio button is set here and both
                        // panels keep their XAML state.
                        if (radioButton_long.IsChecked.Value == false)
                            radioButton_short.IsChecked = true;
                    }
                    #endregion
                }
                catch (Exception exc)
                {
                    Func.SystemLogger(Define.LogStatus.EXCEPTION, this, exc.Message + System.Environment.NewLine + exc.StackTrace);
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        private void OrderTypeMatrixConver2Dict_OrderTypeMatrix(string orderTypeMatrix)
        {
            // The matrix is cleared first, so order types the broker no longer reports do not
            // linger from a previous call.
            dict_orderTypeMatrix.Clear();
            // Example: "MARKET:ROD;LIMIT:ROD,IOC,FOK" gives two entries; an empty string splits
            // into one empty piece, which is skipped and leaves the dictionary empty.
            string[] arrOrderTypeMatrixResult = orderTypeMatrix.Split(';');
            foreach (string strOrderTypeMatrix in arrOrderTypeMatrixResult)
            {
                if (strOrderTypeMatrix != "")
                {
                    string[] arrOrderTypeSupportTIF = strOrderTypeMatrix.Split(':');
                    // An entry without ':' throws IndexOutOfRangeException here; both callers
                    // catch and log it, leaving the dictionary partly filled.
                    List<string> list_chaseConditionTypeSupport = arrOrderTypeSupportTIF[1].Split(',').ToList<string>();
                    dict_orderTypeMatrix[arrOrderTypeSupportTIF[0]] = list_chaseConditionTypeSupport;
                }
            }
        }
        private void SetOrderTypeMatrix()
        {
            try
            {
                // Cleared even when TradeAPI is null, in which case no "LIMIT" entry exists
                // afterwards and the combobox is left as it was.
                dict_orderTypeMatrix.Clear();
                string userAccount = pdata.Account;
                string userProduct = pdata.Product;
                string userBrokerId = pdata.BrokerID;

                if (TradeAPI != null)
                {
                    Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[SetData] brokerid=" + userBrokerId + " account=" + userAccount + " symbol=" + pdata.Symbol + " GetOrderTypeMatrix start...");
                    string strOrderTypeMatrixResult = TradeAPI.GetOrderTypeMatrix(userBrokerId, userAccount, pdata.Symbol, 0).ToUpper();
                    Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[SetData] brokerid=" + userBrokerId + " account=" + userAccount + " symbol=" + pdata.Symbol + " GetOrderTypeMatrix=" + strOrderTypeMatrixResult);
                    OrderTypeMatrixConver2Dict_OrderTypeMatrix(strOrderTypeMatrixResult);
                }

                if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                {
                    // The list is captured before queuing, so a later Clear of the shared
                    // dictionary does not change what this update applies.
                    List<string> list_TimeInForceType = dict_orderTypeMatrix["LIMIT"];
                    // Unlike SetTimeInForce, this update sets each of the three items to Visible
                    // or Collapsed, so items hidden by an earlier matrix come back.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                    {
                        try
                        {
                            // Indexes 1 to 3 are ROD, IOC and FOK; index 0 is the collapsed blank
                            // item.
                            ComboBoxItem rod_item = combobox_tif.Items[1] as ComboBoxItem;
                            // Items[1] to Items[3] are read by position; a combobox with fewer
                            // than four items throws here, and the update is logged and dropped.
                            ComboBoxItem ioc_item = combobox_tif.Items[2] as ComboBoxItem;
                            ComboBoxItem fok_item = combobox_tif.Items[3] as ComboBoxItem;

                            if (list_TimeInForceType.Contains("ROD") == true)
                                rod_item.Visibility = Visibility.Visible;
                            else
                                rod_item.Visibility = Visibility.Collapsed;
                            if (list_TimeInForceType.Contains("IOC") == true)
                                ioc_item.Visibility = Visibility.Visible;
                            else
                                ioc_item.Visibility = Visibility.Collapsed;
                            if (list_TimeInForceType.Contains("FOK") == true)
                                fok_item.Visibility = Visibility.Visible;
                            else
                                fok_item.Visibility = Visibility.Collapsed;

                            //取得第一個ComboBoxItem
                            foreach (ComboBoxItem item in combobox_tif.Items)
                            {
                                if (item.Visibility == Visibility.Visible)
                                {
                                    // Setting IsSelected on the first visible item selects it, as
                                    // SelectedItem does in SetTimeInForce; the blank item at index
                                    // 0 is passed over while collapsed.
                                    item.IsSelected = true;
                                    break;
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            Func.SystemLogger(Define.LogStatus.EXCEPTION, this, exc.Message + System.Environment.NewLine + exc.StackTrace);
                        }
                    }));
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, e.Message + System.Environment.NewLine + e.StackTrace);
            }
        }
        /// <summary>
        /// Only QUOTE_DATA_NOTIFY updates are handled; SecurityType 1, 2 and 3 each cast QuoteData
        /// to their own quote class, and any other type is ignored.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                if (DataType == (int)TCQuoteWrapperAPILib.TCQuoteDataType.QUOTE_DATA_NOTIFY)
                {
                    switch (SecurityType)
                    {
                        case 1://證券
                            TCQuoteWrapperAPILib.QuoteDataStock quote;
                            // The cast throws if QuoteData is not the matching class; the catch
                            // logs it and this update is dropped.
                            quote = (TCQuoteWrapperAPILib.QuoteDataStock)QuoteData;
                            // A quote for a different symbol is unsubscribed and ignored, so
                            // prices in the window always refer to pdata.Symbol.
                            if (quote.Symbol != pdata.Symbol)
                            {
                                // The foreign symbol is unsubscribed with the same first argument
                                // used for pdata.Symbol, then the update is dropped.
                                TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, quote.Symbol);
                                Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[QuoteAPI_OnQuoteData] quote symbol is not match!! quote.Symbol=" + quote.Symbol + " pdata.Symbol=" + pdata.Symbol);
                                return;
                            }
                            // Int64.MinValue marks a missing price, which is shown as an empty
                            // string.
                            pdata.Bid = quote.Bid == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.Bid);
                            pdata.Ask = quote.Ask == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.Ask);
                            // closeData gets the same display strings, so the bid/ask buttons and
                            // the rest of the window show the same prices.
                            closeData.Bid = pdata.Bid;
                            closeData.Ask = pdata.Ask;
                            // The quote callback may arrive off the UI thread, so the button
                            // refresh is queued on the dispatcher.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                            {
                                // SetButton recomputes the chase preview from the new bid or ask.
                                SetButton();
                            }));
                            break;
                        case 2://期貨
                            TCQuoteWrapperAPILib.QuoteDataFuture Fquote;
                            Fquote = (TCQuoteWrapperAPILib.QuoteDataFuture)QuoteData;
                            // Same steps as the case above, applied to QuoteDataFuture.
                            if (Fquote.Symbol != pdata.Symbol)
                            {
                                TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, Fquote.Symbol);
                                Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[QuoteAPI_OnQuoteData] quote symbol is not match!! quote.Symbol=" + Fquote.Symbol + " pdata.Symbol=" + pdata.Symbol);
                                return;
                            }
                            pdata.Bid = Fquote.Bid == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(Fquote.Symbol, Fquote.Bid);
                            pdata.Ask = Fquote.Ask == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(Fquote.Symbol, Fquote.Ask);
                            closeData.Bid = pdata.Bid;
                            closeData.Ask = pdata.Ask;
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                            {
                                SetButton();
                            }));
                            break;
                        case 3://選擇
                            TCQuoteWrapperAPILib.QuoteDataOption Oquote;
                            Oquote = (TCQuoteWrapperAPILib.QuoteDataOption)QuoteData;
                            // Same steps again, applied to QuoteDataOption.
                            if (Oquote.Symbol != pdata.Symbol)
                            {
                                TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, Oquote.Symbol);
                                Func.SystemLogger(Define.LogStatus.INFORMATION, this, "[QuoteAPI_OnQuoteData] quote symbol is not match!! quote.Symbol=" + Oquote.Symbol + " pdata.Symbol=" + pdata.Symbol);
                                return;
                            }
                            pdata.Bid = Oquote.Bid == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(Oquote.Symbol, Oquote.Bid);
                            pdata.Ask = Oquote.Ask == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(Oquote.Symbol, Oquote.Ask);
                            closeData.Bid = pdata.Bid;
                            closeData.Ask = pdata.Ask;
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                            {
                                SetButton();
                            }));
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, e.Message + System.Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// The close button and the title bar come from the window template; each part is tested
        /// for null, so a style without them applies and simply hooks nothing.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                var Close = this.GetTemplateChild("PART_Close") as System.Windows.Controls.Button;
                if (Close != null)
                {
                    Close.Click += btn_close_Click;
                }
                var titleBar = this.GetTemplateChild("PART_TITLEBAR") as System.Windows.Controls.Border;

                if (titleBar != null)
                {
                    titleBar.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
                }
            }
            catch (Exception exc)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, exc.Message + System.Environment.NewLine + exc.StackTrace);
            }
        }
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only hooked when the template supplies PART_TITLEBAR, so the window moves by
            // dragging that border.
            this.DragMove();
        }
        /// <summary>
        /// Closing here raises Closed, which unregisters the message and unsubscribes the quote.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void intUpDown_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects typed text that is not a positive integer.
            e.Handled = !Common.IsTextAllowed_PosInt(e.Text);
        }

        private void intUpDown_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Copy, cut and paste are blocked, so pasted text cannot get past the input filter.
            if ((e.Command == ApplicationCommands.Copy) ||
                (e.Command == ApplicationCommands.Cut) ||
                (e.Command == ApplicationCommands.Paste))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles the "CheckTradeCostResult" message. MsgData is "orderId,code". Any running
        /// timeout timer for that id is stopped first, so the timeout prompt cannot also appear.
        /// Code "2" asks the user before sending; every other code sends at once.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // Messages of any other group are ignored.
                if (Group.ToString() == "CheckTradeCostResult")
                {
                    // Example: "A1,2" gives orderId "A1" and code "2". Text without a comma makes
                    // array_data[1] throw, which is logged and leaves the order parked until its
                    // timeout fires.
                    string[] array_data = MsgData.ToString().Split(',');
                    string orderId = array_data[0];
                    string isContinue = array_data[1];
                    // Results for another window's id are ignored before touching the shared
                    // dictionaries, so that window's timer keeps running.
                    if (orderId != checkTradeCostId)
                        return;
                    Timer timer;
                    // The timer is disposed before the dialog below, because ShowDialog blocks and
                    // the timeout would otherwise fire while the user is still deciding.
                    if (dict_timer.TryGetValue(orderId, out timer))
                    {
                        if (timer != null)
                        {
                            timer.Dispose();
                        }
                        dict_timer.Remove(orderId);
                    }

                    // "2" means closing the position would not cover the trade cost, so the user
                    // must confirm. Declining closes the window and the pending order is never
                    // sent.
                    if (isContinue == "2")
                    {
                        TCoreAPI.DialogWindow Message = new TCoreAPI.DialogWindow(false);
                        Message.txtBlock1.Text = Func.GetResource("ClosePositionWindow.CheckTradeCostFalse", "卖出平仓所得无法覆盖交易成本，是否继续下单？").ToString();
                        Message.Owner = this;
                        Message.ShowDialog();
                        if (Message.DialogResult.HasValue == true &&
                            Message.DialogResult == true)
                        {
                            ContinueSendOrder(orderId);
                        }
                        else
                        {
                            Close();
                        }
                    }
                    else
                    {
                        ContinueSendOrder(orderId);
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
    }
}
