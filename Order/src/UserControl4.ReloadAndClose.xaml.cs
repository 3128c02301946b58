/*
 * Drives the position report's reload, close-all-net, close-all and close-selected buttons. Reload
 * unsubscribes the quote symbols and posts a ReloadPositionData message. It then starts a one-shot
 * timer whose callback, on a pool thread, checks the accounts still in
 * ToggleButtons.list_showLoading_position and marshals a timeout dialog to the UI thread. The
 * close-all buttons confirm through a dialog that a flag in the user setting file can suppress.
 * They then walk the grid rows and send orders: net closing goes through ClosePositionNetQty,
 * which picks side and quantity and hands off to the stock or futures/options builder. Each
 * builder creates a COM order object and calls TradeAPI.NewOrder2, and both share
 * ToggleButtons.dict_orderTypeMatrix.
 */
using Newtonsoft.Json.Linq;
using Order.Converter;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TCoreAPI;
using TCTradeWrapperAPILib;
using TCQuoteWrapperAPILib;
using FastOrderBox;
using I4Framework;
using Order;
using static I4Framework.Define;


namespace Order
{
    /// <summary>
    /// UserControl4.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl4 : UserControl
    {
        /// <summary>
        /// Re-queries positions rather than logging in again. It drops every quote subscription,
        /// asks for the reload by message, disables the button and arms a timeout watchdog; it does
        /// not wait for the reply itself.
        /// </summary>
        private void btn_reload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 20250221 改為重新查詢持倉 不是重登入
                Func.SystemLogger(Define.LogStatus.LOG, (object)this, new string[1] {
                "[btn_reload_Click] start"
                });

                // Each symbol is unsubscribed from both quotes and Greeks, so the subscription
                // list can start empty once positions come back.
                foreach (string taifexUnderlyingSymbol in m_subSymbolList)
                {
                    Quote.UnSubSymbol(QuoteAPI, 1, taifexUnderlyingSymbol);
                    Quote.UnSubGreeks(QuoteAPI, taifexUnderlyingSymbol);
                }

                // Both lists are cleared only after the loop, so the foreach never iterates a
                // collection that is being modified.
                m_subSymbolList.Clear();
                list_log_quote_symbol.Clear();

                // The reload runs wherever the ReloadPositionData message is handled; this handler
                // only posts it.
                int typeID = (int)AsyncEvents.ReloadPositionData;
                Func.SendMessage(this, MessageType.Message, typeID, "ReloadPositionData");

                // In this file the button is re-enabled only in ShowQueryFaileMessageWindow, after
                // a timeout dialog has been closed.
                btn_reload.IsEnabled = false;
                btn_reload.Content = (string)Func.GetResource("PositionReport.k003", (object)"Reloading...");

                // sec * 1000 = msec
                int byTime = Convert.ToInt32(Func.GetAppProperty("App.Reload.Timeout", "30", true)) * 1000;

                // 查詢持倉逾時則顯示 "查詢持倉逾時" 對話框
                if (reloadTimer == null)
                {
                    // With App.Reload.Timeout at its default of "30", the due time is 30 * 1000 =
                    // 30000 ms. A period of 0 makes the timer fire once. The null check means a
                    // second click while a timer is pending does not restart the countdown.
                    reloadTimer = new System.Threading.Timer(new System.Threading.TimerCallback(ReloadTimeOut), null, byTime, 0);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, (object)this, new string[1] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Timer callback, so it runs on a thread-pool thread. It disposes the timer and nulls the
        /// field so that the next reload click can arm a fresh one.
        /// </summary>
        private void ReloadTimeOut(object state)
        {
            try
            {
                if (reloadTimer != null)
                {
                    reloadTimer.Dispose();
                    reloadTimer = null;
                }

                // Accounts still in this list at timeout have not reported their positions. If the
                // list is empty, everything came back in time and this callback does nothing more.
                if (ToggleButtons.list_showLoading_position.Count > 0)
                {
                    // 記錄未返回Loading顯示異常的 acc
                    foreach (var value in ToggleButtons.list_showLoading_position)
                    {
                        Func.SystemLogger(Define.LogStatus.LOG, this, new[]{
                            $"[ReloadTimeOut] position reload timeout acc={value}"});
                    }
                    // 清除
                    ToggleButtons.list_showLoading_position.Clear();

                    Func.SystemLogger(Define.LogStatus.LOG, (object)this, new string[1] { "重新查詢持倉超過 10000 ms -> 顯示查詢逾時" });
                    // This runs on the timer thread, so the dialog is opened through the helper
                    // that dispatches to the UI thread.
                    this.ShowQueryFaileMessageWindow(8);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, (object)this, new string[1] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Queues the timeout dialog on the control's dispatcher, because WPF windows and controls
        /// may only be touched from the UI thread. BeginInvoke returns at once, so the timer thread
        /// never blocks on the dialog.
        /// </summary>
        private void ShowQueryFaileMessageWindow(int msg_type)
        {
            // 改用主執行緒開啟，避免多執行緒操作 UI 的例外
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Delegate)(ThreadStart)(() =>
            {
                try
                {
                    // ShowDialog blocks inside the dispatched callback. The button text reset and
                    // the hiding of border_loading happen only after the user closes the dialog.
                    DialogWindow dialogWindow = new DialogWindow(msg_type);
                    dialogWindow.Owner = Application.Current.MainWindow;
                    //呼叫該視窗
                    dialogWindow.ShowDialog();
                    btn_reload.IsEnabled = true;
                    btn_reload.Content = (string)Func.GetResource("Margin.k26", (object)"Reload");
                    // 隱藏 border_loading
                    border_loading.Visibility = Visibility.Collapsed;
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, (object)this, new string[1] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
            }));
        }

        /// <summary>
        /// 全部淨持倉平倉
        /// </summary>
        private void btn_allNetQtyclose_Click(object sender, RoutedEventArgs e)
        {
            // Closes the net quantity of every grid row after a confirmation. Stocks are filtered
            // by the StockSymbols setting, and each row is sent through ClosePositionNetQty.
            try
            {
                // The dialog is always built, even when the setting suppresses it. A dialog that
                // is never shown keeps a null DialogResult, which the check below relies on.
                TCoreAPI.DialogWindow dialogWindow = new TCoreAPI.DialogWindow(false);
                dialogWindow.Owner = Application.Current.MainWindow;
                dialogWindow.Width = 320;
                dialogWindow.Height = 180;
                dialogWindow.txtBlock1.Text = (string)Func.GetResource("OrderManager.DialogWindow.k17", (object)"是否要将画面上的净持仓全数平仓！？") + Environment.NewLine + (string)Func.GetResource("OrderManager.DialogWindow.k18", (object)"此操作将撤销平仓挂单和行权挂单，再以市价发出平仓指令，但不确保成交。");
                dialogWindow.checkBox.Visibility = Visibility.Visible;
                dialogWindow.checkBox.Content = (string)Func.GetResource("OrderManager.DialogWindow.k24", (object)"下次不再提示");
                // The flag in the user setting file defaults to "0" (ask) when the file or the key
                // is absent. "1" skips the confirmation.
                string setting_value = "0";
                if (File.Exists(Order.UserControl1.user_setting_file_appm))
                {
                    setting_value = Util.ReadString("Common", "DoNotShowCancelCloseWorkingMsg", "0", Order.UserControl1.user_setting_file_appm, "utf-8", 1024);
                }
                if (setting_value == "0")
                {
                    dialogWindow.ShowDialog();
                    // Ticking the box writes "1" only for later clicks. This click still proceeds
                    // only if the dialog itself returned true.
                    if (dialogWindow.checkBox.IsChecked == true)
                    {
                        Util.WriteString("Common", "DoNotShowCancelCloseWorkingMsg", "1", Order.UserControl1.user_setting_file_appm, "utf-8");
                    }
                }
                // A stored value other than "0" or "1" shows no dialog and leaves DialogResult
                // null, so nothing is closed.
                if (setting_value == "1" || dialogWindow.DialogResult == true)
                {
                    bool is_contain_close_working_symbol = false;
                    // The scan copies the items to a list and looks only at visible, non-topmost
                    // rows. It stops at the first row whose GetNoMarketTrans result is non-empty.
                    foreach (PositionData pdata in myDataGrid.Items.Cast<PositionData>().ToList())
                    {
                        if (pdata.IsShow && pdata.IsTopMost == false)
                        {
                            string rv = ToggleButtons.TradeAPI.GetNoMarketTrans($"{pdata.BrokerID}-{pdata.Account}", pdata.Symbol);
                            Func.SystemLogger(Define.LogStatus.LOG, (object)this, new string[1] { $"[btn_allNetQtyclose_Click] BrokerID={pdata.BrokerID} Account={pdata.Account} Symbol={pdata.Symbol} GetNoMarketTrans={rv}" });
                            if (rv != "")
                            {
                                is_contain_close_working_symbol = true;
                                break;
                            }
                        }
                    }
                    if (is_contain_close_working_symbol)
                    {
                        string products = ((string)Func.GetResource("PositionReport.k95", (object)"Some Products")).ToString();
                        Window window = Util.ShowDialogMessage(4, products);
                        // Only an explicit false cancels. A null result, such as a dialog closed
                        // without a choice, lets the close go ahead.
                        if (window.DialogResult != null && !(bool)window.DialogResult)
                        {
                            return;
                        }
                    }
                    // StockSymbols is read once as one string. An empty value means every stock
                    // row is closed.
                    string full_closer_list = ((string)Func.GetAppCommonProperty("StockSymbols", "")).ToString();
                    // Unlike the scan above, this loop takes every item, including hidden and
                    // topmost rows.
                    foreach (PositionData data in myDataGrid.Items)
                    {
                        try
                        {
                            //股票一起平
                            if (data.Symbol.StartsWith("TC.S"))
                            {
                                //如果list是空的，代表全部平。
                                if (full_closer_list == "")
                                {
                                    ClosePositionNetQty(data);
                                }
                                else
                                {
                                    // This is a substring test on the whole setting string, not a
                                    // match against a parsed list.
                                    if (full_closer_list.Contains(data.Symbol))
                                    {
                                        ClosePositionNetQty(data);
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                            }
                            else
                            {
                                // Every non-stock row is passed on; ClosePositionNetQty itself
                                // ignores symbols that are neither futures nor options.
                                ClosePositionNetQty(data);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The catch is per row, so one failing row does not stop the others
                            // from being closed.
                            Func.SystemLogger(Define.LogStatus.ERROR, (object)this, new string[1] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }
                }
            }
            catch (Exception ex2)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, (object)this, new string[1] { ex2.Message + Environment.NewLine + ex2.StackTrace });
            }
        }

        #region ClosePosition
        /// <summary>
        /// Computes which side and how much to close for one row and dispatches to the stock or
        /// futures/options builder. The callers in this file use the defaults, so price_type 0
        /// (market) and tick 0 reach the builders.
        /// </summary>
        private void ClosePositionNetQty(PositionData pdata, int price_type = 0, int tick = 0)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.LOG, this, new[]{
                    $"[ClosePositionNetQty] brokerid={pdata.BrokerID} account={pdata.Account} symbol={pdata.Symbol} GetOrderTypeMatrix start..."});
                string orderType = ToggleButtons.TradeAPI.GetOrderTypeMatrix(pdata.BrokerID, pdata.Account, pdata.Symbol, 0).ToUpper();
                Func.SystemLogger(Define.LogStatus.LOG, (object)this, new string[1] { $"[ClosePositionNetQty] brokerid={pdata.BrokerID} account={pdata.Account} symbol={pdata.Symbol} GetOrderTypeMatrix={orderType}" });
                orderType = orderType.ToUpper();
                int price_type2 = price_type;
                // This prefix includes the trailing dot, which is narrower than the "TC.S" test in
                // the click handlers.
                if (pdata.Symbol.StartsWith("TC.S."))
                {
                    string extCommands = "CancelCloseWorking=2";
                    // Stocks close LongAvailable plus WorkingShort. For example, 300 + 0 gives a
                    // 300-share order; a total of 0 or less sends nothing.
                    int availableCloseQty = pdata.LongAvailable + pdata.WorkingShort;
                    if (availableCloseQty > 0)
                    {
                        // Side 1 is the same value used below for a long-heavy futures row. Stocks
                        // carry CancelCloseWorking=2, while futures and options carry 3.
                        CloseStockPositionNetQty(pdata, Math.Abs(availableCloseQty), 1, price_type2, tick, extCommands);
                    }
                    return;
                }
                // Any symbol that is neither a stock nor TC.F./TC.O. returns without an order.
                if (!pdata.Symbol.StartsWith("TC.F.") && !pdata.Symbol.StartsWith("TC.O."))
                {
                    return;
                }
                Func.SystemLogger(Define.LogStatus.LOG, (object)this, new string[1] { $"[ClosePositionNetQty] symbol={pdata.Symbol} Qty={pdata.Qty} SumLongQty={pdata.SumLongQty} SumShortQty={pdata.SumShortQty} CombLongPosition={pdata.CombLongPosition} CombShortPosition={pdata.CombShortPosition}" });
                // pdata.Qty survives only when the two sides are equal, and in that case no order
                // is sent.
                int needClearQty = pdata.Qty;
                bool isShortMaxChannel = false;
                bool isLongMaxChannel = false;
                int buyCloseQty = pdata.SumLongQty;
                int sellCloseQty = pdata.SumShortQty;
                //SSE/SZSE 商品扣除組合部位
                if (pdata.Symbol.Contains(".SSE.") || pdata.Symbol.Contains(".SZSE."))
                {
                    // For SSE/SZSE symbols, positions held in combinations are taken out of each
                    // side before netting. Only positive counts are subtracted.
                    if (pdata.CombLongPosition > 0)
                    {
                        buyCloseQty -= pdata.CombLongPosition;
                    }
                    if (pdata.CombShortPosition > 0)
                    {
                        sellCloseQty -= pdata.CombShortPosition;
                    }
                }
                // Example: SumLongQty 5, SumShortQty 2 and CombLongPosition 1 on an SSE symbol
                // give 4 against 2, so the long side wins and 2 lots are closed. Equal sides set
                // neither flag.
                if (buyCloseQty > sellCloseQty)
                {
                    isLongMaxChannel = true;
                    needClearQty = buyCloseQty - sellCloseQty;
                }
                else if (sellCloseQty > buyCloseQty)
                {
                    isShortMaxChannel = true;
                    needClearQty = sellCloseQty - buyCloseQty;
                }
                string text = "CancelCloseWorking=3";
                // Side 1 is passed when the long side is larger and 2 when the short side is
                // larger; the builder maps this to the opposite order side.
                if (isLongMaxChannel)
                {
                    CloseFutureOptionPositionNetQty(pdata, Math.Abs(needClearQty), 1, price_type2, tick, text);
                }
                else if (isShortMaxChannel)
                {
                    CloseFutureOptionPositionNetQty(pdata, Math.Abs(needClearQty), 2, price_type2, tick, text);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, (object)this, new string[1] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Builds one stock order from the row and sends it. side names the position being closed,
        /// so Define.SIDE.Buy produces a sell order.
        /// </summary>
        private void CloseStockPositionNetQty(PositionData pdata, int qty, int side, int price_type, int tick, string extCommands)
        {
            try
            {
                string acc = pdata.Account;
                string product = pdata.Product;
                string brokerID = pdata.BrokerID;
                // The order object is a COM instance created from its class ID through
                // Marshal.GetTypeFromCLSID and Activator.CreateInstance.
                NOPStock stockOrder = (NOPStock)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("26A9FCF9-93E2-486F-8139-A3D2772957B9")));
                stockOrder.Symbol = pdata.Symbol;
                stockOrder.BrokerID = brokerID;
                stockOrder.Account = acc;
                stockOrder.OrderQty = Convert.ToInt32(qty);
                // UserKey1 carries the member ID, and UserKey3 tags the order as coming from
                // "OrderTicket".
                stockOrder.UserKey1 = Member.MemberID.ToString();
                stockOrder.UserKey3 = "OrderTicket";
                switch (price_type)
                {
                    // Case 0 is a market order with price "0". Its time-in-force comes from the
                    // broker's order-type matrix for this symbol.
                    case 0:
                        stockOrder.OrderType = 1;
                        Func.SystemLogger(Define.LogStatus.LOG, this, new[]{
                            $"[CloseStockPositionNetQty] brokerid={brokerID} account={acc} symbol={stockOrder.Symbol} GetOrderTypeMatrix start..."});
                        string orderType = ToggleButtons.TradeAPI.GetOrderTypeMatrix(brokerID, acc, stockOrder.Symbol, 0).ToUpper();
                        Func.SystemLogger(Define.LogStatus.LOG, (object)this, new string[1] { $"[CloseStockPositionNetQty] brokerid={brokerID} account={acc} symbol={stockOrder.Symbol} GetOrderTypeMatrix={orderType}" });
                        // The matrix string has the form "KEY:a,b;KEY2:c". For example,
                        // "MARKET:IOC,FOK;LIMIT:ROD" stores MARKET→[IOC,FOK] and LIMIT→[ROD].
                        // Empty segments, such as one left by a trailing ';', are skipped. A
                        // segment without ':' throws at content[1], the outer catch logs it, and
                        // no order is sent.
                        string[] arr = orderType.Split(new char[1] { ';' });
                        for (int i = 0; i < arr.Length; i++)
                        {
                            if (arr[i] != "")
                            {
                                string[] content = arr[i].Split(new char[1] { ':' });
                                List<string> orderTypes = content[1].Split(new char[1] { ',' }).ToList();
                                // The dictionary is shared through ToggleButtons and is only
                                // overwritten key by key, never cleared. A MARKET entry left by an
                                // earlier symbol is used when this symbol's string has none.
                                ToggleButtons.dict_orderTypeMatrix[content[0]] = orderTypes;
                            }
                        }
                        // The preference order is ROD (1), then IOC (2), then FOK (3). With the
                        // example above, TimeInForce becomes 2. With no MARKET entry, TimeInForce
                        // is left unset.
                        if (ToggleButtons.dict_orderTypeMatrix.ContainsKey("MARKET"))
                        {
                            List<string> marketMatrix = ToggleButtons.dict_orderTypeMatrix["MARKET"];
                            if (marketMatrix.Contains("ROD"))
                            {
                                stockOrder.TimeInForce = 1;
                            }
                            else if (marketMatrix.Contains("IOC"))
                            {
                                stockOrder.TimeInForce = 2;
                            }
                            else if (marketMatrix.Contains("FOK"))
                            {
                                stockOrder.TimeInForce = 3;
                            }
                        }
                        stockOrder.Price = "0";
                        break;
                    case 1: //最佳BuySell價
                        // Case 1 is a limit ROD order. Closing a long position sells at the bid;
                        // anything else buys at the ask. The price goes through
                        // Util.ConvertToTrade for the symbol.
                        stockOrder.OrderType = 2;
                        stockOrder.TimeInForce = 1;
                        if (side == Define.SIDE.Buy)//Sell
                        {
                            stockOrder.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Bid).ToString();
                        }
                        else
                        {
                            stockOrder.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Ask).ToString();
                        }
                        break;
                    case 2: //昨結價的檔數
                        {
                            decimal y_price;//昨結價
                            stockOrder.OrderType = 2;
                            stockOrder.TimeInForce = 1;
                            y_price = 0;
                            // If TradingPrice does not parse, TryParse leaves y_price at 0, and
                            // the tick shift starts from 0.
                            decimal.TryParse(pdata.TradingPrice, out y_price);
                            if (side == Define.SIDE.Buy)//Sell
                            {
                                // A sell moves the price down by tick steps and a buy moves it up,
                                // so a positive tick pushes the limit price toward the other side
                                // of the market.
                                y_price = Util.GetPriceByTick(pdata.Symbol, y_price, -tick);
                            }
                            else
                            {
                                y_price = Util.GetPriceByTick(pdata.Symbol, y_price, tick);
                            }
                            stockOrder.Price = Util.ConvertToTrade(pdata.Symbol, y_price.ToString()).ToString();
                            break;
                        }
                    // Cases 3 and 4 set order types 22 and 20 with time-in-force 2 and price "0".
                    case 3: //立即成或撤
                        stockOrder.OrderType = 22;
                        stockOrder.TimeInForce = 2;
                        stockOrder.Price = "0";
                        break;
                    case 4: //全部成交或撤
                        stockOrder.OrderType = 20;
                        stockOrder.TimeInForce = 2;
                        stockOrder.Price = "0";
                        break;
                    // Any other price_type leaves OrderType, TimeInForce and Price at the COM
                    // object's own values.
                    default:
                        break;
                }
                string side_text = "";
                // Define.SIDE.Buy becomes order Side 2 ("Sell") and Define.SIDE.Sell becomes Side
                // 1 ("Buy"). Any other value leaves Side unset and the text empty.
                if (side == Define.SIDE.Buy)//Sell
                {
                    stockOrder.Side = 2;
                    side_text = "Sell";
                }
                else if (side == Define.SIDE.Sell) //Buy
                {
                    stockOrder.Side = 1;
                    side_text = "Buy";
                }
                side_text = side_text + " Qty=" + qty;
                JObject json = new JObject();
                json["MSG"] = side_text;
                // UserKey2 holds compact JSON, for example {"MSG":"Sell Qty=300"}.
                stockOrder.UserKey2 = json.ToString(Newtonsoft.Json.Formatting.None);
                stockOrder.ExtCommands = extCommands;
                if (ToggleButtons.TradeAPI != null)
                {
                    // The quantity guard exists only on the API path.
                    if (stockOrder.OrderQty <= 0)
                    {
                        return;
                    }
                    // A negative return marks a rejected order.
                    int rv = ToggleButtons.TradeAPI.NewOrder2(ProdType.STOCK, stockOrder);
                    Func.SystemLogger(Define.LogStatus.LOG, this, new[]{
                        $"[CloseStockPositionNetQty] [New Order] ret={rv}" +
                        $"[Exchange]{stockOrder.Exchange}" +
                        $"[Security]{stockOrder.Security}" +
                        $"[Symbol]{stockOrder.Symbol}" +
                        $"[BrokerID]{stockOrder.BrokerID}" +
                        $"[Account]{stockOrder.Account}" +
                        $"[OrderQty]{stockOrder.OrderQty}" +
                        $"[UserKey1]{stockOrder.UserKey1}" +
                        $"[UserKey2]{stockOrder.UserKey2}" +
                        $"[Side]{stockOrder.Side}" +
                        $"[OrderType]{stockOrder.OrderType}" +
                        $"[Price]{stockOrder.Price}" +
                        $"[StopPrice]{stockOrder.StopPrice}" +
                        $"[TimeInForce]{stockOrder.TimeInForce}" +
                        $"[ExtCommands]{stockOrder.ExtCommands}"});
                    if (rv < 0)
                    {
                        // -34 is returned silently; the existing comment ties it to the odd-lot
                        // trading window.
                        if (rv == -34)
                        {
                            //當日零股委託時間限9:00~13:30
                            return;
                        }
                        // Other failures are only logged; the user sees no dialog from this
                        // method.
                        string symbol_string = Util.GetSymbolName(stockOrder.Symbol);
                        string error_message = Util.GetNewOrderErrorMsg(rv);
                        Func.SystemLogger(Define.LogStatus.LOG, (object)this, new string[1] { $"[CloseStockPositionNetQty] [New Order] error message = {error_message} symbol = {stockOrder.Symbol}" });
                    }
                }
                else
                {
                    // Without a TradeAPI, the built order is handed off as an API message with no
                    // quantity check.
                    Func.SendMessage((object)this, MessageType.API, (object)stockOrder, "Order.UserControl4.ClosePosition");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, (object)this, new string[1] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Builds one futures/options order the same way as the stock builder, adding position
        /// effect, slicing and disclose settings. It sends the order only through TradeAPI.
        /// </summary>
        private void CloseFutureOptionPositionNetQty(PositionData pdata, int qty, int side, int price_type, int tick, string ExtCommands)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.LOG, this, new[]{
                    $"[CloseFutureOptionPositionNetQty] {pdata.Symbol}" + 
                    $" qty={qty}" +
                    $" side={side}" +
                    $" price_type={price_type}" +
                    $" tick={tick}" +
                    $" ExtCommands{ExtCommands}"});
                string acc = pdata.Account;
                string product = pdata.Product;
                string brokerID = pdata.BrokerID;
                // This is a COM instance of the futures/options order type, created from its class
                // ID.
                NOPFutOpt futOptOrder = (NOPFutOpt)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("FD1350F3-7D1B-4DAF-840F-B7BF6DE06607")));
                futOptOrder.Symbol = pdata.Symbol;
                futOptOrder.BrokerID = brokerID;
                futOptOrder.Account = acc;
                futOptOrder.UserKey1 = Member.MemberID.ToString();
                futOptOrder.UserKey3 = "OrderTicket";
                switch (price_type)
                {
                    // The price_type cases mirror the stock builder, including the shared matrix
                    // dictionary and the ROD/IOC/FOK preference.
                    case 0:
                        futOptOrder.OrderType = 1;
                        Func.SystemLogger(Define.LogStatus.LOG, this, new[]{
                            $"[CloseFutureOptionPositionNetQty] brokerid={brokerID} account={acc} symbol={futOptOrder.Symbol} GetOrderTypeMatrix start..."});
                        string orderType = ToggleButtons.TradeAPI.GetOrderTypeMatrix(brokerID, acc, futOptOrder.Symbol, 0).ToUpper();
                        Func.SystemLogger(Define.LogStatus.LOG, (object)this, new string[1] { $"[CloseFutureOptionPositionNetQty] brokerid={brokerID} account={acc} symbol={futOptOrder.Symbol} GetOrderTypeMatrix={orderType}" });
                        string[] arr = orderType.Split(new char[1] { ';' });
                        for (int i = 0; i < arr.Length; i++)
                        {
                            if (arr[i] != "")
                            {
                                string[] content = arr[i].Split(new char[1] { ':' });
                                List<string> orderTypes = content[1].Split(new char[1] { ',' }).ToList();
                                ToggleButtons.dict_orderTypeMatrix[content[0]] = orderTypes;
                            }
                        }
                        if (ToggleButtons.dict_orderTypeMatrix.ContainsKey("MARKET"))
                        {
                            List<string> marketMatrix = ToggleButtons.dict_orderTypeMatrix["MARKET"];
                            if (marketMatrix.Contains("ROD"))
                            {
                                futOptOrder.TimeInForce = 1;
                            }
                            else if (marketMatrix.Contains("IOC"))
                            {
                                futOptOrder.TimeInForce = 2;
                            }
                            else if (marketMatrix.Contains("FOK"))
                            {
                                futOptOrder.TimeInForce = 3;
                            }
                        }
                        futOptOrder.Price = "0";
                        break;
                    case 1: //最佳BuySell價
                        futOptOrder.OrderType = 2;
                        futOptOrder.TimeInForce = 1;
                        if (side == Define.SIDE.Buy)//Sell
                        {
                            futOptOrder.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Bid).ToString();
                        }
                        else
                        {
                            futOptOrder.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Ask).ToString();
                        }
                        break;
                    case 2: //昨結價的檔數
                        {
                            decimal y_price;//昨結價
                            futOptOrder.OrderType = 2;
                            futOptOrder.TimeInForce = 1;
                            y_price = 0;
                            // A failed parse leaves 0 as the base price before the tick shift.
                            decimal.TryParse(pdata.TradingPrice, out y_price);
                            if (side == Define.SIDE.Buy)//Sell
                            {
                                y_price = Util.GetPriceByTick(pdata.Symbol, y_price, -tick);
                            }
                            else
                            {
                                y_price = Util.GetPriceByTick(pdata.Symbol, y_price, tick);
                            }
                            futOptOrder.Price = Util.ConvertToTrade(pdata.Symbol, y_price.ToString()).ToString();
                            break;
                        }
                    case 3: //立即成或撤
                        futOptOrder.OrderType = 22;
                        futOptOrder.TimeInForce = 2;
                        futOptOrder.Price = "0";
                        break;
                    case 4: //全部成交或撤
                        futOptOrder.OrderType = 20;
                        futOptOrder.TimeInForce = 2;
                        futOptOrder.Price = "0";
                        break;
                    default:
                        break;
                }
                string side_text = "";
                // Side mapping is the same as for stocks: closing a long position sells (2), and
                // closing a short position buys (1).
                if (side == Define.SIDE.Buy)//Sell
                {
                    futOptOrder.Side = 2;
                    side_text = "Sell";
                }
                else if (side == Define.SIDE.Sell) //Buy
                {
                    futOptOrder.Side = 1;
                    side_text = "Buy";
                }
                futOptOrder.ExtCommands = ExtCommands;

                futOptOrder.SlicedType = 0;
                futOptOrder.DiscloseQty = 0;

                // PositionEffect comes from the global setting AllClosePositionEffect, defaulting
                // to "6". A non-numeric value makes Int32.Parse throw, and the catch logs it with
                // no order sent.
                string position_effect = Func.GetAppGlobalPermanentData("AllClosePositionEffect", "6");
                futOptOrder.PositionEffect = Int32.Parse(position_effect);

                // The quantity is set after the switch, and the UserKey2 text is built from
                // OrderQty, so the logged quantity matches what is sent.
                futOptOrder.OrderQty = qty;

                side_text = side_text + " Qty=" + futOptOrder.OrderQty;

                JObject json = new JObject();
                json["MSG"] = side_text;

                futOptOrder.UserKey2 = json.ToString(Newtonsoft.Json.Formatting.None);
                futOptOrder.SlicedType = 0;
                futOptOrder.DiscloseQty = 0;

                // When TradeAPI is null, this method sends nothing; there is no message fallback
                // here.
                if (ToggleButtons.TradeAPI != null)
                {
                    if (futOptOrder.OrderQty <= 0)
                    {
                        return;
                    }
                    int rv = ToggleButtons.TradeAPI.NewOrder2(ProdType.FUTOPT, futOptOrder);
                    Func.SystemLogger(Define.LogStatus.LOG, this, new[]{
                        $"[CloseFutureOptionPositionNetQty] [New Order] ret={rv} ●" +
                        $"[Symbol]{futOptOrder.Symbol} ●" +
                        $"[BrokerID]{futOptOrder.BrokerID} ●" +
                        $"[Account]{futOptOrder.Account} ●" +
                        $"[OrderQty]{futOptOrder.OrderQty} ●" +
                        $"[UserKey1]{futOptOrder.UserKey1} ●" +
                        $"[UserKey2]{futOptOrder.UserKey2} ●" +
                        $"[UserKey3]{futOptOrder.UserKey3} ●" +
                        $"[Side]{futOptOrder.Side} ●" +
                        $"[OrderType]{futOptOrder.OrderType} ●" +
                        $"[PositionEffect]{futOptOrder.PositionEffect} ●" +
                        $"[TimeInForce]{futOptOrder.TimeInForce} ●" +
                        $"[Price]{futOptOrder.Price} ●" +
                        $"[ChasePrice]{futOptOrder.ChasePrice} ●" +
                        $"[StopPrice]{futOptOrder.StopPrice} ●" +
                        $"[TouchPrice]{futOptOrder.TouchPrice} ●" +
                        $"[TouchField]{futOptOrder.TouchField} ●" +
                        $"[TouchCondition]{futOptOrder.TouchCondition} ●" +
                        $"[GroupType]{futOptOrder.GroupType} ●" +
                        $"[GroupID]{futOptOrder.GroupID} ●" +
                        $"[ExtCommands]{futOptOrder.ExtCommands} ●" +
                        $"[Synthetic]{futOptOrder.Synthetic}"});
                    // No return code is skipped here, unlike -34 for stocks; every negative code
                    // is logged with its error message.
                    if (rv < 0)
                    {
                        string symbol_string = Util.GetSymbolName(futOptOrder.Symbol);
                        string error_message = Util.GetNewOrderErrorMsg(rv);
                        Func.SystemLogger(Define.LogStatus.LOG, (object)this, new string[1] { $"[CloseFutureOptionPositionNetQty] [New Order] error message = {error_message} symbol = {futOptOrder.Symbol}" });
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, (object)this, new string[1] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion


            /// <summary>
            /// Closes every grid row through CloseAllPosition after the same confirmation and
            /// working-order checks as the net close. It then reports at most one failure to the
            /// user.
            /// </summary>
            private void btn_allclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog text differs from the net-close one, but it uses the same suppression
                // flag, so ticking it silences both buttons.
                TCoreAPI.DialogWindow dialogWindow = new TCoreAPI.DialogWindow(false);
                dialogWindow.Owner = Application.Current.MainWindow;
                dialogWindow.Width = 320;
                dialogWindow.Height = 180;
                dialogWindow.txtBlock1.Text = (string)Func.GetResource("OrderManager.DialogWindow.k04", (object)"是否要将持仓全数平仓！？") + Environment.NewLine + (string)Func.GetResource("OrderManager.DialogWindow.k18", (object)"此操作将撤销平仓挂单和行权挂单，再以市价发出平仓指令，但不确保成交。");
                dialogWindow.checkBox.Visibility = Visibility.Visible;
                dialogWindow.checkBox.Content = (string)Func.GetResource("OrderManager.DialogWindow.k24", (object)"下次不再提示");
                string setting_value = "0";
                if (File.Exists(Order.UserControl1.user_setting_file_appm))
                {
                    setting_value = Util.ReadString("Common", "DoNotShowCancelCloseWorkingMsg", "0", Order.UserControl1.user_setting_file_appm, "utf-8", 1024);
                }
                if (setting_value == "0")
                {
                    dialogWindow.ShowDialog();
                    if (dialogWindow.checkBox.IsChecked == true)
                    {
                        Util.WriteString("Common", "DoNotShowCancelCloseWorkingMsg", "1", Order.UserControl1.user_setting_file_appm, "utf-8");
                    }
                }
                if (setting_value == "1" || dialogWindow.DialogResult == true)
                {
                    bool is_contain_close_working_symbol = false;
                    // Same scan as the net close: visible, non-topmost rows only, stopping at the
                    // first non-empty GetNoMarketTrans result.
                    foreach (PositionData pdata in myDataGrid.Items.Cast<PositionData>().ToList())
                    {
                        if (pdata.IsShow && pdata.IsTopMost == false)
                        {
                            string rv = ToggleButtons.TradeAPI.GetNoMarketTrans($"{pdata.BrokerID}-{pdata.Account}", pdata.Symbol);
                            Func.SystemLogger(Define.LogStatus.LOG, (object)this, new string[1] { $"[btn_allclose_Click] BrokerID={pdata.BrokerID} Account={pdata.Account} Symbol={pdata.Symbol} GetNoMarketTrans={rv}" });
                            if (rv != "")
                            {
                                is_contain_close_working_symbol = true;
                                break;
                            }
                        }
                    }
                    if (is_contain_close_working_symbol)
                    {
                        string products = ((string)Func.GetResource("PositionReport.k95", (object)"Some Products")).ToString();
                        Window window = Util.ShowDialogMessage(4, products);
                        if (window.DialogResult != null && !(bool)window.DialogResult)
                        {
                            return;
                        }
                    }
                    string full_closer_list = ((string)Func.GetAppCommonProperty("StockSymbols", "")).ToString();
                    // rv_temp keeps only the first failing return code; later failures are not
                    // reported.
                    int rv_temp = 0;
                    foreach (PositionData data in myDataGrid.Items)
                    {
                        try
                        {
                            //股票一起平
                            if (data.Symbol.StartsWith("TC.S"))
                            {
                                //如果list是空的，代表全部平。
                                if (full_closer_list == "")
                                {
                                    int rv = CloseAllPosition(data);
                                    // For stock rows, -34 is not kept as a failure.
                                    if (rv < 0 && rv != -34 && rv_temp == 0)
                                    {
                                        rv_temp = rv;
                                    }
                                }
                                else
                                {
                                    if (full_closer_list.Contains(data.Symbol))
                                    {
                                        int rv = CloseAllPosition(data);
                                        if (rv < 0 && rv != -34 && rv_temp == 0)
                                        {
                                            rv_temp = rv;
                                        }
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                            }
                            else
                            {
                                int rv = CloseAllPosition(data);
                                // For non-stock rows, any negative code counts, -34 included.
                                if (rv < 0 && rv_temp == 0)
                                {
                                    rv_temp = rv;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, (object)this, new string[1] { ex.Message + Environment.NewLine + ex.StackTrace });
                        }
                    }
                    // One dialog is shown after all rows have been tried, so a failure never stops
                    // the remaining closes.
                    if (rv_temp < 0)
                    {
                        string error_message = Util.GetNewOrderErrorMsg(rv_temp);
                        DialogWindow DialogWindow = new DialogWindow(6);
                        DialogWindow.Owner = Prop.MainWindow;
                        DialogWindow.text1.Text = error_message;
                        DialogWindow.ShowDialog();
                    }
                }
            }
            catch (Exception ex2)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, (object)this, new string[1] { ex2.Message + Environment.NewLine + ex2.StackTrace });
            }
        }

        /// <summary>
        /// Opens the close window for the selected row as a modal dialog.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no selection, the as-cast yields null, and that null is passed on to
                // ClosePositionWindow as it is.
                PositionData selectItem = myDataGrid.SelectedItem as PositionData;

                ClosePositionWindow cpWindow = new ClosePositionWindow(selectItem);

                // GetWindow returns null when the control is not hosted in a window; the
                // application's main window is then used as the owner.
                Window window = Window.GetWindow(this);
                if (window == null)
                {
                    cpWindow.Owner = Application.Current.MainWindow;
                }
                else
                {
                    cpWindow.Owner = window;
                }

                cpWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
