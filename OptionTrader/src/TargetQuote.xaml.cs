using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using I4Framework;
using TCoreAPI;
using DataObject = TCoreAPI.DataObject;
using MessageType = I4Framework.Define.MessageType;

namespace OptionTrader
{
    public partial class TargetQuote : UserControl
    {
        /// <summary>
        /// Static lists are shared by every instance. They record what has already been queued, so
        /// the same symbol is not subscribed twice.
        /// </summary>
        private static List<string> list_sub_quote = new List<string>();
        /// <summary>
        /// Greek counterpart of list_sub_quote. A symbol is added when it is queued on queue_greeks
        /// and removed by the UnSub methods, not when DequeueGreeks actually subscribes. Because
        /// the list is static and the UD keys in list_ud_quote_sub_key are per instance, a panel
        /// that finds a symbol already listed skips both the queue entry and its own SubUserDefine
        /// call.
        /// </summary>
        private static List<string> list_sub_greek = new List<string>();

        /// <summary>
        /// Holds the most recently constructed panel.
        /// </summary>
        public static TargetQuote self = null;
        /// <summary>
        /// Static, so one panel with Tag "0" hides the order buttons for every panel loaded after
        /// it.
        /// </summary>
        public static bool showTechChartButton = true;
        /// <summary>
        /// The single reusable day-trend window used by ShowDayTrendChart. It is replaced by a new
        /// window once the old one is closed, and it is shared by every panel, so any panel's click
        /// retargets the same window.
        /// </summary>
        public static OptionTrader.Charts.TechChartWindow win_TechChart1 = null;

        /// <summary>
        /// TargetQuote_Loaded starts the ck thread only while this field is still null. Every
        /// subscribe and unsubscribe call, each GetExpirationDate lookup and the symbol lookup in
        /// SubUnderlying go through this one instance.
        /// </summary>
        private TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI;
        /// <summary>
        /// Per-instance record of the RTHV keys built as "UD.AEQ." + symbol + "." + hash code.
        /// SubUserDefine adds a key and UnSubUserDefine removes it. OnQuoteData uses membership in
        /// this list to tell these keys apart from the shared AEQ request, which has no hash
        /// suffix.
        /// </summary>
        private List<string> list_ud_quote_sub_key = new List<string>();
        /// <summary>
        /// Set true by the CMD_DATA_CONNECTED message and false by CMD_DATA_INIT_DONE. While it is
        /// false, SubFuture and SubUnderlying return before they subscribe, and SubHot queues its
        /// subscriptions but skips the expiry lookup and the chart messages.
        /// </summary>
        private bool tcoreIsConnected = false;
        /// <summary>
        /// Holds a symbol that SubUnderlying stored while offline. A later call with that same
        /// symbol passes the equality check again, so the symbol gets subscribed once a call
        /// arrives while connected. Any call made while connected resets this to null, and
        /// identical symbols are skipped after that.
        /// </summary>
        private string pendingUnderlying = null;
        /// <summary>
        /// Same role as pendingUnderlying, but for SubHot. It is set to the symbol while offline
        /// and to null once a call runs while connected.
        /// </summary>
        private string pendingHot = null;
        /// <summary>
        /// Each queued item is a (symbol, count) pair. Dequeue sums the counts and subscribes
        /// symbols whose total is positive.
        /// </summary>
        private ConcurrentQueue<Tuple<string, int>> queue = new ConcurrentQueue<Tuple<string, int>>();
        /// <summary>
        /// Same (symbol, count) shape as queue. DequeueGreeks drains it and passes each symbol with
        /// a positive total to Quote.SubGreeks.
        /// </summary>
        private ConcurrentQueue<Tuple<string, int>> queue_greeks = new ConcurrentQueue<Tuple<string, int>>();
        /// <summary>
        /// Last underlying high and low, parsed from the display texts. They are 0 when the text is
        /// "-" or does not parse. The quote handler compares them with each new tick, so
        /// TQuote.SetHighLowPrice is called only when either value moves.
        /// </summary>
        public decimal m_high, m_low;
        /// <summary>
        /// This class only reads and clears the flag. SetOptionData and the underlying sections of
        /// the quote handler reset it to false once OptionSelector.self is non-null, and they do
        /// nothing else with it.
        /// </summary>
        public bool needSetTQuoteData = false;
        /// <summary>
        /// Keeps the pending one-shot timer from StartSetOptionTimer, so that a restart can dispose
        /// it before it creates another.
        /// </summary>
        private Timer setOptionDataTimer;

        /// <summary>
        /// Each enqueue on queue or queue_greeks is followed by Resume on the matching worker, so
        /// both workers must exist before any subscription is queued. The constructor starts them
        /// first for that reason.
        /// </summary>
        Worker worker = null;
        Worker_Greeks worker_greeks = null;

        /// <summary>
        /// Wires every handler and registers four framework groups that OnFrameworkMessageEx
        /// dispatches by name. No subscription starts here; feeds start only after Loaded, when the
        /// quote API exists, and after the CONNECTED message.
        /// </summary>
        public TargetQuote()
        {
            InitializeComponent();

            self = this;
            // Every XAML binding resolves against the shared Common.target object. The quote
            // handler writes to it field by field, so any panel built later shows the same values
            // at once.
            this.DataContext = Common.target;

            // Fresh instances always have null workers, so each panel starts its own pair of
            // workers.
            if (worker == null)
            {
                worker = new Worker();
                worker.Start();
            }

            if (worker_greeks == null)
            {
                worker_greeks = new Worker_Greeks();
                worker_greeks.Start();
            }

            // The Tag value "0" is read in the Loaded handler rather than here, after the host has
            // applied the control's properties.
            this.Loaded += TargetQuote_Loaded;

            // Both target price buttons route to ShowOrderBoxWindow. That method opens nothing
            // while showTechChartButton is false.
            btn_bid.Click += new RoutedEventHandler(btn_bid_Click);
            btn_ask.Click += new RoutedEventHandler(btn_ask_Click);

            btn_bid_underlying.Click += new RoutedEventHandler(btn_bid_underlying_Click);
            btn_ask_underlying.Click += new RoutedEventHandler(btn_ask_underlying_Click);

            // Every cell of the target row shares one handler. It moves the chart channels to the
            // future or the hot contract, depending on the prefix of the underlying symbol.
            text_name.MouseLeftButtonUp += new MouseButtonEventHandler(text_MouseLeftButtonUp);
            text_tradingprice.MouseLeftButtonUp += new MouseButtonEventHandler(text_MouseLeftButtonUp);
            text_change.MouseLeftButtonUp += new MouseButtonEventHandler(text_MouseLeftButtonUp);
            text_buyprice.MouseLeftButtonUp += new MouseButtonEventHandler(text_MouseLeftButtonUp);
            text_sellprice.MouseLeftButtonUp += new MouseButtonEventHandler(text_MouseLeftButtonUp);
            text_hv20.MouseLeftButtonUp += new MouseButtonEventHandler(text_MouseLeftButtonUp);
            text_bidaskvolume.MouseLeftButtonUp += new MouseButtonEventHandler(text_MouseLeftButtonUp);
            text_iv.MouseLeftButtonUp += new MouseButtonEventHandler(text_MouseLeftButtonUp);
            text_highprice.MouseLeftButtonUp += new MouseButtonEventHandler(text_MouseLeftButtonUp);
            text_lowprice.MouseLeftButtonUp += new MouseButtonEventHandler(text_MouseLeftButtonUp);
            text_tradingvolume.MouseLeftButtonUp += new MouseButtonEventHandler(text_MouseLeftButtonUp);
            text_enddate.MouseLeftButtonUp += new MouseButtonEventHandler(text_MouseLeftButtonUp);
            text_time.MouseLeftButtonUp += new MouseButtonEventHandler(text_MouseLeftButtonUp);
            text_leftday.MouseLeftButtonUp += new MouseButtonEventHandler(text_MouseLeftButtonUp);

            // Cells of the underlying row share one handler, which moves the chart channels to the
            // underlying symbol itself and not to a future or hot contract.
            text_name_underlying.MouseLeftButtonUp += new MouseButtonEventHandler(text_underlying_MouseLeftButtonUp);
            text_tradingprice_underlying.MouseLeftButtonUp += new MouseButtonEventHandler(text_underlying_MouseLeftButtonUp);
            text_change_underlying.MouseLeftButtonUp += new MouseButtonEventHandler(text_underlying_MouseLeftButtonUp);
            text_buyprice_underlying.MouseLeftButtonUp += new MouseButtonEventHandler(text_underlying_MouseLeftButtonUp);
            text_sellprice_underlying.MouseLeftButtonUp += new MouseButtonEventHandler(text_underlying_MouseLeftButtonUp);
            text_hv20_underlying.MouseLeftButtonUp += new MouseButtonEventHandler(text_underlying_MouseLeftButtonUp);
            text_bidaskvolume_underlying.MouseLeftButtonUp += new MouseButtonEventHandler(text_underlying_MouseLeftButtonUp);
            text_iv_underlying.MouseLeftButtonUp += new MouseButtonEventHandler(text_underlying_MouseLeftButtonUp);
            text_highprice_underlying.MouseLeftButtonUp += new MouseButtonEventHandler(text_underlying_MouseLeftButtonUp);
            text_lowprice_underlying.MouseLeftButtonUp += new MouseButtonEventHandler(text_underlying_MouseLeftButtonUp);
            text_tradingvolume_underlying.MouseLeftButtonUp += new MouseButtonEventHandler(text_underlying_MouseLeftButtonUp);
            text_enddate_underlying.MouseLeftButtonUp += new MouseButtonEventHandler(text_underlying_MouseLeftButtonUp);
            text_time_underlying.MouseLeftButtonUp += new MouseButtonEventHandler(text_underlying_MouseLeftButtonUp);

            // The *_1 icons open the reusable day-trend window and the *_2 icons open the
            // technical chart window. The techchart1 icons target the future or hot contract, and
            // the techchart2 icons target the underlying.
            image_techchart1_1.MouseLeftButtonUp += new MouseButtonEventHandler(image_techchart1_1_MouseLeftButtonUp);
            image_techchart1_2.MouseLeftButtonUp += new MouseButtonEventHandler(image_techchart1_2_MouseLeftButtonUp);
            image_techchart2_1.MouseLeftButtonUp += new MouseButtonEventHandler(image_techchart2_1_MouseLeftButtonUp);
            image_techchart2_2.MouseLeftButtonUp += new MouseButtonEventHandler(image_techchart2_2_MouseLeftButtonUp);

            // The Flash quick-order menu is attached only outside M2. In M2 the name cell has no
            // context menu.
            if (!Common.IsM2)
                text_name.ContextMenu = CreateContextMenu();

            // OnFrameworkMessageEx compares Group to these exact strings, so each name here must
            // match the sender's spelling character for character, including the existing
            // spelling.
            Func.RegisterMessage(this, "OptionTrader_TargetQuteChangeExange");
            Func.RegisterMessage(this, "OptionTrader_ChangeTargetQuoteTitleString");
            Func.RegisterMessage(this, "OrderManager_UpdatePosition");
            Func.RegisterMessage(this, "OptionTrader_UpdateAvailablePosition");


            // M2 hides the chart-icon column by setting its width to 0. The title is shrunk so it
            // does not span into that column.
            if (Common.IsM2)
            {
                Grid.SetColumnSpan(this.text_chart_title, 1);
                // Index 16 must be the chart-icon column in the XAML grid. If the column layout
                // changes, this index has to change with it, or a different column is hidden.
                this.grid.ColumnDefinitions[16].Width = new GridLength(0);
            }
        }

        /// <summary>
        /// Builds a one-item menu. If building the item throws, the exception is logged and the
        /// menu is returned with whatever items were added before the failure, because cm.Items.Add
        /// is the last step.
        /// </summary>
        private ContextMenu CreateContextMenu()
        {
            ContextMenu cm = new ContextMenu();
            try
            {
                ////快速下單
                MenuItem mi = new MenuItem();
                mi.Header = Func.GetResource("OptionTrader.k0508", "Flash").ToString();
                // item_Click matches this Tag string, not the header text, so the localized header
                // can change freely.
                mi.Tag = "Flash";
                mi.FontSize = 14;
                Image image = new Image();
                image.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/A00026.png", System.Drawing.Imaging.ImageFormat.Png, true);
                image.Height = 16;
                image.Width = 16;
                mi.Icon = image;
                mi.Click += new RoutedEventHandler(item_Click);
                cm.Items.Add(mi);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return cm;
        }

        /// <summary>
        /// For the Flash item, this sends the current target symbol to the I4_AddSymbol group and
        /// then asks the application to launch A00026 with the symbol appended after '?'. Other
        /// items, or a sender that is not a MenuItem, do nothing.
        /// </summary>
        private void item_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem mi = sender as MenuItem;
                if (mi != null)
                {
                    if (mi.Tag != null && mi.Tag.ToString() == "Flash")
                    {
                        string symbol = Common.target.Symbol;
                        // An empty symbol skips I4_AddSymbol, but the launch message below is
                        // still sent, with nothing after the '?'.
                        if (symbol != "")
                        {
                            DataObject dataObject = new DataObject();
                            dataObject.Symbol = symbol;
                            Func.SendMessage(this, MessageType.UserMessage_MultiCast, dataObject, "I4_AddSymbol");
                        }
                        Func.SendMessage(Application.Current, MessageType.UserMessage_MultiCast, "A00026?" + symbol, "I4_ExecApp");
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Chooses the chart control by system: UserControl5 with mode 0 for M2, UserControl4 with
        /// mode 1 for GALAXY, and UserControl4 with mode 0 otherwise. The channel name is
        /// "ChangeSymbol" + symbol, so two calls for the same symbol create two windows that listen
        /// on one channel.
        /// </summary>
        public static void ShowDayTrendMultiChart(string symbol, string name)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.TEST, "TargetQuote", "[ShowDayTrendMultiChart] symbol=" + symbol + " name=" + name);

                // The local is always null here, so every call opens a new multi-symbol window
                // with its own "ChangeSymbol" + symbol channel.
                OptionTrader.Charts.TechChartWindow win_TechChart = null; //當沖走勢 - 多商品
                if (win_TechChart == null)
                {
                    UserControl Control;
                    if (Common.IsM2)
                    {
                        Control = new TechApp.UserControl5("ChangeSymbol" + symbol, 0);
                    }
                    else if (Common.TCSystemName == "GALAXY")
                    {
                        Control = new TechApp.UserControl4("ChangeSymbol" + symbol, 1);
                    }
                    else
                    {
                        Control = new TechApp.UserControl4("ChangeSymbol" + symbol, 0);
                    }
                    // The Tag holds the symbol here. ShowDayTrendChart tags its control with "1"
                    // instead, matching its fixed channel suffix.
                    Control.Tag = symbol;
                    win_TechChart = new OptionTrader.Charts.TechChartWindow();
                    win_TechChart.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    win_TechChart.ShowInTaskbar = true;
                    win_TechChart.Icon = System.Windows.Application.Current.MainWindow.Icon;
                    // Appends a separator to the window's default title text. No symbol or name is
                    // added after it here.
                    win_TechChart.Title += " - ";
                    win_TechChart.Content = Control;
                    if (symbol != "")
                    {
                        DataObject dataObject = new DataObject();
                        dataObject.Symbol = symbol;
                        dataObject.SecurityName = name;
                        // Sent before Show, so the control receives the symbol on the channel it
                        // was created with.
                        Func.SendMessage(null, MessageType.UserMessage_MultiCast, dataObject, "ChangeSymbol" + symbol);
                    }
                    win_TechChart.Closed += new EventHandler(Win_techchart_Closed);
                }
                // Restoring a minimized window before Activate makes the window actually come to
                // the front; Activate alone leaves it minimized.
                if (win_TechChart != null)
                {
                    win_TechChart.Show();
                    if (win_TechChart.WindowState == WindowState.Minimized)
                        win_TechChart.WindowState = WindowState.Normal;
                    win_TechChart.Activate();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Only a UserControl4 content gets TC_Close. Other content closes without it.
        /// </summary>
        private static void Win_techchart_Closed(object sender, EventArgs e)
        {
            try
            {
                // Only ShowDayTrendMultiChart attaches this handler, and only to TechChartWindow
                // instances. Any other sender would fail the cast, and the catch below would log
                // it.
                TechApp.UserControl4 Control = ((OptionTrader.Charts.TechChartWindow)sender).Content as TechApp.UserControl4;
                if (Control != null)
                {
                    Control.TC_Close();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Keeps one window on the fixed channel "ChangeSymbol1". Because the chart-icon clicks,
        /// the row clicks, SubUnderlying and SubHot also send on that channel, all of them retarget
        /// this same window.
        /// </summary>
        public static void ShowDayTrendChart(string symbol, string name)
        {
            try
            {
                // Reuses the single static window unless it was never created or has been closed.
                // A closed window reports IsLoaded false.
                if (win_TechChart1 == null || !win_TechChart1.IsLoaded)
                {
                    UserControl Control;
                    if (Common.IsM2)
                    {
                        Control = new TechApp.UserControl5("ChangeSymbol1", 0);
                    }
                    else if (Common.TCSystemName == "GALAXY")
                    {
                        Control = new TechApp.UserControl4("ChangeSymbol1", 1);
                    }
                    else
                    {
                        Control = new TechApp.UserControl4("ChangeSymbol1", 0);
                    }
                    // Tag "1" matches the fixed channel suffix, while the multi-symbol windows
                    // carry their symbol as Tag.
                    Control.Tag = "1";
                    win_TechChart1 = new OptionTrader.Charts.TechChartWindow();
                    win_TechChart1.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    win_TechChart1.ShowInTaskbar = true;
                    win_TechChart1.Icon = System.Windows.Application.Current.MainWindow.Icon;
                    win_TechChart1.Title += " - ";
                    win_TechChart1.Content = Control;
                }
                // The symbol message goes out even when the window is reused, so an existing
                // window switches symbol.
                if (symbol != "")
                {
                    DataObject dataObject = new DataObject();
                    dataObject.Symbol = symbol;
                    dataObject.SecurityName = name;
                    Func.SendMessage(null, MessageType.UserMessage_MultiCast, dataObject, "ChangeSymbol1");
                }
                // Calling Show on a window that is already visible has no further effect, so reuse
                // and creation share the same closing steps.
                win_TechChart1.Show();
                if (win_TechChart1.WindowState == WindowState.Minimized)
                    win_TechChart1.WindowState = WindowState.Normal;
                win_TechChart1.Activate();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Charts the underlying in the reusable day-trend window, labelled with the underlying's
        /// name.
        /// </summary>
        private void image_techchart2_1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ShowDayTrendChart(Common.target_symbol_underlying, Common.target.Name_Underlying);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the technical window for the underlying and then sends the underlying on
        /// "ChangeSymbol1" as well, so the day-trend window follows. The window call gets
        /// target.Name, while the message carries Name_Underlying.
        /// </summary>
        private void image_techchart2_2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Common.ShowTechWindow(Common.target_symbol_underlying, Common.target.Name); //技術線圖
                DataObject dataObject = new DataObject();
                dataObject.Symbol = Common.target_symbol_underlying;
                dataObject.SecurityName = Common.target.Name_Underlying;
                Func.SendMessage(this, MessageType.UserMessage_MultiCast, dataObject, "ChangeSymbol1");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void image_techchart1_1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Stock and TWF underlyings chart the future. Other "TC.F." underlyings chart the
                // hot contract. Any other prefix does nothing.
                if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                {
                    ShowDayTrendChart(Common.target_symbol_future, Common.target.Name); //當沖走勢 - 單一商品
                }
                else if (Common.target_symbol_underlying.StartsWith("TC.F."))
                {
                    ShowDayTrendChart(Common.target_symbol_hot, Common.target.Name); //當沖走勢 - 單一商品
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void image_techchart1_2_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string symbol = "";
                // For unknown prefixes the symbol stays "" and ShowTechWindow is still called with
                // it.
                if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                {
                    symbol = Common.target_symbol_future;
                }
                else if (Common.target_symbol_underlying.StartsWith("TC.F."))
                {
                    symbol = Common.target_symbol_hot;
                }
                // The technical window and the "ChangeSymbol1" message receive the same symbol, so
                // both views always agree, even when that symbol is "".
                Common.ShowTechWindow(symbol, Common.target.Name); //技術線圖
                DataObject dataObject = new DataObject();
                dataObject.Symbol = symbol;
                dataObject.SecurityName = Common.target.Name;
                Func.SendMessage(this, MessageType.UserMessage_MultiCast, dataObject, "ChangeSymbol1");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// (標的市價) 點擊以標的為單位的商品 走勢(Day100T-TS)
        /// (標的名稱) 點擊以標的為單位的商品 走勢(Day100T-TMC)
        /// </summary>
        private void text_underlying_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //開啟時間走勢,五檔揭示
                if (Common.target_symbol_underlying != "")
                {
                    // A single DataObject goes out on three channels, so the day-trend, time-trend
                    // and time-table listeners switch to the same underlying together. While no
                    // underlying is set, nothing is sent.
                    DataObject dataObject = new DataObject();
                    dataObject.Symbol = Common.target_symbol_underlying;
                    dataObject.SecurityName = Common.target.Name_Underlying;
                    Func.SendMessage(this, MessageType.UserMessage_MultiCast, dataObject, "ChangeSymbol1"); //當沖走勢
                    Func.SendMessage(this, MessageType.UserMessage_MultiCast, dataObject, "ChangeSymbol2"); //時間走勢
                    Func.SendMessage(this, MessageType.UserMessage_MultiCast, dataObject, "TimeTable_ChangeSymbol"); //商品時間表
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// (標的市價) 點擊以未來價格 走勢(Day100T-TS)
        /// (標的名稱) 點擊以未來價格 走勢(Day100T-TMC)
        /// </summary>
        private void text_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //開啟時間走勢,五檔揭示
                if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                {
                    if (Common.target_symbol_future != "")
                    {
                        // For "TC.S." and "TC.F.TWF." underlyings, the listeners are moved to the
                        // future, and nothing is sent while no future is set.
                        DataObject dataObject = new DataObject();
                        dataObject.Symbol = Common.target_symbol_future;
                        dataObject.SecurityName = Common.target.Name;
                        Func.SendMessage(this, MessageType.UserMessage_MultiCast, dataObject, "ChangeSymbol1"); //當沖走勢
                        Func.SendMessage(this, MessageType.UserMessage_MultiCast, dataObject, "ChangeSymbol2"); //時間走勢
                        Func.SendMessage(this, MessageType.UserMessage_MultiCast, dataObject, "TimeTable_ChangeSymbol"); //商品時間表
                    }
                }
                else if (Common.target_symbol_underlying.StartsWith("TC.F."))
                {
                    if (Common.target_symbol_hot != "")
                    {
                        // Other "TC.F." underlyings move the listeners to the hot contract. An
                        // underlying with any other prefix sends nothing from this handler.
                        DataObject dataObject = new DataObject();
                        dataObject.Symbol = Common.target_symbol_hot;
                        dataObject.SecurityName = Common.target.Name;
                        Func.SendMessage(this, MessageType.UserMessage_MultiCast, dataObject, "ChangeSymbol1"); //當沖走勢
                        Func.SendMessage(this, MessageType.UserMessage_MultiCast, dataObject, "ChangeSymbol2"); //時間走勢
                        Func.SendMessage(this, MessageType.UserMessage_MultiCast, dataObject, "TimeTable_ChangeSymbol"); //商品時間表
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Picks the symbol the same way as the chart clicks: the future for "TC.S." and
        /// "TC.F.TWF.", and the hot contract for other "TC.F." underlyings. The side is passed
        /// through unchanged. For any other prefix no ticket opens in either mode.
        /// </summary>
        private void ShowOrderBoxWindow(int side)
        {
            try
            {
                // With the buttons hidden by Tag "0", clicks open nothing.
                if (showTechChartButton)
                {
                    // An app property value of "1" selects the last-five close ticket; any other
                    // value uses the normal ticket.
                    if (Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() == "1")
                    {
                        if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                        {
                            Common.ShowOrderBox2(Common.target_symbol_future, side); //最後五筆平倉委託書
                        }
                        else if (Common.target_symbol_underlying.StartsWith("TC.F."))
                        {
                            Common.ShowOrderBox2(Common.target_symbol_hot, side); //最後五筆平倉委託書
                        }
                    }
                    else
                    {
                        if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                        {
                            Common.ShowOrderBox(Common.target_symbol_future, side); //委託書
                        }
                        else if (Common.target_symbol_underlying.StartsWith("TC.F."))
                        {
                            Common.ShowOrderBox(Common.target_symbol_hot, side); //委託書
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Tickets from the underlying row always use the underlying symbol itself. There is no
        /// prefix check here and no showTechChartButton check, so these buttons still work on a
        /// panel with Tag "0".
        /// </summary>
        private void btn_ask_underlying_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() == "1")
                {
                    Common.ShowOrderBox2(Common.target_symbol_underlying, 2);//最後五筆平倉委託書
                }
                else
                {
                    Common.ShowOrderBox(Common.target_symbol_underlying, 2); //委託書
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_bid_underlying_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() == "1")
                {
                    Common.ShowOrderBox2(Common.target_symbol_underlying, 1);//最後五筆平倉委託書
                }
                else
                {
                    Common.ShowOrderBox(Common.target_symbol_underlying, 1); //委託書
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_ask_Click(object sender, RoutedEventArgs e)
        {
            // This panel passes side 1 for ask and 2 for bid, while the underlying row passes 2
            // for ask and 1 for bid.
            ShowOrderBoxWindow(1);
        }

        private void btn_bid_Click(object sender, RoutedEventArgs e)
        {
            ShowOrderBoxWindow(2);
        }

        /// <summary>
        /// image_techchart_MouseLeftButtonUp also calls this handler, with null arguments. Neither
        /// argument is read, so that is allowed.
        /// </summary>
        private void btn_techline_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string symbol = "";
                if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                {
                    symbol = Common.target_symbol_future;
                }
                else if (Common.target_symbol_underlying.StartsWith("TC.F."))
                {
                    symbol = Common.target_symbol_hot;
                }
                Common.ShowTechWindow(symbol, Common.target.Name); //技術線圖
                DataObject dataObject = new DataObject();
                dataObject.Symbol = symbol;
                dataObject.SecurityName = Common.target.Name;
                Func.SendMessage(this, MessageType.UserMessage_MultiCast, dataObject, "ChangeSymbol1");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Loaded can be raised more than once for a control. The thread starts only while QuoteAPI
        /// is null at that moment, and the button layout below is applied again on each Loaded.
        /// </summary>
        private void TargetQuote_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The quote API is created off the UI thread by ck. Feed subscriptions wait for
                // its CONNECTED message.
                if (QuoteAPI == null)
                {
                    // The thread is created with default settings, so it is a foreground thread
                    // and can keep the process alive while ck runs.
                    Thread thread = new Thread(new ThreadStart(ck));
                    thread.Start();
                }

                if (this.Tag != null && this.Tag.ToString() == "0")
                {
                    showTechChartButton = false;
                    image_techchart.Visibility = System.Windows.Visibility.Collapsed;
                }
                // Shows the price buttons in place of the plain bid/ask texts. Both occupy the
                // same grid cells.
                if (showTechChartButton)
                {
                    text_buyprice.Cursor = Cursors.Hand;
                    text_sellprice.Cursor = Cursors.Hand;
                    text_buyprice.TextDecorations = System.Windows.TextDecorationCollectionConverter.ConvertFromString("Underline");
                    text_sellprice.TextDecorations = System.Windows.TextDecorationCollectionConverter.ConvertFromString("Underline");
                    border_bid.Visibility = System.Windows.Visibility.Visible;
                    border_ask.Visibility = System.Windows.Visibility.Visible;
                    btn_bid.Visibility = System.Windows.Visibility.Visible;
                    btn_ask.Visibility = System.Windows.Visibility.Visible;
                    text_buyprice.Visibility = System.Windows.Visibility.Collapsed;
                    text_sellprice.Visibility = System.Windows.Visibility.Collapsed;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Only CMD_OP_CHANNEL_INFO messages are handled, and within them only the INIT_DONE and
        /// CONNECTED codes. Every other type and code is ignored.
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                if (MsgType == (int)TCQuoteWrapperAPILib.CommandMsgType.CMD_OP_CHANNEL_INFO)
                {
                    if (MsgCode == (int)TCQuoteWrapperAPILib.CmdOpChannelInfoType.CMD_DATA_INIT_DONE)
                    {
                        // After INIT_DONE the flag goes false, and Sub* calls stop querying expiry
                        // until CONNECTED.
                        tcoreIsConnected = false;
                    }
                    else if (MsgCode == (int)TCQuoteWrapperAPILib.CmdOpChannelInfoType.CMD_DATA_CONNECTED)
                    {
                        // On (re)connect, everything currently targeted is re-queued. Empty
                        // symbols are dropped later by Dequeue and SubUserDefine.
                        tcoreIsConnected = true;

                        // Unlike the Sub* methods, the enqueue here is unconditional, and the list
                        // check only guards the Add. A symbol that is already listed is still
                        // re-queued, which lets a reconnect subscribe it again; Dequeue merges
                        // duplicate entries into one subscription.
                        queue.Enqueue(new Tuple<string, int>(Common.target_symbol_hot, 1));
                        worker.Resume();
                        if (!list_sub_quote.Contains(Common.target_symbol_hot))
                            list_sub_quote.Add(Common.target_symbol_hot);

                        queue.Enqueue(new Tuple<string, int>(Common.target_symbol_future, 1));
                        worker.Resume();
                        if (!list_sub_quote.Contains(Common.target_symbol_future))
                            list_sub_quote.Add(Common.target_symbol_future);

                        queue.Enqueue(new Tuple<string, int>(Common.target_symbol_underlying, 1));
                        worker.Resume();
                        if (!list_sub_quote.Contains(Common.target_symbol_underlying))
                            list_sub_quote.Add(Common.target_symbol_underlying);

                        // Greek entries also send the per-instance RTHV request through
                        // SubUserDefine. That call returns at once for an empty symbol or for a
                        // key that this panel has already recorded, so a reconnect does not repeat
                        // the request.
                        queue_greeks.Enqueue(new Tuple<string, int>(Common.target_symbol_underlying, 1));
                        worker_greeks.Resume();
                        SubUserDefine(Common.target_symbol_underlying);
                        if (!list_sub_greek.Contains(Common.target_symbol_underlying))
                            list_sub_greek.Add(Common.target_symbol_underlying);

                        queue_greeks.Enqueue(new Tuple<string, int>(Common.target_symbol_future, 1));
                        worker_greeks.Resume();
                        SubUserDefine(Common.target_symbol_future);
                        if (!list_sub_greek.Contains(Common.target_symbol_future))
                            list_sub_greek.Add(Common.target_symbol_future);

                        string sub_hotmonth = Common.HotMonth;
                        // A HotMonth starting "TC.F.U_" is replaced by the Underlying for the
                        // shared UD request. The quote handler accepts either key.
                        if (Common.HotMonth.StartsWith("TC.F.U_"))
                        {
                            sub_hotmonth = Common.Underlying;
                        }
                        // SubUDQuote keeps no record of what it requested, so every CONNECTED
                        // message sends the shared AEQ request again.
                        SubUDQuote(sub_hotmonth);

                        queue_greeks.Enqueue(new Tuple<string, int>(Common.target_symbol_hot, 1));
                        worker_greeks.Resume();
                        SubUserDefine(Common.target_symbol_hot);
                        if (!list_sub_greek.Contains(Common.target_symbol_hot))
                            list_sub_greek.Add(Common.target_symbol_hot);
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Can be called repeatedly. Only the last call's timer survives, so a quick series of
        /// calls ends in a single SetOptionData run about one second after the final call.
        /// </summary>
        public void StartSetOptionTimer()
        {
            Func.SystemLogger(Define.LogStatus.TEST, this, "[StartSetOptionTimer] start");
            try
            {
                if (setOptionDataTimer != null)
                {
                    setOptionDataTimer.Dispose();
                }
                // One-shot timer: it fires once after 1000 ms on a thread-pool thread. Restarting
                // disposes the pending one first.
                setOptionDataTimer = new Timer(this.SetOptionData, null, 1000, System.Threading.Timeout.Infinite);

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 設定Option
        /// </summary>
        private void SetOptionData(object state)
        {
            Func.SystemLogger(Define.LogStatus.TEST, this, "[SetOptionData] needSetTQuoteData=" + needSetTQuoteData.ToString());
            try
            {
                // The flag is cleared only once OptionSelector exists. Until then a later tick or
                // timer retries.
                if (needSetTQuoteData)
                {
                    if (OptionSelector.self != null)
                    {
                        needSetTQuoteData = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Dispatches on DataType. User-defined quotes supply HV20 and the MA and GVX values,
        /// greeks supply IV and the HV windows, and market data fills the underlying and target
        /// rows for stock and future security types. Every section filters by the symbols held in
        /// Common, so data for untracked symbols is ignored.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                if (DataType == (int)TCQuoteWrapperAPILib.DataType.DATA_USEDEF_QUOTE)
                {
                    // A payload of an unexpected type fails this cast. The outer catch logs it,
                    // and the rest of the update is skipped.
                    TCQuoteWrapperAPILib.UsedefQuote d = (TCQuoteWrapperAPILib.UsedefQuote)QuoteData;

                    // The key read back is the same text that was given as dp.Symbol in
                    // SubUserDefine or SubUDQuote, which is why both branches below match on that
                    // text.
                    string key = d.GetStringFromIndex((int)TCQuoteWrapperAPILib.USEDEF_QUOTE_DATA_INDEX.uqINDEX_UQKEY);
                    // Keys in list_ud_quote_sub_key are per-instance RTHV requests. The else
                    // branch handles the shared "UD.AEQ." + symbol request made by SubUDQuote.
                    if (list_ud_quote_sub_key.Contains(key))
                    {
                        long hv = d.GetValueFromIndex((int)TCQuoteWrapperAPILib.USEDEF_QUOTE_DATA_INDEX.uqINDEX_RTHV20);
                        // Feed values are fixed-point with a scale of 1e10, and long.MinValue
                        // means no value, which is shown as "-". For example, hv = 2534000000 with
                        // frac_HV = 2 gives 0.2534, rounded to "0.25".
                        string hv20 = hv == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_HV.ToString() + "}", Math.Round(decimal.Divide(hv, 10000000000), Common.frac_HV));

                        // The target field that gets HV20 follows the underlying's prefix: the
                        // future for "TC.S." and "TC.F.TWF.", and the hot contract otherwise.
                        if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                        {
                            if (!string.IsNullOrEmpty(Common.target_symbol_future))
                            {
                                // Matches only keys this instance registered in SubUserDefine.
                                // Those keys end in symbol + "." + this instance's hash code, so
                                // another panel's subscriptions are not picked up here.
                                if (key.Contains(Common.target_symbol_future + "."  + this.GetHashCode().ToString()))
                                {
                                    Common.target.HV20 = hv20;
                                }
                            }
                        }
                        else if (!string.IsNullOrEmpty(Common.target_symbol_hot))
                        {
                            if (key.Contains(Common.target_symbol_hot + "." + this.GetHashCode().ToString()))
                            {
                                Common.target.HV20 = hv20;
                            }
                        }

                        // This check is independent of the one above, so a key for a symbol that
                        // is both the underlying and the future sets HV20 and HV20_Underlying from
                        // the same update.
                        if (key.Contains(Common.target_symbol_underlying + "." + this.GetHashCode().ToString()))
                        {
                            Common.target.HV20_Underlying = hv20;
                        }
                    }
                    else if (key == "UD.AEQ." + Common.HotMonth || key == "UD.AEQ." + Common.Underlying)
                    {
                        // The six moving averages are stored as raw fixed-point longs. They are
                        // not divided by 1e10 the way the HV and IV values are, so any reader must
                        // apply the scaling.
                        long ma5 = d.GetValueFromIndex((int)TCQuoteWrapperAPILib.USEDEF_QUOTE_DATA_INDEX.uqINDEX_IVMA5);
                        long ma10 = d.GetValueFromIndex((int)TCQuoteWrapperAPILib.USEDEF_QUOTE_DATA_INDEX.uqINDEX_IVMA10);
                        long ma20 = d.GetValueFromIndex((int)TCQuoteWrapperAPILib.USEDEF_QUOTE_DATA_INDEX.uqINDEX_IVMA20);

                        long gvxma3 = d.GetValueFromIndex((int)TCQuoteWrapperAPILib.USEDEF_QUOTE_DATA_INDEX.uqINDEX_VIXMA3);
                        long gvxma5 = d.GetValueFromIndex((int)TCQuoteWrapperAPILib.USEDEF_QUOTE_DATA_INDEX.uqINDEX_VIXMA5);
                        long gvxma10 = d.GetValueFromIndex((int)TCQuoteWrapperAPILib.USEDEF_QUOTE_DATA_INDEX.uqINDEX_VIXMA10);

                        Common.target.MA5_Underlying = ma5;
                        Common.target.MA10_Underlying = ma10;
                        Common.target.MA20_Underlying = ma20;
                        Common.target.GVX_MA3_Underlying = gvxma3;
                        Common.target.GVX_MA5_Underlying = gvxma5;
                        Common.target.GVX_MA10_Underlying = gvxma10;

                        // Listeners must re-read the MA and GVX values just stored on
                        // Common.target.
                        Func.SendMessage(this, MessageType.UserMessage_MultiCast, null, "OptionTrader_SetHelpStraregy");
                    }
                }
                else if (DataType == (int)TCQuoteWrapperAPILib.DataType.DATA_GREEKS)
                {
                    TCQuoteWrapperAPILib.OptionGreeks d = (TCQuoteWrapperAPILib.OptionGreeks)QuoteData;
                    // The return covers greeks types that begin with Common.TCoreGreeksType. A
                    // null GreeksType passes through and is processed.
                    if (d.GreeksType != null && d.GreeksType.StartsWith(Common.TCoreGreeksType))
                    {
                        //略過其他greeksType 不然歷史會被洗掉...
                        return;
                    }

                    string symbol = "";
                    // Chooses the symbol whose greeks drive the HV, VIX and default-HV values. For
                    // stock or TWF underlyings that is the underlying; for other "TC.F."
                    // underlyings it is the hot contract. For any other prefix the symbol stays ""
                    // and nothing matches.
                    if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                    {
                        symbol = Common.target_symbol_underlying;
                    }
                    else if (Common.target_symbol_underlying.StartsWith("TC.F."))
                    {
                        symbol = Common.target_symbol_hot;
                    }

                    // Implied vol is fixed-point with a scale of 1e10 and is also divided by
                    // Common.iv_multiple. It is rounded away from zero to frac_IV places. For
                    // example, 3125000000 with multiple 1 and frac_IV 2 gives 0.3125, shown as
                    // "0.31".
                    string ivValue = d.ImpVol == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV.ToString() + "}", Math.Round(decimal.Divide(d.ImpVol, 10000000000) / Common.iv_multiple, Common.frac_IV, MidpointRounding.AwayFromZero));
                    // Yesterday's IV uses the same scaling, division and rounding as today's, so
                    // the colour comparison below compares two values of the same precision.
                    string yIvValue = d.PreImpVol == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV.ToString() + "}", Math.Round(decimal.Divide(d.PreImpVol, 10000000000) / Common.iv_multiple, Common.frac_IV, MidpointRounding.AwayFromZero));
                    // BIV and SIV are formatted like the IV but are written only to the underlying
                    // row, never to the target row.
                    string ivBidValue = d.BIV == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV.ToString() + "}", Math.Round(decimal.Divide(d.BIV, 10000000000) / Common.iv_multiple, Common.frac_IV, MidpointRounding.AwayFromZero));
                    string ivSideValue = d.SIV == long.MinValue ? "-" : string.Format("{0:F" + Common.frac_IV.ToString() + "}", Math.Round(decimal.Divide(d.SIV, 10000000000) / Common.iv_multiple, Common.frac_IV, MidpointRounding.AwayFromZero));
                    // A missing HV_W4 gives "" here, not "-".
                    string hvValue = d.HV_W4 == long.MinValue ? "" : string.Format("{0:F" + Common.frac_HV.ToString() + "}", Math.Round(decimal.Divide(d.HV_W4, 10000000000), Common.frac_HV, MidpointRounding.AwayFromZero));

                    double iv, yIv;
                    // A "-" fails to parse and leaves 0. So if both today's and yesterday's IV are
                    // missing, the colour is 0 (unchanged).
                    double.TryParse(ivValue, out iv);
                    double.TryParse(yIvValue, out yIv);

                    if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                    {
                        // For these prefixes the target row takes its IV only from the future;
                        // greeks for the hot contract do not touch this field.
                        if (d.Symbol == Common.target_symbol_future)
                        {
                            Common.target.IV = ivValue;
                            // Colour code: 0 means equal, 1 means IV is above the previous close,
                            // 2 means below.
                            Common.target.ColorIV = iv == yIv ? 0 : (iv > yIv ? 1 : 2);
                        }
                    }
                    else
                    {
                        if (d.Symbol == Common.target_symbol_hot)
                        {
                            Common.target.IV = ivValue;
                            Common.target.ColorIV = iv == yIv ? 0 : (iv > yIv ? 1 : 2);
                        }
                    }
                    // This check is separate from the branch above, so a symbol that is both the
                    // target and the underlying fills both rows from one update.
                    if (d.Symbol == Common.target_symbol_underlying)
                    {
                        Common.target.IV_Underlying = ivValue;
                        Common.target.BIV_Underlying = ivBidValue;
                        Common.target.SIV_Underlying = ivSideValue;
                        Common.target.PIV_Underlying = yIvValue;
                        Common.target.ColorIV_Underlying = iv == yIv ? 0 : (iv > yIv ? 1 : 2);
                    }
                    if (d.Symbol == symbol)
                    {
                        if (Common.defalut_hv != d.HV_W4) //default HV
                        {
                            // Stores HV_W4 scaled down by 1e10, with a missing value mapped to 0.
                            // Listeners get the new value in the message.
                            Common.defalut_hv = (d.HV_W4 == long.MinValue ? 0 : d.HV_W4) / 1e10;
                            Func.SendMessage(this, MessageType.UserMessage_MultiCast, Common.defalut_hv, "OptionTrader_ChangeDefaultHV");
                        }
                        // Falls back from the 26-week HV to the 13-, 8- and 4-week values, taking
                        // the first one that is present. If all are missing, the result is 0.
                        long hv_w26 = d.HV_W26 == long.MinValue ? d.HV_W13 : d.HV_W26;
                        hv_w26 = hv_w26 == long.MinValue ? d.HV_W13 : hv_w26;
                        hv_w26 = hv_w26 == long.MinValue ? d.HV_W8 : hv_w26;
                        hv_w26 = hv_w26 == long.MinValue ? d.HV_W4 : hv_w26;
                        // The double division turns the raw long into a fraction. For example, a
                        // raw 2000000000 becomes 0.2.
                        PLCommon.hv_w26 = (hv_w26 == long.MinValue ? 0 : hv_w26) / 1e10;
                        PLCommon.hv_w52 = (d.HV_W52 == long.MinValue ? 0 : d.HV_W52) / 1e10;
                        // A missing or zero 52-week HV takes the 26-week value.
                        PLCommon.hv_w52 = PLCommon.hv_w52 == 0 ? PLCommon.hv_w26 : PLCommon.hv_w52;

                        // Takes the largest of the five HV windows. A missing window is
                        // long.MinValue and so never wins unless all five are missing, in which
                        // case hv_max is long.MinValue / 1e10.
                        long hv_max = d.HV_W4 > d.HV_W8 ? d.HV_W4 : d.HV_W8;
                        hv_max = hv_max > d.HV_W13 ? hv_max : d.HV_W13;
                        hv_max = hv_max > d.HV_W26 ? hv_max : d.HV_W26;
                        hv_max = hv_max > d.HV_W52 ? hv_max : d.HV_W52;
                        PLCommon.hv_max = hv_max / 1e10;

                        // With no HV at all, the 26-week slot takes the displayed IV. A "-" text
                        // parses to 0.
                        if (PLCommon.hv_w26 == 0)
                        {
                            double iv_tmp = 0;
                            double.TryParse(ivValue, out iv_tmp);
                            PLCommon.hv_w26 = iv_tmp;
                        }
                        // Sent on every greeks update for the chosen symbol, whether or not any HV
                        // value actually changed.
                        Func.SendMessage(this, MessageType.UserMessage_MultiCast, null, "OptionTrader_UpdateHV_W26");

                        // A VIX of 0 is ignored, so the last good value and m_sigma are kept.
                        if (Common.target_vix != d.VIX && d.VIX != 0)
                        {
                            Common.target_vix = d.VIX / 1e10;
                            PLCommon.m_sigma = Common.target_vix;
                            // Listeners receive the scaled VIX as the message data, so they do not
                            // have to read it back from Common.
                            Func.SendMessage(this, MessageType.UserMessage_MultiCast, Common.target_vix, "OptionTrader_ChangeTargetVIX");
                        }
                    }
                }
                else if (DataType == (int)TCQuoteWrapperAPILib.DataType.DATA_MARKET)
                {
                    // Only stock and future security types are handled. Market data of any other
                    // type falls through the switch and is ignored.
                    switch (SecurityType)
                    {
                        case (int)TCQuoteWrapperAPILib.SecurityType.SECTYPE_STOCK:
                            {
                                TCQuoteWrapperAPILib.QuoteDataStock d = (TCQuoteWrapperAPILib.QuoteDataStock)QuoteData;

                                // Stock quotes count only for the underlying. The return leaves
                                // OnQuoteData from inside the try, and nothing else runs for this
                                // update.
                                if (d.Symbol != Common.target_symbol_underlying)
                                    return;

                                // The bid/ask area of the underlying row becomes visible with the
                                // first stock quote for it and is not hidden again here.
                                Common.target.BidAskVisibility_Underlying = Visibility.Visible;
                                Common.target.SecurityName_Underlying = d.SecurityName;

                                //TradeDate
                                string tradedate = d.TradeDate.ToString();
                                string time = "";
                                try
                                {
                                    if (tradedate.Length >= 8)
                                    {
                                        tradedate = tradedate.Substring(0, 4) + "/" + tradedate.Substring(4, 2) + "/" + tradedate.Substring(6, 2);
                                    }
                                    // FilledTime is HHmmss. For example, 93015 becomes "09:30:15".
                                    // TradeDate yyyyMMdd becomes yyyy/MM/dd before parsing.
                                    time = string.Format("{0:00}:{1:00}:{2:00}", ((int)d.FilledTime / 10000) % 100, ((int)d.FilledTime / 100) % 100, (int)d.FilledTime % 100);

                                    //強制使用UTC時間, 避免遠端主機在不同時區,造成畫面時間混亂 
                                    DateTime dt = DateTime.SpecifyKind(DateTime.Parse(tradedate + " " + time), DateTimeKind.Utc);
                                    // The feed time is treated as UTC and shown in local time. The
                                    // date may roll over as a result.
                                    DateTime cdt = dt.ToLocalTime();
                                    tradedate = cdt.ToString("yyyy/MM/dd");
                                    time = cdt.ToString("HH:mm:ss");
                                }
                                catch (Exception)
                                {
                                    // A date or time that does not parse leaves the time cell
                                    // empty instead of aborting the update.
                                    time = "";
                                }
                                Common.target.Time_Underlying = time;

                                // A missing bid or ask shows "-", while a missing trading price
                                // shows an empty string, so the two kinds of cells look different
                                // when there is no data.
                                Common.target.BestBuyPrice_Underlying = (d.Bid == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.Bid);
                                Common.target.BestSellPrice_Underlying = (d.Ask == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.Ask);
                                Common.target.BuyVolume_Underlying = d.BidVolume;
                                Common.target.SellVolume_Underlying = d.AskVolume;
                                // Fetched once and reused further down for the tick size and the
                                // point value, so those lookups in this branch refer to the quoted
                                // symbol.
                                TCoreAPI.Util.InstrumentInfo insInfo = Util.GetInstrumentInfo(d.Symbol);
                                // Throughout this handler, trading prices go through
                                // ConvertToDisplay2 and every other price goes through
                                // ConvertToDisplay.
                                Common.target.TradingPrice_Underlying = (d.TradingPrice == long.MinValue) ? "" : Util.ConvertToDisplay2(d.Symbol, d.TradingPrice);
                                if (Common.target.TradingPrice_Underlying != "")
                                {
                                    // target_price_underlying feeds PainInfo, the limit defaults
                                    // and the Greek refresh below. A failed parse leaves 0.
                                    decimal.TryParse(Common.target.TradingPrice_Underlying, out Common.target_price_underlying);
                                }
                                else
                                {
                                    Common.target_price_underlying = 0;
                                }

                                //更新orderdata的Greek的計算
                                if (d.Symbol == Common.UnderlyingG)
                                {
                                    // Notifies order rows only when the Greek base price actually
                                    // changes, so repeated ticks at the same price cost nothing.
                                    if (Common.target_price_underlyingG != Common.target_price_underlying)
                                    {
                                        // A base of zero means this is the first price seen for
                                        // the Greek base symbol. Only that first transition is
                                        // logged, at debug level.
                                        if (Common.target_price_underlyingG == 0)
                                        {
                                            Logger.Debug(this, "(1) UnderlyingG=" + Common.UnderlyingG + " target_price_underlyingG=" + Common.target_price_underlying.ToString());
                                        }
                                        Common.target_price_underlyingG = Common.target_price_underlying;

                                        // Iterates over a snapshot so that changes to orderDatas
                                        // during the notifications do not break the loop.
                                        foreach (OrderData order in Common.orderDatas.ToList())
                                        {
                                            // Raising these four property names refreshes any
                                            // bindings on the order rows, so their delta and gamma
                                            // texts are read again after the base price changes.
                                            order.Notify("DDelta");
                                            order.Notify("PctDGamma");
                                            order.Notify("DDeltaString");
                                            order.Notify("PctDGammaString");
                                        }
                                        if (StrategyOrder.self != null)
                                        {
                                            // The strategy total is recomputed once, after all
                                            // rows have been notified.
                                            StrategyOrder.self.UpdateGreeksTotal();
                                        }
                                    }
                                }


                                // Rebuilds the same text as TradingPrice_Underlying above, for use
                                // in the tail comparison that follows.
                                string tradingPriceText = (d.TradingPrice == long.MinValue) ? "" : Util.ConvertToDisplay2(d.Symbol, d.TradingPrice);
                                string tradingPriceChangeText = "";
                                long prevTradingPrice = 0;
                                long currTradingPrice = d.TradingPrice;
                                int tradingPrice2Color = -1;
                                // Builds the changed tail of the price text and the up/down colour
                                // against the last positive price seen for this symbol. For
                                // example, a previous "105.20" and a current "105.35" differ first
                                // at index 4, so the tail is "35" and the colour is red. If the
                                // lengths differ, the whole text counts as changed. Prices that
                                // are zero, negative or missing neither compare nor update the
                                // stored value.
                                if (currTradingPrice > 0)
                                {
                                    // The first positive price for a symbol only seeds the
                                    // dictionary. With no previous value there is no tail and no
                                    // up/down colour on that tick.
                                    if (Common.dict_symbol_tradingPrice.TryGetValue(d.Symbol, out prevTradingPrice))
                                    {
                                        // The comparison uses raw fixed-point values, so any move
                                        // of at least one raw unit counts as a change, even if the
                                        // display text looks the same.
                                        long diff = currTradingPrice - prevTradingPrice;
                                        if (diff > 0)
                                        {
                                            tradingPrice2Color = (int)ColorType.ColorRed;
                                        }
                                        else if (diff < 0)
                                        {
                                            tradingPrice2Color = (int)ColorType.ColorGreen;
                                        }

                                        if (diff != 0)
                                        {
                                            string prevTradingPriceText = (prevTradingPrice == long.MinValue) ? "" : Util.ConvertToDisplay2(d.Symbol, prevTradingPrice);
                                            int l1 = tradingPriceText.Length;
                                            int l2 = prevTradingPriceText.Length;

                                            int different = -1;
                                            // Texts of equal length are scanned for the first
                                            // differing character. If the lengths differ, the
                                            // whole current text becomes the tail; for example,
                                            // "99.95" to "100.05" gives "100.05".
                                            if (l1 == l2)
                                            {
                                                char[] a1 = tradingPriceText.ToArray();
                                                char[] a2 = prevTradingPriceText.ToArray();
                                                for (int i = 0; i < l1; i++)
                                                {
                                                    if (a1[i] != a2[i])
                                                    {
                                                        different = i;
                                                        break;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                different = 0;
                                            }

                                            // different stays at -1 only when the two texts are
                                            // equal despite a raw difference, such as two prices
                                            // that display the same. In that case no tail is
                                            // produced.
                                            if (different >= 0)
                                            {
                                                tradingPriceChangeText = tradingPriceText.Substring(different);
                                            }
                                        }
                                    }
                                    // Stored after the comparison, so the next tick for this
                                    // symbol compares against this price.
                                    Common.dict_symbol_tradingPrice[d.Symbol] = currTradingPrice;
                                }


                                // Keeps the tail only when it really ends the current text.
                                // Otherwise the cell would show digits that do not match the
                                // price.
                                if (tradingPriceChangeText != "" && !tradingPriceText.EndsWith(tradingPriceChangeText))
                                {
                                    tradingPriceChangeText = "";
                                }

                                if (tradingPriceChangeText != "")
                                {
                                    // An empty tail leaves the previous tail on screen instead of
                                    // clearing it.
                                    Common.target.TradingPriceChange_Underlying = tradingPriceChangeText;
                                }

                                // Before the first trade the reference price stands in for the
                                // last price.
                                if (Common.target_price_underlying <= 0)
                                {
                                    // A missing reference converts to "", which fails to parse,
                                    // and decimal.TryParse then stores 0. The underlying price
                                    // therefore stays 0 until a trade or a reference price
                                    // arrives.
                                    decimal.TryParse((d.ReferencePrice == long.MinValue) ? "" : Util.ConvertToDisplay(d.Symbol, d.ReferencePrice), out Common.target_price_underlying);
                                }

                                // PainInfo receives the underlying price on every tick, including
                                // the fallback to the reference price just above.
                                PainInfo.infoData.TargetPrice = Common.target_price_underlying;

                                // The stock branch shows "" for a missing previous close, while
                                // the future branch shows "-" for the same case.
                                string ydate = (d.YClosedPrice == long.MinValue) ? "" : Util.ConvertToDisplay(d.Symbol, d.YClosedPrice);
                                Common.target.YClosedPrice_Underlying = ydate;
                                decimal yprice = 0;
                                decimal.TryParse(ydate, out yprice);
                                PainInfo.infoData.TargetYClosedPrice = yprice;
                                Common.target.ReferencePrice_Underlying = (d.ReferencePrice == long.MinValue) ? "" : Util.ConvertToDisplay(d.Symbol, d.ReferencePrice);
                                // These defaults stay when change_price cannot be computed: the
                                // change shows "-" and the percent shows "0.00%".
                                string changeText = "-";
                                string percent_text = "0.00%";
                                //-----漲跌計算
                                string hqChangeType = Common.GetQuotePreferenceSetting(d.Symbol, "CHANGE");
                                //"0": 昨收
                                //"1": 開高低收
                                //"2": 開盤
                                if (hqChangeType != "0" && hqChangeType != "1" && hqChangeType != "2")
                                {
                                    // An unknown or empty preference falls back to "1", which
                                    // takes the feed's own Change value.
                                    hqChangeType = "1";
                                }

                                // long.MinValue marks a change that could not be computed because
                                // one of its input prices is missing.
                                long change_price = long.MinValue;
                                if (hqChangeType == "0")
                                {
                                    if (d.TradingPrice != long.MinValue && d.YClosedPrice != long.MinValue)
                                    {
                                        // Example with preference "0": a trading price of 10150
                                        // and a previous close of 10000 give a raw change of 150.
                                        change_price = d.TradingPrice - d.YClosedPrice;
                                    }
                                }
                                else if (hqChangeType == "1")
                                {
                                    change_price = d.Change;
                                }
                                else if (hqChangeType == "2")
                                {
                                    if (d.TradingPrice != long.MinValue && d.OpeningPrice != long.MinValue)
                                    {
                                        change_price = d.TradingPrice - d.OpeningPrice;
                                    }
                                }

                                // A change of zero shows an empty text, not "0". The percent stays
                                // "0.00%" unless a base is present.
                                if (change_price != long.MinValue)
                                {
                                    // Negative changes show ▼ with the absolute value, and
                                    // positive ones show ▲. For example, a raw -150 shows ▼
                                    // followed by the converted 150, and a change of 0 shows an
                                    // empty text.
                                    changeText = change_price < 0 ? string.Format("▼{0}", Util.ConvertToDisplay(d.Symbol, Math.Abs(change_price))) : (change_price > 0 ? string.Format("▲{0}", Util.ConvertToDisplay(d.Symbol, change_price)) : "");
                                    if (hqChangeType == "0")
                                    {
                                        if (d.YClosedPrice != long.MinValue)
                                        {
                                            // Uses the raw fixed-point values, so the scale
                                            // cancels. For example, change 150 over a base of
                                            // 10000 gives "1.50%". A base of 0 gives an infinity
                                            // or NaN text.
                                            percent_text = string.Format("{0:0.00}%", ((double)change_price / d.YClosedPrice * 100));
                                        }
                                    }
                                    else if (hqChangeType == "1")
                                    {
                                        if (d.ReferencePrice != long.MinValue)
                                        {
                                            // With preference "1", the base is the reference
                                            // price. For example, a change of 150 against a
                                            // reference of 10000 gives "1.50%".
                                            percent_text = string.Format("{0:0.00}%", ((double)change_price / d.ReferencePrice * 100));
                                        }
                                    }
                                    else if (hqChangeType == "2")
                                    {
                                        if (d.OpeningPrice != long.MinValue)
                                        {
                                            percent_text = string.Format("{0:0.00}%", ((double)change_price / d.OpeningPrice * 100));
                                        }
                                    }
                                    //當非開高低創值時，漲跌都會顯示為0，不再漲跌百分比顯示為-
                                    if (d.ReferencePrice == 0L && d.YClosedPrice == 0L)
                                    {
                                        // When both the reference and the previous close are
                                        // exactly zero, the percent becomes "-", even if a percent
                                        // was computed from the opening price.
                                        percent_text = "-";
                                    }
                                }
                                Common.target.Change_Underlying = changeText;
                                Common.target.ChangePercent_Underlying = percent_text;
                                Common.target.TradingVolume_Underlying = d.TradeVolume;
                                Common.target.HighPrice_Underlying = (d.HighPrice == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.HighPrice);
                                Common.target.LowPrice_Underlying = (d.LowPrice == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.LowPrice);
                                // While Common.list_price has entries, TQuote is told about a new
                                // high/low only when it changes. With no entries, the values are
                                // just kept.
                                if (Common.list_price.Count > 0)
                                {
                                    decimal tmp_m_high;
                                    tmp_m_high = 0;
                                    // A "-" high or low fails to parse and gives 0, so a missing
                                    // high compares as 0 against the stored m_high.
                                    decimal.TryParse(Common.target.HighPrice_Underlying, out tmp_m_high);
                                    decimal tmp_m_low;
                                    tmp_m_low = 0;
                                    decimal.TryParse(Common.target.LowPrice_Underlying, out tmp_m_low);
                                    if (m_high != tmp_m_high || m_low != tmp_m_low)
                                    {
                                        m_high = tmp_m_high;
                                        m_low = tmp_m_low;
                                        if (TQuote.self != null)
                                            TQuote.self.SetHighLowPrice(m_high, m_low);
                                    }
                                }
                                else
                                {
                                    decimal tmp_m_high;
                                    tmp_m_high = 0;
                                    decimal.TryParse(Common.target.HighPrice_Underlying, out tmp_m_high);
                                    decimal tmp_m_low;
                                    tmp_m_low = 0;
                                    decimal.TryParse(Common.target.LowPrice_Underlying, out tmp_m_low);
                                    // Keeping m_high and m_low up to date here means that, once
                                    // list_price has entries, TQuote is notified only when a value
                                    // moves away from what is stored.
                                    m_high = tmp_m_high;
                                    m_low = tmp_m_low;
                                }

                                // A missing reference parses "-" and stores 0 in
                                // target_reference_underlying.
                                decimal.TryParse(d.ReferencePrice == long.MinValue ? "-" : Util.ConvertToDisplay(d.Symbol, d.ReferencePrice), out Common.target_reference_underlying);

                                // If the instrument reports no tick size, it is taken from the hot
                                // contract for non-TWF futures, and from the future otherwise.
                                decimal.TryParse(insInfo.TickSize, out Common.target_tick_underlying);
                                // A tick size that is zero, negative or unparsable triggers the
                                // fallback. The fallback result is not checked again.
                                if (Common.target_tick_underlying <= 0)
                                {
                                    if (Common.Underlying.StartsWith("TC.F.") && !Common.Underlying.StartsWith("TC.F.TWF."))
                                    {
                                        insInfo = Util.GetInstrumentInfo(Common.target_symbol_hot);
                                        decimal.TryParse(insInfo.TickSize, out Common.target_tick_underlying);
                                    }
                                    else
                                    {
                                        insInfo = Util.GetInstrumentInfo(Common.target_symbol_future);
                                        decimal.TryParse(insInfo.TickSize, out Common.target_tick_underlying);
                                    }
                                }

                                // Counts the decimals of the tick size from its text form. For
                                // "0.05" that is 4 - 1 - 1 = 2. The result is floored at 0 and is
                                // kept in Common.tick_size_len_underlying.
                                Common.tick_size_len_underlying = Common.target_tick_underlying.ToString().Length - Common.target_tick_underlying.ToString().IndexOf('.') - 1;
                                if (Common.tick_size_len_underlying < 0)
                                {
                                    Common.tick_size_len_underlying = 0;
                                }

                                // Limits are parsed from the display text. A "-" fails to parse
                                // and becomes 0, and the next step treats 0 as missing.
                                string upperlimit = (d.UpperLimitPrice == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.UpperLimitPrice);
                                string lowerlimit = (d.LowerLimitPrice == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.LowerLimitPrice);
                                decimal.TryParse(upperlimit, out Common.target_upperlimit_underlying);
                                decimal.TryParse(lowerlimit, out Common.target_lowerlimit_underlying);
                                // Missing or zero limits default to ±10% of the last price. For
                                // example, a price of 100 gives 110 and 90. A price of 0 gives
                                // limits of 0.
                                if (Common.target_upperlimit_underlying == 0)
                                {
                                    Common.target_upperlimit_underlying = Common.target_price_underlying * 1.1M;
                                }
                                if (Common.target_lowerlimit_underlying == 0)
                                {
                                    Common.target_lowerlimit_underlying = Common.target_price_underlying * 0.9M;
                                }

                                // The reference price for colouring falls back to the previous
                                // close.
                                long reference = d.ReferencePrice == long.MinValue ? d.YClosedPrice : d.ReferencePrice;
                                // Colours for bid, ask, last, high and low are computed once and
                                // written to the underlying row. The target row reuses the same
                                // values below when the future matches.
                                int ColorBidInt = Common.getColorType((int)ColumnType.Id_Bid, d.Bid, reference, d.UpperLimitPrice, d.LowerLimitPrice);
                                int ColorAskInt = Common.getColorType((int)ColumnType.Id_Bid, d.Ask, reference, d.UpperLimitPrice, d.LowerLimitPrice);
                                int ColorTradingPriceInt = Common.getColorType((int)ColumnType.Id_Bid, d.TradingPrice, reference, d.UpperLimitPrice, d.LowerLimitPrice);
                                int ColorHighInt = Common.getColorType((int)ColumnType.Id_Bid, d.HighPrice, reference, d.UpperLimitPrice, d.LowerLimitPrice);
                                int ColorLowInt = Common.getColorType((int)ColumnType.Id_Bid, d.LowPrice, reference, d.UpperLimitPrice, d.LowerLimitPrice);
                                Common.target.ColorAsk_Underlying = ColorAskInt;
                                Common.target.ColorBid_Underlying = ColorBidInt;
                                Common.target.ColorTradingPrice_Underlying = ColorTradingPriceInt;
                                // The second trading-price colour changes only when the price
                                // moved. At -1 the previous up/down colour stays on screen.
                                if (tradingPrice2Color >= 0)
                                {
                                    Common.target.ColorTradingPrice2_Underlying = tradingPrice2Color;
                                }
                                Common.target.ColorHigh_Underlying = ColorHighInt;
                                Common.target.ColorLow_Underlying = ColorLowInt;

                                // For stock or TWF underlyings, the target row follows the future.
                                // This only applies when a stock-type quote carries the future's
                                // symbol, which the guard at the top allows only if it is also the
                                // underlying.
                                if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                                {
                                    if (Common.target_symbol_future == d.Symbol)
                                    {
                                        // The target row takes its texts from this stock quote,
                                        // but only in the branch where the future and the
                                        // underlying share one symbol.
                                        Common.target.TradingPrice = (d.TradingPrice == long.MinValue) ? "" : Util.ConvertToDisplay2(d.Symbol, d.TradingPrice);
                                        if (Common.target.TradingPrice != "")
                                        {
                                            decimal.TryParse(Common.target.TradingPrice, out Common.target_price);
                                        }
                                        else
                                        {
                                            Common.target_price = 0;
                                        }
                                        Common.target.BestBuyPrice = (d.Bid == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.Bid);
                                        Common.target.BestSellPrice = (d.Ask == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.Ask);
                                        Common.target.BuyVolume = d.BidVolume;
                                        Common.target.SellVolume = d.AskVolume;
                                        Common.target.Change = changeText;
                                        Common.target.ChangePercent = percent_text;
                                        Common.target.TradingVolume = d.TradeVolume;
                                        Common.target.HighPrice = (d.HighPrice == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.HighPrice);
                                        Common.target.LowPrice = (d.LowPrice == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.LowPrice);
                                        Common.target.Time = time;
                                        Common.target.ColorAsk = ColorAskInt;
                                        Common.target.ColorBid = ColorBidInt;
                                        Common.target.ColorTradingPrice = ColorTradingPriceInt;
                                        Common.target.ColorHigh = ColorHighInt;
                                        Common.target.ColorLow = ColorLowInt;
                                    }
                                }

                                // target_point_value is read once and kept until something resets
                                // it to 0. An empty PointValue counts as 1.
                                if (d.Symbol == Common.target_symbol_future)
                                {
                                    if (Common.target_point_value == 0)
                                    {
                                        string pv_str = insInfo.PointValue;
                                        if (pv_str == "")
                                            pv_str = "1";
                                        // An empty PointValue counts as "1". Any other text that
                                        // fails to parse leaves the point value at 0, so it is
                                        // read again on the next tick.
                                        decimal.TryParse(pv_str, out Common.target_point_value);
                                    }

                                    // The future fields copy the underlying texts just computed,
                                    // because in this branch the symbol is both the underlying and
                                    // the future.
                                    Common.target.TradingPrice_Future = Common.target.TradingPrice_Underlying;
                                    Common.target.ReferencePrice_Future = Common.target.ReferencePrice_Underlying;

                                    Common.target.BestBuyPrice_Future = Common.target.BestBuyPrice_Underlying;
                                    Common.target.BestSellPrice_Future = Common.target.BestSellPrice_Underlying;
                                }

                                // Queues SetATM to run on the control's dispatcher thread, after
                                // this quote callback returns. Errors inside it are logged there,
                                // not in this handler.
                                this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new ThreadStart(() =>
                                {
                                    try
                                    {
                                        TQuote.self.SetATM();
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }
                                ));
                                // Same clearing rule as SetOptionData: the flag drops only once
                                // OptionSelector.self exists.
                                if (needSetTQuoteData)
                                {
                                    if (OptionSelector.self != null)
                                    {
                                        needSetTQuoteData = false;
                                    }
                                }
                            }
                            break;
                        case (int)TCQuoteWrapperAPILib.SecurityType.SECTYPE_FUTURE:
                            {
                                // One future quote may fill up to three sections, because one
                                // symbol can be the hot contract, the underlying and the future at
                                // once. Each section below has its own symbol check.
                                TCQuoteWrapperAPILib.QuoteDataFuture d = (TCQuoteWrapperAPILib.QuoteDataFuture)QuoteData;

                                // Only the three tracked symbols are processed; all other futures
                                // are dropped.
                                if (d.Symbol != Common.target_symbol_hot && d.Symbol != Common.target_symbol_underlying && d.Symbol != Common.target_symbol_future)
                                    return;

                                //TradeDate
                                string tradedate = d.TradeDate.ToString();
                                string time = "";
                                try
                                {
                                    if (tradedate.Length >= 8)
                                    {
                                        tradedate = tradedate.Substring(0, 4) + "/" + tradedate.Substring(4, 2) + "/" + tradedate.Substring(6, 2);
                                    }
                                    // Same HHmmss split as in the stock branch. For example,
                                    // 134501 gives "13:45:01".
                                    time = string.Format("{0:00}:{1:00}:{2:00}", ((int)d.FilledTime / 10000) % 100, ((int)d.FilledTime / 100) % 100, (int)d.FilledTime % 100);

                                    //強制使用UTC時間, 避免遠端主機在不同時區,造成畫面時間混亂 
                                    DateTime dt = DateTime.SpecifyKind(DateTime.Parse(tradedate + " " + time), DateTimeKind.Utc);
                                    DateTime cdt = dt.ToLocalTime();
                                    tradedate = cdt.ToString("yyyy/MM/dd");
                                    time = cdt.ToString("HH:mm:ss");
                                }
                                catch (Exception)
                                {
                                    time = "";
                                }

                                string changeText = "-";
                                string percent_text = "0.00%";

                                //-----漲跌計算
                                string hqChangeType = Common.GetQuotePreferenceSetting(d.Symbol, "CHANGE");
                                //"0": 昨收
                                //"1": 開高低收
                                //"2": 開盤
                                if (hqChangeType != "0" && hqChangeType != "1" && hqChangeType != "2")
                                {
                                    hqChangeType = "1";
                                }

                                long change_price = long.MinValue;
                                // Only symbols for which GetUnderlyingO returns a value follow the
                                // CHANGE preference. Others always use the feed's Change. The
                                // percent base still follows hqChangeType.
                                if (!string.IsNullOrEmpty(Common.GetUnderlyingO(d.Symbol)))
                                {
                                    if (hqChangeType == "0")
                                    {
                                        if (d.TradingPrice != long.MinValue && d.YClosedPrice != long.MinValue)
                                        {
                                            change_price = d.TradingPrice - d.YClosedPrice;
                                        }
                                    }
                                    else if (hqChangeType == "1")
                                    {
                                        change_price = d.Change;
                                    }
                                    else if (hqChangeType == "2")
                                    {
                                        if (d.TradingPrice != long.MinValue && d.OpeningPrice != long.MinValue)
                                        {
                                            change_price = d.TradingPrice - d.OpeningPrice;
                                        }
                                    }
                                }
                                else
                                {
                                    change_price = d.Change;
                                }

                                if (change_price != long.MinValue)
                                {
                                    // Same arrow formatting as the stock branch. A raw change of 0
                                    // shows an empty text, not "0".
                                    changeText = change_price < 0 ? string.Format("▼{0}", Util.ConvertToDisplay(d.Symbol, Math.Abs(change_price))) : (change_price > 0 ? string.Format("▲{0}", Util.ConvertToDisplay(d.Symbol, change_price)) : "");
                                    if (hqChangeType == "0")
                                    {
                                        if (d.YClosedPrice != long.MinValue)
                                        {
                                            // With preference "0", the percent uses the raw
                                            // previous close as the base, so the 1e10-style
                                            // scaling cancels out.
                                            percent_text = string.Format("{0:0.00}%", ((double)change_price / d.YClosedPrice * 100));
                                        }
                                    }
                                    else if (hqChangeType == "1")
                                    {
                                        if (d.ReferencePrice != long.MinValue)
                                        {
                                            percent_text = string.Format("{0:0.00}%", ((double)change_price / d.ReferencePrice * 100));
                                        }
                                    }
                                    else if (hqChangeType == "2")
                                    {
                                        if (d.OpeningPrice != long.MinValue)
                                        {
                                            percent_text = string.Format("{0:0.00}%", ((double)change_price / d.OpeningPrice * 100));
                                        }
                                    }
                                    //當非開高低創值時，漲跌都會顯示為0，不再漲跌百分比顯示為-
                                    if (d.ReferencePrice == 0 && d.YClosedPrice == 0)
                                    {
                                        percent_text = "-";
                                    }
                                }

                                //-----買賣五檔顏色設定
                                long reference = d.ReferencePrice == long.MinValue ? d.YClosedPrice : d.ReferencePrice;
                                // Besides the colours used in the stock branch, the future branch
                                // also colours the best bid and best ask (BestBid, BestAsk).
                                int ColorBidInt = Common.getColorType((int)ColumnType.Id_Bid, d.Bid, reference, d.UpperLimitPrice, d.LowerLimitPrice);
                                int ColorAskInt = Common.getColorType((int)ColumnType.Id_Bid, d.Ask, reference, d.UpperLimitPrice, d.LowerLimitPrice);
                                int ColorTradingPriceInt = Common.getColorType((int)ColumnType.Id_Bid, d.TradingPrice, reference, d.UpperLimitPrice, d.LowerLimitPrice);
                                int ColorBestBuyInt = Common.getColorType((int)ColumnType.Id_Bid, d.BestBid, reference, d.UpperLimitPrice, d.LowerLimitPrice);
                                int ColorBestSellInt = Common.getColorType((int)ColumnType.Id_Bid, d.BestAsk, reference, d.UpperLimitPrice, d.LowerLimitPrice);
                                int ColorHighInt = Common.getColorType((int)ColumnType.Id_Bid, d.HighPrice, reference, d.UpperLimitPrice, d.LowerLimitPrice);
                                int ColorLowInt = Common.getColorType((int)ColumnType.Id_Bid, d.LowPrice, reference, d.UpperLimitPrice, d.LowerLimitPrice);

                                //---走勢---
                                bool isSSEFuture = d.Symbol == Common.Future && Common.IsSSE;
                                // The target row takes this quote when it is the hot contract of a
                                // "TC.F." underlying, or when it is Common.Future on SSE whatever
                                // the prefix. A "TC.F.TWF." underlying also starts with "TC.F.",
                                // so its hot contract can fill the row here and the future can
                                // fill it again further down.
                                if ((d.Symbol == Common.target_symbol_hot || isSSEFuture) && (Common.target_symbol_underlying.StartsWith("TC.F.") || isSSEFuture))
                                {
                                    Common.target.Time = time;
                                    Common.target.BestBuyPrice = (d.Bid == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.Bid);
                                    Common.target.BestSellPrice = (d.Ask == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.Ask);
                                    Common.target.BuyVolume = d.BidVolume;
                                    Common.target.SellVolume = d.AskVolume;

                                    if (d.TradingPrice == long.MinValue)
                                    {
                                        Common.target.TradingPrice = "";
                                    }
                                    else
                                    {
                                        Common.target.TradingPrice = Util.ConvertToDisplay2(d.Symbol, d.TradingPrice);
                                    }

                                    string tradingPriceText = (d.TradingPrice == long.MinValue) ? "" : Util.ConvertToDisplay2(d.Symbol, d.TradingPrice);
                                    string tradingPriceChangeText = "";
                                    long prevTradingPrice = 0;
                                    long currTradingPrice = d.TradingPrice;
                                    int tradingPrice2Color = -1;
                                    // Does the same tail and colour comparison as in the stock
                                    // branch. The shared dictionary is keyed by symbol, so the
                                    // hot, underlying and future blocks each keep their own last
                                    // price.
                                    if (currTradingPrice > 0)
                                    {
                                        if (Common.dict_symbol_tradingPrice.TryGetValue(d.Symbol, out prevTradingPrice))
                                        {
                                            long diff = currTradingPrice - prevTradingPrice;
                                            if (diff > 0)
                                            {
                                                tradingPrice2Color = (int)ColorType.ColorRed;
                                            }
                                            else if (diff < 0)
                                            {
                                                tradingPrice2Color = (int)ColorType.ColorGreen;
                                            }

                                            if (diff != 0)
                                            {
                                                string prevTradingPriceText = (prevTradingPrice == long.MinValue) ? "" : Util.ConvertToDisplay2(d.Symbol, prevTradingPrice);
                                                int l1 = tradingPriceText.Length;
                                                int l2 = prevTradingPriceText.Length;

                                                int different = -1;
                                                if (l1 == l2)
                                                {
                                                    char[] a1 = tradingPriceText.ToArray();
                                                    char[] a2 = prevTradingPriceText.ToArray();
                                                    for (int i = 0; i < l1; i++)
                                                    {
                                                        if (a1[i] != a2[i])
                                                        {
                                                            different = i;
                                                            break;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    different = 0;
                                                }

                                                if (different >= 0)
                                                {
                                                    tradingPriceChangeText = tradingPriceText.Substring(different);
                                                }
                                            }
                                        }
                                        Common.dict_symbol_tradingPrice[d.Symbol] = currTradingPrice;
                                    }


                                    if (tradingPriceChangeText != "" && !tradingPriceText.EndsWith(tradingPriceChangeText))
                                    {
                                        tradingPriceChangeText = "";
                                    }

                                    if (tradingPriceChangeText != "")
                                    {
                                        Common.target.TradingPriceChange = tradingPriceChangeText;
                                    }


                                    // OptionTrader_ChangeTargetPrice is sent only on the first
                                    // price after target_price was 0. It is not sent on every
                                    // tick.
                                    bool sendOptionTrader_ChangeTargetPrice = false;
                                    if (Common.target_price == 0)
                                    {
                                        sendOptionTrader_ChangeTargetPrice = true;
                                    }
                                    if (Common.target.TradingPrice != "")
                                    {
                                        // A failed parse stores 0, which makes the next tick send
                                        // OptionTrader_ChangeTargetPrice again.
                                        decimal.TryParse(Common.target.TradingPrice, out Common.target_price);
                                    }
                                    else
                                    {
                                        Common.target_price = 0;
                                    }

                                    if (sendOptionTrader_ChangeTargetPrice)
                                    {
                                        // The message data is an empty string. The new price
                                        // exists only in Common.target_price.
                                        Func.SendMessage(this, MessageType.UserMessage_MultiCast, "", "OptionTrader_ChangeTargetPrice");
                                    }
                                    Common.target.Change = changeText;
                                    Common.target.ChangePercent = percent_text;
                                    Common.target.TradingVolume = d.TradeVolume;
                                    Common.target.HighPrice = (d.HighPrice == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.HighPrice);
                                    Common.target.LowPrice = (d.LowPrice == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.LowPrice);
                                    // Previous close and opening price are shown on the target row
                                    // only from this branch and from the future section below.
                                    Common.target.YClosedPrice = (d.YClosedPrice == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.YClosedPrice);
                                    Common.target.OpeningPrice = (d.OpeningPrice == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.OpeningPrice);
                                    if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                                    {
                                        // For these prefixes, the hot quote also overwrites the
                                        // underlying's limits. A missing limit becomes 0, and the
                                        // future branch applies no ±10% fallback.
                                        string upperlimit = (d.UpperLimitPrice == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.UpperLimitPrice);
                                        string lowerlimit = (d.LowerLimitPrice == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.LowerLimitPrice);
                                        decimal.TryParse(upperlimit, out Common.target_upperlimit_underlying);
                                        decimal.TryParse(lowerlimit, out Common.target_lowerlimit_underlying);
                                    }
                                    Common.target.ColorAsk = ColorAskInt;
                                    Common.target.ColorBid = ColorBidInt;
                                    Common.target.ColorTradingPrice = ColorTradingPriceInt;
                                    if (tradingPrice2Color >= 0)
                                    {
                                        Common.target.ColorTradingPrice2 = tradingPrice2Color;
                                    }
                                    Common.target.ColorBestBuy = ColorBestBuyInt;
                                    Common.target.ColorBestSell = ColorBestSellInt;
                                    Common.target.ColorHigh = ColorHighInt;
                                    Common.target.ColorLow = ColorLowInt;

                                    // Asks listeners for a default HV while none has been set from
                                    // the greeks feed.
                                    if (Common.defalut_hv == 0)
                                    {
                                        // The message carries null data. It is sent on every hot
                                        // tick for as long as defalut_hv stays 0.
                                        Func.SendMessage(this, MessageType.UserMessage_MultiCast, null, "OptionTrader_ChangeDefaultHV");
                                    }
                                }

                                //---真下/假上---
                                if (d.Symbol == Common.target_symbol_underlying)
                                {
                                    // Underlying section for a future underlying. Unlike the stock
                                    // branch, it does not set SecurityName_Underlying.
                                    Common.target.BidAskVisibility_Underlying = Visibility.Visible;
                                    Common.target.Time_Underlying = time;
                                    Common.target.TradingPrice_Underlying = (d.TradingPrice == long.MinValue) ? "" : Util.ConvertToDisplay2(d.Symbol, d.TradingPrice);
                                    if (Common.target.TradingPrice_Underlying != "")
                                    {
                                        decimal.TryParse(Common.target.TradingPrice_Underlying, out Common.target_price_underlying);
                                    }
                                    else
                                    {
                                        Common.target_price_underlying = 0;
                                    }
                                    // Same Greek-base refresh as in the stock branch, using the
                                    // underlying price that was just parsed.
                                    if (d.Symbol == Common.UnderlyingG)
                                    {
                                        if (Common.target_price_underlyingG != Common.target_price_underlying)
                                        {
                                            if (Common.target_price_underlyingG == 0)
                                            {
                                                Logger.Debug(this, "(2) UnderlyingG=" + Common.UnderlyingG + " target_price_underlyingG=" + Common.target_price_underlying.ToString());
                                            }
                                            Common.target_price_underlyingG = Common.target_price_underlying;

                                            foreach (OrderData order in Common.orderDatas.ToList())
                                            {
                                                order.Notify("DDelta");
                                                order.Notify("PctDGamma");
                                                order.Notify("DDeltaString");
                                                order.Notify("PctDGammaString");
                                            }
                                            if (StrategyOrder.self != null)
                                            {
                                                StrategyOrder.self.UpdateGreeksTotal();
                                            }
                                        }
                                    }

                                    string tradingPriceText = (d.TradingPrice == long.MinValue) ? "" : Util.ConvertToDisplay2(d.Symbol, d.TradingPrice);
                                    string tradingPriceChangeText = "";
                                    long prevTradingPrice = 0;
                                    long currTradingPrice = d.TradingPrice;
                                    int tradingPrice2Color = -1;
                                    // Runs the tail comparison for the underlying's own symbol.
                                    // When the underlying is also the hot symbol, the earlier
                                    // block has already stored this price, so diff is 0 here and
                                    // no tail or colour is produced.
                                    if (currTradingPrice > 0)
                                    {
                                        if (Common.dict_symbol_tradingPrice.TryGetValue(d.Symbol, out prevTradingPrice))
                                        {
                                            long diff = currTradingPrice - prevTradingPrice;
                                            if (diff > 0)
                                            {
                                                tradingPrice2Color = (int)ColorType.ColorRed;
                                            }
                                            else if (diff < 0)
                                            {
                                                tradingPrice2Color = (int)ColorType.ColorGreen;
                                            }

                                            if (diff != 0)
                                            {
                                                string prevTradingPriceText = (prevTradingPrice == long.MinValue) ? "" : Util.ConvertToDisplay2(d.Symbol, prevTradingPrice);
                                                int l1 = tradingPriceText.Length;
                                                int l2 = prevTradingPriceText.Length;

                                                int different = -1;
                                                if (l1 == l2)
                                                {
                                                    char[] a1 = tradingPriceText.ToArray();
                                                    char[] a2 = prevTradingPriceText.ToArray();
                                                    for (int i = 0; i < l1; i++)
                                                    {
                                                        if (a1[i] != a2[i])
                                                        {
                                                            different = i;
                                                            break;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    different = 0;
                                                }

                                                if (different >= 0)
                                                {
                                                    tradingPriceChangeText = tradingPriceText.Substring(different);
                                                }
                                            }
                                        }
                                        Common.dict_symbol_tradingPrice[d.Symbol] = currTradingPrice;
                                    }


                                    if (tradingPriceChangeText != "" && !tradingPriceText.EndsWith(tradingPriceChangeText))
                                    {
                                        tradingPriceChangeText = "";
                                    }

                                    if (tradingPriceChangeText != "")
                                    {
                                        Common.target.TradingPriceChange_Underlying = tradingPriceChangeText;
                                    }


                                    if (Common.target_price_underlying <= 0)
                                    {
                                        // On a missing reference this fallback parses "-", and the
                                        // price stays 0.
                                        decimal.TryParse((d.ReferencePrice == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.ReferencePrice), out Common.target_price_underlying);
                                    }
                                    Common.target.BestBuyPrice_Underlying = (d.Bid == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.Bid);
                                    Common.target.BestSellPrice_Underlying = (d.Ask == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.Ask);
                                    Common.target.BuyVolume_Underlying = d.BidVolume;
                                    Common.target.SellVolume_Underlying = d.AskVolume;

                                    string upperlimit = (d.UpperLimitPrice == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.UpperLimitPrice);
                                    string lowerlimit = (d.LowerLimitPrice == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.LowerLimitPrice);
                                    decimal.TryParse(upperlimit, out Common.target_upperlimit_underlying);
                                    decimal.TryParse(lowerlimit, out Common.target_lowerlimit_underlying);
                                    decimal.TryParse(d.ReferencePrice == long.MinValue ? "-" : Util.ConvertToDisplay(d.Symbol, d.ReferencePrice), out Common.target_reference_underlying);
                                    // Instrument info is looked up directly on each tick, where
                                    // the stock branch reuses insInfo.
                                    decimal.TryParse(Util.GetInstrumentInfo(d.Symbol).TickSize, out Common.target_tick_underlying);
                                    if (Common.target_tick_underlying <= 0)
                                    {
                                        if (Common.Underlying.StartsWith("TC.F.") && !Common.Underlying.StartsWith("TC.F.TWF."))
                                        {
                                            decimal.TryParse(Util.GetInstrumentInfo(Common.target_symbol_hot).TickSize, out Common.target_tick_underlying);
                                        }
                                        else
                                        {
                                            decimal.TryParse(Util.GetInstrumentInfo(Common.target_symbol_future).TickSize, out Common.target_tick_underlying);
                                        }
                                    }

                                    // Counts the decimals of the tick size from its text, as in
                                    // the stock branch. For "0.25" that is 4 - 1 - 1 = 2, floored
                                    // at 0.
                                    Common.tick_size_len_underlying = Common.target_tick_underlying.ToString().Length - Common.target_tick_underlying.ToString().IndexOf('.') - 1;
                                    if (Common.tick_size_len_underlying < 0)
                                    {
                                        Common.tick_size_len_underlying = 0;
                                    }

                                    PainInfo.infoData.TargetPrice = Common.target_price_underlying;
                                    string ydate = (d.YClosedPrice == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.YClosedPrice);
                                    Common.target.YClosedPrice_Underlying = ydate;
                                    decimal yprice = 0;
                                    decimal.TryParse(ydate, out yprice);
                                    PainInfo.infoData.TargetYClosedPrice = yprice;
                                    Common.target.ReferencePrice_Underlying = (d.ReferencePrice == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.ReferencePrice);
                                    Common.target.Change_Underlying = changeText;
                                    Common.target.ChangePercent_Underlying = percent_text;
                                    Common.target.TradingVolume_Underlying = d.TradeVolume;
                                    Common.target.HighPrice_Underlying = (d.HighPrice == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.HighPrice);
                                    Common.target.LowPrice_Underlying = (d.LowPrice == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.LowPrice);
                                    if (Common.list_price.Count > 0)
                                    {
                                        decimal tmp_m_high;
                                        tmp_m_high = 0;
                                        // Same high/low handling as in the stock branch: "-"
                                        // parses to 0, and TQuote is notified only on change while
                                        // list_price has entries.
                                        decimal.TryParse(Common.target.HighPrice_Underlying, out tmp_m_high);
                                        decimal tmp_m_low;
                                        tmp_m_low = 0;
                                        decimal.TryParse(Common.target.LowPrice_Underlying, out tmp_m_low);
                                        if (m_high != tmp_m_high || m_low != tmp_m_low)
                                        {
                                            m_high = tmp_m_high;
                                            m_low = tmp_m_low;
                                            if (TQuote.self != null)
                                                TQuote.self.SetHighLowPrice(m_high, m_low);
                                        }
                                    }
                                    else
                                    {
                                        decimal tmp_m_high;
                                        tmp_m_high = 0;
                                        decimal.TryParse(Common.target.HighPrice_Underlying, out tmp_m_high);
                                        decimal tmp_m_low;
                                        tmp_m_low = 0;
                                        decimal.TryParse(Common.target.LowPrice_Underlying, out tmp_m_low);
                                        m_high = tmp_m_high;
                                        m_low = tmp_m_low;
                                    }
                                    Common.target.ColorAsk_Underlying = ColorAskInt;
                                    Common.target.ColorBid_Underlying = ColorBidInt;
                                    Common.target.ColorTradingPrice_Underlying = ColorTradingPriceInt;
                                    if (tradingPrice2Color >= 0)
                                    {
                                        Common.target.ColorTradingPrice2_Underlying = tradingPrice2Color;
                                    }
                                    Common.target.ColorHigh_Underlying = ColorHighInt;
                                    Common.target.ColorLow_Underlying = ColorLowInt;

                                    if (needSetTQuoteData)
                                    {
                                        if (OptionSelector.self != null)
                                        {
                                            needSetTQuoteData = false;
                                        }
                                    }
                                }

                                // Future section: point value, future fields, Greek base and, for
                                // "TC.S." or "TC.F.TWF." underlyings, the target row.
                                if (d.Symbol == Common.target_symbol_future)
                                {
                                    // Read only while target_point_value is 0. SubFuture sets it
                                    // directly whenever the future symbol changes.
                                    if (Common.target_point_value == 0)
                                    {
                                        string pv_str = Util.GetInstrumentInfo(d.Symbol).PointValue;
                                        if (pv_str == "")
                                            pv_str = "1";
                                        decimal.TryParse(pv_str, out Common.target_point_value);
                                    }
                                    // Unlike the stock branch, which copies the underlying texts,
                                    // these fields come from this quote, and a missing price shows
                                    // "-". The "-" then fails to parse below, so
                                    // target_price_future becomes 0.
                                    Common.target.TradingPrice_Future = (d.TradingPrice == long.MinValue) ? "-" : Util.ConvertToDisplay2(d.Symbol, d.TradingPrice);
                                    Common.target.ReferencePrice_Future = (d.ReferencePrice == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.ReferencePrice);
                                    // While futureMonthShift is set, target_price_future is frozen
                                    // and later ticks do not move it.
                                    if (!Common.futureMonthShift)
                                    {
                                        if (Common.target.TradingPrice_Future != "")
                                        {
                                            decimal.TryParse(Common.target.TradingPrice_Future, out Common.target_price_future);
                                        }
                                        else
                                        {
                                            // An empty text sets the future price to 0, but only
                                            // outside a month shift.
                                            Common.target_price_future = 0;
                                        }
                                    }

                                    // When the Greek base is the future, order rows are
                                    // re-notified with the future price.
                                    if (Common.UnderlyingG == d.Symbol)
                                    {
                                        if (Common.target_price_underlyingG != Common.target_price_future)
                                        {
                                            if (Common.target_price_underlyingG == 0)
                                            {
                                                Logger.Debug(this, "(3) UnderlyingG=" + Common.UnderlyingG + " target_price_underlyingG=" + Common.target_price_future.ToString());
                                            }
                                            // The Greek base follows the future price even while
                                            // futureMonthShift holds target_price_future frozen,
                                            // so during a shift the base stays at the frozen
                                            // value.
                                            Common.target_price_underlyingG = Common.target_price_future;

                                            foreach (OrderData order in Common.orderDatas.ToList())
                                            {
                                                order.Notify("DDelta");
                                                order.Notify("PctDGamma");
                                                order.Notify("DDeltaString");
                                                order.Notify("PctDGammaString");
                                            }
                                            if (StrategyOrder.self != null)
                                            {
                                                StrategyOrder.self.UpdateGreeksTotal();
                                            }
                                        }
                                    }
                                    
                                    // Future bid and ask come from this quote, with "-" for
                                    // missing values.
                                    Common.target.BestBuyPrice_Future = (d.Bid == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.Bid);
                                    Common.target.BestSellPrice_Future = (d.Ask == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.Ask);

                                    if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                                    {
                                        string upperlimit = (d.UpperLimitPrice == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.UpperLimitPrice);
                                        string lowerlimit = (d.LowerLimitPrice == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.LowerLimitPrice);
                                        decimal.TryParse(upperlimit, out Common.target_upperlimit_underlying);
                                        decimal.TryParse(lowerlimit, out Common.target_lowerlimit_underlying);
                                    }

                                    // Runs SetATM on the dispatcher without the try/catch used in
                                    // the stock branch. It is skipped while no TQuote panel exists.
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                                    {
                                        if (TQuote.self != null)
                                            TQuote.self.SetATM();
                                    }
                                    ));

                                    // For stock or TWF underlyings, the future fills the target
                                    // row, in the same way the hot contract does for other
                                    // futures.
                                    if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                                    {
                                        Common.target.Time = time;
                                        Common.target.BestBuyPrice = (d.Bid == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.Bid);
                                        Common.target.BestSellPrice = (d.Ask == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.Ask);
                                        Common.target.BuyVolume = d.BidVolume;
                                        Common.target.SellVolume = d.AskVolume;

                                        if (d.TradingPrice == long.MinValue)
                                        {
                                            Common.target.TradingPrice = "";
                                        }
                                        else
                                        {
                                            Common.target.TradingPrice = Util.ConvertToDisplay2(d.Symbol, d.TradingPrice);
                                        }

                                        string tradingPriceText = (d.TradingPrice == long.MinValue) ? "" : Util.ConvertToDisplay2(d.Symbol, d.TradingPrice);
                                        string tradingPriceChangeText = "";
                                        long prevTradingPrice = 0;
                                        long currTradingPrice = d.TradingPrice;
                                        int tradingPrice2Color = -1;
                                        // Runs the tail comparison for the future symbol. If it
                                        // equals the hot or underlying symbol, an earlier block in
                                        // this callback has already stored the price, so diff
                                        // comes out as 0.
                                        if (currTradingPrice > 0)
                                        {
                                            if (Common.dict_symbol_tradingPrice.TryGetValue(d.Symbol, out prevTradingPrice))
                                            {
                                                long diff = currTradingPrice - prevTradingPrice;
                                                if (diff > 0)
                                                {
                                                    tradingPrice2Color = (int)ColorType.ColorRed;
                                                }
                                                else if (diff < 0)
                                                {
                                                    tradingPrice2Color = (int)ColorType.ColorGreen;
                                                }

                                                if (diff != 0)
                                                {
                                                    string prevTradingPriceText = (prevTradingPrice == long.MinValue) ? "" : Util.ConvertToDisplay2(d.Symbol, prevTradingPrice);
                                                    int l1 = tradingPriceText.Length;
                                                    int l2 = prevTradingPriceText.Length;

                                                    int different = -1;
                                                    if (l1 == l2)
                                                    {
                                                        char[] a1 = tradingPriceText.ToArray();
                                                        char[] a2 = prevTradingPriceText.ToArray();
                                                        for (int i = 0; i < l1; i++)
                                                        {
                                                            if (a1[i] != a2[i])
                                                            {
                                                                different = i;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        different = 0;
                                                    }

                                                    if (different >= 0)
                                                    {
                                                        tradingPriceChangeText = tradingPriceText.Substring(different);
                                                    }
                                                }
                                            }
                                            Common.dict_symbol_tradingPrice[d.Symbol] = currTradingPrice;
                                        }


                                        if (tradingPriceChangeText != "" && !tradingPriceText.EndsWith(tradingPriceChangeText))
                                        {
                                            tradingPriceChangeText = "";
                                        }

                                        if (tradingPriceChangeText != "")
                                        {
                                            Common.target.TradingPriceChange = tradingPriceChangeText;
                                        }


                                        bool sendOptionTrader_ChangeTargetPrice = false;
                                        if (Common.target_price == 0)
                                        {
                                            sendOptionTrader_ChangeTargetPrice = true;
                                        }
                                        if (Common.target.TradingPrice != "")
                                        {
                                            decimal.TryParse(Common.target.TradingPrice, out Common.target_price);
                                        }
                                        else
                                        {
                                            Common.target_price = 0;
                                        }

                                        if (sendOptionTrader_ChangeTargetPrice)
                                        {
                                            Func.SendMessage(this, MessageType.UserMessage_MultiCast, "", "OptionTrader_ChangeTargetPrice");
                                        }
                                        Common.target.Change = changeText;
                                        Common.target.ChangePercent = percent_text;
                                        Common.target.TradingVolume = d.TradeVolume;
                                        Common.target.HighPrice = (d.HighPrice == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.HighPrice);
                                        Common.target.LowPrice = (d.LowPrice == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.LowPrice);
                                        Common.target.YClosedPrice = (d.YClosedPrice == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.YClosedPrice);
                                        Common.target.OpeningPrice = (d.OpeningPrice == long.MinValue) ? "-" : Util.ConvertToDisplay(d.Symbol, d.OpeningPrice);
                                        Common.target.ColorAsk = ColorAskInt;
                                        Common.target.ColorBid = ColorBidInt;
                                        Common.target.ColorTradingPrice = ColorTradingPriceInt;
                                        if (tradingPrice2Color >= 0)
                                        {
                                            Common.target.ColorTradingPrice2 = tradingPrice2Color;
                                        }
                                        Common.target.ColorBestBuy = ColorBestBuyInt;
                                        Common.target.ColorBestSell = ColorBestSellInt;
                                        Common.target.ColorHigh = ColorHighInt;
                                        Common.target.ColorLow = ColorLowInt;

                                        if (Common.defalut_hv == 0)
                                        {
                                            Func.SendMessage(this, MessageType.UserMessage_MultiCast, null, "OptionTrader_ChangeDefaultHV");
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception above is logged here and ends this update. Fields that were
                // already written keep their new values, so a row can be partly updated.
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reads the static AccountSelector dictionaries for the current underlying and writes the
        /// totals to Common.target. Nothing happens while no trade account is selected.
        /// </summary>
        private void UpdatePositionValue()
        {
            try
            {
                if (Common.m_trade_account != null)
                {
                    // Zeroed first, so an exception part-way leaves 0 instead of stale totals.
                    Common.target.Position_Underlying = 0;
                    Common.target.Available_Underlying = 0;

                    // Positions are summed over the selected broker-account key plus every member
                    // of its account group. Missing entries count as 0.
                    string key = (Common.m_trade_account.BrokerID + "-" + Common.m_trade_account.Account);
                    // The account's own key comes first, then the members of its group. A member
                    // equal to the key would be summed twice.
                    List<string> ary = new List<string>();
                    ary.Add(key);
                    if (AccountSelector.accountGroupDetail.ContainsKey(key))
                    {
                        foreach (string str in AccountSelector.accountGroupDetail[key])
                        {
                            ary.Add(str);
                        }
                    }

                    int pos = 0;
                    int avpos = 0;
                    foreach (string str in ary)
                    {
                        // Quantity and long-available totals are looked up independently, so an
                        // account can add to one total and not to the other.
                        if (AccountSelector.dict_account_position_Quantity.ContainsKey(str) && AccountSelector.dict_account_position_Quantity[str].ContainsKey(Common.target_symbol_underlying))
                        {
                            int p = AccountSelector.dict_account_position_Quantity[str][Common.target_symbol_underlying];
                            pos += p;
                        }
                        if (AccountSelector.dict_account_position_LongAvailable.ContainsKey(str) && AccountSelector.dict_account_position_LongAvailable[str].ContainsKey(Common.target_symbol_underlying))
                        {
                            int p = AccountSelector.dict_account_position_LongAvailable[str][Common.target_symbol_underlying];
                            avpos += p;
                        }
                    }
                    Common.target.Position_Underlying = pos;
                    Common.target.Available_Underlying = avpos;                     
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Dispatches the four groups registered in the constructor by comparing Group's string
        /// form, and ignores any other group. Group must be non-null, because ToString is called on
        /// it, and there is no try/catch here.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            // SSE shows the net position in the expiry column; other exchanges bind the expiry
            // strings.
            if (Group.ToString() == "OptionTrader_TargetQuteChangeExange")
            {
                if (Common.IsSSE)
                {
                    enddata.Text = Func.GetResource("OptionTrader.k0434", "净仓").ToString();
                    // Assigning Text directly removes any binding that the non-SSE branch set
                    // earlier on this cell.
                    text_enddate.Text = "-";

                    // SetBinding replaces any earlier binding on the same property, so switching
                    // exchanges back and forth rebinds cleanly each time.
                    Binding b = new Binding("PositionAvailable_Underlying");
                    b.Source = Common.target;
                    text_enddate_underlying.SetBinding(TextBlock.TextProperty, b);
                }
                else
                {
                    enddata.Text = Func.GetResource("OptionTrader.k0405", "到期日(天数)").ToString();

                    Binding b = new Binding("EndDateString");
                    b.Source = Common.target;
                    text_enddate.SetBinding(TextBlock.TextProperty, b);

                    b = new Binding("EndDateString_Underlying");
                    b.Source = Common.target;
                    text_enddate_underlying.SetBinding(TextBlock.TextProperty, b);
                }

            }
            else if (Group.ToString() == "OptionTrader_ChangeTargetQuoteTitleString")
            {
                if (Common.IsSSE)
                {
                    // All three title keys have an empty default text, so a missing resource
                    // leaves the title blank.
                    text_title_name.Text = Func.GetResource("OptionTrader.k04072", "").ToString();
                }
                else if (Common.IsCFFEX)
                {
                    text_title_name.Text = Func.GetResource("OptionTrader.k04073", "").ToString();
                }
                else
                {
                    text_title_name.Text = Func.GetResource("OptionTrader.k0407", "").ToString();
                }
            }
            else if (Group.ToString() == "OrderManager_UpdatePosition")
            {
                UpdatePositionValue();
            }
            else if (Group.ToString() == "OptionTrader_UpdateAvailablePosition")
            {
                UpdatePositionValue();
            }
        }

        /// <summary>
        /// 取消 Future訂閱
        /// </summary>
        public void UnSubFuture()
        {
            try
            {
                // Clears the future and hot display fields together, because both rows show future
                // data.
                if (Common.target_symbol_future != "")
                {
                    Logger.Debug(this, "[UnSubFuture] UnSubSymbol " + Common.target_symbol_future);
                    // Removal goes through Quote directly, not through a queue. Unsubscribing
                    // therefore happens at once, while subscriptions wait for a worker.
                    Quote.UnSubSymbol(QuoteAPI, 1, Common.target_symbol_future);
                    if (list_sub_quote.Contains(Common.target_symbol_future))
                        list_sub_quote.Remove(Common.target_symbol_future);

                    Logger.Debug(this, "[UnSubFuture] UnSubGreeks " + Common.target_symbol_future);
                    Quote.UnSubGreeks(QuoteAPI, Common.target_symbol_future);
                    UnSubUserDefine(Common.target_symbol_future);
                    if (list_sub_greek.Contains(Common.target_symbol_future))
                        list_sub_greek.Remove(Common.target_symbol_future);

                    // The symbol is cleared before the display fields, so a quote for the old
                    // future that arrives later fails the symbol checks in OnQuoteData.
                    Common.target_symbol_future = "";

                    ClearData_Future();
                    ClearData_Hot();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 取消 Underlying訂閱
        /// </summary>
        public void UnSubUnderlying()
        {
            if (Common.target_symbol_underlying != "")
            {
                // Unlike UnSubHot, this leaves the shared AEQ subscription in place, even though
                // SubUDQuote may have used the Underlying.
                Logger.Debug(this, "[UnSubUnderlying] UnSubSymbol " + Common.target_symbol_underlying);
                // Unlike the other UnSub methods, this one has no try/catch, so exceptions reach
                // the caller.
                Quote.UnSubSymbol(QuoteAPI, 1, Common.target_symbol_underlying);
                if (list_sub_quote.Contains(Common.target_symbol_underlying))
                    list_sub_quote.Remove(Common.target_symbol_underlying);

                Logger.Debug(this, "[UnSubUnderlying] UnSubGreeks " + Common.target_symbol_underlying);
                Quote.UnSubGreeks(QuoteAPI, Common.target_symbol_underlying);
                UnSubUserDefine(Common.target_symbol_underlying);
                if (list_sub_greek.Contains(Common.target_symbol_underlying))
                    list_sub_greek.Remove(Common.target_symbol_underlying);

                Common.target_symbol_underlying = "";

                // ClearData_Underlying also resets m_high and m_low and pushes the zeros to
                // TQuote.
                ClearData_Underlying();
            }
        }

        /// <summary>
        /// 取消 HotMonth和滾動商品 訂閱
        /// </summary>
        public void UnSubHot()
        {
            try
            {
                if (Common.target_symbol_hot != "")
                {
                    // The shared UD subscription is tied to the hot target and is dropped before
                    // the hot symbol itself.
                    UnSubUDQuote();

                    Logger.Debug(this, "[UnSubHot] UnSubSymbol " + Common.target_symbol_hot);
                    Quote.UnSubSymbol(QuoteAPI, 1, Common.target_symbol_hot);
                    if (list_sub_quote.Contains(Common.target_symbol_hot))
                        list_sub_quote.Remove(Common.target_symbol_hot);

                    Logger.Debug(this, "[UnSubHot] UnSubGreeks " + Common.target_symbol_hot);
                    Quote.UnSubGreeks(QuoteAPI, Common.target_symbol_hot);
                    UnSubUserDefine(Common.target_symbol_hot);
                    if (list_sub_greek.Contains(Common.target_symbol_hot))
                        list_sub_greek.Remove(Common.target_symbol_hot);

                    Common.target_symbol_hot = "";

                    // Removing the hot contract also clears the future fields, the same pair of
                    // clears as in UnSubFuture.
                    ClearData_Future();
                    ClearData_Hot();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 訂閱原生期貨商品 (非HotMonth)
        /// </summary>
        public void SubFuture(string symbol)
        {
            string tmpSymbol = symbol;
            try
            {
                // If not connected, this returns before the symbol is stored, so a later call with
                // the same symbol still runs.
                if (Common.target_symbol_future != symbol)
                {
                    // 應擷取資料
                    if (!tcoreIsConnected)
                    {
                        return;
                    }

                    // The names are set from the symbol lookup before the symbol itself is stored.
                    Common.target.LookUpName_Future = Util.GetSymbolName(symbol);
                    Common.target.Name_Future = Common.target.LookUpName_Future;
                    // AddTargetButtonEnable is set true for ASPEN scenarios, and false for
                    // non-"TC.S." underlyings during a month shift. In any other case it keeps its
                    // current value.
                    if (Common.target_symbol_underlying.StartsWith("TC.S."))
                    {
                        if (Common.scenarioType == (int)ScenarioType.ASPEN)
                        {
                            StrategyOrder.sodata.AddTargetButtonEnable = true;
                        }
                    }
                    else
                    {
                        if (Common.futureMonthShift)
                        {
                            StrategyOrder.sodata.AddTargetButtonEnable = false;
                        }
                        else if (Common.scenarioType == (int)ScenarioType.ASPEN)
                        {
                            StrategyOrder.sodata.AddTargetButtonEnable = true;
                        }
                    }

                    Common.target_symbol_future = symbol;
                    // For "TC.F.U_" symbols the point value comes from tmpSymbol. That holds the
                    // same text as symbol.
                    if (Common.target_symbol_future.Contains("TC.F.U_"))
                    {
                        string pv_str = Util.GetInstrumentInfo(tmpSymbol).PointValue;
                        if (pv_str == "")
                            pv_str = "1";
                        decimal.TryParse(pv_str, out Common.target_point_value);
                    }
                    else
                    {
                        string pv_str = Util.GetInstrumentInfo(Common.target_symbol_future).PointValue;
                        if (pv_str == "")
                            pv_str = "1";
                        decimal.TryParse(pv_str, out Common.target_point_value);
                    }

                    // When the future equals the underlying, its subscriptions are removed here.
                    // Because the lists no longer hold it, the steps below queue it again.
                    if (Common.target_symbol_future == Common.target_symbol_underlying)
                    {
                        Logger.Debug(this, "[SubFuture] UnSubSymbol " + Common.target_symbol_future);
                        Quote.UnSubSymbol(QuoteAPI, 1, Common.target_symbol_future);
                        if (list_sub_quote.Contains(Common.target_symbol_future))
                            list_sub_quote.Remove(Common.target_symbol_future);

                        Logger.Debug(this, "[SubFuture] UnSubGreeks " + Common.target_symbol_future);
                        Quote.UnSubGreeks(QuoteAPI, Common.target_symbol_future);
                        UnSubUserDefine(Common.target_symbol_future);
                        if (list_sub_greek.Contains(Common.target_symbol_future))
                            list_sub_greek.Remove(Common.target_symbol_future);
                    }
                    
                    // These guards check the static lists. If another panel already lists the
                    // symbol, this panel queues nothing and sends no UD request of its own.
                    if (!list_sub_quote.Contains(Common.target_symbol_future))
                    {
                        queue.Enqueue(new Tuple<string, int>(Common.target_symbol_future, 1));
                        worker.Resume();
                        list_sub_quote.Add(Common.target_symbol_future);
                    }

                    if (!list_sub_greek.Contains(Common.target_symbol_future))
                    {
                        queue_greeks.Enqueue(new Tuple<string, int>(Common.target_symbol_future, 1));
                        worker_greeks.Resume();
                        SubUserDefine(Common.target_symbol_future);
                        list_sub_greek.Add(Common.target_symbol_future);
                    }

                    // The expiry is looked up after the subscriptions are queued. A null result
                    // makes the Length check throw, and the inner catch handles that.
                    string enddate = QuoteAPI.GetExpirationDate(symbol);
                    Func.SystemLogger(Define.LogStatus.TEST, this, "[SubFuture] GetExpirationDate " + symbol + " enddate=" + enddate);
                    try
                    {
                        if (enddate.Length >= 8)
                        {
                            // Turns an expiry of yyyyMMdd into "yy/MM/dd". Prepending "20"
                            // restores the century for date parsing.
                            string tmp_end_date_underlying = enddate.Substring(2, 2) + "/" + enddate.Substring(4, 2) + "/" + enddate.Substring(6, 2);
                            // Characters 2 to 7 of the yyyyMMdd text become yy/MM/dd, which drops
                            // the first two digits of the year.
                            Common.target.EndDate_Future = tmp_end_date_underlying;
                            // Days left are recomputed only when the expiry text changes.
                            if (Common.end_date_future != tmp_end_date_underlying)
                            {
                                Common.end_date_future = tmp_end_date_underlying;

                                DateTime now = System.DateTime.Now;
                                // Today is shifted by the server clock offset. A trading date for
                                // OptionSelector.m_symbol, when present, replaces it.
                                now = now.AddSeconds(Common.diff_servertime);
                                DateTime date1 = Convert.ToDateTime(now.ToString("yyyy/MM/dd"));
                                string tradingDate = Common.GetTradingDate(OptionSelector.m_symbol);
                                if (!string.IsNullOrEmpty(tradingDate))
                                {
                                    // ParseExact with the invariant culture throws on a malformed
                                    // trading date. The catch then resets the cached future expiry
                                    // and day count.
                                    date1 = DateTime.ParseExact(tradingDate, "yyyyMMdd", CultureInfo.InvariantCulture);
                                }

                                // Convert.ToDateTime reads "20yy/MM/dd" with the current culture.
                                // A culture that cannot read that order throws into the catch.
                                DateTime date2 = Convert.ToDateTime("20" + tmp_end_date_underlying);
                                // The difference is in whole days between midnight dates. Days
                                // past expiry give a negative number.
                                Common.left_day_future = date2.Subtract(date1).Days;

                                // The future's expiry fills the target row only for "TC.S." or
                                // "TC.F.TWF." underlyings. Otherwise SubHot fills it from the hot
                                // contract.
                                if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                                {
                                    Common.target.EndDate = tmp_end_date_underlying;
                                    Common.target.LeftDay = (date2.Subtract(date1).Days).ToString();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // On failure the cached expiry is cleared, so the next SubFuture call for
                        // a changed symbol recomputes it instead of skipping.
                        Common.end_date_future = "";
                        Common.left_day_future = 0;
                        Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        Func.SystemLogger(Define.LogStatus.ERR, this, "Symbol=" + symbol +" EndDate=" + enddate);
                    }

                    if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                    {
                        Common.target.Name = Util.GetProductShowName(Common.target_symbol_future);
                    }
                    StrategyOrder.ChangePositionEnableAnalysis();

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 訂閱 目標商品
        /// </summary>
        public void SubUnderlying(string symbol)
        {
            try
            {
                if (Common.target_symbol_underlying != symbol || symbol == pendingUnderlying)
                {
                    // The symbol is stored before the connection check. The CONNECTED handler then
                    // subscribes it even when this call returned early.
                    Common.target_symbol_underlying = symbol;
                    pendingUnderlying = tcoreIsConnected ? null : symbol;
                    // 應擷取資料
                    if (!tcoreIsConnected)
                    {
                        return;
                    }

                    if (!list_sub_quote.Contains(Common.target_symbol_underlying))
                    {
                        queue.Enqueue(new Tuple<string, int>(Common.target_symbol_underlying, 1));
                        worker.Resume();
                        list_sub_quote.Add(Common.target_symbol_underlying);
                    }

                    if (!list_sub_greek.Contains(Common.target_symbol_underlying))
                    {
                        queue_greeks.Enqueue(new Tuple<string, int>(Common.target_symbol_underlying, 1));
                        worker_greeks.Resume();
                        SubUserDefine(Common.target_symbol_underlying);
                        list_sub_greek.Add(Common.target_symbol_underlying);
                    }

                    string enddate = QuoteAPI.GetExpirationDate(symbol);
                    Func.SystemLogger(Define.LogStatus.TEST, this, "[SubUnderlying] GetExpirationDate " + symbol + " enddate=" + enddate);

                    try
                    {
                        // Expiry text shorter than eight characters leaves the previous underlying
                        // expiry and day count on screen, and nothing is logged.
                        if (enddate.Length >= 8)
                        {
                            string tmp_end_date_underlying = enddate.Substring(2, 2) + "/" + enddate.Substring(4, 2) + "/" + enddate.Substring(6, 2);

                            DateTime now = System.DateTime.Now;
                            now = now.AddSeconds(Common.diff_servertime);
                            DateTime date1 = Convert.ToDateTime(now.ToString("yyyy/MM/dd"));
                            string tradingDate = Common.GetTradingDate(OptionSelector.m_symbol);
                            if (!string.IsNullOrEmpty(tradingDate))
                            {
                                date1 = DateTime.ParseExact(tradingDate, "yyyyMMdd", CultureInfo.InvariantCulture);
                            }

                            DateTime date2 = Convert.ToDateTime("20" + tmp_end_date_underlying);                            
                            // Unlike SubFuture, these values are recomputed on every successful
                            // call, without checking whether the expiry changed.
                            Common.target.EndDate_Underlying = tmp_end_date_underlying;
                            Common.target.LeftDay_Underlying = (date2.Subtract(date1).Days).ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        Common.target.EndDate_Underlying = "";
                        Common.target.LeftDay_Underlying = "0";
                        Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        Func.SystemLogger(Define.LogStatus.ERR, this, "Symbol=" + symbol + " EndDate=" + enddate);
                    }

                    if (Common.target_symbol_underlying.StartsWith("TC.S.") || Common.target_symbol_underlying.StartsWith("TC.F.TWF."))
                    {
                        // Lookup lines are "symbol,name". The name is taken from the line whose
                        // first field is the underlying. With no lookups at all, the product show
                        // name is used.
                        List<string> lookUp = Quote.SymbolLookup(QuoteAPI, 0, Common.target_symbol_underlying);
                        // If lookups exist but none matches the underlying, Name_Underlying keeps
                        // its previous value.
                        if (lookUp.Count > 0)
                        {
                            foreach (string str in lookUp)
                            {
                                // A name that contains commas keeps only its text up to the next
                                // comma.
                                string[] ar = str.Split(',');
                                if (ar.Length > 1)
                                {
                                    if (ar[0] == Common.target_symbol_underlying)
                                    {
                                        Common.target.Name_Underlying = ar[1];
                                    }
                                }
                            }
                        }
                        else
                        {
                            Common.target.Name_Underlying = Util.GetProductShowName(Common.target_symbol_underlying);
                        }
                    }
                    else
                    {
                        Common.target.Name_Underlying = Util.GetProductShowName(Common.target_symbol_underlying);
                    }



                    DataObject dataObject = new DataObject();
                    dataObject.Symbol = Common.target_symbol_underlying;
                    dataObject.SecurityName = Common.target.Name_Underlying;
                    // Sent at ContextIdle priority, so the chart controls switch after pending UI
                    // work.
                    Func.SendMessage(this, MessageType.UserMessage_MultiCast, dataObject, DispatcherPriority.ContextIdle, "ChangeSymbol1");
                    // ChangeSymbol2 goes out only from this method, so the time-trend listener
                    // follows the underlying and not the hot contract.
                    Func.SendMessage(this, MessageType.UserMessage_MultiCast, dataObject, DispatcherPriority.ContextIdle, "ChangeSymbol2");
                    // Positions are recomputed for the new underlying once the switch is complete.
                    UpdatePositionValue();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 訂閱 HotMonth
        /// </summary>
        public void SubHot(string symbol)
        {
            try
            {
                // Same pending-symbol test as SubUnderlying, using pendingHot.
                if (Common.target_symbol_hot != symbol || symbol == pendingHot)
                {
                    // Stored first, so even offline the hot symbol and its displayed name change
                    // immediately.
                    Common.target_symbol_hot = symbol;

                    // SubHot queues its subscriptions before the connection check, unlike
                    // SubFuture and SubUnderlying. Only the expiry lookup is skipped when offline.
                    if (!list_sub_quote.Contains(Common.target_symbol_hot))
                    {
                        queue.Enqueue(new Tuple<string, int>(Common.target_symbol_hot, 1));
                        worker.Resume();
                        list_sub_quote.Add(Common.target_symbol_hot);
                    }

                    if (!list_sub_greek.Contains(Common.target_symbol_hot))
                    {
                        queue_greeks.Enqueue(new Tuple<string, int>(Common.target_symbol_hot, 1));
                        worker_greeks.Resume();
                        SubUserDefine(Common.target_symbol_hot);
                        list_sub_greek.Add(Common.target_symbol_hot);
                    }

                    // The name comes from the hot symbol's product show name, not from a symbol
                    // lookup.
                    Common.target.Name = Util.GetProductShowName(Common.target_symbol_hot);
                    pendingHot = tcoreIsConnected ? null : symbol;

                    // 應擷取資料
                    if (!tcoreIsConnected)
                    {
                        return;
                    }               

                    string enddate = QuoteAPI.GetExpirationDate(symbol);
                    Func.SystemLogger(Define.LogStatus.TEST, this, "[SubHot] GetExpirationDate " + symbol + " enddate=" + enddate);
                    try
                    {
                        // Expiry text shorter than 8 characters is logged and leaves the previous
                        // expiry on screen.
                        if (enddate.Length >= 8)
                        {
                            string tmp_end_date = enddate.Substring(2, 2) + "/" + enddate.Substring(4, 2) + "/" + enddate.Substring(6, 2);

                            DateTime now = System.DateTime.Now;
                            now = now.AddSeconds(Common.diff_servertime);
                            DateTime date1 = Convert.ToDateTime(now.ToString("yyyy/MM/dd"));
                            string tradingDate = Common.GetTradingDate(OptionSelector.m_symbol);
                            if (!string.IsNullOrEmpty(tradingDate))
                            {
                                date1 = DateTime.ParseExact(tradingDate, "yyyyMMdd", CultureInfo.InvariantCulture);
                            }

                            DateTime date2 = Convert.ToDateTime("20" + tmp_end_date);
                            // For a "TC.S." or "TC.F.TWF." underlying, SubFuture writes EndDate
                            // and LeftDay with the future's expiry when that expiry text changes.
                            Common.target.EndDate = tmp_end_date;
                            Common.target.LeftDay = (date2.Subtract(date1).Days).ToString();
                        }
                        else
                        {
                            Func.SystemLogger(Define.LogStatus.ERR, this, "EndDate invalid!!  Symbol=" + symbol + " EndDate=" + enddate);
                        }
                    }
                    catch (Exception ex)
                    {
                        Common.target.EndDate = "";
                        Common.target.LeftDay = "0";
                        Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        Func.SystemLogger(Define.LogStatus.ERR, this, "Symbol=" + symbol + " EndDate=" + enddate);
                    }

                    DataObject dataObject = new DataObject();
                    dataObject.Symbol = Common.target_symbol_hot;
                    dataObject.SecurityName = Common.target.Name;
                    // ChangeSymbol2 is not sent here, so the time-trend listener keeps the
                    // underlying that SubUnderlying set.
                    Func.SendMessage(this, MessageType.UserMessage_MultiCast, dataObject, "ChangeSymbol1"); //當沖走勢
                    Func.SendMessage(this, MessageType.UserMessage_MultiCast, dataObject, "TimeTable_ChangeSymbol"); //商品時間表
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 清除資料欄位
        /// </summary>
        private void ClearData_Hot()
        {
            try
            {
                // Resets the target row to placeholders: text fields to "-", volumes and colours
                // to 0, and Symbol and the change tail to empty.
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
                // The tail is emptied rather than set to "-", because an empty tail is how the
                // cell shows nothing.
                Common.target.TradingPriceChange = "";
                Common.target.YClosedPrice = "-";
                Common.target.TradingVolume = 0;
                Common.target.EndDate = "-";
                Common.target.LeftDay = "-";
                Common.target.BuyVolume = 0;
                Common.target.SellVolume = 0;
                Common.target.IV = "-";
                Common.target.HV20 = "-";
                Common.target.Symbol = "";
                Common.target.ColorAsk = 0;
                Common.target.ColorBid = 0;
                Common.target.ColorTradingPrice = 0;
                Common.target.ColorBestBuy = 0;
                Common.target.ColorBestSell = 0;
                Common.target.ColorHigh = 0;
                Common.target.ColorLow = 0;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ClearData_Underlying()
        {
            try
            {
                // Resets the underlying row. Fields not listed here, such as the bid/ask IV, the
                // previous close and the reference price, keep their last values.
                Common.target.Change_Underlying = "-";
                Common.target.ChangePercent_Underlying = "-";
                Common.target.HighPrice_Underlying = "-";
                Common.target.LowPrice_Underlying = "-";
                Common.target.Name_Underlying = "-";
                Common.target.Time_Underlying = "-";
                Common.target.TradingPrice_Underlying = "-";
                Common.target.TradingPriceChange_Underlying = "";
                Common.target.TradingVolume_Underlying = 0;
                Common.target.EndDate_Underlying = "-";
                Common.target.LeftDay_Underlying = "-";
                Common.target.BuyVolume_Underlying = 0;
                Common.target.SellVolume_Underlying = 0;
                Common.target.IV_Underlying = "-";
                Common.target.HV20_Underlying = "-";
                Common.target.Symbol_Underlying = "";
                // m_high and m_low are zeroed and pushed to TQuote, so its high/low marks clear
                // together with the row.
                m_high = 0;
                m_low = 0;
                if (TQuote.self != null)
                    TQuote.self.SetHighLowPrice(m_high, m_low);

                Common.target.ColorAsk_Underlying = 0;
                Common.target.ColorBid_Underlying = 0;
                Common.target.ColorTradingPrice_Underlying = 0;
                Common.target.ColorBestBuy_Underlying = 0;
                Common.target.ColorBestSell_Underlying = 0;
                Common.target.ColorHigh_Underlying = 0;
                Common.target.ColorLow_Underlying = 0;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ClearData_Future()
        {
            try
            {
                // Clears only the future-specific fields, MarketPosition and Symbol. ClearData_Hot
                // handles the rest of the target row.
                Common.target.BestBuyPrice_Future = "-";
                Common.target.BestSellPrice_Future = "-";
                Common.target.MarketPosition = "-";
                Common.target.Name_Future = "-";
                Common.target.TradingPrice_Future = "-";
                Common.target.EndDate_Future = "-";
                Common.target.ReferencePrice_Future = "-";
                Common.target.Symbol = "";
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void image_techchart_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            btn_techline_Click(null, null);
        }

        /// <summary>
        /// Requests the shared AEQ user-defined series for one symbol, under the key "UD.AEQ." +
        /// symbol with no instance suffix, so every panel's handler can match it.
        /// </summary>
        public void SubUDQuote(string symbol)
        {
            try
            {
                // Blank symbols and a disabled flag skip the request. The ExtParam spec must match
                // the one in UnSubUDQuote for the feed to pair them.
                if (Common.enableSubUDQuote && !string.IsNullOrWhiteSpace(symbol))
                {
                    TCQuoteWrapperAPILib.DataParameters dp = new TCQuoteWrapperAPILib.DataParameters();
                    dp.Symbol = "UD.AEQ." + symbol;
                    // Requested with the index security type, the same type that SubUserDefine
                    // uses.
                    dp.SecurityType = (int)TCQuoteWrapperAPILib.SecurityType.SECTYPE_IDX_NORMAL;
                    dp.ExtParam = "TargetSymbol=" + symbol + ";HV=1,20,3,5,10;IVAge=1,3,5,10;PRICE=1,5,10,20;POC=1;VWAP=1;VA=1,0.65";

                    QuoteAPI.SubQuote((int)TCQuoteWrapperAPILib.DataType.DATA_USEDEF_QUOTE, dp);
                    Func.SystemLogger(Define.LogStatus.TEST, this, "SubQuote DATA_USEDEF_QUOTE " + symbol);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void UnSubUDQuote()
        {
            try
            {
                // Unsubscribes by target_symbol_hotMonth, not by the symbol passed to SubUDQuote.
                // It then zeros the MA and GVX values and tells listeners.
                if (Common.enableSubUDQuote && Common.target_symbol_hotMonth != "")
                {
                    TCQuoteWrapperAPILib.DataParameters dp = new TCQuoteWrapperAPILib.DataParameters();
                    dp.Symbol = "UD.AEQ." + Common.target_symbol_hotMonth;
                    dp.SecurityType = (int)TCQuoteWrapperAPILib.SecurityType.SECTYPE_IDX_NORMAL;
                    dp.ExtParam = "TargetSymbol=" + Common.target_symbol_hotMonth + ";HV=1,20,3,5,10;IVAge=1,3,5,10;PRICE=1,5,10,20;POC=1;VWAP=1;VA=1,0.65";

                    QuoteAPI.UnsubQuote((int)TCQuoteWrapperAPILib.DataType.DATA_USEDEF_QUOTE, dp);
                    Func.SystemLogger(Define.LogStatus.TEST, this, "UnsubQuote DATA_USEDEF_QUOTE " + Common.target_symbol_hotMonth);

                    Common.target.MA5_Underlying = 0;
                    Common.target.MA10_Underlying = 0;
                    Common.target.MA20_Underlying = 0;
                    Common.target.GVX_MA3_Underlying = 0;
                    Common.target.GVX_MA5_Underlying = 0;
                    Common.target.GVX_MA10_Underlying = 0;
                    // Listeners are told after the values are zeroed, so they read the cleared
                    // values.
                    Func.SendMessage(this, MessageType.UserMessage_MultiCast, null, "OptionTrader_SetHelpStraregy");

                    // Clearing the field makes a second call do nothing until
                    // target_symbol_hotMonth is set again.
                    Common.target_symbol_hotMonth = "";
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends the per-instance RTHV request once per key. Repeated calls for the same symbol on
        /// the same panel are dropped by the key list.
        /// </summary>
        private void SubUserDefine(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
                return;

            // The key carries this instance's hash code, so each panel's RTHV request is separate,
            // and OnQuoteData matches on the same suffix.
            string sKey = "UD.AEQ." + symbol + "." + this.GetHashCode().ToString();
            if (!list_ud_quote_sub_key.Contains(sKey))
            {
                list_ud_quote_sub_key.Add(sKey);

                TCQuoteWrapperAPILib.DataParameters dp = new TCQuoteWrapperAPILib.DataParameters();
                dp.Symbol = sKey;
                dp.SecurityType = (int)TCQuoteWrapperAPILib.SecurityType.SECTYPE_IDX_NORMAL;
                // Must stay identical to the ExtParam in UnSubUserDefine, because both requests
                // describe the same subscription.
                dp.ExtParam = "TargetSymbol=" + symbol + ";IVAge=1,20,45,60;RTHV=1,20,45,60";
                QuoteAPI.SubQuote((int)TCQuoteWrapperAPILib.DataType.DATA_USEDEF_QUOTE, dp);
            }
        }
        private void UnSubUserDefine(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
                return;

            // Rebuilds the key with this instance's hash code, so it matches the key SubUserDefine
            // recorded for this panel.
            string sKey = "UD.AEQ." + symbol + "." + this.GetHashCode().ToString();
            // Keys not recorded by SubUserDefine are ignored, so a duplicate unsubscribe is
            // harmless.
            if (list_ud_quote_sub_key.Contains(sKey))
            {
                list_ud_quote_sub_key.Remove(sKey);
                TCQuoteWrapperAPILib.DataParameters dp = new TCQuoteWrapperAPILib.DataParameters();
                dp.Symbol = sKey;
                dp.SecurityType = (int)TCQuoteWrapperAPILib.SecurityType.SECTYPE_IDX_NORMAL;
                dp.ExtParam = "TargetSymbol=" + symbol + ";IVAge=1,20,45,60;RTHV=1,20,45,60";
                QuoteAPI.UnsubQuote((int)TCQuoteWrapperAPILib.DataType.DATA_USEDEF_QUOTE, dp);
            }
        }

        /// <summary>
        /// Blocks the calling thread for 200 ms per queued item; ten entries take about two seconds
        /// before any subscription goes out. An empty queue returns at once and subscribes nothing.
        /// </summary>
        public void Dequeue()
        {
            Dictionary<string, int> sub_quote_dict = new Dictionary<string, int>();
            // Sleeps 200 ms per item so that bursts of enqueues arrive in one pass. Counts for the
            // same symbol are summed, and each symbol is subscribed once.
            while (queue.Count > 0)
            {
                Thread.Sleep(200);

                Tuple<string, int> t;
                // TryDequeue can fail if another consumer took the item first. The loop then
                // checks Count again.
                if (queue.TryDequeue(out t))
                {
                    string symbol = t.Item1;
                    int count = t.Item2;
                    // Null or empty symbols, such as an unset hot contract re-queued on connect,
                    // are dropped here.
                    if (!String.IsNullOrEmpty(symbol))
                    {                      
                        if (!sub_quote_dict.ContainsKey(symbol))
                        {
                            sub_quote_dict[symbol] = 0;
                        }
                        // Example: two entries for one symbol, each with count 1, total 2, and the
                        // symbol is still subscribed once.
                        sub_quote_dict[symbol] += count;
                        Logger.Debug(this, "[Dequeue] symbol=" + symbol + " count=" + count.ToString() + " --> " + sub_quote_dict[symbol].ToString());
                    }
                }
            }

            // The dictionary is local to this call, so totals do not carry over between passes. An
            // entry that arrives after the loop ends waits for the next call.
            foreach (string symbol in sub_quote_dict.Keys)
            {
                // Only a positive total subscribes. Negative counts would cancel earlier adds
                // within the same pass.
                if (sub_quote_dict[symbol] > 0)
                {
                    Logger.Debug(this, "[Dequeue] SubSymbol " + symbol);
                    Quote.SubSymbol(QuoteAPI, 1, symbol);
                }
            }
        }

        public void DequeueGreeks()
        {
            Dictionary<string, int> sub_greek_dict = new Dictionary<string, int>();
            // Same coalescing as Dequeue, applied to Greek subscriptions.
            while (queue_greeks.Count > 0)
            {
                Thread.Sleep(200);

                Tuple<string, int> t;
                if (queue_greeks.TryDequeue(out t))
                {
                    string symbol = t.Item1;
                    int count = t.Item2;

                    // Null or empty symbols are skipped, as in Dequeue.
                    if (!String.IsNullOrEmpty(symbol))
                    {
                        if (!sub_greek_dict.ContainsKey(symbol))
                        {
                            sub_greek_dict[symbol] = 0;
                        }
                        sub_greek_dict[symbol] += count;
                    }
                }
            }

            foreach (string symbol in sub_greek_dict.Keys)
            {
                if (sub_greek_dict[symbol] > 0)
                {
                    Logger.Debug(this, "[DequeueGreeks] SubGreeks " + symbol);
                    // Only the summed total matters here. The RTHV request was already sent by
                    // SubUserDefine when the symbol was queued.
                    Quote.SubGreeks(QuoteAPI, symbol);
                }
            }
        }
    }
}
