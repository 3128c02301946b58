/*
 * Lets the user close one open futures or options position by sending an order on the opposite
 * side, priced from live quotes. Picking a leg through the radio buttons records the symbol,
 * subscribes it on the quote API and asks the trade API for that symbol's order-type matrix. The
 * matrix is parsed into a shared dictionary from order-type name to allowed time-in-force codes,
 * which fills the order-type combo box. Its selection handler then shows the matching
 * time-in-force choices and price fields, and for limit orders fills the price from the bid, ask,
 * trading or reference price. Quote callbacks keep only data for the subscribed symbol and store
 * it in orderData, while the quote and trade connect messages redo the subscription and the matrix
 * load. Submitting builds a NOPFutOpt close order and hands it to NewOrder2, closing the window
 * once it has been handed over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using System.Diagnostics;
using TCoreAPI;
using TCTradeWrapperAPILib;
using NewOrderBox;
using I4Framework;
using Xceed.Wpf.Toolkit;
using FastOrderBox;
using System.Windows.Media.Animation;
using Newtonsoft.Json.Linq;

namespace Order
{
    public partial class CloseSinglePositionWindow : Window
    {
        /// <summary>
        /// Both API handles are static, so every instance of this window shares them. TradeAPI is
        /// tested for null in GetOrderTypeMatrix and before NewOrder2; a null at the
        /// GetOrderTypeMatrix call in ClosePosition lands in that method's catch and only gets
        /// logged.
        /// </summary>
        private static CTCTradeAPIEx TradeAPI = null;
        private static TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI = null;
        /// <summary>
        /// Maps an upper-cased order-type name to its allowed time-in-force codes. For example
        /// "LIMIT:ROD,IOC;MARKET:IOC;" becomes LIMIT -&gt; [ROD, IOC] and MARKET -&gt; [IOC]. Being
        /// static, each refresh replaces the contents seen by every open instance.
        /// </summary>
        private static Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();

        /// <summary>
        /// Holds the quote strings (Ask, Bid, TradingPrice, ReferencePrice) and the ROD/IOC/FOK
        /// visibility flags. The quote callback writes it, and the order-type selection handler
        /// reads it on the UI thread.
        /// </summary>
        private OrderBoxData orderData;

        /// <summary>
        /// Supplies broker, account, position side, the two leg symbols, OptCombID and product name
        /// for the close order and the matrix request.
        /// </summary>
        private PositionData positionData;
        /// <summary>
        /// Symbol is the leg the user picked; SubbedSymbol is the one actually subscribed on the
        /// quote API, and incoming quotes are matched against it.
        /// </summary>
        private string Symbol;
        private string SubbedSymbol;
        /// <summary>
        /// Static connection flags set by the command-message callbacks. The radio handlers read
        /// isQuoteConnected to decide whether to subscribe now or leave it to the connect message.
        /// </summary>
        private static bool isQuoteConnected = false;
        private static bool isTradeConnected = false;
        private string textprice;
        /// <summary>
        /// One-shot request: when true, the next matching quote fills textBox_price for a limit
        /// order and clears the flag. The market-style cases of the selection handler set it to
        /// false.
        /// </summary>
        private bool needSetPrice;
        /// <summary>
        /// Tag string of the selected order type ("1" market, "2" limit, "10" hit, "11" join, "22",
        /// "24"). ClosePosition and CloseFutureOptionPosition read it to choose the order build.
        /// </summary>
        private string OrderType;

        /// <summary>
        /// Compared with Define.SIDE.Sell and Define.SIDE.Buy to choose bid or ask as the default
        /// limit price. Any other value, such as the starting -1, falls through to the trading
        /// price.
        /// </summary>
        private int m_side = -1;
        /// <summary>
        /// Tick size of the current symbol, parsed in SetSymbol. textBox_price_LostFocus uses it to
        /// check that the typed price is a whole number of ticks.
        /// </summary>
        private decimal m_priceInterval;

        /// <summary>
        /// Reacts to quote connection state. A message of type 2 with code 0 marks the quote link
        /// down, and code 1 marks it up and resubscribes the currently chosen symbol.
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QuoteAPI_OnCommandMsg] MsgType=" + MsgType + 
                    " MsgCode=" + MsgCode);

                // Only message type 2 changes state; other types and codes are logged and ignored.
                if (MsgType == 2)
                {
                    switch (MsgCode)
                    {
                        case 0:
                            isQuoteConnected = false;
                            break;

                        case 1:
                            isQuoteConnected = true;
                            // The subscription runs on a new thread, so the callback returns
                            // without waiting for it. SetSymbol then goes through the Dispatcher
                            // because it writes to the quantity control, which belongs to the UI
                            // thread.
                            Thread _dl = new Thread(() =>
                            {
                                try
                                {
                                    // With no leg chosen yet, nothing is subscribed here; the
                                    // radio handlers subscribe as soon as a leg is picked while
                                    // connected.
                                    if (!string.IsNullOrEmpty(Symbol))
                                    {
                                        // Quote訂閱行情
                                        SubbedSymbol = Symbol;
                                        Quote.SubSymbol(QuoteAPI, 1, SubbedSymbol);

                                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                                        {
                                            SetSymbol();
                                        }));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            });
                            _dl.Start();

                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Tracks trade connection state. On connect (type 2, code 1) it reloads the order-type
        /// matrix so the combo box matches what the broker now reports.
        /// </summary>
        private void TradeAPI_OnCommandMsg(int nMsgType, int nMsgCode, string strMsgString)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[TradeAPI_OnCommandMsg] nMsgType=" + nMsgType + 
                    " nMsgCode=" + nMsgCode);

                if (nMsgType == 2)
                {
                    switch (nMsgCode)
                    {
                        case 0:
                            isTradeConnected = false;
                            break;

                        case 1:
                            isTradeConnected = true;
                            // GetOrderTypeMatrix returns at once if no symbol has been chosen, so
                            // this is harmless before a leg is picked.
                            GetOrderTypeMatrix();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles quote pushes. Only DataType 1 with SymbolType 3 is read, cast to
        /// QuoteDataOption, filtered to the subscribed symbol, and converted to display strings in
        /// positionData and orderData.
        /// </summary>
        void QuoteAPI_OnQuoteData(int SymbolType, int DataType, object QuoteData)
        {
            try
            {
                if (DataType == 1)      //dtOption
                {
                    if (SymbolType == 3)        //stOption
                    {
                        TCQuoteWrapperAPILib.QuoteDataOption quote = (TCQuoteWrapperAPILib.QuoteDataOption)QuoteData;

                        // A quote for any other symbol, for example one left over from the
                        // previously selected leg, is unsubscribed and dropped, so only
                        // SubbedSymbol keeps streaming here.
                        if (quote.Symbol != SubbedSymbol)
                        {
                            Quote.UnSubSymbol(QuoteAPI, 1, quote.Symbol);
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, 
                                "[QuoteAPI_OnQuoteData] quote symbol is not match!! quote.Symbol=" + quote.Symbol +
                                " SubbedSymbol=" + SubbedSymbol);
                            return;
                        }
                        // long.MinValue marks a field with no value; it becomes an empty string
                        // instead of being converted.
                        positionData.Bid = quote.Bid == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.Bid);
                        positionData.Ask = quote.Ask == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.Ask);
                        
                        string ask = quote.Ask == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.Ask);
                        string bid = quote.Bid == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.Bid);
                        string tp = quote.TradingPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.TradingPrice);
                        string rp = quote.ReferencePrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.ReferencePrice);

                        // These strings are what the limit case of
                        // combobox_OrderType_SelectionChanged reads when it sets a default price.
                        orderData.Ask = ask;
                        orderData.Bid = bid;
                        orderData.TradingPrice = tp;
                        orderData.ReferencePrice = rp;
                        // The flag is cleared before posting, so at most one price fill is queued
                        // per request even when quotes arrive quickly.
                        if (needSetPrice)
                        {
                            needSetPrice = false;
                            // textBox_price is a UI control and this callback is not assumed to
                            // run on the UI thread, so the write is posted through the Dispatcher.
                            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                // Only the limit type gets a price; any other OrderType leaves the
                                // box unchanged.
                                switch (this.OrderType)
                                {
                                    case "2":       //Limit
                                        // A sell side takes the bid and a buy side takes the ask.
                                        // For example, with Bid "101.5", Ask "102" and m_side
                                        // equal to Define.SIDE.Buy, the box shows "102".
                                        if (this.m_side == Define.SIDE.Sell)
                                        {
                                            textBox_price.Text = orderData.Bid;
                                        }
                                        else if (this.m_side == Define.SIDE.Buy)
                                        {
                                            textBox_price.Text = orderData.Ask;
                                        }
                                        else
                                        {
                                            decimal _tp = 0;
                                            if (decimal.TryParse(orderData.TradingPrice,out _tp))
                                            {
                                                textBox_price.Text = orderData.TradingPrice;
                                            }
                                        }
                                        // If the chosen price is "0", "-" or empty, for example
                                        // when the book side is empty and the quote gave "", the
                                        // reference price is used instead.
                                        if (textBox_price.Text == "0" || textBox_price.Text == "-" || textBox_price.Text == "")
                                        {
                                            textBox_price.Text = orderData.ReferencePrice;
                                        }
                                        break;
                                }
                            }));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {


        }

        /// <summary>
        /// Setting Handled stops the typed text from reaching the quantity box when the check
        /// fails.
        /// </summary>
        private void intUpDown_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Common.IsTextAllowed_PosInt(e.Text);
        }

        private void intUpDown_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Copy, cut and paste are swallowed so pasted text cannot skip the PreviewTextInput
            // filter.
            if (e.Command == System.Windows.Input.ApplicationCommands.Copy ||
                    e.Command == System.Windows.Input.ApplicationCommands.Cut ||
                    e.Command == System.Windows.Input.ApplicationCommands.Paste)
            {
                   e.Handled = true;
            }
        }

        private void intUpDown_KeyUp(object sender, KeyEventArgs e)
        {
            Common.CheckInputValueVaild(sender);
        }

        /// <summary>
        /// Hooks the custom window chrome. The template's PART_Close button closes the window and
        /// PART_TITLEBAR starts a drag; either part may be absent, in which case it is simply not
        /// wired.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Button btn_Close = this.GetTemplateChild("PART_Close") as Button;
                if (btn_Close != null)
                {
                    btn_Close.Click += new RoutedEventHandler(btn_close_Click);
                }

                Border bdr_titlebar = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (bdr_titlebar != null)
                {
                    bdr_titlebar.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, 
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Border Mouse Left Button Down
        /// 拖拖視窗
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left mouse button to be down, which holds here because this runs
            // from MouseLeftButtonDown.
            this.DragMove();
        }

        /// <summary>
        /// button Close click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Prepares for a newly chosen symbol: reads its tick size into m_priceInterval and resets
        /// the quantity box to 1 with no upper limit. It returns early when no symbol is set.
        /// </summary>
        private void SetSymbol()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[SetSymbol] Symbol=" + Symbol);
                if (string.IsNullOrEmpty(Symbol))
                {
                    return;
                }
                TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(Symbol);
                string tickSize = info.TickSize;

                // decimal.TryParse sets m_priceInterval to 0 when the tick size cannot be parsed,
                // which affects the check in textBox_price_LostFocus.
                if (decimal.TryParse(tickSize, out m_priceInterval))
                {
                    decimal.TryParse(tickSize, out m_priceInterval);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "TickSize error!! symbol=" + Symbol);
                }
                // Quantity goes back to 1 on each symbol change, and the maximum is int.MaxValue
                // rather than the position size.
                if (positionData != null)
                {
                    this.intUpDown_qty.Maximum = int.MaxValue;
                    this.intUpDown_qty.Value = 1;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Switches to leg A. The order of steps is: record Symbol, swap the quote subscription,
        /// refresh tick size and quantity, then reload the order-type matrix for the new symbol.
        /// </summary>
        private void radio_SymbolA_Checked(object sender, RoutedEventArgs e)
        {
            Symbol = positionData.SymbolA;
            // While quotes are down only Symbol is stored; the connect message in
            // QuoteAPI_OnCommandMsg later subscribes it and calls SetSymbol.
            if (!isQuoteConnected)
                return;
            // The old subscription is dropped first so only one symbol streams at a time. A late
            // quote for the old symbol is still filtered out by QuoteAPI_OnQuoteData.
            if (!string.IsNullOrEmpty(SubbedSymbol))
            {
                // Quote退訂目前的行情
                Quote.UnSubSymbol(QuoteAPI, 1, SubbedSymbol);
                SubbedSymbol = "";
            }

            // Quote訂閱行情
            SubbedSymbol = Symbol;
            Quote.SubSymbol(QuoteAPI, 1, SubbedSymbol);
            SetSymbol();
            // GetOrderTypeMatrix rebuilds the combo box, which in turn resets the time-in-force
            // and price fields for the new leg.
            GetOrderTypeMatrix();
        }

        /// <summary>
        /// Same sequence as radio_SymbolA_Checked, applied to leg B.
        /// </summary>
        private void radio_SymbolB_Checked(object sender, RoutedEventArgs e)
        {
            Symbol = positionData.SymbolB;
            if (!isQuoteConnected)
                return;

            if (!string.IsNullOrEmpty(SubbedSymbol))
            {
                // Quote退訂目前的行情
                Quote.UnSubSymbol(QuoteAPI, 1, SubbedSymbol);
                SubbedSymbol = "";
            }

            // Quote訂閱行情
            SubbedSymbol = Symbol;
            Quote.SubSymbol(QuoteAPI, 1, SubbedSymbol);
            SetSymbol();
            GetOrderTypeMatrix();
        }

        private void radio_SymbolA_long_Click(object sender, RoutedEventArgs e)
        {
        }

        private void radio_SymbolA_short_Click(object sender, RoutedEventArgs e)
        {
        }

        private void radio_SymbolB_long_Click(object sender, RoutedEventArgs e)
        {
        }

        private void radio_SymbolB_short_Click(object sender, RoutedEventArgs e)
        {
        }

        //----- 取可用OrderType

        private void OrderTypeMatrixConver2Dict_OrderTypeMatrix(string orderTypeMatrix)
        {
            // Parses a "NAME:TIF,TIF;NAME:TIF" string into dict_orderTypeMatrix. ClosePosition
            // uses it to refresh the shared dictionary before building an order.
            try
            {
                // Cleared first so order types reported for an earlier symbol do not linger.
                dict_orderTypeMatrix.Clear();

                string[] strOrderTypes = orderTypeMatrix.Split(';');

                foreach (string item in strOrderTypes)
                {
                    // A trailing ';' leaves an empty last piece, which is skipped.
                    if (item == "")
                        continue;

                    // "LIMIT:ROD,IOC" splits into "LIMIT" and "ROD,IOC". A piece with no ':'
                    // throws IndexOutOfRangeException at string2[1], which ends parsing with only
                    // the earlier entries kept. A repeated name overwrites the earlier list.
                    string[] string2 = item.Split(':');
                    List<string> list = string2[1].Split(',').ToList();
                    dict_orderTypeMatrix[string2[0]] = list;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //----- 平倉
        private void ClosePosition()
        {
            // Runs the submit flow. It refreshes the matrix, asks for confirmation on market
            // orders when the trade API reports a restriction, reads quantity and ticks, and hands
            // futures and options symbols to CloseFutureOptionPosition.
            try
            {
                // Fetched again here so the shared dictionary matches the current symbol at submit
                // time.
                string orderTypeMatrix = TradeAPI.GetOrderTypeMatrix(positionData.BrokerID, positionData.Account, Symbol, 0);

                // Upper-casing keeps the keys in line with the upper-case names the rest of the
                // window looks up, such as "MARKET".
                orderTypeMatrix = orderTypeMatrix.ToUpper();

                OrderTypeMatrixConver2Dict_OrderTypeMatrix(orderTypeMatrix);

                // Only market orders are checked with GetNoMarketTrans; the account key is
                // brokerid and account joined by "-".
                if (OrderType == "1")       //Market
                {
                    string result = TradeAPI.GetNoMarketTrans( positionData.BrokerID + "-" + positionData.Account, Symbol);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this,
                        "[GetNoMarketTrans] brokerid=" + positionData.BrokerID + " account=" + positionData.Account + " symbol=" + Symbol + " result=" + result);
                    // An empty result means no warning. Otherwise a dialog is shown; an explicit
                    // false DialogResult cancels the submit, while true, null or no dialog at all
                    // lets it go on.
                    if (result != "")
                    {
                        Window dg = TCoreAPI.Util.ShowMarketDialogMessage(result, Window.GetWindow(this),Symbol);
                        if (dg != null)
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[dialog.DialogResult] DialogResult=" + dg.DialogResult);
                            if (dg.DialogResult == false)
                            {
                                return;
                            }
                        }
                    }
                }
                //-- 委託量
                int qty = intUpDown_qty.Value.Value;
                //-- b/s
                int order_type = positionData.Side;     //1:long (sells), 2:short (buys)
                
                // The quantity read above and this tick count use Value.Value, which throws
                // InvalidOperationException when a box is empty; the catch then logs it and
                // nothing is sent. The tick count only matters for limit orders.
                int tick = intUpDown_tick.Value.Value;
                //-- 是否為商品交易指令
                Boolean isProductTrans = false;
                //-- 商品交易指令所需字串

                if (Symbol.StartsWith("TC.F.") ||
                    Symbol.StartsWith("TC.O."))
                {
                    // When the position belongs to an option combination, its id is passed as
                    // "OptCombID=<id>" in ExtCommands.
                    string extCommands = "";
                    if (!string.IsNullOrEmpty(positionData.OptCombID))
                    {
                        extCommands = "OptCombID=" + positionData.OptCombID;
                    }

                    // order_type carries positionData.Side and is received as the side parameter;
                    // OrderType, the selected combo tag, becomes order_type there.
                    isProductTrans = CloseFutureOptionPosition(positionData, qty, order_type, OrderType, tick, extCommands);
                }
                // The window closes whenever the call returns true, including after a rejection
                // dialog has been shown. No order is built for other symbols, so the window stays
                // open.
                if (isProductTrans)
                {
                    this.Close();
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this,
                      ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 平倉未平倉
        /// </summary>
        /// <param name="pdata"></param>
        /// <param name="qty"></param>
        /// <param name="side"></param>
        /// <param name="order_type"></param>
        /// <param name="tick"></param>
        /// <param name="extCommands"></param>
        /// <returns></returns>
        private Boolean CloseFutureOptionPosition(PositionData pdata, int qty, int side, string order_type, int tick, string extCommands)
        {
            // The result turns true only once the order has been handed to NewOrder2, so the
            // caller keeps the window open when building the order throws or nothing is sent.
            Boolean result = false;

            // Builds the close order field by field, then sends it through NewOrder2 when a trade
            // API exists and the quantity is positive. A negative return code is shown to the user
            // in a modal dialog.
            try
            {
               
                string account = pdata.Account;
                string _symbol = pdata.Product;         //Test:TC.O.TXO.201807.21000.C
                string brokerid = pdata.BrokerID;
                NOPFutOpt item = new NOPFutOpt();
                // The order uses the window's current Symbol, the leg the user selected, not
                // pdata.Product.
                item.Symbol = Symbol;
                item.BrokerID = brokerid;
                item.Account = account;

                item.UserKey1 = Member.MemberID;
                item.UserKey3 = "OrderTicket";
                //-- TIF
                ComboBoxItem cbi = combobox_TimeInForce.SelectedItem as ComboBoxItem;
                // The Tag of the selected time-in-force item decides the code: ROD gives 1, IOC
                // gives 2, FOK gives 3. With nothing selected cbi is null, the Tag access throws,
                // and the result stays false.
                string selectedTIF = cbi.Tag.ToString();
                // A tag other than these three leaves TimeInForce at whatever NOPFutOpt starts
                // with.
                switch (selectedTIF)
                {
                    case "ROD":
                        item.TimeInForce = 1;
                        break;
                    case "IOC":
                        item.TimeInForce = 2; 
                        break;
                    case "FOK":
                        item.TimeInForce = 3;
                        break;
                }

                // The close order takes the opposite side of the position: a position whose side
                // equals Define.SIDE.Buy gets item.Side 2 labelled "Sell", and Define.SIDE.Sell
                // gets item.Side 1 labelled "Buy". Any other side leaves Side unset and the label
                // empty.
                string tmpUserKey2Msg = "";
                //side
                if (side == Define.SIDE.Buy)
                {
                    item.Side = 2;      //Side(BS_S)
                    tmpUserKey2Msg = "Sell";
                }
                else if (side == Define.SIDE.Sell)
                {
                    item.Side = 1;      //Side(BS_B);
                    tmpUserKey2Msg = "Buy";
                }

                //order type
                switch (order_type)
                {
                    case "1":       //MARKET
                        item.OrderType = TCTradeWrapperAPILib.enum_OrderType.otMarket;
                        item.Price = "0";

                        break;
                    case "2":       //LIMIT
                        item.OrderType = TCTradeWrapperAPILib.enum_OrderType.otLimit;
                        // The typed display price is converted to the trade API's integer form.
                        long price = TCoreAPI.Util.ConvertToTrade(Symbol, this.textBox_price.Text);

                        //--調整tick
                        if (tick !=0)
                        {
                            // An unparsable tick size leaves _tickSize at 0, so the offset below
                            // is 0 and the typed price is sent as is.
                            var tickSize = TCoreAPI.Util.GetInstrumentInfo(Symbol).TickSize;
                            decimal _tickSize = 0;
                            decimal.TryParse(tickSize,out _tickSize);
                            // The tick size is scaled by 10,000,000,000 to match the integer
                            // price. For example, tick size "0.5" gives _tick = 5,000,000,000.
                            var _tick = (long)(_tickSize * 10000000000);
                            // The compare uses item.Side (1 or 2) against the Define.SIDE
                            // constants. When item.Side equals Define.SIDE.Sell the tick count is
                            // negated; the empty Buy branch keeps it positive.
                            if (item.Side == Define.SIDE.Buy)
                            {
                            }
                            else if (item.Side == Define.SIDE.Sell)
                            {
                                //賣出//使用相反tick
                                tick = tick * (-1);
                            }
                            // With _tick 5,000,000,000 and tick 2 the price moves up by
                            // 10,000,000,000, or down by the same amount when the count was
                            // negated.
                            price = price + (tick * _tick);
                        }
                        // Price is sent as the decimal string of the adjusted integer.
                        item.Price = price.ToString();
                        break;
                    case "10":       //HIT
                        item.OrderType = enum_OrderType.otHit;
                        item.Price = "0";

                        break;
                    case "11":       //JOIN
                        item.OrderType = enum_OrderType.otJoin;
                        item.Price = "0";

                        break;
                    case "22":       //5LVLMKT
                        item.OrderType = enum_OrderType.otMarketWith5;
                        item.Price = "0";

                        break;
                    case "24":  //MTL
                        item.OrderType = enum_OrderType.otMarketWithLeftOverAsLimit;
                        item.Price = "0";
                        break;
                }

                //-- Position effect
                item.PositionEffect = enum_PosEffect.pefClose;

                //-- qty
                item.OrderQty = qty;

                // The user message becomes, for example, "Sell Qty=3", which is stored as the
                // compact JSON {"MSG":"Sell Qty=3"} in UserKey2.
                tmpUserKey2Msg = tmpUserKey2Msg + " Qty=" + item.OrderQty;

                JObject jsonUserKey2 = new JObject();
                jsonUserKey2["MSG"] = tmpUserKey2Msg;
                item.UserKey2 = jsonUserKey2.ToString(Newtonsoft.Json.Formatting.None);
                item.SlicedType = enum_SlicedType.stNone;

                item.DiscloseQty = 0;
                item.ExtCommands = extCommands;

                // A zero quantity, or no trade API, skips sending and leaves the result false, so
                // the window stays open.
                if (TradeAPI != null && item.OrderQty > 0)
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this,
                        "[CloseFutureOptionPosition] brokerid=" + brokerid + " account=" + account +
                        " symbol=" + item.Symbol + " NewOrder2 start...");
                    // The result is set to true right after NewOrder2 returns, whatever iRet is;
                    // only its sign is checked below.
                    int iRet = TradeAPI.NewOrder2(9, item);
                    result = true;
                    Func.SystemLogger(Define.LogStatus.DEBUG, this,
                        "[CloseFutureOptionPosition] brokerid=" + brokerid + " account=" + account +
                        " symbol=" + item.Symbol + " NewOrder2 end...");

                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[New Order] " +
                                                        "●[Symbol]" + item.Symbol.ToString() + " " +
                                                        "●[BrokerID]" + item.BrokerID.ToString() + " " +
                                                        "●[Account]" + item.Account.ToString() + " " +
                                                        "●[OrderQty]" + item.OrderQty.ToString() + " " +
                                                        "●[UserKey1]" + item.UserKey1.ToString() + " " +
                                                        "●[UserKey2]" + item.UserKey2.ToString() + " " +
                                                        "●[UserKey3]" + item.UserKey3.ToString() + " " +
                                                        "●[Side]" + item.Side.ToString() + " " +
                                                        "●[OrderType]" + item.OrderType.ToString() + " " +
                                                        "●[PositionEffect]" + item.PositionEffect.ToString() + " " +
                                                        "●[TimeInForce]" + item.TimeInForce.ToString() + " " +
                                                        "●[Price]" + item.Price.ToString() + " " +
                                                        "●[ChasePrice]" + item.ChasePrice.ToString() + " " +
                                                        "●[StopPrice]" + item.StopPrice.ToString() + " " +
                                                        "●[TouchPrice]" + item.TouchPrice.ToString() + " " +
                                                        "●[TouchField]" + item.TouchField.ToString() + " " +
                                                        "●[TouchCondition]" + item.TouchCondition.ToString() + " " +
                                                        "●[GroupType]" + item.GroupType.ToString() + " " +
                                                        "●[GroupID]" + item.GroupID.ToString() + " " +
                                                        "●[ExtCommands]" + item.ExtCommands.ToString() + " " +
                                                        "●[Synthetic]" + item.Synthetic.ToString()
                                                        );

                    // A negative code is turned into text by GetNewOrderErrorMsg and shown with
                    // the product name in a modal dialog owned by the main window. ShowDialog
                    // blocks, so the caller closes this window only after the user dismisses the
                    // message.
                    if (iRet < 0)
                    {
                        string message = TCoreAPI.Util.GetNewOrderErrorMsg(iRet);

                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[New Order] error message = " + message
                            + " symbol = " + item.Symbol);

                        DialogWindow win = new DialogWindow(6, true, "", "");
                        win.Owner = I4Framework.Prop.MainWindow;
                        win.text1.Text = message + Environment.NewLine + "(" + pdata.ProductName + ")";
                        win.ShowDialog();

                    }

                }
            }

            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this,
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return result;
        }

        private void btn_submit_Click(object sender, RoutedEventArgs e)
        {
            // All submit logic, including validation and the confirmation dialog, lives in
            // ClosePosition.
            ClosePosition();
        }

        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Same clipboard block as intUpDown_PreviewExecuted, applied to the price text box.
            if (e.Command == System.Windows.Input.ApplicationCommands.Copy ||
                    e.Command == System.Windows.Input.ApplicationCommands.Cut ||
                    e.Command == System.Windows.Input.ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Allows digits, '.' and '-'. For example "12.5" and "-" pass, and "a" fails. Only the
        /// newly typed fragment is checked, not the whole text in the box.
        /// </summary>
        private static bool IsTextAllowed_Num(string text)
        {  //text is the entered string
            // regex.IsMatch(text) will be true if there's any non-matching character
            Regex regex = new Regex("[^0-9.-]+");

            return !regex.IsMatch(text);      // if IsMatch return false, means the input char is number, add char to textbox
        }

        /// <summary>
        /// Same as IsTextAllowed_Num without '-', so "3.5" passes and "-1" fails.
        /// </summary>
        private static bool IsTextAllowed_PosNum(string text)
        {  //text is the entered string
            // regex.IsMatch(text) will be true if there's any non-matching character
            Regex regex = new Regex("[^0-9.]+");

            return !regex.IsMatch(text);      // if IsMatch return false, means the input char is number, add char to textbox
        }

        /// <summary>
        /// Digits and '-' only, so "-2" passes and "0.5" fails.
        /// </summary>
        private static bool IsTextAllowed_Int(string text)
        {  //text is the entered string
            // regex.IsMatch(text) will be true if there's any non-matching character
            Regex regex = new Regex("[^0-9-]+");

            return !regex.IsMatch(text);      // if IsMatch return false, means the input char is number, add char to textbox
        }

        private void intUpDown_tick_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The tick box accepts a minus sign, so negative tick offsets can be entered.
            e.Handled = !IsTextAllowed_Int(e.Text);
        }

        /// <summary>
        /// Loads the order-type matrix for Symbol, parses it into dict_orderTypeMatrix, then on the
        /// UI thread rebuilds the order-type combo box and picks a default. Both trade connect and
        /// leg selection call it.
        /// </summary>
        public void GetOrderTypeMatrix()
        {
            try
            {
                if (TradeAPI == null)
                {
                    return;
                }
                if (string.IsNullOrEmpty(Symbol))
                {
                    return;
                }
                // Cleared before the fetch, so a failed call leaves the dictionary empty rather
                // than holding the previous symbol's types.
                dict_orderTypeMatrix.Clear();
                string orderTypeMatrix = TradeAPI.GetOrderTypeMatrix(positionData.BrokerID, positionData.Account, Symbol, 0);

                // Upper-cased so the names match the switch labels below, such as "MARKET" and
                // "5LVLMKT".
                orderTypeMatrix = orderTypeMatrix.ToUpper();

                Func.SystemLogger(Define.LogStatus.DEBUG, this,
                    "[GetOrderTypeMatrix] brokerid=" + positionData.BrokerID +
                    " account=" + positionData.Account +
                    " symbol=" + Symbol + " result=" + orderTypeMatrix);

                string[] strOrderTypes = orderTypeMatrix.Split(';');

                // Same parsing as OrderTypeMatrixConver2Dict_OrderTypeMatrix:
                // "MARKET:IOC;LIMIT:ROD,IOC;" gives two keys, and a piece without ':' throws and
                // skips the UI rebuild.
                foreach (string item in strOrderTypes)
                {
                    if (item == "")
                        continue;

                    string[] string2 = item.Split(':');
                    List<string> list = string2[1].Split(',').ToList();
                    dict_orderTypeMatrix[string2[0]] = list;
                }

                /// 初期處理
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {

                        if (textBox_price.Text != "")
                        {
                            
                            // A typed price is kept in textprice before the combo box is rebuilt.
                            this.textprice = textBox_price.Text;
                        }
                        // Clearing the items drops the selection.
                        combobox_OrderType.Items.Clear();
                        foreach (string otm in dict_orderTypeMatrix.Keys)
                        {
                            ComboBoxItem cbitem = new ComboBoxItem();

                            // Each matrix name maps to the numeric tag used elsewhere. An unknown
                            // name leaves Tag null, and the item is dropped by the filter below.
                            switch (otm)
                            {
                                case "MARKET":
                                    cbitem.Tag = "1";
                                    break;
                                case "LIMIT":
                                    cbitem.Tag = "2";
                                    break;
                                case "STOP":
                                    cbitem.Tag = "3";
                                    break;
                                case "STPLMT":
                                    cbitem.Tag = "4";
                                    break;
                                case "TSTOP":
                                    cbitem.Tag = "5";
                                    break;
                                case "TSTPLMT":
                                    cbitem.Tag = "6";
                                    break;
                                case "MIT":
                                    cbitem.Tag = "7";
                                    break;
                                case "LIT":
                                    cbitem.Tag = "8";
                                    break;
                                case "TLMT":
                                    cbitem.Tag = "9";
                                    break;
                                case "HIT":
                                    cbitem.Tag = "10";
                                    break;
                                case "JOIN":
                                    cbitem.Tag = "11";
                                    break;
                                case "DTS":
                                    cbitem.Tag = "12";
                                    break;
                                case "DTSL":
                                    cbitem.Tag = "13";
                                    break;
                                case "BST":
                                    cbitem.Tag = "20";
                                    break;
                                case "BSTL":
                                    cbitem.Tag = "21";
                                    break;
                                case "5LVLMKT":
                                    cbitem.Tag = "22";
                                    break;
                                case "5LVLMTL":
                                    cbitem.Tag = "23";
                                    break;
                                case "MTL":
                                    cbitem.Tag = "24";
                                    break;
                            }
                            // 當商品為債券時，不能使用市價委託
                            try
                            {
                                if (cbitem.Tag != null)
                                {
                                    // Tags 1, 22 and 23 are the market-style types. For a "TC.S."
                                    // symbol that GetBondsType reports as a bond, `continue` skips
                                    // the item.
                                    if (cbitem.Tag.ToString() == "1" || cbitem.Tag.ToString() == "22" || cbitem.Tag.ToString() == "23")
                                    {
                                        if(Symbol.StartsWith("TC.S."))
                                        {
                                            if(TCoreAPI.Util.GetBondsType(Symbol) != "") continue;
                                        }
                                    }
                                }                                
                            }
                            catch (Exception ex)
                            {
                                 Func.SystemLogger(Define.LogStatus.ERROR, this,
                                    ex.Message + Environment.NewLine + ex.StackTrace);
                            }


                            // Only the types that CloseFutureOptionPosition builds an order for are
                            // offered. The others, such as stop or 5LVLMTL, would go out with no
                            // order type and no price, and this window has no stop price box.
                            if(cbitem.Tag != null && new[] { "1", "2", "10", "11", "22", "24" }.Contains(cbitem.Tag.ToString()))
                            {
                                // The label comes from resource key "NewOrderBox.k06.<tag>", with
                                // the matrix name passed as the second argument.
                                cbitem.Content = Func.GetResource("NewOrderBox.k06." + cbitem.Tag.ToString(), otm).ToString();

                                ToolTip _tt = new ToolTip();
                                _tt.Style = Func.GetResource("NewOrderBoxToolTip")as Style;
                                _tt.Content = Func.GetResource("NewOrderBox.k62", "send to exchange").ToString();

                                cbitem.ToolTip = _tt;

                                combobox_OrderType.Items.Add(cbitem);
                            }
                           
                            
                        }
                        // Market (tag "1") is preferred when offered; otherwise the first item is
                        // selected.
                        if (combobox_OrderType.Items.Count > 0)
                        {
                            string id = "1";
                            bool isSelected = false;
                            foreach (ComboBoxItem cbitem in combobox_OrderType.Items.Cast<ComboBoxItem>().ToList())
                            {
                                if (cbitem.Tag.ToString() == id)
                                {
                                    combobox_OrderType.SelectedItem = cbitem;
                                    isSelected = true;
                                    break;
                                }
                            }
                            if (!isSelected)
                            {
                                combobox_OrderType.SelectedIndex = 0;
                            }
                        }
                    }

                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, 
                            ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                    
                    // Runs after the inner try, so the selection reset happens even when building
                    // the items failed partway.
                    SetOrderTypeAndTimeInForce();
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, 
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Resets the order-type selection so combobox_OrderType_SelectionChanged runs again for
        /// the refreshed matrix, preferring a visible market item and otherwise the first item.
        /// </summary>
        private void SetOrderTypeAndTimeInForce()
        {
            try
            {
                // Going through -1 makes reselecting the same item still count as a change. The
                // handler ignores the -1 step and reacts to the real selection that follows.
                combobox_OrderType.SelectedIndex = -1;
                if (combobox_OrderType.Items.Count > 0)
                {
                    string id = "1";
                    bool isSelected = false;
                    foreach (ComboBoxItem cbitem in combobox_OrderType.Items.Cast<ComboBoxItem>().ToList())
                    {
                        // Unlike the pick in GetOrderTypeMatrix, a market item only counts here if
                        // it is visible.
                        if (cbitem.Tag.ToString() == id && cbitem.Visibility == Visibility.Visible)
                        {
                            combobox_OrderType.SelectedItem = cbitem;
                            isSelected = true;
                            break;
                        }
                    }
                    if (!isSelected)
                    {
                        combobox_OrderType.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, 
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// When the price box loses focus, warns if the entered price is not a whole number of
        /// ticks.
        /// </summary>
        private void textBox_price_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                //-- 檢核輸入價格是否為最小變動價位的倍数
                decimal price;
                // Text that does not parse leaves price at 0, which passes the check below.
                decimal.TryParse(textBox_price.Text, out price);

                // With tick size 0.5, price 100.25 leaves a remainder of 0.25 and shows the
                // warning, while 100.5 passes. With m_priceInterval at 0 the remainder throws
                // DivideByZeroException, which the catch logs, so no dialog appears.
                if (price % m_priceInterval != 0)
                {
                    TCoreAPI.DialogWindow _win = new TCoreAPI.DialogWindow(false);
                    _win.SizeToContent = SizeToContent.Manual;
                    _win.Height = 150;
                    _win.Width = 300;
                    _win.checkBox.Visibility = Visibility.Hidden;

                    // 判斷parent視窗
                    Window wnd = this.Parent as Window;
                    if (wnd != null)
                        _win.Owner = wnd;
                    else
                        _win.Owner = System.Windows.Application.Current.MainWindow;

                    _win.btn_no.Visibility = Visibility.Hidden;
                    _win.txtBlock1.Text = Func.GetResource("NewOrderBox.k71", "输入价格不是最小变动价位的倍数").ToString();
                    _win.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, 
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        private void textBox_price_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Futures symbols (containing "TC.F") may take a minus sign in the price; other
            // symbols accept positive numbers only.
            if (Symbol.Contains("TC.F"))
                e.Handled = !IsTextAllowed_Num(e.Text);
            else
                e.Handled = !IsTextAllowed_PosNum(e.Text);
        }

        /// <summary>
        /// Applies the chosen order type. It stores its tag in OrderType, sets the ROD/IOC/FOK
        /// visibility flags from the matrix, picks a default time in force, and switches between
        /// the editable price box and the fixed market text.
        /// </summary>
        private void combobox_OrderType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The -1 step from SetOrderTypeAndTimeInForce or the combo box rebuild lands here
                // and is ignored.
                if (this.combobox_OrderType.SelectedIndex < 0)
                    return;

                ComboBoxItem m_item = this.combobox_OrderType.SelectedItem as ComboBoxItem;
                OrderType = m_item.Tag.ToString();
                switch (m_item.Tag.ToString())
                {
                    // Market: no price is entered, so any pending quote fill is cancelled.
                    case "1": //Market
                        needSetPrice = false;
                        // When the type is missing from the matrix, the visibility flags keep
                        // their values from the previous selection.
                        if (dict_orderTypeMatrix.ContainsKey("MARKET"))
                        {
                            var TifList = dict_orderTypeMatrix["MARKET"];
                            //ROD
                            if (TifList.Contains("ROD"))
                            {
                                orderData.RODVisibility = Visibility.Visible;
                            }
                            else
                            {
                                orderData.RODVisibility = Visibility.Collapsed;
                            }
                            //IOC
                            if (TifList.Contains("IOC"))
                            {
                                orderData.IOCVisibility = Visibility.Visible;
                            }
                            else
                            {
                                orderData.IOCVisibility = Visibility.Collapsed;
                            }
                            //FOK
                            if (TifList.Contains("FOK"))
                            {
                                orderData.FOKVisibility = Visibility.Visible;
                            }
                            else
                            {
                                orderData.FOKVisibility = Visibility.Collapsed;
                            }
                        }
                        // Market prefers IOC, then FOK, then ROD. Indexes 0, 1 and 2 are used for
                        // ROD, IOC and FOK, the same order the Tag switch in
                        // CloseFutureOptionPosition reads.
                        if (orderData.IOCVisibility == Visibility.Visible)
                        {
                            combobox_TimeInForce.SelectedIndex = 1;
                        }
                        else if (orderData.FOKVisibility == Visibility.Visible)
                        {
                            combobox_TimeInForce.SelectedIndex = 2;
                        }
                        else if (orderData.RODVisibility == Visibility.Visible)
                        {
                            combobox_TimeInForce.SelectedIndex = 0;
                        }
                        //Tick
                        stackPanel_tick.Visibility = Visibility.Hidden;
                        // The editable price and tick spinner are hidden and a fixed label is
                        // shown instead. The tick box value is still read at submit but is only
                        // used for limit orders.
                        textBox_price_market.Visibility = Visibility.Visible;
                        textBox_price.Visibility = Visibility.Hidden;
                        textBox_price_market.Text = Func.GetResource("NewOrderBox.k09", "Market").ToString();
                        buttonSpinner_price.IsEnabled = false;

                        break;

                    // Limit: shows the tick panel and editable price and fills a default price
                    // from the latest quote strings.
                    case "2": //Limit
                        if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                        {
                            var TifList = dict_orderTypeMatrix["LIMIT"];
                            //ROD
                            if (TifList.Contains("ROD"))
                            {
                                orderData.RODVisibility = Visibility.Visible;
                            }
                            else
                            {
                                orderData.RODVisibility = Visibility.Collapsed;
                            }
                            //IOC
                            if (TifList.Contains("IOC"))
                            {
                                orderData.IOCVisibility = Visibility.Visible;
                            }
                            else
                            {
                                orderData.IOCVisibility = Visibility.Collapsed;
                            }
                            //FOK
                            if (TifList.Contains("FOK"))
                            {
                                orderData.FOKVisibility = Visibility.Visible;
                            }
                            else
                            {
                                orderData.FOKVisibility = Visibility.Collapsed;
                            }
                        }

                        // Limit prefers ROD, then IOC, then FOK.
                        if (orderData.RODVisibility == Visibility.Visible)
                        {
                            combobox_TimeInForce.SelectedIndex = 0;
                        }
                        else if (orderData.IOCVisibility == Visibility.Visible)
                        {
                            combobox_TimeInForce.SelectedIndex = 1;
                        }
                        else if (orderData.FOKVisibility == Visibility.Visible)
                        {
                            combobox_TimeInForce.SelectedIndex = 2;
                        }
                        //Tick 顯示/.Enabled,price.Text
                        stackPanel_tick.Visibility = Visibility.Visible;
                        textBox_price_market.Visibility = Visibility.Hidden;
                        textBox_price.Visibility = Visibility.Visible;
                        buttonSpinner_price.IsEnabled = true;
                        // Same default as the quote callback: bid for a sell side, ask for a buy
                        // side, otherwise a parsable trading price.
                        if (this.m_side == Define.SIDE.Sell)
                        {
                            textBox_price.Text = orderData.Bid;
                        }
                        else if (this.m_side == Define.SIDE.Buy)
                        {
                            textBox_price.Text = orderData.Ask;
                        }
                        else
                        {
                            decimal _tp = 0;
                            if (decimal.TryParse(orderData.TradingPrice, out _tp))
                            {
                                textBox_price.Text = orderData.TradingPrice;
                            }
                        }
                        // For example, with Bid "" on a sell side the box is empty, so the
                        // reference price is used.
                        if (textBox_price.Text == "0" || textBox_price.Text == "-" || textBox_price.Text == "")
                        {
                            textBox_price.Text = orderData.ReferencePrice;
                        }
                        break;

                    // Five-level market: fixed "-" label and no price entry; time in force prefers
                    // ROD, then IOC, then FOK.
                    case "22": //5LVL
                        needSetPrice = false;
                        if (dict_orderTypeMatrix.ContainsKey("5LVLMKT"))
                        {
                            var TifList = dict_orderTypeMatrix["5LVLMKT"];
                            //ROD
                            if (TifList.Contains("ROD"))
                            {
                                orderData.RODVisibility = Visibility.Visible;
                            }
                            else
                            {
                                orderData.RODVisibility = Visibility.Collapsed;
                            }
                            //IOC
                            if (TifList.Contains("IOC"))
                            {
                                orderData.IOCVisibility = Visibility.Visible;
                            }
                            else
                            {
                                orderData.IOCVisibility = Visibility.Collapsed;
                            }
                            //FOK
                            if (TifList.Contains("FOK"))
                            {
                                orderData.FOKVisibility = Visibility.Visible;
                            }
                            else
                            {
                                orderData.FOKVisibility = Visibility.Collapsed;
                            }
                        }

                        if (orderData.RODVisibility == Visibility.Visible)
                        {
                            combobox_TimeInForce.SelectedIndex = 0;
                        }
                        else if (orderData.IOCVisibility == Visibility.Visible)
                        {
                            combobox_TimeInForce.SelectedIndex = 1;
                        }
                        else if (orderData.FOKVisibility == Visibility.Visible)
                        {
                            combobox_TimeInForce.SelectedIndex = 2;
                        }
                        stackPanel_tick.Visibility = Visibility.Hidden;
                        textBox_price_market.Visibility = Visibility.Visible;
                        textBox_price.Visibility = Visibility.Hidden;
                        textBox_price_market.Text = "-";
                        buttonSpinner_price.IsEnabled = false;
                        break;

                    // MTL: handled like the five-level market type, with the same fixed "-" label
                    // and the same time-in-force order.
                    case "24": //MTL
                        needSetPrice = false;
                        if (dict_orderTypeMatrix.ContainsKey("MTL"))
                        {
                            var TifList = dict_orderTypeMatrix["MTL"];
                            //ROD
                            if (TifList.Contains("ROD"))
                            {
                                orderData.RODVisibility = Visibility.Visible;
                            }
                            else
                            {
                                orderData.RODVisibility = Visibility.Collapsed;
                            }
                            //IOC
                            if (TifList.Contains("IOC"))
                            {
                                orderData.IOCVisibility = Visibility.Visible;
                            }
                            else
                            {
                                orderData.IOCVisibility = Visibility.Collapsed;
                            }
                            //FOK
                            if (TifList.Contains("FOK"))
                            {
                                orderData.FOKVisibility = Visibility.Visible;
                            }
                            else
                            {
                                orderData.FOKVisibility = Visibility.Collapsed;
                            }
                        }

                        if (orderData.RODVisibility == Visibility.Visible)
                        {
                            combobox_TimeInForce.SelectedIndex = 0;
                        }
                        else if (orderData.IOCVisibility == Visibility.Visible)
                        {
                            combobox_TimeInForce.SelectedIndex = 1;
                        }
                        else if (orderData.FOKVisibility == Visibility.Visible)
                        {
                            combobox_TimeInForce.SelectedIndex = 2;
                        }
                        stackPanel_tick.Visibility = Visibility.Hidden;
                        textBox_price_market.Visibility = Visibility.Visible;
                        textBox_price.Visibility = Visibility.Hidden;
                        textBox_price_market.Text = "-";
                        buttonSpinner_price.IsEnabled = false;
                        break;

                    // HIT: no price entry. The label comes from resource key "NewOrderBox.k73",
                    // and the time in force is chosen in the order ROD, IOC, FOK.
                    case "10": //HIT
                        if (dict_orderTypeMatrix.ContainsKey("HIT"))
                        {
                            var TifList = dict_orderTypeMatrix["HIT"];
                            // Writes each allowed time-in-force code to the trace output.
                            foreach (string s in TifList)
                            {
                                System.Diagnostics.Trace.WriteLine("s=" + s);
                            }
                            //ROD
                            if (TifList.Contains("ROD"))
                            {
                                orderData.RODVisibility = Visibility.Visible;
                            }
                            else
                            {
                                orderData.RODVisibility = Visibility.Collapsed;
                            }
                            //IOC
                            if (TifList.Contains("IOC"))
                            {
                                orderData.IOCVisibility = Visibility.Visible;
                            }
                            else
                            {
                                orderData.IOCVisibility = Visibility.Collapsed;
                            }
                            //FOK
                            if (TifList.Contains("FOK"))
                            {
                                orderData.FOKVisibility = Visibility.Visible;
                            }
                            else
                            {
                                orderData.FOKVisibility = Visibility.Collapsed;
                            }
                        }

                        if (orderData.RODVisibility == Visibility.Visible)
                        {
                            combobox_TimeInForce.SelectedIndex = 0;
                        }
                        else if (orderData.IOCVisibility == Visibility.Visible)
                        {
                            combobox_TimeInForce.SelectedIndex = 1;
                        }
                        else if (orderData.FOKVisibility == Visibility.Visible)
                        {
                            combobox_TimeInForce.SelectedIndex = 2;
                        }
                        stackPanel_tick.Visibility = Visibility.Hidden;
                        textBox_price_market.Visibility = Visibility.Visible;
                        textBox_price.Visibility = Visibility.Hidden;
                        textBox_price_market.Text = Func.GetResource("NewOrderBox.k73", "对方价").ToString();
                        buttonSpinner_price.IsEnabled = false;
                        break;

                    // JOIN: same handling as HIT, except the label comes from resource key
                    // "NewOrderBox.k74".
                    case "11": //JOIN
                        if (dict_orderTypeMatrix.ContainsKey("JOIN"))
                        {
                            var TifList = dict_orderTypeMatrix["JOIN"];
                            //ROD
                            if (TifList.Contains("ROD"))
                            {
                                orderData.RODVisibility = Visibility.Visible;
                            }
                            else
                            {
                                orderData.RODVisibility = Visibility.Collapsed;
                            }
                            //IOC
                            if (TifList.Contains("IOC"))
                            {
                                orderData.IOCVisibility = Visibility.Visible;
                            }
                            else
                            {
                                orderData.IOCVisibility = Visibility.Collapsed;
                            }
                            //FOK
                            if (TifList.Contains("FOK"))
                            {
                                orderData.FOKVisibility = Visibility.Visible;
                            }
                            else
                            {
                                orderData.FOKVisibility = Visibility.Collapsed;
                            }
                        }

                        if (orderData.RODVisibility == Visibility.Visible)
                        {
                            combobox_TimeInForce.SelectedIndex = 0;
                        }
                        else if (orderData.IOCVisibility == Visibility.Visible)
                        {
                            combobox_TimeInForce.SelectedIndex = 1;
                        }
                        else if (orderData.FOKVisibility == Visibility.Visible)
                        {
                            combobox_TimeInForce.SelectedIndex = 2;
                        }
                        stackPanel_tick.Visibility = Visibility.Hidden;
                        textBox_price_market.Visibility = Visibility.Visible;
                        textBox_price.Visibility = Visibility.Hidden;
                        textBox_price_market.Text = Func.GetResource("NewOrderBox.k74", "本方价").ToString();
                        buttonSpinner_price.IsEnabled = false;
                        break;

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, 
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Moves the price one tick up or down through GetPriceByTick, which gets the current
        /// symbol so the tick size comes from the instrument.
        /// </summary>
        private void buttonSpinner_price_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                int tick = 0;
                //- 1: 向上調整1檔 * -1: 向下調整1檔
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    tick = 1;
                }
                else if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Decrease)
                {
                    tick = -1;
                }
                string price = textBox_price.Text;
                decimal _price = 0;
                // Text that does not parse as a decimal leaves the box unchanged.
                if (decimal.TryParse(price, out _price))
                {
                    _price = TCoreAPI.Util.GetPriceByTick(Symbol, _price, tick);
                    // A result of zero or less is not written, so spinning down from the lowest
                    // tick keeps the current price.
                    if (_price > 0)
                    {
                        textBox_price.Text = _price.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, 
                    ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_priceList1_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
