/*
 * Lets the user change the price, stop price or remaining quantity of one working order, and sends
 * that change as a replace request. The constructor copies the order's ReportData into an
 * EditOrderData bound as DataContext. It then picks the lot size, the tick interval and which rows
 * to show from the symbol, order type, exec type and group. The quote callbacks store the limit
 * prices for the symbol or for its two legs in fields that btn_edit_Click reads later, so the band
 * checks only take effect once a live update has arrived. The spinners step prices by tick and
 * quantity by lot. btn_edit_Click works out a ReplaceExecType from what changed, validates the new
 * values and passes them to ChangeOrderPriceVolume, which builds the replace order and submits it.
 */
using static I4Framework.Define;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Order
{
    /// <summary>
    /// EditOrderWindow.xaml 的互動邏輯
    /// </summary>
    public partial class EditOrderWindow : Window
    {
        /// <summary>
        /// The order being edited, assigned once in the constructor. Every handler reads Symbol,
        /// SymbolA and SymbolB from it. If the window is built with null, the constructor skips all
        /// setup, and any later handler that touches report throws inside its try block, which only
        /// logs the exception.
        /// </summary>
        private ReportData report;

        /// <summary>
        /// 最小變動價格
        /// </summary>
        private decimal m_priceInterval;

        /// <summary>
        /// 用來判斷輸入價格是否超過漲跌幅
        /// </summary>
        private decimal SymbolAUpper = long.MinValue;
        /// <summary>
        /// Leg limits are kept as raw trade-format decimals straight from the quote objects, not as
        /// display values. btn_edit_Click subtracts one leg from the other and divides by 10^10 to
        /// get a spread price. Each field keeps long.MinValue until a live update for that leg
        /// arrives, and that sentinel switches the matching band check off.
        /// </summary>
        private decimal SymbolBUpper = long.MinValue;
        private decimal SymbolALower = long.MinValue;
        private decimal SymbolBLower = long.MinValue;


        /// <summary>
        /// Display-format limit strings for single-symbol orders. They stay empty until a quote
        /// arrives, and then the single-leg band checks are skipped.
        /// </summary>
        private string strSymbolUpper = "";
        /// <summary>
        /// btn_edit_Click parses both strings with decimal.TryParse, so a display string that does
        /// not parse as a number has the same effect as an empty one: the matching single-leg limit
        /// check is skipped.
        /// </summary>
        private string strSymbolLower = "";

        /// <summary>
        /// 最小交易單位
        /// </summary>
        private int unit = 1;

        /// <summary>
        /// The handle that SubSymbol passes to TCoreAPI.Quote.SubSymbol. The constructor tests it
        /// for null before starting its background thread.
        /// </summary>
        private TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI;

        /// <summary>
        /// 可修價的 Order Type。(1:Market, 2:Limit, 3:Stop, 4:Stop Limit, 6:Market If Touched, 8:Limit If Touched, 30:Stop Limit Market)
        /// </summary>
        private int[] OrderType_CanChangePrice = { 2, 4, 6, 8, 30 };

        /// <summary>
        /// Holds the values the controls bind to. Price and StopPrice are strings in display format
        /// and Qty is an int. btn_edit_Click compares them with the values still held on report, so
        /// a field the user never touched counts as unchanged.
        /// </summary>
        private EditOrderData editData = new EditOrderData();

        /// <summary>
        /// type 1 hides quantity and type 2 hides price and stop price, only when VersionType is
        /// "TW". Other values show every row that the order type allows.
        /// </summary>
        public EditOrderWindow(ReportData rd, int type = 0)
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);

            // Escape closes the window the same way Cancel does, without sending anything.
            KeyDown += EditOrderWindow_KeyDown;

            DataContext = editData;

            Icon = I4Framework.Prop.MainWindow.Icon;

            // Everything inside the following block depends on report being non-null. Only the
            // thread start, the event wiring, the theme and the quantity-row check run without it.
            report = rd;

            if (report != null)
            {
                editData.StrikePrice = report.StrikePrice;
                editData.Contract = report.Product;
                editData.OrderType = report.OrderType;
                editData.OrderTypeString = report.OrderTypeString;
                editData.TimeInForce = report.TimeInForce;
                editData.TimeInForceString = report.TimeInForceString;
                editData.StopPrice = report.StopPrice;
                editData.Price = report.OrderPrice;
                // Qty starts at the order's remaining quantity. An untouched quantity therefore
                // compares equal to LeavesQty and does not count as a volume change, and the
                // quantity later sent is the difference between the two.
                editData.MaxQty = report.LeavesQty;
                editData.Qty = report.LeavesQty;

                if (ToggleButtons.VersionType == "TW")
                {
                    if (type == 1)
                    {
                        // 改價
                        row_qty.Height = new GridLength(0);
                    }
                    else if (type == 2)
                    {
                        // 改量
                        row_price.Height = new GridLength(0);
                        // A quantity-only edit in the TW version collapses both price rows by
                        // giving them zero height. This also hides the stop price row for stop
                        // orders.
                        row_stopprice.Height = new GridLength(0);
                    }
                }

                // For "TC.S." symbols the lot size comes from the bond type and side. Non-bond
                // symbols default to 100, and the spinner steps by that lot.
                if (rd.Symbol.StartsWith("TC.S."))
                {
                    string strBondsType = TCoreAPI.Util.GetBondsType(rd.Symbol); //取得債券產品類別
                    int intBondsLongTradingUnit = TCoreAPI.Util.GetBondsLongTradingUnit(rd.Symbol);//取得最小買進交易單位
                    int intBondsShortTradingUnit = TCoreAPI.Util.GetBondsShortTradingUnit(rd.Symbol);//取得最小放空交易單位

                    // For a bond whose side is neither "1" nor "2", unit stays 1.
                    if (strBondsType != "")
                    {
                        // The side is compared as the text "1" (buy) or "2" (sell). For a bond,
                        // the buy side uses the long trading unit and the sell side uses the short
                        // one.
                        if (report.BuySellForEditOrderWindow == "1")
                        {
                            unit = intBondsLongTradingUnit;
                        }
                        else if (report.BuySellForEditOrderWindow == "2")
                        {
                            unit = intBondsShortTradingUnit;
                        }
                    }
                    else
                    {
                        unit = 100;
                    }

                    // The minimum is 1, not the lot, so the control itself accepts quantities
                    // below one lot. Only the spinner handler clamps up to unit, and
                    // btn_edit_Click checks buy quantities against the lot.
                    intUpDown_qty.Minimum = 1;
                    intUpDown_qty.Increment = unit;
                }
                else
                {
                    unit = 1;
                    intUpDown_qty.Minimum = 1;
                    intUpDown_qty.Increment = unit;
                }
                // When the remaining quantity is below one lot, stepping is disabled, because a
                // decrease would clamp back up to the lot.
                if (editData.Qty < unit)
                {
                    buttonSpinner_qty.IsEnabled = false;
                }
                else
                {
                    buttonSpinner_qty.IsEnabled = true;
                }

                // Order Type: (1:Market, 2:Limit, 3:Stop, 4:Stop Limit, 6:Market If Touched, 8:Limit If Touched, 30:Stop Limit Market)
                if (editData.OrderType == 1)
                {
                    // A market order has no price to edit. Its price row is also collapsed further
                    // down, because 1 is not in OrderType_CanChangePrice.
                    buttonSpinner_price.IsEnabled = false;
                    text_price.IsEnabled = false;
                }

                // Only an empty string hides the strike price row. A null StrikePrice is not equal
                // to "" and leaves the row visible.
                if (editData.StrikePrice == "")
                {
                    title_strikeprice.Visibility = Visibility.Collapsed;
                    text_strikeprice.Visibility = Visibility.Collapsed;
                }
                else
                {
                    title_strikeprice.Visibility = Visibility.Visible;
                    text_strikeprice.Visibility = Visibility.Visible;
                }

                // Without legs, the tick comes from the symbol itself. A tick size that fails to
                // parse leaves 0.
                if (report.SymbolA == "" && report.SymbolB == "")
                {
                    TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(report.Symbol);
                    string strInterval = info.TickSize;
                    decimal.TryParse(strInterval, out m_priceInterval);
                }
                else                
                {
                    //兩隻腳時取兩隻腳中較小的Interval
                    string strIntervalA = "";
                    string strIntervalB = "";
                    // A leg whose symbol is empty leaves its tick string empty. decimal.TryParse
                    // then turns it into 0, so that leg is ignored in the choice below.
                    if (report.SymbolA != "")
                    {
                        TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(report.SymbolA);
                        strIntervalA = info.TickSize;
                    }
                    
                    if (report.SymbolB != "")
                    {
                        strIntervalB = TCoreAPI.Util.GetInstrumentInfo(report.SymbolB).TickSize;
                    }

                    decimal dIntervalA;
                    decimal dIntervalB;
                    decimal.TryParse(strIntervalA, out dIntervalA);
                    decimal.TryParse(strIntervalB, out dIntervalB);
                    // Ticks that are missing or fail to parse come out as 0, so only positive ones
                    // are used. If neither leg has one, m_priceInterval stays 0.
                    if (dIntervalA > 0 && dIntervalB > 0)
                    {
                        // With leg ticks of 0.5 and 0.25, the spread spinners step by 0.25, which
                        // is the finer of the two. The tick check in btn_edit_Click still accepts
                        // a price that fits either leg.
                        m_priceInterval = Math.Min(dIntervalA, dIntervalB);
                    }
                    else if (dIntervalA > 0)
                    {
                        m_priceInterval = dIntervalA;
                    }
                    else if (dIntervalB > 0)
                    {
                        m_priceInterval = dIntervalB;
                    }
                }

                //改單畫面 顯示stopPrice
                if (report.OrderType == 3 || report.OrderType == 4 || report.OrderType == 5 || report.OrderType == 6 || report.OrderType == 7 || report.OrderType == 8)
                {
                    // Order types 3 to 8 carry a trigger price. That includes 5 and 7, which the
                    // price-row list below does not mention.
                    title_stopPrice.Visibility = Visibility.Visible;
                    buttonSpinner_stopPrice.Visibility = Visibility.Visible;

                    // Types 3 and 4 label the trigger field "Stop Price", and types 5 to 8 label
                    // it "Touch Price". Both labels come from resources, with English fallbacks.
                    if (report.OrderType == 3 || report.OrderType == 4)
                    {
                        title_stopPrice.Text = I4Framework.Func.GetResource("EditOrder.k10", "Stop Price").ToString();
                    }
                    else
                    {
                        title_stopPrice.Text = I4Framework.Func.GetResource("EditOrder.k11", "Touch Price").ToString();
                    }
                }
                else
                {
                    title_stopPrice.Visibility = Visibility.Collapsed;
                    buttonSpinner_stopPrice.Visibility = Visibility.Collapsed;
                }

                //改單畫面 顯示price
                if (OrderType_CanChangePrice.Contains(report.OrderType))
                {
                    // Only 2, 4, 6, 8 and 30 show the price row. For example, a plain Stop (3)
                    // shows only its stop price, and a Market (1) shows neither price row.
                    title_price.Visibility = Visibility.Visible;
                    buttonSpinner_price.Visibility = Visibility.Visible;
                }
                else
                {
                    title_price.Visibility = Visibility.Collapsed;
                    buttonSpinner_price.Visibility = Visibility.Collapsed;
                }
            }

            // QuoteAPI is never assigned in this class, so this thread is always started.
            if (QuoteAPI == null)
            {

                new Thread(du).Start();
            }

            intUpDown_qty.ValueChanged += intUpDown_qty_ValueChanged;

            btn_edit.Click += btn_edit_Click;
            btn_cancel.Click += btn_cancel_Click;

            buttonSpinner_price.Spin += buttonSpinner_price_Spin;
            buttonSpinner_stopPrice.Spin += buttonSpinner_stopPrice_Spin;
            buttonSpinner_qty.Spin += buttonSpinner_qty_Spin;

            // The dark theme swaps in the BlackWindow style. That style provides the PART_Close
            // and PART_TITLEBAR parts that OnApplyTemplate hooks.
            if (Common.AppExtendedResources == "Dark")
            {
                this.Style = I4Framework.Func.GetResource("BlackWindow", null) as Style;
                line.Visibility = Visibility.Visible;
            }


            // Orders with these exec types or order types, or in an OTO/OCO group, hide the
            // quantity row so only price can change.
            int[] OrderExecType_CannotChangeVolume = { 3, 5, 7, 8, 10, 11, 12, 15, 18, 21, 22, 27, 28 };//trigger訂單不能改量


            // Group is matched by substring, so any group text that contains "OTO" or "OCO" hides
            // the quantity controls. Exec type 31 and order types 5 and 6 are tested on their own,
            // next to the array.
            if (rd != null && ((OrderExecType_CannotChangeVolume.Contains(rd.ExecType) || 
                rd.ExecType == 31 ||
                rd.OrderType == 5 || rd.OrderType == 6 || 
                rd.Group.Contains("OTO") || rd.Group.Contains("OCO") || rd.Group.Contains("OTOCO"))))
            {
                // Only the controls are collapsed, not row_qty. editData.Qty stays at LeavesQty,
                // so btn_edit_Click sees no quantity change for these orders.
                text_qty.Visibility = Visibility.Collapsed;
                buttonSpinner_qty.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 交易連線資訊處理
        /// </summary>
        /// <param name="MsgType"></param>
        /// <param name="MsgCode"></param>
        /// <param name="MsgString"></param>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            //MsgType: 2 連線通知, MsgType: 13 斷線通知
            if (MsgType == 2)
            {
                // 0 is treated as a connect failure. Only code 1 (connected) acts, by subscribing
                // the symbols, so limits arrive only after a connect.
                if (MsgCode != 0) // Connect Failed
                {
                    // Codes 2, 3 and 4 (closing, closed, connecting) are recognised but
                    // deliberately do nothing. Only a completed connection triggers the
                    // subscription.
                    switch (MsgCode)
                    {
                        case 1:
                            // CONNECT_STATUS_CONNECTED
                            I4Framework.Func.SystemLogger(LogStatus.Info, this, new string[] { "CONNECT_STATUS_CONNECTED "});
                            // Subscribing on every connect notice means a reconnect subscribes
                            // again, and the limits keep arriving through QuoteAPI_OnQuoteData.
                            SubSymbol();
                            break;
                        case 2:
                            // CONNECT_STATUS_CLOSING
                            break;
                        case 3:
                            // CONNECT_STATUS_CLOSED
                            break;
                        case 4:
                            // CONNECT_STATUS_CONNECTING
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// 報價自動更新
        /// </summary>
        /// <param name="SecurityType">1(證劵),2(期貨),3(選擇權)</param>
        /// <param name="DataType">0(訂閱行情),1(更新報價),2(歷史五秒一支的報價)</param>
        /// <param name="QuoteData">回報的報價明細</param>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            // A QuoteData object that does not match the SecurityType cast throws
            // InvalidCastException. The catch below logs it, and the limit fields keep their
            // earlier values.
            try
            {
                // Only live updates set the limits. Subscription snapshots (0) and history (2) are
                // ignored.
                if (DataType == 1) //1(更新報價)
                {
                    // SecurityType decides which wrapper class QuoteData is cast to: 1 stock, 2
                    // future, 3 option. Any other value is ignored.
                    switch (SecurityType)
                    {
                        case 1: //1(證劵)
                            TCQuoteWrapperAPILib.QuoteDataStock QuoteDataStockData = (TCQuoteWrapperAPILib.QuoteDataStock)QuoteData;
                            string StockSymbol = QuoteDataStockData.Symbol;//Symbol
                            // One update can match the main symbol and a leg. The single-symbol
                            // limits are kept as display strings, and the leg limits as raw
                            // trade-format values.
                            if (this.report.Symbol == StockSymbol)
                            {
                                // ConvertToDisplay turns the raw limits into the same display
                                // format the user types. btn_edit_Click can then parse them and
                                // compare them directly with the entered price.
                                this.strSymbolLower = TCoreAPI.Util.ConvertToDisplay(QuoteDataStockData.Symbol, QuoteDataStockData.LowerLimitPrice);
                                this.strSymbolUpper = TCoreAPI.Util.ConvertToDisplay(QuoteDataStockData.Symbol, QuoteDataStockData.UpperLimitPrice);
                            }
                            if (this.report.SymbolA == StockSymbol)
                            {
                                // The leg limits stay in raw trade format, unlike the
                                // single-symbol strings above. The spread band is built from
                                // differences of these raw values.
                                this.SymbolALower = QuoteDataStockData.LowerLimitPrice;
                                this.SymbolAUpper = QuoteDataStockData.UpperLimitPrice;
                            }
                            if (this.report.SymbolB == StockSymbol)
                            {
                                this.SymbolBLower = QuoteDataStockData.LowerLimitPrice;
                                this.SymbolBUpper = QuoteDataStockData.UpperLimitPrice;
                            }
                            break;
                        case 2: //2(期貨)
                            // Futures follow the same rule as stocks. The main symbol's limits are
                            // stored as display strings, and each matching leg's limits as raw
                            // values.
                            TCQuoteWrapperAPILib.QuoteDataFuture QuoteDataFutureData = (TCQuoteWrapperAPILib.QuoteDataFuture)QuoteData;
                            string sFutSymbol = QuoteDataFutureData.Symbol;//Symbol
                            if (this.report.Symbol == sFutSymbol)
                            {
                                this.strSymbolLower = TCoreAPI.Util.ConvertToDisplay(QuoteDataFutureData.Symbol, QuoteDataFutureData.LowerLimitPrice);
                                this.strSymbolUpper = TCoreAPI.Util.ConvertToDisplay(QuoteDataFutureData.Symbol, QuoteDataFutureData.UpperLimitPrice);
                            }
                            if (this.report.SymbolA == sFutSymbol)
                            {
                                this.SymbolALower = QuoteDataFutureData.LowerLimitPrice;
                                this.SymbolAUpper = QuoteDataFutureData.UpperLimitPrice;
                            }
                            if (this.report.SymbolB == sFutSymbol)
                            {
                                this.SymbolBLower = QuoteDataFutureData.LowerLimitPrice;
                                this.SymbolBUpper = QuoteDataFutureData.UpperLimitPrice;
                            }
                            break;
                        case 3: //3(選擇權)
                            // Options are handled in the same way as futures and stocks. Only the
                            // wrapper type changes.
                            TCQuoteWrapperAPILib.QuoteDataOption QuoteDataOptionData = (TCQuoteWrapperAPILib.QuoteDataOption)QuoteData;
                            string sOptSymbol = QuoteDataOptionData.Symbol;//Symbol
                            if (this.report.Symbol == sOptSymbol)
                            {
                                this.strSymbolLower = TCoreAPI.Util.ConvertToDisplay(QuoteDataOptionData.Symbol, QuoteDataOptionData.LowerLimitPrice);
                                this.strSymbolUpper = TCoreAPI.Util.ConvertToDisplay(QuoteDataOptionData.Symbol, QuoteDataOptionData.UpperLimitPrice);
                            }
                            if (this.report.SymbolA == sOptSymbol)
                            {
                                this.SymbolALower = QuoteDataOptionData.LowerLimitPrice;
                                this.SymbolAUpper = QuoteDataOptionData.UpperLimitPrice;
                            }
                            if (this.report.SymbolB == sOptSymbol)
                            {
                                this.SymbolBLower = QuoteDataOptionData.LowerLimitPrice;
                                this.SymbolBUpper = QuoteDataOptionData.UpperLimitPrice;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// The symbols are subscribed with a type argument of 1 in each call. The if below decides
        /// the targets with the same empty-string test that the constructor and btn_edit_Click use
        /// to tell a single symbol from a spread.
        /// </summary>
        private void SubSymbol()
        {
            // Subscribe the single symbol, or both legs for a spread, which matches how the limits
            // above are filled.
            if (this.report.SymbolA == "" && this.report.SymbolB == "")
            {
                TCoreAPI.Quote.SubSymbol(this.QuoteAPI, 1, this.report.Symbol);
            }
            else
            {
                TCoreAPI.Quote.SubSymbol(this.QuoteAPI, 1, this.report.SymbolA);
                TCoreAPI.Quote.SubSymbol(this.QuoteAPI, 1, this.report.SymbolB);
            }
        }
        #region 鍵盤事件
        /// <summary>
        /// Esc is handled at window level, so it closes the dialog whichever control has focus.
        /// </summary>
        private void EditOrderWindow_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Escape)
                {
                    Close();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #region 數字改變
        private void intUpDown_qty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }
        #endregion
        #region 停損價(上下限)
        /// <summary>
        /// Steps the stop price one tick up or down per spinner click and writes the result back to
        /// editData.StopPrice as display text.
        /// </summary>
        private void buttonSpinner_stopPrice_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                int spinCount = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    spinCount = 1;
                }
                else
                {
                    spinCount = -1;
                }

                // A tick of 0 means no interval was found in the constructor. Both price spinners
                // then do nothing at all rather than step by zero.
                if (m_priceInterval == 0)
                {
                    return;
                }
                if (m_priceInterval > 0)
                {
                    try
                    {
                        // For a single symbol the step comes from GetPriceByTick, so tiered ticks
                        // apply. ConvertToTrade values are scaled by 10^10, e.g. 12.5 is
                        // 125000000000.
                        if (report.SymbolA == "" && report.SymbolB == "")
                        {
                            decimal dCurrentPrice = TCoreAPI.Util.ConvertToTrade(report.Symbol, editData.StopPrice);
                            // Trade-format to price: divide by 10^10 before stepping, then scale
                            // back.
                            dCurrentPrice = dCurrentPrice / 10000000000;
                            // GetPriceByTick moves the plain price by spinCount ticks for this
                            // symbol. The result is scaled back by 10^10 and truncated to a long
                            // before being converted to display text.
                            dCurrentPrice = TCoreAPI.Util.GetPriceByTick(report.Symbol, dCurrentPrice, spinCount);
                            long lCurrentPrice = (long)(dCurrentPrice * 10000000000);
                            string strPrice = TCoreAPI.Util.ConvertToDisplay(report.Symbol, lCurrentPrice);
                            editData.StopPrice = strPrice;
                        }
                        else
                        {
                            // Spreads step by a fixed m_priceInterval in trade units, e.g. 0.5
                            // becomes 5000000000 per click. Conversion uses report.Symbol, not a
                            // leg.
                            long lCurrentPrice = TCoreAPI.Util.ConvertToTrade(report.Symbol, editData.StopPrice);
                            long lInterval = (long)(m_priceInterval * 10000000000);
                            // Example for a spread with a 0.5 tick: a stop of 100.0 in trade
                            // format is 1000000000000. An up click adds 5000000000, giving
                            // 1005000000000, which displays as 100.5.
                            lCurrentPrice = lCurrentPrice + spinCount * lInterval;
                            string strPrice = TCoreAPI.Util.ConvertToDisplay(report.Symbol, lCurrentPrice);
                            editData.StopPrice = strPrice;
                        }


                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        #region 委託價(上下限)
        /// <summary>
        /// Mirrors the stop-price spinner but reads and writes editData.Price. It also returns
        /// early when no tick interval is known.
        /// </summary>
        private void buttonSpinner_price_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                int spinCount = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    spinCount = 1;
                }
                else
                {
                    spinCount = -1;
                }

                if (m_priceInterval == 0)
                {
                    return;
                }
                if (m_priceInterval > 0)
                {
                    try
                    {
                        if (report.SymbolA == "" && report.SymbolB == "")
                        {
                            // Here ConvertToTrade's result is kept as a long before the decimal
                            // division. The stop handler assigns the same result straight to a
                            // decimal.
                            long lCurrentPrice = TCoreAPI.Util.ConvertToTrade(report.Symbol, editData.Price);
                            // The M suffix keeps this as a decimal division so no fractional
                            // digits are lost.
                            decimal dCurrentPrice = lCurrentPrice / 10000000000M;
                            dCurrentPrice = TCoreAPI.Util.GetPriceByTick(report.Symbol, dCurrentPrice, spinCount);
                            // The cast to long drops any fraction left after scaling by 10^10, so
                            // the value passed to ConvertToDisplay is a whole trade-format number.
                            lCurrentPrice = (long)(dCurrentPrice * 10000000000);
                            string strPrice = TCoreAPI.Util.ConvertToDisplay(report.Symbol, lCurrentPrice);
                            editData.Price = strPrice;
                        }
                        else
                        {
                            long lCurrentPrice = TCoreAPI.Util.ConvertToTrade(report.Symbol, editData.Price);
                            long lInterval = (long)(m_priceInterval * 10000000000);
                            // Spreads ignore tiered ticks and move by a fixed m_priceInterval. The
                            // step is negative on a decrease, so a spread price can go below zero.
                            lCurrentPrice = lCurrentPrice + spinCount * lInterval;
                            string strPrice = TCoreAPI.Util.ConvertToDisplay(report.Symbol, lCurrentPrice);
                            editData.Price = strPrice;
                        }


                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        #endregion

        #region 委託量(上下限)
        /// <summary>
        /// Steps the quantity by the lot size that the constructor stored in Increment, and never
        /// lets a click leave it below one lot.
        /// </summary>
        private void buttonSpinner_qty_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                int spinCount = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    spinCount = 1;
                }
                else
                {
                    spinCount = -1;
                }

                try
                {
                    // Steps by the lot and clamps the low end at one lot. The upper end is bounded
                    // by MaxQty through the control's Maximum.
                    intUpDown_qty.Value = intUpDown_qty.Value + spinCount * intUpDown_qty.Increment;
                    // Example with a lot of 100 and a quantity of 150: a down click gives 50. That
                    // is below the lot, so the value is set back to 100.
                    if (intUpDown_qty.Value < unit)
                    {
                        intUpDown_qty.Value = unit;
                    }

                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region 取消訂單
        /// <summary>
        /// 取消改單
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes without calling ChangeOrderPriceVolume, so the order stays as it was.
            Close();
        }

        /// <summary>
        /// 確認改單
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_edit_Click(object sender, RoutedEventArgs e)
        {
            // Works out what changed, checks it and sends at most one replace request. Any failed
            // check shows a dialog and returns before Close, and an exception is only logged,
            // leaving the window open.
            try
            {
                // Stays -1 when nothing changed. Otherwise it becomes 0 (price or stop), 1
                // (quantity), 2 (both) or 4 (trigger orders of types 5 and 6).
                int ReplaceExecType = -1;
                // The quantity sent is the amount removed from the order, not the new total: 10
                // leaves and a new Qty of 7 sends 3.
                int quantity = (report.LeavesQty - editData.Qty);
                // long.MinValue is the sentinel for "not entered or not parsed". Every later check
                // and ChangeOrderPriceVolume test against it, so it must not be changed in one
                // place only.
                decimal newprice = long.MinValue;
                // The stop price is parsed only in the switch cases for trigger order types. Limit
                // and market orders leave it at the sentinel, so ChangeOrderPriceVolume does not
                // attach one.
                decimal newStopPrice = long.MinValue;

                // The single-symbol limits are parsed from the display strings stored by the quote
                // callback. If they are still empty or cannot be parsed, they keep the sentinel,
                // and the band checks below are skipped.
                decimal SymbolLowerPrice = long.MinValue;
                decimal SymbolUpperPrice = long.MinValue;

                {
                    decimal lowDecimal;
                    if (decimal.TryParse(this.strSymbolLower, out lowDecimal))
                    {
                        SymbolLowerPrice = lowDecimal;
                    }
                    decimal upperDecimal;
                    if (decimal.TryParse(this.strSymbolUpper, out upperDecimal))
                    {
                        SymbolUpperPrice = upperDecimal;
                    }
                }

                // The order type decides which fields can count as changed. The decimal values are
                // parsed here too, so a field that fails to parse keeps the long.MinValue
                // sentinel.
                switch (report.OrderType)
                {
                    case 1: //Market
                        // For a market order only quantity can change, so with no change
                        // ReplaceExecType stays -1 and nothing is sent.
                        if (report.LeavesQty != editData.Qty)
                        {
                            // A changed quantity on a market order sends a volume-only replace.
                            // The price is not parsed in this case.
                            ReplaceExecType = 1;
                        }
                        break;
                    // Types 5 and 6 share one branch. Their code is 4, not one of the 0, 1 or 2
                    // codes used by the other branches.
                    case 5:
                    case 6: //Market If Touched
                        {
                            decimal dNewStopPrice;
                            if (decimal.TryParse(editData.StopPrice, out dNewStopPrice))
                            {
                                // If the stop text cannot be parsed, newStopPrice keeps the
                                // sentinel, yet ReplaceExecType is still set to 4 below.
                                newStopPrice = dNewStopPrice;
                            }
                            // Types 5 and 6 always send a price modify with the parsed stop price,
                            // even when nothing changed.
                            ReplaceExecType = 4;
                        }
                        break;
                    // Stop-type orders only compare StopPrice and quantity. editData.Price is
                    // neither parsed nor compared here.
                    case 3: //Stop
                    case 7:
                        {
                            decimal dNewStopPrice;
                            if (decimal.TryParse(editData.StopPrice, out dNewStopPrice))
                            {
                                newStopPrice = dNewStopPrice;
                            }
                            // When both change it sends 2. When one changes it sends 1 for
                            // quantity or 0 for stop. When neither changes it stays -1 and nothing
                            // is sent.
                            if ((report.StopPrice != editData.StopPrice) && (report.LeavesQty != editData.Qty))
                            {
                                // Example: a stop changed from "100" to "101" with the quantity
                                // unchanged gives 0. Changing the quantity as well gives 2.
                                ReplaceExecType = 2;
                            }
                            else if (report.LeavesQty != editData.Qty)
                            {
                                ReplaceExecType = 1;
                            }
                            else if (report.StopPrice != editData.StopPrice)
                            {
                                ReplaceExecType = 0;
                            }
                        }
                        break;
                    // Stop Limit and Limit If Touched can change the limit price, the trigger
                    // price and the quantity. Both prices are parsed before the change tests.
                    case 4: //Stop Limit
                    case 8: //Limit If Touched
                        {
                            decimal dNewPrice;
                            if (decimal.TryParse(editData.Price, out dNewPrice))
                            {
                                newprice = dNewPrice;
                            }
                            decimal dNewStopPrice;
                            if (decimal.TryParse(editData.StopPrice, out dNewStopPrice))
                            {
                                newStopPrice = dNewStopPrice;
                            }
                            // When both a price and the quantity changed, type 2 is sent at once.
                            // Otherwise a quantity change gives 1, and a price or stop change
                            // alone gives 0.
                            if ((report.OrderPrice != editData.Price) || (report.StopPrice != editData.StopPrice))
                            {
                                if (report.LeavesQty != editData.Qty)
                                {
                                    ReplaceExecType = 2;
                                    // This break leaves the whole switch, not just the if, so the
                                    // single-change tests below are skipped once 2 is chosen.
                                    break;
                                }
                            }
                            if (report.LeavesQty != editData.Qty)
                            {
                                ReplaceExecType = 1;
                            }
                            else if ((report.OrderPrice != editData.Price) || (report.StopPrice != editData.StopPrice))
                            {
                                ReplaceExecType = 0;
                            }
                        }
                        break;
                    // Covers Limit (2), type 30 and any other order type. Only the limit price and
                    // the quantity can change here.
                    default:
                        {
                            {
                                decimal dNewPrice;
                                if (decimal.TryParse(editData.Price, out dNewPrice))
                                {
                                    newprice = dNewPrice;
                                }
                            }
                            // The strings are compared as text, so "10" and "10.0" count as a
                            // change.
                            if ((report.OrderPrice != editData.Price) && (report.LeavesQty != editData.Qty))
                            {
                                // Example: a limit order moved from "50" to "51" and reduced from
                                // 10 to 8 gives 2. Moving only the price gives 0.
                                ReplaceExecType = 2;
                            }
                            else if (report.LeavesQty != editData.Qty)
                            {
                                ReplaceExecType = 1;
                            }
                            else if (report.OrderPrice != editData.Price)
                            {
                                ReplaceExecType = 0;
                            }
                        }
                        break;
                }

                // Logged before any validation, so the log shows what was about to be sent even
                // when a check rejects it afterwards.
                I4Framework.Func.SystemLogger(LogStatus.Info, Application.Current, "[ChangeOrderPriceVolume] ReplaceExecType=" + ReplaceExecType + " Symbol=" + report.Symbol + " SymbolA=" + report.SymbolA + " SymbolB=" + report.SymbolB);

                // The prefix test is case-sensitive and only switches off the zero-or-negative
                // price check below. The limit and tick checks still apply.
                bool IsTAS = false;
                // For this symbol prefix, a zero or negative price is allowed.
                if (report.Symbol.StartsWith("TC.F.INE.scTAS"))
                {
                    IsTAS = true;
                }

                // Price checks run only when a price is being sent. A hidden spinner's value does
                // not fail the single-leg checks.
                if (ReplaceExecType == 0 || ReplaceExecType == 2)
                {
                    // Single-symbol orders are checked against the symbol's own limits, then
                    // checked for a positive price, then checked against the tick at the new
                    // price.
                    if (report.SymbolA == "" && report.SymbolB == "")
                    {
                        //輸入訂單的委託價格若低於商品的報價下限
                        if (SymbolLowerPrice != long.MinValue)
                        {
                            // Each price is tested only when it was parsed and its spinner is
                            // visible. Example: a lower limit of 90 rejects a limit price of 85
                            // but not a stop price of 85 whose spinner is hidden.
                            if ((newprice != long.MinValue && SymbolLowerPrice > newprice && buttonSpinner_price.Visibility == Visibility.Visible) ||
                                (newStopPrice != long.MinValue && SymbolLowerPrice > newStopPrice && buttonSpinner_stopPrice.Visibility == Visibility.Visible))
                            {
                                I4Framework.Func.SystemLogger(LogStatus.Info, Application.Current, "[ChangeOrderPriceVolume] 1隻腳 SymbolLower=" + SymbolLowerPrice + " Price=" + newprice + " StopPrice=" + newStopPrice);
                                // Each rejection shows a modal dialog with only an OK button,
                                // owned by the main window. The return then keeps this window open
                                // so the value can be corrected.
                                TCoreAPI.DialogWindow dia = new TCoreAPI.DialogWindow(false);
                                dia.Owner = Application.Current.MainWindow;
                                dia.txtBlock1.Text = I4Framework.Func.GetResource("EditOrder.k12", "超出涨跌停价格，请重新输入").ToString();
                                dia.btn_no.Visibility = Visibility.Collapsed;
                                dia.btn_ok.Margin = new Thickness(0);
                                dia.ShowDialog();
                                return;
                            }
                        }
                        //輸入訂單的委託價格若高於商品的報價上限
                        if (SymbolUpperPrice != long.MinValue)
                        {
                            if ((newprice != long.MinValue && SymbolUpperPrice < newprice && buttonSpinner_price.Visibility == Visibility.Visible) ||
                                (newStopPrice != long.MinValue && SymbolUpperPrice < newStopPrice && buttonSpinner_stopPrice.Visibility == Visibility.Visible))
                            {
                                I4Framework.Func.SystemLogger(LogStatus.Info, Application.Current, "[ChangeOrderPriceVolume] 1隻腳 SymbolUpper=" + SymbolUpperPrice + " Price=" + newprice + " StopPrice=" + newStopPrice);
                                TCoreAPI.DialogWindow dia = new TCoreAPI.DialogWindow(false);
                                dia.Owner = Application.Current.MainWindow;
                                dia.txtBlock1.Text = I4Framework.Func.GetResource("EditOrder.k12", "超出涨跌停价格，请重新输入").ToString();
                                dia.btn_no.Visibility = Visibility.Collapsed;
                                dia.btn_ok.Margin = new Thickness(0);
                                dia.ShowDialog();
                                return;
                            }
                        }
                        // A price of exactly 0 is rejected as well as a negative one, and it shows
                        // the same out-of-limits message.
                        if (IsTAS == false)
                        {
                            if ((newprice != long.MinValue && decimal.Zero >= newprice && buttonSpinner_price.Visibility == Visibility.Visible) ||
                                (newStopPrice != long.MinValue && decimal.Zero >= newStopPrice && buttonSpinner_stopPrice.Visibility == Visibility.Visible))
                            {
                                I4Framework.Func.SystemLogger(LogStatus.Info, Application.Current, "[ChangeOrderPriceVolume] 1隻腳 Price<=0 or StopPrice<=0 Price=" + newprice + " StopPrice=" + newStopPrice);
                                TCoreAPI.DialogWindow dia = new TCoreAPI.DialogWindow(false);
                                dia.Owner = Application.Current.MainWindow;
                                dia.txtBlock1.Text = I4Framework.Func.GetResource("EditOrder.k12", "超出涨跌停价格，请重新输入").ToString();
                                dia.btn_no.Visibility = Visibility.Collapsed;
                                dia.btn_ok.Margin = new Thickness(0);
                                dia.ShowDialog();
                                return;
                            }
                        }

                        // Example: a price of 100.3 with a tick of 0.5 leaves a remainder of 0.3
                        // and is rejected, while 100.5 passes. The stop price is not tick-checked.
                        if (newprice != long.MinValue)
                        {
                            //檢查是否為最小跳動價位的倍數
                            decimal dInterval = TCoreAPI.Util.GetPriceTickSize(report.Symbol, newprice);
                            // The tick is looked up at the new price, not taken from
                            // m_priceInterval, so a tiered tick table applies at the level being
                            // entered. A zero tick here would make the modulo throw, which is
                            // logged by the outer catch and the window stays open.
                            if ((newprice % dInterval) != 0)
                            {
                                I4Framework.Func.SystemLogger(LogStatus.Info, Application.Current, "[ChangeOrderPriceVolume] 1隻腳 m_dInterval=" + dInterval + " Price=" + newprice);
                                TCoreAPI.DialogWindow dia = new TCoreAPI.DialogWindow(false);
                                dia.Owner = Application.Current.MainWindow;
                                dia.txtBlock1.Text = I4Framework.Func.GetResource("EditOrder.k15", "输入价格不是最小变动价位的倍数").ToString();
                                dia.btn_no.Visibility = Visibility.Collapsed;
                                dia.btn_ok.Margin = new Thickness(0);
                                dia.ShowDialog();
                                return;
                            }
                        }
                    }
                    else//兩隻腳
                    {

                        // The band checks apply only to spread types "2" and "7". Other spreads
                        // get only the tick check.
                        if (report.SpreadType == "2" || report.SpreadType == "7")
                        {
                            //輸入訂單的委託價格若低於商品A下限 - 商品B上限
                            if (SymbolALower != long.MinValue && SymbolBLower != long.MinValue)
                            {
                                // The raw difference is divided by 10^10 to get a spread price.
                                // Example: a lower leg A of 900000000000 and an upper leg B of
                                // 1100000000000 give a band floor of -20, so a spread price of -25
                                // is refused.
                                decimal lowerprice = (SymbolALower - SymbolBUpper) / 10000000000M;

                                // The limit price is compared whether or not the price spinner is
                                // visible. The stop price is compared only when its spinner is
                                // shown.
                                if ((newprice != long.MinValue && lowerprice > newprice) ||
                                    (newStopPrice != long.MinValue && lowerprice > newStopPrice && buttonSpinner_stopPrice.Visibility == Visibility.Visible))
                                {
                                    I4Framework.Func.SystemLogger(LogStatus.Info, Application.Current, "[ChangeOrderPriceVolume] 2隻腳  SymbolALower = " + SymbolALower + " SymbolBLower = " + SymbolBLower + " lowerprice=" + lowerprice + " Price=" + newprice + " Price=" + newStopPrice);
                                    TCoreAPI.DialogWindow dia = new TCoreAPI.DialogWindow(false);
                                    dia.Owner = Application.Current.MainWindow;
                                    dia.txtBlock1.Text = I4Framework.Func.GetResource("EditOrder.k12", "超出涨跌停价格，请重新输入").ToString();
                                    dia.btn_no.Visibility = Visibility.Collapsed;
                                    dia.btn_ok.Margin = new Thickness(0);
                                    dia.ShowDialog();
                                    return;
                                }
                            }

                            //輸入訂單的委託價格若高於商品A上限 - 商品B下限
                            if (SymbolAUpper != long.MinValue && SymbolBUpper != long.MinValue)
                            {
                                // The upper band is leg A's upper limit minus leg B's lower limit,
                                // e.g. 110 - 90 gives 20. newprice is compared here whether or not
                                // the price spinner is visible.
                                decimal upperprice = (SymbolAUpper - SymbolBLower) / 10000000000M;

                                if ((newprice != long.MinValue && upperprice < newprice) ||
                                    (newStopPrice != long.MinValue && upperprice < newStopPrice && buttonSpinner_stopPrice.Visibility == Visibility.Visible))
                                {
                                    I4Framework.Func.SystemLogger(LogStatus.Info, Application.Current, "[ChangeOrderPriceVolume] 2隻腳  SymbolAUpper = " + SymbolAUpper + " SymbolBUpper = " + SymbolBUpper + " upperprice=" + upperprice + " Price=" + newprice + " Price=" + newStopPrice);
                                    TCoreAPI.DialogWindow dia = new TCoreAPI.DialogWindow(false);
                                    dia.Owner = Application.Current.MainWindow;
                                    dia.txtBlock1.Text = I4Framework.Func.GetResource("EditOrder.k12", "超出涨跌停价格，请重新输入").ToString();
                                    dia.btn_no.Visibility = Visibility.Collapsed;
                                    dia.btn_ok.Margin = new Thickness(0);
                                    dia.ShowDialog();
                                    return;
                                }
                            }
                        }

                        // The tick check for spreads runs even when the spread type skipped the
                        // band checks, but only when a limit price was parsed.
                        if (newprice != long.MinValue)
                        {
                            // Each leg's tick is looked up at the spread price itself, which can
                            // be negative or far from either leg's own price.
                            decimal m_dIntervalA = TCoreAPI.Util.GetPriceTickSize(report.SymbolA, newprice);
                            decimal m_dIntervalB = TCoreAPI.Util.GetPriceTickSize(report.SymbolB, newprice);

                            // The price is rejected only when it is off-tick for both legs, so a
                            // price on either leg's tick passes. GetPriceTickSize takes the price,
                            // so the tick can depend on the price level.
                            if ((newprice % m_dIntervalA != 0) && (newprice % m_dIntervalB != 0))
                            {
                                I4Framework.Func.SystemLogger(LogStatus.Info, Application.Current, "[ChangeOrderPriceVolume] 2隻腳  m_dIntervalA=" + m_dIntervalA + " m_dIntervalB=" + m_dIntervalB + " Price=" + newprice);
                                TCoreAPI.DialogWindow dia = new TCoreAPI.DialogWindow(false);
                                dia.Owner = Application.Current.MainWindow;
                                dia.txtBlock1.Text = I4Framework.Func.GetResource("EditOrder.k15", "输入价格不是最小变动价位的倍数").ToString();
                                dia.btn_no.Visibility = Visibility.Collapsed;
                                dia.btn_ok.Margin = new Thickness(0);
                                dia.ShowDialog();
                                return;
                            }
                        }
                    }
                }

                // The lot check applies only to buys ("1"). For sells the unit is worked out but
                // never checked.
                if (ReplaceExecType == 1 || ReplaceExecType == 2)
                {
                    //債券商品下單數量要看最小交易單位
                    string strSymbol = report.Symbol;
                    // Only "TC.S." symbols have a lot rule. Quantities on other symbols are sent
                    // without a multiple check.
                    if (strSymbol.StartsWith("TC.S."))
                    {
                        string strBondsType = TCoreAPI.Util.GetBondsType(strSymbol);
                        int intBondsLongTradingUnit = TCoreAPI.Util.GetBondsLongTradingUnit(strSymbol);
                        int intBondsShortTradingUnit = TCoreAPI.Util.GetBondsShortTradingUnit(strSymbol);
                        // The default of 100 stays unless the bond type and side select a bond
                        // unit. Example: bond type "1" on a buy keeps 100.
                        int intDefaultUnit = 100;

                        // This is the new total quantity the user entered, not the reduction that
                        // is later sent, so the lot check applies to what remains on the order.
                        int intQty = editData.Qty;

                        // Type "" (not a bond) uses 100, type "0" uses the side's unit, and type
                        // "1" keeps 100 for buys.
                        if (strBondsType == "")
                        {
                            intDefaultUnit = 100;
                        }
                        else if (strBondsType == "0")
                        {
                            // For bond type "0", the side picks the long or the short unit, the
                            // same way as in the constructor.
                            if (report.BuySellForEditOrderWindow == "1")
                            {
                                intDefaultUnit = intBondsLongTradingUnit;
                            }
                            else if (report.BuySellForEditOrderWindow == "2")
                            {
                                intDefaultUnit = intBondsShortTradingUnit;
                            }

                        }
                        else if (strBondsType == "1")
                        {
                            // For bond type "1", only sells switch to the short unit.
                            if (report.BuySellForEditOrderWindow == "2")
                            {
                                intDefaultUnit = intBondsShortTradingUnit;
                            }
                        }

                        if (report.BuySellForEditOrderWindow == "1")
                        {
                            // Example: a lot of 100 and a new quantity of 250 leave a remainder of
                            // 50, so the dialog is shown and nothing is sent.
                            if (intQty % intDefaultUnit != 0)
                            {
                                TCoreAPI.DialogWindow dia = new TCoreAPI.DialogWindow(false);
                                dia.Owner = Application.Current.MainWindow;
                                // The message wording depends on whether the symbol has a bond
                                // type. Both messages come from resources with fallback text.
                                if (strBondsType != "")
                                {
                                    dia.txtBlock1.Text = I4Framework.Func.GetResource("EditOrder.k13", "輸入張數不是最小變動的倍數").ToString();
                                }
                                else
                                {
                                    dia.txtBlock1.Text = I4Framework.Func.GetResource("EditOrder.k14", "輸入股數不是最小變動的倍數").ToString();
                                }
                                dia.btn_no.Visibility = Visibility.Collapsed;
                                dia.btn_ok.Margin = new Thickness(0);
                                dia.ShowDialog();
                                return;
                            }
                        }
                    }
                }
                // -1 means nothing changed. The window closes without sending.
                if (ReplaceExecType >= 0)
                {
                    // The quantity, price and stop arguments are passed as computed.
                    // ChangeOrderPriceVolume itself decides which of them go into the request,
                    // based on ReplaceExecType.
                    ChangeOrderPriceVolume(ReplaceExecType, report.ReportID, quantity, newprice, newStopPrice, report.Symbol);
                }

                // Any validation failure returns early and keeps the window open for correction.
                Close();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 修改訂單價量
        /// </summary>
        /// <param name="ReplaceExecType">0(PriceModify), 1(VolumeModify), 2(StopPriceEdit)</param>
        /// <param name="report_id"></param>
        /// <param name="qty"></param>
        /// <param name="price"></param>
        /// <param name="stop_price"></param>
        /// <param name="symbol"></param>
        public static void ChangeOrderPriceVolume(int ReplaceExecType, string report_id, int qty, decimal price, decimal stop_price, string symbol)
        {
            // Static, so it does not depend on the window's fields. Every failure is either shown
            // in a dialog or logged, and nothing is returned to the caller.
            try
            {
                TCTradeWrapperAPILib.NOPReplaceOrder ReplaceOrder = new TCTradeWrapperAPILib.NOPReplaceOrder();
                // The code and the report ID are always set. All other fields are filled only
                // under the conditions below.
                ReplaceOrder.ReplaceExecType = ReplaceExecType;
                ReplaceOrder.ReportID = report_id;
                // Quantity goes only with types 1 and 2, and price only with types 0 and 2. The
                // stop price goes whenever it was parsed.
                if (ReplaceExecType == 1 || ReplaceExecType == 2)
                {
                    // From btn_edit_Click this is the LeavesQty minus new quantity difference
                    // worked out there.
                    ReplaceOrder.OrderQty = qty;
                }

                if (ReplaceExecType == 0 || ReplaceExecType == 2)
                {
                    // The sentinel check keeps a price that failed to parse out of the request,
                    // even for codes 0 and 2.
                    if (price != long.MinValue)
                    {
                        // The decimal is turned back into a string so ConvertToTrade applies the
                        // symbol's own scaling.
                        String strPrice = price.ToString();
                        long lAPIPrice = TCoreAPI.Util.ConvertToTrade(symbol, strPrice);
                        ReplaceOrder.Price = lAPIPrice;
                    }
                }

                // Unlike the price, the stop price is attached for any code, including a
                // quantity-only change, whenever the caller parsed one.
                if (stop_price != long.MinValue)
                {
                    String strStopPrice = stop_price.ToString();
                    long lAPIStopPrice = TCoreAPI.Util.ConvertToTrade(symbol, strStopPrice);
                    ReplaceOrder.StopPrice = lAPIStopPrice;
                }

                // The replace goes through the shared TradeAPI held by ToggleButtons. Its integer
                // result is the only success signal checked here.
                int value = ToggleButtons.TradeAPI.ReplaceOrder(ReplaceOrder);
                // The log records the fields as they were set, so it shows the defaults of fields
                // the code left unset.
                I4Framework.Func.SystemLogger(LogStatus.Info, Application.Current, "[ChangeOrderPriceVolume] ReportID=" + ReplaceOrder.ReportID + " ReplaceExecType=" + ReplaceOrder.ReplaceExecType + " OrderQty=" + ReplaceOrder.OrderQty + " Price=" + ReplaceOrder.Price + " StopPrice=" + ReplaceOrder.StopPrice);
                // A negative result is a rejection. Its message comes from GetNewOrderErrorMsg and
                // is shown modally.
                if (value < 0)
                {
                    // The same lookup used for new-order errors maps the negative code to the text
                    // shown to the user.
                    String strMsg = TCoreAPI.Util.GetNewOrderErrorMsg(value);
                    I4Framework.Func.SystemLogger(LogStatus.Info, Application.Current, "ReplaceOrder error message = " + strMsg + " ReportID = " + ReplaceOrder.ReportID);
                    TCoreAPI.DialogWindow dia = new TCoreAPI.DialogWindow(false);
                    dia.Owner = Application.Current.MainWindow;
                    dia.txtBlock1.Text = strMsg;
                    dia.btn_no.Visibility = Visibility.Collapsed;
                    dia.btn_ok.Margin = new Thickness(0);
                    dia.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        #endregion
        #region 設定視窗大小和位置

        /// <summary>
        /// 設定自訂標題列和關閉按鈕的事件處理常式。
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Runs when the style's template is applied. Its handlers supply the close button and
            // the title-bar drag that a custom window style needs.
            try
            {
                // These parts exist only in a custom window style such as BlackWindow, so each
                // part is null-checked.
                Button btnClose = this.GetTemplateChild("PART_Close") as Button;
                if (btnClose != null)
                {
                    // The close part shuts the window just as Cancel does, without sending
                    // anything.
                    btnClose.Click += this.btn_close_Click;
                }

                Border bdrTitleBar = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (bdrTitleBar != null)
                {
                    // Dragging works only through the template's title bar border. A window
                    // without that part gets no drag handler from here.
                    bdrTitleBar.MouseLeftButtonDown += this.bdr_MouseLeftButtonDown;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 處理 MouseLeftButtonDown 事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // WPF's DragMove requires the left mouse button to be down, which holds because it
            // only runs from MouseLeftButtonDown.
            DragMove();
        }

        /// <summary>
        /// 處理 Button Click事件以關閉視窗。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region 輸入 委託數量
        private void textBox_qty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops the typed text. Only text that IsTextAllowed_PosInt
            // accepts reaches the quantity box.
            e.Handled = !Common.IsTextAllowed_PosInt(e.Text);
        }
        #endregion
        #region 輸入 委託價格
        private void textBox_price_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The price box uses the positive-number filter instead, so characters that the
            // integer filter rejects can pass here.
            e.Handled = !Common.IsTextAllowed_PosNum(e.Text);
        }
        #endregion

        /// <summary>
        /// Runs before the command executes, so setting Handled stops it from reaching the text box
        /// at all.
        /// </summary>
        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {

            // Copy, cut and paste are blocked so text cannot get past the per-character input
            // filters.
            if (e.Command == ApplicationCommands.Copy || (e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste))
            {
                // Marking copy, cut or paste as handled cancels it. Paste is the one that could
                // otherwise bypass the typing filters above.
                e.Handled = true;
            }
        }
        #endregion 設定視窗大小和位置
    }

}
