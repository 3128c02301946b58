/*
 * Rebuilds an in-memory catalogue of tradable symbols from the quote API's classification tree and
 * signals when it is ready. A classification-update callback runs LoadAllSymbolInfos on a
 * background task. That method clears the shared static maps under a write lock, marks the service
 * not ready, and calls the futures, option and stock loaders, either in the order a stored setting
 * gives or in a fixed default order. Each loader walks the tree level by level, calling
 * GetSymbolClassifications with one more path argument per level. It files exchanges and class
 * types into maps keyed by symbol type and by a "#"-joined code. After the lock is released,
 * ServiceReady subscribers run; on success the continuation then publishes the update platform and
 * raises SymbolInfoUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services;
using Puzzle.Predefine.Domains.Services.Quote;
using TCQuoteWrapperAPILib;

namespace RenneTix
{
    public partial class RenneTix : ISymbolInfoService, IQuoteService
    {
        #region 取得服務的各項基本設定

        private bool bSingleWidgetApp;
        /// <summary>
        /// Read by LoadFutures on every exchange through StartsWith, so it must be non-null before
        /// a load runs. When it begins with "mctrader", spread exchanges are loaded whatever the
        /// EnableSpreadClassification setting says.
        /// </summary>
        public static string TCSystemName;
        /// <summary>
        /// When this equals "TW", the loaders skip their duplicate-key error logs and their
        /// per-level debug dumps. It starts empty, so that logging is on until the value is changed
        /// elsewhere.
        /// </summary>
        private static string VersionType = "";

        /// <summary>
        /// File and entry names passed to the two XmlDictionary instances below. Both dictionaries
        /// use the same entry name and the OWNER_ID title mode.
        /// </summary>
        private const string PERMENENTDATA_FILE_NAME = "I4Framework.PermanentData.xml";
        private const string APPINFO_FILE_NAME = "AppInfo.xml";
        private const string PROPERTY_ENTRY = "property";

        /// <summary>泰核心系統名稱(高速版或是行動版)</summary>
        private const string GET_SYSTEMNAME = "TCSystemName";

        /// <summary>泰核心主機位置</summary>
        private const string GET_TCHOSTADDRESS = "TCHostAddress";

        /// <summary>服務的服務鍵值</summary>
        private const string GET_SERVICE_KEY = "ServiceKey";

        /// <summary>服務的公司代號</summary>
        private const string GET_APP_ID = "APPID";

        /// <summary>服務的公司名稱</summary>
        private const string GET_APP_NAME = "APPNAME";

        /// <summary>服務的公司英文名稱</summary>
        private const string GET_ENGLISH_APP_NAME = "ENGLISHAPPNAME";

        /// <summary>服務的公司網站連結</summary>
        private const string GET_WEB_URL = "WEBURL";

        /// <summary>以IE作為顯示的公司網站連結</summary>
        private const string GET_DISPLAY_WEB_URL = "DISPLAYWEBURL";

        /// <summary>記錄服務的相關資訊</summary>
        private static XmlDictionary _xmlAppInfo_ = new XmlDictionary(APPINFO_FILE_NAME, PROPERTY_ENTRY, TITLE_MODE.OWNER_ID);

        /// <summary>記錄個人設定所需要的資料</summary>
        private static XmlDictionary _xmlPermanentData_ = new XmlDictionary(PERMENENTDATA_FILE_NAME, PROPERTY_ENTRY, TITLE_MODE.OWNER_ID);

        #endregion

        private static int _connectType_;
        /// <summary>
        /// Source of every classification string the loaders parse. It must be assigned before
        /// LoadAllSymbolInfos runs; otherwise the first loader call throws, and the background task
        /// ends faulted.
        /// </summary>
        private static TCQuoteAPIEx _quoteApi;
        private static bool _isConnected;
        private static int _nLoginType;
        private static System.Threading.ReaderWriterLock _coverterLock_;
        private static Dictionary<string, decimal> _convertDict_;
        private static System.Collections.Concurrent.ConcurrentDictionary<string, bool> m_mapHoliday;
        private Puzzle.Interfaces.Infrastructure.ICommonLogs _logManager;
        private string _quoteWorkSetID;
        private string _quoteStoreID;
        private string _quoteHistoryWorkSetID;
        private string _quoteHistoryStoreID;
        private Puzzle.Interfaces.Infrastructure.IDedicatedEventServiceFactory _dsFactor;
        private IMassiveEventService _quoteWorkSet;
        private IMassiveEventService _quoteHistoryWorkSet;
        private Puzzle.Interfaces.Infrastructure.IDedicatedEventService _quoteStore;
        private Puzzle.Interfaces.Infrastructure.IDedicatedEventService _quoteHistoryStore;
        protected Puzzle.Interfaces.Infrastructure.IEventPlatform QryParityByRefPlatform;
        protected Puzzle.Interfaces.Infrastructure.IEventPlatform RtnParityByRefPlatform;
        private Puzzle.Interfaces.Infrastructure.IEventPlatform LoadWidgetOKPlatform;
        private Puzzle.Interfaces.Infrastructure.IEventPlatformFactory _eventPlatformFactory;
        private static DataParameters dataParam;
        private static System.Collections.Concurrent.ConcurrentDictionary<string, List<string>> _QuoteUpdateDicct_;
        private static System.Collections.Concurrent.ConcurrentDictionary<string, string> _GreeksUpdateDicct_;
        private static List<string> list_PyIndex;
        private static System.Collections.Concurrent.ConcurrentQueue<QueueObject> SubUnsubQueue;
        private static Worker worker;
        private static QuoteUpdateWorker qUptWorker;
        private static QuoteUpdateWorker gkUptWorker;
        private static List<string> grkUptQueue;
        private static System.Collections.Concurrent.ConcurrentDictionary<string, object> grkUptToObj;
        private static Dictionary<string, List<string>> grkUptModified;
        private static System.Collections.Concurrent.ConcurrentDictionary<string, object> quoteUptToObj;
        private static Dictionary<string, List<string>> quoteUptModified;
        private static System.Collections.Concurrent.ConcurrentDictionary<string, int> quoteSymbolToType;
        private static System.Collections.Concurrent.ConcurrentQueue<TimeAndSalesItem> queueTimeAndSalesItem;
        private static System.Collections.Concurrent.ConcurrentQueue<TechanicalAnalysisItem> queueTechanicalAnalysisItem;
        private static Puzzle.Predefine.Interfaces.Services.IGobalSetting _gobalSetting;
        private System.Threading.Timer clearMapTimer;
        private int logType;
        private static int frac_Greeks;
        private static int frac_Delta;
        private static int frac_Gamma;
        private static int frac_Theta;
        private static int frac_Vega;
        private static int frac_Rho;
        private static int frac_IV;
        private static int frac_TV;
        private static Dictionary<string, string> dict_ProductCurrency;
        public static bool isReachMaxSubCount;
        private static System.Collections.Concurrent.ConcurrentQueue<string> quoteQueueU;
        private static System.Collections.Concurrent.ConcurrentDictionary<string, object> quoteObjU;
        private static System.Collections.Concurrent.ConcurrentDictionary<string, int> qSymbolToTypeU;
        private static System.Collections.Concurrent.ConcurrentDictionary<string, Dictionary<int, int>> qOptUpdField;
        private static System.Collections.Concurrent.ConcurrentQueue<string> grkQueueU;
        private static System.Collections.Concurrent.ConcurrentDictionary<string, object> grkObjU;
        private static System.Collections.Concurrent.ConcurrentDictionary<string, Dictionary<string, string>> grkGreeksUpdField;

        /// <summary>
        /// Win32 call that adds a directory to the process DLL search path. SetLastError lets a
        /// false result be inspected through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetDllDirectory", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool SetDllDirectory(string lpPathName);

        /// <summary>
        /// Native export that takes a core path and a DLL name and returns a COM IDispatch object.
        /// Its library must be findable on the DLL search path, which SetDllDirectory can extend.
        /// </summary>
        [DllImport("ApiLoader64.dll", EntryPoint = "LoadApi", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern IDispatch LoadApi(string TCorePath, string DllName);

        #region 取得商品資料

        /// <summary>
        /// These three codes serve two roles: they are the default classification names passed to
        /// the loaders, and they are the prefixes matched in the "SOURCE:name" pairs of the
        /// Master2_Classification setting.
        /// </summary>
        private const string Futures_Symbol_Source = "FUT";
        private const string Option_Symbol_Source = "OPT";
        private const string Stock_Symbol_Source = "STK";
        /// <summary>
        /// Taken for writing for the whole rebuild in LoadAllSymbolInfos. It uses the default
        /// no-recursion policy, so a thread holding the write lock cannot also take the read lock.
        /// </summary>
        private static readonly System.Threading.ReaderWriterLockSlim readerWriterLockSlim = new System.Threading.ReaderWriterLockSlim();

        /// <summary>
        /// LoadOption checks each month-level entry against this set. A match becomes an extra
        /// virtual class type rather than an expiry month, and only HOT, HOT1 and HOT2 also fill
        /// the HOT fields of the real class type.
        /// </summary>
        private static readonly HashSet<string> virtualKeywords = new HashSet<string>()
        {
            "ATM",
            "OTM",
            "OTWC",
            "OTWP",
            "ITM",
            "NATM",
            "NOTM",
            "NOTWC",
            "NOTWP",
            "NITM",
            "SOTM",
            "SOTWC",
            "SOTWP",
            "SITM",
            "W",
            "M",
            "IEQ",
            "OEQ",
            "HOT",
            "HOT1",
            "HOT2"
        };

        private static readonly HashSet<string> indexKeywords = 
            new HashSet<string>()
        {
            "MID",
        };
       
        /// <summary>
        /// Symbol type to its exchanges; cleared at the start of every reload and refilled by all
        /// three loaders.
        /// </summary>
        private static readonly Dictionary<SymbolType, HashSet<ExchangeInfo>> symbolTypeExchangeInfosMap = new Dictionary<SymbolType,HashSet<ExchangeInfo>>();
        private static readonly Dictionary<string, HashSet<ExchangeInfo>> classifyExchangeInfosMap = new Dictionary<string, HashSet<ExchangeInfo>>();
        /// <summary>
        /// Symbol type to its class types; only non-virtual class types are added here.
        /// </summary>
        private static readonly Dictionary<SymbolType, HashSet<ClassTypeInfo>> symbolTypeClassInfosMap = new Dictionary<SymbolType,HashSet<ClassTypeInfo>>();
        /// <summary>
        /// Class types by "exchange#classType#symbolType", plus, for futures, a second key that
        /// also includes the classification name. When keys collide, the first class type stored is
        /// kept.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, ClassTypeInfo> exchangeCodeClassInfosMap = new System.Collections.Concurrent.ConcurrentDictionary<string, ClassTypeInfo>();
        private static readonly Dictionary<string, ClassTypeInfo> symbolClassInfoMap = new Dictionary<string, ClassTypeInfo>();
        /// <summary>
        /// Cleared at the start of each reload. An empty map after all loaders have run produces an
        /// error log, but the service is still marked ready.
        /// </summary>
        private static readonly Dictionary<string, SymbolInfoBase> allSymbolMap = new Dictionary<string, SymbolInfoBase>();
        private static readonly HashSet<string> hotMonthHashSet = new HashSet<string>();
        private static readonly Dictionary<string, string> adjDictionary = new Dictionary<string, string>();
        /// <summary>
        /// Single-character separators built from char codes. ToString on an already concatenated
        /// string changes nothing.
        /// </summary>
        private static readonly string TCORE_ROWS_SPLIT_CHAR = ((char)28 + "").ToString();
        private static readonly string TCORE_COLUMNS_SPLIT_CHAR = ((char)30 + "").ToString();
        private static readonly string TCORE_SYMBOL_SPLIT_CHAR = ((char)25 + "").ToString();
        private const string OPTION_TYPE_C = "C";
        private const string OPTION_TYPE_P = "P";
        private const string SYMBOL_TYPE_S = "S";
        private const string SYMBOL_TYPE_F = "F";
        private const string SYMBOL_TYPE_O = "O";

        /// <summary>
        /// One-element array forms of the separators, for the string.Split overloads that take
        /// string[].
        /// </summary>
        private static readonly string[] TCoreSymbolSplitCharArray = new string[] { TCORE_SYMBOL_SPLIT_CHAR };
        private static readonly string[] TCoreRowsSplitCharArray = new string[] { TCORE_ROWS_SPLIT_CHAR };
        private static readonly string[] TCoreColumnsSplitCharArray = new string[] { TCORE_COLUMNS_SPLIT_CHAR };

        /// <summary>
        /// Published by the reload continuation before SymbolInfoUpdate is raised. If it is null at
        /// that point, the resulting exception is caught and logged, and SymbolInfoUpdate is not
        /// raised.
        /// </summary>
        private static Puzzle.Interfaces.Infrastructure.IEventPlatform symbolInfoUpdateEventPlatform;
        /// <summary>
        /// Captures everything before the first dot, provided at least one more character follows
        /// that dot. For example, "A.B" gives group 1 "A"; "A." and "AB" do not match.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex exchangeRegex = new System.Text.RegularExpressions.Regex("^([^\\.]+)\\..+$");
        /// <summary>
        /// Matches four or five non-empty dot-separated parts. For "a.b.c.d.e", groups 1-4 are
        /// "a".."d", group 5 is ".e" and group 6 is "e"; for "a.b.c.d", groups 5 and 6 are empty.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex symbolCodeRegex = new System.Text.RegularExpressions.Regex(@"^([^\.]+)\.([^\.]+)\.([^\.]+)\.([^\.]+)(\.([^\.]+))?$");


        /// <summary>
        /// Backing delegate for ServiceReady, so the accessors can lock around changes.
        /// LoadAllSymbolInfos invokes it directly.
        /// </summary>
        private System.Action serviceReady;
        /// <summary>
        /// Adding a handler after a load has already finished calls that handler once at once. Late
        /// subscribers therefore do not wait for the next reload.
        /// </summary>
        public event System.Action ServiceReady
        {
            add
            {
                lock (serviceReadyEventLock)
                {
                    serviceReady += value;
                }
                // The immediate call runs outside the lock and on the subscribing thread. An
                // exception from it propagates to the code that added the handler.
                if (IsSymbolInfoServiceReady && value != null)
                {
                    value();
                }
            }
            remove
            {
                lock (serviceReadyEventLock)
                {
                    serviceReady -= value;
                }
            }
        }

        /// <summary>
        /// Raised only after a background reload finishes without a fault, and after
        /// symbolInfoUpdateEventPlatform has been published.
        /// </summary>
        public event System.Action SymbolInfoUpdate;

        private bool isSymbolInfoServiceReayd = false;
        /// <summary>
        /// Set to false at the start of each rebuild and to true at its end, even when no symbols
        /// were loaded. A reload that throws leaves it false.
        /// </summary>
        public bool IsSymbolInfoServiceReady
        {
            get { return isSymbolInfoServiceReayd; }
            set { isSymbolInfoServiceReayd = value; }
        }

        /// <summary>
        /// Hands the full reload to a thread-pool task so the API callback returns at once. Only
        /// the task's continuation reports completion.
        /// </summary>
        private void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            try
            {
                _logManager.Info(string.Format("[{0}] SymbolInfoService QuoteAPI_OnSymbolClassificationsUpdate", _shortID));
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    LoadAllSymbolInfos();
                }).ContinueWith((task) =>
                {
                    try
                    {
                        // Exceptions thrown by LoadAllSymbolInfos land here, for example from the
                        // settings read or from a loader's first API call. They are logged, and
                        // neither the platform nor SymbolInfoUpdate is notified.
                        if (task.IsFaulted)
                        {
                            _logManager.Error(this, task.Exception);
                            return;
                        }
                        symbolInfoUpdateEventPlatform.Publish();
                        if (SymbolInfoUpdate != null)
                        {
                            _logManager.Info(string.Format("[{0}] SymbolInfoService QuoteAPI_OnSymbolClassificationsUpdate SymbolInfoUpdate.Invoke", _shortID));
                            SymbolInfoUpdate();
                        }
                    }
                    catch (Exception ex)
                    {
                        _logManager.Error(this, ex);
                    }
                });
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }

        /// <summary>
        /// Rebuilds the static maps and fires ServiceReady. Any exception escapes to the caller's
        /// task, and in that case ServiceReady is skipped.
        /// </summary>
        private void LoadAllSymbolInfos()
        {
            try
            {
                // Set before the lock is taken, so it already refers to this instance while the
                // maps are being rebuilt.
                Puzzle.Predefine.Domains.SymbolInfoBase.SymbolInfoService = this;
                // Excludes every other user of readerWriterLockSlim for the whole rebuild, so
                // nobody sees half-filled maps.
                readerWriterLockSlim.EnterWriteLock();
                this.IsSymbolInfoServiceReady = false;
                allSymbolMap.Clear();
                symbolTypeExchangeInfosMap.Clear();
                symbolTypeClassInfosMap.Clear();
                exchangeCodeClassInfosMap.Clear();
                hotMonthHashSet.Clear();   
                // When this setting is empty, the three loaders run in the fixed order futures,
                // option, stock, each with its default classification name.
                string loadMasterData = I4Framework.Func.GetAppGlobalPermanentData
                   ("Master2_Classification", "", false);
                if (string.IsNullOrEmpty(loadMasterData))
                {
                    this.LoadFutures(Futures_Symbol_Source);
                    this.LoadOption(Option_Symbol_Source);
                    this.LoadStock(Stock_Symbol_Source);
                }
                else
                {
                    // Parses comma-separated "SOURCE:name" pairs. For example, "FUT:A,OPT:B" calls
                    // LoadFutures("A") and then LoadOption("B"). Entries without a colon or with
                    // an unknown prefix are ignored, and text after a second colon is dropped.
                    string[] loadDatas = loadMasterData.Split(new char[] { ',' });
                    foreach (string loadData in loadDatas)
                    {
                        string[] datas = loadData.Split(new char[] { ':' });
                        if (datas.Length > 1)
                        {
                            if (datas[0] == Futures_Symbol_Source)
                            {
                                this.LoadFutures(datas[1]);
                            }
                            else if (datas[0] == Option_Symbol_Source)
                            {
                                this.LoadOption(datas[1]);
                            }
                            else if (datas[0] == Stock_Symbol_Source)
                            {
                                this.LoadStock(datas[1]);
                            }
                        }
                    }
                }
        
                if (allSymbolMap.Count == 0)
                {
                    _logManager.Error(string.Format("[{0}] SymbolInfoService loadsymbol no data.", _shortID));
                }
                this.IsSymbolInfoServiceReady = true;
            }
            finally
            {
                // Exits only when the lock was really taken. This way, an exception before
                // EnterWriteLock does not turn into a SynchronizationLockException that hides the
                // original error.
                if (readerWriterLockSlim.IsWriteLockHeld)
                {
                    readerWriterLockSlim.ExitWriteLock();
                }
            }
            // Subscribers run after the write lock is released, so a handler can take the read
            // lock without a LockRecursionException. If one handler throws, the error is logged
            // and the handlers after it in the chain are skipped.
            try
            {
                if (serviceReady != null)
                {
                    serviceReady();
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }

        //載入股票商品
        private void LoadStock(string loadName)
        {
            // Walks three levels: exchanges, then class types per exchange, then the symbols of
            // each class type. A failure inside one exchange is logged, and loading continues with
            // the next exchange.
            string classifications = _quoteApi.GetSymbolClassifications(loadName, string.Empty, string.Empty, string.Empty, string.Empty);
            _logManager.Debug(this, "[GetSymbolClassifications] " + loadName + " " + classifications);
            var levelExchanges = GetRowData(GetRows(classifications));
            foreach (var exchange in levelExchanges)
            {
                var StartTime = DateTime.Now;
                try
                {
                    // Only the stock loader sets SymbolType on the exchange explicitly. The
                    // futures and option loaders leave it to the ExchangeInfo type.
                    ExchangeInfo exchangeInfo = new ExchangeInfo()
                    {
                        OriCode = exchange.Item1,
                        Code = exchange.Item1,
                        Name = exchange.Item2,
                        ClissifyName = loadName,
                        SymbolType = SymbolType.Stock
                    };
                    var typeClassifications = _quoteApi.GetSymbolClassifications(loadName, exchange.Item1, string.Empty, string.Empty, string.Empty);
                    var levelTypes = GetRowData(GetRows(typeClassifications));
                    foreach (var type in levelTypes)
                    {
                        // The class type starts with a placeholder ExchangeInfo. It is linked to
                        // the real exchange only after its symbols are created and it is filed by
                        // symbol type.
                        ClassTypeInfo classTypeInfo = new ClassTypeInfo()
                        {
                            Code = type.Item1,
                            Name = type.Item2,
                            ClissifyName = loadName,
                            ExchangeInfo = new ExchangeInfo()
                        };
                        exchangeInfo.ClassTypeInfoHashSet.Add(classTypeInfo);
                        // A repeated class-type code replaces the earlier dictionary entry.
                        exchangeInfo.ClassTypeDictionary[type.Item1] = classTypeInfo;
                        classTypeInfo.OriCode = type.Item1;
                        var classTypes = GetRowData(GetRows(_quoteApi.GetSymbolClassifications(loadName, exchange.Item1, type.Item1, string.Empty, string.Empty)));
                        foreach (var symbol in classTypes)
                        {
                            CreateSymbolInfoBase(symbol.Item1, string.Empty, symbol.Item2, exchangeInfo, classTypeInfo);
                        }
                        // Creates the symbol-type bucket the first time that type appears.
                        if (!symbolTypeClassInfosMap.ContainsKey(classTypeInfo.SymbolType))
                        {
                            symbolTypeClassInfosMap.Add(classTypeInfo.SymbolType, new HashSet<ClassTypeInfo>());
                        }
                        symbolTypeClassInfosMap[classTypeInfo.SymbolType].Add(classTypeInfo);

                        classTypeInfo.ExchangeInfo = exchangeInfo;
                        // Builds a key like "X#Y#Stock" for exchange "X" and class type "Y", since
                        // the enum's ToString gives its name.
                        string exchangeCode_classTypeInfoCode = GetClassTypeInfoKey(exchangeInfo.Code, classTypeInfo.Code, classTypeInfo.SymbolType.ToString());
                        // The first class type stored for a key is kept. Later duplicates are only
                        // logged, and not logged at all when VersionType is "TW".
                        if (!exchangeCodeClassInfosMap.ContainsKey(exchangeCode_classTypeInfoCode))
                        {
                            exchangeCodeClassInfosMap[exchangeCode_classTypeInfoCode] = classTypeInfo;
                        }
                        else
                        {
                            if (VersionType != "TW")
                            {
                                _logManager.Error(string.Format("[{0}] SymbolInfoService 分類表可能有重複商品key = " + exchangeCode_classTypeInfoCode, _shortID));
                            }
                        }
                    }
                    if (!symbolTypeExchangeInfosMap.ContainsKey(exchangeInfo.SymbolType))
                    {
                        symbolTypeExchangeInfosMap.Add(exchangeInfo.SymbolType, new HashSet<ExchangeInfo>());
                    }
                    symbolTypeExchangeInfosMap[exchangeInfo.SymbolType].Add(exchangeInfo);
                }
                catch (Exception ex)
                {
                    _logManager.Error("LoadAllSymbolInfos Error.Classify = " + loadName + " Exchange = " + exchange.Item1, ex);
                    // Moves to the next exchange, so the timing debug line is not written for the
                    // failed one.
                    continue;
                }
                var EndTime = DateTime.Now;
                var timeSpent = EndTime.Subtract(StartTime).TotalSeconds;
                _logManager.Debug(this, "[GetSymbolClassifications] " + loadName + " " + exchange.Item1 + " 耗時(s):" + timeSpent.ToString());
            }
            _logManager.Debug(this, "[GetSymbolClassifications] " + loadName + " end");
        }

        //載入期貨商品
        private void LoadFutures(string loadName)
        {
            // Walks up to five levels: exchange, class type, month, symbol, and the contracts
            // found under each symbol. Every lower level makes one API call per parent row.
            string classifications = _quoteApi.GetSymbolClassifications(loadName, string.Empty, string.Empty, string.Empty, string.Empty);
            _logManager.Debug(this, "[GetSymbolClassifications] " + loadName + " " + classifications);
            var levelExchanges = GetRowData(GetRows(classifications));
            foreach (var exchange in levelExchanges)
            {
                var StartTime = DateTime.Now;
                try
                {
                    // Read again for each exchange. A missing setting counts as "0", which skips
                    // exchanges whose code contains "_SPREAD" unless the system name begins with
                    // "mctrader".
                    string enableSpreadClassification =
                        I4Framework.Func.GetAppGlobalPermanentData("EnableSpreadClassification", "0", false);
                    if (!TCSystemName.StartsWith("mctrader") && enableSpreadClassification == "0" && exchange.Item1.Contains("_SPREAD"))
                    {
                        // This continue is inside the try block, so it also skips the timing debug
                        // line for this exchange.
                        continue;
                    }
                    string orgCode = exchange.Item1;
                    string orgName = exchange.Item2;

                    // An empty exchange name falls back to the code.
                    if (string.IsNullOrEmpty(orgName))
                    {
                        orgName = orgCode;
                    }

                    // Only Code and Name get the suffix; for example, "E" becomes "E(Spread)".
                    // OriCode and every later API call keep the raw code from exchange.Item1.
                    if (loadName == "TEST_SPREAD")
                    {
                        orgCode = orgCode + "(Spread)";
                        orgName = orgName + "(Spread)";
                    }
                    // Declared once per exchange and reset for each class type. A spread code
                    // found under one class type overrides only that class type's key below.
                    string subClassTypeCode = "";
                    ExchangeInfo exchangeInfo = new ExchangeInfo()
                    {
                        OriCode = exchange.Item1,
                        Code = orgCode,
                        Name = orgName,
                        ClissifyName = loadName
                    };
                    var typeClassifications = _quoteApi.GetSymbolClassifications(loadName, exchange.Item1, string.Empty, string.Empty, string.Empty);
                    var levelTypes = GetRowData(GetRows(typeClassifications));
                    if (VersionType != "TW")
                    {
                        _logManager.Debug(this, "[GetSymbolClassifications] " + loadName + " " + exchange.Item1 + " " + typeClassifications);
                    }
                   
                    foreach (var type in levelTypes)
                    {
                        ClassTypeInfo classTypeInfo = new ClassTypeInfo()
                        {
                            Code = type.Item1,
                            Name = type.Item2,
                            ClissifyName = loadName,
                            ExchangeInfo = exchangeInfo
                        };
                        exchangeInfo.ClassTypeInfoHashSet.Add(classTypeInfo);
                        exchangeInfo.ClassTypeDictionary[type.Item1] = classTypeInfo;
                        // Cleared for each class type, so a spread code found under one class type
                        // does not affect the keys of the next.
                        subClassTypeCode = "";
                        CheckVirtualAndIndex(classTypeInfo, type.Item1);
                        var monthClassifications = _quoteApi.GetSymbolClassifications(loadName, exchange.Item1, type.Item1, string.Empty, string.Empty);
                        if (VersionType != "TW")
                        {
                            _logManager.Debug(this, "[GetSymbolClassifications] " + loadName + " " + exchange.Item1 + " " + type.Item1 + monthClassifications);
                        }  
                        var classTypes = GetRowData(GetRows(monthClassifications));

                        foreach (var level2Month in classTypes)
                        {
                            // The month row is created before any spread rewrite below, so it is
                            // made with the class type's current Code.
                            CreateSymbolInfoBase(level2Month.Item1, string.Empty, level2Month.Item2, exchangeInfo, classTypeInfo);

                            //處理Spread是否為跨月
                            if (level2Month.Item1.Contains("^"))
                            {
                                // For "a.b.c.M1^M2.x", the first part's fourth field "M1" and the
                                // second part's first field "M2" give "M1^M2". Text after a second
                                // "^" is ignored. If the first part has fewer than four dot
                                // fields, the exchange's catch drops the rest of that exchange.
                                string[] splitArray = level2Month.Item1.Split(new char[] { '^' });
                                string symbolCode1 = splitArray[0];
                                string symbolCode1M = symbolCode1.Split(new char[] { '.' })[3];
                                string symbolCode2 = splitArray[1];
                                string symbolCode2M = symbolCode2.Split(new char[] { '.' })[0];
                                subClassTypeCode = symbolCode1M + "^" + symbolCode2M;
                                // Overwrites the class type's Code. When several spread rows
                                // exist, the last one decides the Code.
                                classTypeInfo.Code = subClassTypeCode;
                            }

                            var symbolClassifications =
                           _quoteApi.GetSymbolClassifications(loadName, exchange.Item1,
                                                             type.Item1, level2Month.Item1, string.Empty);
                            
                            var classTypes2 = GetRowData(GetRows(symbolClassifications));
                            foreach (var symbol in classTypes2)
                            {
                                CreateSymbolInfoBase(symbol.Item1, string.Empty, symbol.Item2, exchangeInfo, classTypeInfo);
                                
                                //跳商品
                                var HopifService =
                                   _quoteApi.GetSymbolClassifications(loadName, exchange.Item1,
                                                                     type.Item1, level2Month.Item1, symbol.Item1);
                                // One extra API call per symbol, with the symbol code as the fifth
                                // path argument. The rows it returns are created under the same
                                // exchange and class type.
                                var HopifContract = GetRowData(GetRows(HopifService));
                                foreach (var HopifSymbol in HopifContract)
                                {
                                    CreateSymbolInfoBase(HopifSymbol.Item1, string.Empty, HopifSymbol.Item2, exchangeInfo, classTypeInfo);    
                                }
                            }
                        }

                        if (!symbolTypeClassInfosMap.ContainsKey(classTypeInfo.SymbolType))
                        {
                            symbolTypeClassInfosMap.Add(classTypeInfo.SymbolType, new HashSet<ClassTypeInfo>());
                        }
                        symbolTypeClassInfosMap[classTypeInfo.SymbolType].Add(classTypeInfo);

                        string exchangeCode_classTypeInfoCode = GetClassTypeInfoKey(
                            exchangeInfo.Code, classTypeInfo.Code, classTypeInfo.SymbolType.ToString());
                        // A spread code found for this class type replaces the class part of the
                        // key.
                        if (!string.IsNullOrEmpty(subClassTypeCode))
                        {
                            exchangeCode_classTypeInfoCode = GetClassTypeInfoKey(
                            exchangeInfo.Code, subClassTypeCode, classTypeInfo.SymbolType.ToString());
                        }
                        // Duplicate keys are logged here, and the check below then keeps the first
                        // class type stored.
                        if (exchangeCodeClassInfosMap.ContainsKey(exchangeCode_classTypeInfoCode))
                        {
                          if (VersionType != "TW")
                            {
                                _logManager.Error(string.Format("[{0}] SymbolInfoService 分類表可能有重複商品key = " + exchangeCode_classTypeInfoCode, _shortID));
                            }
                        }
                        if (!exchangeCodeClassInfosMap.ContainsKey(exchangeCode_classTypeInfoCode))
                        {
                            exchangeCodeClassInfosMap[exchangeCode_classTypeInfoCode] = classTypeInfo;
                        }

                        // Registers the class type under a second key that also includes the
                        // classification name, with the same first-wins rule. Only the futures
                        // loader adds this key.
                        string splitKey = GetClassTypeInfoKey(
                            exchangeInfo.ClissifyName, exchangeInfo.Code, classTypeInfo.Code, classTypeInfo.SymbolType.ToString());

                        if (!exchangeCodeClassInfosMap.ContainsKey(splitKey))
                        {
                            exchangeCodeClassInfosMap[splitKey] = classTypeInfo;
                        }
                    }

                    if (!symbolTypeExchangeInfosMap.ContainsKey(exchangeInfo.SymbolType))
                    {
                        symbolTypeExchangeInfosMap.Add(exchangeInfo.SymbolType, new HashSet<ExchangeInfo>());
                    }
                    symbolTypeExchangeInfosMap[exchangeInfo.SymbolType].Add(exchangeInfo);
                }
                catch (Exception ex)
                {
                    _logManager.Error("LoadAllSymbolInfos Error.Classify = " + loadName + " Exchange = " + exchange.Item1, ex);
                    continue;
                }
                var EndTime = DateTime.Now;
                var timeSpent = EndTime.Subtract(StartTime).TotalSeconds;
                _logManager.Debug(this, "[GetSymbolClassifications] " + loadName + " " + exchange.Item1 + " 耗時(s):" + timeSpent.ToString());
            }
            _logManager.Debug(this, "[GetSymbolClassifications] " + loadName + " end");
        }

        //載入選擇權商品
        private void LoadOption(string loadName)
        {
            // Walks exchange, class type and month level. Ordinary months go down to the symbols
            // and their option rows. Virtual keywords become separate virtual class types instead.
            // A failure is logged per exchange.
            string classifications = _quoteApi.GetSymbolClassifications(loadName, string.Empty, string.Empty, string.Empty, string.Empty);
            _logManager.Debug(this, "[GetSymbolClassifications] " + loadName + " " + classifications);
            var levelExchanges = GetRowData(GetRows(classifications));
            foreach (var exchange in levelExchanges)
            {
                var StartTime = DateTime.Now;
                try
                {
                    ExchangeInfo exchangeInfo = new ExchangeInfo()
                    {
                        OriCode = exchange.Item1,
                        Code = exchange.Item1,
                        Name = exchange.Item2,
                        ClissifyName = loadName
                    };
                    var typeClassifications = _quoteApi.GetSymbolClassifications(loadName, exchange.Item1, string.Empty, string.Empty, string.Empty);
                    if (VersionType != "TW")
                    {
                        _logManager.Debug(this, "[GetSymbolClassifications] " + loadName + " " + exchange.Item1 + " " + typeClassifications);
                    }
                    var levelTypes = GetRowData(GetRows(typeClassifications));
                    foreach (var type in levelTypes)
                    {
                        ClassTypeInfo classTypeInfo = new ClassTypeInfo()
                        {
                            Code = type.Item1,
                            Name = type.Item2,
                            ClissifyName = loadName,
                            ExchangeInfo = exchangeInfo
                        };
                        exchangeInfo.ClassTypeInfoHashSet.Add(classTypeInfo);
                        exchangeInfo.ClassTypeDictionary[type.Item1] = classTypeInfo;
                        var monthClassifications = _quoteApi.GetSymbolClassifications(loadName, exchange.Item1, type.Item1, string.Empty, string.Empty);
                        if (VersionType != "TW")
                        {
                            _logManager.Debug(this, "[GetSymbolClassifications] " + loadName + " " + exchange.Item1 + " " + type.Item1 + monthClassifications);
                            
                        }
                        var classTypes = GetRowData(GetRows(monthClassifications));
                        foreach (var expireMonth in classTypes)
                        {
                            // A virtual entry gets its own ClassTypeInfo with the same code and
                            // name, stored in the exchange's set and dictionary under the keyword.
                            // It is never added to the symbol-type or exchange-code maps.
                            if (virtualKeywords.Contains(expireMonth.Item1))
                            {
                                ClassTypeInfo virtualClassTypeInfo = new ClassTypeInfo()
                                {
                                    Code = type.Item1,
                                    Name = type.Item2,
                                    ClissifyName = loadName,
                                    ExchangeInfo = exchangeInfo,
                                    IsVirtual = true,
                                    VirtualString = expireMonth.Item1
                                };
                                exchangeInfo.ClassTypeInfoHashSet.Add(virtualClassTypeInfo);
                                exchangeInfo.ClassTypeDictionary[expireMonth.Item1] = virtualClassTypeInfo;
                                var callType = GetRowData(GetRows(_quoteApi.GetSymbolClassifications(loadName, exchange.Item1, type.Item1, expireMonth.Item1, string.Empty)));
                                foreach (var optionType in callType)
                                {
                                    var optionSymbols = GetRowData(GetRows(_quoteApi.GetSymbolClassifications(loadName, exchange.Item1, type.Item1, expireMonth.Item1, optionType.Item1)));
                                    foreach (var symbol in optionSymbols)
                                    {
                                        // Takes the fifth dot field. For example, "a.b.c.d.C"
                                        // gives "C". A code with fewer than five fields throws,
                                        // and the exchange's catch ends that exchange's load.
                                        var optType = symbol.Item1.Split(new char[] { '.' })[4];
                                        CreateSymbolInfoBase(symbol.Item1, string.Empty, symbol.Item2, exchangeInfo, virtualClassTypeInfo);
                                        // HOT and HOT1 both write HOT, and HOT2 writes HOT2. With
                                        // several symbols, the last one processed wins.
                                        if (expireMonth.Item1 == "HOT" || expireMonth.Item1 == "HOT1")
                                        {
                                            classTypeInfo.HOT = optType;
                                        }
                                        else if (expireMonth.Item1 == "HOT2")
                                        {
                                            classTypeInfo.HOT2 = optType;
                                        }
                                    }
                                }
                                // Skips the ordinary month processing, so the keyword itself is
                                // not created as a symbol.
                                continue;
                            }

                            CreateSymbolInfoBase(expireMonth.Item1, string.Empty, expireMonth.Item2, exchangeInfo, classTypeInfo);
                            var symbolClassifications =
                                _quoteApi.GetSymbolClassifications(loadName, exchange.Item1,
                                                                  type.Item1, expireMonth.Item1, string.Empty);
                            var classTypes2 = GetRowData(GetRows(symbolClassifications));
                            foreach (var symbol in classTypes2)
                            {
                                // Unlike the futures and stock loaders, the option loader passes
                                // the month as the second argument of CreateSymbolInfoBase.
                                CreateSymbolInfoBase(symbol.Item1, expireMonth.Item1, symbol.Item2, exchangeInfo, classTypeInfo);

                                var optionClassifications =
                                      _quoteApi.GetSymbolClassifications(loadName, exchange.Item1,
                                          type.Item1, expireMonth.Item1, symbol.Item1);
                                var optionSymbols = GetRowData(GetRows(optionClassifications));
                                foreach (var optionSymbol in optionSymbols)
                                {
                                    CreateSymbolInfoBase(optionSymbol.Item1, expireMonth.Item1, optionSymbol.Item2, exchangeInfo, classTypeInfo);
                                }
                            }
                        }

                        if (!symbolTypeClassInfosMap.ContainsKey(classTypeInfo.SymbolType))
                        {
                            symbolTypeClassInfosMap.Add(classTypeInfo.SymbolType, new HashSet<ClassTypeInfo>());
                        }
                        symbolTypeClassInfosMap[classTypeInfo.SymbolType].Add(classTypeInfo);

                        string exchangeCode_classTypeInfoCode = GetClassTypeInfoKey(
                            exchangeInfo.Code, classTypeInfo.Code, classTypeInfo.SymbolType.ToString());
                        if (exchangeCodeClassInfosMap.ContainsKey(exchangeCode_classTypeInfoCode))
                        {
                            if (VersionType != "TW")
                            {
                                _logManager.Error(string.Format("[{0}] SymbolInfoService 分類表可能有重複商品key = " + exchangeCode_classTypeInfoCode, _shortID));
                            }
                           
                        }
                        if (!exchangeCodeClassInfosMap.ContainsKey(exchangeCode_classTypeInfoCode))
                        {
                            exchangeCodeClassInfosMap[exchangeCode_classTypeInfoCode] = classTypeInfo;
                        }
                    }

                    if (!symbolTypeExchangeInfosMap.ContainsKey(exchangeInfo.SymbolType))
                    {
                        symbolTypeExchangeInfosMap.Add(exchangeInfo.SymbolType, new HashSet<ExchangeInfo>());
                    }
                    symbolTypeExchangeInfosMap[exchangeInfo.SymbolType].Add(exchangeInfo);
                }
                catch (Exception ex)
                {
                    // There is no continue here, so the timing debug line is still written for a
                    // failed exchange.
                    _logManager.Error("ISymbolInfoService LoadOption() Error. Classify = " + loadName + " Exchange = " + exchange.Item1, ex);
                }
                var EndTime = DateTime.Now;
                var timeSpent = EndTime.Subtract(StartTime).TotalSeconds;
                _logManager.Debug(this, "[GetSymbolClassifications] " + loadName + " " + exchange.Item1 + " 耗時(s):" + timeSpent.ToString());
            }
            _logManager.Debug(this, "[GetSymbolClassifications] " + loadName + " end");
        }

        /// <summary>
        /// Joins the three parts with "#". For example, ("X", "Y", "Option") gives "X#Y#Option".
        /// The parts are not escaped, so a "#" inside a code can make two different triples produce
        /// the same key.
        /// </summary>
        private string GetClassTypeInfoKey(string exchangeCode, string classTypeInfoCode, string symbolType)
        {
            return exchangeCode + "#" + classTypeInfoCode + "#" + symbolType;
        }
        #endregion
    }
}
