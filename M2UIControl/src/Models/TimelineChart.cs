using M2UIControl.Enums;
using M2UIControl.Providers;
using M2UIControl.ViewModels;
using SciChart.Data.Model;
using System.Collections.ObjectModel;

namespace M2UIControl.Models
{
    /// <summary>
    /// TimelineSciChartUserControl 宣告本體
    /// </summary>
    internal class TimelineChart
    {
        /// <summary>
        /// 當前交易時段
        /// </summary>
        public int Interval { get; set; }

        /// <summary>
        /// 當前時間範圍(Min +- iCurrentTimeAmount)
        /// </summary>
        public int CurrentTimeAmount { get; set; }

        /// <summary>
        /// 顯示幾天
        /// </summary>
        public int FixedDays { get; set; }

        /// <summary>
        /// 走勢圖垂直線的可視性
        /// </summary>
        public bool ChartVerticalLineVisible { get; set; }

        /// <summary>
        /// 走勢圖水平線的可視性
        /// </summary>
        public bool ChartHorizontalLineVisible { get; set; }

        /// <summary>
        /// 走勢圖交叉線的可視性
        /// </summary>
        public bool ChartCrossLineVisible { get; set; }

        /// <summary>
        /// 是否鎖屏(停止自動平移)
        /// </summary>
        public bool IsLockScreen { get; set; }

        /// <summary>
        /// 是否顯示回到最新點按鈕
        /// </summary>
        public bool IsShowGoToLastPoint { get; set; }

        /// <summary>
        /// 是否初始化
        /// </summary>
        public bool IsChartInitialized { get; set; }

        /// <summary>
        /// 是否顯示走勢圖標題
        /// </summary>
        public bool IsShowTitle { get; set; }

        /// <summary>
        /// 是否顯示 Overview
        /// </summary>
        public bool IsShowOverview { get; set; }

        /// <summary>
        /// 是否正在載入
        /// </summary>
        public bool IsLoading { get; set; }

        /// <summary>
        /// 是否顯示時間切換按鈕
        /// </summary>
        public bool IsShowTimeAmountButtons { get; set; }

        /// <summary>
        /// 是否顯示線面板上面的
        /// </summary>
        public bool IsShowLineFunctionPanel { get; set; }

        /// <summary>
        /// 主要 Y 軸是否零點置中(必須是左右 Y 軸對稱的圖表才能使用，否則會出錯)
        /// </summary>
        public bool IsYAxisZeroCenter { get; set; }

        /// <summary>
        /// 當前時間走勢圖顯示模式
        /// </summary>
        public ChartMode Mode { get; set; }

        /// <summary>
        /// 當前畫法，以秒為單位或是分為單位
        /// </summary>
        public IntervalType IntervalType { get; set; }

        /// <summary>
        /// Y 軸數值模式(數值 or 百分比)
        /// </summary>
        public YAxisDisplayType YAxisDisplayType { get; set; }

        /// <summary>
        /// X軸的標籤格式化
        /// </summary>
        public XAxisLabelProvider XAxisLabelProvider { get; set; }

        /// <summary>
        /// 圖的顯示範圍
        /// </summary>
        public IndexRange VisibleRange { get; set; }

        /// <summary>
        /// 圖的顯示範圍限制
        /// </summary>
        public IndexRange VisibleRangeLimit { get; set; }

        /// <summary>
        /// 走勢圖物件 List
        /// </summary>
        public ObservableCollection<TechnicalChartViewModel> TechnicalCharts { get; set; }

        /// <summary>
        /// 時間軸長度切換鈕清單
        /// </summary>
        public ObservableCollection<TimeAmountViewModel> TimeAmountList { get; set; }

        /// <summary>
        /// X軸的刻度格式化
        /// </summary>
        public XAxisTickProvider XAxisTickProvider { get; set; }
    }
}
