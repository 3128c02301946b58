/*
 * Builds and feeds a volatility table for one product variety, with three grid rows per expiry
 * month: a header row with live autofit values, a settlement row and a user row. Initial must run
 * first. It maps each display month to its underlying future, its underlying and an optional mix
 * symbol, hooks the quote service events, and fetches event platforms named after the variety code
 * and unique key. Each month list from the toolbar goes to OnMonthUpdated, which resets
 * everything, rebuilds the rows, subscribes greeks, quotes, spread symbols and user-define feeds
 * per month, applies any saved session and publishes the selection. Incoming callbacks find the
 * row through m_mapSymbolToMonth and then m_mapGroup. Month clicks are published after a
 * one-second delay. A time picked on the ATM chart makes header requests fetch historical ticks
 * and fills into the user row.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using TCoreAPI;
using DataObject = System.Windows.DataObject;
using VolCurveManager.Enums;
using VolCurveManager.Models;
using VolCurveManager.Utilities;
using VolCurveManager.Views;

namespace VolCurveManager.ViewModels
{
    /// <summary>
    /// 
    /// </summary>
    public class ProductInfoViewModel : BindableBase
    {
        /// <summary>
        /// 
        /// </summary>
        public List<bool> ColumnVisibility
        {
            // The list is held on the model, not on this view model, so model and bindings always
            // see the same instance.
            get => m_objModel.ColumnVisibility;
            set
            {
                // This is a reference comparison, so assigning the same list instance again
                // returns early and raises no notification. Only a new list instance reaches the
                // bindings.
                if (m_objModel.ColumnVisibility == value) return;
                m_objModel.ColumnVisibility = value;
                RaisePropertyChanged(nameof(ColumnVisibility));
            }
        }

        /// <summary>
        /// ItemsSource
        /// </summary>
        public ObservableCollection<BindableBase> ItemsSource
        {
            // The grid binds to this one flat collection. Each month adds a ProductHeaderViewModel
            // followed by two ProductDataViewModel rows, so code reading it must tell rows apart
            // by type or by IsHeader.
            get => m_objModel.ItemsSource;
            set
            {
                // As with ColumnVisibility, only a new collection instance raises a notification.
                // Adding and removing rows relies on the ObservableCollection's own change events.
                if (m_objModel.ItemsSource == value) return;
                m_objModel.ItemsSource = value;
                RaisePropertyChanged(nameof(ItemsSource));
            }
        }

        /// <summary>
        /// 
        /// </summary>
        public ICommand RefreshColumnVisibilityCommand { get { return m_objRefreshColumnVisibilityCommand; } }

        // ===============================================================
        // Fields
        // ===============================================================

        #region VolCurveManagerModule Instances

        /// <summary>
        /// VolCurveManagerModule.m_objQuoteService represents all quote related interface. 
        /// </summary>
        private IQuoteService m_objQuoteService = VolCurveManagerModule.m_objQuoteService;

        /// <summary>
        /// VolCurveManagerModule.m_objGreekServices represents all greek related interface. 
        /// </summary>
        private IGreeksService m_objGreekServices = VolCurveManagerModule.m_objGreekServices;

        /// <summary>
        /// 
        /// </summary>
        private DispatcherTimer m_objMonthClickDelaySendTimer = new DispatcherTimer();

        #endregion

        #region Class Instances

        /// <summary>
        /// 
        /// </summary>
        private ProductInfo m_objModel = new ProductInfo();

        /// <summary>
        /// 
        /// </summary>
        private string m_strVarietyNameCode = "";

        /// <summary>
        /// 指定時間
        /// </summary>
        private DateTime? m_dtSpecifiedTime;

        /// <summary>
        /// 恢復 session 設定
        /// </summary>
        private DataObject m_objRestoreSetting;

        /// <summary>
        /// 熱門月份
        /// </summary>
        private string m_strHotMonth = "";

        /// <summary>
        /// 目前選取月份
        /// </summary>
        private string m_strCurSelectedMonth = "";

        /// <summary>
        /// 
        /// </summary>
        private int m_iUniKey = 0;

        /// <summary>
        /// 
        /// </summary>
        private decimal m_dTickSize = 0.0m;

        /// <summary>
        /// 
        /// </summary>
        private IEventPlatform m_objToolbarMonthChangedEventPlatform;

        /// <summary>
        /// 
        /// </summary>
        private IEventPlatform m_objSelectionChangedEventPlatform;

        /// <summary>
        /// 
        /// </summary>
        private IEventPlatform m_objToolbarCollapseListEventPlatform;

        /// <summary>
        /// 
        /// </summary>
        private IEventPlatform m_objToolbarExpandListEventPlatform;

        /// <summary>
        /// 
        /// </summary>
        private IEventPlatform m_objATMVolatilityGraphChartClickEventPlatform;

        /// <summary>
        /// 
        /// </summary>
        private IEventPlatform m_objSnapIVEventPlatform;

        /// <summary>
        /// 
        /// </summary>
        private IEventPlatform m_objSnapSettleIVEventPlatform;

        /// <summary>
        /// 
        /// </summary>
        private IEventPlatform m_objSnapHistoryIVEventPlatform;

        /// <summary>
        /// 
        /// </summary>
        private IEventPlatform m_objSaveIVEventPlatform;

        /// <summary>
        /// 
        /// </summary>
        private IEventPlatform m_objDeleteIVEventPlatform;

        /// <summary>
        /// 
        /// </summary>
        private IEventPlatform m_objATMLineStyleChangedEventPlatform;

        /// <summary>
        /// 
        /// </summary>
        private IEventPlatform m_objVolatilityCurveGraphLineStyleChangedEventPlatform;

        /// <summary>
        /// 
        /// </summary>
        private IEventPlatform m_objColumnVisibilityChangedEventPlatform;

        /// <summary>
        /// 
        /// </summary>
        private readonly RelayCommand m_objRefreshColumnVisibilityCommand;

        /// <summary>
        /// 
        /// </summary>
        private List<string> m_arrSubGreeks = new List<string>();

        /// <summary>
        /// 
        /// </summary>
        private List<string> m_arrMonthBak = new List<string>();

        /// <summary>
        /// 
        /// </summary>
        private List<string> m_arrSubQuote = new List<string>();

        /// <summary>
        /// 
        /// </summary>
        private List<string> m_arrSubCustomQuote = new List<string>();

        /// <summary>
        /// 
        /// </summary>
        private List<string> m_arrSubHistoryQuote = new List<string>();

        /// <summary>
        /// 
        /// </summary>
        private List<string> m_arrSubMatchListQuote = new List<string>();

        /// <summary>
        /// 
        /// </summary>
        private readonly string m_strCustomSymbolTitle = "TC.SP.Algo.VolCurveManager.";

        /// <summary>
        /// 
        /// </summary>
        private readonly string m_strCustomSymbolPercentTitle = "TC.SP.Algo.VolCurveManager.Percent.";

        /// <summary>
        /// 
        /// </summary>
        private readonly string m_strUserDefineTitle = "UD.AEQ.VolCurveManager.";

        /// <summary>
        /// 
        /// </summary>
        private List<UserDefineInfo> m_arrSubUserDefine = new List<UserDefineInfo>();

        /// <summary>
        /// 
        /// </summary>
        private Dictionary<string, string> m_mapUnderlyingF = new Dictionary<string, string>();

        /// <summary>
        /// 
        /// </summary>
        private Dictionary<string, string> m_mapMix = new Dictionary<string, string>();

        /// <summary>
        /// 
        /// </summary>
        private Dictionary<string, string> m_mapUnderlying = new Dictionary<string, string>();

        /// <summary>
        /// 
        /// </summary>
        private Dictionary<string, string> m_mapSymbolToMonth = new Dictionary<string, string>();

        /// <summary>
        /// 
        /// </summary>
        private Dictionary<string, ProductHeaderViewModel> m_mapGroup = new Dictionary<string, ProductHeaderViewModel>();

        /// <summary>
        /// 
        /// </summary>
        private Dictionary<string, ProductHeader> m_mapStoreData = new Dictionary<string, ProductHeader>();

        /// <summary>
        /// 
        /// </summary>
        private Dictionary<string, string> m_mapLastVolatilityValue = new Dictionary<string, string>();

        /// <summary>
        /// 
        /// </summary>
        private Dictionary<string, string> m_mapLastPriceValue = new Dictionary<string, string>();

        /// <summary>
        /// 
        /// </summary>
        private Dictionary<string, ChangedType> m_mapLastVolatilityChangedType = new Dictionary<string, ChangedType>();

        /// <summary>
        /// 
        /// </summary>
        private Dictionary<string, ChangedType> m_mapLastPriceChangedType = new Dictionary<string, ChangedType>();

        #endregion

        // ===============================================================
        // Constructors and Destructor
        // ===============================================================

        #region [public] ProductInfoViewModel(constructor)

        /// <summary>
        /// 
        /// </summary>
        public ProductInfoViewModel()
        {
            // Field initializers run before this body, so m_objModel already exists when the
            // setter stores the empty collection on it.
            ItemsSource = new ObservableCollection<BindableBase>();
            // Every column starts visible, with one flag per column up to
            // GlobalDefine.COLUMN_COUNT. The refresh command later persists these flags.
            InitialColumnVisibility();
            // The command is built here because its backing field is readonly. When executed, it
            // writes the flags to user settings and notifies the shared column platform.
            m_objRefreshColumnVisibilityCommand = new RelayCommand(OnRefreshColumnVisibility);
            // A one-second debounce applies to month clicks before the selection is published to
            // the charts.
            m_objMonthClickDelaySendTimer.Interval = TimeSpan.FromMilliseconds(1000);
            // Each tick publishes whatever arguments ProcessMonthClick last stored in the timer's
            // Tag.
            m_objMonthClickDelaySendTimer.Tick += MonthClickDelaySendTimer;
        }

        /// <summary>
        /// 
        /// </summary>
        private void InitialColumnVisibility()
        {
            // The new list is assigned through the setter, which raises one notification for the
            // empty list. The Add calls below change that same instance in place and raise none.
            ColumnVisibility = new List<bool>();
            for (int i = 0; i < GlobalDefine.COLUMN_COUNT; i++)
            {
                ColumnVisibility.Add(true);
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="objInfo"></param>
        /// <param name="iUniKey"></param>
        public void Initial(ClassTypeInfo objInfo, int iUniKey)
        {
            // Every event-platform name and every log prefix built from here on uses the variety
            // code and unique key. Initial should therefore be called once, before any month list
            // or click arrives.
            m_strVarietyNameCode = objInfo.Code;
            m_iUniKey = iUniKey;

            // With no message, the log line carries only the variety, key and caller name, which
            // marks entry into Initial.
            WriteLog();
            // Tick size and month maps are filled before any subscription is hooked.
            // InitialMonthSymbol fills m_mapUnderlyingF, m_mapUnderlying and m_mapMix, which every
            // Sub method and the history request look up by display month.
            InitialTickSize(objInfo);
            InitialMonthSymbol(objInfo);

            // Each handler hooked here first checks the symbol against this instance's own
            // subscription lists and ignores anything else. Dispose removes all five handlers.
            m_objQuoteService.OnGreeksData += OnGreeksData;
            m_objQuoteService.OnQuoteData += OnQuoteData;
            m_objQuoteService.OnUserDefineData += OnUserDefineData;
            m_objQuoteService.OnHistoryTickData += OnHistoryTickData;
            m_objQuoteService.OnMatchListData += OnMatchListData;
            
            // Because these names include the variety code and the unique key, two widgets for the
            // same variety publish on separate platforms. The six platforms fetched first are only
            // published to by this class.
            m_objSelectionChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ProductInfoSelectionChanged-{m_strVarietyNameCode}-{m_iUniKey}");
            m_objSnapIVEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ProductInfoSnapIV-{m_strVarietyNameCode}-{m_iUniKey}");
            m_objSnapSettleIVEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ProductInfoSnapSettleIV-{m_strVarietyNameCode}-{m_iUniKey}");
            m_objSnapHistoryIVEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ProductInfoSnapHistoryIV-{m_strVarietyNameCode}-{m_iUniKey}");
            m_objSaveIVEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ProductInfoSaveIV-{m_strVarietyNameCode}-{m_iUniKey}");
            m_objDeleteIVEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ProductInfoDeleteIV-{m_strVarietyNameCode}-{m_iUniKey}");
            // This event name has no variety or instance suffix, so every widget instance shares
            // it.
            m_objColumnVisibilityChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ProductInfoColumnVisibilityChanged");

            m_objToolbarMonthChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ToolbarMonthChanged-{m_strVarietyNameCode}-{m_iUniKey}");
            // The platforms used for publishing are fetched before this subscription.
            // OnMonthUpdated publishes on m_objSelectionChangedEventPlatform, which would still be
            // null if a month list were handled earlier.
            m_objToolbarMonthChangedEventPlatform.Subscribe(OnMonthUpdated);
            m_objToolbarCollapseListEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ToolbarCollapseList-{m_strVarietyNameCode}-{m_iUniKey}");
            m_objToolbarCollapseListEventPlatform.Subscribe(OnCollapseList);
            m_objToolbarExpandListEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ToolbarExpandList-{m_strVarietyNameCode}-{m_iUniKey}");
            m_objToolbarExpandListEventPlatform.Subscribe(OnExpandList);

            m_objATMLineStyleChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ATMLineStyleChanged-{m_strVarietyNameCode}-{m_iUniKey}");
            // Both line-style platforms share one handler. Whichever list arrives last sets the
            // expiry colours.
            m_objATMLineStyleChangedEventPlatform.Subscribe(OnLineStyleChanged);
            m_objVolatilityCurveGraphLineStyleChangedEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.VolatilityCurveGraphLineStyleChanged-{m_strVarietyNameCode}-{m_iUniKey}");
            m_objVolatilityCurveGraphLineStyleChangedEventPlatform.Subscribe(OnLineStyleChanged);

            m_objATMVolatilityGraphChartClickEventPlatform = VolCurveManagerModule.m_objEventPlatformFactory.FetchEventPlatform($"VolCurveManager.ATMVolatilityGraphChartClick-{m_strVarietyNameCode}-{m_iUniKey}");
            // A chart click in time mode stores m_dtSpecifiedTime. That time gates
            // ObjHeader_OnRequestHistorical and filters the history ticks and fills that come
            // back.
            m_objATMVolatilityGraphChartClickEventPlatform.Subscribe(OnSpecifiedTime);
        }

        /// <summary>
        /// 初始化最小跳動點
        /// </summary>
        /// <param name="objInfo"></param>
        private void InitialTickSize(ClassTypeInfo objInfo)
        {
            try
            {
                // Each guard logs and returns with m_dTickSize still at 0.0. That zero is then
                // what ProcessCustomQuote passes to ConvertValueByTickSize.
                if (objInfo == null)
                {
                    WriteLog("ClassTypeInfo is null");
                    return;
                }

                if (objInfo.SymbolInfoHashSet == null)
                {
                    WriteLog("SymbolInfoHashSet is null");
                    return;
                }

                if (objInfo.SymbolInfoHashSet.Count == 0)
                {
                    WriteLog("SymbolInfoHashSet count is 0");
                    return;
                }

                // Only one symbol is examined, so every month of the variety shares a single tick
                // size. HashSet enumeration order is not defined, so any member may be the one
                // taken.
                SymbolInfoBase objFirstItem = objInfo.SymbolInfoHashSet.First();

                // Both codes come from the option symbol through the library, not from the month
                // lists that InitialMonthSymbol reads later.
                string strF = TCoreAPI.Util.GetUnderlying_F(objFirstItem.Symbol);
                string strU = TCoreAPI.Util.GetUnderlying(objFirstItem.Symbol);

                decimal dTickSizeF;
                decimal dTickSizeU;

                // A lookup whose TickSize does not parse leaves that out variable at 0. A throw
                // from either lookup goes to the catch and leaves m_dTickSize unchanged.
                decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(strF).TickSize, out dTickSizeF);
                decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(strU).TickSize, out dTickSizeU);

                // The smaller of the future's and the underlying's tick size is kept, so a spread
                // between them shows enough decimals for either leg. A failed parse leaves that
                // tick size at 0, which then wins the comparison.
                if (dTickSizeF > dTickSizeU)
                {
                    // Example: a future tick of 0.5 and an underlying tick of 0.05 give 0.5 >
                    // 0.05, so 0.05 is kept. Equal ticks take the else branch and keep the
                    // future's value.
                    m_dTickSize = dTickSizeU;
                }
                else
                {
                    m_dTickSize = dTickSizeF;
                }

                WriteLog($"Symbol:{objFirstItem.Symbol}, TickSize:{dTickSizeU}, F_TickSize:{dTickSizeF}");
            }
            catch (Exception ex)
            {
                // An exception here leaves m_dTickSize at its last value, which before any
                // assignment is 0.0.
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 初始化每個月份的商品
        /// </summary>
        /// <param name="objInfo"></param>
        private void InitialMonthSymbol(ClassTypeInfo objInfo)
        {
            try
            {
                // The hot month and every map key use the display form from ConvertMonthToDisplay.
                // OnMonthUpdated compares and looks up the month strings it receives against these
                // keys, so the toolbar list has to use that same form.
                m_strHotMonth = GlobalFunction.ConvertMonthToDisplay(objInfo.HOT);

                // The raw month code in arrMonth stays paired with the display form. The raw code
                // matches OptionSymbolInfo.Month and the display form keys the maps.
                List<string> arrMonth = objInfo.MonthList.ToList();
                List<string> arrUF = objInfo.UnderlyingFList.ToList();
                List<string> arrU = objInfo.UnderlyingList.ToList();

                // Months and underlying futures are paired by index, so the lists must have the
                // same length or no month is mapped at all. The underlying list is also indexed by
                // i and is not length-checked.
                if (arrMonth.Count != arrUF.Count)
                {
                    WriteLog("MonthList and UnderlyingFList count is not equal", true);
                    WriteLog("MonthList: " + string.Join(", ", arrMonth));
                    WriteLog("UnderlyingFList: " + string.Join(", ", arrUF));
                    return;
                }

                // Each index i links the raw month, its display form, its underlying and its
                // underlying future. A shorter UnderlyingList throws out of this loop into the
                // outer catch, leaving only the months before it mapped.
                for (int i = 0; i < arrMonth.Count; i++)
                {
                    string strMonthNCode = arrMonth[i];
                    string strMonth = GlobalFunction.ConvertMonthToDisplay(arrMonth[i]);
                    string strUnderlying = arrU[i];
                    string strUnderlyingF = arrUF[i];

                    try
                    {
                        // These start empty, so a month with no option symbol in the set gets no
                        // mix entry. Its greeks and user-define data then key on the underlying
                        // future.
                        string strPrevalentSettlementPrice = "";
                        string strTradableExchange = "";
                        string strUnderlyingFPrimitiveProduct = "";

                        foreach (SymbolInfoBase objTemp in objInfo.SymbolInfoHashSet)
                        {
                            // The first option symbol of this month sets both the settlement-price
                            // check and the exchange. The exchange is taken from the third
                            // dot-separated part of the symbol.
                            if (objTemp is OptionSymbolInfo objOption && objOption.Month == strMonthNCode)
                            {
                                strUnderlyingFPrimitiveProduct = objOption.Symbol;
                                // Only whether this library value is non-empty is used. Its
                                // content never reaches the display.
                                strPrevalentSettlementPrice = TCoreAPI.Util.GetSingleInstrumentInfo("SetPRIADJ", objOption.Symbol);

                                string[] strTempSymbol = objOption.Symbol.Split('.');

                                // A symbol with fewer than three dot parts leaves the exchange
                                // empty, and an empty exchange passes the exchange test below.
                                if (strTempSymbol.Length > 2)
                                {
                                    strTradableExchange = strTempSymbol[2];
                                }
                                break;
                            }
                        }

                        // A mix symbol is built only when a settlement price exists and the
                        // exchange is neither SSE nor SZSE. It is made from the first five dot
                        // parts of the option symbol with ".mix" added, so the symbol needs at
                        // least five parts or the catch below skips this month's mix entry.
                        if (!string.IsNullOrEmpty(strPrevalentSettlementPrice) && strTradableExchange != "SSE" && strTradableExchange != "SZSE")
                        {
                            string[] strTemp = strUnderlyingFPrimitiveProduct.Split('.');
                            // Example: an option symbol P0.P1.P2.P3.P4.P5 gives
                            // P0.P1.P2.P3.P4.mix. A symbol with only four parts throws on
                            // strTemp[4] and this month gets no mix entry.
                            string strMixProduct = strTemp[0] + "." + strTemp[1] + "." + strTemp[2] + "." + strTemp[3] + "." + strTemp[4] + ".mix";

                            // Indexer assignment means a later month with the same display form
                            // replaces the earlier entry instead of throwing. The same holds for
                            // the two maps below.
                            m_mapMix[strMonth] = strMixProduct;
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog($"{ex}", true);
                    }

                    // These maps are filled even when building the mix symbol failed; in that case
                    // the month falls back to its underlying future for greeks and user-define
                    // data.
                    m_mapUnderlyingF[strMonth] = strUnderlyingF;
                    m_mapUnderlying[strMonth] = strUnderlying;

                    WriteLog(strMonth + " -> Underlying_F:" + strUnderlyingF + ", Underlying:" + strUnderlying);
                }
            }
            catch (Exception ex)
            {
                // An outer failure stops mapping at the current month. Months already written to
                // the maps stay usable for subscriptions.
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 設定指定時間
        /// </summary>
        private void OnSpecifiedTime(object obj)
        {
            try
            {
                // Payloads of another type, or ones whose mode is not Time, are ignored and leave
                // any earlier time in place.
                ChartHistoryUpdateArgs objArg = obj as ChartHistoryUpdateArgs;

                if (objArg != null && objArg.Mode == SelectionMode.Time)
                {
                    WriteLog($"Month:{objArg.SelectedMonth}, Time:{objArg.Time}");
                    // The time is not tied to objArg.SelectedMonth. A later historical request for
                    // any month uses it until the next month list clears it.
                    m_dtSpecifiedTime = objArg.Time;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public DataObject GetSetting()
        {
            try
            {
                // SelectMonth is written first as an empty string, so RestoreSetting can always
                // read it. If several headers are selected, the last one in dictionary order wins.
                DataObject objSetting = new DataObject();
                List<string> arrStackBuilder = new List<string>();
                List<string> arrShowMonthBuilder = new List<string>();

                objSetting.SetData("SelectMonth", "");

                foreach (KeyValuePair<string, ProductHeaderViewModel> objPair in m_mapGroup)
                {
                    // The stored values come from the header's getStoreData, while the selected
                    // and shown flags come from the live header. Both parts describe the same
                    // month entry.
                    ProductHeader objHeader = objPair.Value.getStoreData();

                    if (objPair.Value.IsSelected) objSetting.SetData("SelectMonth", objPair.Key);
                    // Shown months are saved in dictionary order, and RestoreSetting rebuilds
                    // DisplayMonth in that order.
                    if (objPair.Value.IsShowMonth) arrShowMonthBuilder.Add(objPair.Key);

                    // Each month is written as comma-separated key=value pairs, and months are
                    // separated by ';'. RestoreSetting splits on those two characters, so no value
                    // may contain them. The repeated PSkw, CSkw and FIV keys hold the value, the
                    // change and the percent change in that order.
                    arrStackBuilder.Add("Expiry=" + objPair.Key +
                                        ",Price=" + objHeader.Price +
                                        ",IV=" + objHeader.IV +
                                        ",PSkw=" + objHeader.PSkw +
                                        ",PSkw=" + objHeader.PSkwChanged +
                                        ",PSkw=" + objHeader.PSkwPercentageChanged +
                                        ",CSkw=" + objHeader.CSkw +
                                        ",CSkw=" + objHeader.CSkwChanged +
                                        ",CSkw=" + objHeader.CSkwPercentageChanged +
                                        ",Spd=" + objHeader.Spd +
                                        ",SpdPercent=" + objHeader.SpdPercent +
                                        ",Days=" + objHeader.Days +
                                        ",ATV=" + objHeader.ATV +
                                        ",CIV10=" + objHeader.CIV10 +
                                        ",PIV10=" + objHeader.PIV10 +
                                        ",CIV25=" + objHeader.CIV25 +
                                        ",PIV25=" + objHeader.PIV25 +
                                        ",FIV=" + objHeader.FIV +
                                        ",FIV=" + objHeader.FIVChanged +
                                        ",FIV=" + objHeader.FIVPercentageChanged +
                                        ",FCIV25=" + objHeader.FCIV25 +
                                        ",FPIV25=" + objHeader.FPIV25 +
                                        ",CTail=" + objHeader.CTail +
                                        ",PTail=" + objHeader.PTail +
                                        ",Straddle=" + objHeader.Straddle +
                                        ",HV5=" + objHeader.HV5 +
                                        ",HV10=" + objHeader.HV10 +
                                        ",HV20=" + objHeader.HV20 +
                                        ",HV30=" + objHeader.HV30 +
                                        ",HV40=" + objHeader.HV40 +
                                        ",HV60=" + objHeader.HV60 +
                                        ",HV80=" + objHeader.HV80 +
                                        ",HV90=" + objHeader.HV90 +
                                        ",HV120=" + objHeader.HV120 +
                                        ",HV180=" + objHeader.HV180 +
                                        ",HV245=" + objHeader.HV245 +
                                        ",HV5_EWMA=" + objHeader.HV5_EWMA +
                                        ",HV10_EWMA=" + objHeader.HV10_EWMA +
                                        ",HV20_EWMA=" + objHeader.HV20_EWMA +
                                        ",HV30_EWMA=" + objHeader.HV30_EWMA +
                                        ",HV40_EWMA=" + objHeader.HV40_EWMA +
                                        ",HV60_EWMA=" + objHeader.HV60_EWMA +
                                        ",HV80_EWMA=" + objHeader.HV80_EWMA +
                                        ",HV90_EWMA=" + objHeader.HV90_EWMA +
                                        ",HV120_EWMA=" + objHeader.HV120_EWMA +
                                        ",HV180_EWMA=" + objHeader.HV180_EWMA +
                                        ",HV245_EWMA=" + objHeader.HV245_EWMA +
                                        ",HV5_YZ=" + objHeader.HV5_YZ +
                                        ",HV10_YZ=" + objHeader.HV10_YZ +
                                        ",HV20_YZ=" + objHeader.HV20_YZ +
                                        ",HV30_YZ=" + objHeader.HV30_YZ +
                                        ",HV40_YZ=" + objHeader.HV40_YZ +
                                        ",HV60_YZ=" + objHeader.HV60_YZ +
                                        ",HV80_YZ=" + objHeader.HV80_YZ +
                                        ",HV90_YZ=" + objHeader.HV90_YZ +
                                        ",HV120_YZ=" + objHeader.HV120_YZ +
                                        ",HV180_YZ=" + objHeader.HV180_YZ +
                                        ",HV245_YZ=" + objHeader.HV245_YZ +
                                        ",TDate=" + objHeader.TDate +
                                        ",TDTime=" + objHeader.TDTime +
                                        ",DTime=" + objHeader.DTime);
                }

                // Example: months M1 and M2, both shown, give Data
                // "Expiry=M1,Price=…;Expiry=M2,Price=…" and ShowMonth "M1;M2". With no months,
                // both strings are empty, which RestoreSetting checks for.
                objSetting.SetData("Data", string.Join(";", arrStackBuilder));
                objSetting.SetData("ShowMonth", string.Join(";", arrShowMonthBuilder));
                return objSetting;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            // Any exception returns null instead of a partly filled DataObject, so callers must
            // allow for null.
            return null;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="objSetting"></param>
        public void SetSetting(DataObject objSetting)
        {
            try
            {
                // The object is only kept here. RestoreSetting applies it on every rebuild in
                // OnMonthUpdated, so it affects the next month list received after this call.
                m_objRestoreSetting = objSetting;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="bIsWidgetClose"></param>
        public void Dispose(bool bIsWidgetClose)
        {
            try
            {
                // ResetData runs before the handlers are removed. It releases the greek, quote,
                // custom and user-define subscriptions, and it empties m_mapGroup so that late
                // callbacks find no month.
                ResetData();

                // Null-conditional calls allow Dispose even when Initial never fetched these
                // platforms. Platforms that are only published to have nothing to unsubscribe.
                m_objToolbarMonthChangedEventPlatform?.Unsubscribe(OnMonthUpdated);
                m_objToolbarCollapseListEventPlatform?.Unsubscribe(OnCollapseList);
                m_objToolbarExpandListEventPlatform?.Unsubscribe(OnExpandList);
                m_objATMLineStyleChangedEventPlatform?.Unsubscribe(OnLineStyleChanged);
                m_objVolatilityCurveGraphLineStyleChangedEventPlatform?.Unsubscribe(OnLineStyleChanged);
                m_objATMVolatilityGraphChartClickEventPlatform?.Unsubscribe(OnSpecifiedTime);

                // Removing these handlers stops quote service callbacks from reaching a closed
                // widget. Removing a handler that was never added does nothing.
                m_objQuoteService.OnGreeksData -= OnGreeksData;
                m_objQuoteService.OnQuoteData -= OnQuoteData;
                m_objQuoteService.OnUserDefineData -= OnUserDefineData;
                m_objQuoteService.OnHistoryTickData -= OnHistoryTickData;
                m_objQuoteService.OnMatchListData -= OnMatchListData;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private void ResetData()
        {
            // UnsubAllQuote sends an unsubscribe for each entry in the greek, quote, custom-quote
            // and user-define lists. It removes each entry as it goes.
            UnsubAllQuote();

            // If UnsubAllQuote stops on an exception, greek symbols can remain in the list.
            // Clearing it makes OnGreeksData reject them. m_mapStoreData, m_mapSymbolToMonth and
            // the last-value maps are kept, so saved user values and change colours carry into the
            // rebuilt rows.
            m_arrSubGreeks.Clear();
            m_mapGroup.Clear();

            // Rows are bound to the grid, so they are cleared on the UI thread. The greek list and
            // group map are cleared before this, so callbacks arriving meanwhile find no month and
            // return early.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Dispatcher.Invoke waits until the UI thread has run this block, so the rows are
                // gone when ResetData returns. Unhooking each header stops removed rows from
                // calling back into this instance.
                for (int i = 0; i < ItemsSource.Count; i++)
                {
                    if (ItemsSource[i] is ProductHeaderViewModel objHeader)
                    {
                        objHeader.OnMonthClick -= ObjHeader_OnMonthClick;
                        objHeader.OnShowMonthClick -= ObjHeader_OnShowMonthClick;
                        objHeader.OnSnappedAutofit -= ObjHeader_OnSnappedAutofit;
                        objHeader.OnSnappedSettle -= ObjHeader_OnSnappedSettle;
                        objHeader.OnDeleted -= ObjHeader_OnDeleted;
                        objHeader.OnSaved -= ObjHeader_OnSaved;
                        objHeader.OnRequestHistorical -= ObjHeader_OnRequestHistorical;
                    }
                }

                ItemsSource.Clear();
            });
        }

        /// <summary>
        /// 恢復session
        /// </summary>
        /// <param name="objArg"></param>
        private void RestoreSetting(ref ChartHistoryUpdateArgs objArg)
        {
            try
            {
                if (m_objRestoreSetting != null)
                {
                    // GetData returns null for a missing key, and ToString on null throws into the
                    // catch. A DataObject built by GetSetting always has all three keys.
                    string strData = m_objRestoreSetting.GetData("Data").ToString();
                    string strSelectedMonth = m_objRestoreSetting.GetData("SelectMonth").ToString();
                    string strShowMonth = m_objRestoreSetting.GetData("ShowMonth").ToString();

                    WriteLog("SelectMonth:" + strSelectedMonth + ", ShowMonth:" + strShowMonth);

                    // The saved selection replaces the hot-month choice made in OnMonthUpdated.
                    // When ShowMonth is empty, it stays in place even if no current row has that
                    // month.
                    objArg.SelectedMonth = strSelectedMonth;

                    // Clearing drops the hot month that OnMonthUpdated added. Only months listed
                    // in ShowMonth and present in m_mapGroup are added back below.
                    objArg.DisplayMonth.Clear();
                    if (strData != "")
                    {
                        string[] arrItem = strData.Split(';');
                        // One ProductHeader instance is reused for every month entry, so a field
                        // that a later entry does not set keeps the value from the entry before
                        // it.
                        ProductHeader objStoreData = new ProductHeader();

                        for (int x = 0; x < arrItem.Length; x++)
                        {
                            string[] arrContent = arrItem[x].Split(',');

                            for (int i = 0; i < arrContent.Length; i++)
                            {
                                // Example: "IV=12.5" gives key "IV" and value "12.5", and "IV="
                                // gives the key with an empty value. Only the text between the
                                // first and second '=' is kept.
                                string strKey = arrContent[i].Split('=')[0];
                                // Every comma-separated part must contain '='; a part without it
                                // throws, and the catch then abandons the rest of the restore. A
                                // value containing ',' or '=' would be split the same way.
                                string strValue = arrContent[i].Split('=')[1];

                                // Month entries are keyed "Month", but GetSetting writes
                                // "Expiry=", so in this method the expiry is taken from whatever
                                // SetProductData does with that key.
                                if (strKey == "Month")
                                {
                                    objStoreData.Expiry = strValue;
                                }
                                else
                                {
                                    GlobalFunction.SetProductData(objStoreData, strKey, strValue);
                                }
                            }

                            // Entries for months that are not in the current list are skipped, as
                            // are months whose header has no user child.
                            if (m_mapGroup.ContainsKey(objStoreData.Expiry))
                            {
                                ProductHeaderViewModel objHeader = m_mapGroup[objStoreData.Expiry];
                                ProductDataViewModel objUser = objHeader.GetChild(FitType.User);

                                if (objUser != null)
                                {
                                    // Each month stored in m_mapStoreData gets its own new
                                    // ProductHeader. The same values are also written into the
                                    // visible user row.
                                    ProductHeader objRestoreData = new ProductHeader();
                                    GlobalFunction.CopyProductData(objRestoreData, objStoreData);
                                    GlobalFunction.CopyProductData(objUser, objStoreData);

                                    // Keeping the entry lets later rebuilds reapply it through
                                    // SetStoreData, and lets ObjHeader_OnDeleted remove it.
                                    m_mapStoreData[objStoreData.Expiry] = objRestoreData;
                                    objHeader.SetStoreData(objRestoreData);
                                }
                            }
                        }
                    }

                    if (strShowMonth != "")
                    {
                        string[] arrItem = strShowMonth.Split(';');
                        bool bIsExist = false;

                        // When a show-month list was saved, only the saved selected month stays
                        // selected and shown, and then every month in the list is shown. If the
                        // saved selection is no longer present, it is cleared so that
                        // OnMonthUpdated falls back to the first month.
                        foreach (KeyValuePair<string, ProductHeaderViewModel> objPair in m_mapGroup)
                        {
                            if (objPair.Key == strSelectedMonth)
                            {
                                objPair.Value.IsSelected = true;
                                objPair.Value.IsShowMonth = true;

                                bIsExist = true;
                            }
                            else
                            {
                                objPair.Value.IsSelected = false;
                                objPair.Value.IsShowMonth = false;
                            }
                        }

                        // Saved months that are not in the current list are dropped. The saved
                        // selected month enters DisplayMonth only if it is also in this list.
                        for (int i = 0; i < arrItem.Length; i++)
                        {
                            if (m_mapGroup.ContainsKey(arrItem[i]))
                            {
                                ProductHeaderViewModel objHeader = m_mapGroup[arrItem[i]];
                                objHeader.IsShowMonth = true;

                                objArg.DisplayMonth.Add(objHeader.Expiry);
                            }
                        }

                        if (!bIsExist)
                        {
                            objArg.SelectedMonth = "";
                        }
                    }
                }
                else
                {
                    WriteLog("RestoreSetting is null");
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        private void OnMonthUpdated(object obj)
        {
            try
            {
                // Any payload that is not a List<string> is ignored, with no reset, so the current
                // rows and subscriptions stay as they were.
                List<string> arrMonth = obj as List<string>;

                if (arrMonth != null)
                {
                    ChartHistoryUpdateArgs objArg = new ChartHistoryUpdateArgs();
                    // This copy is what ObjHeader_OnSetting passes to the settings window.
                    m_arrMonthBak = arrMonth.ToList(); //保存一份月份設定

                    WriteLog("Month:" + string.Join(",", arrMonth));

                    m_dtSpecifiedTime = null;
                    // Everything from the previous list is unsubscribed and removed before new
                    // rows are built, so no header from the old list survives.
                    ResetData();

                    // Mode None marks a plain month selection, unlike the Time mode that
                    // OnSpecifiedTime reacts to.
                    objArg.Mode = SelectionMode.None;
                    objArg.DisplayMonth = new List<string>();

                    for (int i = 0; i < arrMonth.Count; i++)
                    {
                        // Each month gets a header plus two child rows. Only the user row is built
                        // with the unique key, and the header starts in Autofit mode.
                        ProductHeaderViewModel objHeader = new ProductHeaderViewModel();
                        objHeader.IsHeader = true;

                        ProductDataViewModel objUser = new ProductDataViewModel(m_iUniKey);
                        objUser.IsHeader = false;

                        ProductDataViewModel objSettlement = new ProductDataViewModel();
                        objSettlement.IsHeader = false;

                        string strExpireMonth = arrMonth[i];

                        objHeader.Expiry = strExpireMonth;
                        objHeader.FitType = FitType.Autofit;
                        objHeader.AddChild(FitType.Settlement, objSettlement);
                        objHeader.AddChild(FitType.User, objUser);

                        objHeader.OnMonthClick += ObjHeader_OnMonthClick;
                        objHeader.OnShowMonthClick += ObjHeader_OnShowMonthClick;
                        objHeader.OnSnappedAutofit += ObjHeader_OnSnappedAutofit;
                        objHeader.OnSnappedSettle += ObjHeader_OnSnappedSettle;
                        objHeader.OnDeleted += ObjHeader_OnDeleted;
                        objHeader.OnSaved += ObjHeader_OnSaved;
                        objHeader.OnSetting += ObjHeader_OnSetting;
                        objHeader.OnRequestHistorical += ObjHeader_OnRequestHistorical;

                        // A match with the display-form hot month selects the row, flags it as hot
                        // and puts it on display. A later saved session can still override that
                        // selection.
                        if (m_strHotMonth == strExpireMonth)
                        {
                            objHeader.IsSelected = true;
                            objHeader.IsHot = true;

                            objArg.SelectedMonth = strExpireMonth;
                            objArg.DisplayMonth.Add(strExpireMonth);
                        }

                        objUser.FitType = FitType.User;
                        objSettlement.FitType = FitType.Settlement;

                        // Values the user saved earlier in this session are carried over to the
                        // rebuilt header.
                        if (m_mapStoreData.ContainsKey(strExpireMonth))
                        {
                            objHeader.SetStoreData(m_mapStoreData[strExpireMonth]);
                        }

                        // The rows are added in header, settlement, user order; the grid shows
                        // each month as these three consecutive rows.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            ItemsSource.Add(objHeader);
                            ItemsSource.Add(objSettlement);
                            ItemsSource.Add(objUser);
                        });

                        // The header is registered before the subscriptions below, so callbacks
                        // for this month's symbols can resolve the month to its header as soon as
                        // they arrive.
                        m_mapGroup[strExpireMonth] = objHeader;

                        // SubGreeks also sends the month's pricing-model setting before
                        // subscribing. SubCustomQuote sends the spread formulas before subscribing
                        // to their symbols. A month missing from the maps is only logged by each
                        // of them.
                        SubGreeks(strExpireMonth);
                        SubQuote(strExpireMonth);
                        SubCustomQuote(strExpireMonth);
                        SubUserDefine(strExpireMonth);
                    }

                    // The saved session, if any, runs after all rows exist, because it looks
                    // months up in m_mapGroup. It can override the selected month and the months
                    // on display.
                    RestoreSetting(ref objArg);

                    // If there is no hot month and no usable saved selection, the first month is
                    // selected so the chart always has a month to show. An empty month list
                    // selects nothing.
                    if (string.IsNullOrEmpty(objArg.SelectedMonth) && arrMonth.Count != 0)
                    {
                        // The first month is always in m_mapGroup here, because every listed month
                        // was added in the loop above.
                        m_mapGroup[arrMonth[0]].IsSelected = true;

                        objArg.SelectedMonth = arrMonth[0];

                        if (!objArg.DisplayMonth.Contains(arrMonth[0]))
                            objArg.DisplayMonth.Add(arrMonth[0]);
                    }

                    // ObjHeader_OnMonthClick compares later clicks against this value to decide
                    // which month to take off display.
                    m_strCurSelectedMonth = objArg.SelectedMonth;

                    // The selection after a rebuild is published at once. Only clicks on headers
                    // go through the delay timer.
                    m_objSelectionChangedEventPlatform.Publish(objArg);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="strExpire"></param>
        private void ObjHeader_OnSetting(string strExpire)
        {
            // ShowDialog keeps this handler waiting until the window closes. The window receives
            // this instance's month copy, greek list and future map.
            SettingWindow objWindow = new SettingWindow(m_strVarietyNameCode, m_iUniKey, m_arrMonthBak, m_arrSubGreeks, m_mapUnderlyingF);

            objWindow.ShowDialog();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="strExpire"></param>
        private void ObjHeader_OnSaved(string strExpire)
        {
            try
            {
                WriteLog();

                // The header's current values become the stored copy that later rebuilds reapply.
                // An unknown month throws on the indexer, and the catch then skips the publish.
                m_mapStoreData[strExpire] = m_mapGroup[strExpire].getStoreData();
                m_objSaveIVEventPlatform.Publish(strExpire);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="strExpire"></param>
        private void ObjHeader_OnDeleted(string strExpire)
        {
            WriteLog();

            // Remove on a missing key does nothing, and the delete is published either way.
            m_mapStoreData.Remove(strExpire);
            m_objDeleteIVEventPlatform.Publish(strExpire);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="strExpire"></param>
        private void ObjHeader_OnSnappedSettle(string strExpire)
        {
            WriteLog();
            // The month is forwarded on this instance's settlement snap platform. This class takes
            // no other action for it.
            m_objSnapSettleIVEventPlatform.Publish(strExpire);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="strExpire"></param>
        private void ObjHeader_OnSnappedAutofit(string strExpire)
        {
            WriteLog();
            // Like the settlement snap, only the month is published. The autofit values themselves
            // stay on the header.
            m_objSnapIVEventPlatform.Publish(strExpire);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="strMonth"></param>
        private void ObjHeader_OnRequestHistorical(string strMonth)
        {
            WriteLog();

            // Historical values are requested only after a time was chosen on the ATM chart. A new
            // month list clears that time.
            if (m_dtSpecifiedTime.HasValue)
            {
                // Both spread formulas are registered again here, in case the history view needs
                // the custom symbols before SubCustomQuote has run. Registering them again
                // overwrites the same symbol names.
                EditSpread(GlobalFunction.GetUSymbol(m_mapUnderlyingF[strMonth], m_mapUnderlying[strMonth]), m_mapUnderlying[strMonth]);

                // The history tick comes from the mix symbol when the month has one, and from the
                // underlying future otherwise, matching the greek key SubGreeks used. The two
                // spread symbols get fill requests in both branches.
                if (m_mapMix.ContainsKey(strMonth))
                {
                    // The mix symbol was mapped to its month by SubGreeks, so both handlers can
                    // resolve it. Its fill updates the user row's Price.
                    SubHistoryTick(m_mapMix[strMonth]);
                    SubMatchList(m_mapMix[strMonth]);

                    SubMatchList(m_strCustomSymbolTitle + GlobalFunction.GetUSymbol(m_mapUnderlyingF[strMonth], m_mapUnderlying[strMonth]) + m_mapUnderlying[strMonth]);
                    SubMatchList(m_strCustomSymbolPercentTitle + GlobalFunction.GetUSymbol(m_mapUnderlyingF[strMonth], m_mapUnderlying[strMonth]) + m_mapUnderlying[strMonth]);
                }
                else
                {
                    SubHistoryTick(m_mapUnderlyingF[strMonth]);
                    SubMatchList(m_mapUnderlyingF[strMonth]);

                    SubMatchList(m_strCustomSymbolTitle + GlobalFunction.GetUSymbol(m_mapUnderlyingF[strMonth], m_mapUnderlying[strMonth]) + m_mapUnderlying[strMonth]);
                    SubMatchList(m_strCustomSymbolPercentTitle + GlobalFunction.GetUSymbol(m_mapUnderlyingF[strMonth], m_mapUnderlying[strMonth]) + m_mapUnderlying[strMonth]);
                }

                // The snap is published right after the requests are sent, without waiting for
                // their data. The user row fills in as each callback arrives.
                m_objSnapHistoryIVEventPlatform.Publish(strMonth);
            }
            else
            {
                WriteLog("doesn't have specified time");
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        private void OnCollapseList(object obj)
        {
            try
            {
                WriteLog();

                // Only IsExpand changes. Selection, display and subscriptions are left as they
                // are.
                foreach (KeyValuePair<string, ProductHeaderViewModel> objPair in m_mapGroup)
                {
                    objPair.Value.IsExpand = false;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        private void OnExpandList(object obj)
        {
            try
            {
                WriteLog();

                foreach (KeyValuePair<string, ProductHeaderViewModel> objPair in m_mapGroup)
                {
                    objPair.Value.IsExpand = true;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="strMonth"></param>
        private void ObjHeader_OnMonthClick(string strMonth)
        {
            WriteLog("PreSelMonth:" + m_strCurSelectedMonth + ", SelMonth:" + strMonth);

            // When a different month is picked, the previously selected month is taken off the
            // display before the new selection is processed.
            if (m_strCurSelectedMonth != strMonth)
            {
                // Before the first month list, m_strCurSelectedMonth is empty, so the lookup fails
                // and only a log line is written.
                if (m_mapGroup.ContainsKey(m_strCurSelectedMonth))
                {
                    m_mapGroup[m_strCurSelectedMonth].IsShowMonth = false;
                }
                else
                {
                    WriteLog("cannot find the key in Group");
                }
            }

            // ProcessMonthClick then marks only strMonth as selected and gathers every month still
            // shown.
            ProcessMonthClick(strMonth);
        }

        /// <summary>
        /// 切換月份
        /// </summary>
        private void ObjHeader_OnShowMonthClick()
        {
            try
            {
                string strMonth = "";

                WriteLog();

                // The scan follows dictionary order. If no header is selected, strMonth stays
                // empty and ProcessMonthClick returns at once.
                foreach (KeyValuePair<string, ProductHeaderViewModel> objPair in m_mapGroup)
                {
                    if (objPair.Value.IsSelected)
                    {
                        strMonth = objPair.Value.Expiry;
                        break;
                    }
                }

                ProcessMonthClick(strMonth);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MonthClickDelaySendTimer(object sender, EventArgs e)
        {
            // The timer is stopped before publishing so each debounced click sends exactly once.
            m_objMonthClickDelaySendTimer.Stop();
            // Tag holds the ChartHistoryUpdateArgs from the latest click. DispatcherTimer raises
            // Tick on the dispatcher thread that created the timer.
            m_objSelectionChangedEventPlatform.Publish(m_objMonthClickDelaySendTimer.Tag);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="strMonth"></param>
        private void ProcessMonthClick(string strMonth)
        {
            try
            {
                ChartHistoryUpdateArgs objArg = new ChartHistoryUpdateArgs();
                List<string> arrMonths = new List<string>();
                bool bOtherMonthExist = false;

                WriteLog("Month:" + strMonth);

                // An empty month returns before the loop, so no selection changes and nothing is
                // published.
                if (string.IsNullOrEmpty(strMonth))
                {
                    return;
                }

                // Selection moves to strMonth alone. In the same pass, arrMonths collects every
                // month whose IsShowMonth is set, in dictionary order.
                foreach (KeyValuePair<string, ProductHeaderViewModel> objMonth in m_mapGroup)
                {
                    if (objMonth.Key == strMonth)
                    {
                        objMonth.Value.IsSelected = true;
                        bOtherMonthExist = true;
                    }
                    else
                    {
                        objMonth.Value.IsSelected = false;
                    }

                    if (objMonth.Value.IsShowMonth)
                        arrMonths.Add(objMonth.Value.Expiry);
                }

                // If the month is not in the group, the first month in the dictionary is selected
                // instead. With an empty group, ToList()[0] throws and the catch below ends the
                // click.
                if (!bOtherMonthExist) //其他顯示月份都已經關掉, 強制打開1個
                {
                    WriteLog("cannot find expired month. month:" + strMonth);

                    strMonth = m_mapGroup.ToList()[0].Key;
                    WriteLog("Select new month:" + strMonth);

                    m_mapGroup[strMonth].IsSelected = true;

                    // The fallback month is added to the list of shown months if it is missing, so
                    // the chart always receives the month it selects.
                    if (!arrMonths.Contains(strMonth))
                        arrMonths.Add(strMonth);
                }

                objArg.SelectedMonth = strMonth; //選擇要顯示月份
                objArg.DisplayMonth = arrMonths; //已經打開的月份

                // The current month is updated at once, before the delayed publish, so the next
                // click compares against this click even if the timer has not fired.
                m_strCurSelectedMonth = strMonth;

                // Publishing is debounced. Each click restarts a one-second timer and stores the
                // latest arguments in Tag, so fast clicks send only the final selection.
                m_objMonthClickDelaySendTimer.Tag = objArg;

                // stop first
                if (m_objMonthClickDelaySendTimer.IsEnabled)
                {
                    m_objMonthClickDelaySendTimer.Stop();
                }

                m_objMonthClickDelaySendTimer.Start();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="strMonth"></param>
        private void SubCustomQuote(string strMonth)
        {
            try
            {
                if (string.IsNullOrEmpty(strMonth))
                {
                    WriteLog("Month is empty");
                    return;
                }

                // Example: with future F, underlying U and GetUSymbol returning S, the symbols are
                // the plain prefix + S + U and the percent prefix + S + U. These are the same
                // names EditSpread builds from S and U.
                if (m_mapUnderlyingF.ContainsKey(strMonth) && m_mapUnderlying.ContainsKey(strMonth))
                {
                    string strSymbol = m_strCustomSymbolTitle + GlobalFunction.GetUSymbol(m_mapUnderlyingF[strMonth], m_mapUnderlying[strMonth]) + m_mapUnderlying[strMonth];             // custom index
                    string strSymbolPercent = m_strCustomSymbolPercentTitle + GlobalFunction.GetUSymbol(m_mapUnderlyingF[strMonth], m_mapUnderlying[strMonth]) + m_mapUnderlying[strMonth]; // custom index

                    // Both symbols are listed and mapped to the month before the formulas and the
                    // subscriptions are sent, so OnQuoteData accepts the very first update.
                    m_arrSubCustomQuote.Add(strSymbol);
                    m_arrSubCustomQuote.Add(strSymbolPercent);

                    m_mapSymbolToMonth[strSymbol] = strMonth;
                    m_mapSymbolToMonth[strSymbolPercent] = strMonth;

                    EditSpread(GlobalFunction.GetUSymbol(m_mapUnderlyingF[strMonth], m_mapUnderlying[strMonth]), m_mapUnderlying[strMonth]);

                    m_objQuoteService.SubSymbol(strSymbol);
                    m_objQuoteService.SubSymbol(strSymbolPercent);

                    WriteLog("CustomSymbol:" + strSymbol + ", CustomSymbolPercent:" + strSymbolPercent);
                }
                else
                {
                    WriteLog("cannot find the " + strMonth + " in m_mapUnderlyingF or m_mapUnderlying");
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="strMonth"></param>
        private void SubQuote(string strMonth)
        {
            try
            {
                if (string.IsNullOrEmpty(strMonth))
                {
                    WriteLog("Month is empty");
                    return;
                }

                if (m_mapUnderlyingF.ContainsKey(strMonth))
                {
                    // The future's updates go to ProcessQuoteData, which fills the header's Price
                    // and the settlement row's reference price. Listing is not checked for
                    // duplicates.
                    m_arrSubQuote.Add(m_mapUnderlyingF[strMonth]);
                    m_mapSymbolToMonth[m_mapUnderlyingF[strMonth]] = strMonth;

                    m_objQuoteService.SubSymbol(m_mapUnderlyingF[strMonth]);
                    WriteLog(m_mapUnderlyingF[strMonth]);
                }
                else
                {
                    WriteLog("cannot find the " + strMonth + " in m_mapUnderlyingF");
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="strMonth"></param>
        private void SubUserDefine(string strMonth)
        {
            try
            {
                if (string.IsNullOrEmpty(strMonth))
                {
                    WriteLog("Month is empty");
                    return;
                }

                if (m_mapUnderlyingF.ContainsKey(strMonth))
                {
                    UserDefineInfo objInfo1 = new UserDefineInfo();
                    UserDefineInfo objInfo2 = new UserDefineInfo();

                    // The user-define symbol uses the same key SubGreeks uses, the mix symbol or
                    // the future, with .1 or .2 appended. TargetSymbol in Param is always the
                    // future.
                    if (m_mapMix.ContainsKey(strMonth))
                    {
                        objInfo1.Symbol = m_strUserDefineTitle + m_mapMix[strMonth] + ".1";
                        objInfo2.Symbol = m_strUserDefineTitle + m_mapMix[strMonth] + ".2";

                        // Group .1 carries windows 1 and 5 through 80, and group .2 carries 1 and
                        // 90 through 245. OnUserDefineData maps RTHV1, RTHV2 and so on of each
                        // group onto these windows in order, so the lists and that mapping must
                        // change together.
                        objInfo1.Param = "TargetSymbol=" + m_mapUnderlyingF[strMonth] + ";RTHV=1,5,10,20,30,40,60,80";
                        objInfo2.Param = "TargetSymbol=" + m_mapUnderlyingF[strMonth] + ";RTHV=1,90,120,180,245";
                    }
                    else
                    {
                        objInfo1.Symbol = m_strUserDefineTitle + m_mapUnderlyingF[strMonth] + ".1";
                        objInfo2.Symbol = m_strUserDefineTitle + m_mapUnderlyingF[strMonth] + ".2";

                        objInfo1.Param = "TargetSymbol=" + m_mapUnderlyingF[strMonth] + ";RTHV=1,5,10,20,30,40,60,80";
                        objInfo2.Param = "TargetSymbol=" + m_mapUnderlyingF[strMonth] + ";RTHV=1,90,120,180,245";
                    }

                    // Both entries keep their Param, so UnsubAllQuote unsubscribes with exactly
                    // the arguments used here.
                    m_arrSubUserDefine.Add(objInfo1);
                    m_arrSubUserDefine.Add(objInfo2);

                    m_objQuoteService.SubUserDefine(objInfo1.Symbol, objInfo1.Param);
                    m_objQuoteService.SubUserDefine(objInfo2.Symbol, objInfo2.Param);

                    WriteLog("Symbol:" + objInfo1.Symbol + ", ExtParam:" + objInfo1.Param);
                    WriteLog("Symbol:" + objInfo2.Symbol + ", ExtParam:" + objInfo2.Param);
                }
                else
                {
                    WriteLog("cannot find the " + strMonth + " in m_mapUnderlyingF");
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="strMonth"></param>
        private void SubGreeks(string strMonth)
        {
            try
            {
                if (string.IsNullOrEmpty(strMonth))
                {
                    WriteLog("Month is empty");
                    return;
                }

                if (m_mapUnderlyingF.ContainsKey(strMonth))
                {
                    // The pricing-model request is sent for every month before its greek
                    // subscription, whether the stored model is the default or not.
                    SetCustomGreekSetting(strMonth);

                    if (m_mapMix.ContainsKey(strMonth))
                    {
                        // The mix symbol becomes both the greek subscription and the month lookup
                        // key. OnGreeksData and OnUserDefineData resolve the month through it.
                        m_arrSubGreeks.Add(m_mapMix[strMonth]);
                        m_mapSymbolToMonth[m_mapMix[strMonth]] = strMonth;

                        m_objQuoteService.SubGreeks(m_mapMix[strMonth], "Volatility");
                        WriteLog(m_mapMix[strMonth]);
                    }
                    else
                    {
                        m_arrSubGreeks.Add(m_mapUnderlyingF[strMonth]);
                        m_mapSymbolToMonth[m_mapUnderlyingF[strMonth]] = strMonth;

                        m_objQuoteService.SubGreeks(m_mapUnderlyingF[strMonth], "Volatility");
                        WriteLog(m_mapUnderlyingF[strMonth]);
                    }
                }
                else
                {
                    WriteLog("cannot find the " + strMonth + " in m_mapUnderlyingF");
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="strMonth"></param>
        private void SetCustomGreekSetting(string strMonth)
        {
            if (m_mapUnderlyingF.ContainsKey(strMonth))
            {
                // The pricing model is stored per variety and month, with "0" as the default. "0"
                // unsubscribes the extended greek calculation for the future, and any other value
                // subscribes it. OnGreeksData reads the same key to decide whether the E0 values
                // replace the displayed ones.
                string strPricingModel = TCoreAPI.Util.ReadString("VolCurveManager", "PricingModel_" + m_strVarietyNameCode + "_" + strMonth, "0",
                                                                    GlobalDefine.USER_SETTING_PATH, "utf-8", 1024);
                string strCustomSetting;
                // Example: the default model for future F gives
                // {"RequestFunc":"Extend","Unsub":"F"}, and any other stored value gives the same
                // with "Sub". Formatting.None keeps it on one line.
                Newtonsoft.Json.Linq.JObject objJson = new Newtonsoft.Json.Linq.JObject();
                objJson["RequestFunc"] = "Extend";

                if (strPricingModel == "0")
                {
                    objJson["Unsub"] = m_mapUnderlyingF[strMonth];
                }
                else
                {
                    objJson["Sub"] = m_mapUnderlyingF[strMonth];
                }

                strCustomSetting = objJson.ToString(Newtonsoft.Json.Formatting.None);

                m_objGreekServices.SetCustomGreekSetting(strCustomSetting);

                WriteLog(strCustomSetting);
            }
        }

        /// <summary>
        /// 取消所有訂閱
        /// </summary>
        private void UnsubAllQuote()
        {
            try
            {
                // Each entry is removed right after it is unsubscribed, and i-- keeps the index on
                // the next item. Every list ends empty even if the service call throws partway;
                // the catch stops the remaining lists from being processed.
                for (int i = 0; i < m_arrSubGreeks.Count; i++)
                {
                    // Example of the index step: with [A,B], i=0 unsubscribes A, RemoveAt(0)
                    // leaves [B], and i-- followed by i++ returns to 0, so B is handled next.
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

                for (int i = 0; i < m_arrSubCustomQuote.Count; i++)
                {
                    m_objQuoteService.UnSubSymbol(m_arrSubCustomQuote[i]);
                    WriteLog("custom quote:" + m_arrSubCustomQuote[i]);
                    m_arrSubCustomQuote.RemoveAt(i--);
                }

                for (int i = 0; i < m_arrSubUserDefine.Count; i++)
                {
                    // Symbol and Param are the pair stored by SubUserDefine, so the unsubscribe
                    // matches the subscribe call exactly.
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

        /// <summary>
        /// 訂閱埋彈
        /// </summary>
        /// <param name="strSymbol"></param>
        private void SubMatchList(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog("Symbol is empty");
                    return;
                }

                // There is no duplicate check, so requesting the same symbol twice lists it twice.
                // Each UnsubMatchList call removes one entry.
                m_arrSubMatchListQuote.Add(strSymbol);
                m_objQuoteService.SubMatchList(strSymbol, 0, 0);
                WriteLog(strSymbol);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 取消訂閱埋彈
        /// </summary>
        /// <param name="strSymbol"></param>
        private void UnsubMatchList(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog("Symbol is empty");
                    return;
                }

                // List.Remove drops only the first matching entry, and the service unsubscribe
                // runs once per call.
                if (m_arrSubMatchListQuote.Contains(strSymbol))
                {
                    m_arrSubMatchListQuote.Remove(strSymbol);
                    m_objQuoteService.UnSubMatchList(strSymbol, 0, 0);
                    WriteLog(strSymbol);
                }
                else
                {
                    WriteLog("cannot find the " + strSymbol + " in m_arrSubHistoryQuote");
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 加building custom spread
        /// </summary>
        /// <param name="strSymbolA"></param>
        /// <param name="strSymbolB"></param>
        private void EditSpread(string strSymbolA, string strSymbolB)
        {
            try
            {
                SpreadSetting objSpreadSetting = new SpreadSetting();
                // Example: A = S and B = U give plain prefix + "SU" with A.Price-B.Price, and
                // percent prefix + "SU" with A.Price/B.Price. CalculateSpdPercent later turns the
                // ratio into a percent.
                objSpreadSetting.Symbol = m_strCustomSymbolTitle + strSymbolA + strSymbolB;
                objSpreadSetting.SymbolName = objSpreadSetting.Symbol;
                objSpreadSetting.SymbolA = strSymbolA;
                objSpreadSetting.SymbolB = strSymbolB;
                objSpreadSetting.Formula = "A.Price-B.Price";

                m_objGreekServices.EditSpread(objSpreadSetting);

                objSpreadSetting = new SpreadSetting();
                objSpreadSetting.Symbol = m_strCustomSymbolPercentTitle + strSymbolA + strSymbolB;
                objSpreadSetting.SymbolName = objSpreadSetting.Symbol;
                objSpreadSetting.SymbolA = strSymbolA;
                objSpreadSetting.SymbolB = strSymbolB;
                objSpreadSetting.Formula = "A.Price/B.Price";

                m_objGreekServices.EditSpread(objSpreadSetting);

                WriteLog("SymbolA:" + strSymbolA + ", SymbolB:" + strSymbolB);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 订阅历史Tick数据
        /// </summary>
        /// <param name="strSymbol"></param>
        private void SubHistoryTick(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog("Symbol is empty");
                    return;
                }

                // There is no duplicate check. UnsubHistoryTick removes every matching entry and
                // calls the service unsubscribe once for each.
                m_arrSubHistoryQuote.Add(strSymbol);
                m_objQuoteService.SubHistoryTick(strSymbol, 0, 0, "Volatility");
                WriteLog(strSymbol);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 取消订阅历史Tick数据
        /// </summary>
        /// <param name="strSymbol"></param>
        private void UnsubHistoryTick(string strSymbol)
        {
            try
            {
                if (string.IsNullOrEmpty(strSymbol))
                {
                    WriteLog("Symbol is empty");
                    return;
                }

                // Each match is removed and i-- keeps the index on the item that moved into its
                // place, so repeated entries are all found.
                for (int i = 0; i < m_arrSubHistoryQuote.Count; i++)
                {
                    if (m_arrSubHistoryQuote[i] == strSymbol)
                    {
                        m_arrSubHistoryQuote.RemoveAt(i);
                        m_objQuoteService.UnSubHistoryTick(strSymbol, 0, 0, "Volatility");
                        WriteLog(strSymbol);
                        i--;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 埋彈資料
        /// </summary>
        /// <param name="strSymbol"></param>
        /// <param name="iStartTime"></param>
        /// <param name="iEndTime"></param>
        /// <param name="iItemCount"></param>
        private void OnMatchListData(string strSymbol, int iStartTime, int iEndTime, int iItemCount)
        {
            // This check runs outside the lock, as it also does in OnHistoryTickData.
            if (!m_arrSubMatchListQuote.Contains(strSymbol))
                return;

            WriteLog($"Symbol:{strSymbol}, StartTime:{iStartTime}, EndTime:{iEndTime}, ItemCount:{iItemCount}");

            // An item count of -1 means no data for this request; the method returns before the
            // unsubscribe, so the subscription stays open.
            if (iItemCount == -1)
            {
                return;
            }

            // Locking on the list object serializes concurrent runs of this handler. The subscribe
            // and unsubscribe methods do not take this lock.
            lock (m_arrSubMatchListQuote)
            {
                // Items are read by index from 0 upward. The loop stops at the first fill that
                // passes the checks, so at most one value is written per callback.
                for (int i = 0; i < iItemCount; i++)
                {
                    // This lookup throws if the symbol has no month, and that also covers the two
                    // custom spread symbols. They are mapped only by SubCustomQuote, which runs
                    // for every month in OnMonthUpdated.
                    string strMonth = m_mapSymbolToMonth[strSymbol];

                    MatchListData objData = m_objQuoteService.GetMatchListData(strSymbol, 0, 0, i);

                    if (objData != null)
                    {
                        // An item whose date and time cannot be turned into local time is skipped,
                        // and the next index is tried.
                        if (!GlobalFunction.GetLocalTime(objData.Date, objData.FilledTime, out DateTime dtLocalTime))
                        {
                            WriteLog($"time error!! TradingDay:{objData.Date}, TradingHours:{objData.FilledTime}");
                            continue;
                        }

                        // This uses the same rule as the history tick handler: the first fill at
                        // or after the chosen time wins, and an unset time lets every fill
                        // through.
                        if (m_dtSpecifiedTime > dtLocalTime)
                        {
                            continue;
                        }

                        if (!m_mapGroup.ContainsKey(strMonth))
                        {
                            WriteLog("cannot find " + strMonth + " in m_mapGroup");
                            // The month was removed by a reset while data was in flight. The
                            // method returns without reaching the unsubscribe, but ResetData has
                            // already cleared the grid, so only the subscription lists keep the
                            // symbol.
                            return;
                        }

                        ProductDataViewModel objData1 = m_mapGroup[strMonth].GetChild(FitType.User);

                        if (objData1 != null)
                        {
                            // The percent prefix begins with the plain custom prefix, so it must
                            // be tested first; otherwise percent ticks would be written to Spd.
                            if (strSymbol.Contains(m_strCustomSymbolPercentTitle))
                            {
                                // The percent is computed from the raw trading price, while Spd
                                // and Price take the service's formatted string.
                                objData1.SpdPercent = CalculateSpdPercent(objData.TradingPrice);
                            }
                            else if (strSymbol.Contains(m_strCustomSymbolTitle))
                            {
                                objData1.Spd = objData.TradingPriceString;
                            }
                            else
                            {
                                objData1.Price = objData.TradingPriceString;
                            }
                        }
                        else
                        {
                            WriteLog("cannot find User. Month:" + strMonth);
                        }

                        WriteLog($"Symbol:{strSymbol}, Time:{dtLocalTime}, Price:{objData.TradingPriceString}");
                        // The break ends the loop, and the unsubscribe below runs after the lock
                        // is released.
                        break;
                    }
                    else
                    {
                        // A null item is logged and the next index tried. If every item is null or
                        // before the chosen time, nothing is written and the symbol is still
                        // unsubscribed.
                        WriteLog($"is null. symbol:{strSymbol}, {i}");
                    }
                }
            }

            // unsub after receive history data
            UnsubMatchList(strSymbol);
        }

        /// <summary>
        /// 历史Tick数据
        /// </summary>
        /// <param name="strSymbol"></param>
        /// <param name="iStartTime"></param>
        /// <param name="iEndTime"></param>
        /// <param name="iItemCount"></param>
        private void OnHistoryTickData(string strSymbol, int iStartTime, int iEndTime, int iItemCount)
        {
            // Only the whole-range request is handled: a callback with a non-zero start or end
            // time is for some other request and is ignored, as is any symbol this instance never
            // subscribed.
            if (!m_arrSubHistoryQuote.Contains(strSymbol) || iStartTime != 0 || iEndTime != 0)
                return;

            WriteLog($"Symbol:{strSymbol}, StartTime:{iStartTime}, EndTime:{iEndTime}, ItemCount:{iItemCount}");

            if (iItemCount == -1)
            {
                return;
            }

            lock (m_arrSubHistoryQuote)
            {
                for (int i = 0; i < iItemCount; i++)
                {
                    // The symbol here is the mix symbol or the future requested by
                    // ObjHeader_OnRequestHistorical. SubGreeks maps either one to its month.
                    string strMonth = m_mapSymbolToMonth[strSymbol];

                    HistoryTickData objData = m_objQuoteService.GetHistoryTickData(strSymbol, 0, 0, i);

                    if (objData != null)
                    {
                        if (!GlobalFunction.GetLocalTime(objData.Date, objData.Time, out DateTime dtLocalTime))
                        {
                            WriteLog($"time error!! TradingDay:{objData.Date}, TradingHours:{objData.Time}");
                            continue;
                        }

                        // Ticks stamped before the chosen time are skipped, so the first tick at
                        // or after that time is the one that fills the user row. If the time is
                        // null the comparison is false and no tick is skipped.
                        if (m_dtSpecifiedTime > dtLocalTime)
                        {
                            continue;
                        }

                        if (!m_mapGroup.ContainsKey(strMonth))
                        {
                            WriteLog("cannot find " + strMonth + " in m_mapGroup");
                            return;
                        }

                        ProductHeaderViewModel objAutofit = m_mapGroup[strMonth];
                        ProductDataViewModel objData1 = objAutofit.GetChild(FitType.User);

                        if (objData1 != null)
                        {
                            string strCSkw = "-";
                            string strPSkw = "-";

                            // long.MinValue marks a missing value. Example: CallD 250 and
                            // Volatility 2000 give 250 / 2000 * 100 = 12.50 as the CSkw text.
                            if (objData.CallD != long.MinValue && objData.Volatility != long.MinValue)
                            {
                                strCSkw = ((decimal)objData.CallD / objData.Volatility * 100).ToString("F2");
                            }

                            if (objData.PutD != long.MinValue && objData.Volatility != long.MinValue)
                            {
                                strPSkw = ((decimal)objData.PutD / objData.Volatility * 100).ToString("F2");
                            }

                            // Days comes from the live header rather than from the tick. IV comes
                            // from the tick's formatted volatility.
                            objData1.Days = objAutofit.Days;
                            objData1.IV = objData.VolatilityString; //caculate IV
                            objData1.PSkw = strPSkw; // l_slp
                            objData1.CSkw = strCSkw; // r_slp

                            // Display type 0 shows the dollar ATV and 1 the plain ATV. Any other
                            // value leaves the user row's ATV unchanged.
                            if (VolCurveManagerModule.m_objIGobalSetting.ATMStraddleDisplayType == 0)
                            {
                                objData1.ATV = objData.ATVDollarString; // ATV_Ticks caculate
                            }
                            else if (VolCurveManagerModule.m_objIGobalSetting.ATMStraddleDisplayType == 1)
                            {
                                objData1.ATV = objData.ATVString; // ATV_Ticks caculate
                            }
                        }
                        else
                        {
                            WriteLog("cannot find User. Month:" + strMonth);
                        }

                        WriteLog($"Symbol:{strSymbol}, Vol:{objAutofit.IV}, L_Slp:{objAutofit.PSkw}, R_Slp:{objAutofit.CSkw}, Time:{objData.Time}");
                        // Only one tick is applied per callback; once the user row has values the
                        // loop stops.
                        break;
                    }
                    else
                    {
                        // A null item is logged and the next index tried. After the loop, the
                        // history subscription is dropped even if no tick passed the time filter,
                        // except when the month lookup returned early.
                        WriteLog($"is null. symbol:{strSymbol}, {i}");
                    }
                }
            }
            // unsub after receive history data
            UnsubHistoryTick(strSymbol);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="strSymbol"></param>
        /// <param name="objData"></param>
        private void OnGreeksData(string strSymbol, GreeksData objData)
        {
            try
            {
                // Only Volatility greeks are handled, which is the only type SubGreeks and
                // UnsubAllQuote use.
                if (objData.GreeksType == "Volatility")
                {
                    // Greek data is keyed by the mix symbol when one exists, otherwise by the
                    // future, matching what SubGreeks subscribed.
                    if (!m_arrSubGreeks.Contains(objData.Symbol) || !m_mapSymbolToMonth.ContainsKey(strSymbol))
                        return;

                    // GetChild returns the settlement and user rows added in OnMonthUpdated. The
                    // header itself carries the live autofit values.
                    ProductHeaderViewModel objAutofit = m_mapGroup[m_mapSymbolToMonth[strSymbol]];
                    ProductDataViewModel objSettlement = objAutofit.GetChild(FitType.Settlement);
                    ProductDataViewModel objUser = objAutofit.GetChild(FitType.User);

                    // The change colour is computed before any E0 override, so it follows the raw
                    // volatility even when the custom pricing model replaces the displayed IV.
                    ProcessChanged(objData.Symbol, objData.VolatilityString, m_mapLastVolatilityValue, m_mapLastVolatilityChangedType, out string strTradingPriceChanged, out ChangedType enumChangedType);
                    
                    // long.MinValue marks a missing trade date and is shown as "-". CalendarDays
                    // uses int.MinValue the same way below.
                    if (objData.TDate == long.MinValue)
                    {
                        objAutofit.TDate = "-";
                    }
                    else
                    {
                        objAutofit.TDate = objData.TDate.ToString();
                    }
                    objAutofit.IV = objData.VolatilityString;
                    objAutofit.IVValueChangedType = enumChangedType;
                    objAutofit.PSkw = objData.PSkewString;
                    objAutofit.PSkwChanged = objData.PSkewChangeString;
                    objAutofit.PSkwPercentageChanged = objData.PSkewChangePercentString;
                    objAutofit.CSkw = objData.CSkewString;
                    objAutofit.CSkwChanged = objData.CSkewChangeString;
                    objAutofit.CSkwPercentageChanged = objData.CSkewChangePercentString;
                    objAutofit.CTail = objData.RCTRString;
                    objAutofit.PTail = objData.RPTRString;
                    objAutofit.FIV = objData.FIVString;
                    objAutofit.FIVChanged = objData.FIVChangeString;
                    objAutofit.FIVPercentageChanged = objData.FIVChangePercentString;
                    objAutofit.CIV10 = objData.CIV10DString;
                    objAutofit.CIV25 = objData.CIV25DString;
                    objAutofit.PIV10 = objData.PIV10DString;
                    objAutofit.PIV25 = objData.PIV25DString;
                    objAutofit.FCIV25 = objData.FCIV25String;
                    objAutofit.FPIV25 = objData.FPIV25String;
                    objAutofit.Days = objData.CalendarDays == int.MinValue ? "-" : objData.CalendarDays.ToString();

                    objAutofit.TDTime = objData.TDTimeString;
                    objAutofit.DTime = objData.DTimeString;

                    objAutofit.IVPercentageChanged = objData.VolatilityChangePercentString;
                    objAutofit.IVChanged = objData.VolatilityChangeString;

                    // The same ATMStraddleDisplayType switch chooses dollar or plain values for
                    // the settlement row below and for the user row in OnHistoryTickData.
                    if (VolCurveManagerModule.m_objIGobalSetting.ATMStraddleDisplayType == 0)
                    {
                        // ATV ($)
                        objAutofit.ATV = objData.ATVDollarString;
                        objAutofit.ATVChanged = objData.ATVDollarChangedString;
                        objAutofit.ATVPercentageChanged = objData.ATVDollarChangedPercentString;

                        // Straddle ($)
                        objAutofit.Straddle = objData.StraddleDollarString;
                        objAutofit.StraddleChanged = objData.StraddleDollarChangeString;
                        objAutofit.StraddlePercentageChanged = objData.StraddleDollarChangePercentString;
                    }
                    else if (VolCurveManagerModule.m_objIGobalSetting.ATMStraddleDisplayType == 1)
                    {
                        objAutofit.ATV = objData.ATVString;
                        objAutofit.ATVChanged = objData.ATVChangedString;
                        objAutofit.ATVPercentageChanged = objData.ATVChangedPercentString;

                        // Straddle
                        objAutofit.Straddle = objData.StraddleString;
                        objAutofit.StraddleChanged = objData.StraddleChangeString;
                        objAutofit.StraddlePercentageChanged = objData.StraddleChangePercentString;
                    }

                    // An empty change string leaves the previous IVValueChanged text on screen.
                    if (strTradingPriceChanged != "") objAutofit.IVValueChanged = strTradingPriceChanged;

                    // The settlement row takes only the Pre and Y-prefixed fields, never the live
                    // ones written to the header above.
                    objSettlement.IV = objData.PreVolatilityString;
                    objSettlement.PSkw = objData.YPSkewString;
                    objSettlement.CSkw = objData.YCSkewString;
                    objSettlement.CTail = objData.YRCTRString;
                    objSettlement.PTail = objData.YRPTRString;
                    objSettlement.FIV = objData.YFIVString;
                    objSettlement.CIV10 = objData.YCIV10DString;
                    objSettlement.CIV25 = objData.YCIV25DString;
                    objSettlement.PIV10 = objData.YPIV10DString;
                    objSettlement.PIV25 = objData.YPIV25DString;
                    objSettlement.FCIV25 = objData.YFCIV25String;
                    objSettlement.FPIV25 = objData.YFPIV25String;
                    // The settlement row shows one more calendar day than the live header, because
                    // it describes the previous session. If CalendarDays is int.MinValue, adding
                    // one makes it int.MinValue + 1, not "-".
                    objSettlement.Days = (objData.CalendarDays + 1).ToString();

                    if (VolCurveManagerModule.m_objIGobalSetting.ATMStraddleDisplayType == 0)
                    {
                        objSettlement.ATV = objData.YATVDollarString;
                        objSettlement.Straddle = objData.YStraddleDollarString;
                    }
                    else if (VolCurveManagerModule.m_objIGobalSetting.ATMStraddleDisplayType == 1)
                    {
                        objSettlement.ATV = objData.YATVString;
                        objSettlement.Straddle = objData.YStraddleString;
                    }

                    // 若客戶有修改定價模型, 須轉換為客製化的數值
                    if (TCoreAPI.Util.ReadString("VolCurveManager", "PricingModel_" + m_strVarietyNameCode + "_" + m_mapSymbolToMonth[strSymbol], "0",
                                                    GlobalDefine.USER_SETTING_PATH, "utf-8", 1024) != "0") //use custom setting
                    {
                        // The model is read from user settings again on every greek update, so a
                        // changed stored value takes effect on the next update without
                        // resubscribing. E0 values of "-" leave the raw values in place.
                        if (objData.E0_ImpVolString != "-") objAutofit.IV = objData.E0_ImpVolString;
                        if (objData.E0_PSkewString != "-") objAutofit.PSkw = objData.E0_PSkewString;
                        if (objData.E0_CSkewString != "-") objAutofit.CSkw = objData.E0_CSkewString;
                        if (objData.E0_RCTRString != "-") objAutofit.CTail = objData.E0_RCTRString;
                        if (objData.E0_RPTRString != "-") objAutofit.PTail = objData.E0_RPTRString;
                        if (objData.E0_FIVString != "-") objAutofit.FIV = objData.E0_FIVString;
                        if (objData.E0_CIV10DString != "-") objAutofit.CIV10 = objData.E0_CIV10DString;
                        if (objData.E0_CIV25DString != "-") objAutofit.CIV25 = objData.E0_CIV25DString;
                        if (objData.E0_PIV10DString != "-") objAutofit.PIV10 = objData.E0_PIV10DString;
                        if (objData.E0_PIV25DString != "-") objAutofit.PIV25 = objData.E0_PIV25DString;
                        if (objData.E0_FCIV25String != "-") objAutofit.FCIV25 = objData.E0_FCIV25String;
                        if (objData.E0_FPIV25String != "-") objAutofit.FPIV25 = objData.E0_FPIV25String;
                    }

                    // C0 values are written to the user row only when that row has a price, that
                    // is, after a historical or restored price was loaded.
                    if (objUser.Price != "-")
                    {
                        // 使用者列的數值使用 C0
                        if (objData.C0_PSkewString != "-") objUser.PSkw = objData.C0_PSkewString;
                        if (objData.C0_CSkewString != "-") objUser.CSkw = objData.C0_CSkewString;
                        if (objData.C0_RCTRString != "-") objUser.CTail = objData.C0_RCTRString;
                        if (objData.C0_RPTRString != "-") objUser.PTail = objData.C0_RPTRString;
                        if (objData.C0_FIVString != "-") objUser.FIV = objData.C0_FIVString;
                        if (objData.C0_CIV10DString != "-") objUser.CIV10 = objData.C0_CIV10DString;
                        if (objData.C0_CIV25DString != "-") objUser.CIV25 = objData.C0_CIV25DString;
                        if (objData.C0_PIV10DString != "-") objUser.PIV10 = objData.C0_PIV10DString;
                        if (objData.C0_PIV25DString != "-") objUser.PIV25 = objData.C0_PIV25DString;
                        if (objData.C0_FCIV25String != "-") objUser.FCIV25 = objData.C0_FCIV25String;
                        if (objData.C0_FPIV25String != "-") objUser.FPIV25 = objData.C0_FPIV25String;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="strSymbol"></param>
        /// <param name="objData"></param>
        private void OnQuoteData(string strSymbol, QuoteData objData)
        {
            try
            {
                ProductHeaderViewModel objAutofit;
                ProductDataViewModel objSettlement;
                bool bIsCustomQuote = false;

                // A symbol goes to ProcessCustomQuote if it is one of the spread symbols and to
                // ProcessQuoteData if it is a subscribed future. Anything else returns.
                if (m_arrSubCustomQuote.Contains(strSymbol)) //customsymbol
                {
                    bIsCustomQuote = true;
                }

                if (!m_arrSubQuote.Contains(strSymbol) && !bIsCustomQuote)
                    return;

                if (!m_mapSymbolToMonth.ContainsKey(strSymbol)) return;

                // If the month no longer has a header, the indexer throws and the catch drops the
                // update.
                objAutofit = m_mapGroup[m_mapSymbolToMonth[strSymbol]];
                objSettlement = objAutofit.GetChild(FitType.Settlement);

                if (bIsCustomQuote)
                {
                    ProcessCustomQuote(objData, objAutofit, objSettlement);
                }
                else
                {
                    ProcessQuoteData(objData, objAutofit, objSettlement);
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="objData"></param>
        private void ProcessQuoteData(QuoteData objData, ProductHeaderViewModel objAutofit, ProductDataViewModel objSettlement)
        {
            try
            {
                // The price change colour keys on objData.Symbol in the price maps, which are
                // separate from the volatility maps used for IV.
                ProcessChanged(objData.Symbol, objData.TradingPriceString, m_mapLastPriceValue, m_mapLastPriceChangedType, out string strTradingPriceChanged, out ChangedType enumChangedType);

                objAutofit.Price = objData.TradingPriceString;
                objAutofit.PriceChangedType = enumChangedType;
                // A null change string shows as empty, but the percent is always wrapped, so a
                // null percent shows as "()".
                objAutofit.QuoteChanged = objData.ChangeString == null ? "" : objData.ChangeString;
                objAutofit.QuotePercentageChanged = "(" + objData.ChangePercentString + ")";

                if (strTradingPriceChanged != "") objAutofit.PriceChanged = strTradingPriceChanged;

                // The settlement row's Price is the quote's reference price, formatted by the
                // service.
                objSettlement.Price = objData.ReferencePriceString;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 自定義quote
        /// </summary>
        /// <param name="objData"></param>
        private void ProcessCustomQuote(QuoteData objData, ProductHeaderViewModel objAutofit, ProductDataViewModel objSettlement)
        {
            try
            {
                // The same prefix rule applies here: the percent prefix contains the plain one, so
                // this test has to come before the plain case.
                if (objData.Symbol.Contains(m_strCustomSymbolPercentTitle))
                {
                    objAutofit.SpdPercent = CalculateSpdPercent(objData.TradingPrice);
                    objSettlement.SpdPercent = CalculateSpdPercent(objData.ReferencePrice);
                }
                else
                {
                    string strData;

                    // Example: a raw TradingPrice of 125 times TCORE_PRICE divides back to 125
                    // before it is formatted to the tick size.
                    if (objData.TradingPrice != long.MinValue)
                    {
                        // The difference spread is scaled back to a price and then formatted to
                        // m_dTickSize, the finer of the two legs' tick sizes.
                        strData = GlobalFunction.ConvertValueByTickSize((decimal)objData.TradingPrice / GlobalDefine.TCORE_PRICE, m_dTickSize);
                    }
                    else
                    {
                        strData = "-";
                    }

                    objAutofit.Spd = strData;

                    if (objData.ReferencePrice != long.MinValue)
                    {
                        strData = GlobalFunction.ConvertValueByTickSize((decimal)objData.ReferencePrice / GlobalDefine.TCORE_PRICE, m_dTickSize);
                    }
                    else
                    {
                        strData = "-";
                    }

                    objSettlement.Spd = strData;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="strKey"></param>
        /// <param name="strValue"></param>
        /// <param name="output"></param>
        private void ProcessChanged(string strKey, string strValue, Dictionary<string, string> mapLastValue, Dictionary<string, ChangedType> mapLastChangedType, out string strTradingPriceChanged, out ChangedType enumChangedType)
        {
            enumChangedType = ChangedType.Par;
            strTradingPriceChanged = "";

            // A "-" value is treated as no data: the stored last value and colour are left alone.
            if (strValue != "-")
            {
                // iColor stays -1 when there is no earlier value, so the first update falls back
                // to the stored type or Par.
                int iColor = -1;

                // change color
                if (mapLastValue.ContainsKey(strKey))
                {
                    // The library compares the previous and new strings and fills both the change
                    // text and a colour code through the ref parameters.
                    TCoreAPI.Util.GetPriceChangeStringAndColor(mapLastValue[strKey], strValue, ref strTradingPriceChanged, ref iColor);
                }

                // Example: with last "10.5" and new "10.7", colour 1 gives Up. A code other than 1
                // or 2 keeps the previous Up or Down, so an unchanged value does not reset the
                // colour.
                switch (iColor)
                {
                    case 1:
                        enumChangedType = ChangedType.Up;
                        break;

                    case 2:
                        enumChangedType = ChangedType.Down;
                        break;

                    default:
                        if (mapLastChangedType.ContainsKey(strKey))
                        {
                            enumChangedType = mapLastChangedType[strKey];
                        }
                        else
                        {
                            enumChangedType = ChangedType.Par;
                        }
                        break;
                }

                // Only values other than "-" are stored, so the next comparison is always against
                // the last real value.
                mapLastValue[strKey] = strValue;
                mapLastChangedType[strKey] = enumChangedType;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="lValue"></param>
        /// <returns></returns>
        private string CalculateSpdPercent(long lValue)
        {
            try
            {
                if (lValue == long.MinValue) return "-";

                // Raw prices are scaled by TCORE_PRICE. For a ratio spread A/B, a raw value of
                // 1.0234 times TCORE_PRICE becomes 1.0234, and (1.0234 - 1) * 100 gives the
                // display "(2.34%)".
                double dValue = lValue / ((double)GlobalDefine.TCORE_PRICE);
                dValue = (dValue - 1) * 100;

                // Two decimals in parentheses. A ratio below 1 gives a negative percent; for
                // example, 0.98 gives "(-2.00%)".
                return string.Format("({0:0.00}%)", dValue);
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }

            // The catch path also returns "-", so callers always get a string they can display.
            return "-";
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        private void OnLineStyleChanged(object obj)
        {
            try
            {
                // The payload must be a DataObject carrying LineInfo and VarietyNameCode. Any
                // other type makes objData null, and the first GetData throws into the catch.
                DataObject objData = obj as DataObject;
                List<LineInfo> arrLineInfo = objData.GetData("LineInfo") as List<LineInfo>;
                string strVarietyNameCode = objData.GetData("VarietyNameCode") as string;

                // The line-style platforms are per instance, and the variety code is checked as
                // well. All expiry colours are reset first, and only the months shown then get
                // their line colour.
                if (strVarietyNameCode != m_strVarietyNameCode) return;

                Application.Current.Dispatcher.Invoke(() =>
                {
                    foreach (KeyValuePair<string, ProductHeaderViewModel> objItem in m_mapGroup)
                    {
                        // The default colour comes from the VolCurveManager.MajorFG resource, and
                        // white is used when that resource is missing or is not a SolidColorBrush.
                        objItem.Value.ExpiryColor = Application.Current.Resources["VolCurveManager.MajorFG"] as System.Windows.Media.SolidColorBrush ?? System.Windows.Media.Brushes.White;
                    }
                });

                foreach (LineInfo objInfo in arrLineInfo)
                {
                    if (m_mapGroup.ContainsKey(objInfo.Name))
                    {
                        // Each colour is set in its own Invoke after the reset has run, so a month
                        // that is not shown keeps the default colour.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            if (m_mapGroup[objInfo.Name].IsShowMonth)
                            {
                                m_mapGroup[objInfo.Name].ExpiryColor = new System.Windows.Media.SolidColorBrush(objInfo.LineColor);
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// User define
        /// </summary>
        /// <param name="strSymbol"></param>
        /// <param name="objQuoteData"></param>
        private void OnUserDefineData(string strSymbol, UserDefineData objQuoteData)
        {
            try
            {
                if (m_arrSubUserDefine.FindIndex(delegate (UserDefineInfo objData) //do not support concurrent
                {
                    return (objData.Symbol == objQuoteData.Symbol);
                }) == -1) return;

                // The symbol ends in ".1" or ".2". The prefix and those last two characters are
                // stripped to get the greek key, which is the mix symbol or the future; SubGreeks
                // maps that key to the month, so SubGreeks must run before any user-define data
                // arrives.
                string strTailMark = (strSymbol.Substring(strSymbol.Length - 1));
                // Example: for the user-define prefix + "K.1", strTailMark is "1". Removing the
                // prefix leaves "K.1", and dropping the last two characters leaves "K", the greek
                // key.
                string strTemp = strSymbol.Replace(m_strUserDefineTitle, "");
                strTemp = strTemp.Substring(0, strTemp.Length - 2);
                // A key with no month, or a month with no header, throws on the indexer, and the
                // catch drops the update.
                string strMonth = m_mapSymbolToMonth[strTemp];

                ProductHeaderViewModel objAutofit = m_mapGroup[strMonth];

                switch (strTailMark)
                {
                    // Within each group, the YZ and EWMA series follow the same index-to-window
                    // order as RTHV.
                    case "1":
                        objAutofit.HV5 = objQuoteData.RTHV1String;
                        objAutofit.HV10 = objQuoteData.RTHV2String;
                        objAutofit.HV20 = objQuoteData.RTHV3String;
                        objAutofit.HV30 = objQuoteData.RTHV4String;
                        objAutofit.HV40 = objQuoteData.RTHV5String;
                        objAutofit.HV60 = objQuoteData.RTHV6String;
                        objAutofit.HV80 = objQuoteData.RTHV7String;
                        // YZ
                        objAutofit.HV5_YZ = objQuoteData.HV_YZ1String;
                        objAutofit.HV10_YZ = objQuoteData.HV_YZ2String;
                        objAutofit.HV20_YZ = objQuoteData.HV_YZ3String;
                        objAutofit.HV30_YZ = objQuoteData.HV_YZ4String;
                        objAutofit.HV40_YZ = objQuoteData.HV_YZ5String;
                        objAutofit.HV60_YZ = objQuoteData.HV_YZ6String;
                        objAutofit.HV80_YZ = objQuoteData.HV_YZ7String;
                        // EWMA
                        objAutofit.HV5_EWMA = objQuoteData.HV_EWMA1String;
                        objAutofit.HV10_EWMA = objQuoteData.HV_EWMA2String;
                        objAutofit.HV20_EWMA = objQuoteData.HV_EWMA3String;
                        objAutofit.HV30_EWMA = objQuoteData.HV_EWMA4String;
                        objAutofit.HV40_EWMA = objQuoteData.HV_EWMA5String;
                        objAutofit.HV60_EWMA = objQuoteData.HV_EWMA6String;
                        objAutofit.HV80_EWMA = objQuoteData.HV_EWMA7String;
                        break;
                    // A tail mark other than "1" or "2" matches no case and changes nothing.
                    case "2":
                        objAutofit.HV90 = objQuoteData.RTHV1String;
                        objAutofit.HV120 = objQuoteData.RTHV2String;
                        objAutofit.HV180 = objQuoteData.RTHV3String;
                        objAutofit.HV245 = objQuoteData.RTHV4String;
                        // YZ
                        objAutofit.HV90_YZ = objQuoteData.HV_YZ1String;
                        objAutofit.HV120_YZ = objQuoteData.HV_YZ2String;
                        objAutofit.HV180_YZ = objQuoteData.HV_YZ3String;
                        objAutofit.HV245_YZ = objQuoteData.HV_YZ4String;
                        // EWMA
                        objAutofit.HV90_EWMA = objQuoteData.HV_EWMA1String;
                        objAutofit.HV120_EWMA = objQuoteData.HV_EWMA2String;
                        objAutofit.HV180_EWMA = objQuoteData.HV_EWMA3String;
                        objAutofit.HV245_EWMA = objQuoteData.HV_EWMA4String;
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        private void OnRefreshColumnVisibility()
        {
            // Example: three columns with the second hidden are stored as "True;False;True", since
            // bool.ToString gives True or False.
            TCoreAPI.Util.WriteString("VolCurveManager", "ColumnVisibility", string.Join(";", ColumnVisibility), GlobalDefine.USER_SETTING_PATH, "utf-8");
            // The publish carries no payload and goes to the platform every instance shares, so
            // every subscriber to that name is notified.
            m_objColumnVisibilityChangedEventPlatform.Publish();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="strMsg"></param>
        /// <param name="strCallerName"></param>
        private void WriteLog(string strMsg = "", bool bIsException = false, [System.Runtime.CompilerServices.CallerMemberName] string strCallerName = "")
        {
            // Example: variety V and key 3 logging from SubQuote give
            // "[V-3][ProductInfoViewModel]SubQuote() message". CallerMemberName supplies the
            // method name.
            VolCurveManagerModule.WriteLog(string.Format("[{0}-{1}][ProductInfoViewModel]{2}() {3}", m_strVarietyNameCode, m_iUniKey, strCallerName, strMsg), bIsException);
        }

        #endregion
    }
}
