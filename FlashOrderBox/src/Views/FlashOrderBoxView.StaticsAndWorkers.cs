/*
 * Holds shared static state for the flash order view and two background worker classes. The state
 * covers service handles taken from the module, fixed text and background brushes, and per-key
 * caches for price changes, display prices and tick sizes. Each worker runs a loop on its own
 * thread. The loop waits on an auto-reset pause event and then calls one view method,
 * DequeueReport or CalcSpreadPositionQty, until the shutdown event is set. The caller must use
 * Start before Resume or Stop, because Stop joins the thread that Start creates.
 */
#region 引用命名空间

#region 系统命名空间

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

#endregion

#region 第三方命名空间

using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Mvvm;
using Puzzle.Predefine.Interfaces.Services.Order;

#endregion

#region 本地命名空间

using Xceed.Wpf.Toolkit;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Infrastructure;
using DataGridColumnsView = OrderTicket.Views.DataGridColumnsView;

#endregion

#endregion

namespace FlashOrderBox.Views
{
    /// <summary>
    /// FlashOrderBoxView.xaml 的交互逻辑
    /// </summary>
    public partial class FlashOrderBoxView : SimpleSymbolWidget
    {

        // 创建空INI文件,定义INI文件路径和名称(保留用户改动的设定)
    public static string user_setting_file = I4Framework.Prop.AppRootPath + "UserSetting.ini";
        /// <summary>
        /// Static readonly fields are read once, when the type is first used, so later changes to
        /// the FlashOrderBoxModule properties are not seen here.
        /// </summary>
        private static readonly Puzzle.Interfaces.Infrastructure.ICommonLogs commonLogs = FlashOrderBoxModule.CommonLogs;
        public static readonly Puzzle.Predefine.Interfaces.Services.Order.IOrderService TradeAPI = FlashOrderBoxModule.OrderService;
        private static readonly Puzzle.Predefine.Interfaces.Services.Order.IAccountService AccountAPI = FlashOrderBoxModule.AccountService;
        private static readonly Puzzle.Predefine.Interfaces.Services.Quote.IQuoteService QuoteAPI = FlashOrderBoxModule.QuoteService;
        public static string AppExtendedResources = I4Framework.Func.GetAppCommonProperty("AppExtendedResources", "").ToString();

        #region 属性
        //控制下单数量超出指定范围
        public static double max_multiplier = 1.05;

       
        //控制StopPrice类型
        public static int StopPriceType = 1;
        //买入类、卖出类、买价、卖价、对价均设为固定颜色并不区分盘感和自己的订单。顶部的line数值类型设置成定值，不再应用内核的配色方案。
        public static SolidColorBrush OM_FG_Par = I4Framework.Func.GetResource("DataGridFG", null) as SolidColorBrush;
        /// <summary>
        /// BrushConverter parses each hex string once, and every view that references these static
        /// brushes shares the same instance.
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
        /// The eight-digit strings include an alpha byte, so these limit backgrounds are partly
        /// transparent, while the six-digit ones are opaque.
        /// </summary>
        public static SolidColorBrush OptionTrader_BG_UpperLimit = (SolidColorBrush)new BrushConverter().ConvertFromString("#88FF0000");
        public static SolidColorBrush OptionTrader_BG_LowerLimit = (SolidColorBrush)new BrushConverter().ConvertFromString("#88008000");
        public static SolidColorBrush OptionTrader_BG_UpperLimit_Highlight = (SolidColorBrush)new BrushConverter().ConvertFromString("#D0492D");
        public static SolidColorBrush OptionTrader_BG_LowerLimit_Highlight = (SolidColorBrush)new BrushConverter().ConvertFromString("#68AC4E");

        public static bool EnableDragChangePrice = false;

        //上次报单账户(用于默认账户选中)
        public static TradingAccount LastTradingAccount = null;
        #endregion 属性

        //档位价格变化
        private static Dictionary<string, long> dict_upPrice = new Dictionary<string, long>();
        /// <summary>
        /// This map pairs with dict_upPrice under the same string keys and holds a long value per
        /// key for downward price changes.
        /// </summary>
        private static Dictionary<string, long> dict_downPrice = new Dictionary<string, long>();

        //区分报单状态图标
        private static int[] status = new int[] { 3, 5, 7, 8, 10, 11, 12, 15, 18, 21, 22 }; //Filled,Canceled,Rejected
    
        //自动下单页面报文
        public static int capacity = 512;
        /// <summary>
        /// A ConcurrentDictionary, unlike the plain Dictionary fields here, allows reads and writes
        /// from several threads without extra locking.
        /// </summary>
        public static ConcurrentDictionary<string, string> dict_SyncOrderQtyData = new ConcurrentDictionary<string, string>();

        //保留列设置内存
        public static DataGridColumnsView setting_win = null;

        //字母代码/百分比等非数字类价格转换为坐路下单可用价格
        //key = 交易所代码 + 商品代码 + 显示价格文字; value= 实际下单价
        private static Dictionary<string, string> dict_display_price = new Dictionary<string, string>();
        /// <summary>
        /// Caches a decimal tick size for each string key.
        /// </summary>
        private static Dictionary<string, decimal> dict_symbol_ticksize = new Dictionary<string, decimal>();
    }

    internal class Worker_OnExecutionReport
    {
        private Thread _thread;
        private FlashOrderBoxView view;
        /// <summary>
        /// Manual-reset, so once Stop sets it, every later loop check sees it and the signal stays
        /// on.
        /// </summary>
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        /// <summary>
        /// Starts signaled, so the first pass of Job runs right after Start without waiting for
        /// Resume.
        /// </summary>
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        public Worker_OnExecutionReport(FlashOrderBoxView v)
        {
            view = v;
        }

        public void Job()
        {
            do
            {
                // Auto-reset clears the signal as this wait returns. For example, if Resume is
                // called three times during one DequeueReport pass, they merge into a single
                // signal and produce only one more pass.
                _pauseEvent.WaitOne(Timeout.Infinite);
                // After Stop, this call still runs once more before the loop checks the shutdown
                // event.
                view.DequeueReport();

            } while (!_shutdownEvent.WaitOne(0));
        }

        public void Start()
        {
            _thread = new Thread(Job);
            // The thread is created as a foreground thread, so it keeps the process alive until
            // Stop ends the loop.
            _thread.Start();
        }
        public void Resume()
        {
            _pauseEvent.Set();
        }
        public void Stop()
        {
            // The shutdown signal is set first, so the loop condition is already true when the
            // pause signal wakes the thread.
            _shutdownEvent.Set();
            // This wakes a thread blocked in WaitOne. Without it, Join would wait forever on a
            // paused loop.
            _pauseEvent.Set();
            // Join blocks the caller until the final CalcSpreadPositionQty or DequeueReport pass
            // returns.
            _thread.Join();
        }
    }

    internal class Worker_CalcSpreadPositionQty
    {
        private Thread _thread;
        private FlashOrderBoxView view;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        public Worker_CalcSpreadPositionQty(FlashOrderBoxView v)
        {
            view = v;
        }

        /// <summary>
        /// Job uses the same wait-call-poll cycle as Worker_OnExecutionReport, but each pass calls
        /// CalcSpreadPositionQty instead.
        /// </summary>
        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                view.CalcSpreadPositionQty();

            } while (!_shutdownEvent.WaitOne(0));
        }

        public void Start()
        {
            _thread = new Thread(Job);
            _thread.Start();
        }
        public void Resume()
        {
            // Each call allows at most one more pass, and calls made while a pass is running merge
            // into one signal.
            _pauseEvent.Set();
        }
        public void Stop()
        {
            _shutdownEvent.Set();
            // This wakes the blocked loop so it can see the shutdown signal and exit after one
            // last pass.
            _pauseEvent.Set();
            _thread.Join();
        }
    }
}
