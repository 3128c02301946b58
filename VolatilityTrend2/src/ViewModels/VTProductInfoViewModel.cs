/*
 * Drives one product's volatility table. It turns each mixed contract month of the product into a
 * table row, subscribes greeks, quotes, synthetic spreads and user-defined volatility series for
 * that month, and copies every quote-service callback onto the matching row view models. Initial
 * builds the rows in a local list and fills m_mapContractInfo, which ties each subscribed symbol
 * and month to its rows, then swaps the rows into ContractInfoList on the UI thread. The three
 * data handlers share that map, plus the last-value maps used for up/down colouring and for the
 * ATV% ratio. Dispose cancels every recorded subscription and detaches the handlers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using TCoreAPI;
using Newtonsoft.Json.Linq;
using Prism.Mvvm;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Utilities;
using VolatilityTrend2.Enums;
using VolatilityTrend2.Models;
using VolatilityTrend2.Utilities;
using System.Windows.Input;
using System.Runtime.CompilerServices;

namespace VolatilityTrend2.ViewModels
{
    /// <summary>
    /// Keeps its bindable state in a VTProductInfo model object and raises change notifications by
    /// property name. ParentViewModel is dereferenced inside OnShowMonthClick's background task to
    /// reach the graph view model, so it has to be assigned before any month selection is
    /// published.
    /// </summary>
    public class VTProductInfoViewModel : BindableBase
    {
        #region 公開成員變數
        /// <summary>
        /// 數據參考的VolatilityTrend2ViewModel物件
        /// </summary>
        public VolatilityTrend2ViewModel ParentViewModel { get; set; }

        /// <summary>
        /// 各欄位的顯示狀態
        /// </summary>
        public List<bool> ColumnVisibility
        {
            get
            {
                return m_objModel.ColumnVisibility;
            }
            set
            {
                // The equality test compares list references. Changing items inside the current
                // list raises no notification; only assigning a different list does, which is how
                // InitialColumnVisibility replaces the layout.
                if (m_objModel.ColumnVisibility == value)
                    return;
                m_objModel.ColumnVisibility = value;
                RaisePropertyChanged("ColumnVisibility");
            }
        }

        /// <summary>
        /// 期貨合約List
        /// </summary>
        public ObservableCollection<ContractInfoViewModel> ContractInfoList
        {
            get
            {
                return m_objModel.ContractInfoList;
            }
            set
            {
                if (m_objModel.ContractInfoList == value)
                    return;
                m_objModel.ContractInfoList = value;
                RaisePropertyChanged("ContractInfoList");
            }
        }

        /// <summary>
        /// Backing store for every bindable property of this view model. It is created with the
        /// instance and, being readonly, never replaced, so the getters can read it without a null
        /// check.
        /// </summary>
        private readonly VTProductInfo m_objModel = new VTProductInfo();
        #endregion

        #region 私有成員變數
        /// <summary>
        /// Set by Initial and used only to tag log lines, together with the variety code.
        /// </summary>
        private int m_iUniKey;

        private readonly IQuoteService m_objQuoteService = VolatilityTrend2Module.m_objQuoteService;
        private readonly IGreeksService m_objGreekServices = VolatilityTrend2Module.m_objGreekServices;
        private string m_strVarietyNameCode = "";
        private decimal m_dTickSize;
        /// <summary>
        /// Prefix of the price-difference spread name. EditSpread, SubSpreadQuote and the row keys
        /// each build the same name as prefix + UnderlyingF-side symbol + Underlying, and spread
        /// quotes only find their rows when these strings match exactly.
        /// </summary>
        private readonly string m_strSpreadSymbolTitle = "TC.SP.Algo.VolatilityTrend2.";
        /// <summary>
        /// The plain spread prefix is a leading part of this one, so any name containing this
        /// prefix also contains the plain one; only this longer prefix can tell the two spread
        /// kinds apart.
        /// </summary>
        private readonly string m_strSpreadSymbolPercentTitle = "TC.SP.Algo.VolatilityTrend2.Percent.";
        private readonly string m_strUserDefineTitle = "UD.AEQ.VolatilityTrend2.";
        /// <summary>
        /// Records of what has been subscribed. The Sub methods use them to skip duplicates, the
        /// callbacks use them to drop data that was not requested here, and UnsubAllQuote drains
        /// them. Initial replaces all four with empty lists.
        /// </summary>
        private List<string> m_arrSubGreeks = new List<string>();
        private List<string> m_arrSubQuote = new List<string>();
        private List<string> m_arrSubSpreadQuote = new List<string>();
        private List<UserDefineInfo> m_arrSubUserDefine = new List<UserDefineInfo>();

        /// <summary>
        /// UnderlyingF symbols registered while building rows. ProcessQuoteData uses membership
        /// here to decide whether a quote's price feeds the ATV% ratio.
        /// </summary>
        private HashSet<string> m_setUnderlying_F = new HashSet<string>();
        /// <summary>
        /// Last displayed price and last displayed IV text per symbol. ProcessChanged compares each
        /// new value with these to pick the change text and colour.
        /// </summary>
        private readonly Dictionary<string, string> m_mapLastPriceValue = new Dictionary<string, string>();
        private readonly Dictionary<string, string> m_mapLastVolatilityValue = new Dictionary<string, string>();
        /// <summary>
        /// Maps each symbol or month key to the rows it updates. InitialMonthSymbolHelper registers
        /// every row under eight keys: its display month, UnderlyingF, mix symbol, both spread
        /// names and the three user-defined names. Values are lists because AddContractInfo
        /// appends, so a key registered more than once updates every row it was given.
        /// </summary>
        private readonly ConcurrentDictionary<string, List<ContractInfoViewModel>> m_mapContractInfo = new ConcurrentDictionary<string, List<ContractInfoViewModel>>();
        /// <summary>
        /// 基礎說明: Underlying: 為TC傳遞給我的商品代碼
        ///           F: 伺服器想計算的商品代碼,需將傳遞進來的UnderlyingF(股期, 期貨)代碼加上"F"作為商品代碼, EX: UnderlyingF="CBF", Underlying="FXI" => 商品代碼"UCBF"
        ///           Mix: 為傳遞給我的商品代碼, 但此代碼後方會不固定地串一個數字, 此數字代碼反映在畫面上之"月"欄位, EX: Symbol="UCBF0202206" -> 反映畫面"月"欄位中之資訊為="202206"
        /// </summary>
        private readonly ConcurrentDictionary<string, string> m_mapUndeylying_F_LastPrice = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// The last ATV string written for each mix symbol. Together with the last price per
        /// UnderlyingF, it is what CalculateATVPercent divides. The two mapping dictionaries below
        /// pair a mix symbol with its UnderlyingF in both directions.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> m_mapUndeylying_Mix_LastATV = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> m_mapUndeylying_Mix_to_F = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> m_mapUndeylying_F_to_Mix = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Display month to Underlying.G symbol. ProcessQuoteData scans it to find which month rows
        /// a plain quote's price belongs to.
        /// </summary>
        private Dictionary<string, string> m_mapMonthUnderlyingG = new Dictionary<string, string>();

        /// <summary>
        /// Last up/down state per key. When a new value is neither a rise nor a fall,
        /// ProcessChanged keeps this previous colour instead of resetting it.
        /// </summary>
        private readonly Dictionary<string, ChangedType> m_mapLastPriceChangedType = new Dictionary<string, ChangedType>();
        private readonly Dictionary<string, ChangedType> m_mapLastVolatilityChangedType = new Dictionary<string, ChangedType>();

        #endregion
        #region 私有命令變數
        private readonly RelayCommand m_objRefreshColumnVisibilityCommand;
        /// <summary>
        /// 顯示月份點擊事件
        /// </summary>
        private readonly RelayCommand m_objContractInfoMonthClickCommand;

        /// <summary>
        /// Fetched by a fixed name in the constructor and published by OnRefreshColumnVisibility,
        /// so listeners can redraw the table after the layout is saved.
        /// </summary>
        private readonly IEventPlatform m_objColumnVisibilityChangedEventPlatform;
        #endregion

        /// <summary>
        /// Sets up the empty row collection, the two commands and the column-visibility channel,
        /// then loads the saved column layout. Rows appear only after Initial or SetSetting runs.
        /// </summary>
        public VTProductInfoViewModel()
        {
            ContractInfoList = new ObservableCollection<ContractInfoViewModel>();

            m_objRefreshColumnVisibilityCommand = new RelayCommand(OnRefreshColumnVisibility);
            // The month command is handed to each row as IsShowMonthChangedCommand. Executing it
            // republishes all checked months to the graph.
            m_objContractInfoMonthClickCommand = new RelayCommand(OnShowMonthClick);

            m_objColumnVisibilityChangedEventPlatform = VolatilityTrend2Module.m_objEventPlatformFactory.FetchEventPlatform("VolatilityTrend2.VTProductInfo.ColumnVisibilityChanged");

            InitialColumnVisibility();
        }

        /// <summary>
        /// 此方法會在建構初始化各欄位顯示狀態
        /// </summary>
        private void InitialColumnVisibility()
        {
            // Reads the saved layout, a semicolon-separated list of booleans in the format
            // OnRefreshColumnVisibility writes. A saved entry count different from COLUMN_COUNT
            // discards the whole list.
            List<string> arrSplit = new List<string>(Util.ReadString("VolatilityTrend2", "ColumnVisibility", "", GlobalDefine.USER_SETTING_PATH).Split(';'));
            ColumnVisibility = new List<bool>();

            // COLUMN_COUNT must stay equal to the number of table columns bound by index to
            // ColumnVisibility. Changing the column count discards the saved layouts.
            if (arrSplit.Count != GlobalDefine.COLUMN_COUNT)
            {
                for (int i = 0; i < GlobalDefine.COLUMN_COUNT; i++)
                    ColumnVisibility.Add(true);
            }
            else
            {
                for (int i = 0; i < GlobalDefine.COLUMN_COUNT; i++)
                {
                    bool isTry;
                    // An entry that fails to parse falls back to visible, so one unreadable value
                    // shows its column instead of hiding it. The other entries keep their saved
                    // state.
                    if (bool.TryParse(arrSplit[i], out isTry))
                        ColumnVisibility.Add(isTry);
                    else
                        ColumnVisibility.Add(true);
                }
            }
        }

        /// <summary>
        /// 取得設定交由外部類別儲存
        /// </summary>
        /// <returns></returns>
        public JObject GetSetting()
        {
            // Returns an object of the form {"ShowMonth": [months]} holding the display month of
            // each checked row. The array is empty when nothing is checked, and null is returned
            // if building it throws.
            try
            {
                JObject objSetting = new JObject();

                JArray arrShowMonth = new JArray();
                for (int i = 0; i < ContractInfoList.Count; i++)
                {
                    if (ContractInfoList[i].IsShowMonth)
                        arrShowMonth.Add(ContractInfoList[i].Month);
                }

                objSetting["ShowMonth"] = arrShowMonth;
                return objSetting;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            return null;
        }

        /// <summary>
        /// 設定外部類別存下來的設定值，在切換商品時也會傳遞「商品月份」的設定
        /// </summary>
        /// <param name="objSetting"></param>
        public void SetSetting(JObject objSetting, ClassTypeInfo objInfo, int iUniKey)
        {
            try
            {
                // A missing or non-array ShowMonth entry gives null here. Then no row can match,
                // and the hot-month fallback below decides the selection.
                JArray arrShowMonth = objSetting["ShowMonth"] as JArray;
                bool isMatch = false;

                // Initial runs with bIsRestore true so that it does not publish its hot-month
                // default. The selection is published once, at the end of this method, after the
                // saved months are applied.
                Initial(objInfo, iUniKey, true);

                for (int i = 0; i < ContractInfoList.Count; i++)
                {
                    // Every row is unchecked first, which also clears the hot-month check Initial
                    // set, so only saved months remain checked.
                    ContractInfoList[i].IsShowMonth = false;
                    if (arrShowMonth != null)
                    {
                        if (arrShowMonth.Any(objValue => (string)objValue == ContractInfoList[i].Month))
                        {
                            ContractInfoList[i].IsShowMonth = true;
                            isMatch = true;
                        }
                    }
                }

                // If no saved month exists among the current rows, for example when the new
                // product has other months, the first row flagged hot is checked instead. If no
                // row is hot, nothing is shown.
                if (!isMatch)
                {
                    for (int i = 0; i < ContractInfoList.Count; i++)
                    {
                        if (ContractInfoList[i].IsHot)
                        {
                            ContractInfoList[i].IsShowMonth = true;
                            break;
                        }
                    }
                }

                OnShowMonthClick();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 初始化需要商品物件
        /// </summary>
        /// <param name="objInfo">TC指定的商品物件Info</param>
        /// <param name="iUniKey"></param>
        /// <param name="bIsRestore"></param>
        public void Initial(ClassTypeInfo objInfo, int iUniKey, bool bIsRestore = false)
        {
            List<ContractInfoViewModel> arrContractInfo = new List<ContractInfoViewModel>(); // 先使用區域變數，最後用StartMainThread assign to member ContractInfoList. 原因:member ContractInfoList用Thread add的話就要作lock
            // Fresh subscription records for this product. The Sub methods called from
            // InitialMonthSymbolHelper fill them, and they drive both callback filtering and
            // UnsubAllQuote.
            m_arrSubGreeks = new List<string>();
            m_arrSubQuote = new List<string>();
            m_arrSubSpreadQuote = new List<string>();
            m_arrSubUserDefine = new List<UserDefineInfo>();
            m_mapMonthUnderlyingG = new Dictionary<string, string>();

            // Percentile charts are flagged only for products whose exchange code is SSE or SZSE.
            // Both casts expect ClassificationsGroupInfo instances; if one fails, the
            // InvalidCastException leaves Initial and reaches its caller, since this part has no
            // try block.
            IsSupportPercentileCharts = ((ClassificationsGroupInfo)objInfo.ExchangeInfo).Code == "SSE" || ((ClassificationsGroupInfo)objInfo.ExchangeInfo).Code == "SZSE";

            //Refresh ColumnVisibility
            OnRefreshColumnVisibility();

            // The variety code and unique key are stored before anything else is logged, so later
            // log lines carry them as a prefix.
            m_strVarietyNameCode = ((ClassificationsGroupInfo)objInfo).Code;
            m_iUniKey = iUniKey;

            WriteLog("Hot month:" + objInfo.HOT);

            // Must run before any spread quote arrives, because ProcessSpreadQuote rounds spread
            // values to m_dTickSize.
            InitialTickSize(objInfo);//Setting tick size

            //寄掛Quote UI事件
            m_objQuoteService.OnGreeksData += OnGreeksData;
            // The three handlers are attached before any subscription below is requested. The
            // greeks, quote and user-defined data all come back through these shared service
            // events.
            m_objQuoteService.OnQuoteData += OnQuoteData;
            m_objQuoteService.OnUserDefineData += OnUserDefineData;

            //Subscribed Quote
            try
            {
                // Each MixSymbolInfo becomes one row, and the row whose Month equals objInfo.HOT
                // is marked hot. If an exception occurs, the loop stops at the failing month, rows
                // already built are kept, and they are still published below.
                var arrMixSymbolInfo = Utility.GetMixSymbolList(objInfo);
                foreach (MixSymbolInfo objMixSym in arrMixSymbolInfo)
                {
                    InitialMonthSymbolHelper(objMixSym, string.Equals(objMixSym.Month, objInfo.HOT), arrContractInfo);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            // Dispatcher.Invoke blocks until the UI thread has replaced the rows. So the
            // OnShowMonthClick call below already reads the new list. Each row also gets the
            // collection as its ParentCollection.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    // Clear old data
                    ContractInfoList.Clear();
                    foreach (ContractInfoViewModel objVM in arrContractInfo)
                    {
                        ContractInfoList.Add(objVM);
                        objVM.ParentCollection = ContractInfoList;
                    }
                }
                catch (Exception ex)
                {
                    WriteLog($"{ex}", true);
                }
            });

            //執行月份點擊Event
            if (!bIsRestore)
                OnShowMonthClick();
        }

        /// <summary>
        /// 由Initial此方法解析TC指定商品物件Info中的混和合約List與月份
        /// </summary>
        /// <param name="mixSymbol"></param>
        /// <param name="isHOT"></param>
        /// <param name="arrContractInfo"></param>
        private void InitialMonthSymbolHelper(MixSymbolInfo mixSymbol, bool isHOT, List<ContractInfoViewModel> arrContractInfo)
        {
            ContractInfoViewModel objContractInfo = new ContractInfoViewModel();

            // Underlying.G is looked up from the mix symbol prefix. Its quotes fill the month
            // row's Price columns, matched in ProcessQuoteData through m_mapMonthUnderlyingG.
            string strUnderlyingG = Util.GetSingleInstrumentInfo("Underlying.G", mixSymbol.MixSymbolPrefix);
            string strMonth = GlobalFunction.ConvertMonthToDisplay(mixSymbol.Month);

            // Dictionary - Underlying_F vs Underlying_mix
            m_mapUndeylying_Mix_to_F[mixSymbol.Symbol] = mixSymbol.UnderlyingF;
            // Both directions are stored so CalculateATVPercent can start from a mix symbol, as
            // OnGreeksData passes, or from an UnderlyingF, as ProcessQuoteData passes.
            m_mapUndeylying_F_to_Mix[mixSymbol.UnderlyingF] = mixSymbol.Symbol;

            // Debug information print
            WriteLog(mixSymbol.ToString());

            // Convert Symbol Code into Chinese Name of Variety.
            objContractInfo.PriceDisplayName = Util.GetSymbolName(strUnderlyingG);

            objContractInfo.Month = strMonth;
            objContractInfo.IsShowMonthChangedCommand = m_objContractInfoMonthClickCommand;
            // The row goes into the caller's local list, not into ContractInfoList, so building
            // rows needs no locking. Initial publishes the list on the UI thread.
            arrContractInfo.Add(objContractInfo);
            if (isHOT)
            {
                objContractInfo.IsShowMonth = true;
                objContractInfo.IsHot = true;
            }

            /* 生成一些List管理參考量
             * m_arrSubQuote是解析完成之Quote欄位商品代碼.
             * m_arrSubSpreadQuote是解析完成之(價差和價差百分比)欄位商品代碼
             * m_arrSubUserDefine是解析完成之(各種波動率)欄位商品代碼
             * 以上List是在Callback functions - OnQuoteData, OnUserDefineData用來辨認(解析從TC Server來的資料是屬於哪各Symbol)
             * m_setUnderlying_F是代表Underlying_F, 用以計算[ATV]%.
             * m_mapContractInfo映射來源Quote(來自TC Server)與待更新之UI資料物件ContractInfo的代號.
             * m_mapMonthUnderlyingG是為了在OnQuoteData中比較"月份"欄位.
             */
            m_mapMonthUnderlyingG[strMonth] = strUnderlyingG;

            // 以Symbol為Key，ContractInfo為Value，方便依Symbol來反查或Update ContractInfo
            AddContractInfo(strMonth, objContractInfo);
            // Registering the same row under several keys lets every handler find it by whatever
            // symbol its data carries, without knowing which month the data belongs to.
            AddContractInfo(mixSymbol.UnderlyingF, objContractInfo);
            AddContractInfo(mixSymbol.Symbol, objContractInfo);
            // This key has to equal the name SubSpreadQuote subscribes below: prefix +
            // GetUSymbol(UnderlyingF, Underlying) + Underlying. The same pair is passed to
            // SubSpreadQuote, which keeps the two names identical.
            AddContractInfo(m_strSpreadSymbolTitle + GlobalFunction.GetUSymbol(mixSymbol.UnderlyingF, mixSymbol.Underlying) + mixSymbol.Underlying, objContractInfo);
            AddContractInfo(m_strSpreadSymbolPercentTitle + GlobalFunction.GetUSymbol(mixSymbol.UnderlyingF, mixSymbol.Underlying) + mixSymbol.Underlying, objContractInfo);
            // These three names match the ones SubUserDefine builds for this UnderlyingF.
            // OnUserDefineData picks the column group from their final digit.
            AddContractInfo(m_strUserDefineTitle + mixSymbol.UnderlyingF + ".1", objContractInfo);
            AddContractInfo(m_strUserDefineTitle + mixSymbol.UnderlyingF + ".2", objContractInfo);
            AddContractInfo(m_strUserDefineTitle + mixSymbol.UnderlyingF + ".3", objContractInfo);
            // Marks this UnderlyingF so its quotes also refresh the ATV% column.
            m_setUnderlying_F.Add(mixSymbol.UnderlyingF);
            
            // Sub Greeks: 會取得標的物回來的FuturePrice. Greeks的Callback有重寫. 會取得The prediction volatility, The high volatility, The low volatility with appointed periods, ..., etc.
            SubGreeks(mixSymbol.Symbol);
            
            // Sub Quote: 會取得 UnderlyingF 之 EarningsYield
            SubQuote(mixSymbol.UnderlyingF);
            
            // Sub Quote: 會取得真實價格之 EarningsYield. ex: 黃豆指數
            SubQuote(strUnderlyingG);
            
            // Sub Quote: 會取得 Spd
            SubSpreadQuote(GlobalFunction.GetUSymbol(mixSymbol.UnderlyingF, mixSymbol.Underlying), mixSymbol.Underlying);
            
            // Sub User Define Data.
            SubUserDefine(mixSymbol.UnderlyingF);
        }

        /// <summary>
        /// Appends value to key's list, creating the list on first use. Calling it twice with the
        /// same pair adds the row twice, and the handlers then update that row twice per callback.
        /// </summary>
        private void AddContractInfo(string key, ContractInfoViewModel value)
        {
            if (!m_mapContractInfo.ContainsKey(key))
                m_mapContractInfo[key] = new List<ContractInfoViewModel>();
            m_mapContractInfo[key].Add(value);
        }

        /// <summary>
        /// 將勾選顯示的月份通知圖表更新
        /// </summary>
        private void OnShowMonthClick()
        {
            try
            {
                // The checked months are collected on the calling thread, so the snapshot matches
                // the rows at click time. The graph is then updated on a thread-pool task. The try
                // block covers only collecting the months and scheduling the task, not
                // OnMonthUpdated itself.
                List<String> arrShowMonth = new List<String>();
                for (int i = 0; i < ContractInfoList.Count; i++)
                {
                    if (ContractInfoList[i].IsShowMonth)
                        arrShowMonth.Add(ContractInfoList[i].Month);
                }

                Task.Run(() =>
                {
                    ParentViewModel.GraphViewModel.OnMonthUpdated(arrShowMonth);
                });
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 初始化Tick相關
        /// 主要是Spread用的
        /// </summary>
        /// <param name="objInfo"></param>
        private void InitialTickSize(ClassTypeInfo objInfo)
        {
            try
            {
                // Only the first symbol of the product is examined. Its underlying and UnderlyingF
                // symbols are derived by TCoreAPI.Util.
                SymbolInfoBase objSymbolInfo = objInfo.SymbolInfoHashSet.First();
                string symbol_F = TCoreAPI.Util.GetUnderlying_F(objSymbolInfo.Symbol);
                string symbol = TCoreAPI.Util.GetUnderlying(objSymbolInfo.Symbol);
                decimal dTickSizeF;
                // A tick size that fails to parse leaves 0, and because the smaller value is kept,
                // 0 then becomes m_dTickSize. With 0.2 and 0.05, 0.05 is kept. An empty symbol set
                // makes First() throw, which is logged, and the previous tick size stays.
                decimal.TryParse(Util.GetInstrumentInfo(symbol_F).TickSize, out dTickSizeF);
                decimal dTickSize;
                decimal.TryParse(Util.GetInstrumentInfo(symbol).TickSize, out dTickSize);
                // 取Tick跟F-Tick兩者間較小值
                if (dTickSizeF > dTickSize)
                    m_dTickSize = dTickSize;
                else
                    m_dTickSize = dTickSizeF;
                WriteLog($"Symbol:{objSymbolInfo.Symbol}, TickSize:{dTickSize}, F_TickSize:{dTickSizeF}");
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 此方法會在關閉視窗時使用
        /// 移除事件綁定，並透過UnsubAllQuote()取消所有Quote
        /// </summary>
        public void Dispose()
        {
            // Subscriptions are cancelled while the handlers are still attached, and only then are
            // the three handlers removed.
            try
            {
                //取消所有Quote
                UnsubAllQuote();
                
                //解除寄掛Quote UI事件
                m_objQuoteService.OnGreeksData -= OnGreeksData;
                m_objQuoteService.OnQuoteData -= OnQuoteData;
                m_objQuoteService.OnUserDefineData -= OnUserDefineData;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 請求Greek
        /// </summary>
        /// <param name="strSymbol"></param>
        private void SubGreeks(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog("Symbol is empty");
                    return;
                }

                // The symbol is recorded first, then "Volatility" greeks are requested. A repeated
                // symbol is only logged, so the service gets one request per symbol for each set
                // of records that Initial creates.
                if (!m_arrSubGreeks.Contains(strSymbol))
                {
                    //記錄
                    m_arrSubGreeks.Add(strSymbol);

                    //請求
                    m_objQuoteService.SubGreeks(strSymbol, "Volatility");

                    WriteLog(strSymbol);
                }
                else
                    WriteLog("is subscribed symbol:" + strSymbol);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 請求Quote
        /// Key:Qutoe方法寄掛時設定的Key，GreeksData，QuoteData是在OnGreeksData，OnQuoteData一起寄掛
        /// </summary>
        /// <param name="strSymbol"></param>
        private void SubQuote(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog("Symbol is empty");
                    return;
                }

                // Both UnderlyingF and Underlying.G symbols pass through here. Being recorded in
                // m_arrSubQuote is what lets OnQuoteData accept their quotes.
                if (!m_arrSubQuote.Contains(strSymbol))
                {
                    //記錄
                    m_arrSubQuote.Add(strSymbol);

                    //請求
                    m_objQuoteService.SubSymbol(strSymbol);

                    WriteLog(strSymbol);
                }
                else
                    WriteLog("is subscribed symbol:" + strSymbol);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 請求SpreadQuote
        /// Key:Qutoe方法寄掛時設定的Key，QuoteData是在OnQuoteData寄掛
        /// </summary>
        /// <param name="strUnderlyingF"></param>
        /// <param name="strUnderlying"></param>
        private void SubSpreadQuote(string strUnderlyingF, string strUnderlying)
        {
            try
            {
                if (string.IsNullOrEmpty(strUnderlyingF) || string.IsNullOrEmpty(strUnderlying))
                {
                    WriteLog($"Symbol is empty. UnderlyingF:{strUnderlyingF}, Underlying:{strUnderlying}");
                    return;
                }

                //Spread合成商品代碼
                string strSpreadSymbol = m_strSpreadSymbolTitle + strUnderlyingF + strUnderlying;
                // Both names are built from the same prefixes and symbol pair as the row keys and
                // as the EditSpread definitions.
                string strSpreadSymbolPercent = m_strSpreadSymbolPercentTitle + strUnderlyingF + strUnderlying;

                // The two names are always recorded together, so the pair counts as subscribed if
                // either one is present. The spreads are defined through EditSpread before both
                // names are requested.
                if (!m_arrSubSpreadQuote.Contains(strSpreadSymbol) && !m_arrSubSpreadQuote.Contains(strSpreadSymbolPercent))
                {
                    //記錄
                    m_arrSubSpreadQuote.Add(strSpreadSymbol);
                    m_arrSubSpreadQuote.Add(strSpreadSymbolPercent);

                    //編輯Spread发Spd資料
                    EditSpread(strUnderlyingF, strUnderlying);

                    //請求
                    m_objQuoteService.SubSymbol(strSpreadSymbol);
                    m_objQuoteService.SubSymbol(strSpreadSymbolPercent);

                    WriteLog($"SpreadSymbol:{strSpreadSymbol}, SpreadSymbolPercent:{strSpreadSymbolPercent}");
                }
                else
                    WriteLog($"is subscribed SpreadSymbol:{strSpreadSymbol}, SpreadSymbolPercent:{strSpreadSymbolPercent}");
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 編輯Spread其中的Spd，另外有上面SubSpreadQuote方法可取得SpreadSymbol的資料
        /// </summary>
        /// <param name="strSymbolA"></param>
        /// <param name="strSymbolB"></param>
        private void EditSpread(string strSymbolA, string strSymbolB)
        {
            try
            {
                // Defines the difference spread as A.Price-B.Price under the same name
                // SubSpreadQuote subscribes. Its tick size is left at the object's default.
                SpreadSetting objSpread = new SpreadSetting();
                objSpread.Symbol = m_strSpreadSymbolTitle + strSymbolA + strSymbolB;
                objSpread.SymbolName = objSpread.Symbol; //這個沒有對UI顯示來說沒有效用
                objSpread.SymbolA = strSymbolA;
                objSpread.SymbolB = strSymbolB;
                objSpread.Formula = "A.Price-B.Price";

                m_objGreekServices.EditSpread(objSpread);

                // A new object is used for the ratio spread, A.Price/B.Price with TicksSize 1.
                // This keeps none of the difference spread's settings.
                objSpread = new SpreadSetting();
                objSpread.TicksSize = 1; //百分比要1
                objSpread.Symbol = m_strSpreadSymbolPercentTitle + strSymbolA + strSymbolB;
                objSpread.SymbolName = objSpread.Symbol; //這個沒有對UI顯示來說沒有效用
                objSpread.SymbolA = strSymbolA;
                objSpread.SymbolB = strSymbolB;
                objSpread.Formula = "A.Price/B.Price";

                m_objGreekServices.EditSpread(objSpread);

                WriteLog($"SymbolA:{strSymbolA}, SymbolB:{strSymbolB}");
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 請求UserDefine
        /// </summary>
        /// <param name="strSymbol"></param>
        private void SubUserDefine(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog("Symbol is empty");
                    return;
                }

                UserDefineInfo objSubUserDefine1 = new UserDefineInfo();
                UserDefineInfo objSubUserDefine2 = new UserDefineInfo();
                UserDefineInfo objSubUserDefine3 = new UserDefineInfo();

                // Each UnderlyingF gets three user-defined symbols ending in .1, .2 and .3.
                // OnUserDefineData maps each suffix to its own column group.
                objSubUserDefine1.Symbol = m_strUserDefineTitle + strSymbol + ".1";
                objSubUserDefine2.Symbol = m_strUserDefineTitle + strSymbol + ".2";
                objSubUserDefine3.Symbol = m_strUserDefineTitle + strSymbol + ".3";

                // The numbers after the first in each parameter line up with the row fields
                // OnUserDefineData sets: HV5 to HV80 for .1, HV90 to HV245 for .2, and RV5 to RV20
                // for .3.
                objSubUserDefine1.Param = $"TargetSymbol={strSymbol};RTHV=1,5,10,20,30,40,60,80";
                objSubUserDefine2.Param = $"TargetSymbol={strSymbol};RTHV=1,90,120,180,245";
                objSubUserDefine3.Param = $"TargetSymbol={strSymbol};RTRV=5,5,10,20";
                
                // All three are skipped if any one of them is already recorded. The Param string
                // is kept in the record because UnsubUserDefine needs both symbol and param.
                if (m_arrSubUserDefine.FindIndex(objData => objData.Symbol == objSubUserDefine1.Symbol || objData.Symbol == objSubUserDefine2.Symbol || objData.Symbol == objSubUserDefine3.Symbol) == -1)
                {
                    //記錄
                    m_arrSubUserDefine.Add(objSubUserDefine1);
                    m_arrSubUserDefine.Add(objSubUserDefine2);
                    m_arrSubUserDefine.Add(objSubUserDefine3);

                    //請求
                    m_objQuoteService.SubUserDefine(objSubUserDefine1.Symbol, objSubUserDefine1.Param);
                    m_objQuoteService.SubUserDefine(objSubUserDefine2.Symbol, objSubUserDefine2.Param);
                    m_objQuoteService.SubUserDefine(objSubUserDefine3.Symbol, objSubUserDefine3.Param);

                    WriteLog("Symbol:" + objSubUserDefine1.Symbol + ", ExtParam:" + objSubUserDefine1.Param);
                    WriteLog("Symbol:" + objSubUserDefine2.Symbol + ", ExtParam:" + objSubUserDefine2.Param);
                    WriteLog("Symbol:" + objSubUserDefine3.Symbol + ", ExtParam:" + objSubUserDefine3.Param);
                }
                else
                    WriteLog($"is subscribed Symbol1:{objSubUserDefine1.Symbol}, Symbol2:{objSubUserDefine2.Symbol}, Symbol3:{objSubUserDefine3.Symbol}");
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 取消所有Quote
        /// </summary>
        private void UnsubAllQuote()
        {
            try
            {
                // RemoveAt(i--) keeps i at 0, so each loop drains its list from the front. With
                // three items: cancel item 0, remove it, i goes to -1 then back to 0, repeated
                // until Count is 0. A second call finds empty lists and does nothing.
                for (int i = 0; i < m_arrSubGreeks.Count; i++)
                {
                    m_objQuoteService.UnSubGreeks(m_arrSubGreeks[i], "Volatility");
                    WriteLog("greeks:" + m_arrSubGreeks[i]);
                    m_arrSubGreeks.RemoveAt(i--);
                }

                for (int i = 0; i < m_arrSubQuote.Count; i++)
                {
                    m_objQuoteService.UnSubSymbol(m_arrSubQuote[i]);
                    WriteLog("quote:" + m_arrSubQuote[i]);
                    m_arrSubQuote.RemoveAt(i--);
                }

                for (int i = 0; i < m_arrSubSpreadQuote.Count; i++)
                {
                    m_objQuoteService.UnSubSymbol(m_arrSubSpreadQuote[i]);
                    WriteLog("spread quote:" + m_arrSubSpreadQuote[i]);
                    m_arrSubSpreadQuote.RemoveAt(i--);
                }

                for (int i = 0; i < m_arrSubUserDefine.Count; i++)
                {
                    m_objQuoteService.UnSubUserDefine(m_arrSubUserDefine[i].Symbol, m_arrSubUserDefine[i].Param);
                    WriteLog("user define:" + m_arrSubUserDefine[i].Symbol + ", " + m_arrSubUserDefine[i].Param);
                    m_arrSubUserDefine.RemoveAt(i--);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        private void OnGreeksData(string strSymbol, GreeksData objData)
        {
            try
            {
                // Only "Volatility" greeks for recorded mix symbols are used. Rows are found by
                // objData.Symbol, the mix-symbol key, and a missing key is logged and skipped.
                if (objData.GreeksType == "Volatility" && m_arrSubGreeks.Contains(objData.Symbol))
                {
                    if (!m_mapContractInfo.ContainsKey(objData.Symbol))
                    {
                        WriteLog("cannot find the key:" + objData.Symbol + " in ContractInfo");
                        return;
                    }

                    if (VolatilityTrend2Module.m_bIsDebugMode)
                    {
                        WriteLog(
                        $"Symbol:{objData.Symbol}, Volatility:{objData.Volatility}, ATV:{objData.ATV}, TDate:{objData.TDate}, PSkew:{objData.PSkew}, CSkew:{objData.CSkew}" +
                        $", Straddle{objData.Straddle}, RCTR:{objData.RCTR}, RPTR:{objData.RPTR}, FIV:{objData.FIV}, CIV10D:{objData.CIV10D}, CIV25D:{objData.CIV25D}, PIV10D:{objData.PIV10D}" +
                        $", PIV25D:{objData.PIV25D}, FCIV25:{objData.FCIV25}, FPIV25:{objData.FPIV25}, CalendarDays:{objData.CalendarDays}, TDTime:{objData.TDTime}" +
                        $", VolatilityChangePercentString:{objData.VolatilityChangePercentString}, StraddleChangePercentString:{objData.StraddleChangePercentString}" +
                        $", StraddleChangeString:{objData.StraddleChangeString}, YATV:{objData.YATV}, StraddleWeight:{objData.StraddleWeight}");
                    }

                    // ProcessChanged compares the new IV text with the one stored for this symbol,
                    // then stores it. Its result sets the IV colour and change text written to the
                    // rows below.
                    for (int i = 0; i < m_mapContractInfo[objData.Symbol].Count; i++)
                    {
                        // 更新會變色的值給每個ContractInfoViewModel
                        ProcessChanged(objData.Symbol,
                                       objData.VolatilityString,
                                       m_mapLastVolatilityValue,
                                       m_mapLastVolatilityChangedType,
                                       out string strVolatilityChanged,
                                       out ChangedType enumVolatilityChangedType);

                        // 更新ContractInfo
                        m_mapContractInfo[objData.Symbol][i].TDate = GlobalFunction.ToStringOrDash(objData.TDate);
                        m_mapContractInfo[objData.Symbol][i].TDate2 = GlobalFunction.ToStringOrDash(objData.TDate2);

                        // Display type 0 writes the dollar forms of ATV and Straddle, and 1 writes
                        // the percentage forms. Any other value leaves those six fields as they
                        // were.
                        if (VolatilityTrend2Module.m_objIGobalSetting.ATMStraddleDisplayType == 0)
                        {
                            // Amount
                            m_mapContractInfo[objData.Symbol][i].ATV = objData.ATVDollarString;
                            m_mapContractInfo[objData.Symbol][i].ATVChanged = objData.ATVDollarChangedString;
                            m_mapContractInfo[objData.Symbol][i].ATVPercentageChanged = "(" + objData.ATVDollarChangedPercentString + ")";

                            m_mapContractInfo[objData.Symbol][i].Straddle = objData.StraddleDollarString;
                            m_mapContractInfo[objData.Symbol][i].StraddleChanged = objData.StraddleDollarChangeString;
                            m_mapContractInfo[objData.Symbol][i].StraddlePercentageChanged = "(" + objData.StraddleDollarChangePercentString + ")";
                        }
                        else if (VolatilityTrend2Module.m_objIGobalSetting.ATMStraddleDisplayType == 1)
                        {
                            // Percentage
                            m_mapContractInfo[objData.Symbol][i].ATV = objData.ATVString;
                            m_mapContractInfo[objData.Symbol][i].ATVChanged = objData.ATVChangedString;
                            m_mapContractInfo[objData.Symbol][i].ATVPercentageChanged = "(" + objData.ATVChangedPercentString + ")";

                            m_mapContractInfo[objData.Symbol][i].Straddle = objData.StraddleString;
                            m_mapContractInfo[objData.Symbol][i].StraddleChanged = objData.StraddleChangeString;
                            m_mapContractInfo[objData.Symbol][i].StraddlePercentageChanged = objData.StraddleChangePercentString;
                        }

                        // The ATV just written to the row, in whichever display form, is stored
                        // and divided by the last UnderlyingF price. For example, ATV "12.5" with
                        // price "250" gives "(5.00%)", and the value stays "-" until a price has
                        // arrived.
                        m_mapUndeylying_Mix_LastATV[objData.Symbol] = m_mapContractInfo[objData.Symbol][i].ATV;
                        m_mapContractInfo[objData.Symbol][i].ATVPercentage = CalculateATVPercent(objData.Symbol);
                        
                        m_mapContractInfo[objData.Symbol][i].IV = objData.VolatilityString;
                        m_mapContractInfo[objData.Symbol][i].IVHigh = objData.IV_HighString;
                        m_mapContractInfo[objData.Symbol][i].IVLow = objData.IV_LowString;
                        m_mapContractInfo[objData.Symbol][i].IVAvg = objData.IV_AVGString;
                        m_mapContractInfo[objData.Symbol][i].IVSD = GlobalFunction.ToStringOrDash(objData.IV_SD);
                        m_mapContractInfo[objData.Symbol][i].IVRank = GlobalFunction.ToStringOrDash(objData.IV_Rank);
                        m_mapContractInfo[objData.Symbol][i].IVPercentile = GlobalFunction.ToStringOrDash(objData.IV_Percentile);
                        m_mapContractInfo[objData.Symbol][i].IVChanged = objData.VolatilityChangeString;
                        m_mapContractInfo[objData.Symbol][i].IVPercentageChanged = "(" + objData.VolatilityChangePercentString + ")";
                        m_mapContractInfo[objData.Symbol][i].CTail = objData.RCTRString;
                        m_mapContractInfo[objData.Symbol][i].PTail = objData.RPTRString;
                        m_mapContractInfo[objData.Symbol][i].CIV10 = objData.CIV10DString;
                        m_mapContractInfo[objData.Symbol][i].CIV25 = objData.CIV25DString;
                        m_mapContractInfo[objData.Symbol][i].PIV10 = objData.PIV10DString;
                        m_mapContractInfo[objData.Symbol][i].PIV25 = objData.PIV25DString;
                        m_mapContractInfo[objData.Symbol][i].FCIV25 = objData.FCIV25String;
                        m_mapContractInfo[objData.Symbol][i].FPIV25 = objData.FPIV25String;
                        m_mapContractInfo[objData.Symbol][i].IVValueChangedType = enumVolatilityChangedType;
                        // int.MinValue marks an unknown calendar-day count and is shown as "-".
                        m_mapContractInfo[objData.Symbol][i].Days = objData.CalendarDays == int.MinValue ? "-" : objData.CalendarDays.ToString();
                        m_mapContractInfo[objData.Symbol][i].TDTime = objData.TDTimeString;
                        m_mapContractInfo[objData.Symbol][i].DTime = objData.DTimeString;
                        m_mapContractInfo[objData.Symbol][i].CDTime = objData.CDTimeString;

                        m_mapContractInfo[objData.Symbol][i].FIV = objData.FIVString;
                        m_mapContractInfo[objData.Symbol][i].FIVChanged = objData.FIVChangeString;
                        m_mapContractInfo[objData.Symbol][i].FIVPercentageChanged = "(" + objData.FIVChangePercentString + ")";
                        m_mapContractInfo[objData.Symbol][i].CSkw = objData.CSkewString;
                        m_mapContractInfo[objData.Symbol][i].CSkwHigh = objData.CSkew_HighString;
                        m_mapContractInfo[objData.Symbol][i].CSkwLow = objData.CSkew_LowString;
                        m_mapContractInfo[objData.Symbol][i].CSkwRank = GlobalFunction.ToStringOrDash(objData.CSkew_Rank);
                        m_mapContractInfo[objData.Symbol][i].CSkwPercentile = GlobalFunction.ToStringOrDash(objData.CSkew_Percentile);
                        m_mapContractInfo[objData.Symbol][i].CSkwChanged = objData.CSkewChangeString;
                        m_mapContractInfo[objData.Symbol][i].CSkwPercentageChanged = "(" + objData.CSkewChangePercentString + ")";
                        m_mapContractInfo[objData.Symbol][i].PSkw = objData.PSkewString;
                        m_mapContractInfo[objData.Symbol][i].PSkwHigh = objData.PSkew_HighString;
                        m_mapContractInfo[objData.Symbol][i].PSkwLow = objData.PSkew_LowString;
                        m_mapContractInfo[objData.Symbol][i].PSkwRank = GlobalFunction.ToStringOrDash(objData.PSkew_Rank);
                        m_mapContractInfo[objData.Symbol][i].PSkwPercentile = GlobalFunction.ToStringOrDash(objData.PSkew_Percentile);
                        m_mapContractInfo[objData.Symbol][i].PSkwChanged = objData.PSkewChangeString;
                        m_mapContractInfo[objData.Symbol][i].PSkwPercentageChanged = "(" + objData.PSkewChangePercentString + ")";
                        m_mapContractInfo[objData.Symbol][i].SpreadRank = GlobalFunction.ToStringOrDash(objData.Spread_Rank);
                        m_mapContractInfo[objData.Symbol][i].SpreadPercentile = GlobalFunction.ToStringOrDash(objData.Spread_Percentile);

                        // IVValueChanged is overwritten only when ProcessChanged produced text. So
                        // the previous change text stays when there was nothing to compare
                        // against.
                        if (!string.IsNullOrEmpty(strVolatilityChanged))
                            m_mapContractInfo[objData.Symbol][i].IVValueChanged = strVolatilityChanged; //數值有變化才變色

                        #region 改善"-"的顯示 - Avoid repeating access same function and update this value next time.
                        // Trading days are fetched only while the row still shows "-". Once a
                        // non-dash result is stored, the quote service is not asked again for that
                        // row. The range is the current year's first and last day as yyyyMMdd
                        // integers, built as Year*10000+101 and Year*10000+1231.
                        if (m_mapContractInfo[objData.Symbol][i].TradingDays == "-")
                        {
                            int iStart  = DateTime.Now.Year * 10000 + 101;
                            int iEnd    = DateTime.Now.Year * 10000 + 1231;
                            m_mapContractInfo[objData.Symbol][i].TradingDays = m_objQuoteService.GetTradeingDays(strSymbol, iStart, iEnd).ToString();
                        }
                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        private void OnQuoteData(string strSymbol, QuoteData objData)
        {
            try
            {
                //設定是否為「Spread報價」
                bool bIsSpreadData = false;
                // Spread names are checked first because spread quotes arrive through the same
                // OnQuoteData event as plain quotes. A symbol in neither list is ignored.
                if (m_arrSubSpreadQuote.Contains(strSymbol))
                    bIsSpreadData = true;

                //檢查是否為色須訂閱的報價
                if (!m_arrSubQuote.Contains(strSymbol) && !bIsSpreadData)
                    return;

                if (bIsSpreadData)//價差報價
                    ProcessSpreadQuote(objData);
                else //一般報價
                    ProcessQuoteData(objData);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        private void OnUserDefineData(string strSymbol, UserDefineData objQuoteData)
        {
            try
            {
                // Data is filtered by objQuoteData.Symbol against the recorded user-defined names,
                // and the rows are also found by that symbol.
                if (m_arrSubUserDefine.FindIndex(objData => objData.Symbol == objQuoteData.Symbol) == -1)
                    return;

                //檢查有沒有UI界面物件需求更改
                if (!m_mapContractInfo.ContainsKey(objQuoteData.Symbol))
                {
                    WriteLog($"cannot find the key:{objQuoteData.Symbol} in ContractInfo");
                    return;
                }

                if (VolatilityTrend2Module.m_bIsDebugMode)
                {
                    WriteLog($"Symbol:{objQuoteData.Symbol}, RTHV1:{objQuoteData.RTHV1}, RTHV2:{objQuoteData.RTHV2}, RTHV3:{objQuoteData.RTHV3}, RTHV4:{objQuoteData.RTHV4}" +
                             $", RTHV5:{objQuoteData.RTHV5}, RTHV6:{objQuoteData.RTHV6}, RTHV7:{objQuoteData.RTHV7}, HV_YZ1:{objQuoteData.HV_YZ1}, HV_YZ2:{objQuoteData.HV_YZ2}" +
                             $", HV_YZ3:{objQuoteData.HV_YZ3}, HV_YZ4:{objQuoteData.HV_YZ4}, HV_YZ5:{objQuoteData.HV_YZ5}, HV_YZ6:{objQuoteData.HV_YZ6}, HV_YZ7:{objQuoteData.HV_YZ7}" +
                             $", HV_EWMA1:{objQuoteData.HV_EWMA1}, HV_EWMA2:{objQuoteData.HV_EWMA2}, HV_EWMA3:{objQuoteData.HV_EWMA3}, HV_EWMA4:{objQuoteData.HV_EWMA4}" +
                             $", HV_EWMA5:{objQuoteData.HV_EWMA5}, HV_EWMA6:{objQuoteData.HV_EWMA6}, HV_EWMA7:{objQuoteData.HV_EWMA7}");
                }
                
                // The column group is picked from the last character of the callback's strSymbol:
                // "1", "2" or "3", as built in SubUserDefine. Any other final character updates
                // nothing, and an empty strSymbol makes Substring throw, which the catch logs.
                string strSufn = strSymbol.Substring(strSymbol.Length - 1);
                for (int i = 0; i < m_mapContractInfo[objQuoteData.Symbol].Count; i++)
                {
                    switch (strSufn)
                    {
                        case "1":
                            m_mapContractInfo[objQuoteData.Symbol][i].HV5 = objQuoteData.RTHV1String;
                            m_mapContractInfo[objQuoteData.Symbol][i].HV10 = objQuoteData.RTHV2String;
                            m_mapContractInfo[objQuoteData.Symbol][i].HV20 = objQuoteData.RTHV3String;
                            m_mapContractInfo[objQuoteData.Symbol][i].HV30 = objQuoteData.RTHV4String;
                            m_mapContractInfo[objQuoteData.Symbol][i].HV40 = objQuoteData.RTHV5String;
                            m_mapContractInfo[objQuoteData.Symbol][i].HV60 = objQuoteData.RTHV6String;
                            m_mapContractInfo[objQuoteData.Symbol][i].HV80 = objQuoteData.RTHV7String;
                            
                            m_mapContractInfo[objQuoteData.Symbol][i].HV5_YZ = objQuoteData.HV_YZ1String;
                            m_mapContractInfo[objQuoteData.Symbol][i].HV10_YZ = objQuoteData.HV_YZ2String;
                            m_mapContractInfo[objQuoteData.Symbol][i].HV20_YZ = objQuoteData.HV_YZ3String;
                            m_mapContractInfo[objQuoteData.Symbol][i].HV30_YZ = objQuoteData.HV_YZ4String;
                            m_mapContractInfo[objQuoteData.Symbol][i].HV40_YZ = objQuoteData.HV_YZ5String;
                            m_mapContractInfo[objQuoteData.Symbol][i].HV60_YZ = objQuoteData.HV_YZ6String;
                            m_mapContractInfo[objQuoteData.Symbol][i].HV80_YZ = objQuoteData.HV_YZ7String;
                            
                            m_mapContractInfo[objQuoteData.Symbol][i].HV5_EWMA = objQuoteData.HV_EWMA1String;
                            m_mapContractInfo[objQuoteData.Symbol][i].HV10_EWMA = objQuoteData.HV_EWMA2String;
                            m_mapContractInfo[objQuoteData.Symbol][i].HV20_EWMA = objQuoteData.HV_EWMA3String;
                            m_mapContractInfo[objQuoteData.Symbol][i].HV30_EWMA = objQuoteData.HV_EWMA4String;
                            m_mapContractInfo[objQuoteData.Symbol][i].HV40_EWMA = objQuoteData.HV_EWMA5String;
                            m_mapContractInfo[objQuoteData.Symbol][i].HV60_EWMA = objQuoteData.HV_EWMA6String;
                            m_mapContractInfo[objQuoteData.Symbol][i].HV80_EWMA = objQuoteData.HV_EWMA7String;
                            // Runs inside the row loop, so its checks are logged once for each row
                            // under this symbol.
                            CheckUserDefineData1(objQuoteData);
                            break;
                        case "2":
                            m_mapContractInfo[objQuoteData.Symbol][i].HV90 = objQuoteData.RTHV1String;
                            m_mapContractInfo[objQuoteData.Symbol][i].HV120 = objQuoteData.RTHV2String;
                            m_mapContractInfo[objQuoteData.Symbol][i].HV180 = objQuoteData.RTHV3String;
                            m_mapContractInfo[objQuoteData.Symbol][i].HV245 = objQuoteData.RTHV4String;
                            
                            m_mapContractInfo[objQuoteData.Symbol][i].HV90_YZ = objQuoteData.HV_YZ1String;
                            m_mapContractInfo[objQuoteData.Symbol][i].HV120_YZ = objQuoteData.HV_YZ2String;
                            m_mapContractInfo[objQuoteData.Symbol][i].HV180_YZ = objQuoteData.HV_YZ3String;
                            m_mapContractInfo[objQuoteData.Symbol][i].HV245_YZ = objQuoteData.HV_YZ4String;
                            
                            m_mapContractInfo[objQuoteData.Symbol][i].HV90_EWMA = objQuoteData.HV_EWMA1String;
                            m_mapContractInfo[objQuoteData.Symbol][i].HV120_EWMA = objQuoteData.HV_EWMA2String;
                            m_mapContractInfo[objQuoteData.Symbol][i].HV180_EWMA = objQuoteData.HV_EWMA3String;
                            m_mapContractInfo[objQuoteData.Symbol][i].HV245_EWMA = objQuoteData.HV_EWMA4String;
                            CheckUserDefineData2(objQuoteData);
                            break;
                        case "3":
                            m_mapContractInfo[objQuoteData.Symbol][i].RV5 = objQuoteData.RTRV1String;
                            m_mapContractInfo[objQuoteData.Symbol][i].RV10 = objQuoteData.RTRV2String;
                            m_mapContractInfo[objQuoteData.Symbol][i].RV20 = objQuoteData.RTRV3String;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 檢查HV, HV_YZ, HV_EWMA欄位中有無組合為兩筆數字的情況(要屏除在兩種類別中的值)  ex: HV, HV_EWMA = 100%, 100%
        /// </summary>
        /// <param name="index"></param>
        /// <param name="HV"></param>
        /// <param name="HV_YZ"></param>
        /// <param name="HV_EWMA"></param>
        private void CheckUserDefineDataHelper(int index, string HV, string HV_YZ, string HV_EWMA)
        {
            // Counts how many of the three series show "-" for one period. Exactly two dashes are
            // logged with the period and values; zero, one or three stay silent.
            int count = 0;
            
            if (HV == "-")
                count++;

            if (HV_YZ == "-")
                count++;

            if (HV_EWMA == "-")
                count++;

            if (count == 2) // HV, HV_YZ, HV_EWMA 其中兩種為 "-", 表示數值有組合為兩筆數字的可能性.
                WriteLog($"index={index}, HV={HV}, HV_YZ={HV_YZ}, HV_EWMA={HV_EWMA}");
        }
        /// <summary>
        /// Passes each period label with the matching RTHV, HV_YZ and HV_EWMA strings of the .1
        /// series. The label is only printed.
        /// </summary>
        private void CheckUserDefineData1(UserDefineData objQuoteData)
        {
            CheckUserDefineDataHelper(5, objQuoteData.RTHV1String, objQuoteData.HV_YZ1String, objQuoteData.HV_EWMA1String);
            CheckUserDefineDataHelper(10, objQuoteData.RTHV2String, objQuoteData.HV_YZ2String, objQuoteData.HV_EWMA2String);
            CheckUserDefineDataHelper(20, objQuoteData.RTHV3String, objQuoteData.HV_YZ3String, objQuoteData.HV_EWMA3String);
            CheckUserDefineDataHelper(30, objQuoteData.RTHV4String, objQuoteData.HV_YZ4String, objQuoteData.HV_EWMA4String);
            CheckUserDefineDataHelper(40, objQuoteData.RTHV5String, objQuoteData.HV_YZ5String, objQuoteData.HV_EWMA5String);
            CheckUserDefineDataHelper(60, objQuoteData.RTHV6String, objQuoteData.HV_YZ6String, objQuoteData.HV_EWMA6String);
            CheckUserDefineDataHelper(80, objQuoteData.RTHV7String, objQuoteData.HV_YZ7String, objQuoteData.HV_EWMA7String);
        }
        /// <summary>
        /// Same checks for the four periods of the .2 series.
        /// </summary>
        private void CheckUserDefineData2(UserDefineData objQuoteData)
        {
            CheckUserDefineDataHelper(90, objQuoteData.RTHV1String, objQuoteData.HV_YZ1String, objQuoteData.HV_EWMA1String);
            CheckUserDefineDataHelper(120, objQuoteData.RTHV2String, objQuoteData.HV_YZ2String, objQuoteData.HV_EWMA2String);
            CheckUserDefineDataHelper(180, objQuoteData.RTHV3String, objQuoteData.HV_YZ3String, objQuoteData.HV_EWMA3String);
            CheckUserDefineDataHelper(245, objQuoteData.RTHV4String, objQuoteData.HV_YZ4String, objQuoteData.HV_EWMA4String);
        }

        /// <summary>
        /// 處理回傳之SpdQQuote，並更新至資料物件
        /// * 價格轉換目前只與 Spread Spd 有關, 當合成買賣價時 TC Server 會根據 BigPointVale 將 Spd 之實際價格乘以 1e+10 後回傳
        /// </summary>
        /// <param name="objData"></param>
        private void ProcessSpreadQuote(QuoteData objData)
        {
            try
            {
                // Spread quotes are matched to rows by their full spread name, registered as a key
                // in InitialMonthSymbolHelper.
                if (!m_mapContractInfo.ContainsKey(objData.Symbol))
                {
                    WriteLog("cannot find the key:" + objData.Symbol + " in ContractInfo");
                    return;
                }

                if (VolatilityTrend2Module.m_bIsDebugMode)
                {
                    WriteLog($"Symbol:{objData.Symbol}, TradingPrice:{objData.TradingPrice}");
                }
                
                // long.MinValue marks a missing price. The difference spread divides by
                // GlobalDefine.TCORE_PRICE and rounds to m_dTickSize. Its change from yesterday
                // needs both TradingPrice and ReferencePrice, and otherwise shows "-".
                for (int i = 0; i < m_mapContractInfo[objData.Symbol].Count; i++)
                {
                    //價差百分比
                    if(objData.Symbol.Contains(m_strSpreadSymbolPercentTitle))
                    {
                        // Ratio spread: the raw price becomes a percent deviation from 1, and that
                        // deviation is also divided by the row's TDTime. SpdEarningsYield stays
                        // "-" until OnGreeksData has stored a TDTime that parses as a number.
                        m_mapContractInfo[objData.Symbol][i].SpdPercentChanged = CalculateSpdPercentChanged(objData.TradingPrice);
                        m_mapContractInfo[objData.Symbol][i].SpdEarningsYield = CalculateSpdEarningsYield(objData.TradingPrice, m_mapContractInfo[objData.Symbol][i].TDTime);
                    }
                    //價差
                    else
                    {
                        // Spd
                        if (objData.TradingPrice != long.MinValue)
                            m_mapContractInfo[objData.Symbol][i].Spd = GlobalFunction.ConvertValueByTickSize(objData.TradingPrice / GlobalDefine.TCORE_PRICE, m_dTickSize);
                        else
                            m_mapContractInfo[objData.Symbol][i].Spd = "-";

                        // Spd changed
                        if(objData.TradingPrice != long.MinValue && objData.ReferencePrice != long.MinValue)
                            m_mapContractInfo[objData.Symbol][i].SpdChangeFromYesterday = GlobalFunction.ConvertValueByTickSize((objData.TradingPrice - objData.ReferencePrice) / GlobalDefine.TCORE_PRICE, m_dTickSize);
                        else
                            m_mapContractInfo[objData.Symbol][i].SpdChangeFromYesterday = "-";
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 處理回傳之QQuote，並更新至資料物件
        /// </summary>
        /// <param name="objData"></param>
        private void ProcessQuoteData(QuoteData objData)
        {
            try
            {
                // Handles quotes for both Underlying.G and UnderlyingF symbols. A symbol can
                // update the price columns, the ATV% column, or both, depending on which maps it
                // appears in.
                if (VolatilityTrend2Module.m_bIsDebugMode)
                {
                    WriteLog($"Symbol:{objData.Symbol}, TradingPrice:{objData.TradingPrice}, Change:{objData.Change}, ChangePercentString:{objData.ChangePercentString}");
                }

                // 計算漲跌顏色
                ProcessChanged(objData.Symbol, 
                               objData.TradingPriceString,
                               m_mapLastPriceValue, 
                               m_mapLastPriceChangedType,
                               out string strTradingPriceChanged,
                               out ChangedType enumTradingPriceChangedType);

                // 設定 TradingPrice 相關方法，除了設定本身，也連帶更新了月份及期貨報酬率
                foreach (KeyValuePair<string, string> kvp_Moth_G in m_mapMonthUnderlyingG)
                {
                    // A quote is matched to month rows by value: each month whose Underlying.G
                    // equals the quote symbol gets the price, change and colour. All such rows
                    // share the one ProcessChanged result computed for this quote.
                    if (kvp_Moth_G.Value == objData.Symbol && m_mapContractInfo.ContainsKey(kvp_Moth_G.Key))
                    {
                        for (int i = 0; i < m_mapContractInfo[kvp_Moth_G.Key].Count; i++)
                        {
                            m_mapContractInfo[kvp_Moth_G.Key][i].Price = objData.TradingPriceString;
                            // A null change string is shown as empty text rather than left null.
                            m_mapContractInfo[kvp_Moth_G.Key][i].QuoteChanged = objData.ChangeString ?? "";
                            m_mapContractInfo[kvp_Moth_G.Key][i].QuotePercentageChanged = "(" + objData.ChangePercentString + ")";
                            m_mapContractInfo[kvp_Moth_G.Key][i].PriceChangedType = enumTradingPriceChangedType;
                            if (!string.IsNullOrEmpty(strTradingPriceChanged))
                                m_mapContractInfo[kvp_Moth_G.Key][i].PriceChanged = strTradingPriceChanged;
                        }
                    }
                }
                
                // 設定[ATV]% in "XXXX-XXXXX"
                if (m_setUnderlying_F.Contains(objData.Symbol) && m_mapContractInfo.ContainsKey(objData.Symbol))
                {
                    // The last UnderlyingF price is stored, and ATV% is recomputed for the rows
                    // under that symbol. OnGreeksData recomputes from the ATV side, so the ratio
                    // refreshes when either input moves.
                    m_mapUndeylying_F_LastPrice[objData.Symbol] = objData.TradingPriceString;
                    
                    for(int i = 0; i < m_mapContractInfo[objData.Symbol].Count; i++)
                    {
                        //資料物件
                        m_mapContractInfo[objData.Symbol][i].ATVPercentage = CalculateATVPercent(objData.Symbol);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 計算ATV Percent
        /// </summary>
        /// <param name="strSymbol"></param>
        /// <returns></returns>
        private string CalculateATVPercent(string strSymbol)
        {
            try
            {
                string strSymbolF = "";
                string strSymbolMix = "";
                // Accepts an UnderlyingF or a mix symbol and checks the F map first. For an
                // unknown symbol both names stay empty, the lookups below fail, and "-" is
                // returned.
                if (m_mapUndeylying_F_to_Mix.ContainsKey(strSymbol))
                {
                    strSymbolF = strSymbol;
                    strSymbolMix = m_mapUndeylying_F_to_Mix[strSymbol];
                }
                else if (m_mapUndeylying_Mix_to_F.ContainsKey(strSymbol))
                {
                    strSymbolMix = strSymbol;
                    strSymbolF = m_mapUndeylying_Mix_to_F[strSymbol];
                }

                if (m_mapUndeylying_Mix_LastATV.ContainsKey(strSymbolMix) && m_mapUndeylying_F_LastPrice.ContainsKey(strSymbolF))
                {
                    string strLastATV = m_mapUndeylying_Mix_LastATV[strSymbolMix];
                    string strLastPrice = m_mapUndeylying_F_LastPrice[strSymbolF];
                    double dATV;
                    double dPrice;
                    // Both strings must parse as doubles, so a "-" on either side gives "-". For
                    // example, ATV "3.2" and price "80" give 3.2 / 80 * 100 = 4, shown as
                    // "(4.00%)".
                    if (double.TryParse(strLastATV, out dATV) && double.TryParse(strLastPrice, out dPrice))
                        return $"({(dATV / dPrice * 100):0.00}%)";
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            return "-";
        }

        /// <summary>
        /// 計算Spd百分比
        /// </summary>
        /// <param name="lValue"></param>
        /// <returns></returns>
        private string CalculateSpdPercentChanged(long lValue)
        {
            try
            {
                // Puts CalculateSpd's percent in parentheses with two decimals, or returns "-"
                // when the price was missing.
                double Cal = CalculateSpd(lValue);
                if (!Double.IsNaN(Cal))
                    return $"({Cal:0.00}%)";
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            return "-";
        }

        /// <summary>
        /// 計算Spd百分比
        /// </summary>
        /// <param name="lValue"></param>
        /// <returns></returns>
        private string CalculateSpdEarningsYield(long lValue, string strTDTime)
        {
            try
            {
                double Cal = CalculateSpd(lValue);
                double dTDTime;
                if (!Double.IsNaN(Cal) && double.TryParse(strTDTime, out dTDTime))
                {
                    // The percent is divided by TDTime. For example, a 5 percent deviation with
                    // TDTime "0.5" shows "10.00%", without parentheses.
                    Cal = Cal / dTDTime;
                    return $"{Cal:0.00}%";
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            return "-";
        }

        /// <summary>
        /// 計算百分差Spd
        /// </summary>
        /// <param name="lValue"></param>
        /// <returns></returns>
        private double CalculateSpd(long lValue)
        {
            try
            {
                // Per ProcessSpreadQuote's note, the server scales the ratio by 1e10, so dividing
                // restores it and subtracting 1 gives the deviation. For example, 10,250,000,000
                // becomes 1.025, then 0.025 * 100 = 2.5. long.MinValue gives NaN, which the
                // callers test for.
                if(lValue != long.MinValue)
                    return (lValue / (double)10000000000 - 1) * 100;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            return Double.NaN;
        }

        /// <summary>
        /// Compare strValue and mapLastValue[strKey] to get the Chinese message which signifies the value has been changed
        /// </summary>
        /// <param name="strKey"></param>
        /// <param name="strValue">value from TC API</param>
        /// <param name="mapLastValue"></param>
        /// <param name="mapLastChangedType"></param>
        /// <param name="strTradingPriceChanged"></param>
        /// <param name="enumChangedType"></param>
        private void ProcessChanged(string strKey, 
                                    string strValue,
                                    Dictionary<string, string> mapLastValue, 
                                    Dictionary<string, ChangedType> mapLastChangedType,
                                    out string strTradingPriceChanged,
                                    out ChangedType enumChangedType)
        {
            // Defaults to Par with empty text. A "-" value changes nothing, not even the stored
            // last value, so the next real value is compared with the one before the dash.
            enumChangedType = ChangedType.Par;
            strTradingPriceChanged = "";
            
            if (strValue != "-")
            {
                int iValueChanged = -1;
                // The first value for a key has nothing to compare against, so iValueChanged stays
                // -1 and the default branch below applies.
                if (mapLastValue.ContainsKey(strKey))
                    Util.GetPriceChangeStringAndColor(mapLastValue[strKey], strValue, ref strTradingPriceChanged, ref iValueChanged);

                // A result of 1 maps to Up and 2 to Down. Any other result keeps the key's
                // previous colour so a flat tick does not reset it, or Par if the key has none
                // yet.
                switch (iValueChanged)
                {
                    case 1:
                        enumChangedType = ChangedType.Up;
                        break;
                    case 2:
                        enumChangedType = ChangedType.Down;
                        break;
                    default:
                        if(mapLastChangedType.ContainsKey(strKey))
                        {
                            enumChangedType = mapLastChangedType[strKey];
                        }
                        else
                        {
                            enumChangedType = ChangedType.Par;
                        }
                        break;
                }
                // The new value and colour become the baseline for the next call with this key.
                mapLastValue[strKey] = strValue;
                mapLastChangedType[strKey] = enumChangedType;
            }
        }

        /// <summary>
        /// 儲存各欄位顯示狀態並通知刷新
        /// </summary>
        private void OnRefreshColumnVisibility()
        {
            // Writes the layout as semicolon-joined booleans, the format InitialColumnVisibility
            // parses back. For example, three columns give "True;False;True".
            Util.WriteString("VolatilityTrend2", "ColumnVisibility", string.Join(";", ColumnVisibility), GlobalDefine.USER_SETTING_PATH);

            //用來刷新報價表格
            m_objColumnVisibilityChangedEventPlatform.Publish();
        }
        
        /// <summary>
        /// 是否支持百分位數圖表
        /// </summary>
        public bool IsSupportPercentileCharts
        {
            get
            {
                return m_objModel.IsSupportPercentileCharts;
            }
            set
            {
                // Set by Initial from the exchange code; like the other properties, it notifies
                // only on an actual change.
                if (m_objModel.IsSupportPercentileCharts == value) return;
                m_objModel.IsSupportPercentileCharts = value;
                RaisePropertyChanged("IsSupportPercentileCharts");
            }
        }

        /// <summary>
        /// 刷新欄位顯示狀態
        /// </summary>
        public ICommand RefreshColumnVisibilityCommand => m_objRefreshColumnVisibilityCommand;

        private void WriteLog(string strMsg = "", bool bIsException = false, [CallerMemberName]string strCallerName= "")
        {
            // Prefixes each message with the variety code, the unique key and the calling member's
            // name, which CallerMemberName supplies. Before Initial runs, the code is empty and
            // the key is 0.
            VolatilityTrend2Module.WriteLog($"[{m_strVarietyNameCode}-{m_iUniKey}][VTProductInfoViewModel]{strCallerName}() {strMsg}", bIsException);
        }
    }
}
