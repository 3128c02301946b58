/*
 * Holds the instance and static state of the RenneTix quote service and sets it up. The static
 * constructor creates every shared static collection. It then reads display settings from
 * permanent data, with UserSetting.ini able to override them, and writes the result into the
 * global setting object. Those settings also change the IV and Delta decimal precision, and the
 * static constructor loads the Python index list. Each instance constructor resolves its logger
 * and event factories through the service locator and starts the three shared background workers
 * if they do not exist yet. It then subscribes to the event channels and starts a ten-minute timer
 * that clears the price-conversion caches at fixed hours of the day. Symbol lookups go through
 * GetInfo, which turns any lookup failure into a logged warning and an empty result.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using CommonServiceLocator;
using I4Framework;
using Newtonsoft.Json;
using Prism.Ioc;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using TCoreAPI;
using TCQuoteWrapperAPILib;
using Func = I4Framework.Func;

#endregion

namespace RenneTix
{
    public partial class RenneTix : ISymbolInfoService, IQuoteService
    {
        private readonly object serviceReadyEventLock = new object();
        //期货商品商品对应的ATM近月symbol
        private Dictionary<string, string> dict_fut_product_hot = new Dictionary<string, string>();
        private Dictionary<string, string> dict_fut_product_hot2 = new Dictionary<string, string>();
        // 期权报价回传标准symbol作为key,原始symbol列表用作value
        private Dictionary<string, List<string>> dict_symbolKey_symbol = new Dictionary<string, List<string>>();

        /// <summary>
        /// Wraps Util.GetInstrumentInfo so that no exception reaches the caller. Any failure is
        /// logged as a warning together with its stack trace, and a freshly constructed
        /// InstrumentInfo is returned instead. GetUnderlying and GetUnderlyingF therefore never
        /// throw from the lookup; on failure they return whatever default value the empty
        /// InstrumentInfo holds.
        /// </summary>
        Util.InstrumentInfo GetInfo(string symbol)
        {
            try
            {
                return Util.GetInstrumentInfo(symbol);
            }
            catch (Exception ex)
            {
                _logManager.Warn(nameof(ISymbolInfoService) + ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return new Util.InstrumentInfo();
        }

        #region ISymbolInfoService
        /// <summary>
        /// The lookup runs fresh on every call and nothing is cached here, so a symbol that failed
        /// once is tried again the next time.
        /// </summary>
        public string GetUnderlying(string symbol) => GetInfo(symbol).Underlying;
        public string GetUnderlyingF(string symbol) => GetInfo(symbol).Underlying_F;
        #endregion

        #region IInstrumentInfoService
        /// <summary>
        /// Passes the five filters unchanged to the quote API. The raw result goes through GetRows
        /// and then GetRowData, which shape it into string pairs for the caller.
        /// </summary>
        public IEnumerable<global::System.Tuple<string, string>> GetClassifications(string Classify, string Exchange, string Symbol, string Month, string CallPut) => GetRowData(GetRows(_quoteApi.GetSymbolClassifications(Classify, Exchange, Symbol, Month, CallPut)));
        #endregion

        /// <summary>
        /// Ten fixed names built from the HOT, HOT2, QUT and QUT2 keywords with the iv, cskew and
        /// pskew suffixes. Only the HOT keywords appear with an iv suffix.
        /// </summary>
        private string[] ogs_symbols = new[]
                                                {
                                                    "HOT.iv",
                                                    "HOT2.iv",
                                                    "HOT.cskew",
                                                    "HOT2.cskew",
                                                    "HOT.pskew",
                                                    "HOT2.pskew",
                                                    "QUT.cskew",
                                                    "QUT2.cskew",
                                                    "QUT.pskew",
                                                    "QUT2.pskew"
                                                };

        #region IQuoteService成员

        /// <summary>
        /// Resolves the factory lazily on first access and keeps it in _eventPlatformFactory for
        /// later calls. The instance constructor reads this property, so the factory is normally
        /// resolved while the object is being built. The null check is not locked.
        /// </summary>
        private IEventPlatformFactory EventPlatformFactory
        {
            get
            {
                if (null == _eventPlatformFactory)
                {
                    _eventPlatformFactory = ServiceLocator.Current.GetInstance<IEventPlatformFactory>();
                }
                return _eventPlatformFactory;
            }
        }

        private readonly char[] __delim = { ':' };
        /// <summary>
        /// Each instance gets its own GUID. The constructor derives _shortID from it, and the GUID
        /// is passed to SetWorkSetAndStore.
        /// </summary>
        private string _serviceGUID = Guid.NewGuid().ToString();
        private string _shortID = string.Empty;

        private Dictionary<string, string> _dctQryPrtSym = new Dictionary<string, string>();

        private Dictionary<string, Dictionary<string, List<decimal>>> _dctSubQuotePrtRef =
            new Dictionary<string, Dictionary<string, List<decimal>>>();

        private System.Threading.ReaderWriterLock _QryPrtByRefLock = new System.Threading.ReaderWriterLock();

        private Dictionary<string, List<ATMbyRef>> _dctSubQuoteCPQtyPrt = new Dictionary<string, List<ATMbyRef>>();

        private System.Threading.ReaderWriterLock _SubQuoteCPQtyPrtLock = new System.Threading.ReaderWriterLock();

        /// <summary>
        /// ClearPriceMap empties this dictionary, together with dict_longToPriceAllDigit and
        /// _convertDict_, whenever the clock passes 8, 12 or 20 o'clock.
        /// </summary>
        private ConcurrentDictionary<string, Dictionary<long, string>> _dctConvertToDsp = new ConcurrentDictionary<string, Dictionary<long, string>>();

        private ConcurrentDictionary<string, string> _dctGreeksConvertToDsp = new ConcurrentDictionary<string, string>();

        // key行情的symbol，value行情ObjValue
        private Dictionary<string, QuoteData> _dctQuoteData = new Dictionary<string, QuoteData>();
        private Dictionary<string, GreeksData> _dctGreeksData = new Dictionary<string, GreeksData>();

        // key: symbol对应订阅的行情结果     value: 订阅次数
        private Dictionary<string, int> _dctSubQuoteCount = new Dictionary<string, int>();
        private Dictionary<string, int> _dctSubGreeksCount = new Dictionary<string, int>();
        //大尺寸商品实际订阅情况
        private ConcurrentDictionary<string, string> _dctSubcribeGreeks = new ConcurrentDictionary<string, string>();
        private string[] GreeksMultiple100 = new[] { "ImpVol", "PreImpVol", "MIV", "CPIV", "YCloseImpVol", "VIX", "Delta", "BIV", "SIV", "RealLR", "IV-Open", "IV-High", "IV-Low", "IV-AVG" };
        public event Action<string, QuoteData> OnQuoteData;
        public event Action<string, GreeksData> OnGreeksData;
        public event Action<string, string, QuoteData> OnSnapshotQuoteData;
        public event Action<string, string, GreeksData> OnSnapshotGreeksData;
        public event Action<string, string> OnSnapshotSymbolList;
        public event Action<string, UserDefineData> OnUserDefineData;
        public event Action<string, int, int, int, string> On1SecData;
        public event Action<string, int, int, int> OnMatchListData;
        public event Action<string, int, int, int> OnPriceListData;
        public event Action<string, int, int, int, string> OnMinKData;
        public event Action<string, int, int, int> OnDayKData;
        public event Action<string, int, int, int> OnDayIvData;
        public event Action<string, int, int, int> OnDayPCRatioData;
        public event Action<string, int, int, int, string> OnMinGreeksData;
        public event Action<string, int, int, int> OnDayGreeksData;
        public event Action<string, int, int, int, string> OnMinIvData;
        public event Action<string, int, int, int, string> OnMinPCRatioData;
        public event Action<string, int, int, int> OnHistoryTickData;
        public event Action<string, int, int, int, string> On1SecGreeksData;
        public event Action<string, int, int, int, string> On1SecIvData;
        public event Action<string, long, long, int> OnSmileData;
        public event Action<string, long, long, int> OnDaySmileData;

        public event Action<string> OnSubSecurityClear;
        public event Action<string, int, string, object> OnSetTopic;
        public event Action OnInitialized;
        #endregion

        /// <summary>
        /// Runs once per AppDomain, before the type is first used. Every static collection is
        /// created before the try block, so they exist even when the configuration part below
        /// throws. If that part fails, the precision fields keep their defaults (IV 2, Delta 4) and
        /// the global setting object is left untouched.
        /// </summary>
        static RenneTix()
        {
            // The system name is stored lower-cased, so any later comparison against it has to use
            // lower-case text.
            TCSystemName = Func.GetAppGlobalPermanentData(GET_SYSTEMNAME, "", false).ToLower();
            VersionType = Func.GetAppGlobalPermanentData("VersionType", "", false);
            readerWriterLockSlim = new ReaderWriterLockSlim();
            virtualKeywords = new HashSet<string> { "HOT", "HOT1", "HOT2" };
            indexKeywords = new HashSet<string> { "FutIndex00", "FutIndex01", "FutIndex02" };
            symbolTypeExchangeInfosMap = new Dictionary<SymbolType, HashSet<ExchangeInfo>>();
            classifyExchangeInfosMap = new Dictionary<string, HashSet<ExchangeInfo>>();
            symbolTypeClassInfosMap = new Dictionary<SymbolType, HashSet<ClassTypeInfo>>();
            exchangeCodeClassInfosMap = new ConcurrentDictionary<string, ClassTypeInfo>();
            symbolClassInfoMap = new Dictionary<string, ClassTypeInfo>();
            allSymbolMap = new Dictionary<string, SymbolInfoBase>();
            hotMonthHashSet = new HashSet<string>();
            adjDictionary = new Dictionary<string, string>();
            TCORE_ROWS_SPLIT_CHAR = "|";
            TCORE_COLUMNS_SPLIT_CHAR = ",";
            TCORE_SYMBOL_SPLIT_CHAR = ".";
            TCoreSymbolSplitCharArray = new[] { TCORE_SYMBOL_SPLIT_CHAR };
            TCoreRowsSplitCharArray = new[] { TCORE_ROWS_SPLIT_CHAR };
            TCoreColumnsSplitCharArray = new[] { TCORE_COLUMNS_SPLIT_CHAR };
            symbolInfoUpdateEventPlatform = null;
            // The \D+ part is greedy and also matches dots. For example, "TC.F.XYZ.ABC.2406"
            // matches as "TC.F.XYZ.ABC.", because the match runs up to the last dot before the
            // first digit.
            exchangeRegex = new Regex("TC\\.[SFO]\\.\\D+\\.");
            // The pattern is not anchored, so it finds a prefix such as "TC.O." anywhere in the
            // string.
            symbolCodeRegex = new Regex("TC[.][F|O|S][.]");
            _xmlAppInfo_ = null;
            _xmlPermanentData_ = null;
            _connectType_ = 0;
            _quoteApi = null;
            _isConnected = false;
            _nLoginType = 0;
            // ClearPriceMap holds the writer side of this lock while it clears _convertDict_.
            _coverterLock_ = new System.Threading.ReaderWriterLock();
            _convertDict_ = new Dictionary<string, decimal>();
            m_mapHoliday = new ConcurrentDictionary<string, bool>();
            dataParam = null;
            _QuoteUpdateDicct_ = new ConcurrentDictionary<string, List<string>>();
            _GreeksUpdateDicct_ = new ConcurrentDictionary<string, string>();
            list_PyIndex = new List<string>();
            SubUnsubQueue = new ConcurrentQueue<QueueObject>();
            worker = null;
            qUptWorker = null;
            gkUptWorker = null;
            grkUptQueue = new List<string>();
            grkUptToObj = new ConcurrentDictionary<string, object>();
            grkUptModified = new Dictionary<string, List<string>>();
            quoteUptToObj = new ConcurrentDictionary<string, object>();
            quoteUptModified = new Dictionary<string, List<string>>();
            quoteSymbolToType = new ConcurrentDictionary<string, int>();
            queueTimeAndSalesItem = new ConcurrentQueue<TimeAndSalesItem>();
            queueTechanicalAnalysisItem = new ConcurrentQueue<TechanicalAnalysisItem>();
            // These are the default numbers of decimal places for each greek type. The
            // configuration below can change only two of them: frac_IV and frac_Delta.
            frac_Greeks = 4;
            frac_Delta = 4;
            frac_Gamma = 4;
            frac_Theta = 4;
            frac_Vega = 4;
            frac_Rho = 4;
            frac_IV = 2;
            frac_TV = 4;
            dict_ProductCurrency = new Dictionary<string, string>();
            isReachMaxSubCount = false;
            quoteQueueU = new ConcurrentQueue<string>();
            quoteObjU = new ConcurrentDictionary<string, object>();
            qSymbolToTypeU = new ConcurrentDictionary<string, int>();
            qOptUpdField = new ConcurrentDictionary<string, Dictionary<int, int>>();
            grkQueueU = new ConcurrentQueue<string>();
            grkObjU = new ConcurrentDictionary<string, object>();
            grkGreeksUpdField = new ConcurrentDictionary<string, Dictionary<string, string>>();
            try
            {
                // The permanent-data file is looked up three directory levels above the
                // application base directory, and the app-info file one level above it. If the
                // folder tree is shallower than that, the ?. chain passes null as the folder to
                // XmlDictionary.
                DirectoryInfo baseDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                _xmlPermanentData_ = new XmlDictionary(baseDir?.Parent?.Parent?.Parent?.FullName, PERMENENTDATA_FILE_NAME, PROPERTY_ENTRY);
                string appInfoDir = baseDir?.Parent?.FullName;
                _xmlAppInfo_ = new XmlDictionary(appInfoDir, APPINFO_FILE_NAME, PROPERTY_ENTRY);
                // ServiceLocator.Current must already be configured when this type is first
                // touched. If it is not, the exception lands in the catch below, and neither the
                // display settings nor the Python index list are loaded.
                symbolInfoUpdateEventPlatform = ServiceLocator.Current.GetInstance<IEventPlatformFactory>().FetchEventPlatform(EventPlatformChannelEnum.SymbolInfoUpdate);
                _gobalSetting = ServiceLocator.Current.GetInstance<IGobalSetting>();

                // Each of these four settings defaults to "0" when permanent data has no entry.
                // The values in UserSetting.ini, read below, can override them.
                string leftDayType = Func.GetAppGlobalPermanentData("LeftDayType", "0", false);
                string ivDisplayType = Func.GetAppGlobalPermanentData("IVDisplayType", "0", false);
                string deltaDisplayType = Func.GetAppGlobalPermanentData("DeltaDisplayType", "0", false);
                string atmStraddleDisplayType = Func.GetAppGlobalPermanentData("ATMStraddleDisplayType", "0", false);

                string userSettingPath = Prop.AppGlobalRootPath + "UserSetting.ini";
                if (File.Exists(userSettingPath))
                {
                    string iniLeftDayType = Util.ReadString("Common", "LeftDayType", null, userSettingPath, "utf-8", 1024);
                    string iniIVDisplayType = Util.ReadString("Common", "IVDisplayType", null, userSettingPath, "utf-8", 1024);
                    string iniDeltaDisplayType = Util.ReadString("Common", "DeltaDisplayType", null, userSettingPath, "utf-8", 1024);
                    string iniATMStraddleDisplayType = Util.ReadString("Common", "ATMStraddleDisplayType", null, userSettingPath, "utf-8", 1024);

                    // LeftDayType is handled differently from the other three settings. Whenever
                    // the ini file exists, its value replaces the permanent-data value, even when
                    // the ini has no entry. For example, permanent data "1" with no ini entry
                    // gives "", which then becomes 2. The other three settings are overridden only
                    // by a non-empty ini value.
                    leftDayType = string.IsNullOrEmpty(iniLeftDayType) ? "" : iniLeftDayType;
                    if (!string.IsNullOrEmpty(iniIVDisplayType))
                    {
                        ivDisplayType = iniIVDisplayType;
                    }
                    if (!string.IsNullOrEmpty(iniDeltaDisplayType))
                    {
                        deltaDisplayType = iniDeltaDisplayType;
                    }
                    if (!string.IsNullOrEmpty(iniATMStraddleDisplayType))
                    {
                        atmStraddleDisplayType = iniATMStraddleDisplayType;
                    }
                }

                // An empty value and an unparsable one both give 2. For example, "" gives 2, "abc"
                // gives 2 and "0" gives 0.
                if (leftDayType == "")
                {
                    _gobalSetting.LeftDayType = 2;
                }
                else
                {
                    int parsedLeftDayType;
                    _gobalSetting.LeftDayType = int.TryParse(leftDayType, out parsedLeftDayType) ? parsedLeftDayType : 2;
                }
                // Any text other than exactly "0" sets the flag to 1, including "" and "2". A
                // value of "0" sets nothing, so the setting keeps whatever value the global
                // setting object already had.
                if (ivDisplayType != "0")
                {
                    _gobalSetting.IVDisplayType = 1;
                }
                if (deltaDisplayType != "0")
                {
                    _gobalSetting.DeltaDisplayType = 1;
                }
                if (atmStraddleDisplayType != "0")
                {
                    _gobalSetting.ATMStraddleDisplayType = 1;
                }
                // This tests the global setting rather than the local string, so a 1 already
                // stored there also changes the precision. IV goes from 2 to 4 decimals and Delta
                // from 4 to 2.
                if (_gobalSetting.IVDisplayType == 1)
                {
                    frac_IV = 4;
                }
                if (_gobalSetting.DeltaDisplayType == 1)
                {
                    frac_Delta = 2;
                }
                // Runs only if every step above succeeded, because an earlier exception skips
                // straight to the catch.
                LoadPyIndex();
            }
            catch (Exception ex)
            {
                // Only Trace is used here, because the instance logger does not exist yet in
                // static construction.
                Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reads the key INDEX in section INDEX as a '|'-separated list of key names. It then reads
        /// each of those keys from the same section, splits the value on '|' and stores every part
        /// with an "I0_" prefix. For example, INDEX=A|B, A=X|Y and an empty B add I0_X and I0_Y.
        /// Duplicates are kept, and any exception is swallowed, leaving whatever was added before
        /// the error.
        /// </summary>
        private static void LoadPyIndex()
        {
            try
            {
                string pyIndexPath = Prop.AppGlobalRootPath + "PythonIndex.ini";
                if (File.Exists(pyIndexPath))
                {
                    foreach (string section in Util.ReadString("INDEX", "INDEX", "", pyIndexPath, "utf-8", 2048).Split('|'))
                    {
                        string indexes = Util.ReadString("INDEX", section, "", pyIndexPath, "utf-8", 2048);
                        if (!string.IsNullOrEmpty(indexes))
                        {
                            foreach (string index in indexes.Split('|'))
                            {
                                list_PyIndex.Add("I0_" + index);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Holds the time of the last timer check. ClearPriceMap compares this to the current time
        /// to see whether a cut-over hour has passed.
        /// </summary>
        private DateTime clear_time = DateTime.Now;

        //U1秒数据，以Symbol为Key存储
        private Dictionary<string, TimeAndSales> dict_HistoryTickData = new Dictionary<string, TimeAndSales>();
        private Dictionary<string, TimeAndSales> dict_matchListData = new Dictionary<string, TimeAndSales>();
        private Dictionary<string, Tuple<PriceByVolume, PriceByVolumeItem>> dict_priceListData = new Dictionary<string, Tuple<PriceByVolume, PriceByVolumeItem>>();

        // 走马灯
        private Dictionary<string, TimeAndSales> dict_SecGreeks = new Dictionary<string, TimeAndSales>();
        private Dictionary<string, TimeAndSales> dict_SecIv = new Dictionary<string, TimeAndSales>();

        // k线数据
        private Dictionary<string, TechanicalAnalysis> dict_minK = new Dictionary<string, TechanicalAnalysis>();
        private Dictionary<string, TechanicalAnalysis> dict_minGreeks = new Dictionary<string, TechanicalAnalysis>();
        private Dictionary<string, TechanicalAnalysis> dict_minIv = new Dictionary<string, TechanicalAnalysis>();
        private Dictionary<string, TechanicalAnalysis> dict_minPCRatio = new Dictionary<string, TechanicalAnalysis>();
        private Dictionary<string, TechanicalAnalysis> dict_dayK = new Dictionary<string, TechanicalAnalysis>();
        private Dictionary<string, TechanicalAnalysis> dict_dayGreeks = new Dictionary<string, TechanicalAnalysis>();
        private Dictionary<string, TechanicalAnalysis> dict_dayIv = new Dictionary<string, TechanicalAnalysis>();
        private Dictionary<string, TechanicalAnalysis> dict_dayPCRatio = new Dictionary<string, TechanicalAnalysis>();

        //smile
        private ConcurrentDictionary<string, List<string>> dict_smile = new ConcurrentDictionary<string, List<string>>();
        private ConcurrentDictionary<string, List<string>> dict_daySmile = new ConcurrentDictionary<string, List<string>>();

        // TC统一合并推送事件
        private decimal quote_tick_time_s = decimal.MinusOne;
        private decimal quote_tick_time_f = decimal.MinusOne;
        private decimal quote_tick_time_o = decimal.MinusOne;
        private Dictionary<string, decimal> dict_quote_tick_time = new Dictionary<string, decimal>();

        // 期权报价updatetime长度有时会变化
        private decimal greeks_tick_time_f = decimal.MinusOne;
        private decimal greeks_tick_time_o = decimal.MinusOne;
        private Dictionary<string, decimal> dict_greeks_tick_time = new Dictionary<string, decimal>();

        // 排序用 snap信息

        // current Dictionary<date, Dictionary<symbol, Quote>>
        private Dictionary<string, Dictionary<string, QuoteData>> snap_dict_date_symbol_snap_quote =
            new Dictionary<string, Dictionary<string, QuoteData>>();

        private Dictionary<string, Dictionary<string, GreeksData>> snap_dict_date_symbol_snap_greeks =
            new Dictionary<string, Dictionary<string, GreeksData>>();

        // pre Dictionary<date, Dictionary<product, Dictionary<month, underlying>>>  昨日收盘
        private Dictionary<string, Dictionary<string, Dictionary<string, string>>>
            snap_dict_date_product_underlying =
                new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
        private Dictionary<string, Dictionary<string, Dictionary<string, string>>>
            snap_dict_date_product_underlying_f =
                new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();

        // ATM基准期货商品
        private Dictionary<string, Dictionary<string, Dictionary<string, string>>>
            snap_dict_date_product_hot =
                new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();

        // 历史通过symbol排序的 Dictionary<date, Dictionary<product, SortedList<symbol>>>
        private Dictionary<string, Dictionary<string, List<string>>>
            snap_dict_date_product_symbol_list =
                new Dictionary<string, Dictionary<string, List<string>>>();

        // 产品信息

        // 历史产品对应月份信息 Dictionary<date, Dictionary<product, list<month>>>
        private Dictionary<string, Dictionary<string, List<string>>>
            snap_dict_date_product_month_list =
                new Dictionary<string, Dictionary<string, List<string>>>();

        // 昨日收盘
        private Dictionary<string, Dictionary<string, Dictionary<string, string>>>
            snap_dict_date_product_month_underlying =
                new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
        private Dictionary<string, Dictionary<string, Dictionary<string, string>>>
            snap_dict_date_product_month_underlying_f =
                new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();


        // Dictionary<date, Dictionary<product, Dictionary<month, symbol>>>
        private Dictionary<string, Dictionary<string, Dictionary<string, string>>>
            snap_dict_date_product_month_symbol =
                new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();

        #region 通用属性
        private Dictionary<string, int> dict_digit = new Dictionary<string, int>();

        //价格long转string(不根据digit截断digit)
        private ConcurrentDictionary<long, string> dict_longToPriceAllDigit = new ConcurrentDictionary<long, string>();
        private ConcurrentDictionary<string, string> dict_underlying_o = new ConcurrentDictionary<string, string>();
        private ConcurrentDictionary<string, string> dict_underlyingO = new ConcurrentDictionary<string, string>();
        #endregion
        /// <summary>
        /// This is an instance field initializer, so the file is read again each time a RenneTix is
        /// constructed, before the constructor body runs. The value is "" when the key is missing.
        /// </summary>
        private string ShortDollarGreeks = Util.ReadString("Common", "ShortDollarGreeks", "", Prop.AppGlobalRootPath + @"UserSetting.ini", "utf-8", 1024);

        // symbol订阅的次数
        private ConcurrentDictionary<string, int> dict_subSymbolCount = new ConcurrentDictionary<string, int>();

        private ConcurrentDictionary<string, int> dict_subGreeksCount = new ConcurrentDictionary<string, int>();

        // key symbol value 属性对象
        // key Row
        private ConcurrentDictionary<string, Dictionary<string, string>> dictString2dic_default_quote =
            new ConcurrentDictionary<string, Dictionary<string, string>>();

        #region IQuoteService
        /// <summary>
        /// The getter returns the live dictionary, so callers can see and change the real
        /// subscription counts. Assignments to the property are ignored.
        /// </summary>
        public Dictionary<string, int> DctSubQuoteCount
        {
            get { return _dctSubQuoteCount; }
            set { }
        }
        #endregion
        private ConcurrentDictionary<string, Dictionary<string, string>> dictString2dic_user_quote =
            new ConcurrentDictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Field initializers have already run by this point. The workers are static fields, so
        /// only the first instance creates and starts them. Each worker receives the instance that
        /// created it, and later instances reuse those same workers.
        /// </summary>
        public RenneTix()
        {
            // Takes the first group of the GUID, up to its first hyphen. For example,
            // "3f2504e0-4f89-11d3-9a0c-0305e82c3301" gives "3f2504e0". This short form is the
            // prefix used in log messages.
            _shortID = _serviceGUID.Substring(0, _serviceGUID.IndexOf('-'));
            ICommonLogsFactory logsFactory = ServiceLocator.Current.GetInstance<ICommonLogsFactory>();
            _logManager = logsFactory.GetInstance();
            _dsFactor = ServiceLocator.Current.GetInstance<IDedicatedEventServiceFactory>();
            SetWorkSetAndStore(_serviceGUID);
            if (worker == null)
            {
                worker = new Worker(this);
                worker.Start();
            }
            if (qUptWorker == null)
            {
                // Both update workers use the same type. The flag is false for qUptWorker and true
                // for gkUptWorker.
                qUptWorker = new QuoteUpdateWorker(this, false);
                qUptWorker.Start();
            }
            if (gkUptWorker == null)
            {
                gkUptWorker = new QuoteUpdateWorker(this, true);
                gkUptWorker.Start();
            }
            // Incoming parity-by-ref queries are routed to QueryParityByRef. The return channel is
            // only fetched and stored here, with no handler attached.
            QryParityByRefPlatform = EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.QryParityByRef);
            QryParityByRefPlatform.Subscribe(new Action<object>(QueryParityByRef));
            RtnParityByRefPlatform = EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.RtnParityByRef);
            LoadWidgetOKPlatform = EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.LoadWidgetOK);
            LoadWidgetOKPlatform.Subscribe(new Action<object>(OnLoadWidgetOK));
            _logManager.Info(string.Format("[{0}] RenneTix Created _serviceGUID[{1}]", _shortID, _serviceGUID));
            // The timer first fires after ten minutes (600000 ms) and then every ten minutes. The
            // field must stay referenced so that the timer keeps firing.
            clearMapTimer = new Timer(ClearPriceMap, null, 600000, 600000);
        }

        /// <summary>
        /// Detects whether the clock has passed 8, 12 or 20 o'clock since the previous check. For
        /// example, a previous check at 7:55 and a current time of 8:05 clears the caches. A check
        /// at 23:55 followed by one at 0:05 clears nothing. A long gap from 7:00 to 21:00 still
        /// clears only once.
        /// </summary>
        private void ClearPriceMap(object state)
        {
            bool needClear = false;
            if (clear_time.Hour < 8 && DateTime.Now.Hour >= 8)
            {
                needClear = true;
            }
            else if (clear_time.Hour < 12 && DateTime.Now.Hour >= 12)
            {
                needClear = true;
            }
            else if (clear_time.Hour < 20 && DateTime.Now.Hour >= 20)
            {
                needClear = true;
            }
            // clear_time is updated on every tick, whether or not anything is cleared. This
            // ensures each hour crossing triggers only one clear.
            clear_time = DateTime.Now;
            if (needClear)
            {
                try
                {
                    _logManager.Debug(this, "[ClearPriceMap] start");
                    // These two are concurrent dictionaries and are cleared without the lock. Only
                    // _convertDict_ is cleared under the writer lock.
                    _dctConvertToDsp.Clear();
                    dict_longToPriceAllDigit.Clear();
                    // Acquired with -1, which means the call waits without a timeout. If
                    // acquisition throws, the finally block still calls ReleaseWriterLock.
                    _coverterLock_.AcquireWriterLock(-1);
                    _convertDict_.Clear();
                    _logManager.Debug(this, "[ClearPriceMap] end");
                }
                finally
                {
                    _coverterLock_.ReleaseWriterLock();
                }
            }
        }

        private void OnLoadWidgetOK(object obj)
        {
        }
    }
}
