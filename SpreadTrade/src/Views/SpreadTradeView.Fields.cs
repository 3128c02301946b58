/*
 * Holds the spread ladder's shared state and builds the view. The constructor creates the controls
 * and binds the trade view model and the selected account. It hands the grid its row collection,
 * then subscribes to keypad changes, the symbol-change bus, quote and report events, the close
 * timer and the ChangeSpreadSymbol message. ChangeSize keeps the number of ladder rows equal to
 * what the grid's height holds and refills them around the current centre price. The report,
 * working-quantity and merge-price maps are filled and read by the class's handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using I4Framework;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Interfaces.Infrastructure;
using SpreadTrade.DataModels;

namespace SpreadTrade.Views
{
    /// <summary>
    /// The state of the spread ladder that the other parts of this class read, and its constructor.
    /// </summary>
    public partial class SpreadTradeView : SimpleSymbolWidget
    {
        /// <summary>
        /// Win32 INI reader: copies the value of key in section of filePath into the buffer, or def
        /// when the key is absent, and returns the number of characters copied. This overload takes
        /// a char array.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string def, char[] returnBuffer, int size, string filePath);

        /// <summary>
        /// Same call with a StringBuilder buffer, whose capacity should be at least size.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder returnBuffer, int size, string filePath);

        private SpreadTradeViewModel viewModel;
        /// <summary>
        /// The constructor binds border_position to this instance, so replacing the object would
        /// leave the border showing the old one; AccountDataClear resets it in place.
        /// </summary>
        public AccountDataViewModel SelectedAccount = new AccountDataViewModel();
        public ObservableCollection<AccountData> accountDatas = new ObservableCollection<AccountData>();
        private TradingAccount m_tradingAccount;
        private readonly ReportHelper reportHelper = new ReportHelper();
        private LayoutSave layoutSave = new LayoutSave();
        private IEventPlatform changeSymbolPlatform;

        /// <summary>
        /// The spreads defined in the spread editor: one section per spread GUID, in the folder of
        /// the entry program.
        /// </summary>
        private readonly string file = new FileInfo(Assembly.GetEntryAssembly().Location).Directory.FullName + "\\OrderSpread.ini";
        /// <summary>
        /// Joined without a separator, so Prop.AppRootPath must already end in one.
        /// </summary>
        private readonly string user_setting_file = Prop.AppRootPath + "UserSetting.ini";
        private readonly string user_setting_section = "SpreadTrade";

        private string SpreadGuid = "";
        private string SpreadName = "";
        private string m_symbol = "";
        private string temp_symbol = "";
        private string m_setting = "";
        private bool SyncSymbol = false;
        private int IsHOT = 0;
        /// <summary>
        /// Shown as the view's Tag until a symbol is chosen.
        /// </summary>
        private readonly string NoSymbolString = "Select Symbol";
        public string m_broker = "";
        public string m_account = "";

        private bool isLoaded = false;
        private bool isFirstLoaded = false;
        private bool isResetData = false;
        private bool isDisposed = false;

        /// <summary>
        /// Read once, at construction; SettingFontSize turns this text into m_fontSize.
        /// </summary>
        private readonly string FastOrderBox_DataGridFontSize = Func.GetAppCommonProperty("FastOrderBox_DataGridFontSize", "9pt").ToString();
        private readonly string FastOrderBox_DataGridMouseMoveFontSize = Func.GetAppCommonProperty("FastOrderBox_DataGridMouseMoveFontSize", "0.75pt").ToString();
        /// <summary>
        /// Device-independent units; 12 matches the default "9pt", since 9 × 96 / 72 = 12.
        /// </summary>
        private double m_fontSize = 12;
        /// <summary>
        /// The row height that ChangeSize divides the grid height by when it counts rows.
        /// </summary>
        private double m_rowHeight = 21;
        private int highlightdigit = 1;
        private int WheelScrollLine = 2;
        private double change_offset = 50;
        public int IncrementQty = 1;

        /// <summary>"0" marks the best bid and ask, "1" the book levels holding at least
        /// MarketHighlightFilter, "2" every book level.</summary>
        private string MarketHighlightType = "0";
        private int MarketHighlightFilter = 1;
        private string MarketNoteType = "0";

        private long last_centerLinePrice = 0;
        private int m_PriceVolMax = 0;
        private int m_PricebyVolMax = 0;
        private DateTime yesterdayDate = new DateTime(2000, 1, 1);
        private bool bOnOrder = false;
        private bool bUnderOrder = false;
        private bool bPriceUp = false;
        private bool bPriceDown = false;
        private QuoteDataViewModel m_data;
        private readonly Dictionary<string, QuoteData> saveQuoteData = new Dictionary<string, QuoteData>();

        private readonly List<SpreadReport> list_all_report = new List<SpreadReport>();
        private readonly List<SpreadReport> tempReportList = new List<SpreadReport>();
        private readonly Dictionary<string, SpreadReport> reportMap = new Dictionary<string, SpreadReport>();
        /// <summary>"account,broker,symbol" -> price text -> report id -> report.</summary>
        public Dictionary<string, Dictionary<string, Dictionary<string, ExecutionReport>>> reportMapbyPrice = new Dictionary<string, Dictionary<string, Dictionary<string, ExecutionReport>>>();
        /// <summary>"account,symbol" -> price text -> quantity of the working orders.</summary>
        private readonly Dictionary<string, Dictionary<string, int>> mapBuyQty = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// Same keys and shape as mapBuyQty.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, int>> mapSellQty = new Dictionary<string, Dictionary<string, int>>();
        private readonly Dictionary<decimal, List<decimal>> dict_bid_merge_price = new Dictionary<decimal, List<decimal>>();
        private readonly Dictionary<decimal, List<decimal>> dict_ask_merge_price = new Dictionary<decimal, List<decimal>>();
        private readonly Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();

        /// <summary>The price under the pointer in a report cell, and its side (1 buy, 2 sell).</summary>
        public string strRpWinPrice = "";
        private int nRpSide = 0;
        public ChangeOrderWindow changeOrderWin;
        public string changeVolumePrice = "";
        public bool enableChangeBuyVolume = false;
        public bool enableChangeSellVolume = false;

        private readonly List<MenuItem> list_menuItem = new List<MenuItem>();
        private readonly ContextMenu menu_buy_market = new ContextMenu();
        private readonly ContextMenu menu_sell_market = new ContextMenu();
        /// <summary>
        /// Ticks every 0.3 s once started; the constructor attaches Close_timer_Tick to it.
        /// </summary>
        private readonly DispatcherTimer close_timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(0.3) };

        public SpreadTradeView()
        {
            // Must run first, because it creates border_position, myDataGrid and the preset
            // buttons that the following lines and handlers use.
            InitializeComponent();

            viewModel = new SpreadTradeViewModel();
            DataContext = viewModel;
            border_position.DataContext = SelectedAccount;
            // The grid shows QuoteDataGridItemsSource directly, so ChangeSize adds and removes
            // rows on that same collection.
            myDataGrid.ItemsSource = QuoteDataGridItemsSource;
            Tag = NoSymbolString;

            // The preset buttons' captions follow the keypad's set/add mode.
            viewModel.NumberSetterControlViewModel.PropertyChanged += ViewModel_PropertyChanged;
            // Read as text, with "0" as the default when the setting is absent.
            SpreadTrade_AutoCenterPrice = Func.GetAppCommonProperty("SpreadTrade_AutoCenterPrice", "0").ToString();

            // Subscribed while symbols are synchronised (EventPlatformChannel_SetSyncSymbol).
            changeSymbolPlatform = EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.ChangeSymbol);

            // The quote, greeks, spread report and spread position handlers that Dispose detaches.
            SubscriptionEvent();

            // Only attached here; a DispatcherTimer does not tick until it is started.
            close_timer.Tick += Close_timer_Tick;

            // A spread picked elsewhere arrives on the bus (OnFrameworkMessageEx).
            Func.RegisterMessage(this, "ChangeSpreadSymbol");
        }

        /// <summary>
        /// Reacts only to changes of NumberSetterOperatingType. isset is true in Set mode, and each
        /// of the six preset buttons passes its current caption and the mode to
        /// CheckNumberButtonContent, then takes the caption it returns.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NumberSetterOperatingType")
            {
                bool isset = viewModel.NumberSetterControlViewModel.NumberSetterOperatingType == NumberSetterOperatingTypeEnum.Set;
                btn_1.Content = CheckNumberButtonContent(isset, btn_1.Content);
                btn_5.Content = CheckNumberButtonContent(isset, btn_5.Content);
                btn_10.Content = CheckNumberButtonContent(isset, btn_10.Content);
                btn_20.Content = CheckNumberButtonContent(isset, btn_20.Content);
                btn_50.Content = CheckNumberButtonContent(isset, btn_50.Content);
                btn_100.Content = CheckNumberButtonContent(isset, btn_100.Content);
            }
        }

        /// <summary>
        /// FontSizeConverter reads unit suffixes such as "pt", so "9pt" becomes 12.
        /// </summary>
        private void SettingFontSize()
        {
            m_fontSize = (double)new System.Windows.FontSizeConverter().ConvertFrom(FastOrderBox_DataGridFontSize);
        }

        /// <summary>
        /// Fits the number of ladder rows to the grid's new height (the count ResetData computes),
        /// adding rows like ResetData's or dropping the last ones, and refills the ladder when it
        /// already has a centre.
        /// </summary>
        private void ChangeSize()
        {
            try
            {
                // Skips the work until the first load is done and the grid has a real height;
                // before layout, ActualHeight is 0.
                if (!isFirstLoaded || myDataGrid.ActualHeight <= 0)
                {
                    return;
                }
                // count is Round((H − 10) / rowHeight) when H is an exact multiple of the row
                // height, and one more otherwise, so a partly visible row is filled too. With
                // rowHeight 21, H = 210 gives Round(9.52) = 10 rows, and H = 200 gives Round(9.05)
                // + 1 = 10. Math.Round rounds midpoints to even by default.
                int count;
                if (myDataGrid.ActualHeight % m_rowHeight == 0)
                {
                    count = (int)(Math.Round((myDataGrid.ActualHeight - 10) / m_rowHeight) - 1) + 1;
                }
                else
                {
                    count = (int)(Math.Round((myDataGrid.ActualHeight - 10) / m_rowHeight) - 1) + 2;
                }
                // A count of zero or less leaves the rows untouched.
                if (count == QuoteDataGridItemsSource.Count || count <= 0)
                {
                    return;
                }
                // Surplus rows come off the end of the list; the first rows are kept.
                while (QuoteDataGridItemsSource.Count > count)
                {
                    QuoteDataGridItemsSource.RemoveAt(QuoteDataGridItemsSource.Count - 1);
                }
                while (QuoteDataGridItemsSource.Count < count)
                {
                    // PriceLong starts at long.MinValue, the value that nCenterPrice is tested
                    // against below for "no centre", so a new row holds no price until the ladder
                    // is refilled.
                    QuoteDataViewModel newItem = new QuoteDataViewModel
                    {
                        Color_Bid = 3,
                        Color_Ask = 1,
                        Color_TBid = 19,
                        Font_Size = m_fontSize,
                        Color_TAsk = 18,
                        Highlightdigit = highlightdigit,
                        Symbol = SubedSymbol,
                        Price = "",
                        PriceLong = long.MinValue
                    };
                    newItem.ini();
                    QuoteDataGridItemsSource.Add(newItem);
                }
                // Kept equal to the row count after every resize.
                nGridDataCount = QuoteDataGridItemsSource.Count;
                // Refilled only when a centre price exists and a symbol is subscribed; otherwise
                // new rows stay blank. The calls run in order: prices around nCenterPrice,
                // quantities, book, colours, then the grid.
                if (nCenterPrice != long.MinValue && !string.IsNullOrEmpty(SubedSymbol))
                {
                    UpdateListPriceUnit(nCenterPrice, SubedSymbol);
                    UpdateListQty();
                    UpdateBidAskList(SubedSymbol, AskPriceVolume, BidPriceVolume);
                    UpdateListColor(false);
                    UpdateBidAskGrid();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the resize stops there; rows already added or removed stay
                // as they are.
                commonLogs.Error(this, ex);
            }
        }
    }
}
