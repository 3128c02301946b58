using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using CommonServiceLocator;
using I4Framework;
using Newtonsoft.Json;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SciChart.Charting.Model.DataSeries;
using VolatilityTrend.DataStruct;
using static I4Framework.Define;

namespace VolatilityTrend
{
    /// <summary>
    /// The part of MainControl that MainControl.cs and MainControl.xaml.cs use and do not hold themselves: its
    /// state, constructor and chart/setting helpers. Lines: "Calld", "Putd", "MonthIV" (charted month m_strMonth),
    /// "Month2IV" (next month m_strMonth2), "CrossIV" (their spread); a line's points are buffered in its list_* until
    /// InitLineLast marks it ready.
    /// </summary>
    public partial class MainControl
    {
        private static readonly string[] s_arrLineName = { "Calld", "Putd", "MonthIV", "Month2IV", "CrossIV" };

        private readonly IQuoteService _quoteServices;
        private readonly bool m_bIsDebug = false;
        private readonly DispatcherTimer ChamgeMonthDataTimer = new DispatcherTimer();
        private readonly Stack<string> Stack_ChangeMonthData = new Stack<string>();

        private readonly SolidColorBrush BackRedsolidColorBrush = new SolidColorBrush(Colors.Red);
        private readonly SolidColorBrush BackGreensolidColorBrush = new SolidColorBrush(Colors.Green);
        private readonly SolidColorBrush BackTrensolidColorBrush = new SolidColorBrush(Colors.Transparent);
        private readonly SolidColorBrush ForeWhitesolidColorBrush = new SolidColorBrush(Colors.White);
        private readonly SolidColorBrush ForeNormalsolidColorBrush = new SolidColorBrush(Colors.Gray);

        private readonly string strBuy = "Buy ";
        private readonly string strSell = "Sell ";

        private string query_key = "";
        private string strIVThreshold = "";
        private string strCallDefault = "";
        private string strPutDefault = "";
        private string m_strMonth = "";
        private string m_strMonth2 = "";
        private string m_strUnderlying = "";
        private string m_strUnderlyingSymbol = "";
        private string m_strHotUnderlyingSymbol_F = "";
        private string _SelectionMonth = "";

        private readonly List<string> list_SubVolatility = new List<string>();
        private readonly List<string> list_month = new List<string>();
        private List<string> list_tmpMonth = new List<string>();
        private readonly List<DataType> list_Calld = new List<DataType>();
        private readonly List<DataType> list_Putd = new List<DataType>();
        private readonly List<DataType> list_UnderLyingIV = new List<DataType>();
        private readonly List<DataType> list_UnderLying2IV = new List<DataType>();
        private readonly List<DataType> list_IV = new List<DataType>();

        private readonly UnderLyingIV underLyingIV = new UnderLyingIV();
        private readonly UnderLyingIV underLying2IV = new UnderLyingIV();
        private readonly UnderLyingIV underLyingCrossIV = new UnderLyingIV();
        private double m_dbIVHigh = double.NaN;
        private double m_dbIVLow = double.NaN;

        /// <summary>Saved thresholds per product ("exchange,product"): "IV:...|Call:...|Put:..." as GetSymbolClassifications parses them.</summary>
        private readonly Dictionary<string, string> dic_Param2Param = new Dictionary<string, string>();
        private readonly Dictionary<string, MonthSettingData> dic_Month2MonthSettingData = new Dictionary<string, MonthSettingData>();
        private readonly Dictionary<string, CrossMonthSettingData> dic_Month2CrossMonthSettingData = new Dictionary<string, CrossMonthSettingData>();
        private readonly Dictionary<string, ConcurrentBag<string>> dic_Month2CallSymbolList = new Dictionary<string, ConcurrentBag<string>>();
        private readonly Dictionary<string, ConcurrentBag<string>> dic_Month2PutSymbolList = new Dictionary<string, ConcurrentBag<string>>();
        private readonly Dictionary<string, string> dic_Symbol2Month = new Dictionary<string, string>();
        private readonly Dictionary<string, string> dic_Symbol2ShowMonth = new Dictionary<string, string>();
        private readonly Dictionary<string, string> dic_Symbol2Exchange = new Dictionary<string, string>();
        private readonly Dictionary<string, string> dic_UnderlyingNMonth2F2Symbol = new Dictionary<string, string>();
        /// <summary>Edited underlying names (exchange prefixed "U_") and the underlying each stands for.</summary>
        private readonly Dictionary<string, string> m_mapEditSpread = new Dictionary<string, string>();

        public event PropertyChangedEventHandler PropertyChanged;

        public MainControl()
        {
            InitializeComponent();
            _quoteServices = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            _quoteServices.OnGreeksData += QuoteAPI_OnGreeksData;
            _quoteServices.OnUserDefineData += QuoteService_OnUserDefineData;
            _quoteServices.OnSubSecurityClear += QuoteAPI_OnSubSecurityClear;
            monthSettingWindow.Confirm += (s, e) => MonthSettingDataUpdate();
            crossMonthSettingWindow.Confirm += (s, e) => CrossMonthSettingDataUpdate();
            xMonthAnalysisGrid.SettingClick += (s, e) => crossMonthSettingWindow.Visibility = Visibility.Visible;
            monthAnalysisGrid.Month_DataGrid.SelectionChanged += (s, e) => SelectMonth(monthAnalysisGrid.Month_DataGrid.SelectedItem as MonthData);
        }

        /// <summary>Charts the selected month (and the next one for Month2IV/CrossIV) from the next push on.</summary>
        private void SelectMonth(MonthData objMonth)
        {
            if (objMonth == null)
                return;
            int iIndex = list_tmpMonth.IndexOf(objMonth.strMonth);
            m_strMonth = objMonth.strMonth;
            m_strMonth2 = iIndex >= 0 && iIndex + 1 < list_tmpMonth.Count ? list_tmpMonth[iIndex + 1] : "";
            _SelectionMonth = objMonth.strShowMonth;
            m_strUnderlying = m_strUnderlyingSymbol + "," + m_strHotUnderlyingSymbol_F;
            InitLine();
            InitLineLast(100);
        }

        /// <summary>The product shown (GetSymbolClassifications' last argument), saved with the layout.</summary>
        private Puzzle.Predefine.Domains.ClassTypeInfo m_objClassTypeInfo;

        /// <summary>Shows a product on the UI thread, the way the other volatility widgets take theirs.</summary>
        private void ShowProduct(Puzzle.Predefine.Domains.ClassTypeInfo objInfo)
        {
            m_objClassTypeInfo = objInfo;
            Dispatcher.Invoke(() =>
            {
                Tag = objInfo.Name;
                GetSymbolClassifications(objInfo);
            });
        }

        /// <summary>A new tab opened with a product (the option chain's or a picker's) shows it.</summary>
        public override void SetNewTabParameter(Puzzle.Predefine.Interfaces.IMdiWindow mdiWindow, object parameter)
        {
            base.SetNewTabParameter(mdiWindow, parameter);
            if (parameter is Puzzle.Predefine.Domains.ClassTypeInfo objInfo)
                ShowProduct(objInfo);
        }

        public override void SetOpenParameter(Puzzle.Predefine.Domains.OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            if (openWidgetEventPlatformArgs?.ClassTypeInfo != null)
                ShowProduct(openWidgetEventPlatformArgs.ClassTypeInfo);
        }

        /// <summary>The product picked on the search mask of this widget's window: the first shows here, the others in new tabs.</summary>
        protected override void OnEventPlatformMessage(object obj)
        {
            if (obj is Puzzle.Predefine.Domains.AddNewTabEventPlatformArgs objArgs && objArgs.Guid == channel
                && objArgs.EventPlatformChannel == Puzzle.Predefine.Enum.EventPlatformChannelEnum.AddNewTab
                && objArgs.Args is List<Puzzle.Predefine.Domains.ClassTypeInfo> arrInfo)
            {
                for (int i = 0; i < arrInfo.Count; i++)
                {
                    if (i == 0 && m_objClassTypeInfo == null)
                        ShowProduct(arrInfo[i]);
                    else
                        mdiWindow?.AddTab(arrInfo[i], arrInfo[i].Name, i == 0);
                }
            }
        }

        public override string GetSettingString()
        {
            if (m_objClassTypeInfo == null)
                return string.Empty;
            return JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                { "Exchange", m_objClassTypeInfo.ExchangeInfo?.Code ?? "" },
                { "VarietyNameCode", m_objClassTypeInfo.Code },
            });
        }

        /// <summary>Restores the saved product; with none (a new window) or one no longer listed, the search mask asks for one.</summary>
        public override void SetSettingString(string setting)
        {
            var dicSetting = string.IsNullOrEmpty(setting) ? null : JsonConvert.DeserializeObject<Dictionary<string, string>>(setting);
            if (dicSetting == null)
            {
                mdiWindow?.ShowSearchMask();
                return;
            }
            var objSymbolInfoService = ServiceLocator.Current.GetInstance<ISymbolInfoService>();
            System.Threading.Tasks.Task.Run(() =>
            {
                System.Threading.SpinWait.SpinUntil(() => objSymbolInfoService.IsSymbolInfoServiceReady);
                var objInfo = objSymbolInfoService.GetClassTypeInfo(dicSetting["Exchange"], dicSetting["VarietyNameCode"], Puzzle.Predefine.Domains.Services.Quote.SymbolType.Option.ToString());
                if (objInfo != null)
                    ShowProduct(objInfo);
                else
                    mdiWindow?.ShowSearchMask();
            });
        }

        private void WriteLog(string strMsg, bool bIsException)
        {
            Func.SystemLogger(bIsException ? LogStatus.Error : LogStatus.Info, this, strMsg);
        }

        private void WriteLog(string strMsg, object objData)
        {
            Func.SystemLogger(LogStatus.Info, this, strMsg + " " + JsonConvert.SerializeObject(objData));
        }

        /// <summary>Stores the current thresholds of the product in dic_Param2Param in the form GetSymbolClassifications reads.</summary>
        private void WriteUserSetting()
        {
            if (string.IsNullOrEmpty(query_key))
                return;
            string strIV = "IV:" + string.Join(";", dic_Month2CrossMonthSettingData.Select(p => $"{p.Key}@{p.Value.strIVUp}#{p.Value.strIVDown}"));
            string strCall = "Call:" + string.Join(";", monthSettingWindow.Collection_MonthSettingData.Select(p => $"{p.strMonth}@{p.strCalldUp}#{p.strCalldDown}"));
            string strPut = "Put:" + string.Join(";", monthSettingWindow.Collection_MonthSettingData.Select(p => $"{p.strMonth}@{p.strPutdUp}#{p.strPutdDown}"));
            strIVThreshold = strIV;
            strCallDefault = strCall;
            strPutDefault = strPut;
            dic_Param2Param[query_key] = strIV + "|" + strCall + "|" + strPut;
        }

        /// <summary>The trading day (yyyyMMdd) and time (HHmmss, UTC) of a push as local time; false when both are 0 or unreadable.</summary>
        private bool GetLocalTime(int iDate, int iTime, out DateTime objDateTime)
        {
            try
            {
                if (iDate != 0 || iTime != 0)
                {
                    string strDate = iDate.ToString();
                    if (strDate.Length >= 8)
                        strDate = strDate.Substring(0, 4) + "/" + strDate.Substring(4, 2) + "/" + strDate.Substring(6, 2);
                    string strTime = string.Format("{0:00}:{1:00}:{2:00}", iTime / 10000 % 100, (iTime / 100) % 100, iTime % 100);
                    objDateTime = DateTime.SpecifyKind(DateTime.Parse(strDate + " " + strTime), DateTimeKind.Utc).ToLocalTime();
                    return true;
                }
            }
            catch (Exception)
            {
            }
            objDateTime = DateTime.Now;
            return false;
        }

        /// <summary>True when both times fall in the same minute.</summary>
        private bool IsSameTime(DateTime dtNow, DateTime dtLast)
        {
            return dtNow.Date == dtLast.Date && dtNow.Hour == dtLast.Hour && dtNow.Minute == dtLast.Minute;
        }

        /// <summary>
        /// Fills the minutes after the last drawn one and before dtNow with the last value, so the line has no gap;
        /// false when there is nothing to fill (no last point, a value that is NaN, or dtNow not later).
        /// </summary>
        private bool IsReplenishTime(DateTime dtNow, DateTime dtLast, string strName, int iIndex, double dbLastValue)
        {
            if (dtLast == default(DateTime) || double.IsNaN(dbLastValue) || dtNow <= dtLast)
                return false;
            bool bFilled = false;
            for (DateTime dt = dtLast.AddMinutes(1); dt < dtNow && !IsSameTime(dt, dtNow); dt = dt.AddMinutes(1))
            {
                DoDraw(strName, dt, iIndex, dbLastValue, 0);
                bFilled = true;
            }
            return bFilled;
        }

        /// <summary>Adds a point to a line; a point in the minute of the line's last point replaces it.</summary>
        private void DoDraw(string strName, DateTime dtTime, int iIndex, double dbValue, double dbValue1)
        {
            if (!chartGrid.Lines.TryGetValue(strName, out XyDataSeries<DateTime, double> objSeries))
                return;
            int iCount = objSeries.XValues.Count;
            if (iCount > 0 && IsSameTime(objSeries.XValues[iCount - 1], dtTime))
                objSeries.Update(objSeries.XValues[iCount - 1], dbValue);
            else
                objSeries.Append(dtTime, dbValue);
        }

        /// <summary>Keeps the charted month's highest and lowest IV (NaN ignored).</summary>
        private void UpdateIVHighLow(DateTime dtTime, double dbIV)
        {
            if (double.IsNaN(dbIV))
                return;
            if (double.IsNaN(m_dbIVHigh) || dbIV > m_dbIVHigh)
                m_dbIVHigh = dbIV;
            if (double.IsNaN(m_dbIVLow) || dbIV < m_dbIVLow)
                m_dbIVLow = dbIV;
        }

        /// <summary>Empties every line, the buffered points and the drawing state (lines not ready).</summary>
        private void InitLine()
        {
            foreach (string strName in s_arrLineName)
                chartGrid.Lines[strName] = new XyDataSeries<DateTime, double>();
            foreach (List<DataType> list in new[] { list_Calld, list_Putd, list_UnderLyingIV, list_UnderLying2IV, list_IV })
                list.Clear();
            foreach (UnderLyingIV objState in new[] { underLyingIV, underLying2IV, underLyingCrossIV })
            {
                objState.bUnderLyingCall = objState.bUnderLyingPut = objState.bUnderLyingIV = false;
                objState.dbUnderLyingCall = objState.dbUnderLyingPut = objState.dbUnderLyingIV = double.NaN;
                objState.UnderLyingIVdateTime = default(DateTime);
            }
            m_dbIVHigh = m_dbIVLow = double.NaN;
        }

        /// <summary>Draws the last iCount buffered points of each line and marks the lines ready.</summary>
        private void InitLineLast(int iCount)
        {
            DrawBuffered("Calld", list_Calld, iCount, v => underLyingIV.dbUnderLyingCall = v);
            DrawBuffered("Putd", list_Putd, iCount, v => underLyingIV.dbUnderLyingPut = v);
            DrawBuffered("MonthIV", list_UnderLyingIV, iCount, v => underLyingIV.dbUnderLyingIV = v);
            DrawBuffered("Month2IV", list_UnderLying2IV, iCount, v => underLying2IV.dbUnderLyingIV = v);
            DrawBuffered("CrossIV", list_IV, iCount, v => underLyingCrossIV.dbUnderLyingIV = v);
            underLyingIV.bUnderLyingCall = underLyingIV.bUnderLyingPut = underLyingIV.bUnderLyingIV = true;
            underLying2IV.bUnderLyingIV = true;
            underLyingCrossIV.bUnderLyingIV = true;
        }

        private void DrawBuffered(string strName, List<DataType> list, int iCount, Action<double> setLast)
        {
            foreach (DataType dt in list.Skip(Math.Max(0, list.Count - iCount)))
            {
                DoDraw(strName, dt.DatetimeValue, 0, dt.DoubleValue, dt.DoubleValue1);
                setLast(dt.DoubleValue);
            }
            list.Clear();
        }

        /// <summary>Drops the charted month and empties the lines before another product is shown.</summary>
        private void UnSubnInit()
        {
            m_strMonth = "";
            m_strMonth2 = "";
            m_strUnderlying = "";
            list_month.Clear();
            dic_Month2CallSymbolList.Clear();
            dic_Month2PutSymbolList.Clear();
            foreach (var line in chartGrid.Lines.Values)
                line.Clear();
        }

        /// <summary>Records the edited underlying name (exchange prefixed "U_") the spread rows use for the underlying.</summary>
        private void EditSpread(string strEditSymbol, string strUnderlying)
        {
            if (string.IsNullOrEmpty(strEditSymbol))
                return;
            m_mapEditSpread[strEditSymbol] = strUnderlying;
            WriteLog($"EditSpread({strEditSymbol}, {strUnderlying})", false);
        }

        /// <summary>Empties the lines and draws again from the next push (after a reset of the quote subscription).</summary>
        private void ResetScale_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            InitLine();
            InitLineLast(0);
        }

        private void TBtn_MonthSetting_Checked(object sender, RoutedEventArgs e)
        {
            monthSettingWindow.Visibility = Visibility.Visible;
        }

        private void monthSettingWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (monthSettingWindow.Visibility == Visibility.Hidden)
                TBtn_MonthSetting.IsChecked = false;
        }
    }
}
