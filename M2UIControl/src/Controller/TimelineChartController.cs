/*
 * Gives callers a chart API that wraps a TimelineChartView: every member forwards its call to
 * ParentView and keeps no other state. While ParentView is unset, getters return fixed defaults
 * instead of throwing: true for most display flags, false for IsChartInitialized and IsLoading,
 * and 0, 1, Minute, None or Price for the numeric and enum values. Commands do nothing or return
 * false in that case. Calls made before the view is attached are dropped, not queued. The needed
 * order is: assign ParentView, call Initial, add charts and lines, then feed points and history.
 */
using M2UIControl.Enums;
using M2UIControl.Models;
using M2UIControl.Utilities;
using M2UIControl.Views;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.PaletteProviders;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace M2UIControl.Controller
{
    /// <summary>
    /// 資訊圖或走勢圖控制器
    /// </summary>
    public class TimelineChartController
    {
        /// <summary>
        /// Every member reads this reference on each call, so assigning or replacing it redirects
        /// all later calls at once. A value set through a property while this is null is lost and
        /// never reaches a view attached later.
        /// </summary>
        internal Views.TimelineChartView ParentView { get; set; }

        /// <summary>
        /// 圖表是否已初始化
        /// </summary>
        public bool IsChartInitialized { get { return ParentView == null ? false : ParentView.IsChartInitialized; } }

        /// <summary>
        /// 是否顯示 Chart 增加走勢線按鈕 (預設:是)
        /// </summary>
        public bool IsShowAddNewLineButton { get { return ParentView == null ? true : ParentView.IsShowAddNewLineButton; } set { if (ParentView != null) ParentView.IsShowAddNewLineButton = value; } }

        /// <summary>
        /// 是否顯示 Chart 刪除走勢線按鈕 (預設:是)
        /// </summary>
        public bool IsShowDeleteChartButton { get { return ParentView == null ? true : ParentView.IsShowDeleteChartButton; } set { if (ParentView != null) ParentView.IsShowDeleteChartButton = value; } }

        /// <summary>
        /// 是否顯示 Char 正負切換按鈕 (預設:是)
        /// </summary>
        public bool IsShowSwitchButton { get { return ParentView == null ? true : ParentView.IsShowSwitchButton; } set { if (ParentView != null) ParentView.IsShowSwitchButton = value; } }

        /// <summary>
        /// 是否顯示刪除走勢線按鈕 (預設:是)
        /// </summary>
        public bool IsShowDeleteLineButton { get { return ParentView == null ? true : ParentView.IsShowDeleteLineButton; } set { if (ParentView != null) ParentView.IsShowDeleteLineButton = value; } }

        /// <summary>
        /// 是否顯示編輯走勢線按鈕 (預設:是)
        /// </summary>
        public bool IsShowEditLineButton { get { return ParentView == null ? true : ParentView.IsShowEditLineButton; } set { if (ParentView != null) ParentView.IsShowEditLineButton = value; } }

        /// <summary>
        /// 是否顯示走勢線顯示設定按鈕 (預設:是)
        /// </summary>
        public bool IsShowLineSettingButton { get { return ParentView == null ? true : ParentView.IsShowLineSettingButton; } set { if (ParentView != null) ParentView.IsShowLineSettingButton = value; } }

        /// <summary>
        /// 是否垂直線顯示 (預設:是)
        /// </summary>
        public bool ChartVerticalLineVisible { get { return ParentView == null ? true : ParentView.ChartVerticalLineVisible; } set { if (ParentView != null) ParentView.ChartVerticalLineVisible = value; } }

        /// <summary>
        /// 是否水平線顯示 (預設:是)
        /// </summary>
        public bool ChartHorizontalLineVisible { get { return ParentView == null ? true : ParentView.ChartHorizontalLineVisible; } set { if (ParentView != null) ParentView.ChartHorizontalLineVisible = value; } }

        /// <summary>
        /// 是否十字線顯示 (預設:是)
        /// </summary>
        public bool ChartCrossLineVisible { get { return ParentView == null ? true : ParentView.ChartCrossLineVisible; } set { if (ParentView != null) ParentView.ChartCrossLineVisible = value; } }

        /// <summary>
        /// 是否顯示按照秒制區間按鈕 (預設:是)
        /// </summary>
        public bool IsShowSecInterval { get { return ParentView == null ? true : ParentView.IsShowSecInterval; } set { if (ParentView != null) ParentView.IsShowSecInterval = value; } }

        /// <summary>
        /// 是否顯示按照日區間按鈕 (預設:是)
        /// </summary>
        public bool IsShowIntervalTypeDayButton { get { return ParentView == null ? true : ParentView.IsShowIntervalTypeDayButton; } set { if (ParentView != null) ParentView.IsShowIntervalTypeDayButton = value; } }

        /// <summary>
        /// 是否顯示圖表標題 (預設是)
        /// </summary>
        public bool IsShowTitle { get { return ParentView == null ? true : ParentView.IsShowTitle; } set { if (ParentView != null) ParentView.IsShowTitle = value; } }

        /// <summary>
        /// 是否顯示總覽圖表 (預設是)
        /// </summary>
        public bool IsShowOverview { get { return ParentView == null ? true : ParentView.IsShowOverview; } set { if (ParentView != null) ParentView.IsShowOverview = value; } }

        /// <summary>
        /// Y軸是否以零為中心
        /// </summary>
        public bool IsYAxisZeroCenter { get { return ParentView == null ? true : ParentView.IsYAxisZeroCenter; } set { if (ParentView != null) ParentView.IsYAxisZeroCenter = value; } }

        /// <summary>
        /// 是否正在載入中 (需要等待用戶介面顯示完成, 整個用戶介面的 Loading 才會顯示, 比較適合 MDI 才需要使用的功能, 預設:否)
        /// </summary>
        public bool IsLoading { get { return ParentView == null ? false : ParentView.IsLoading; } }

        /// <summary>
        /// 顯示時間 (天),  當為 0 時為自動顯示
        /// </summary>
        public int CurrentTimeAmount
        {
            // Reads the view's value each time; nothing is cached here.
            get
            {
                // A result of 0 here can mean either no view or the automatic display the summary
                // describes, and callers cannot tell which.
                return ParentView == null ? 0 : ParentView.CurrentTimeAmount;
            }
        }

        /// <summary>
        /// 當前秒數區間
        /// </summary>
        public int Interval
        {
            // Reads the view's value each time.
            get
            {
                // Falls back to 1, the smallest interval, when no view is attached.
                return ParentView == null ? 1 : ParentView.Interval;
            }
        }

        /// <summary>
        /// 當前固定顯示比例
        /// </summary>
        public int FixedDays
        {
            // Reads the view's value each time.
            get
            {
                // Falls back to 0 when no view is attached.
                return ParentView == null ? 0 : ParentView.FixedDays;
            }
        }

        /// <summary>
        /// 增加走勢線按鈕提示語 (預設提示語:增加走勢線)
        /// </summary>
        public string AddNewLineButtonTooltip { get { return ParentView?.AddNewLineButtonTooltip; } set { if (ParentView != null) ParentView.AddNewLineButtonTooltip = value; } }

        /// <summary>
        /// 刪除圖表按鈕提示語 (預設提示語:刪除圖表)
        /// </summary>
        public string DeleteChartButtonTooltip { get { return ParentView?.DeleteChartButtonTooltip; } set { if (ParentView != null) ParentView.DeleteChartButtonTooltip = value; } }

        /// <summary>
        /// 走勢線正負顯示切換按鈕提示語 (預設提示語:正負切換)
        /// </summary>
        public string SwitchButtonTooltip { get { return ParentView?.SwitchButtonTooltip; } set { if (ParentView != null) ParentView.SwitchButtonTooltip = value; } }

        /// <summary>
        /// 當前區間類型
        /// </summary>
        public IntervalType IntervalType
        {
            // Reads the view's value each time.
            get
            {
                // Without a view this reports Minute, even though Second is the first member of
                // the enum.
                return ParentView == null ? Enums.IntervalType.Minute : ParentView.IntervalType;
            }
        }

        /// <summary>
        /// 當前模式
        /// </summary>
        public ChartMode Mode
        {
            // Reads the view's value each time.
            get
            {
                // Falls back to ChartMode.None when no view is attached.
                return ParentView == null ? ChartMode.None : ParentView.Mode;
            }
        }

        /// <summary>
        /// 當前Y座標的顯示類型
        /// </summary>
        public YAxisDisplayType YAxisDisplayType { get { return ParentView == null ? Enums.YAxisDisplayType.Price : ParentView.YAxisDisplayType; } set { if (ParentView != null) ParentView.YAxisDisplayType = value; } }

        /// <summary>
        /// 新增圖表 (以英文) (需要在 Initial 之後才執行設定, 否則會無法設定的問題)
        /// </summary>
        public bool AddChart(string strName, int iYAxisDecimalPoint)
        {
            // False covers both a missing view and a refusal by the view, so a false result alone
            // does not say which one happened.
            return ParentView == null ? false : ParentView.AddChart(strName, iYAxisDecimalPoint);
        }

        /// <summary>
        /// 刪除圖表 (以英文) (需要在 Initial 之後才執行設定, 否則會無法設定的問題)
        /// </summary>
        public bool DeleteChart(string strName)
        {
            // Returns false when no view is attached, and otherwise the view's own result.
            return ParentView == null ? false : ParentView.DeleteChart(strName);
        }

        /// <summary>
        /// 取得指定圖表 (需要在 Initial 之後才執行設定, 否則會無法設定的問題)
        /// </summary>
        public ViewModels.TechnicalChartViewModel GetChart(string strName)
        {
            // Returns null when no view is attached, so callers must check for null before using
            // the view model.
            return ParentView == null ? null : ParentView.GetChart(strName);
        }

        /// <summary>
        /// 初始化設定
        /// </summary>
        public void Initial(TechnicalCharSetting objSetting)
        {
            // Does nothing without a view, so Initial must run after ParentView is assigned. The
            // add methods depend on this initialization.
            if (ParentView != null)
                ParentView.Initial(objSetting);
        }

        /// <summary>
        /// 設定顯示區間 (以給定區間及區間類型顯示)
        /// </summary>
        public void SetDisplayInterval(int iInterval, Enums.IntervalType enumType)
        {
            // The interval and its type are passed together, which matches the pair that Interval
            // and IntervalType read back.
            if (ParentView != null)
                ParentView.SetDisplayInterval(iInterval, enumType);
        }

        /// <summary>
        /// 清除此圖表的線上的所有資料
        /// </summary>
        public void ClearAllLineAndSourceData(string strChartName, IntervalType[] intervalTypes = null)
        {
            // A null intervalTypes is passed through unchanged, and the view decides what null
            // means.
            if (ParentView != null)
                ParentView.ClearAllLineAndSourceData(strChartName, intervalTypes);
        }

        /// <summary>
        /// 清除此圖表的線上的所有資料
        /// </summary>
        public void ClearAllLineData(string strChartName)
        {
            // Does nothing when no view is attached.
            if (ParentView != null)
                ParentView.ClearAllLineData(strChartName);
        }

        /// <summary>
        /// 清除線上的資料
        /// </summary>
        public void ClearLineData(string strChartName, string strLineName)
        {
            // Does nothing when no view is attached.
            if (ParentView != null)
                ParentView.ClearLineData(strChartName, strLineName);
        }

        /// <summary>
        /// 清除此線上的所有指定區間資料 (若 enumTypes 為 null, 則會清除所有區間的走勢)
        /// </summary>
        public void ClearLineAndSourceData(string strChartName, string strLineName, IntervalType[] intervalTypes = null)
        {
            // Passes the optional interval filter to the view as given.
            if (ParentView != null)
                ParentView.ClearLineAndSourceData(strChartName, strLineName, intervalTypes);
        }

        /// <summary>
        /// 清除此線上的所有指定區間資料 (若 enumTypes 為 null, 則會清除所有區間的走勢)
        /// </summary>
        public void ClearSourceData(string strChartName, string strLineName, IntervalType[] intervalTypes = null)
        {
            // Passes the optional interval filter to the view as given.
            if (ParentView != null)
                ParentView.ClearSourceData(strChartName, strLineName, intervalTypes);
        }

        /// <summary>
        /// Sends the day count to the view. FixedDays reads the view's current value back.
        /// </summary>
        public void SetFixedDays(int iDays)
        {
            // Does nothing when no view is attached.
            if (ParentView != null)
                ParentView.SetFixedDays(iDays);
        }

        /// <summary>
        /// 新增走勢線 (需要在 Initial 之後才執行設定, 否則會無法設定的問題)
        /// </summary>
        public bool AddLine(string strChartName, string strLineName, Color daColor, bool bIsSecondaryYAxis = false)
        {
            // The secondary-axis flag defaults to false, so a line goes on the primary axis unless
            // the caller asks otherwise.
            return ParentView == null ? false : ParentView.AddLine(strChartName, strLineName, daColor, bIsSecondaryYAxis);
        }

        /// <summary>
        /// 新增直方線
        /// </summary>
        public bool AddColumn(string strChartName, string strColumnName, IPaletteProvider paletteProvider, bool bIsSecondaryYAxis = false)
        {
            // The palette provider is passed through to the view as given.
            return ParentView == null ? false : ParentView.AddColumn(strChartName, strColumnName, paletteProvider, bIsSecondaryYAxis);
        }

        /// <summary>
        /// 加入資料
        /// </summary>
        public bool AddPoint(string strChartName, string strLineName, DateTime daTime, double dValue)
        {
            // Wraps the time and value in a new PointData so that it uses the same view overload
            // as the generic AddPoint<T>.
            return ParentView == null ? false : ParentView.AddPoint(strChartName, strLineName, new PointData(daTime, dValue));
        }

        /// <summary>
        /// 加入資料 (自訂)
        /// </summary>
        public bool AddPoint<T>(string strChartName, string strLineName, T data) where T : PointData
        {
            // The PointData constraint lets derived point types reach the view unchanged.
            return ParentView == null ? false : ParentView.AddPoint(strChartName, strLineName, data);
        }

        /// <summary>
        /// 指定走勢線是否已經收到第一筆資料 (是: 代表為新增線, 否: 代表初次收到變化, 用來設定可以畫資料標記並加入變化走勢, 畫面才會正確運作)
        /// </summary>
        public bool IsReceiveFirstData(string strChartName, string strLineName)
        {
            // Returns false when no view is attached, and otherwise the view's answer.
            return ParentView == null ? false : ParentView.IsReceiveFirstData(strChartName, strLineName);
        }

        /// <summary>
        /// 設定指定線可正常繪圖
        /// </summary>
        public void SetLineCanDrawData(string strChartName, string strLineName)
        {
            // Does nothing when no view is attached.
            if (ParentView != null)
                ParentView.SetLineCanDrawData(strChartName, strLineName);
        }

        /// <summary>
        /// 加入歷史資料
        /// </summary>
        public bool AddHistoryData(string strChartName, string strLineName, List<PointData> arrData, IntervalType enumType)
        {
            // Calls the generic view method with T fixed to PointData, so this does the same as
            // AddHistoryData<PointData>.
            return ParentView == null ? false : ParentView.AddHistoryData<PointData>(strChartName, strLineName, arrData, enumType);
        }

        /// <summary>
        /// 加入歷史資料 (自訂)
        /// </summary>
        public bool AddHistoryData<T>(string strChartName, string strLineName, List<T> arrData, IntervalType enumType) where T : PointData
        {
            // Returns false when no view is attached, and otherwise the view's result.
            return ParentView == null ? false : ParentView.AddHistoryData<T>(strChartName, strLineName, arrData, enumType);
        }

        /// <summary>
        /// 加入OHLC歷史K線資料 (只能用在 K 線上每秒/每分/每日的原始資料上, 畫面不會被改變, 用來表現原始資料, 若只是要表現秒 K, 則請使用 AddHistoryKLineData API)
        /// </summary>
        public bool AddHistoryRawData<T>(string strChartName, string strLineName, List<T> arrData, DateTime? openTime = null) where T : PointData
        {
            // A null openTime is forwarded unchanged and is not replaced with a default here.
            return ParentView == null ? false : ParentView.AddHistoryRawData<T>(strChartName, strLineName, arrData, openTime);
        }

        /// <summary>
        /// 增加標注
        /// </summary>
        public void AddSeriesAnnotation(string strChartName, string strName, IAnnotationViewModel anno)
        {
            // Does nothing when no view is attached.
            if (ParentView != null)
                ParentView.AddSeriesAnnotation(strChartName, strName, anno);
        }

        /// <summary>
        /// 移除標注
        /// </summary>
        public void RemoveSeriesAnnotation(string strChartName, string strName, IAnnotationViewModel anno)
        {
            // Does nothing when no view is attached.
            if (ParentView != null)
                ParentView.RemoveSeriesAnnotation(strChartName, strName, anno);
        }

        /// <summary>
        /// 取得所有標注
        /// </summary>
        public List<IAnnotationViewModel> GetSeriesAnnotations(string strChartName, string strName)
        {
            // The null-coalescing step covers both a missing view and a null result from the view,
            // so callers always get a list, possibly empty.
            return ParentView?.GetSeriesAnnotations(strChartName, strName) ?? new List<IAnnotationViewModel>();
        }

        /// <summary>
        /// 設定指定圖表顯示/隱藏 (會重新確認內部畫面資料數量是否足夠, 並執行必要的Get資訊, 屬於同步操作)
        /// </summary>
        public bool SetChartVisible(string strChartName, bool bIsVisible)
        {
            // Returns false when no view is attached, and otherwise the view's result.
            return ParentView == null ? false : ParentView.SetChartVisible(strChartName, bIsVisible);
        }

        /// <summary>
        /// 重新確認目前所有圖表是否需要更多資料, 若需要則執行UI Get資料動作
        /// </summary>
        public void CheckNeedMoreData()
        {
            // Calls the view's ProcessInsufficientData. The public name differs from the view
            // method it calls.
            if (ParentView != null)
                ParentView.ProcessInsufficientData();
        }

        /// <summary>
        /// 取得當前圖表是否有打開
        /// </summary>
        public bool GetChartVisible(string strChartName)
        {
            // Returns false when no view is attached, which reads the same as a hidden chart.
            return ParentView == null ? false : ParentView.GetChartVisible(strChartName);
        }

        /// <summary>
        /// 設定指定走勢線顯示/隱藏
        /// </summary>
        public bool SetLineVisible(string strChartName, string strLineName, bool bIsVisible, bool checkMoreData = true)
        {
            // checkMoreData defaults to true and is forwarded. Passing false skips the view's
            // follow-up data check for this call.
            return ParentView == null ? false : ParentView.SetLineVisible(strChartName, strLineName, bIsVisible, checkMoreData);
        }

        /// <summary>
        /// 取得指定走勢線顯示/隱藏
        /// </summary>
        public bool GetLineVisible(string strChartName, string strLineName)
        {
            // Returns false when no view is attached, which reads the same as a hidden line.
            return ParentView == null ? false : ParentView.GetLineVisible(strChartName, strLineName);
        }

        /// <summary>
        /// 取得指定走勢線所屬座標軸
        /// </summary>
        public string GetLineAxisId(string strChartName, string strLineName, string axis)
        {
            // Without a view this returns GlobalDefine.PrimaryAxisId, so every line appears to sit
            // on the primary axis.
            return ParentView != null ? ParentView.GetLineAxisId(strChartName, strLineName, axis) : GlobalDefine.PrimaryAxisId;
        }
        
        /// <summary>
        /// 設定指定走勢線所屬座標軸
        /// </summary>
        public void SetLineAxisId(string strChartName, string strLineName, string axis, string axisId)
        {
            // The null-conditional call makes this a no-op when no view is attached.
            ParentView?.SetLineAxisId(strChartName, strLineName, axis, axisId);
        }

        /// <summary>
        /// 設定模式
        /// </summary>
        public void SetMode(ChartMode enumMode)
        {
            // Does nothing when no view is attached.
            if (ParentView != null)
                ParentView.SetMode(enumMode);
        }

        /// <summary>
        /// 改變時間顯示比例
        /// </summary>
        public void SetTimeAmount(int iAmount)
        {
            // Does nothing when no view is attached.
            if (ParentView != null)
                ParentView.SetTimeAmount(iAmount);
        }

        /// <summary>
        /// 顯示最後一筆資料 (自動滾動到 X 軸最後一筆資料上)
        /// </summary>
        public void GoToLastPoint()
        {
            // Calls the view's ShowLastPoint.
            if (ParentView != null)
                ParentView.ShowLastPoint();
        }

        /// <summary>
        /// 取得所有歷史走勢源資料
        /// </summary>
        public SortedDictionary<DateTime, double> GetSourceData(string strChartName, string strLineName, IntervalType enumType)
        {
            // Returns a new empty sorted dictionary when there is no view or the view returns
            // null.
            return ParentView?.GetSourceData(strChartName, strLineName, enumType) ?? new SortedDictionary<DateTime, double>();
        }

        /// <summary>
        /// 取得目前所有圖表名稱
        /// </summary>
        public List<string> GetAllChartNames()
        {
            // Returns a new empty list when there is no view or the view returns null.
            return ParentView?.GetAllChartNames() ?? new List<string>();
        }

        /// <summary>
        /// 取得指定圖表的所有走勢線名稱及類型
        /// </summary>
        public List<KeyValuePair<string, Type>> GetChartAllSeriesInfos(string strChartName)
        {
            // Returns a new empty list when there is no view or the view returns null.
            return ParentView?.GetChartAllSeriesInfos(strChartName) ?? new List<KeyValuePair<string, Type>>();
        }

        /// <summary>
        /// 快取目前可視範圍時間 (CacheVisibleRange & ResotreVisibleRange 功能主要用來紀錄目前圖表的可視範圍, 方便在執行某些動作 (例如: 新增行情點, 加入歷史資料, 新增走勢線等動作) 時, 可先快取此可視範圍, 再執行一些動作後還原到原來的可視範圍, 讓使用方便於操作時間軸)
        /// </summary>
        public void CacheVisibleRange()
        {
            // Must be called before the change whose range is to be kept. ResotreVisibleRange then
            // restores what this call stored.
            if (ParentView != null)
                ParentView.CacheVisibleRange();
        }

        /// <summary>
        /// 還原目前可視範圍時間 (CacheVisibleRange & ResotreVisibleRange 功能主要用來紀錄目前圖表的可視範圍, 方便在執行某些動作 (例如: 新增行情點, 加入歷史資料, 新增走勢線等動作) 時, 可先快取此可視範圍, 再執行一些動作後還原到原來的可視範圍, 讓使用方便於操作時間軸)
        /// </summary>
        public void ResotreVisibleRange()
        {
            // Restores whatever the last CacheVisibleRange stored in the view.
            if (ParentView != null)
                ParentView.ResotreVisibleRange();
        }

        /// <summary>
        /// 設定走勢線顏色
        /// </summary>
        public bool SetLineStyle(string strChartName, string strLineName, Color objColor, int iThickness)
        {
            // Returns false when no view is attached, and otherwise the view's result.
            return ParentView == null ? false : ParentView.SetLineStyle(strChartName, strLineName, objColor, iThickness);
        }

        /// <summary>
        /// 取得走勢線顏色
        /// </summary>
        public bool GetLineStyle(string strChartName, string strLineName, out Color objColor, out int iThickness)
        {
            // When a view exists, its out values and result are returned unchanged.
            if (ParentView != null)
                return ParentView.GetLineStyle(strChartName, strLineName, out objColor, out iThickness);
            // C# requires out parameters to be assigned on every path, so red is set here as a
            // filler value.
            objColor = Colors.Red;
            // This thickness of 1 is also a filler value.
            iThickness = 1;
            // False tells the caller to ignore the filler color and thickness above.
            return false;
        }

        /// <summary>
        /// 取得走勢線顯示類型
        /// </summary>
        public bool GetLineStyleType(string strChartName, string strLineName, out SeriesStyleType styleType)
        {
            // When a view exists, its out value and result are returned unchanged.
            if (ParentView != null)
                return ParentView.GetLineStyleType(strChartName, strLineName, out styleType);
            // Assigns the required out value when no view is attached. The false result marks it
            // as not read from a line.
            styleType = SeriesStyleType.Default;
            return false;
        }

        /// <summary>
        /// 設定走勢線顯示類型
        /// </summary>
        public void SetLineStyleType(string strChartName, string strLineName, SeriesStyleType styleType)
        {
            // Does nothing when no view is attached.
            if(ParentView != null)
                ParentView.SetLineStyleType(strChartName, strLineName, styleType);
        }

        /// <summary>
        /// 依給定圖表順序指定目前圖表顯示於畫面中的位置
        /// </summary>
        public void ChangePosition(List<string> arrChartName)
        {
            // The list order gives the display order of the charts, and the view applies it.
            if (ParentView != null)
                ParentView.ChangePosition(arrChartName);
        }

        /// <summary>
        /// 恢復正常繪圖
        /// </summary>
        public bool RestoreComplete(string strChartName, string strLineName, IntervalType enumIntervalType)
        {
            // Returns false when no view is attached, and otherwise the view's result.
            return ParentView == null ? false : ParentView.RestoreComplete(strChartName, strLineName, enumIntervalType);
        }

        /// <summary>
        /// 刪除指定線
        /// </summary>
        public bool DeleteLine(string strChartName, string strLineName)
        {
            // Returns false when no view is attached, and otherwise the view's result.
            return ParentView == null ? false : ParentView.DeleteLine(strChartName, strLineName);
        }

        /// <summary>
        /// 設定指定線在所有線的Z軸位置
        /// </summary>
        public bool ChangeLineIndex(string strChartName, string strLineName, int iIndex)
        {
            // Returns false when no view is attached, and otherwise the view's result.
            return ParentView == null ? false : ParentView.ChangeLineIndex(strChartName, strLineName, iIndex);
        }

        /// <summary>
        ///  依指定比較方式設定所有走勢線Z軸位置
        /// </summary>
        public void SortLine(string strChartName, Comparison<ViewModels.ChartLineControlViewModel> comparer)
        {
            // The comparison is passed to the view, which uses it to order the lines.
            if (ParentView != null)
                ParentView.SortLine(strChartName, comparer);
        }

        /// <summary>
        /// 取得所有線名稱
        /// </summary>
        public List<string> GetAllLineName(string strChartName)
        {
            // Unlike the other list getters, this returns null rather than an empty list when no
            // view is attached, so callers must check for null.
            return ParentView?.GetAllLineName(strChartName);
        }

        /// <summary>
        /// 取得最新的一筆資料走勢值
        /// </summary>
        public object GetLastValue(string strChartName, string strLineName)
        {
            // Without a view this returns a boxed false, not null, so callers must check the
            // result's type before treating it as a value.
            return ParentView == null ? (object)false : ParentView.GetLastValue(strChartName, strLineName);
        }

        /// <summary>
        /// 注入行情服務
        /// </summary>
        public void InjectQuoteService(Puzzle.Predefine.Interfaces.Services.Quote.IQuoteService service)
        {
            // Does nothing when no view is attached.
            ParentView?.InjectQuoteService(service);
        }

        /// <summary>
        /// 設定當前圖表商品代號 (注入 QuoteService 後呼叫使用)
        /// </summary>
        public void SetSymbol(string strSymbol)
        {
            // Does nothing when no view is attached. The summary requires the quote service to be
            // injected before this call.
            ParentView?.SetSymbol(strSymbol);
        }
    }
}
