/*
 * Holds the static state shared by every FlashOrderBoxLite instance and defines the background
 * worker that drains its execution reports. The statics cover the order, account and quote
 * services taken from FlashOrderBoxModule, the user settings path, the theme name, brushes for
 * price and buy/sell coloring, and per-symbol lookup tables. Because they are static, they are
 * initialized once per type, and a change made through one widget is seen by all of them. The
 * worker thread calls the view's DequeueReport once each time it is woken, until it is shut down.
 * Start must run before Stop, since Stop joins the thread that Start creates.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Services.Order;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using I4Framework;
using System.Collections.Generic;
using Xceed.Wpf.Toolkit;
using Puzzle.Predefine.Domains.Services.Quote;
using DataGridColumnsView = OrderTicket.Views.DataGridColumnsView;

namespace FlashOrderBox.Views
{
    public partial class FlashOrderBoxLite : SimpleSymbolWidget
    {
        #region 變數宣告

        /// <summary>
        /// Built by plain string concatenation, so the file lands inside the root folder only if
        /// Prop.AppRootPath ends with a path separator.
        /// </summary>
        public static string user_setting_file = Prop.AppRootPath + @"UserSetting.ini";
        private static readonly ICommonLogs commonLogs = FlashOrderBoxModule.CommonLogs;
        /// <summary>
        /// 交易API，訂閱成交、委託等報單回報
        /// </summary>
        public static readonly IOrderService TradeAPI = FlashOrderBoxModule.OrderService;
        /// <summary>
        /// 帳號API，當TradeAPI回傳帳號ID時，需透過此API轉成帳號類別或取得帳戶權益數
        /// </summary>
        private static readonly IAccountService AccountAPI = FlashOrderBoxModule.AccountService;
        /// <summary>
        /// 商品API，此API用來直接取得商品名稱、最小跳動單位、數量單位長度等相關商品靜態資訊
        /// </summary>
        private static readonly IQuoteService QuoteAPI = FlashOrderBoxModule.QuoteService;

        /// <summary>
        /// Read once, when the type is initialized, so a theme change made afterwards is not
        /// reflected in this field.
        /// </summary>
        public static string AppExtendedResources = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();
        public static double max_multiplier = 1.05;
        public static int StopPriceType = 1;
        /// <summary>
        /// Falls back to null when the "DataGridFG" resource is missing or is not a
        /// SolidColorBrush.
        /// </summary>
        public static SolidColorBrush OM_FG_Par = Func.GetResource("DataGridFG", null) is SolidColorBrush ? Func.GetResource("DataGridFG", null) as SolidColorBrush : null;
        /// <summary>
        /// BrushConverter parses a six-digit hex string as a fully opaque color.
        /// </summary>
        public static SolidColorBrush OM_FG_Up = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF666D");
        public static SolidColorBrush OM_FG_Down = (SolidColorBrush)new BrushConverter().ConvertFromString("#68AC4E");
        public static SolidColorBrush OM_FG_UpperLimit = Brushes.White;
        public static SolidColorBrush OM_FG_LowerLimit = Brushes.White;
        public static SolidColorBrush OM_FG_Up_Highlight = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF6666");
        public static SolidColorBrush OM_FG_Down_Highlight = Brushes.Lime;
        public static SolidColorBrush OM_FG_Buy = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF666D");
        public static SolidColorBrush OM_FG_Sell = (SolidColorBrush)new BrushConverter().ConvertFromString("#2D9DCF");
        public static SolidColorBrush OM_BG_Buy = (SolidColorBrush)new BrushConverter().ConvertFromString("#902525");
        public static SolidColorBrush OM_BG_Sell = (SolidColorBrush)new BrushConverter().ConvertFromString("#0B7BAF");

        public static SolidColorBrush OptionTrader_BG_Par = Brushes.Transparent;
        public static SolidColorBrush OptionTrader_BG_Up = Brushes.Transparent;
        public static SolidColorBrush OptionTrader_BG_Down = Brushes.Transparent;
        /// <summary>
        /// In the eight-digit form the first pair is alpha, so "#88…" gives 0x88 = 136 of 255,
        /// which is about 53% opacity.
        /// </summary>
        public static SolidColorBrush OptionTrader_BG_UpperLimit = (SolidColorBrush)new BrushConverter().ConvertFromString("#88FF0000");
        public static SolidColorBrush OptionTrader_BG_LowerLimit = (SolidColorBrush)new BrushConverter().ConvertFromString("#88008000");
        public static SolidColorBrush OptionTrader_BG_UpperLimit_Highlight = (SolidColorBrush)new BrushConverter().ConvertFromString("#D0492D");
        public static SolidColorBrush OptionTrader_BG_LowerLimit_Highlight = (SolidColorBrush)new BrushConverter().ConvertFromString("#68AC4E");

        public static bool EnableDragChangePrice = false;

        public static TradingAccount LastTradingAccount = null;

        private static Dictionary<string, long> dict_upPrice = new Dictionary<string, long>();
        private static Dictionary<string, long> dict_downPrice = new Dictionary<string, long>();
        private static int[] status = { 3, 5, 7, 8, 10, 11, 12, 15, 18, 21, 22 };
        public static int capacity = 512;

        /// <summary>
        /// This is a ConcurrentDictionary rather than a plain Dictionary, so entries can be read
        /// and written from more than one thread, such as the report worker and the UI thread.
        /// </summary>
        public static ConcurrentDictionary<string, string> dict_SyncOrderQtyData = new ConcurrentDictionary<string, string>();
        #endregion

        #region 設定檔/商品檔相關

        public static DataGridColumnsView setting_win = null;
        #endregion

        private static Dictionary<string, string> dict_display_price = new Dictionary<string, string>();

        private static Dictionary<string, decimal> dict_symbol_ticksize = new Dictionary<string, decimal>();



    }

    //Thread
    internal class Worker_OnExecutionReportLite
    {
        private Thread _thread;
        private FlashOrderBoxLite view;
        /// <summary>
        /// A manual-reset event stays signaled once it is set, so every later zero-timeout check in
        /// Job sees the shutdown request.
        /// </summary>
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        /// <summary>
        /// Starts signaled, so the first pass of Job runs at once. An auto-reset event clears
        /// itself on each successful WaitOne, so every Resume allows exactly one more DequeueReport
        /// pass.
        /// </summary>
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        public Worker_OnExecutionReportLite(FlashOrderBoxLite v)
        {
            view = v;
        }
        /// <summary>
        /// This is a do-while loop, so after each wake DequeueReport runs before shutdown is
        /// checked. The check uses a zero timeout and never blocks.
        /// </summary>
        public void Job()
        {
            //execution report update
            do
            {
                // Blocks the worker here until Resume or Stop signals the event.
                _pauseEvent.WaitOne(Timeout.Infinite);
                view.DequeueReport();
            }
            while (!_shutdownEvent.WaitOne(0));
        }

        /// <summary>
        /// A new Thread is a foreground thread by default, so a worker that is never stopped keeps
        /// the process alive.
        /// </summary>
        public void Start()
        {
            _thread = new Thread(Job);
            _thread.Start();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }

        /// <summary>
        /// Shutdown is set before the pause event is released. The woken loop then makes one last
        /// DequeueReport pass, sees the shutdown, and exits. Join blocks the caller until that
        /// exit. _thread is only assigned in Start, so Stop must not come first.
        /// </summary>
        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
    }
}
