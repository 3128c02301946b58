using M2UIControl.Enums;
using M2UIControl.ViewModels;
using M2UIControl.Views;
using SciChart.Charting.Model.ChartData;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Framework;
using System.Collections.ObjectModel;

namespace M2UIControl.Models
{
    /// <summary>
    /// Plain settings holder for one chart pane. No setter raises a change notification and none
    /// validates its value, so Height and OverviewHeight take any number. ChartSeries,
    /// LineStatusItem and Annotations have no initializer and are null until assigned.
    /// MainViewModel is typed as TimelineChartView. Both Y-axis label providers are typed as
    /// LabelProviderBase, so any SciChart label provider, such as YAxisLabelProvider, can be
    /// assigned. The primary and secondary label provider, chart mode and auto range are separate
    /// properties, and nothing here keeps them in step.
    /// </summary>
    public class TechnicalChart
    {
        /// <summary>
        /// 技術線主體高度
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// 技術線 overview 區域高度
        /// </summary>
        public double OverviewHeight { get; set; }

        /// <summary>
        /// 是否正在載入
        /// </summary>
        public bool IsLoading { get; set; }

        /// <summary>
        /// 是否可以見
        /// </summary>
        public bool IsVisible { get; set; }

        /// <summary>
        /// 是否顯示X軸
        /// </summary>
        public bool IsShowXAxis { get; set; }

        /// <summary>
        /// 是否顯示新增線條
        /// </summary>
        public bool IsShowAddNewLineButton { get; set; }

        /// <summary>
        /// 是否顯示刪除走勢圖
        /// </summary>
        public bool IsShowDeleteChartButton { get; set; }

        /// <summary>
        /// 是否顯示切換畫法
        /// </summary>
        public bool IsShowSwitchButton { get; set; }

        /// <summary>
        /// 是否顯示 Y 軸
        /// </summary>
        public bool IsShowPrimaryYAxis { get; set; }

        /// <summary>
        /// 是否顯示第二 Y 軸
        /// </summary>
        public bool IsShowSecondaryYAxis { get; set; }

        /// <summary>
        /// 走勢圖名稱
        /// </summary>
        public string ChartName { get; set; }

        /// <summary>
        /// 新增線條提示訊息
        /// </summary>
        public string AddNewLineButtonTooltip { get; set; }

        /// <summary>
        /// 刪除走勢圖提示訊息
        /// </summary>
        public string DeleteChartButtonTooltip { get; set; }

        /// <summary>
        /// 切換畫法提示訊息
        /// </summary>
        public string SwitchButtonTooltip { get; set; }

        /// <summary>
        /// SciChartGroup 的 Key
        /// </summary>
        public string SyncedSciChartKey { get; set; }

        /// <summary>
        /// TimelineUserControl
        /// 主要控制器
        /// </summary>
        public TimelineChartView MainViewModel { get; set; }

        /// <summary>
        /// 圖的來源
        /// </summary>
        public ObservableCollection<IRenderableSeriesViewModel> ChartSeries { get; set; }

        /// <summary>
        /// 線面板上面的
        /// </summary>
        public ObservableCollection<ChartLineControlViewModel> LineStatusItem { get; set; }

        /// <summary>
        /// 垂直線面板上面的
        /// </summary>
        public ObservableCollection<IAnnotationViewModel> Annotations { get; set; }

        /// <summary>
        /// 主要 Y 軸的 LabelProvider
        /// </summary>
        public LabelProviderBase PrimaryYAxisLabelProvider { get; set; }

        /// <summary>
        /// 次要 Y 軸的 LabelProvider
        /// </summary>
        public LabelProviderBase SecondaryYAxisLabelProvider { get; set; }

        /// <summary>
        /// 資料來源
        /// </summary>
        public ChartDataObject SeriesData { get; set; }

        /// <summary>
        /// 主要 Y 軸的圖表模式(數值 or 百分比)
        /// </summary>
        public ChartMode PrimaryAxisChartMode { get; set; }

        /// <summary>
        /// 次要 Y 軸的圖表模式(數值 or 百分比)
        /// </summary>
        public ChartMode SecondaryAxisChartMode { get; set; }

        /// <summary>
        /// 主要 Y 軸的範圍設定
        /// </summary>
        public AutoRange PrimaryAutoRange { get; set; }

        /// <summary>
        /// 次要 Y 軸的範圍設定
        /// </summary>
        public AutoRange SecondaryAutoRange { get; set; }
    }
}
