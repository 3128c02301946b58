/*
 * Holds the shared state of a partial WPF view: event platforms, view models bound to its grids,
 * order and symbol objects, workers, timers, context-menu items, cached price, quantity and volume
 * values, and a set of flags that the other parts of the class read and write. The public
 * view-model fields start as new instances, so they are never null before other code assigns them.
 * It also gives one local-time helper and two Win32 readers of INI-file values.
 */
using FlashOrderBox.DataModels;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services;
using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// The fields and small helpers of FlashOrderBoxView that the other files of the view use.
    /// </summary>
    public partial class FlashOrderBoxView
    {
        /// <summary>Tag of a box that has no symbol yet.</summary>
        const string NoSymbolString = "FlashOrderBox";

        IEventPlatformFactory eventPlatformFactory;
        IEventPlatform changeSymbolPlatform;
        IEventPlatform orderTypeMatrixPlatform;
        IEventPlatform SendStatisticsDataPlatform;
        IGobalSetting _gobalSetting;

        public FlashOrderBoxViewModel viewModel;
        /// <summary>
        /// Created with the view, so code that runs before loading can bind to or read these
        /// without a null check.
        /// </summary>
        public OrderSettingViewModel OrderSetting = new OrderSettingViewModel();
        public QuoteSummaryDataViewModel QuoteSummary = new QuoteSummaryDataViewModel("");
        public AccountDataViewModel SelectedAccount = new AccountDataViewModel();
        public ObservableCollection<QuoteDataViewModel> QuoteDataGridItemsSource = new ObservableCollection<QuoteDataViewModel>();
        /// <summary>The selected ladder row.</summary>
        QuoteDataViewModel m_data;
        public ChangeOrderWindow changeOrderWin;

        TradingAccount m_tradingAccount;
        TradingAccount preference_tradingAccount;
        SymbolInfoBase m_symbolInfoBase;
        SymbolInfoBase temp_symbolInfoBase;
        public SpreadFlashOrderBoxView spreadFlashOrderBoxView;
        Worker_OnExecutionReport worker_report;
        Worker_CalcSpreadPositionQty worker_CalcSpreadPositionQty;
        System.Threading.Timer setColumnWidthTimer_position;
        System.Threading.Timer setColumnWidthTimer_quote;
        System.Threading.Timer timer;
        MenuItem item_autoCenterPrice;
        MenuItem item_DoAutoCenterPriceWhenCursorInGrid;
        MenuItem item_DoNotAutoCenterPriceWhenCursorInGrid;
        MenuItem item_ShowGroupAccountSetting;
        /// <summary>
        /// Starts as the vertical scroll cursor.
        /// </summary>
        Cursor Cursor_self = Cursors.ScrollNS;

        /// <summary>The layout string last set or saved.</summary>
        string m_setting = "";
        string this_tag;
        decimal m_price;
        /// <summary>
        /// Starts at 0.01 and holds a price step.
        /// </summary>
        decimal ticksize = 0.01M;
        decimal ChangeOrderPrice;
        decimal SpreadStrike;
        int m_qty;
        int IsHOT;
        int nRpSide;
        int compressLevel;
        int spread_pnl_mode;
        int ATM_Strategy2_TriggerPriceType;
        int m_nCenter;
        int nGridDataCount_old;
        /// <summary>
        /// Several counters are declared on one line each; they start at zero like every other
        /// numeric field here.
        /// </summary>
        int m_MarketMax, m_PriceVolMax, m_PricebyVolMax;
        int max_vol, max_askVol, max_bidVol;
        long ask_p_max, ask_p_min, bid_p_max, bid_p_min;
        long m_askQuantity, m_bidQuantity, m_tradeVolume, tradingQuantity;
        int m_flagOfBuySell;
        int tradeVolume;
        public bool IsSpread;
        public bool enableChangeBuyVolume;
        public bool enableChangeSellVolume;
        bool bPriceUp;
        /// <summary>0 copies, 1 multiplies the order quantity.</summary>
        int iCopyOrMultiple;
        string m_query_param;
        /// <summary>
        /// IsTAS, bNotYetSetPriceList and isFirstLoaded are the only flags that start true; every
        /// other bool field starts false.
        /// </summary>
        bool IsTAS = true;
        bool SyncSymbol;
        bool alreadyResetData;
        bool bNotYetSetPriceList = true;
        bool bOnOrder;
        bool bPriceDown;
        bool bRestData2;
        bool bUnderOrder;
        bool enableChangePrice;
        bool isColumnHeader;
        bool isDisposed;
        bool isFirstLoaded = true;
        bool isLoaded;
        bool isResetData;
        bool mouseInDataGrid;

        /// <summary>
        /// Every read of the current local time goes through this one method.
        /// </summary>
        DateTime GetTimeNow()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// CharSet.Unicode binds the wide-character export and passes strings as UTF-16; the return
        /// value is the count of characters copied into retVal, not counting the terminator.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// The char[] overload lets the caller receive a buffer of several null-separated names,
        /// which a StringBuilder would cut at the first null.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        static extern int GetPrivateProfileString(string section, string key, string defaultValue, char[] retVal, int size, string filePath);
    }
}
