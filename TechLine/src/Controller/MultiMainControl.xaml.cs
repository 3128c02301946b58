/*
 * A WPF chart control that holds candlestick data lists and publishes its state to other chart
 * parts through TC_ properties. Those include the visible bar window, price and volume extremes,
 * messenger IDs and drawing settings. CreatControl must run first: it builds the per-instance
 * message IDs, the today-quote table, the shared settings table and the shared indicator list,
 * then starts a background info thread. Several things are shared between instances: the settings
 * table and bar offset are keyed by m_GlogbalBindingName, while the indicator list and map are
 * static. A member-login callback can prune that indicator list. TC_Clear undoes the window hooks
 * and frees the quote API, the components and the data.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Data;
using System.Collections;
using System.Collections.Concurrent;
using TechLine.Components;
using TechLine.Components.Base;
using System.Windows.Threading;
using static I4Framework.Define;
using TechLine.Container;

namespace TechLine.Controller
{
    /// <summary>
    /// MultiMainControl.xaml 的互動邏輯
    /// </summary>
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        /// <summary>
        /// Quote API handle. MainWindow_KeyDown sends it command 31 when debug logging is toggled,
        /// and TC_Clear releases it on a separate thread whenever it is non-null.
        /// </summary>
        TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI;

        #region TC_Define
        
        #region 對外部提供操作參數
        
        /// <summary>
        /// Exposes the internal blocking collection itself, so consumers can Take from it and block
        /// until a value is added.
        /// </summary>
        public BlockingCollection<int> TC_KeyRL { get { return keyRLCollection; } }
        
        public System.Windows.Window TC_OwnerWindow { get; set; }

        public System.Windows.Controls.UserControl TC_DragUserCtrl  { get; set; }

        /// <summary>
        /// Single-row table whose schema and empty first row are created in CreatControl.
        /// </summary>
        public System.Data.DataTable TC_RealTimeDB 
        { 
            get 
            {
                return todayData_db;
            } 
        }

        /// <summary>
        /// Indexes the shared settings dictionary by binding name. Before CreatGlobolData has added
        /// the entry for that name, the indexer throws KeyNotFoundException. Controls with the same
        /// binding name get the same table.
        /// </summary>
        public System.Data.DataTable TC_GlobalSetDB
        {
            get
            {
                return GlobalSetting_db[m_GlogbalBindingName];
            }
        }

        public Dictionary<string, string> TC_MapCustSetting
        {
            get
            {
                return MapCustSetting;
            }
        }

        /// <summary>
        /// Static, so every instance sees one list. GetTechIndexList fills it only while it is
        /// empty, and memberAPI_OnCommandMsg removes entries when the DDJS permission is not "1".
        /// </summary>
        public static List<string> TC_indexList
        {
            get
            {
                return m_indexList;
            }
        }

        /// <summary>
        /// Keys are "field0:field3" built from each qualifying line of TechLineList.txt; each value
        /// is that line's split fields.
        /// </summary>
        public Dictionary<string, string[]> TC_mapTechIndex
        {
            get
            {
                return m_mapTechIndex;
            }
        }

        public bool IsActiveDebug { get; set; }

        public bool isTWF_MinK_Mode { get; set; }

        /// <summary>
        /// CreatControl fixes this at 5.
        /// </summary>
        public int TC_day_count_minK { get { return this.m_day_count_minK; } }

        public int TC_defaultViews { get { return m_defaultViews; } }

        public string TC_start_date_k { get { return m_start_date_k; } }

        public bool TC_IsKDataReady { get { return IsKDataReady; } }

        public bool TC_IsExtendDataRecovering { get { return IsExtendDataRecovering; } }

        public bool TC_IsRecoverNoData { get { return IsRecoverNoData; } }

        public double TC_GetTickValue { get { return m_tick; } }

        public double TC_GetContractValue { get { return m_contract; } }

        public long TC_RefPrice { get; set; }

        public long TC_PriceMax { get { return max_price; } }

        public long TC_PriceMin { get { return min_price; } }

        public long TC_VolumeMax { get { return max_volume; } }

        public long TC_VolumeMin { get { return min_volume; } }

        /// <summary>
        /// Unlike TC_PriceMax and its siblings, which read the range-extreme fields, these four are
        /// plain settable values.
        /// </summary>
        public long TC_PriceMax_All { get; set; }

        public long TC_PriceMin_All { get; set; }

        public long TC_VolumeMax_All { get; set; }

        public long TC_VolumeMin_All { get; set; }

        public int TC_TimeType { get { return m_type; } }
        /// <summary>
        /// The IDs returned here are built in CreatControl by appending TC_HashCode, which gives
        /// each instance its own messenger channel. TC_OrderBox_FindSymbol is the exception: it
        /// carries no suffix.
        /// </summary>
        public string TC_GroupName { get { return M_GroupName; } }

        public string TC_MoveByBar { get { return M_MoveByBar; } }
        public string TC_StartQueryKData { get { return M_StartQueryKData; } }
        public string TC_EndQueryKData { get { return M_EndQueryKData; } }
        public string TC_OrderBox_FindSymbol { get { return M_OrderBox_FindSymbol; } }
        public string TC_ZoomIn { get { return M_ZoomIn; } }
        public string TC_ChangeSlider { get { return M_ChangeSlider; } }
        public string TC_ChangeViewRange { get { return M_ChangeViewRange; } }
        public string TC_TechDataReady { get { return M_TechDataReady; } }
        public string TC_StatusChange { get { return M_StatusChange; } }
        public string TC_OrderMsg { get { return M_OrderMsg; } }
        public string TC_DrawType { get { return M_DrawType; } }

        public string TC_customFileName { get; set; }

        public string TC_defaultTechline { get; set; }

        
        public List<KData> TC_DataList_All 
        { 
            get 
            {
                return this.KDataList;
            } 
        }

        public List<KData> TC_DataListA_All
        {
            get
            {
                return this.XDataList;
            }
        }

        public List<KData> TC_DataListB_All
        {
            get
            {
                return this.XDataList2;
            }
        }

        public string TC_Symbol { get { return this.m_symbol; } }

        public string TC_SymbolMonth { get { return this.m_symbolMonth; } }

        public string TC_GreeksType { get; set; }

        public string TC_SymbolName { get; set; }

        /// <summary>
        /// Counts KDataList through TC_DataList_All.
        /// </summary>
        public int TC_TotalBarCount
        {
            get
            {
                return this.TC_DataList_All.Count;
            }
        }

        /// <summary>
        /// Start index of the visible window within KDataList. Offset is the part of TC_KbarOffset
        /// that exceeds m_shift. Example: KbarOffset 10, m_shift 4, so Offset is 6; with 200 bars,
        /// 100 view days and m_index 100, the result is 106. Any position past the end is clamped
        /// to the last bar.
        /// </summary>
        public int TC_ViewBarIndex 
        {
            get
            {
                int Offset = (TC_KbarOffset > m_shift) ? (TC_KbarOffset - m_shift) : 0;
                // When all the bars plus the offset fit within the window, the view starts at the
                // first bar. Example: 80 bars, offset 10, 100 view days gives 90 < 100, so the
                // result is 0.
                if ((TC_DataList_All.Count + TC_KbarOffset) < m_viewDays)
                {
                    return 0;
                }

                if (TC_DataList_All.Count > 0)
                {
                    // If m_viewDays is 0 (for example when the View property failed to parse),
                    // this check fails and the result falls through to 0.
                    if (m_viewDays > 0)
                    {
                        int Positon = m_index + Offset;

                        if (TC_DataList_All.Count > m_viewDays)
                        {
                            if (Positon >= TC_DataList_All.Count)
                            {
                                return TC_DataList_All.Count - 1;
                            }
                            return Positon;
                        }
                        else
                        {
                            // When there are no more bars than view days, the window is wider than
                            // the data, so the unused width is subtracted. Example: 95 bars, 100
                            // view days, m_index 5, Offset 10 gives 15 - 5 = 10.
                            Positon = Positon - (m_viewDays - TC_DataList_All.Count);
                            if (Positon >= TC_DataList_All.Count)
                            {
                                return TC_DataList_All.Count - 1;
                            }
                            return Positon;
                        }
                    }
                }

                return 0;
            }
        }

        /// <summary>
        /// Number of bars actually drawn. It starts from TC_GetViewCount and reduces it by the same
        /// Offset that TC_ViewBarIndex uses.
        /// </summary>
        public int TC_ViewBarCount
        {
            get
            {
                int Offset = (TC_KbarOffset > m_shift) ? (TC_KbarOffset - m_shift) : 0;
                int Count = TC_GetViewCount();
                if (Count > 0)
                {
                    if (TC_DataList_All.Count > m_viewDays)
                    {
                        // Keeps at least one bar when the offset swallows the whole count.
                        // Example: Count 5 with Offset 6 returns 1; Count 100 with Offset 6
                        // returns 94.
                        if (Count <= Offset)
                        {
                            return 1;
                        }
                        return Count - Offset;
                    }
                    else
                    {
                        // Caps the count so the count plus the offset never exceeds the window.
                        // Example: Count 90, Offset 20, 100 view days gives 110 >= 100, so the
                        // result is 80.
                        if ((Count + Offset) >= m_viewDays)
                        {
                            return m_viewDays - Offset;
                        }
                        return Count;
                    }
                }
                return 0;
            }
        }



        public bool ShowRealTimeData { get { return this.drawRealTime; } }

        public int TC_MinuteType { get { return m_minute_interval; } }

        public int TC_ShiftValue { get { return m_shift; } }

        /// <summary>
        /// Writing this changes m_viewDays directly, which moves the results of TC_ViewBarIndex and
        /// TC_ViewBarCount.
        /// </summary>
        public int TC_ViewsCount { set { m_viewDays = value; } get { return (m_viewDays); } }

        public double TC_ViewCanvasWidth { get; set; }

        public double TC_BarWidth { get; set; }
        public double TC_BarGap { get; set; }

        public int TC_TechLineRowCount { get; set; }

        /// <summary>
        /// Stored in a dictionary keyed by binding name, so every control sharing that name reads
        /// and writes one offset. Both accessors need the key to exist already; the dictionary
        /// indexer setter adds it if missing.
        /// </summary>
        public int TC_KbarOffset 
        { 
            get 
            { 
                return GlobalKbarOffset[m_GlogbalBindingName];
            } 
            set
            {
                GlobalKbarOffset[m_GlogbalBindingName] = value;
            }
        }
        
        /// <summary>
        /// Reads and writes the MouseType column that CreatGlobolData adds with value 0. The getter
        /// unboxes it as int.
        /// </summary>
        public int TC_DrawLineType
        {
            get
            {
                return (int)TC_GlobalSetDB.Rows[0]["MouseType"];
            }

            set
            {
                this.TC_GlobalSetDB.Rows[0]["MouseType"] = value;
            }
        }

        /// <summary>
        /// Backed by a static field, so a width set on one control applies to all instances.
        /// </summary>
        public int TC_DrawLineWidth
        {
            get
            {
                return drawLineWidth;
            }

            set
            {
                drawLineWidth = value;
            }
        }

        /// <summary>
        /// Backed by a static brush, shared by all instances like the line width.
        /// </summary>
        public SolidColorBrush TC_DrawLineColor
        {
            get
            {
                return drawLineColor;
            }

            set
            {
                drawLineColor = value;
            }
        }

        public TechInterface TC_DrawLineComponent
        {
            get
            {
                return drawLineComponent;
            }

            set
            {
                drawLineComponent = value;
            }
        }

        public BaseControl TC_DrawLineControl { get; set; }
        public double TC_ShiftHeader { get; set; }
        public double TC_ShiftBottom { get; set; }

        /// <summary>
        /// Size of m_chgLimitList.
        /// </summary>
        public int TC_changeViews { get { return m_chgLimitList.Count; } }

        public string TC_HashCode { get; set; }

        /// <summary>
        /// Returns the same ID as TC_ChangeViewRange.
        /// </summary>
        public string TC_changeRangeMsgID { get { return M_ChangeViewRange; } }

        /// <summary>
        /// Returns a fresh empty list when there is no time scale (for example after TC_Clear).
        /// Otherwise it returns the time scale's own list, not a copy.
        /// </summary>
        public List<double> TC_GetXPosList
        {
            get
            {
                if (timeLine == null)
                {
                    return new List<double>();
                }
                return timeLine.posList;
            }
        }

        public int TC_MouseIndex { get { return m_mouseShift; } }

        public double TC_ScalseWidth { get { return m_scalseWidth; } }

        public bool TC_isLeftScalse { get { return m_isLeftScalse; } }

        public bool TC_isZoomIn { get { return isZoomIn; } }
        #endregion

        /// <summary>
        /// Prefixes each message with the instance's hash code in brackets, so log lines from
        /// several charts can be told apart. The args are joined with no separator.
        /// </summary>
        private void SystemLogger(I4Framework.Define.LogStatus status, object owner, params string[] args)
        {
            I4Framework.Func.SystemLogger(status, owner, "[" + TC_HashCode + "] " + String.Concat(args));
        }

        #endregion

        #region 主要物件宣告
        private System.Collections.Generic.List<KData> KDataList;//主要看圖資料，來源券商API
        private System.Collections.Generic.List<KData> XDataList;//主要看圖資料，來源本機BarData
        private System.Collections.Generic.List<KData> XDataList2;//副商品
        private System.Collections.Generic.List<KData> OriDataList;
        private System.Collections.Generic.List<KData> OriDataList2;
        private System.Collections.Generic.List<KData> todayDataList;
        private System.Collections.Generic.List<KData> todayDataList2;

        /// <summary>
        /// CreatControl adds columns and one row to this table, so the table must already be
        /// constructed before CreatControl runs.
        /// </summary>
        DataTable todayData_db;

        private Func.UCtrl.FormulaTool formulaTool;


        public int m_oprate;
        public int m_NumVal1;
        public int m_NumVal2;
        public int greeksQuoteType; // 0:real domain , 1:global domain, 2:副商品
        public string Formula;

        private List<BaseControl> techList;
        private List<RealTimeInterface> RTList;
        private List<string> quoteSubTopicList;
        public List<int> timeScaleMonthList;

        public bool IsMoveView;

        public int ShowIdx;
        public System.Windows.Media.TranslateTransform ttH;
        /// <summary>
        /// Shared blocking queue of mouse-move values.
        /// </summary>
        public System.Collections.Concurrent.BlockingCollection<int> mouseMoveCollection;
        private System.Collections.Concurrent.BlockingCollection<int> keyRLCollection;

        //Subscribe時第一筆到價不更新，改由TC_AddData 來更新TC_realData
        //SubscribeIndexMonth(), QuoteAPI_OnStockQuote
        private KData m_LastQuote1;
        private KData m_LastQuote2;

        public KData realData;
        private bool drawRealTime;

        public Dictionary<int, string> mapLine;

        /// <summary>
        /// Key into the shared settings table and the bar-offset dictionary. CreatControl sets it
        /// before CreatGlobolData, because both depend on it.
        /// </summary>
        public string m_GlogbalBindingName;
        public string m_Name;
        private string m_symbol_temp;
        private string m_symbol2_temp;
        private string m_symbol;//當前商品
        private string m_symbol2;
        private string m_symbolMonth;//契約月份
        private string m_symbolGreeks;
        private string m_startTime;
        private string m_endTime;
        private string m_startTimeExt;
        private string m_endTimeExt;
        private bool m_bNeedFirstExt;
        public System.DateTime m_dtLastFirst;

        private  int m_day_count_minK;
        private  int m_defaultViews;
        private  string m_start_date_k;
        private  int m_viewDays;//顯示的可見根數
        private  int m_shift;//平移值
  
        public int m_type; //tick, K, week, month
        public int m_minute_interval; //min 1,5,10,15,30,60

        /// <summary>
        /// Base position that TC_ViewBarIndex adds the offset to.
        /// </summary>
        private int m_index;
        private int m_count;//為了當時開盤時的時間&量仍維持開盤時的量，做的調整。
        private int m_minute;//為了當時開盤時的時間&量仍維持開盤時的量，做的調整。
        private long m_volume;
        private long m_volume2;

        public int TC_ContainerType;

        public bool TC_isNormalType;//false is UX

        public int max_price_index;
        public int min_price_index;

 
        public System.Windows.Controls.UserControl m_parent;

        bool isSetSubscriptionLevel = false;
        string enableSetSubscriptionLevel = "";
        public bool isQuoteApiConnected = false;
        public bool isOnSymbolLookupUpdate = false;

        public bool IsKDataReady;
        public bool IsExtendDataRecovering;
        public bool IsRecoverNoData;
        public bool TC_Greeks;

        public bool TC_MOUSEIN;

        #region 區間最大最小值

        private string s_decimal;
        private string sRealDecimal;
        private double m_tick; //tick幅度
        private double m_contract; //契約價
        //私有變數
        private int m_DecimalCnt;
        private int Numerator;

        private string m_openclose;
        public List<int> m_iOpenTime;
        public List<int> m_iCloseTime;

        private string m_NewFormatOCT;
        public bool m_bNewFormatOCT;
        public int m_iNewFormatOCT;

        public List<int> m_iOpenTimeSpe;
        public List<int> m_iCloseTimeSpe;

        private string m_SpecificOCT;
        private System.Collections.Generic.Dictionary<string, string[]> mapSpecificOCT;
        private string m_sGmtDate;

        public List<int> m_iOpenTimeSpe2;
        public List<int> m_iCloseTimeSpe2;

        private long max_price;
        private long min_price;
        private long max_volume;
        private long min_volume;
        #endregion  // 顯示的區間最大最小值

        #region 用 Messanger 溝通時 要用的 ID

        public string M_StartQueryKData;
        public string M_MoveByBar;
        public string M_TechDataReady;
        public string M_EndQueryKData;

        public string M_OrderBox_FindSymbol;
        public string M_ZoomIn;
        public string M_ChangeSlider;
        public string M_GroupName;
        public string M_ChangeViewRange;
        public string M_StatusChange;
        public string M_OrderMsg;
        public string M_DrawType;
        #endregion // MSG IDs

        private int m_KbarOffset;

        #region DrawLine相關
        private static int drawLineWidth;
        private static System.Windows.Media.SolidColorBrush drawLineColor;
        private TechInterface drawLineComponent;
        private TechLine.Components.TimeScale timeLine;
        private List<System.Windows.Shapes.Path> lineList;
        private List<LinePath> mylineList;
        private List<BaseControl> drawList;
        private Dictionary<BaseControl, List<int>> mapDrawLine;
        private List<LinePath> ordlineList;
        #endregion

        public Dictionary<int, double> mapScaleMaxList;
        public Dictionary<int, double> mapScaleMinList;
        public Dictionary<int, BaseScale> mapScaleList;

        private Dictionary<int, TechLineContainer> mapTechContainers;

        private Dictionary<int, BaseControl> mapMainKBar;
        private List<int> m_chgLimitList;

        public int m_mouseShift;
        public double m_scalseWidth;
        public bool m_isLeftScalse;
        public bool m_isTopScalse;

        System.Threading.Mutex m_quoteData;
        ConcurrentQueue<SymbolOrder> m_chgSymbolList;
        ConcurrentQueue<SymbolOrder> m_chgSymbolList2;

        System.Diagnostics.Stopwatch m_stopWatch;
        System.Diagnostics.Stopwatch m_stopQuoteData;

        private bool isZoomIn;

        /// <summary>
        /// Checked by MainWindow_KeyDown so no debug command is sent to the quote API while
        /// closing.
        /// </summary>
        private bool isCloseing;

        // drawTechs breaking
        private int m_oldShift;
        private int m_oldViewDays;
        private int m_oldIndex;
        private bool isDrawChangeView;

        private bool IsOrderDataIng;
        private bool IsOrderData2Ing;

        /// <summary>
        /// Stopped first in TC_Clear, together with m_timerRecoverData, so neither timer fires
        /// while the control is being torn down.
        /// </summary>
        private DispatcherTimer m_timerDrawTechs;
        private int m_nDrawTechsCount;
        private int m_nDrawLastBar;
        private bool m_bDrawTechsRefreshData;
        private bool m_bDrawTechsReDrawLines;
        private bool m_bDockMode;
        private bool m_bDockModeVisible;
        public int m_nShowVolumeDivUnit;
        private bool IsNeedGreeksUpdate;
        private string m_sFrameworkShowMenu;
        private bool IsDefaultShowInfoItem;

        private System.Windows.Threading.DispatcherTimer m_timerRecoverData;
        public Queue<QuoteAPIJob> m_qQuoteAPIJob;
        public Queue<QuoteAPIJob> m_qQuoteAPIJobUnsub;
        private Dictionary<string, int> dictNeedAddToday;

        private DispatcherTimer m_timerChangeSymbol;
        private bool m_bTimerChangeSymbol;

        private DispatcherTimer m_timerUpdateMultiData;
        private Queue<KData> m_queueUpdateMultiData;

        private List<System.Windows.Shapes.Path> remotepathlist;
        private System.Windows.Shapes.Path remotepath;
        private SolidColorBrush orbrush;
        private bool canremove;
        private string _symbol;
        private string _start_time;
        private string _end_time;
        private int _type;
        private bool bTimerUpdateMultiData;
        #endregion

        #region DLLImport
        string userSettingFilePath = "";
        /// <summary>
        /// Win32 INI reader. It copies at most size characters into retVal, falling back to def
        /// when the key is absent, and returns the number of characters copied.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        #endregion

        /// <summary>
        /// Reads the IV display setting and resolves the host and system name before connecting.
        /// When the session type is SIM, "_SIM" is appended to the system name. With a null
        /// MemberAPI it returns 0 without connecting, but the multiplier and the traced names have
        /// still been set. Otherwise it returns the API's own connect result.
        /// </summary>
        private int Connect(TCMemberLoginAPILib.MemberLoginAPI MemberAPI)
        {
            StringBuilder displayType = new StringBuilder(16);
            // The buffer size of 16 matches the StringBuilder capacity. The empty default means a
            // missing key yields an empty string, which the next check turns into "0".
            GetPrivateProfileString("Common", "IVDisplayType", "", displayType, 16, userSettingFilePath);
            if (displayType.Length == 0)
            {
                displayType.Append("0");
            }
            // Only "1" switches the Greeks multiplier to 100. Any other value leaves the
            // multiplier as it was.
            if (displayType.ToString() == "1")
            {
                m_nGreeksDisplayMultiplier = 100;
            }

            string hostAddress = I4Framework.Func.GetAppGlobalPermanentData("TCHostAddress", ".", false).ToString();
            string systemName = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "JALRELOR", false).ToString();
            if (I4Framework.Func.GetAppGlobalPermanentData("SessionType", "", false).ToString() == "SIM")
            {
                systemName += "_SIM";
            }
            Trace.WriteLine("TCHostAddress = " + hostAddress);
            Trace.WriteLine("TCSystemName = " + systemName);

            if (MemberAPI == null)
            {
                return 0;
            }

            int result = MemberAPI.Connect(hostAddress, systemName);
            Trace.WriteLine("MemberAPI connect return = " + result.ToString());
            return result;
        }

        /// <summary>
        /// Handles a two-step permission exchange. A message of type 4 with an empty string sends
        /// the TechApp_DDJS query (DoSomething code 2). The later reply, with MsgString
        /// "TechApp_DDJS", is read entry by entry (code 3) until a null, empty or "False" value.
        /// Exceptions are logged and not rethrown.
        /// </summary>
        private void memberAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            I4Framework.Func.SystemLogger(LogStatus.Info, this, "[memberAPI_OnCommandMsg] MsgType=" + MsgType.ToString() + " MsgCode=" + MsgCode.ToString() + " MsgString=" + MsgString);
            try
            {
                if (MsgString == "")
                {
                    if (MsgType == 4)
                    {
                        object query = "";
                        memberAPI.DoSomething(2, 0, "TechApp_DDJS", ref query);
                        Trace.WriteLine("memberAPI query TechApp_DDJS " + DateTime.Now.ToString("HH:mm:ss.fff"));
                    }
                }
                else if (MsgString == "TechApp_DDJS")
                {
                    int index = 0;
                    string result = "";
                    Trace.WriteLine("memberAPI get TechApp_DDJS " + DateTime.Now.ToString("HH:mm:ss.fff"));
                    // Example: index 0 yields "EnableTechAppDDJS=0", which triggers pruning; index
                    // 1 yields "", which ends the loop.
                    do
                    {
                        // The boxed index goes in by ref, and the API replaces it with the entry
                        // text for that index.
                        object value = index;
                        memberAPI.DoSomething(3, 0, "TechApp_DDJS", ref value);
                        if (value == null)
                        {
                            break;
                        }
                        result = value.ToString();
                        if (result == "" || result == "False")
                        {
                            break;
                        }

                        Trace.WriteLine("TechApp_DDJS " + result);
                        // Only the text between the first and second '=' is taken as the value. A
                        // line without '=' has one item and is ignored.
                        string[] items = result.Split('=');
                        if (items.Length > 1 && items[0] == "EnableTechAppDDJS")
                        {
                            EnableTechAppDDJS = items[1];
                            // Any value other than exactly "1" hides the DDJS indicators. They are
                            // removed from the static list and map, so every instance loses them.
                            // Removing an entry that is absent does nothing.
                            if (EnableTechAppDDJS != "1")
                            {
                                foreach (string indexName in listDDJSIndex)
                                {
                                    m_indexList.Remove(indexName);
                                }
                                foreach (string techName in listDDJSTechIndex)
                                {
                                    m_mapTechIndex.Remove(techName);
                                }
                            }
                        }
                        index++;
                    } while (result != "" && result != "False");
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Static lookup that answers only the TechApp_DDJS / EnableTechAppDDJS pair. Any other
        /// permission and key pair returns "".
        /// </summary>
        public static string GetPermission(string permission, string key)
        {
            if (permission == "TechApp_DDJS" && key == "EnableTechAppDDJS")
            {
                return EnableTechAppDDJS;
            }
            return "";
        }

        /// <summary>
        /// One-time setup. It fixes the header and footer margins and derives message IDs from the
        /// hash code. It then resolves the default tech line, view count, start date and Greeks
        /// type from app properties. It hooks the close and key events of the owner window, builds
        /// today's quote table, creates the shared settings and indicator list, and starts
        /// getTechInfo on a background thread.
        /// </summary>
        private void CreatControl(string GlogbalBindingName)
        {
            IsActiveDebug = false;
            TC_ShiftHeader = 30;
            TC_ShiftBottom = 16;
            // Hash code used as the instance suffix for messenger IDs and log lines, and as the
            // identity in the recovering queue.
            TC_HashCode = this.GetHashCode().ToString();

            M_StartQueryKData = "StartQueryKData" + TC_HashCode;
            M_EndQueryKData = "EndQueryKData" + TC_HashCode;
            // No hash suffix, so every instance uses this same ID.
            M_OrderBox_FindSymbol = "OrderBox_FindSymbol";
            M_ZoomIn = "ZoomIn" + TC_HashCode;
            M_ChangeSlider = "ChangeSlider" + TC_HashCode;
            M_GroupName = "Group1" + TC_HashCode;
            M_ChangeViewRange = "ChangeViewRange" + TC_HashCode;
            M_MoveByBar = "MoveByBar" + TC_HashCode;
            M_TechDataReady = "TechDataReady" + TC_HashCode;
            M_StatusChange = "StatusChange" + TC_HashCode;
            M_OrderMsg = "OrderMsg" + TC_HashCode;
            M_DrawType = "DrawType" + TC_HashCode;

            // Fallback order: a value already assigned, then the app property, then the common
            // property, then the built-in single KBar row below.
            if (TC_defaultTechline == null || TC_defaultTechline == "")
            {
                TC_defaultTechline = I4Framework.Func.GetAppProperty("DefaultTechLine", "").ToString();
                if (TC_defaultTechline == null || TC_defaultTechline == "")
                {
                    TC_defaultTechline = I4Framework.Func.GetAppCommonProperty("DefaultTechLine", "").ToString();
                }
            }

            if (TC_defaultTechline == "")
            {
                TC_defaultTechline = "0:TechLine.Components.KBar:White,Red,Green";
                TC_TechLineRowCount = 1;
            }
            else
            {
                // Rows are separated by ';'. Example: "A;B;C" contains two separators, giving 3
                // rows.
                TC_TechLineRowCount = TC_defaultTechline.Count(x => x == ';') + 1;
            }

            if (TC_TechLineRowCount <= 0)
            {
                TC_TechLineRowCount = 1;
            }

            // If parsing fails, the out value is 0. That gives zero view days, and TC_ViewBarIndex
            // then returns 0.
            int.TryParse(I4Framework.Func.GetAppProperty("View", "100").ToString(), out m_defaultViews);
            m_viewDays = m_defaultViews;
            m_start_date_k = I4Framework.Func.GetAppPermanentData("StartDate_K", "20010101").ToString();
            m_day_count_minK = 5;

            TC_GreeksType = I4Framework.Func.GetAppGlobalPermanentData("GreeksType", "", false).ToString();
            if (TC_GreeksType == "")
            {
                TC_GreeksType = I4Framework.Func.GetAppCommonProperty("GreeksType", "REAL").ToString();
            }

            I4Framework.Func.GetAppCommonProperty("SaveTechData", "1").ToString();

            if (myPopup == null)
            {
                myPopup = new TechLine.Container.myPopup();
            }

            // TC_Clear unhooks using the same null test, so the events must be removed from the
            // same window they were added to. TC_OwnerWindow should stay unchanged between the two
            // calls.
            if (TC_OwnerWindow == null)
            {
                I4Framework.Prop.MainWindow.Closing += MainWindow_Closing;
                I4Framework.Prop.MainWindow.KeyDown += MainWindow_KeyDown;
            }
            else
            {
                TC_OwnerWindow.Closing += MainWindow_Closing;
                TC_OwnerWindow.KeyDown += MainWindow_KeyDown;
            }

            // Prices and volumes are stored as long. The single row added below has RowTitle ""
            // and DBNull in every other column until it is filled.
            todayData_db.Columns.Add("RowTitle", typeof(string));
            todayData_db.Columns.Add("OPEN", typeof(long));
            todayData_db.Columns.Add("HIGH", typeof(long));
            todayData_db.Columns.Add("LOW", typeof(long));
            todayData_db.Columns.Add("CLOSE", typeof(long));
            todayData_db.Columns.Add("UPDOWN", typeof(long));
            todayData_db.Columns.Add("ASK", typeof(long));
            todayData_db.Columns.Add("BID", typeof(long));
            todayData_db.Columns.Add("VOLUME", typeof(long));
            todayData_db.Columns.Add("QTY", typeof(long));
            todayData_db.Columns.Add("DATE", typeof(string));
            todayData_db.Columns.Add("DATE2", typeof(string));
            todayData_db.Columns.Add("TIME", typeof(string));
            todayData_db.Columns.Add("SYMBOL", typeof(string));
            // These flags restrict editing through the default view, such as bound grids. Code can
            // still write to the row directly.
            todayData_db.DefaultView.AllowDelete = false;
            todayData_db.DefaultView.AllowEdit = false;
            todayData_db.DefaultView.AllowNew = false;
            todayData_db.DefaultView.ApplyDefaultSort = false;
            todayData_db.Rows.Add(new object[] { "" });

            // Must be set before CreatGlobolData, which keys the shared dictionaries by this name.
            m_GlogbalBindingName = GlogbalBindingName;
            CreatGlobolData();
            GetTechIndexList();

            // A background thread, so it won't keep the process alive on exit.
            Thread techInfoThread = new Thread(new ThreadStart(getTechInfo));
            techInfoThread.IsBackground = true;
            techInfoThread.Start();
        }

        /// <summary>
        /// Always resets the shared bar offset for this binding name from the KbarOffset property,
        /// even when the settings table already exists. int.Parse here is outside the try block, so
        /// a non-numeric value throws to the caller. The table itself is built only once per
        /// binding name.
        /// </summary>
        private void CreatGlobolData()
        {
            m_KbarOffset = int.Parse(I4Framework.Func.GetAppCommonProperty("KbarOffset", "0").ToString());
            TC_KbarOffset = m_KbarOffset;

            if (GlobalSetting_db.ContainsKey(m_GlogbalBindingName))
            {
                return;
            }

            DataTable setting = new DataTable("SETTING");
            setting.Columns.Add("RowTitle", typeof(string));
            setting.DefaultView.AllowDelete = false;
            setting.DefaultView.AllowEdit = false;
            setting.DefaultView.AllowNew = false;
            setting.DefaultView.ApplyDefaultSort = false;
            setting.Rows.Add(new object[] { "" });

            try
            {
                foreach (GlobalSettingKey key in Enum.GetValues(typeof(GlobalSettingKey)))
                {
                    string keyName = key.ToString();
                    // Skips a name that is already a column, such as RowTitle, so Columns.Add does
                    // not throw on a duplicate.
                    if (setting.Columns.Contains(keyName))
                    {
                        continue;
                    }

                    // Each setting is "type:value". Type 1 is int, 3 is bool and 4 is a brush, for
                    // example "4:White". Anything that doesn't split into exactly two parts, or
                    // any other type code, adds no column.
                    string[] items = I4Framework.Func.GetAppCommonProperty(keyName, "").ToString().Split(':');
                    if (items.Length != 2)
                    {
                        continue;
                    }

                    switch (int.Parse(items[0]))
                    {
                        case 1:
                            int intValue = int.Parse(items[1]);
                            setting.Columns.Add(keyName, typeof(int));
                            setting.Rows[0][keyName] = intValue;
                            break;
                        case 3:
                            bool boolValue = false;
                            // Only "1" is true; any other text gives false.
                            if (items[1] == "1")
                            {
                                boolValue = true;
                            }
                            setting.Columns.Add(keyName, typeof(bool));
                            setting.Rows[0][keyName] = boolValue;
                            break;
                        case 4:
                            Brush brushValue = new BrushConverter().ConvertFromString(items[1]) as Brush;
                            setting.Columns.Add(keyName, typeof(Brush));
                            setting.Rows[0][keyName] = brushValue;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A parse failure stops the loop, so keys after the bad one get no column. The
                // table is still registered below with Order_Canvas and MouseType.
                SystemLogger(LogStatus.Error, this, ex.StackTrace);
            }

            setting.Columns.Add("Order_Canvas", typeof(bool));
            setting.Rows[0]["Order_Canvas"] = true;
            setting.Columns.Add("MouseType", typeof(int));
            setting.Rows[0]["MouseType"] = 0;

            GlobalSetting_db.Add(m_GlogbalBindingName, setting);
        }

        /// <summary>
        /// Loads the indicator list once per process, because a non-empty static list means it is
        /// already done. A missing file leaves the list empty, so the next control tries again.
        /// Lines with fewer than four ':' fields are ignored.
        /// </summary>
        private void GetTechIndexList()
        {
            if (m_indexList.Count > 0)
            {
                return;
            }

            string filePath = I4Framework.Prop.AppConfituresPath + "TechLineList.txt";
            if (File.Exists(filePath))
            {
                using (StreamReader reader = new StreamReader(filePath))
                {
                    string line = null;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] items = line.Split(':');
                        if (items.Length >= 4)
                        {
                            // The whole line is kept in the list, while the map is keyed by the
                            // first and fourth fields. Example: "0:X:Y:KBAR" gives the key
                            // "0:KBAR".
                            m_indexList.Add(line);
                            string key = items[0] + ":" + items[3];
                            // Indexer assignment, so a later line with the same key replaces the
                            // earlier map entry, while the list keeps both lines.
                            m_mapTechIndex[key] = items;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ctrl+Alt+D toggles debug logging. The masked test requires both Ctrl and Alt but still
        /// allows Shift to be held.
        /// </summary>
        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.D && (Keyboard.Modifiers & (ModifierKeys.Alt | ModifierKeys.Control)) == (ModifierKeys.Alt | ModifierKeys.Control))
            {
                IsActiveDebug = !IsActiveDebug;
                SystemLogger(LogStatus.Info, this, m_Name + ":QuoteAPI Active Debug Log:" + IsActiveDebug.ToString());

                if (QuoteAPI != null && !isCloseing)
                {
                    // The debug command runs on its own above-normal-priority thread so the key
                    // handler returns at once. Errors from that thread are logged there.
                    Thread debugThread = new Thread(() =>
                    {
                        try
                        {
                            object value = "";
                            QuoteAPI.DoSomething(31, 0, "", ref value);
                        }
                        catch (Exception ex)
                        {
                            SystemLogger(LogStatus.Error, this, ex.StackTrace);
                        }
                    });
                    debugThread.Priority = ThreadPriority.AboveNormal;
                    debugThread.Start();
                    // Returning here means the "QuoteAPI is null" line is logged only when the API
                    // is absent or the control is closing.
                    return;
                }

                SystemLogger(LogStatus.Info, this, m_Name + ":QuoteAPI is null");
            }
        }

        /// <summary>
        /// Tears the control down in a fixed order. Timers and the recovery slot go first, then the
        /// quote API and window hooks, then components and data. Everything is inside one try, so
        /// an exception at any step skips the rest and is only logged.
        /// </summary>
        public void TC_Clear()
        {
            try
            {
                SystemLogger(LogStatus.Info, this, "TC_Clear");
                m_timerDrawTechs.Stop();
                m_timerRecoverData.Stop();

                // m_nRecoveringHashCode is the instance currently allowed to recover, and the list
                // queues the others. If this instance holds the slot, it passes to the first
                // waiting instance. Example: current A (this), queue [B, C] becomes current B,
                // queue [C]. An empty queue gives 0.
                lock (m_listRecoveringHashCode)
                {
                    if (m_nRecoveringHashCode == this.GetHashCode())
                    {
                        if (m_listRecoveringHashCode.Count > 0)
                        {
                            m_nRecoveringHashCode = m_listRecoveringHashCode[0];
                            m_listRecoveringHashCode.RemoveAt(0);
                        }
                        else
                        {
                            m_nRecoveringHashCode = 0;
                        }
                    }

                    if (m_listRecoveringHashCode.Contains(this.GetHashCode()))
                    {
                        m_listRecoveringHashCode.Remove(this.GetHashCode());
                    }
                }

                if (QuoteAPI != null)
                {
                    // Release runs on a new foreground thread so the caller isn't blocked. Being
                    // foreground, that thread can keep the process alive until it finishes.
                    new Thread(new ThreadStart(ReleaseQuoteAPI)).Start();
                }

                if (TC_OwnerWindow == null)
                {
                    I4Framework.Prop.MainWindow.Closing -= MainWindow_Closing;
                    I4Framework.Prop.MainWindow.KeyDown -= MainWindow_KeyDown;
                }
                else
                {
                    TC_OwnerWindow.Closing -= MainWindow_Closing;
                    TC_OwnerWindow.KeyDown -= MainWindow_KeyDown;
                    // Cleared after unhooking so the window is no longer referenced.
                    TC_OwnerWindow = null;
                }

                foreach (BaseControl tech in techList)
                {
                    tech.TC_Close();
                }
                techList.Clear();
                techList = null;

                mapTechContainers.Clear();
                mapMainKBar.Clear();

                if (timeLine != null)
                {
                    timeLine.TC_ClearView();
                    timeLine.TC_Close();
                    timeLine = null;
                }

                foreach (RealTimeInterface realTime in RTList)
                {
                    realTime.TC_Close();
                }

                KDataList.Clear();
                XDataList.Clear();
                XDataList2.Clear();
                OriDataList.Clear();
                OriDataList2.Clear();
                mapScaleList.Clear();
                todayDataList.Clear();
                todayDataList2.Clear();
                quoteSubTopicList.Clear();

                // Stopping the timer before clearing the queue keeps a pending tick from reading a
                // half-cleared queue.
                if (m_timerUpdateMultiData.IsEnabled)
                {
                    m_timerUpdateMultiData.Stop();
                }
                m_queueUpdateMultiData.Clear();
            }
            catch (Exception ex)
            {
                SystemLogger(LogStatus.Error, this, ex.StackTrace);
            }
        }
    }
}
