/*
 * Drives a WPF panel that quotes the option target: the underlying, its future and the hot
 * contract, all written into the shared Common.target object that serves as DataContext.
 * SubUnderlying, SubFuture and SubHot store each symbol in a Common field and request its quotes
 * and, depending on the prefix, its greeks, recording every request in static lists; the UnSub
 * methods undo this and reset the displayed fields. QuoteAPI_OnCommandMsg tracks the connection
 * and subscribes the stored symbols again on CONNECTED. QuoteAPI_OnQuoteData sorts incoming
 * indicator, greek and quote records by data type and by which stored symbol they match. The
 * prefix of the underlying (TC.S. or TC.F.TWF. versus other TC.F. symbols) decides throughout
 * whether the future or the hot contract feeds the option-side fields, and clicks open order boxes
 * or chart windows and broadcast ChangeSymbol messages through I4Framework.Func.SendMessage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace OptionTrader
{
    /// <summary>
    /// TargetQuote2.xaml 的互動邏輯
    /// </summary>
    public partial class TargetQuote2 : UserControl
    {
        /// <summary>
        /// Static handle to this control, assigned in the constructor; every new instance replaces
        /// the previous one, so code reaching the panel through it sees only the most recent
        /// instance.
        /// </summary>
        public static TargetQuote2 self = null;
        /// <summary>
        /// Static switch read by ShowOrderBoxWindow. It starts true and the shown code only ever
        /// sets it to false, in TargetQuote_Loaded, after which the bid and ask buttons of every
        /// instance open no order box.
        /// </summary>
        public static bool showTechChartButton = true;
        /// <summary>
        /// Quote connection passed to every TCoreAPI.Quote subscribe and unsubscribe call here, and
        /// used directly for the indicator stream and the hot expiry lookup.
        /// </summary>
        TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI;
        /// <summary>
        /// Connection state, set by QuoteAPI_OnCommandMsg. SubUnderlying and SubHot record their
        /// symbol and stop early while it is false, and SubFuture returns without recording
        /// anything.
        /// </summary>
        private bool tcoreIsConnected = false;
        /// <summary>
        /// Underlying requested while disconnected. Because the guard in SubUnderlying also passes
        /// when the symbol equals this value, calling it again with the same symbol after
        /// reconnecting finishes the deferred expiry, name and chart steps, even though
        /// target_symbol_underlying already matches.
        /// </summary>
        private string pendingUnderlying = null;
        /// <summary>
        /// Hot symbol requested while disconnected, used by SubHot in the same way as
        /// pendingUnderlying, so that a repeat call with the same symbol after reconnecting
        /// completes the expiry and chart notifications.
        /// </summary>
        private string pendingHot = null;
        /// <summary>
        /// Last high and low of the underlying, parsed from the display strings; a "-" or empty
        /// string parses to 0. The quote branches compare new values against these two so that
        /// TQuote.self.SetHighLowPrice is called only when one of them moves.
        /// </summary>
        public decimal m_high = 0;
        public decimal m_low = 0;
        /// <summary>
        /// Static record of symbols with an active quote subscription, shared by all instances. The
        /// Sub methods check it before calling SubSymbol so a symbol is requested once, and the
        /// UnSub methods remove the entry after unsubscribing.
        /// </summary>
        private static List<string> list_sub_quote = new List<string>();
        /// <summary>
        /// Static record of symbols with an active greek subscription, kept in step with the
        /// SubGreeks and UnSubGreeks calls in the same way as list_sub_quote.
        /// </summary>
        private static List<string> list_sub_greek = new List<string>();
        /// <summary>
        /// Single shared chart window used by ShowDayTrendChart. It is recreated only when null or
        /// no longer loaded, so repeated clicks reuse and refocus one window.
        /// </summary>
        public static OptionTrader.Charts.TechChartWindow win_TechChart1 = null;
        /// <summary>
        /// Cleared by SetOptionData and by the underlying-quote branches of QuoteAPI_OnQuoteData,
        /// each time only when OptionSelector.self is not null.
        /// </summary>
        public bool needSetTQuoteData = false;

        #region 碼表
        /// <summary>
        /// 啟動更新選擇權時間表行情-碼表
        /// </summary>
        System.Threading.Timer setOptionDataTimer;
        /// <summary>
        /// 啟動更新選擇權時間表行情-碼表
        /// </summary>
        public void StartSetOptionTimer()
        {
            // Calling this again before the second has elapsed disposes the pending timer and
            // starts a new one, so a burst of calls leads to a single SetOptionData run about one
            // second after the last call.
            try
            {
                // The previous timer is disposed so that only one pending run exists. The due time
                // of 1000 ms with a period of 0 fires the callback once.
                if (setOptionDataTimer != null) setOptionDataTimer.Dispose();
                setOptionDataTimer = new System.Threading.Timer(SetOptionData, null, 1000, 0);
            }
            catch (Exception ex)
            {
                // The exception is logged with its stack trace rather than passed on, the pattern
                // most methods in this class follow.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 執行設定選擇權時間表行情
        /// </summary>
        /// <param name="state"></param>
        private void SetOptionData(object state)
        {
            // state receives the null passed in StartSetOptionTimer; the only work done here is
            // resetting the flag below.
            try
            {
                // This runs on a thread-pool thread, not the UI thread.
                if (needSetTQuoteData && OptionSelector.self != null)
                {
                    // After the reset, later timer runs do nothing until needSetTQuoteData is set
                    // to true again.
                    needSetTQuoteData = false;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// The view is bound to shared state: the bound object is Common.target, which the quote
        /// handlers fill, so any instance displays the same values.
        /// </summary>
        public TargetQuote2()
        {
            // The named elements used below are created by InitializeComponent, so it must run
            // before any handler is attached to them.
            InitializeComponent();
            // The last constructed instance becomes the static self.
            self = this;
            // Bindings in the view resolve against Common.target, the same object every quote
            // handler and Sub method below writes to.
            this.DataContext = Common.target;

            // Tag is examined in the Loaded handler. By then a Tag given where the control is used
            // has been applied, which is not yet the case inside the constructor.
            this.Loaded += new RoutedEventHandler(TargetQuote_Loaded);

            // Both price buttons lead into ShowOrderBoxWindow and differ only in the side number
            // they pass.
            btn_bid_underlying.Click += new RoutedEventHandler(btn_bid_underlying_Click);
            btn_ask_underlying.Click += new RoutedEventHandler(btn_ask_underlying_Click);

            // All seven underlying fields share one handler, so a click on any of them sends the
            // underlying symbol to both chart groups.
            text_name_underlying.MouseLeftButtonUp += new MouseButtonEventHandler(text_underlying_MouseLeftButtonUp);
            text_tradingprice_underlying.MouseLeftButtonUp += new MouseButtonEventHandler(text_underlying_MouseLeftButtonUp);
            text_iv_underlying.MouseLeftButtonUp += new MouseButtonEventHandler(text_underlying_MouseLeftButtonUp);
            text_highprice_underlying.MouseLeftButtonUp += new MouseButtonEventHandler(text_underlying_MouseLeftButtonUp);
            text_lowprice_underlying.MouseLeftButtonUp += new MouseButtonEventHandler(text_underlying_MouseLeftButtonUp);
            text_tradingvolume_underlying.MouseLeftButtonUp += new MouseButtonEventHandler(text_underlying_MouseLeftButtonUp);
            text_time_underlying.MouseLeftButtonUp += new MouseButtonEventHandler(text_underlying_MouseLeftButtonUp);

            // The two chart icons lead to different windows: the first to the shared day-trend
            // window, the second to the one opened by Common.ShowTechWindow.
            image_techchart2_1.MouseLeftButtonUp += new MouseButtonEventHandler(image_techchart2_1_MouseLeftButtonUp);
            image_techchart2_2.MouseLeftButtonUp += new MouseButtonEventHandler(image_techchart2_2_MouseLeftButtonUp);

            // The Flash context menu is only added outside M2 mode.
            if (!Common.IsM2)
            {
                // Only the underlying name field carries the menu; in M2 mode it has none, so
                // item_Click cannot be reached from this control.
                text_name_underlying.ContextMenu = CreateContextMenu();
            }
        }

        /// <summary>
        /// Builds a menu with one Flash item. The item is added last, so an exception during
        /// resource or image loading is logged and the returned menu is empty rather than null.
        /// </summary>
        private ContextMenu CreateContextMenu()
        {
            ContextMenu context1 = new ContextMenu();
            try
            {
                MenuItem m_miFormat = new MenuItem();
                m_miFormat.Header = I4Framework.Func.GetResource("OptionTrader.k0508", "Flash").ToString();
                // item_Click identifies the entry by this Tag and not by the localized Header, so
                // the two can differ freely.
                m_miFormat.Tag = "Flash";
                m_miFormat.FontSize = 14;
                Image image1 = new Image();
                // The icon comes from the Images folder under AppDictionariesAPath; an exception
                // here ends the try block before the item is added.
                image1.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/A00026.png", System.Drawing.Imaging.ImageFormat.Png, true);
                image1.Height = 16;
                image1.Width = 16;
                m_miFormat.Icon = image1;
                // The click handler reads Common.target at click time, so the menu acts on
                // whatever underlying is current then, not when the menu was built.
                m_miFormat.Click += new RoutedEventHandler(item_Click);
                context1.Items.Add(m_miFormat);

            }
            catch (Exception ea)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ea.Message + Environment.NewLine + ea.StackTrace);
            }
            return context1;
        }

        /// <summary>
        /// Reacts only to a MenuItem whose Tag is "Flash"; any other sender or tag is ignored.
        /// </summary>
        void item_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem item1 = sender as MenuItem;
                if (item1 != null && item1.Tag != null)
                {
                    if (item1.Tag.ToString() == "Flash")
                    {
                        // This reads the bound object's Symbol_Underlying property, whereas the
                        // other handlers in this class use Common.target_symbol_underlying.
                        string symbol1 = Common.target.Symbol_Underlying;
                        // The add-symbol message is skipped for an empty symbol, but the app
                        // launch still runs with an empty argument.
                        if (symbol1 != "")
                        {
                            TCoreAPI.DataObject o = new TCoreAPI.DataObject();
                            o.Symbol = symbol1;
                            // The symbol goes out on the I4_AddSymbol group, with this control as
                            // sender, before the app launch below.
                            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Data, o, "I4_AddSymbol");
                        }
                        // The launch argument is "A00026?" followed by the symbol, so an empty
                        // symbol gives just "A00026?". It is sent with the application object as
                        // sender.
                        I4Framework.Func.SendMessage(System.Windows.Application.Current, I4Framework.Define.MessageType.Data, "A00026?" + symbol1, "I4_ExecApp");
                    }
                }

            }
            catch (Exception ea)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ea.Message + Environment.NewLine + ea.StackTrace);
            }
        }

        /// <summary>
        /// 產生技術圖表1視窗
        /// </summary>
        public static void ShowDayTrendChart(string symbol,string name)
        {
            // Static, so it can be called without an instance; it touches only static state and
            // logs with a null sender. The symbol reaches the window through the ChangeSymbol1
            // message rather than being set on the control directly.
            try
            {
                // A closed window reports IsLoaded false, so a new window is created in that case.
                // Otherwise the existing one is reused.
                if (win_TechChart1 == null || !win_TechChart1.IsLoaded)
                {
                    // The control is chosen once per new window. A window reused later keeps the
                    // control type chosen when it was created, even if Common.IsM2 or the system
                    // name has changed since.
                    UserControl techchart1;
                    // The chart control and its mode depend on M2 and on the GALAXY system name.
                    // All of them listen on ChangeSymbol1.
                    if (Common.IsM2)
                    {
                        techchart1 = new TechApp.UserControl5("ChangeSymbol1", 0);
                    }
                    else if (Common.TCSystemName == "GALAXY")
                    {
                        techchart1 = new TechApp.UserControl4("ChangeSymbol1", 1);
                    }
                    else
                    {
                        techchart1 = new TechApp.UserControl4("ChangeSymbol1", 0);
                    }
                    techchart1.Tag = "1";
                    // CenterScreen only affects the first Show of this window; a reused window
                    // reappears where it was left.
                    win_TechChart1 = new Charts.TechChartWindow();
                    win_TechChart1.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    win_TechChart1.ShowInTaskbar = true;
                    // Application.Current.MainWindow must exist here; if it is null the property
                    // access throws, the exception is logged and no window is shown.
                    win_TechChart1.Icon = System.Windows.Application.Current.MainWindow.Icon;
                    // Each new window starts from its default title, so the suffix is appended
                    // once per window.
                    win_TechChart1.Title += " - ";
                    win_TechChart1.Content = techchart1;
                }
                // The symbol is changed before Show, so a new window opens on the requested
                // symbol.
                if (symbol != "")
                {
                    // An empty symbol skips the message, so the window opens or reappears on
                    // whatever symbol it last showed.
                    TCoreAPI.DataObject data = new TCoreAPI.DataObject();
                    data.Symbol = symbol;
                    data.SecurityName = name;
                    // Sent with a null sender because this method is static; ChangeSymbol1 is the
                    // same group passed to the chart control's constructor above.
                    I4Framework.Func.SendMessage(null, I4Framework.Define.MessageType.Data, data, "ChangeSymbol1");
                }
                // Show on a window that is already visible leaves it as it is; the state check and
                // Activate below bring it forward.
                win_TechChart1.Show();
                // A minimized window is restored before it is activated, otherwise Activate would
                // leave it minimized.
                if (win_TechChart1.WindowState == System.Windows.WindowState.Minimized) { win_TechChart1.WindowState = System.Windows.WindowState.Normal; }
                win_TechChart1.Activate();
            }
            catch (Exception ea)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, null, ea.Message + Environment.NewLine + ea.StackTrace);
            }
        }

        /// <summary>
        /// Opens the shared day-trend window on the underlying, with Name_Underlying as the
        /// displayed name.
        /// </summary>
        void image_techchart2_1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ShowDayTrendChart(Common.target_symbol_underlying, Common.target.Name_Underlying);
            }
            catch (Exception ea)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ea.Message + Environment.NewLine + ea.StackTrace);
            }
        }

        /// <summary>
        /// Opens the window from Common.ShowTechWindow on the underlying and then broadcasts it on
        /// ChangeSymbol1. The name passed to ShowTechWindow is Common.target.Name, while the
        /// message carries Name_Underlying.
        /// </summary>
        void image_techchart2_2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Common.ShowTechWindow(Common.target_symbol_underlying, Common.target.Name, true);
                TCoreAPI.DataObject data = new TCoreAPI.DataObject();
                data.Symbol = Common.target_symbol_underlying;
                data.SecurityName = Common.target.Name_Underlying;
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Data, data, "ChangeSymbol1");
            }
            catch (Exception ea)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ea.Message + Environment.NewLine + ea.StackTrace);
            }
        }

        /// <summary>
        /// With no underlying selected the click does nothing; otherwise the same data object goes
        /// to both chart groups.
        /// </summary>
        void text_underlying_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (Common.target_symbol_underlying != "")
                {
                    TCoreAPI.DataObject data = new TCoreAPI.DataObject();
                    data.Symbol = Common.target_symbol_underlying;
                    data.SecurityName = Common.target.Name_Underlying;
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Data, data, "ChangeSymbol1"); //圖表1
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Data, data, "ChangeSymbol2"); //圖表2
                }
            }
            catch (Exception ea)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ea.Message + Environment.NewLine + ea.StackTrace);
            }
        }

        /// <summary>
        /// side is passed through unchanged; the ask button supplies 1 and the bid button 2. An app
        /// property decides which order box opens, and the underlying prefix decides which symbol
        /// it opens on.
        /// </summary>
        private void ShowOrderBoxWindow(int side)
        {
            try
            {
                //訂單
                if (showTechChartButton)
                {
                    // UseLastFiveOrderBox set to "1" chooses the ShowOrderBox2 variant.
                    if (I4Framework.Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() == "1")
                    {
                        // Stock and TWF underlyings are ordered directly. Other TC.F. underlyings
                        // order the hot contract, and any other prefix opens nothing.
                        if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                        {
                            Common.ShowOrderBox2(Common.target_symbol_underlying, side);
                        }
                        else if (Common.target_symbol_underlying.StartsWith("TC.F."))
                        {
                            // Every TC.F.TWF. symbol also starts with TC.F., so this branch only
                            // sees the remaining futures. The TWF test must stay first, or TWF
                            // orders would go to the hot contract.
                            Common.ShowOrderBox2(Common.target_symbol_hot, side);
                        }
                    }
                    else
                    {
                        // The fallback order box follows the same prefix rule as ShowOrderBox2
                        // above.
                        if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                        {
                            Common.ShowOrderBox(Common.target_symbol_underlying, side);
                        }
                        else if (Common.target_symbol_underlying.StartsWith("TC.F."))
                        {
                            Common.ShowOrderBox(Common.target_symbol_hot, side);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void btn_ask_underlying_Click(object sender, RoutedEventArgs e)
        {
            // Ask opens side 1 and bid opens side 2.
            ShowOrderBoxWindow(1);
        }

        void btn_bid_underlying_Click(object sender, RoutedEventArgs e)
        {
            ShowOrderBoxWindow(2);
        }

        // 報價圖
        private void btn_techline_Click(object sender, RoutedEventArgs e) //技術圖
        {
            // Chooses the contract behind the option side: the future for TC.S. and TC.F.TWF.
            // underlyings and the hot contract for other futures. It then opens ShowTechWindow and
            // broadcasts the choice on ChangeSymbol1. sender and e are not read, which is why
            // image_techchart_MouseLeftButtonUp can pass nulls.
            try
            {
                // For an underlying matching neither prefix, symbolF stays empty and is still
                // passed to ShowTechWindow and in the message.
                string symbolF = "";
                if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                {
                    symbolF = Common.target_symbol_future;
                }
                else if (Common.target_symbol_underlying.StartsWith("TC.F."))
                {
                    symbolF = Common.target_symbol_hot;
                }
                Common.ShowTechWindow(symbolF, Common.target.Name, true);
                TCoreAPI.DataObject data = new TCoreAPI.DataObject();
                data.Symbol = symbolF;
                data.SecurityName = Common.target.Name;
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Data, data, "ChangeSymbol1");
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs whenever the control enters a loaded tree, and the order-box switch below is
        /// checked on every load.
        /// </summary>
        void TargetQuote_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (QuoteAPI == null)
                {
                    // The quote API connection is built on a separate thread so that loading does
                    // not block the UI. The null check prevents a second connection when Loaded
                    // fires again.
                    new System.Threading.Thread(cm).Start();
                }
                // A Tag of "0" hides the order-box behaviour for every instance, because
                // showTechChartButton is static.
                if(this.Tag != null && this.Tag.ToString()=="0")
                {
                    showTechChartButton = false;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }




        /// <summary>
        /// Only CONNECTION messages are acted on; other message types and codes leave the state
        /// unchanged. The tcoreIsConnected value set here is what the Sub methods check before
        /// subscribing.
        /// </summary>
        void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                if (MsgType == (int)TCoreAPI.CommandMessage.ErrorType.CONNECTION)
                {
                    if (MsgCode == (int)TCoreAPI.CommandMessage.ConnectionMsgCode.DISCONNECTED)
                    {
                        // Nothing is unsubscribed on disconnect. The static lists keep their
                        // entries, and the subscriptions are requested again when CONNECTED
                        // arrives.
                        tcoreIsConnected = false;
                    }
                    else if (MsgCode == (int)TCoreAPI.CommandMessage.ConnectionMsgCode.CONNECTED)
                    {
                        //訂閱報價和選擇權希臘
                        tcoreIsConnected = true;
                        // On every reconnect the future or hot symbol, the underlying, the greeks
                        // and the indicators are subscribed again. The Contains checks keep the
                        // static lists free of duplicates.
                        string symbolF = "";
                        // Subscriptions here read the Common symbol fields directly. An underlying
                        // or hot symbol stored while disconnected is therefore subscribed now, but
                        // its expiry, name and chart messages wait until SubUnderlying or SubHot
                        // is called again. A future chosen while disconnected is not stored by
                        // SubFuture and so is not picked up here.
                        if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                        {
                            symbolF = Common.target_symbol_future;
                        }
                        else if (Common.target_symbol_underlying.StartsWith("TC.F."))
                        {
                            symbolF = Common.target_symbol_hot;
                        }
                        // The choice between future and hot follows the same prefix rule as
                        // everywhere else. For a symbol matching no rule, symbolF is empty and is
                        // still subscribed.
                        TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)TCoreAPI.Define.TWUFOPSecurityType.STOCK, symbolF);
                        if (!list_sub_quote.Contains(symbolF)) { list_sub_quote.Add(symbolF); }
                        // The underlying's quote is requested with the STOCK security type
                        // whatever its prefix, as in the other Sub methods.
                        TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)TCoreAPI.Define.TWUFOPSecurityType.STOCK, Common.target_symbol_underlying);
                        if (!list_sub_quote.Contains(Common.target_symbol_underlying)) { list_sub_quote.Add(Common.target_symbol_underlying); }
                        // Unlike SubUnderlying, this requests greeks for the underlying for every
                        // prefix, not only TC.S. and TC.F.TWF.
                        TCoreAPI.Quote.SubGreeks(QuoteAPI, Common.target_symbol_underlying, "");
                        if (!list_sub_greek.Contains(Common.target_symbol_underlying)) { list_sub_greek.Add(Common.target_symbol_underlying); }
                        // Greeks for both the future and the hot contract are requested, even when
                        // one of those fields is empty.
                        TCoreAPI.Quote.SubGreeks(QuoteAPI, Common.target_symbol_future, "");
                        if (!list_sub_greek.Contains(Common.target_symbol_future)) { list_sub_greek.Add(Common.target_symbol_future); }
                        // Subscribes the indicator stream again with the month already stored;
                        // SubUDQuote does nothing when enableSubUDQuote is off or the stored month
                        // is empty.
                        SubUDQuote(Common.target_symbol_hotMonth);
                        TCoreAPI.Quote.SubGreeks(QuoteAPI, Common.target_symbol_hot, "");
                        if (!list_sub_greek.Contains(Common.target_symbol_hot)) { list_sub_greek.Add(Common.target_symbol_hot); }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Dispatches on DataType: indicator records update the moving averages, greek records
        /// update IV, HV and VIX, and intraday quotes update prices by security type. Other data
        /// types fall through untouched, and any exception, including a failed cast, is logged.
        /// </summary>
        void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                //更新技術指標
                if (DataType == (int)TCoreAPI.Define.TWUFOPMessageStruct.DATA_USEDEF_QUOTE)
                {
                    // The cast assumes the record type that matches DataType; a mismatch throws
                    // InvalidCastException, which the outer catch logs.
                    TCQuoteWrapperAPILib.UsedefQuote usedefQuote = (TCQuoteWrapperAPILib.UsedefQuote)QuoteData;
                    // Indicator records are matched by the string at index 1 against "UD.AEQ."
                    // plus target_symbol_hot. The subscription in SubUDQuote uses
                    // target_symbol_hotMonth, so records only apply while the two symbols agree.
                    if (usedefQuote.GetStringFromIndex(1) == "UD.AEQ." + Common.target_symbol_hot)
                    {
                        // Indexes 20 to 22 and 40 to 42 are positions in the indicator record.
                        // They are stored raw, without the 10^10 scaling used for greeks.
                        long ma5 = usedefQuote.GetValueFromIndex(20);
                        long ma10 = usedefQuote.GetValueFromIndex(21);
                        long ma20 = usedefQuote.GetValueFromIndex(22);
                        long gvx3 = usedefQuote.GetValueFromIndex(40);
                        long gvx5 = usedefQuote.GetValueFromIndex(41);
                        long gvx10 = usedefQuote.GetValueFromIndex(42);
                        // The six values go into Common.target unchanged, so listeners of
                        // OptionTrader_SetHelpStraregy read raw integers.
                        Common.target.MA5_Underlying = ma5;
                        Common.target.MA10_Underlying = ma10;
                        Common.target.MA20_Underlying = ma20;
                        Common.target.GVX_MA3_Underlying = gvx3;
                        Common.target.GVX_MA5_Underlying = gvx5;
                        Common.target.GVX_MA10_Underlying = gvx10;
                        // The notification follows all six assignments, so the listener sees a
                        // complete set taken from one record.
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Data, null, "OptionTrader_SetHelpStraregy");
                    }
                }
                //選擇權希臘值
                else if (DataType == (int)TCoreAPI.Define.TWUFOPMessageStruct.DATA_GREEK)
                {
                    TCQuoteWrapperAPILib.OptionGreeks optionGreeks = (TCQuoteWrapperAPILib.OptionGreeks)QuoteData;

                    // Greeks whose type starts with Common.TCoreGreeksType are ignored entirely.
                    // Only the other greeks type updates IV, HV and VIX.
                    if (optionGreeks.GreeksType != null && optionGreeks.GreeksType.StartsWith(Common.TCoreGreeksType))
                        return;

                    string data_symbolF = "";
                    if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                    {
                        data_symbolF = Common.target_symbol_underlying;
                    }
                    else if (Common.target_symbol_underlying.StartsWith("TC.F."))
                    {
                        data_symbolF = Common.target_symbol_hot;
                    }

                    // Greek values are fixed-point with 10 decimal digits. For example, 2500000000
                    // / 10^10 is 0.25, shown as "0.25" when frac_IV is 2. Rounding is away from
                    // zero, and Int64.MinValue means no value and shows "-".
                    string iv = optionGreeks.ImpVol == Int64.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)optionGreeks.ImpVol) / 10000000000, Common.frac_IV, MidpointRounding.AwayFromZero));
                    string piv = optionGreeks.PreImpVol == Int64.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)optionGreeks.PreImpVol) / 10000000000, Common.frac_IV, MidpointRounding.AwayFromZero));
                    string biv = optionGreeks.BIV == Int64.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)optionGreeks.BIV) / 10000000000, Common.frac_IV, MidpointRounding.AwayFromZero));
                    string siv = optionGreeks.SIV == Int64.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round(((decimal)optionGreeks.SIV) / 10000000000, Common.frac_IV, MidpointRounding.AwayFromZero));
                    // HV uses the four-week window and its own precision frac_HV; this string is
                    // what HV20 and HV20_Underlying display.
                    string hv = optionGreeks.HV_W4 == Int64.MinValue ? "-" : string.Format("{0:F" + Common.frac_HV + "}", Math.Round(((decimal)optionGreeks.HV_W4) / 10000000000, Common.frac_HV, MidpointRounding.AwayFromZero));
                    double curIV = 0, preIV = 0;
                    // "-" does not parse, so a missing IV or previous IV counts as 0 in the colour
                    // comparison.
                    double.TryParse(iv, out curIV);
                    double.TryParse(piv, out preIV);

                    // For stock and TC.F.TWF. underlyings the option-side IV and HV come from the
                    // future. For other futures they come from the hot contract.
                    if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                    {
                        // Only greeks for the future update IV, HV20 and ColorIV in this branch;
                        // greeks for the underlying or the hot contract are skipped here.
                        if (optionGreeks.Symbol == Common.target_symbol_future)
                        {
                            Common.target.IV = iv;
                            Common.target.HV20 = hv;
                            // ColorIV is 0 when today's IV equals the previous IV, 1 when it is
                            // higher and 2 when it is lower.
                            Common.target.ColorIV = curIV == preIV ? 0 : curIV > preIV ? 1 : 2;

                        }
                    }
                    else
                    {
                        // This else covers every underlying not starting with TC.S. or TC.F.TWF.,
                        // including symbols that match no prefix, and then only greeks for the hot
                        // contract count.
                        if (optionGreeks.Symbol == Common.target_symbol_hot)
                        {
                            Common.target.IV = iv;
                            Common.target.HV20 = hv;
                            Common.target.ColorIV = curIV == preIV ? 0 : curIV > preIV ? 1 : 2;
                        }
                    }
                    // This test is independent of the blocks above, so a symbol that is both
                    // future and underlying fills both sets of fields from one record.
                    if (optionGreeks.Symbol == Common.target_symbol_underlying)
                    {
                        Common.target.IV_Underlying = iv;
                        Common.target.BIV_Underlying = biv;
                        Common.target.SIV_Underlying = siv;
                        Common.target.PIV_Underlying = piv;
                        Common.target.HV20_Underlying = hv;
                        Common.target.ColorIV_Underlying = curIV == preIV ? 0 : curIV > preIV ? 1 : 2;
                    }

                    // data_symbolF is the underlying itself for stock and TC.F.TWF. symbols and
                    // the hot contract otherwise. Only that symbol's greeks drive the shared HV
                    // and VIX values.
                    if (optionGreeks.Symbol == data_symbolF)
                    {
                        // This compares the scaled double against the raw fixed-point value, so
                        // the condition is true whenever HV_W4 is non-zero. The message is then
                        // resent on every such update.
                        if (Common.defalut_hv != optionGreeks.HV_W4)
                        {
                            // A missing HV_W4 becomes 0. For example, a raw value of 2500000000
                            // gives 0.25, which is then broadcast as the default HV.
                            Common.defalut_hv = (optionGreeks.HV_W4 == Int64.MinValue ? 0 : optionGreeks.HV_W4) / 10000000000.0;
                            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Data, Common.defalut_hv, "OptionTrader_ChangeDefaultHV");
                        }

                            // The 26-week HV falls back to 13, then 8, then 4 weeks, taking the
                            // first one that is present. If all are missing it becomes 0.
                            Int64 whv26 = optionGreeks.HV_W26 == Int64.MinValue ? optionGreeks.HV_W13 : optionGreeks.HV_W26;
                        // Worked case: with HV_W26 and HV_W13 missing and HV_W8 = 1800000000,
                        // whv26 takes HV_W8, so hv_w26 becomes 0.18.
                        whv26 = whv26 == Int64.MinValue ? optionGreeks.HV_W13 : whv26;
                        whv26 = whv26 == Int64.MinValue ? optionGreeks.HV_W8 : whv26;
                        whv26 = whv26 == Int64.MinValue ? optionGreeks.HV_W4 : whv26;
                        PLCommon.hv_w26 = (whv26 == Int64.MinValue ? 0 : whv26) / 10000000000.0;
                        // A missing 52-week value becomes 0 here so that the next line can
                        // substitute the 26-week value.
                        PLCommon.hv_w52 = (optionGreeks.HV_W52 == Int64.MinValue ? 0 : optionGreeks.HV_W52) / 10000000000.0;
                        // A missing or zero 52-week HV takes the 26-week value.
                        PLCommon.hv_w52 = PLCommon.hv_w52 == 0 ? PLCommon.hv_w26 : PLCommon.hv_w52;
                        // Int64.MinValue is the smallest long, so a missing window never wins the
                        // maximum. If all five are missing, hv_max becomes MinValue / 10^10, a
                        // large negative number.
                        Int64 hvmax = (optionGreeks.HV_W4 > optionGreeks.HV_W8 ? optionGreeks.HV_W4 : optionGreeks.HV_W8);
                        hvmax = hvmax > optionGreeks.HV_W13 ? hvmax : optionGreeks.HV_W13;
                        hvmax = hvmax > optionGreeks.HV_W26 ? hvmax : optionGreeks.HV_W26;
                        hvmax = hvmax > optionGreeks.HV_W52 ? hvmax : optionGreeks.HV_W52;
                        // hv_max is the largest of the five windows; raw values standing for 0.20,
                        // 0.25, 0.18, 0.22 and 0.30 give 0.30.
                        PLCommon.hv_max = hvmax / 10000000000.0;
                        // With no HV history at all, the current IV text stands in for the 26-week
                        // HV. If the IV is "-", that gives 0.
                        if (PLCommon.hv_w26 == 0)
                        {
                            double v = 0;
                            double.TryParse(iv, out v);
                            PLCommon.hv_w26 = v;
                        }
                        // This message is sent for every greek record of data_symbolF, whether or
                        // not any HV value changed.
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Data, null, "OptionTrader_UpdateHV_W26");

                        // VIX is only updated when it is non-zero. The comparison is again between
                        // the scaled and raw values, so any non-zero VIX re-sends the change
                        // message.
                        if (Common.target_vix != optionGreeks.VIX && optionGreeks.VIX != 0)
                        {
                            // The scaled VIX is also stored as PLCommon.m_sigma before the change
                            // message goes out, so listeners find both values already updated.
                            Common.target_vix = optionGreeks.VIX / 10000000000.0;
                            PLCommon.m_sigma = Common.target_vix;
                            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Data, Common.target_vix, "OptionTrader_ChangeTargetVIX");
                        }
                    }

                }
                //股票．ＥＴＦ 盤中報價(01)
                else if (DataType == (int)TCoreAPI.Define.TWUFOPMessageStruct.QTDATA_QUOTE_NOCHECK)
                {
                    //股票
                    if (SecurityType == (int)TCoreAPI.Define.TWUFOPSecurityType.STOCK)
                    {
                        // Stock quotes are handled only when the symbol is the current underlying,
                        // and all fields below are written from that one record.
                        TCQuoteWrapperAPILib.QuoteDataStock quoteStock = (TCQuoteWrapperAPILib.QuoteDataStock)QuoteData;
                        // Only the current underlying is handled in the stock branch. Other
                        // STOCK-type symbols subscribed here, such as the future, are dropped.
                        if (quoteStock.Symbol != Common.target_symbol_underlying)
                            return;

                        // Any quote for the underlying stock makes the bid and ask area visible.
                        Common.target.BidAskVisibility_Underlying = Visibility.Visible;
                        Common.target.SecurityName_Underlying = quoteStock.SecurityName;

                        ///////////////////////////////////////
                        // 成交時間
                        string date_str = quoteStock.TradeDate.ToString();
                        string time_str = "";

                        try
                        {
                            // The trade date is reformatted from yyyyMMdd to yyyy/MM/dd only when
                            // it has at least eight characters; a shorter value goes into
                            // DateTime.Parse as it is.
                            if (date_str.Length >= 8)
                            {
                                date_str = date_str.Substring(0, 4) + "/" + date_str.Substring(4, 2) + "/" + date_str.Substring(6, 2);
                            }

                            // FilledTime is packed as HHmmss, for example 93015 becomes 09:30:15.
                            // Together with the yyyyMMdd trade date it is read as UTC and shown in
                            // local time. Any parse failure blanks the time.
                            time_str = string.Format("{0:00}:{1:00}:{2:00}", quoteStock.FilledTime / 10000 % 100, quoteStock.FilledTime / 100 % 100, quoteStock.FilledTime % 100);
                            // DateTime.Parse uses the current culture, so the yyyy/MM/dd HH:mm:ss
                            // text must be readable in it; a failure is caught below and blanks
                            // the time.
                            DateTime utcTime = DateTime.SpecifyKind(DateTime.Parse(date_str + " " + time_str), DateTimeKind.Utc);
                            DateTime localTime = utcTime.ToLocalTime();
                            date_str = localTime.ToString("yyyy/MM/dd");
                            time_str = localTime.ToString("HH:mm:ss");
                        }
                        catch (Exception)
                        {
                            // Only the time is blanked on failure; the bid, ask and price updates
                            // below still run.
                            time_str = "";
                        }

                        Common.target.Time_Underlying = time_str;

                        // ConvertToDisplay turns the raw integer price into display text for this
                        // symbol; Int64.MinValue means no price and shows as an empty string.
                        Common.target.BestBuyPrice_Underlying = quoteStock.Bid == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quoteStock.Symbol, quoteStock.Bid);
                        Common.target.BestSellPrice_Underlying = quoteStock.Ask == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quoteStock.Symbol, quoteStock.Ask);
                        Common.target.BuyVolume_Underlying = quoteStock.BidVolume;
                        Common.target.SellVolume_Underlying = quoteStock.AskVolume;

                        // The result of this call is not used. The instrument info is fetched
                        // again further down.
                        TCoreAPI.Util.GetInstrumentInfo(quoteStock.Symbol);

                        // The trading price string is parsed back into target_price_underlying
                        // just below, so its format must be readable by decimal.TryParse.
                        Common.target.TradingPrice_Underlying = quoteStock.TradingPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quoteStock.Symbol, quoteStock.TradingPrice);

                        // When there is no trade yet, or the price is not positive, the reference
                        // price is used as the underlying price.
                        if (Common.target.TradingPrice_Underlying != "")
                            decimal.TryParse(Common.target.TradingPrice_Underlying, out Common.target_price_underlying);
                        else
                            Common.target_price_underlying = 0;
                        // A price that failed to parse leaves target_price_underlying at 0, which
                        // also triggers the reference-price fallback.
                        if (Common.target_price_underlying <= 0)
                            decimal.TryParse(quoteStock.ReferencePrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quoteStock.Symbol, quoteStock.ReferencePrice), out Common.target_price_underlying);
                        // PainInfo gets the price after the fallback, so it sees the reference
                        // price when there has been no trade.
                        PainInfo.infoData.TargetPrice = Common.target_price_underlying;

                        // Yesterday's close is shown as text and also stored as a decimal for
                        // PainInfo; a missing close parses to 0.
                        string target_yClosedPrice_underlying = quoteStock.YClosedPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quoteStock.Symbol, quoteStock.YClosedPrice);
                        Common.target.YClosedPrice_Underlying = target_yClosedPrice_underlying;
                        decimal t_y = 0;
                        decimal.TryParse(target_yClosedPrice_underlying, out t_y);
                        PainInfo.infoData.TargetYClosedPrice = t_y;

                        Common.target.ReferencePrice_Underlying = quoteStock.ReferencePrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quoteStock.Symbol, quoteStock.ReferencePrice);

                        // Defaults used when Change is missing: "-" for the value and "0.00%" for
                        // the percent.
                        string changeValue6 = "-";
                        string changePercent6 = "0.00%";
                        if (quoteStock.Change != Int64.MinValue)
                        {
                            // Price moves get an up or down arrow. A change of zero shows an empty
                            // string rather than "-".
                            changeValue6 = quoteStock.Change < 0 ? string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(quoteStock.Symbol, Math.Abs(quoteStock.Change))) :
                                           quoteStock.Change > 0 ? string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(quoteStock.Symbol, quoteStock.Change)) : "";
                            // The change percent is based on the reference price, or on
                            // yesterday's close when there is no reference. For example, a change
                            // of 150 on a reference of 10000 gives "1.50%". Both being zero shows
                            // "-".
                            if (quoteStock.ReferencePrice != Int64.MinValue)
                                changePercent6 = string.Format("{0:0.00}%", ((double)quoteStock.Change / (double)(quoteStock.ReferencePrice)) * 100);
                            else if (quoteStock.YClosedPrice != Int64.MinValue)
                                changePercent6 = string.Format("{0:0.00}%", ((double)quoteStock.Change / (double)(quoteStock.YClosedPrice)) * 100);
                            if (quoteStock.ReferencePrice == 0 && quoteStock.YClosedPrice == 0)
                                changePercent6 = "-";
                        }
                        Common.target.Change_Underlying = changeValue6;
                        Common.target.ChangePercent_Underlying = changePercent6;
                        Common.target.TradingVolume_Underlying = quoteStock.TradeVolume;
                        // Missing high and low show "-" here, while the future branch below shows
                        // an empty string; both parse to 0 in the high and low comparison.
                        Common.target.HighPrice_Underlying = quoteStock.HighPrice == Int64.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(quoteStock.Symbol, quoteStock.HighPrice);
                        Common.target.LowPrice_Underlying = quoteStock.LowPrice == Int64.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay(quoteStock.Symbol, quoteStock.LowPrice);

                        // Once list_price has entries, TQuote is only told about the high and low
                        // when either of them moves. Before that they are only cached.
                        if (Common.list_price.Count > 0)
                        {
                            decimal high = 0;
                            decimal.TryParse(Common.target.HighPrice_Underlying, out high);
                            decimal low = 0;
                            decimal.TryParse(Common.target.LowPrice_Underlying, out low);
                            // Worked case: with m_high 105 and m_low 98, a quote with high 106 and
                            // low 98 updates both fields and calls SetHighLowPrice once; a repeat
                            // of 106 and 98 calls nothing.
                            if ((m_high != high || m_low != low))
                            {
                                m_high = high;
                                m_low = low;
                                // The cached values change even when TQuote.self is null, so a
                                // TQuote instance created later only hears about the next
                                // movement.
                                if (TQuote.self != null)
                                    TQuote.self.SetHighLowPrice(m_high, m_low);
                            }
                        }
                        else
                        {
                            // Keeping the cache current here means the first notification after
                            // list_price fills only fires when the high or low actually moves away
                            // from these values.
                            decimal high = 0;
                            decimal.TryParse(Common.target.HighPrice_Underlying, out high);
                            decimal low = 0;
                            decimal.TryParse(Common.target.LowPrice_Underlying, out low);
                            m_high = high;
                            m_low = low;
                        }

                        // The reference price is parsed into its own decimal for use elsewhere; a
                        // missing reference leaves target_reference_underlying at 0.
                        decimal.TryParse(quoteStock.ReferencePrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quoteStock.Symbol, quoteStock.ReferencePrice), out Common.target_reference_underlying);

                        // info6 is read again for the point value further down, unless one of the
                        // tick fallbacks below replaces it with the info of another symbol.
                        TCoreAPI.Util.InstrumentInfo info6 = TCoreAPI.Util.GetInstrumentInfo(quoteStock.Symbol);
                        // The tick size is taken from the symbol, then from the hot contract for
                        // non-TWF futures, or from the future otherwise.
                        decimal.TryParse(info6.TickSize, out Common.target_tick_underlying);
                        if (Common.target_tick_underlying <= 0)
                        {
                            // This fallback test reads Common.Underlying, not the
                            // Common.target_symbol_underlying used elsewhere in the handler.
                            if (Common.Underlying.StartsWith("TC.F.") && !Common.Underlying.StartsWith("TC.F.TWF."))
                            {
                                info6 = TCoreAPI.Util.GetInstrumentInfo(Common.target_symbol_hot);
                                decimal.TryParse(info6.TickSize, out Common.target_tick_underlying);
                            }
                            else
                            {
                                info6 = TCoreAPI.Util.GetInstrumentInfo(Common.target_symbol_future);
                                decimal.TryParse(info6.TickSize, out Common.target_tick_underlying);
                            }
                        }

                        // The tick's decimal places are counted from its text, for example 0.05
                        // gives 4 - 1 - 1 = 2. The result is floored at 0.
                        Common.tick_size_len_underlying = Common.target_tick_underlying.ToString().Length - Common.target_tick_underlying.ToString().IndexOf('.') - 1;
                        if (Common.tick_size_len_underlying < 0)
                            Common.tick_size_len_underlying = 0;

                        // An empty limit string fails to parse, which sets the limit to 0 and
                        // triggers the ±10% default below.
                        string upperlimit6 = quoteStock.UpperLimitPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quoteStock.Symbol, quoteStock.UpperLimitPrice);
                        string lowerlimit6 = quoteStock.LowerLimitPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quoteStock.Symbol, quoteStock.LowerLimitPrice);

                        decimal.TryParse(upperlimit6, out Common.target_upperlimit_underlying);
                        decimal.TryParse(lowerlimit6, out Common.target_lowerlimit_underlying);

                        // With no published limit, the limits default to ±10% of the current
                        // price, for example 110 and 90 for a price of 100.
                        if (Common.target_upperlimit_underlying == 0)
                        {
                            // The default limits are derived from target_price_underlying after
                            // its reference fallback, so they are 0 when there is neither a trade
                            // nor a reference price.
                            Common.target_upperlimit_underlying = Common.target_price_underlying * (decimal)1.1;
                        }
                        if (Common.target_lowerlimit_underlying == 0)
                        {
                            Common.target_lowerlimit_underlying = Common.target_price_underlying * (decimal)0.9;
                        }

                        // Colours are measured against the reference price, or against yesterday's
                        // close when there is no reference.
                        Int64 gray6 = quoteStock.ReferencePrice == Int64.MinValue ? quoteStock.YClosedPrice : quoteStock.ReferencePrice;
                        // getColorType receives raw integer prices and limits, not the display
                        // strings, so Int64.MinValue markers reach it unchanged.
                        int bc = Common.getColorType((int)TCoreAPI.Define.TWUFOPSecurityType.STOCK, quoteStock.Bid, gray6, quoteStock.UpperLimitPrice, quoteStock.LowerLimitPrice);
                        int ac = Common.getColorType((int)TCoreAPI.Define.TWUFOPSecurityType.STOCK, quoteStock.Ask, gray6, quoteStock.UpperLimitPrice, quoteStock.LowerLimitPrice);
                        int cc = Common.getColorType((int)TCoreAPI.Define.TWUFOPSecurityType.STOCK, quoteStock.TradingPrice, gray6, quoteStock.UpperLimitPrice, quoteStock.LowerLimitPrice);
                        int hc = Common.getColorType((int)TCoreAPI.Define.TWUFOPSecurityType.STOCK, quoteStock.HighPrice, gray6, quoteStock.UpperLimitPrice, quoteStock.LowerLimitPrice);
                        int lc = Common.getColorType((int)TCoreAPI.Define.TWUFOPSecurityType.STOCK, quoteStock.LowPrice, gray6, quoteStock.UpperLimitPrice, quoteStock.LowerLimitPrice);
                        Common.target.ColorAsk_Underlying = ac;
                        Common.target.ColorBid_Underlying = bc;
                        Common.target.ColorTradingPrice_Underlying = cc;
                        Common.target.ColorHigh_Underlying = hc;
                        Common.target.ColorLow_Underlying = lc;

                        // Written at ERROR level on every stock quote for the underlying.
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, "Get_target_symbol_future:" + Common.target_symbol_future + "Symbol= " + quoteStock.Symbol);
                        // A stock underlying has no separate future, so its prices are mirrored
                        // into the future fields. The point value defaults to 1 when the
                        // instrument gives none.
                        if (quoteStock.Symbol == Common.target_symbol_underlying)
                        {
                            // The point value is looked up once and kept while non-zero; an
                            // instrument with an empty point value falls back to "1".
                            if (Common.target_point_value == 0)
                            {
                                string point = info6.PointValue;
                                if (point == "") point = "1";
                                Decimal.TryParse(point, out Common.target_point_value);
                            }
                            // These copies make a stock underlying show the same values in the
                            // future fields, and target_price_future follows the underlying price.
                            Common.target_price_future = Common.target_price_underlying;
                            Common.target.TradingPrice_Future = Common.target.TradingPrice_Underlying;
                            Common.target.ReferencePrice_Future = Common.target.ReferencePrice_Underlying;
                            Common.target.BestBuyPrice_Future = Common.target.BestBuyPrice_Underlying;
                            Common.target.BestSellPrice_Future = Common.target.BestSellPrice_Underlying;
                        }
                        // SetATM touches the UI, so it is queued on the dispatcher because this
                        // handler runs on the quote thread. Exceptions are logged, including the
                        // case where TQuote.self is null.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new System.Threading.ThreadStart(delegate
                        {
                            try
                            {
                                // If TQuote.self is null this throws inside the delegate. That
                                // exception is logged here and not by the outer handler, because
                                // the delegate runs later on the dispatcher.
                                TQuote.self.SetATM();
                            }
                            catch (Exception ex)
                            {
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                        // The flag is cleared on each quote for the underlying stock as well as in
                        // SetOptionData.
                        if (needSetTQuoteData && OptionSelector.self != null)
                        {
                            needSetTQuoteData = false;
                        }
                    }
                    //期貨
                    else if (SecurityType == (int)TCoreAPI.Define.TWUFOPSecurityType.FUTURE)
                    {
                        // Futures quotes are accepted for any of the three stored roles; a record
                        // matching none of them is dropped before any work is done.
                        TCQuoteWrapperAPILib.QuoteDataFuture futureData = (TCQuoteWrapperAPILib.QuoteDataFuture)QuoteData;
                        // A future update can match more than one role at once, for example hot
                        // and underlying. Each matching block below applies in turn.
                        if (futureData.Symbol != Common.target_symbol_hot && futureData.Symbol != Common.target_symbol_underlying && futureData.Symbol != Common.target_symbol_future)
                            return;

                        // Same date and time conversion as the stock branch: yyyyMMdd plus packed
                        // HHmmss, read as UTC and shown in local time, blanked on any failure.
                        string date_str = futureData.TradeDate.ToString();
                        string time_str = "";

                        try
                        {
                            if (date_str.Length >= 8)
                            {
                                date_str = date_str.Substring(0, 4) + "/" + date_str.Substring(4, 2) + "/" + date_str.Substring(6, 2);
                            }

                            time_str = string.Format("{0:00}:{1:00}:{2:00}", futureData.FilledTime / 10000 % 100, futureData.FilledTime / 100 % 100, futureData.FilledTime % 100);
                            DateTime utcTime = DateTime.SpecifyKind(DateTime.Parse(date_str + " " + time_str), DateTimeKind.Utc);
                            DateTime localTime = utcTime.ToLocalTime();
                            date_str = localTime.ToString("yyyy/MM/dd");
                            time_str = localTime.ToString("HH:mm:ss");
                        }
                        catch (Exception)
                        {
                            time_str = "";
                        }

                        // Change and percent are computed once and reused by whichever role blocks
                        // below match.
                        string changeValue = "-";
                        string changePercent = "0.00%";
                        if (futureData.Change != Int64.MinValue)
                        {
                            changeValue = futureData.Change < 0 ? string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, Math.Abs(futureData.Change))) :
                                           futureData.Change > 0 ? string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.Change)) : "";
                            if (futureData.ReferencePrice != Int64.MinValue)
                                changePercent = string.Format("{0:0.00}%", ((double)futureData.Change / (double)(futureData.ReferencePrice)) * 100);
                            else if (futureData.YClosedPrice != Int64.MinValue)
                                changePercent = string.Format("{0:0.00}%", ((double)futureData.Change / (double)(futureData.YClosedPrice)) * 100);
                            if (futureData.ReferencePrice == 0 && futureData.YClosedPrice == 0)
                                changePercent = "-";
                        }

                        // The colour baseline is the reference price, or yesterday's close when
                        // the reference is missing; all seven colours share it and the record's
                        // own limits.
                        Int64 gray2 = futureData.ReferencePrice == Int64.MinValue ? futureData.YClosedPrice : futureData.ReferencePrice;
                        // The futures colours are also computed with the STOCK security type.
                        int bc = Common.getColorType((int)TCoreAPI.Define.TWUFOPSecurityType.STOCK, futureData.Bid, gray2, futureData.UpperLimitPrice, futureData.LowerLimitPrice);
                        int ac = Common.getColorType((int)TCoreAPI.Define.TWUFOPSecurityType.STOCK, futureData.Ask, gray2, futureData.UpperLimitPrice, futureData.LowerLimitPrice);
                        int cc = Common.getColorType((int)TCoreAPI.Define.TWUFOPSecurityType.STOCK, futureData.TradingPrice, gray2, futureData.UpperLimitPrice, futureData.LowerLimitPrice);
                        int bbc = Common.getColorType((int)TCoreAPI.Define.TWUFOPSecurityType.STOCK, futureData.BestBid, gray2, futureData.UpperLimitPrice, futureData.LowerLimitPrice);
                        int bac = Common.getColorType((int)TCoreAPI.Define.TWUFOPSecurityType.STOCK, futureData.BestAsk, gray2, futureData.UpperLimitPrice, futureData.LowerLimitPrice);
                        int hc = Common.getColorType((int)TCoreAPI.Define.TWUFOPSecurityType.STOCK, futureData.HighPrice, gray2, futureData.UpperLimitPrice, futureData.LowerLimitPrice);
                        int lc = Common.getColorType((int)TCoreAPI.Define.TWUFOPSecurityType.STOCK, futureData.LowPrice, gray2, futureData.UpperLimitPrice, futureData.LowerLimitPrice);

                        // For a TC.F. underlying the main option-side fields follow the hot
                        // contract. For stock or TWF underlyings they follow the future, see the
                        // matching block further down.
                        if ((futureData.Symbol == Common.target_symbol_hot && Common.target_symbol_underlying.StartsWith("TC.F.")))
                        {
                            Common.target.Time = time_str;
                            Common.target.BestBuyPrice = futureData.Bid == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.Bid);
                            Common.target.BestSellPrice = futureData.Ask == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.Ask);
                            Common.target.BuyVolume = futureData.BidVolume;
                            Common.target.SellVolume = futureData.AskVolume;
                            // A missing trading price shows as empty here, unlike the "-"
                            // placeholders written by ClearData_Hot.
                            if (futureData.TradingPrice == Int64.MinValue)
                            {
                                Common.target.TradingPrice = "";
                            }
                            else
                            {
                                Common.target.TradingPrice = TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.TradingPrice);
                            }
                            // OptionTrader_ChangeTargetPrice is only sent on the first price after
                            // target_price was 0.
                            bool firstPrice = false;
                            // firstPrice is decided before target_price is overwritten. Worked
                            // case: target_price 0 and a trade at 18000 send the message once, and
                            // later trades do not. An update without a price resets target_price
                            // to 0, so the next trade sends it again.
                            if (Common.target_price == 0) firstPrice = true;
                            if (Common.target.TradingPrice != "")
                                decimal.TryParse(Common.target.TradingPrice, out Common.target_price);
                            else
                                Common.target_price = 0;
                            if (firstPrice)
                            {
                                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Data, "", "OptionTrader_ChangeTargetPrice");
                            }
                            Common.target.Change = changeValue;
                            Common.target.ChangePercent = changePercent;
                            Common.target.TradingVolume = futureData.TradeVolume;
                            Common.target.HighPrice = futureData.HighPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.HighPrice);
                            Common.target.LowPrice = futureData.LowPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.LowPrice);
                            Common.target.YClosedPrice = futureData.YClosedPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.YClosedPrice);
                            Common.target.OpeningPrice = futureData.OpeningPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.OpeningPrice);
                            // Inside this block the underlying already starts with TC.F., so only
                            // the TC.F.TWF. half of this test can hold, and a TWF underlying then
                            // takes its limits from the hot contract here.
                            if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                            {
                                string upperlimit = futureData.UpperLimitPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.UpperLimitPrice);
                                string lowerlimit = futureData.LowerLimitPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.LowerLimitPrice);
                                decimal.TryParse(upperlimit, out Common.target_upperlimit_underlying);
                                decimal.TryParse(lowerlimit, out Common.target_lowerlimit_underlying);
                            }
                            Common.target.ColorAsk = ac;
                            Common.target.ColorBid = bc;
                            Common.target.ColorTradingPrice = cc;
                            Common.target.ColorBestBuy = bbc;
                            Common.target.ColorBestSell = bac;
                            Common.target.ColorHigh = hc;
                            Common.target.ColorLow = lc;


                            // While no greek record has set defalut_hv, every quote reaching this
                            // block repeats this message with null data.
                            if (Common.defalut_hv == 0)
                            {
                                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Data, null, "OptionTrader_ChangeDefaultHV");
                            }
                        }
                        // An underlying future updates the same _Underlying fields as the stock
                        // branch. This block runs after the hot block, so a symbol that is both
                        // hot and underlying fills both sets of fields.
                        if (futureData.Symbol == Common.target_symbol_underlying)
                        {
                            Common.target.BidAskVisibility_Underlying = Visibility.Visible;
                            Common.target.Time_Underlying = time_str;
                            // The price parse and reference fallback follow the stock branch: no
                            // trade, or a price of 0 or below, leaves the reference price in
                            // target_price_underlying.
                            Common.target.TradingPrice_Underlying = futureData.TradingPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.TradingPrice);
                            if (Common.target.TradingPrice_Underlying != "")
                                decimal.TryParse(Common.target.TradingPrice_Underlying, out Common.target_price_underlying);
                            else
                                Common.target_price_underlying = 0;
                            if (Common.target_price_underlying <= 0)
                                decimal.TryParse(futureData.ReferencePrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.ReferencePrice), out Common.target_price_underlying);
                            Common.target.BestBuyPrice_Underlying = futureData.Bid == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.Bid);
                            Common.target.BestSellPrice_Underlying = futureData.Ask == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.Ask);
                            Common.target.BuyVolume_Underlying = futureData.BidVolume;
                            Common.target.SellVolume_Underlying = futureData.AskVolume;
                            string upperlimit = futureData.UpperLimitPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.UpperLimitPrice);
                            string lowerlimit = futureData.LowerLimitPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.LowerLimitPrice);
                            decimal.TryParse(upperlimit, out Common.target_upperlimit_underlying);
                            decimal.TryParse(lowerlimit, out Common.target_lowerlimit_underlying);
                            decimal.TryParse(futureData.ReferencePrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.ReferencePrice), out Common.target_reference_underlying);

                            // The tick size comes from the symbol's instrument info, with the same
                            // hot or future fallback as in the stock branch.
                            decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(futureData.Symbol).TickSize, out Common.target_tick_underlying);
                            if (Common.target_tick_underlying <= 0)
                            {
                                if (Common.Underlying.StartsWith("TC.F.") && !Common.Underlying.StartsWith("TC.F.TWF."))
                                {
                                    decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(Common.target_symbol_hot).TickSize, out Common.target_tick_underlying);
                                }
                                else
                                {
                                    decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(Common.target_symbol_future).TickSize, out Common.target_tick_underlying);
                                }
                            }
                            Common.tick_size_len_underlying = Common.target_tick_underlying.ToString().Length - Common.target_tick_underlying.ToString().IndexOf('.') - 1;
                            if (Common.tick_size_len_underlying < 0)
                                Common.tick_size_len_underlying = 0;
                            // PainInfo is updated after the tick calculation, with the price after
                            // the reference fallback.
                            PainInfo.infoData.TargetPrice = Common.target_price_underlying;

                            string target_yClosedPrice_underlying = futureData.YClosedPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.YClosedPrice);
                            Common.target.YClosedPrice_Underlying = target_yClosedPrice_underlying;
                            decimal t_y = 0;
                            decimal.TryParse(target_yClosedPrice_underlying, out t_y);
                            PainInfo.infoData.TargetYClosedPrice = t_y;

                            Common.target.ReferencePrice_Underlying = futureData.ReferencePrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.ReferencePrice);
                            Common.target.Change_Underlying = changeValue;
                            Common.target.ChangePercent_Underlying = changePercent;
                            Common.target.TradingVolume_Underlying = futureData.TradeVolume;
                            Common.target.HighPrice_Underlying = futureData.HighPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.HighPrice);
                            Common.target.LowPrice_Underlying = futureData.LowPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.LowPrice);

                            // Same high and low caching as the stock branch; here missing values
                            // are empty strings, which also parse to 0.
                            if (Common.list_price.Count > 0)
                            {
                                decimal high = 0;
                                decimal.TryParse(Common.target.HighPrice_Underlying, out high);
                                decimal low = 0;
                                decimal.TryParse(Common.target.LowPrice_Underlying, out low);
                                if ((m_high != high || m_low != low))
                                {
                                    m_high = high;
                                    m_low = low;
                                    if (TQuote.self != null)
                                        TQuote.self.SetHighLowPrice(m_high, m_low);
                                }
                            }
                            else
                            {
                                decimal high = 0;
                                decimal.TryParse(Common.target.HighPrice_Underlying, out high);
                                decimal low = 0;
                                decimal.TryParse(Common.target.LowPrice_Underlying, out low);
                                m_high = high;
                                m_low = low;
                            }
                            Common.target.ColorAsk_Underlying = ac;
                            Common.target.ColorBid_Underlying = bc;
                            Common.target.ColorTradingPrice_Underlying = cc;
                            Common.target.ColorHigh_Underlying = hc;
                            Common.target.ColorLow_Underlying = lc;

                            // SetATM is queued for every quote of an underlying future, just as
                            // for stock quotes.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new System.Threading.ThreadStart(delegate
                            {
                                try
                                {
                                    TQuote.self.SetATM();
                                }
                                catch (Exception ex)
                                {
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                            if (needSetTQuoteData && OptionSelector.self != null)
                            {
                                needSetTQuoteData = false;
                            }
                        }
                        // The future block runs last, so for stock and TWF underlyings its limits
                        // override any written by the underlying block for the same record.
                        if (futureData.Symbol == Common.target_symbol_future)
                        {
                            if (Common.target_point_value == 0)
                            {
                                string point = TCoreAPI.Util.GetInstrumentInfo(futureData.Symbol).PointValue;
                                if (point == "") point = "1";
                                Decimal.TryParse(point, out Common.target_point_value);
                            }

                            // The future's trading and reference prices are displayed in every
                            // case, even when month shift keeps target_price_future frozen.
                            Common.target.TradingPrice_Future = futureData.TradingPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.TradingPrice);
                            Common.target.ReferencePrice_Future = futureData.ReferencePrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.ReferencePrice);
                            // After a month shift the future is not the real front contract, so
                            // target_price_future is left unchanged and only the ATM is
                            // recomputed.
                            if (!Common.futureMonthShift)
                            {
                                if (Common.target.TradingPrice_Future != "")
                                    decimal.TryParse(Common.target.TradingPrice_Future, out Common.target_price_future);
                                else
                                    Common.target_price_future = 0;
                            }
                            else
                            {
                                // With month shift on, each quote of the shifted future only
                                // queues SetATM, and target_price_future keeps whatever was last
                                // stored.
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new System.Threading.ThreadStart(delegate
                                {
                                    try
                                    {
                                        TQuote.self.SetATM();
                                    }
                                    catch (Exception ex)
                                    {
                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }));
                            }
                            Common.target.BestBuyPrice_Future = futureData.Bid == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.Bid);
                            Common.target.BestSellPrice_Future = futureData.Ask == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.Ask);

                            // For stock and TWF underlyings the future's limits replace the
                            // underlying limits; other futures keep the limits written by the
                            // underlying block.
                            if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                            {
                                string upperlimit = futureData.UpperLimitPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.UpperLimitPrice);
                                string lowerlimit = futureData.LowerLimitPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.LowerLimitPrice);
                                decimal.TryParse(upperlimit, out Common.target_upperlimit_underlying);
                                decimal.TryParse(lowerlimit, out Common.target_lowerlimit_underlying);
                            }


                            // For stock and TWF underlyings the main option-side fields come from
                            // the future, in the same way the hot block fills them for other
                            // futures.
                            if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                            {
                                Common.target.Time = time_str;
                                Common.target.BestBuyPrice = futureData.Bid == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.Bid);
                                Common.target.BestSellPrice = futureData.Ask == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.Ask);
                                Common.target.BuyVolume = futureData.BidVolume;
                                Common.target.SellVolume = futureData.AskVolume;
                                if (futureData.TradingPrice == Int64.MinValue)
                                {
                                    Common.target.TradingPrice = "";
                                }
                                else
                                {
                                    Common.target.TradingPrice = TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.TradingPrice);
                                }
                                // Same first-price rule as the hot block: the message is sent only
                                // when target_price was 0 before this record.
                                bool firstPrice = false;
                                if (Common.target_price == 0) firstPrice = true;
                                if (Common.target.TradingPrice != "")
                                    decimal.TryParse(Common.target.TradingPrice, out Common.target_price);
                                else
                                    Common.target_price = 0;
                                if (firstPrice)
                                {
                                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Data, "", "OptionTrader_ChangeTargetPrice");
                                }
                                Common.target.Change = changeValue;
                                Common.target.ChangePercent = changePercent;
                                Common.target.TradingVolume = futureData.TradeVolume;
                                Common.target.HighPrice = futureData.HighPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.HighPrice);
                                Common.target.LowPrice = futureData.LowPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.LowPrice);
                                Common.target.YClosedPrice = futureData.YClosedPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.YClosedPrice);
                                Common.target.OpeningPrice = futureData.OpeningPrice == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(futureData.Symbol, futureData.OpeningPrice);

                                Common.target.ColorAsk = ac;
                                Common.target.ColorBid = bc;
                                Common.target.ColorTradingPrice = cc;
                                Common.target.ColorBestBuy = bbc;
                                Common.target.ColorBestSell = bac;
                                Common.target.ColorHigh = hc;
                                Common.target.ColorLow = lc;
                                // As in the hot block, the default HV request repeats until a
                                // greek record sets defalut_hv.
                                if (Common.defalut_hv == 0) I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Data, null, "OptionTrader_ChangeDefaultHV");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Drops the future's quote and greek subscriptions and resets its display.
        /// Common.futureMonthShift, target_point_value and end_date_future keep their values.
        /// </summary>
        public void UnSubFuture()
        {
            try
            {
                // With no future selected the call does nothing.
                if (Common.target_symbol_future != "")
                {
                    // The API call is made before the list entry is removed, so the list only
                    // stops recording the symbol once the unsubscribe has been requested.
                    TCoreAPI.Quote.UnSubSymbol(QuoteAPI, (int)TCoreAPI.Define.TWUFOPSecurityType.STOCK, Common.target_symbol_future);
                    if (list_sub_quote.Contains(Common.target_symbol_future)) { list_sub_quote.Remove(Common.target_symbol_future); }

                    TCoreAPI.Quote.UnSubGreeks(QuoteAPI, Common.target_symbol_future, "");
                    if (list_sub_greek.Contains(Common.target_symbol_future)) { list_sub_greek.Remove(Common.target_symbol_future); }

                    // The future symbol is cleared before the fields are reset so that late quotes
                    // for it no longer match any role.
                    Common.target_symbol_future = "";
                    ClearData_Future();
                    // Both the future and the hot display fields are cleared, because the
                    // option-side fields can come from either contract.
                    ClearData_Hot();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same pattern as UnSubFuture, applied to the underlying, but without a try block, so an
        /// exception from the API calls reaches the caller.
        /// </summary>
        public void UnSubUnderlying()
        {
            if (Common.target_symbol_underlying != "")
            {
                TCoreAPI.Quote.UnSubSymbol(QuoteAPI, (int)TCoreAPI.Define.TWUFOPSecurityType.STOCK, Common.target_symbol_underlying);
                if (list_sub_quote.Contains(Common.target_symbol_underlying)) { list_sub_quote.Remove(Common.target_symbol_underlying); }

                TCoreAPI.Quote.UnSubGreeks(QuoteAPI, Common.target_symbol_underlying, "");
                if (list_sub_greek.Contains(Common.target_symbol_underlying)) { list_sub_greek.Remove(Common.target_symbol_underlying); }

                // ClearData_Underlying also resets m_high and m_low and pushes zeros to TQuote.
                Common.target_symbol_underlying = "";
                ClearData_Underlying();
            }
        }

        /// <summary>
        /// Drops the hot contract's indicator, quote and greek subscriptions, then clears both the
        /// hot and the future display fields.
        /// </summary>
        public void UnSubHot()
        {
            try
            {
                if (Common.target_symbol_hot != "")
                {
                    // The indicator stream is dropped first, because UnSubUDQuote needs
                    // target_symbol_hotMonth before that value is cleared.
                    UnSubUDQuote();
                    TCoreAPI.Quote.UnSubSymbol(QuoteAPI, (int)TCoreAPI.Define.TWUFOPSecurityType.STOCK, Common.target_symbol_hot);
                    if (list_sub_quote.Contains(Common.target_symbol_hot)) { list_sub_quote.Remove(Common.target_symbol_hot); }

                    TCoreAPI.Quote.UnSubGreeks(QuoteAPI, Common.target_symbol_hot, "");
                    if (list_sub_greek.Contains(Common.target_symbol_hot)) { list_sub_greek.Remove(Common.target_symbol_hot); }

                    Common.target_symbol_hot = "";
                    ClearData_Hot();
                    ClearData_Future();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Looks up the future's name, shifting the contract month when the symbol is unknown, then
        /// stores and subscribes the final symbol. It also computes the expiry and days left and
        /// refreshes the strategy order analysis.
        /// </summary>
        public void SubFuture(string symbol)
        {
            try
            {
                // Re-selecting the current future is a no-op. While disconnected the method
                // returns before target_symbol_future is updated, so a later call with the same
                // symbol still runs in full.
                if (Common.target_symbol_future != symbol)
                {
                    // No lookup is possible without a connection.
                    if (!tcoreIsConnected) return;

                    // Lookup rows are comma-separated with the name in the second field; only the
                    // first row is used.
                    List<string> lookupList = TCoreAPI.Quote.SymbolLookup(QuoteAPI, (int)TCoreAPI.Define.TWUFOPLookupType.CONTRACT_SYMBOL, symbol);

                    if (lookupList.Count > 0)
                    {

                        string[] temp = lookupList[0].Split(',');
                        if (temp.Length > 1)
                            Common.target.LookUpName_Future = temp[1];
                    }
                    else
                    {
                        // The name is blanked before the retry, so if the second lookup also finds
                        // nothing, Name_Future ends up empty.
                        Common.target.LookUpName_Future = "";
                        string[] s4 = symbol.Split('.');
                        int futureYearMonth = 0;
                        // The shift is only tried when the fifth part of the symbol parses as an
                        // integer of the form yyyyMM. Otherwise the second lookup repeats with the
                        // unchanged symbol.
                        if (s4.Length > 4 && int.TryParse(s4[4], out futureYearMonth))
                        {
                            // Worked case: a fifth part ending in month 11 gives m = ((11 / 3) +
                            // 1) * 3 = 12, while month 12 gives 15, which wraps to month 3 of the
                            // next year.
                            int y = futureYearMonth / 100;
                            int m = futureYearMonth % 100;
                            // The month is moved up to the next multiple of three. For example,
                            // 202401 gives m = 1 and becomes 202403, and 202405 becomes 202406. A
                            // month already on a multiple of three also moves on, so 202403
                            // becomes 202406.
                            m = ((m / 3) + 1) * 3;
                            if (m > 12) { m -= 12; y++; }

                            // The symbol is rebuilt from its first four dot-separated parts plus
                            // the shifted year and month. Anything after the fifth part is
                            // dropped.
                            symbol = s4[0] + "." + s4[1] + "." + s4[2] + "." + s4[3] + "." + y.ToString() + m.ToString("D2");
                            // This flag switches the future branch of QuoteAPI_OnQuoteData. From
                            // then on it stops copying the trading price into target_price_future
                            // and only queues SetATM.
                            Common.futureMonthShift = true;
                        }
                        // The second lookup runs whether or not the month was shifted.
                        lookupList = TCoreAPI.Quote.SymbolLookup(QuoteAPI, (int)TCoreAPI.Define.TWUFOPLookupType.CONTRACT_SYMBOL, symbol);
                        if (lookupList.Count > 0)
                        {
                            string[] temp = lookupList[0].Split(',');
                            if (temp.Length > 1)
                                Common.target.LookUpName_Future = temp[1];
                        }
                    }
                    //期貨標的名稱
                    Common.target.Name_Future = Common.target.LookUpName_Future;

                    // Scenario type 2 enables adding a target in strategy orders once a future is
                    // chosen.
                    if (Common.scenarioType == 2)
                    {
                        StrategyOrder.sodata.AddTargetButtonEnable = true;
                    }

                    // The stored symbol is the possibly shifted one, so a later call with the
                    // original unshifted symbol fails the equality check and runs the whole lookup
                    // again.
                    Common.target_symbol_future = symbol;
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, "SUB_target_symbol_future:" + Common.target_symbol_future);

                    //取消重複訂閱
                    if (Common.target_symbol_future == Common.target_symbol_underlying)
                    {
                        // Because the list entries are removed here, the two checks below find
                        // nothing and subscribe the same symbol again right away.
                        TCoreAPI.Quote.UnSubSymbol(QuoteAPI, (int)TCoreAPI.Define.TWUFOPSecurityType.STOCK, Common.target_symbol_future);
                        if (list_sub_quote.Contains(Common.target_symbol_future)) { list_sub_quote.Remove(Common.target_symbol_future); }

                        TCoreAPI.Quote.UnSubGreeks(QuoteAPI, Common.target_symbol_future, "");
                        if (list_sub_greek.Contains(Common.target_symbol_future)) { list_sub_greek.Remove(Common.target_symbol_future); }
                    }

                    //訂閱報價
                    if (!list_sub_quote.Contains(Common.target_symbol_future))
                    {
                        // The entry is added only after the request is made, and only when
                        // missing, so a symbol already subscribed as underlying or hot is not
                        // requested twice.
                        TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)TCoreAPI.Define.TWUFOPSecurityType.STOCK, Common.target_symbol_future);
                        //如果有報價訂閱則加入list申請服務時一起訂閱
                        list_sub_quote.Add(Common.target_symbol_future);
                    }

                    if (!list_sub_greek.Contains(Common.target_symbol_future))
                    {
                        TCoreAPI.Quote.SubGreeks(QuoteAPI, Common.target_symbol_future, "");
                        //如果有報價訂閱則加入list申請服務時一起訂閱
                        list_sub_greek.Add(Common.target_symbol_future);
                    }


                    // The expiry lookup uses the final symbol, after any month shift.
                    string endDate = TCoreAPI.Util.GetExpirationDate(symbol);
                    try
                    {
                        if (endDate.Length >= 8)
                        {
                            // The expiry arrives as yyyyMMdd. Characters 2 to 7 are reformatted to
                            // yy/MM/dd, and "20" is prefixed again when the string is parsed back
                            // into a DateTime.
                            string oEndDate = endDate.Substring(2, 2) + "/" + endDate.Substring(4, 2) + "/" + endDate.Substring(6, 2);
                            //到期日
                            Common.target.EndDate_Future = oEndDate;

                            // Days left are only recomputed when the expiry date string changes.
                            // Repeating the same expiry keeps the previous left_day_future.
                            if (Common.end_date_future != oEndDate)
                            {
                                Common.end_date_future = oEndDate;
                                DateTime servertime;
                                // This falls back to today's date from the local clock shifted by
                                // diff_servertime seconds, with the time of day cut off. A trading
                                // date from GetTradingDate, in yyyyMMdd form, takes precedence
                                // when it is present.
                                servertime = Convert.ToDateTime(DateTime.Now.AddSeconds((double)Common.diff_servertime).ToString("yyyy/MM/dd"));
                                string s = Common.GetTradingDate(OptionSelector.m_symbol);
                                if (!string.IsNullOrEmpty(s))
                                {
                                    servertime = DateTime.ParseExact(s, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                                }
                                // Convert.ToDateTime parses "20" plus yy/MM/dd with the current
                                // culture; a failure lands in the catch below, which resets
                                // end_date_future and left_day_future.
                                DateTime endMonth = Convert.ToDateTime("20" + oEndDate);
                                // Days counts whole days from the trading date to the expiry, for
                                // example 3 when the expiry is three days after the trading date.
                                // A past expiry gives a negative value.
                                Common.left_day_future = endMonth.Subtract(servertime).Days;
                                //剩餘天數
                                if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                                {
                                    // SubHot also writes EndDate and LeftDay for any prefix, so
                                    // for stock and TWF underlyings the later of the two calls
                                    // decides what is shown.
                                    Common.target.EndDate = oEndDate;
                                    Common.target.LeftDay = endMonth.Subtract(servertime).Days.ToString();
                                }
                            }
                        }
                    }
                    catch (Exception ex2)
                    {
                        Common.end_date_future = "";
                        Common.left_day_future = 0;
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex2.Message + System.Environment.NewLine + ex2.StackTrace);
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, "Symbol=" + symbol + " EndDate=" + endDate);
                    }
                    // For stock and TWF underlyings the display name comes from the future.
                    if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                    {
                        Common.target.Name = TCoreAPI.Util.GetProductShowName(Common.target_symbol_future);
                    }
                    // The analysis refresh runs for every accepted change of future, after the
                    // expiry has been computed.
                    StrategyOrder.ChangePositionEnableAnalysis();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Stores the underlying and subscribes its quote and, for TC.S. and TC.F.TWF. symbols, its
        /// greeks. It then fills the expiry, days left and name and broadcasts the symbol to both
        /// charts.
        /// </summary>
        public void SubUnderlying(string symbol)
        {
            try
            {
                // Repeating the current symbol does nothing, unless it is the one deferred while
                // disconnected.
                if (Common.target_symbol_underlying != symbol || symbol == pendingUnderlying)
                {
                    // The underlying symbol is recorded before the connection check. On CONNECTED,
                    // QuoteAPI_OnCommandMsg subscribes whatever symbol is stored here.
                    Common.target_symbol_underlying = symbol;
                    // Once connected the pending marker is cleared, so later repeats of the same
                    // symbol are ignored again.
                    pendingUnderlying = tcoreIsConnected ? null : symbol;
                    if (!tcoreIsConnected) return;
                    //訂閱報價
                    if (!list_sub_quote.Contains(Common.target_symbol_underlying))
                    {
                        // The list check skips symbols already subscribed in another role, such as
                        // a future equal to the underlying.
                        TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)TCoreAPI.Define.TWUFOPSecurityType.STOCK, Common.target_symbol_underlying);
                        list_sub_quote.Add(Common.target_symbol_underlying);
                    }
                    // Greeks for the underlying are only subscribed for TC.S. or TC.F.TWF.
                    // symbols. For other futures the greeks come from the hot contract, see
                    // SubHot.
                    if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                    {
                        //訂閱希臘
                        if (!list_sub_greek.Contains(Common.target_symbol_underlying))
                        {
                            TCoreAPI.Quote.SubGreeks(QuoteAPI, Common.target_symbol_underlying, "");
                            list_sub_greek.Add(Common.target_symbol_underlying);
                        }
                    }

                    // Unlike SubFuture, this recomputes the expiry and days left on every accepted
                    // call, not only when the date changes.
                    string endDate = TCoreAPI.Util.GetExpirationDate(symbol);
                    try
                    {
                        if (endDate.Length >= 8)
                        {
                            string oEndDate = endDate.Substring(2, 2) + "/" + endDate.Substring(4, 2) + "/" + endDate.Substring(6, 2);
                            DateTime servertime;
                            servertime = Convert.ToDateTime(DateTime.Now.AddSeconds((double)Common.diff_servertime).ToString("yyyy/MM/dd"));
                            string s = Common.GetTradingDate(OptionSelector.m_symbol);
                            if (!string.IsNullOrEmpty(s))
                            {
                                servertime = DateTime.ParseExact(s, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                            }
                            DateTime endMonth = Convert.ToDateTime("20" + oEndDate);

                            Common.target.EndDate_Underlying = oEndDate;
                            // Days left is the whole-day difference between the expiry and the
                            // trading date, and is negative once the expiry has passed.
                            Common.target.LeftDay_Underlying = endMonth.Subtract(servertime).Days.ToString();
                        }
                    }
                    catch (Exception ex2)
                    {
                        // A parse failure leaves the underlying expiry empty and days left at "0";
                        // a short expiry string leaves both unchanged.
                        Common.target.EndDate_Underlying = "";
                        Common.target.LeftDay_Underlying = "0";
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex2.Message + System.Environment.NewLine + ex2.StackTrace);
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, "Symbol=" + symbol + " EndDate=" + endDate);
                    }
                    if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                    {
                        // The lookup-based name is used only for TC.S. and TC.F.TWF. symbols; with
                        // an empty result the product show name is used instead.
                        List<string> lookupList = TCoreAPI.Quote.SymbolLookup(QuoteAPI, (int)TCoreAPI.Define.TWUFOPLookupType.CONTRACT_SYMBOL, Common.target_symbol_underlying);

                        if (lookupList.Count > 0)
                        {
                            // Every lookup row whose first field equals the symbol overwrites the
                            // name, so the last matching row wins. If no row matches, the name
                            // keeps its previous value.
                            foreach (string s in lookupList)
                            {
                                string[] temp = s.Split(',');
                                if (temp.Length > 1)
                                    if (temp[0] == Common.target_symbol_underlying)
                                        Common.target.Name_Underlying = temp[1];
                            }
                        }
                        else
                            Common.target.Name_Underlying = TCoreAPI.Util.GetProductShowName(Common.target_symbol_underlying);
                    }
                    else
                    {
                        Common.target.Name_Underlying = TCoreAPI.Util.GetProductShowName(Common.target_symbol_underlying);
                    }

                    // Both charts receive the new underlying with its name, after the name has
                    // been resolved.
                    TCoreAPI.DataObject data = new TCoreAPI.DataObject();
                    data.Symbol = Common.target_symbol_underlying;
                    data.SecurityName = Common.target.Name_Underlying;
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Data, data, "ChangeSymbol1"); //圖表1
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Data, data, "ChangeSymbol2"); //圖表2
                    // UpdatePositionValue zeroes the underlying position and available counts when
                    // a trade account is set.
                    UpdatePositionValue();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Stores the hot contract and subscribes its quote and, for non-TWF futures, its greeks;
        /// the expiry, days left and chart messages follow only when connected.
        /// </summary>
        public void SubHot(string symbol)
        {
            try
            {
                // A repeat of the current hot symbol is ignored unless it was deferred while
                // disconnected.
                if (Common.target_symbol_hot != symbol || symbol == pendingHot)
                {
                    // The quote and greek subscriptions below are sent even while disconnected.
                    // Only the expiry and the chart notifications wait for a connection.
                    Common.target_symbol_hot = symbol;
                    //訂閱報價
                    if (!list_sub_quote.Contains(Common.target_symbol_hot))
                    {
                        // This request goes out even while disconnected; the list entry then keeps
                        // it from being repeated when the deferred call runs.
                        TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)TCoreAPI.Define.TWUFOPSecurityType.STOCK, Common.target_symbol_hot);
                        list_sub_quote.Add(Common.target_symbol_hot);
                    }
                    //訂閱希臘
                    if (Common.target_symbol_underlying.StartsWith("TC.F.") && !Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                    {
                        // Whether greeks are requested depends on target_symbol_underlying at the
                        // time of the call, so the underlying must already be stored for the hot
                        // greeks to be requested.
                        if (!list_sub_greek.Contains(Common.target_symbol_hot))
                        {
                            TCoreAPI.Quote.SubGreeks(QuoteAPI, Common.target_symbol_hot, "");
                            list_sub_greek.Add(Common.target_symbol_hot);
                        }
                    }

                    //標的名稱
                    Common.target.Name = TCoreAPI.Util.GetProductShowName(Common.target_symbol_hot);

                    // The name is set before this check, so it is shown even when the rest waits
                    // for a connection.
                    pendingHot = tcoreIsConnected ? null : symbol;
                    if (!tcoreIsConnected) return;

                    // The expiry here comes from QuoteAPI directly rather than from TCoreAPI.Util
                    // as in the other Sub methods. A short result is logged, and EndDate and
                    // LeftDay keep their old values.
                    string endDate = QuoteAPI.GetExpirationDate(symbol);
                    // The raw expiry string is logged at INFO level on every connected call.
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, "[SubHot] GetExpirationDate " + symbol + " enddate=" + endDate);
                    try
                    {
                        // The expiry string is expected as yyyyMMdd; only the characters from
                        // index 2 on are used, giving yy/MM/dd.
                        if (endDate.Length >= 8)
                        {
                            string oEndDate = endDate.Substring(2, 2) + "/" + endDate.Substring(4, 2) + "/" + endDate.Substring(6, 2);
                            DateTime servertime;
                            servertime = Convert.ToDateTime(DateTime.Now.AddSeconds((double)Common.diff_servertime).ToString("yyyy/MM/dd"));
                            string s = Common.GetTradingDate(OptionSelector.m_symbol);
                            if (!string.IsNullOrEmpty(s))
                            {
                                servertime = DateTime.ParseExact(s, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                            }
                            DateTime endMonth = Convert.ToDateTime("20" + oEndDate);

                            //到期日
                            Common.target.EndDate = oEndDate;
                            //剩餘天數
                            Common.target.LeftDay = endMonth.Subtract(servertime).Days.ToString();
                        }
                        else
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, "EndDate invalid!!  Symbol=" + symbol + " EndDate="+ endDate);
                        }
                    }
                    catch (Exception ex2)
                    {
                        // A parse failure blanks the end date and sets days left to "0".
                        Common.target.EndDate = "";
                        Common.target.LeftDay = "0";
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex2.Message + System.Environment.NewLine + ex2.StackTrace);
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, "Symbol=" + symbol + " EndDate=" + endDate);
                    }

                    TCoreAPI.DataObject data = new TCoreAPI.DataObject();
                    data.Symbol = Common.target_symbol_hot;
                    data.SecurityName = Common.target.Name;
                    // Chart 1 and the time table both receive the hot symbol with the main name,
                    // not the underlying name.
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Data, data, "ChangeSymbol1"); //圖表1
                    // Besides chart 1, the time table is told about the new hot symbol.
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Data, data, "TimeTable_ChangeSymbol"); //時間表
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Resets every hot-driven display field to "-" and the volumes to 0; colours and
        /// target_price keep their values.
        /// </summary>
        private void ClearData_Hot()
        {
            try
            {
                Common.target.BestBuyPrice = "-";
                Common.target.BestSellPrice = "-";
                Common.target.Change = "-";
                Common.target.ChangePercent = "-";
                Common.target.Delta = "-";
                Common.target.HighPrice = "-";
                Common.target.LowPrice = "-";
                Common.target.MarketPosition = "-";
                Common.target.Month = "-";
                Common.target.Name = "-";
                Common.target.Position = "-";
                Common.target.Time = "-";
                Common.target.TradingPrice = "-";
                Common.target.TradingVolume = 0;
                Common.target.EndDate = "-";
                Common.target.LeftDay = "-";
                Common.target.BuyVolume = 0;
                Common.target.SellVolume = 0;
                Common.target.IV = "-";
                Common.target.HV20 = "-";
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Resets the underlying display fields; bid and ask prices, reference price, limits and
        /// colours are not touched.
        /// </summary>
        private void ClearData_Underlying()
        {
            try
            {
                Common.target.Change_Underlying = "-";
                Common.target.ChangePercent_Underlying = "-";
                Common.target.HighPrice_Underlying = "-";
                Common.target.LowPrice_Underlying = "-";
                Common.target.Name_Underlying = "-";
                Common.target.Time_Underlying = "-";
                Common.target.TradingPrice_Underlying = "-";
                Common.target.TradingVolume_Underlying = 0;
                Common.target.EndDate_Underlying = "-";
                Common.target.LeftDay_Underlying = "-";
                Common.target.BuyVolume_Underlying = 0;
                Common.target.SellVolume_Underlying = 0;
                Common.target.IV_Underlying = "-";
                Common.target.HV20_Underlying = "-";
                // Resetting the high and low to 0 makes the next quote count as a change, so
                // TQuote is notified again.
                m_high = 0;
                m_low = 0;
                if (TQuote.self != null)
                    TQuote.self.SetHighLowPrice(m_high, m_low);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Resets only the future display fields; target_price_future and the point value keep
        /// their values.
        /// </summary>
        private void ClearData_Future()
        {
            try
            {
                Common.target.BestBuyPrice_Future = "-";
                Common.target.BestSellPrice_Future = "-";
                Common.target.MarketPosition = "-";
                Common.target.Name_Future = "-";
                Common.target.TradingPrice_Future = "-";
                Common.target.EndDate_Future = "-";
                Common.target.ReferencePrice_Future = "-";
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clicking this image behaves exactly like the tech-line button.
        /// </summary>
        void image_techchart_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            btn_techline_Click(null, null);
        }

        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {

        }

        /// <summary>
        /// 更新持倉數
        /// </summary>
        private void UpdatePositionValue()
        {
            try
            {
                // Runs only when a trade account is set, and resets the underlying position and
                // available counts to 0.
                if (Common.m_trade_account != null)
                {
                    Common.target.Position_Underlying = 0;
                    Common.target.Available_Underlying = 0;

                    string key;
                    key = Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Stores the hot month and subscribes the user-defined indicator stream for it. Passing an
        /// empty symbol clears the stored month without subscribing, which also makes a later
        /// UnSubUDQuote do nothing.
        /// </summary>
        public void SubUDQuote(string symbol)
        {
            try
            {
                // When enableSubUDQuote is off, target_symbol_hotMonth is not updated and nothing
                // is subscribed.
                if (Common.enableSubUDQuote)
                {
                    //重訂閱技術指標
                    Common.target_symbol_hotMonth = symbol;
                    if (Common.target_symbol_hotMonth != "")
                    {
                        TCQuoteWrapperAPILib.DataParameters param = new TCQuoteWrapperAPILib.DataParameters();
                        // The indicator symbol is the fixed "UD.AEQ." prefix plus the month
                        // symbol; QuoteAPI_OnQuoteData matches records on the same prefix.
                        param.Symbol = "UD.AEQ." + Common.target_symbol_hotMonth;
                        // The technical-indicator stream is subscribed as the INDEX security type.
                        // The existing note says type 1 returns records with zero volume and type
                        // 9 does not. UnSubUDQuote builds the same parameters, so change both
                        // together or the unsubscribe will not match.
                        param.SecurityType = (int)TCoreAPI.Define.TWUFOPSecurityType.INDEX; //已取得技術指標,SecurityType,=1會取得成交量為0的RECORD，改9不會            
                        // Symbol, SecurityType and ExtParam must stay identical to those in
                        // UnSubUDQuote. The unsubscribe is matched on the same DataParameters
                        // content.
                        param.ExtParam = "TargetSymbol=" + Common.target_symbol_hotMonth + ";HV=1,20,3,5,10;IVAge=1,3,5,10;PRICE=1,5,10,20;POC=1;VWAP=1;VA=1,0.65";
                        // Apart from target_symbol_hotMonth nothing records this subscription, so
                        // a second call with the same month requests it again.
                        QuoteAPI.SubQuote((int)TCoreAPI.Define.TWUFOPMessageStruct.DATA_USEDEF_QUOTE, param);
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, "SubQuote DATA_USEDEF_QUOTE " + Common.target_symbol_hotMonth);
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Cancels the indicator stream for the stored month and zeros the six indicator values; it
        /// does nothing when no month is stored.
        /// </summary>
        private void UnSubUDQuote()
        {
            try
            {
                if (Common.target_symbol_hotMonth != "")
                {
                    TCQuoteWrapperAPILib.DataParameters param = new TCQuoteWrapperAPILib.DataParameters();
                    param.Symbol = "UD.AEQ." + Common.target_symbol_hotMonth;
                    param.SecurityType = (int)TCoreAPI.Define.TWUFOPSecurityType.INDEX; //已取得技術指標,SecurityType,=1會取得成交量為0的RECORD，改9不會            
                    param.ExtParam = "TargetSymbol=" + Common.target_symbol_hotMonth + ";HV=1,20,3,5,10;IVAge=1,3,5,10;PRICE=1,5,10,20;POC=1;VWAP=1;VA=1,0.65";
                    // The indicator values are zeroed after the unsubscribe request, and the
                    // strategy helper is then told, so it sees the cleared set.
                    QuoteAPI.UnsubQuote((int)TCoreAPI.Define.TWUFOPMessageStruct.DATA_USEDEF_QUOTE, param);
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, "UnsubQuote DATA_USEDEF_QUOTE " + Common.target_symbol_hotMonth);
                    //技術指標
                    Common.target.MA5_Underlying = 0;
                    Common.target.MA10_Underlying = 0;
                    Common.target.MA20_Underlying = 0;
                    Common.target.GVX_MA3_Underlying = 0;
                    Common.target.GVX_MA5_Underlying = 0;
                    Common.target.GVX_MA10_Underlying = 0;
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Data, null, "OptionTrader_SetHelpStraregy");
                    // Clearing the month last lets SubUDQuote subscribe afresh. A second call to
                    // UnSubUDQuote then becomes a no-op.
                    Common.target_symbol_hotMonth = "";
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
