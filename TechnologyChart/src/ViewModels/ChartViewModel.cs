/*
 * Keeps a stack of chart panes in step: they share one group of K-line data makers, one drawing
 * tool, one hover index and one visible X index range. ApplyMainChart resets any earlier state and
 * builds the group controller, the main pane and the main price series, then requests data.
 * AddChart and AddTechnical add symbols or indicators either to the main pane or to new panes, and
 * every series is fed by that same controller. Handlers on the pane collection wire each pane's
 * annotation-created and empty events and release panes that are removed. A ReaderWriterLockSlim
 * guards walks over the pane list. The DataLoading and DataLoaded handlers set the first visible
 * window and keep the view in place after history is prepended.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Mvvm;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Data.Model;
using TechnologyChart.Annotations;
using TechnologyChart.DataStruct;
using TechnologyChart.Interface;
using TechnologyChart.Model;
using SciChart.Charting.DrawingTools.TradingAnnotations.ViewModels;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.ViewportManagers;
using Predefine.Utilities;
using TechnologyChart.SciChartPaletteProvider;
using IndexRange = SciChart.Data.Model.IndexRange;

namespace TechnologyChart.ViewModels
{
    /// <summary>
    /// 图表视图模型
    /// </summary>
    public class ChartViewModel : BindableBase, IMouseCursorProvider
    {
        /// <summary>
        /// Gets or sets the do undo manager.
        /// </summary>
        /// <value>The do undo manager.</value>
        public IDoUndoManager DoUndoManager
        {
            get { return doUndoManager; }
            set
            {
                // Unlike most setters here there is no equality check, so assigning the same
                // manager still raises PropertyChanged.
                doUndoManager = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 数据配置
        /// </summary>
        private LayoutSave layoutSave = null;

        /// <summary>
        ///  初始化主线程上下文。
        ///  创建本类是需要在主线程里面创建
        ///  用此上下文在子线程里面进行ui线
        /// </summary>
        private readonly SynchronizationContext synchronizationContext;

        /// <summary>
        /// 撤销/恢复管理器
        /// </summary>
        private IDoUndoManager doUndoManager;

        /// <summary>
        /// 交易时间服务对象
        /// </summary>
        private readonly ITradingSessionService tradingSessionService;

        /// <summary>
        /// 主商品信息
        /// </summary>
        private SymbolInfoBase mainSymbolInfo;

        /// <summary>
        /// Gets the main symbol information.
        /// </summary>
        /// <value>The main symbol information.</value>
        public SymbolInfoBase MainSymbolInfo => mainSymbolInfo;

        /// <summary>
        /// 主商品的渲染序列。用于保存K线等配置
        /// </summary>
        private SymbolRenderableSeriesViewModelWapperBase mainRenderSeriesViewModelWapper;

        /// <summary>
        /// 主商品代码
        /// </summary>
        public string Symbol => MainSymbolInfo?.Symbol == null ? string.Empty : MainSymbolInfo.Symbol;

        /// <summary>
        /// 当前选择的标注工具
        /// </summary>
        public AnnotationTypeEnum AnnotationType
        {
            get => annotationType;
            set
            {
                // Choosing the current tool again returns here, so the tool is not pushed to every
                // pane a second time.
                if (annotationType == value) return;
                annotationType = value;
                // Every pane gets the new tool before listeners are told.
                // GetAnnotationViewModelType maps NoAnnotation and any unmapped value to null, so
                // in that case each pane receives null.
                ApplyAnnotationType(value);
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 鼠标样式
        /// </summary>
        public CursorTypeEnum CursorType
        {
            get => cursorType;
            set
            {
                if (cursorType == value) return;
                cursorType = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 是否正在加载历史数据
        /// </summary>
        public bool IsLoading
        {
            get => isLoading;
            set
            {
                if (isLoading == value) return;
                isLoading = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// XAxis时间日期格式
        /// </summary>
        public string DateTimeFormat
        {
            get => dateTimeFormat;
            set
            {
                if (dateTimeFormat == value) return;
                dateTimeFormat = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// X轴提供
        /// </summary>
        public CategoryDateTimeAxisLabelProviderEx XAxisLabelProvider
        {
            get => xAxisLabelProvider;
            set
            {
                // No equality check here either. ApplyKType changes KType on this same provider
                // object in place and raises the notification by hand, because it does not go
                // through this setter.
                xAxisLabelProvider = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// X轴标签提供者
        /// </summary>
        private CategoryDateTimeAxisLabelProviderEx xAxisLabelProvider = new CategoryDateTimeAxisLabelProviderEx()
        {
            KType=KTypeEnum.Minutes
        };

        /// <summary>
        /// 时间跨度
        /// </summary>
        public TimeSpanTypeEnum TimeSpanType
        {
            get => timeSpanType;
            set
            {
                if (timeSpanType == value) return;
                timeSpanType = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// K线周期
        /// </summary>
        public KTypeEnum KType
        {
            get => kType;
            set
            {
                if (kType == value) return;
                kType = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// K线间隔
        /// </summary>
        public int Interval
        {
            get => interval;
            set
            {
                if (interval == value) return;
                interval = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 当前的图表
        /// </summary>
        public SciChartSurfaceViewModel MainSciChartSurfaceViewModel => mainSciChartSurfaceViewModel;

        /// <summary>
        /// 所有的图表
        /// </summary>
        public ObservableCollection<SciChartSurfaceViewModel> SciChartSurfaceViewModelItemsSource
        {
            get => sciChartSurfaceViewModelItemsSource;
            set => SetProperty(ref sciChartSurfaceViewModelItemsSource, value);
        }

        /// <summary>
        /// 视图管理器
        /// </summary>
        public IViewportManager ViewportManager
        {
            get => viewportManager;
            set
            {
                viewportManager = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// X轴可见的范围
        /// </summary>
        public IRange XAxisVisibleRange
        {
            // Builds a new IndexRange from the stored bounds, so a caller who changes the returned
            // range does not move the stored one. The field starts as 0..10 and the setter only
            // changes its bounds, so this returns a range in the shown code.
            get
            {
                //对外返回可见的K线范围
                return xAxisVisibleRange == null ? null : RangeFactory.NewRange(typeof(IndexRange), xAxisVisibleRange.Min, xAxisVisibleRange.Max);
            }
            set
            {
                // A range whose Min and Max equal the stored ones returns here, with no clamping
                // and no notification.
                if (IsSameRange(xAxisVisibleRange, value)) return;
                //设置数据起始索引
                if (mainRenderSeriesViewModelWapper.KDataMaker != null)
                {
                    // The bounds are cut to int and clamped against the main data maker's result
                    // count, with MinimalZoomConstrain as the narrowest window. SetGoodRange
                    // writes into the stored range object in place and does not replace it.
                    SetGoodRange((int)value.Min, (int)value.Max, MinimalZoomConstrain, mainRenderSeriesViewModelWapper.KDataMaker.ResultItemsCount);
                } 
                // This is raised even when SetGoodRange kept the old bounds or the main series had
                // no data maker, so bindings always read the getter's copy again.
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 放大的边界约束
        /// </summary>
        public int MinimalZoomConstrain { get; } = 150;

        /// <summary>
        /// 设置图形显示区域，修正显示的左右范围
        /// </summary>
        /// <param name="newMin">新的最小值</param>
        /// <param name="newMax">新的最大值</param>
        /// <param name="minKDataCount">最少显示的K线组个数</param>
        /// <param name="totalKDataCount">K线组的总数量</param>
        /// <param name="growBy">图形开口大小</param>
        private void SetGoodRange(int newMin, int newMax, int minKDataCount, int totalKDataCount,double growBy=0.2)
        {
            // The right limit allows 30 index slots past the last bar, which leaves empty space at
            // the right edge. For example, 1000 bars give maxValue 1030.
            var maxValue = totalKDataCount+30;             
            var min = newMin;
            var max = newMax;
            //当前显示范围小于最小显示范围时
            if (newMax - newMin < minKDataCount)
            {
                //数据数量不足显示最少数量的k线
                if (totalKDataCount < minKDataCount)
                {
                    //设置为最大范围
                    min = 0;
                    // With fewer bars than the minimum window, the whole series plus the 30-slot
                    // margin is shown. For example, 100 bars with a request of 40..90 (width 50 <
                    // 150) become 0..130. With 1000 bars, the same narrow request hits the return
                    // below and keeps the current window.
                    max = maxValue;
                }
                else
                {
                    //保持显示范围不变
                    return;
                }
            }

            // Example with 1000 bars: a request of 900..1050 has width 150, which passes the check
            // above. Max is then cut to 1030, and because min is not 0 the left edge goes back to
            // the stored Min, so the window does not slide right.
            if (max > maxValue)
            {
                //实际数据源不足以撑满，进行修正;
                max = maxValue;
                //如果从第一次数据没有加载完毕，那么可见区域从第一个K线开始显示，且显示数量为最小显示K线的数量
                min = min == 0 ? min : (int)xAxisVisibleRange.Min;
            }

            // This changes the stored object in place. Ranges handed out earlier by the getter are
            // copies and do not see the change.
            xAxisVisibleRange.Min = min;
            xAxisVisibleRange.Max = max;
        }

        /// <summary>
        /// 垂直联动的图表组id
        /// </summary>
        public string VerticalChartGroupId
        {
            get => verticalChartGroupId;
            set
            {
                if (verticalChartGroupId == value) return;
                verticalChartGroupId = value;
                RaisePropertyChanged();
            }
        }

        private YAxisTypeEnum yAxisType; 

        public YAxisTypeEnum YAxisType
        {
            get => yAxisType;
            set
            {
                if (yAxisType == value) return;
                yAxisType = value;
                RaisePropertyChanged();
            }
        }

        private int currentHoverXIndex;

        /// <summary>
        /// This lock guards walks over the pane list. ApplyAnnotationType, CurrentHoverXIndex,
        /// ApplyKType and the bulk delete and visibility methods take the read side. Load, Unload,
        /// ApplyMainChart, pane adds and Release take the write side. The parameterless constructor
        /// gives the NoRecursion policy, so a thread that holds the write side must not enter the
        /// read side.
        /// </summary>
        private readonly ReaderWriterLockSlim uiloadReaderWriterLockSlim = new ReaderWriterLockSlim();

        /// <summary>
        /// x轴对应的k线数据下标，绘制刻度线，当切换周期时重置为0
        /// </summary>
        public int CurrentHoverXIndex
        {
            get => currentHoverXIndex;
            set
            {
                if (currentHoverXIndex == value) return;
                // The field is stored before the read lock is taken. A concurrent reader of the
                // getter may therefore see the new index before every series has received it.
                currentHoverXIndex = value;
                // 遍历所有图表
                uiloadReaderWriterLockSlim.ReadThreadSafe(() =>
                {
                    // Every render-series wrapper in every pane gets the same X index. This draws
                    // one hover marker across the whole vertical stack.
                    for (int outerArrayIndex = 0;
                        outerArrayIndex < SciChartSurfaceViewModelItemsSource.Count;
                        outerArrayIndex++)
                    {
                        // 图表的渲染序列
                        for (int renderSeriesIndex = 0;
                            renderSeriesIndex < SciChartSurfaceViewModelItemsSource[outerArrayIndex]
                                .RenderSeriesViewModelWappers.Count;
                            renderSeriesIndex++)
                        {
                            SciChartSurfaceViewModelItemsSource[outerArrayIndex]
                                .RenderSeriesViewModelWappers[renderSeriesIndex].XIndex = value;
                        }
                    }
                });

                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// 图表视图模型
        /// </summary>
        /// <param name="quoteService">报价服务对象</param>
        /// <param name="doUndoManager">撤销恢复管理器</param>
        /// <param name="tradingSessionService">交易时间服务对象</param>
        /// <param name="symbolInfoService">商品信息查询服务</param>
        public ChartViewModel(IQuoteService quoteService,IDoUndoManager doUndoManager,ITradingSessionService tradingSessionService,ISymbolInfoService symbolInfoService)
        {
            // Current is captured from the thread that builds this instance. On a thread with no
            // synchronization context it is null.
            synchronizationContext = SynchronizationContext.Current;
            this.quoteService = quoteService;
            this.symbolInfoService = symbolInfoService;
            this.doUndoManager = doUndoManager;
            this.tradingSessionService = tradingSessionService;
            // The handler is attached before any pane exists, so every pane added later, including
            // the main one, gets its event wiring, the current drawing tool and the IsShow state.
            // Release detaches this handler.
            SciChartSurfaceViewModelItemsSource.CollectionChanged += SciChartSurfaceViewModelItemsSource_CollectionChanged;
        }

        /// <summary>
        /// 获取已显示状态的布尔值 用于单K解绑页面时，设置新图表的IsShow状态
        /// </summary>
        /// <returns></returns>
        public bool GetIsShow()
        {
            // The lock is not taken here. New panes are added inside write blocks, and entering
            // the read side there would throw under the NoRecursion policy.
            return isUILoaded;
        }

        /// <summary>
        /// Applies a layout staged by SetLayoutSave once, then marks all panes as shown. The layout
        /// is applied before the lock is taken because ApplyMainChart and AddTechnical take the
        /// write side themselves.
        /// </summary>
        public void Load()
        {
            // 当布局存储层中的对象不为null
            if (layoutSave != null)
            {
                // 将布局存储层中的k线和间隔赋值给到类变量
                this.KType = layoutSave.KType;
                // KType and Interval are set first, so the ApplyKType call inside ApplyMainChart
                // sees the same values and returns early. The layout's time span is EndTime minus
                // StartTime; a zero span makes ApplyMainChart call the parameterless OrderData.
                this.Interval = layoutSave.Interval;
                //商品信息
                var symbolInfo = symbolInfoService.GetSymbolInfo(layoutSave.Symbol);
                //应用到主图
                this.ApplyMainChart(symbolInfo, layoutSave.RenderableSeriesType, layoutSave.KType, layoutSave.Interval, layoutSave.EndTime - layoutSave.StartTime);
                
                // 遍历指标列表
                foreach (var item in layoutSave.IndicatorCollection)
                {
                    //加载指标
                    var render = this.AddTechnical(item.IndicatorType);
                    //设置参数设置数据
                    render.SetParametersSetting(item.ParametersData);
                    //设置颜色
                    render.SetColorsSetting(item.ColorsData);
                    //是否允许删除
                    render.CanDelete = item.CanDelete;
                }
                //用完设为null
                layoutSave = null;
            }

            // Running Load again without Unload only applies a newly staged layout. The shown
            // state is already set, so the block below exits.
            uiloadReaderWriterLockSlim.WriteThreadSafe(() =>
            {
                //已经加载完了 就退出
                if (isUILoaded)
                {
                    return;
                }
                // 遍历所有图表的视图模型数组集合
                foreach (var model in SciChartSurfaceViewModelItemsSource)
                {
                    model.IsShow = true;
                }

                isUILoaded = true;
            });
        }

        /// <summary>
        /// Only hides the panes. The data makers, series and pane list stay in place, so a later
        /// Load shows the same charts again.
        /// </summary>
        public void Unload()
        {
            uiloadReaderWriterLockSlim.WriteThreadSafe(() =>
            {
                //已经卸载了 就退出
                if (!isUILoaded)
                {
                    return;
                }
                // 遍历所有图表的视图模型数组集合
                foreach (var model in SciChartSurfaceViewModelItemsSource)
                {
                    model.IsShow = false;
                }

                isUILoaded = false;
            });
        }

        /// <summary>
        /// 集合改变
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SciChartSurfaceViewModelItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //移除的子图表 要做相应的释放动作
            if (e.OldItems != null)
            {
                // Clear raises a Reset event whose OldItems is null. Panes dropped by the Clear in
                // ApplyMainChart therefore skip this block.
                foreach (var item in e.OldItems)
                {
                    if (item is SciChartSurfaceViewModel model)
                    {
                        // The events are detached before Release, so a pane being released cannot
                        // call back into this view model.
                        model.OnAnnotationCreated -= SciChartSurfaceViewModel_OnAnnotationCreated;
                        model.OnEmpty -= SciChartSurfaceViewModel_OnEmpty;
                        //移除相应关联
                        model.Release();
                    }
                }

                //所有的图表都移除完了的话 要回归无标注状态
                if (SciChartSurfaceViewModelItemsSource.Count == 0)
                {
                    // The count is read after the removal. Once the last pane has gone the drawing
                    // tool is reset, and ApplyAnnotationType then walks an empty list.
                    AnnotationType = AnnotationTypeEnum.NoAnnotation;
                }
            }

            //添加子图表 要做相应的关联
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    if (item is SciChartSurfaceViewModel model)
                    {
                        //关联标注创建事情
                        model.OnAnnotationCreated += SciChartSurfaceViewModel_OnAnnotationCreated;
                        // A new pane picks up the tool that is already active, so it matches the
                        // other panes. A pane added while NoAnnotation is active keeps its own
                        // default.
                        model.OnEmpty += SciChartSurfaceViewModel_OnEmpty;
                        //切换标准类型
                        if (AnnotationType != AnnotationTypeEnum.NoAnnotation)
                        {
                            model.SetAnnotationTypeExecute(GetAnnotationViewModelType(AnnotationType));
                        }

                        //isShow
                        model.IsShow = GetIsShow();
                    }
                }
            }
        }

        /// <summary>
        /// 当图表为空的时候回调
        /// </summary>
        /// <param name="sciChartSurfaceViewModel"></param>
        private void SciChartSurfaceViewModel_OnEmpty(SciChartSurfaceViewModel sciChartSurfaceViewModel)
        {
            //释放后就当前移除的项进行释放 并移除当前项
            sciChartSurfaceViewModel.Release();
            //如果当前移除的项是主图 则将对主图引用设置为null
            if (mainSciChartSurfaceViewModel == sciChartSurfaceViewModel)
            {
                // Main-pane code such as AddTechnical checks this reference, so clearing it makes
                // those calls return early until ApplyMainChart runs again.
                mainSciChartSurfaceViewModel = null;
            }
            // Remove raises a Remove event. The collection handler then detaches this pane's
            // events and calls Release on it a second time.
            SciChartSurfaceViewModelItemsSource.Remove(sciChartSurfaceViewModel);
        }

        /// <summary>
        /// 当标注创建之后回调
        /// </summary>
        private void SciChartSurfaceViewModel_OnAnnotationCreated()
        {
            // Placing one annotation switches every pane back to no tool, so each tool choice
            // draws one annotation.
            AnnotationType = AnnotationTypeEnum.NoAnnotation;
        }
        
        /// <summary>
        /// 图表缩放
        /// </summary>
        /// <param name="size"></param>
        public void ChartZoom(double size)
        {
            //如果XAxisVisibleRange == null，则不做处理
            if (XAxisVisibleRange == null)
            {
                return;
            }
            // A size of 0 means fit all data. Otherwise the sign gives the direction (positive
            // zooms in) and the magnitude is the fraction of the current width moved from each
            // side.
            if (size == 0)
            {
                ViewportManager.ZoomExtents();
                return;
            }

            if (MainSciChartSurfaceViewModel.SciChartSurface.XAxes.Count == 0)
            {
                return;
            }
            // The zoom is bounded by the data range of the main pane's first X axis, not by the
            // clamp range used in SetGoodRange.
            var totalRange = MainSciChartSurfaceViewModel.SciChartSurface.XAxes[0].DataRange.AsDoubleRange();

            var range = XAxisVisibleRange.AsDoubleRange();
            var zoomIn = size > 0;
            if (zoomIn && range.Diff == 1)
            {
                //已经只有1根k了 无需放大了
                return;
            }

            // Example: a window of 100..300 (Diff 200) with size 0.1 gives offset 20. Zooming in
            // gives 120..280; zooming out gives 80..320 before clamping.
            var offset = range.Diff * Math.Abs(size);

            var newMin = range.Min;//当前可视范围左侧
            var newMax = range.Max;//当前可视范围右侧
            if (zoomIn)
            {
                //放大
                // 如果计算出来的大小小于1，那么设置offset为1
                if (offset < 1)
                {
                    // Small windows still move by at least one bar. For example, 100..104 with
                    // size 0.1 gives offset 0.4, which is raised to 1, giving 101..103.
                    offset = 1; //至少1根k
                }

                newMin = range.Min + offset;
                newMax = range.Max - offset;
            }
            else
            {
                //缩小
                // 如果计算出来的大小小于1，那么设置offset为10
                if (offset < 1)
                {
                    // A zoom out on a small window jumps by 10 bars a side. For example, 100..104
                    // becomes 90..114.
                    offset = 10;
                }

                newMin = range.Min - offset;
                newMax = range.Max + offset;
            }
            //放大缩小有边界限制
            if (newMin < totalRange.Min)
            {
                newMin = totalRange.Min;
            }

            if (newMax > totalRange.Max)
            {
                newMax = totalRange.Max;
            }

            //放大时当可见区域小于1时，恢复到之前的
            if (newMin > newMax)
            {
                // An offset larger than half the width crosses the edges. For example, 100..110
                // with size 0.8 gives offset 8, so 108..102 becomes 101..102.
                newMin = newMax - 1;
            }

            //设置显示区域
            XAxisVisibleRange = (IndexRange)RangeFactory.NewRange(typeof(IndexRange), newMin, newMax);
        }

        /// <summary>
        /// 应用当前的标注类型（注意：对所有图表应用）
        /// </summary>
        /// <param name="annotationType"></param>
        private void ApplyAnnotationType(AnnotationTypeEnum annotationType)
        {
            // The type is resolved once and the same value, which may be null, goes to every pane.
            var viewModelType = GetAnnotationViewModelType(annotationType);
            //遍历子图表
            uiloadReaderWriterLockSlim.ReadThreadSafe(() =>
            {
                foreach (var item in SciChartSurfaceViewModelItemsSource)
                {
                    item.SetAnnotationTypeExecute(viewModelType);
                }
            });
        }

        /// <summary>
        /// 传入标注类型  返回标注视图模型
        /// </summary>
        /// <param name="annotationType"></param>
        /// <returns></returns>
        private Type GetAnnotationViewModelType(AnnotationTypeEnum annotationType)
        {
            //设置标注对象
            Type viewModelType=null;
            // Only the six listed tools map to a view-model type. NoAnnotation and every other
            // value return null.
            switch (annotationType)
            {
                //线段
                case AnnotationTypeEnum.Line:
                    viewModelType = typeof(MagentLineAnnotationViewModel);
                    break;
                //射线
                case AnnotationTypeEnum.UnlimitedLine:
                    viewModelType = typeof(MagentRayLineAnnotationViewModel);
                    break;
                //水平线
                case AnnotationTypeEnum.HorizontalLine:
                    viewModelType = typeof(HorizontalLineAnnotationViewModel);
                    break;
                //垂直线
                case AnnotationTypeEnum.VerticalLine:
                    viewModelType = typeof(VerticalLineAnnotationViewModel);
                    break;
                //三线分叉，音叉线
                case AnnotationTypeEnum.Picthfork:
                    viewModelType = typeof(PitchforkAnnotationViewModel);
                    break;
                //测量
                case AnnotationTypeEnum.MeasureXy:
                    viewModelType = typeof(MeasureXyAnnotationViewModel);
                    break;
            }

            return viewModelType;
        }

        /// <summary>
        /// 应用K线周期 对所有的图表都生效
        /// </summary>
        /// <param name="kType"></param>
        /// <param name="interval"></param>
        /// <param name="resetTimeSpanType"></param>
        public void ApplyKType(KTypeEnum kType, int interval, bool resetTimeSpanType = false)
        {
            // K线周期和间隔时间是一样的时候，就不做后面的任何逻辑；
            if (KType == kType && Interval == interval)
            {
                // ApplyMainChart relies on this early return: when it calls this with the period
                // already stored, nothing below runs inside its write block.
                return;
            }
            KType = kType;
            Interval = interval;
            // The provider is changed in place and its setter is skipped, so the notification is
            // raised by hand for the label formatting to update.
            XAxisLabelProvider.KType = KType;
            RaisePropertyChanged(nameof(XAxisLabelProvider));
            
            // 当k线商品类组不为null时：
            if (kDataMakerGroupController != null)
            {
                //存储K线组的创建者K线生成器
                KDataMakerGroupController newkDataProviderBase = null;

                // A new controller is built only when the main data maker belongs to the other
                // family, minutes or days. Within one family the existing controller just changes
                // its interval; for example, Minutes 1 to Minutes 5 calls ChangeInterval(5), and
                // the series keep their makers.
                switch (kType)
                {
                        // 当x轴当前是以分钟为单位时
                        case KTypeEnum.Minutes:
                            //如果主K线制作者是以天为单位的时间，那么去获取它的交易所和商品信息来生成新的K线生成器
                            if (kDataMakerGroupController.MainKDataMaker is DaysKDataMakerBase daysKDataMaker)
                            {
                                //交易日
                                newkDataProviderBase = new KDataMakerGroupController(tradingSessionService);
                                newkDataProviderBase.CreateMain(daysKDataMaker.SymbolInfo, interval, KTypeEnum.Minutes);
                                // The new controller starts requesting data before any series is
                                // moved onto it.
                                newkDataProviderBase.OrderData();
                            }
                            else
                            {
                                //非tick时间切换
                                kDataMakerGroupController.ChangeInterval(interval);
                            }

                            break;
                        // 当x轴当前是以天为单位时
                        case KTypeEnum.Days:
                            if (kDataMakerGroupController.MainKDataMaker is MinutesKDataMaker minutes)
                            {
                                newkDataProviderBase = new KDataMakerGroupController(tradingSessionService);
                                //K线
                                newkDataProviderBase.CreateMain(minutes.SymbolInfo, interval, KTypeEnum.Days);
                                newkDataProviderBase.OrderData();
                            }
                            else
                            {
                                //非日k时间切换
                                kDataMakerGroupController.ChangeInterval(interval);
                            }
                            break;
                        case KTypeEnum.None:
                            break;
                }
                //通过判断是否为空来得知当前是否有变化
                if (newkDataProviderBase!=null)
                {
                    //遍历图表
                    uiloadReaderWriterLockSlim.ReadThreadSafe(() =>
                    {
                        // Moves every pane onto the new controller. The main price series gets the
                        // new main maker, each other symbol series gets a child made from its old
                        // maker's SymbolInfo, and every indicator is bound to the new main maker.
                        foreach (var item in SciChartSurfaceViewModelItemsSource)
                        {
                            //遍历商品系列
                            foreach (var rinrerSeries in item.SymbolRenderSeriesViewModelWappers)
                            {
                                // This is a reference comparison with the stored main wrapper. A
                                // wrapper replaced without updating that field is treated as a
                                // child symbol.
                                if (rinrerSeries == mainRenderSeriesViewModelWapper)
                                {
                                    //主商品
                                    rinrerSeries.SetKDataMaker(newkDataProviderBase.MainKDataMaker);
                                }
                                else
                                {
                                    //子商品
                                    rinrerSeries.SetKDataMaker(
                                        newkDataProviderBase.CreateChild(rinrerSeries.KDataMaker.SymbolInfo));
                                }
                            }

                            //指标系列
                            foreach (var indicatorViewModel in item.IndicatorRenderSeriesViewModelWappers)
                            {
                                indicatorViewModel.SetKDataMaker(newkDataProviderBase.MainKDataMaker);
                            }
                        }
                    });

                    //替换当前主商品列表
                    kDataMakerGroupController = newkDataProviderBase;
                }
            }
        }

        /// <summary>
        /// 应用主图 加载主商品K线和指定商品K线
        /// </summary>
        /// <param name="symbolInfo">主商品信息</param>
        /// <param name="renderableSeriesType">系列类型</param>
        /// <param name="kType">k线类型</param>
        /// <param name="interval">k线间隔</param>
        /// <param name="timeSpan">价格跨度天数</param>
        public void ApplyMainChart(SymbolInfoBase symbolInfo, RenderableSeriesTypeEnum renderableSeriesType, KTypeEnum kType, int interval, TimeSpan timeSpan = default)
        {
            // With panes left, or a group controller kept after every pane was emptied, the old
            // data makers and main render series are reset, so ApplyKType below only sets the
            // period (rebuilding the controller would take the read lock inside the write lock).
            if (SciChartSurfaceViewModelItemsSource.Count > 0 || kDataMakerGroupController != null)
            {
                //先移除旧的图表但不释放(最后如果释放可能导致重新加载的新图表不可使用)
                try
                {
                    SciChartSurfaceViewModelItemsSource.Clear();
                }
                catch (Exception e)
                {

                }

                //解绑主商品关联
                if (kDataMakerGroupController != null)
                {
                    // The handler is detached before the reference is dropped, so IsLoading
                    // changes on the old controller no longer reach this instance.
                    kDataMakerGroupController.PropertyChanged -= MainKDataProvider_PropertyChanged;
                    kDataMakerGroupController = null;
                }
                //移除渲染完成的关联
                if (mainRenderSeriesViewModelWapper != null)
                {
                    // Without this, a late DataLoaded or DataLoading from the old series could
                    // move the new chart's visible range.
                    mainRenderSeriesViewModelWapper.DataLoaded -= MainRenderSeriesViewModelWapper_DataLoaded;
                    mainRenderSeriesViewModelWapper.DataLoading -= MainRenderSeriesViewModelWapper_DataLoading;
                    mainRenderSeriesViewModelWapper = null;
                }

                mainSciChartSurfaceViewModel = null;
            }
            // The order matters. The period is stored first, and the controller is created and
            // subscribed before CreateMain. The main pane is added to the collection, which gives
            // it its events and IsShow state, before the main series is created on it. The series
            // handlers are attached before OrderData, so the first DataLoading can set the initial
            // window.
            uiloadReaderWriterLockSlim.WriteThreadSafe(() =>
            {
                //设置k线类型,不重置交易时段--------重置时段就会回退到全部视图--------
                ApplyKType(kType, interval, false);
                //应用主商品的价格图时 为主商品设置对象
                mainSymbolInfo = symbolInfo;
                //数据源转换
                kDataMakerGroupController = new KDataMakerGroupController(tradingSessionService);
                //关联数据生产者的相应事件
                kDataMakerGroupController.PropertyChanged += MainKDataProvider_PropertyChanged;
                var prividor = kDataMakerGroupController.CreateMain(symbolInfo, interval, kType);
                //图表
                mainSciChartSurfaceViewModel = new SciChartSurfaceViewModel(this, this, doUndoManager, true);
                //将主商品的图表加入集合
                SciChartSurfaceViewModelItemsSource.Add(MainSciChartSurfaceViewModel);
                //创建主商品render系列(主商品是主图的第一个商品)
                mainRenderSeriesViewModelWapper =
                    MainSciChartSurfaceViewModel.NewSymbolRenderableSeriesViewModel(renderableSeriesType, prividor,
                        true);
                //渲染完成的关联
                mainRenderSeriesViewModelWapper.DataLoaded += MainRenderSeriesViewModelWapper_DataLoaded;
                //渲染加载中的关联
                mainRenderSeriesViewModelWapper.DataLoading += MainRenderSeriesViewModelWapper_DataLoading;

                // A default (zero) TimeSpan uses the parameterless OrderData. For example, a saved
                // layout whose EndTime equals its StartTime takes this branch.
                if (timeSpan == default(TimeSpan))
                {
                    OrderData();
                }
                else
                {
                    OrderData(timeSpan);
                }
            });
        }

        /// <summary>
        /// 主k线生产者的属性发生改变时来更改相应控件的值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainKDataProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //IsLoading
            if (e.PropertyName== nameof(KDataMakerGroupController.IsLoading))
            {
                // The value is read from the field and not from sender. After a rebuild the field
                // holds the controller in use.
                IsLoading = kDataMakerGroupController.IsLoading;
            }
        }

        /// <summary>
        /// 应用主图，加载主商品K线（全部视图）
        /// </summary>
        /// <param name="symbolInfo"></param>
        /// <param name="renderableSeriesType"></param>
        public void ApplyMainChart(SymbolInfoBase symbolInfo, RenderableSeriesTypeEnum renderableSeriesType)
        {
            // The stored period is passed back in, so ApplyKType returns at once. The default time
            // span leads to the parameterless OrderData.
            ApplyMainChart(symbolInfo, renderableSeriesType, kType, interval);
        }

        /// <summary>
        /// 数据加载中
        /// </summary>
        /// <param name="sciChartSurface"></param>
        /// <param name="renderableSeriesViewModelWapper"></param>
        /// <param name="isFirst"></param>
        private void MainRenderSeriesViewModelWapper_DataLoading(ISciChartSurface sciChartSurface, SymbolRenderableSeriesViewModelWapperBase renderableSeriesViewModelWapper,
            bool isFirst)
        {
            // The total comes from the data maker. The non-first branch instead counts the series'
            // DataSeries.
            var allCount = renderableSeriesViewModelWapper.KDataMaker.ResultItemsCount;
            if (isFirst)
            {
                // The first load shows the last 150 bars and grows the right side by 10%. For
                // example, 1000 bars give 850..1000, then 850..1015, which SetGoodRange accepts
                // (1015 ≤ 1030). With 100 bars the range becomes 0..110, which SetGoodRange widens
                // to 0..130.
                var startIndex= allCount > MinimalZoomConstrain
                    ? allCount - MinimalZoomConstrain
                    : 0;
                //第一次加载
                XAxisVisibleRange = RangeFactory.NewRange(typeof(IndexRange), startIndex,
                    allCount).GrowBy(0, 0.1);
            }
            else
            {
                //保存 以此来恢复以前的位置
                xAxisVisibleRangeWhenOrderHistoryData = XAxisVisibleRange as IndexRange;
                // The window and bar count are saved before history is prepended, so DataLoaded
                // can measure how many bars arrived and shift the view by that amount.
                kDataCountWhenOrderHistoryData = renderableSeriesViewModelWapper.RenderableSeriesViewModel.DataSeries.Count;
            } 
        }

        /// <summary>
        /// 历史数据在载入前的数量
        /// </summary>
        private int kDataCountWhenOrderHistoryData;
        
        /// <summary>
        /// 历史数据载入前的可见x索引范围
        /// </summary>
        private IndexRange xAxisVisibleRangeWhenOrderHistoryData;
        
        /// <summary>
        /// 数据加载完成
        /// </summary>
        /// <param name="sciChartSurface"></param>
        /// <param name="renderableSeriesViewModelWapper"></param>
        /// <param name="isFirst"></param>
        private void MainRenderSeriesViewModelWapper_DataLoaded(ISciChartSurface sciChartSurface, SymbolRenderableSeriesViewModelWapperBase renderableSeriesViewModelWapper,
            bool isFirst)
        {
            //当图形曲面为空
            if (sciChartSurface == null)
            {
                return;
            }

            // The new total is compared with the DataSeries count saved in DataLoading. The
            // difference is taken as the number of bars that arrived.
            var allCount = renderableSeriesViewModelWapper.KDataMaker.ResultItemsCount; 
            if (!isFirst)
            {
                //计算增加数量
                var addCount = allCount - kDataCountWhenOrderHistoryData;
                if (addCount > 0)
                {
                    if (xAxisVisibleRangeWhenOrderHistoryData == null) return;//兼容该接口日线的回调
                    //保证原来的位置不变
                    var half = xAxisVisibleRangeWhenOrderHistoryData.Diff / 2;
                    // The old window is shifted right by the number of new bars, then left by half
                    // its width, so the bar that was at the left edge ends in the middle. For
                    // example, 0..150 with 500 added bars becomes 425..575.
                    var xMin = xAxisVisibleRangeWhenOrderHistoryData.Min + addCount - half;
                    var xMax = xAxisVisibleRangeWhenOrderHistoryData.Max + addCount - half;
                    // Only the left edge is clamped at 0, which happens when fewer bars arrive
                    // than half the window width. SetGoodRange then applies its own limits.
                    if (xMin < 0)
                    {
                        xMin = 0;
                    }

                    XAxisVisibleRange = RangeFactory.NewRange(typeof(IndexRange), xMin, xMax);    
                }
                else
                {
                    // A load that added no bars leaves the view where it is and only writes a
                    // debug message.
                    TechnologyChartModule.Logger.Debug($"{nameof(ChartViewModel)} MainRenderSeriesViewModelWapper_DataLoaded() addCount must be > 0.");
                }
            }
        }

        /// <summary>
        /// 更改主图表渲染类型
        /// </summary>
        /// <param name="renderableSeriesType"></param>
        public void ChangeMainChartRenderableSeriesType(RenderableSeriesTypeEnum renderableSeriesType)
        {
            if (mainRenderSeriesViewModelWapper == null || mainRenderSeriesViewModelWapper.RenderableSeriesType == renderableSeriesType)
            {
                return;
            }
            // The pane swaps the series and returns the replacement wrapper. That wrapper becomes
            // the main wrapper that ApplyKType and GetLayoutSave use.
            mainRenderSeriesViewModelWapper = MainSciChartSurfaceViewModel.ChangeRenderableSeriesType(mainRenderSeriesViewModelWapper, renderableSeriesType);
        }

        /// <summary>
        /// 加渲染序列
        /// </summary>
        /// <param name="symbolInfo">要加载的商品信息对象</param>
        /// <param name="isNewChart">是否新建一个chart来加载此商品</param>
        public void AddChart(SymbolInfoBase symbolInfo, bool isNewChart)
        {
            // MainSymbolInfo is set only by ApplyMainChart, so symbols can be added only after a
            // main chart exists.
            if (MainSymbolInfo == null)
            {
                return;
            }

            SciChartSurfaceViewModel chart = null;

            if (isNewChart)
            {
                chart = new SciChartSurfaceViewModel(this, this, doUndoManager, false);
                // The add happens under the write lock. The collection handler then wires the new
                // pane and gives it the shown state and the current drawing tool.
                uiloadReaderWriterLockSlim.WriteThreadSafe(() =>
                {
                    SciChartSurfaceViewModelItemsSource.Add(chart);
                });
            }
            else
            {
                chart = mainSciChartSurfaceViewModel;
            }
            
            //数据 可能是子k线
            var provider = kDataMakerGroupController.CreateChild(symbolInfo);
            // The child maker comes from the same controller, so the added symbol follows the main
            // period and interval. It is always drawn as a line and is never the main series.
            var renderer = chart.NewSymbolRenderableSeriesViewModel(RenderableSeriesTypeEnum.Line, provider, false);
            //CreateYAxis() 当主图表是left时 此处使用right 当主图表使用right时 此处使用left
            if (!isNewChart) renderer.CreateYAxis();
        }

        /// <summary>
        /// 添加完成的指标
        /// </summary>
        /// <param name="indicatorType"></param>
        public IndicatorRenderSeriesViewModelWapperBase AddTechnical(IndicatorTypeEnum indicatorType)
        {
            // Returns null before ApplyMainChart, or after the main pane has emptied itself. Load
            // calls members on the result without a null check.
            if (MainSciChartSurfaceViewModel == null)
            {
                return null;
            }
            SciChartSurfaceViewModel chart = null;
            //此处是价格图判断，主图的指标逻辑在内部进行实现
            if (IsAddToMainChart(indicatorType))
            {
                chart = MainSciChartSurfaceViewModel;
            }
            else
            {
                // Indicators that do not overlay price each get their own new pane.
                chart = new SciChartSurfaceViewModel(this, this, doUndoManager, false);
                uiloadReaderWriterLockSlim.WriteThreadSafe(() =>
                {
                    SciChartSurfaceViewModelItemsSource.Add(chart);
                });
            }

            // Every indicator is computed from the main symbol's data maker, whichever pane holds
            // it.
            return chart.NewIndicatorRenderableSeriesViewModel(indicatorType, kDataMakerGroupController.MainKDataMaker);
        }

        /// <summary>
        /// 此指标是否添加在主图上
        /// </summary>
        /// <param name="indicatorType">指标类型</param>
        /// <returns></returns>
        private bool IsAddToMainChart(IndicatorTypeEnum indicatorType)
        {
            // Six price-overlay indicators go onto the main pane; every other type gets a new
            // pane.
            switch (indicatorType)
            {
                    case IndicatorTypeEnum.Avg_Price:
                    case IndicatorTypeEnum.WMA_Price:
                    case IndicatorTypeEnum.SMA_Price:
                    case IndicatorTypeEnum.EMA_Price:
                    case IndicatorTypeEnum.SAR:
                    case IndicatorTypeEnum.Bollinger:
                        return true;
            }

            return false;
        }

        /// <summary>
        /// 获取XAxis的时间日期格式
        /// </summary>
        /// <param name="value">要计算的K线类型</param>
        /// <returns></returns>
        private string GetDateTimeFormat(KTypeEnum value)
        {
            // Only Days drops the time part. Minutes, None and any other value use the
            // date-and-minute format, for example 2020/01/02 09:30.
            switch (value)
            {
            case KTypeEnum.Days:
                return "yyyy/MM/dd";

            default:
                return "yyyy/MM/dd HH:mm";
            }
        }

        /// <summary>
        /// 重新排序数据
        /// </summary>
        /// <param name="timeSpan">时间跨度</param>
        public void OrderData(TimeSpan timeSpan)
        {
            //对主凭证渲染序列K线进行排序
            if (mainRenderSeriesViewModelWapper != null)
            {
                // Does nothing until ApplyMainChart has created the main series. Only the main
                // series is asked for data here.
                mainRenderSeriesViewModelWapper.OrderData(timeSpan);
            }
        }

        /// <summary>
        /// 重新排序数据
        /// </summary>
        public void OrderData()
        {
            //对主凭证渲染序列K线进行排序
            if (mainRenderSeriesViewModelWapper != null)
            {
                mainRenderSeriesViewModelWapper.OrderData();
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Release()
        {
            // Each pane is detached and released under the write lock. The pane list and the data
            // controller stay as they are.
            uiloadReaderWriterLockSlim.WriteThreadSafe(() =>
            {
                //释放所有图表
                //移除关联
                foreach (var item in SciChartSurfaceViewModelItemsSource)
                {
                    item.OnAnnotationCreated -= SciChartSurfaceViewModel_OnAnnotationCreated;
                    item.OnEmpty -= SciChartSurfaceViewModel_OnEmpty;
                    item.Release();
                }
            });
            //移除关联
            SciChartSurfaceViewModelItemsSource.CollectionChanged -= SciChartSurfaceViewModelItemsSource_CollectionChanged;
        }

        /// <summary>
        /// 设置所有图表的标注是否隐藏
        /// </summary>
        /// <param name="isHidden">是否隐藏</param>
        public void SetAnnotationVisible(bool isHidden)
        {
            // isHidden is passed to each pane unchanged under the read lock.
            uiloadReaderWriterLockSlim.ReadThreadSafe(() =>
            {
                foreach (var item in SciChartSurfaceViewModelItemsSource)
                {
                    item.SetAllAnnotationVisibility(isHidden);
                }
            });
        }

        /// <summary>
        /// 删除所有图表的指标
        /// </summary>
        public void DeleteAllindicators()
        {
            uiloadReaderWriterLockSlim.ReadThreadSafe(() =>
            {
                // Walks backwards: a pane left empty removes itself from the list (OnEmpty).
                for (int index = SciChartSurfaceViewModelItemsSource.Count - 1; index >= 0; index--)
                {
                    // If a pane becomes empty and raises OnEmpty during this call, its removal
                    // runs inside this read block. The collection handler takes no lock, so no
                    // lock recursion occurs.
                    SciChartSurfaceViewModelItemsSource[index].DeleteAllIndicator();
                }
            });
        }

        /// <summary>
        /// 删除所有图表的标注
        /// </summary>
        public void DeleteAllAnnoations()
        {
            uiloadReaderWriterLockSlim.ReadThreadSafe(() =>
            {
                foreach (var item in SciChartSurfaceViewModelItemsSource)
                {
                    // Each pane clears its own annotations; the walk holds the read lock.
                    item.DeleteAllAnnotations();
                }
            });
        }

        /// <summary>
        /// 删除所有图表中选中的标注
        /// </summary>
        public void DeleteSelectedAnnoations()
        {
            uiloadReaderWriterLockSlim.ReadThreadSafe(() =>
            {
                foreach (var item in SciChartSurfaceViewModelItemsSource)
                {
                    // Only annotations selected in each pane are removed; the walk holds the read
                    // lock.
                    item.DeleteSelectedAnnotations();
                }
            });
        }

        /// <summary>
        /// 获取当前的布局配置
        /// </summary>
        /// <returns>没有主商品时返回null</returns>
        public LayoutSave GetLayoutSave()
        {
            // Without a main symbol there is nothing to save. The later reads also need the main
            // wrapper and controller that ApplyMainChart creates.
            if (mainSymbolInfo == null)
            {
                return null;
            }

            var save = new LayoutSave();
            save.Symbol = Symbol;
            save.KType = KType;
            save.Interval = Interval;
            save.RenderableSeriesType = mainRenderSeriesViewModelWapper.RenderableSeriesType;
            // Load later turns these times into a span (EndTime minus StartTime) and passes it to
            // ApplyMainChart for the first data request.
            save.StartTime = kDataMakerGroupController.MainKDataMaker.DataStartTime;
            save.EndTime = kDataMakerGroupController.MainKDataMaker.DataEndTime;
            //保存所有图表的指标
            foreach (var chart in SciChartSurfaceViewModelItemsSource)
            {
                // Indicators are saved in pane order. Load adds them back by type, so
                // IsAddToMainChart chooses their pane again. Symbols added with AddChart are not
                // in the save.
                foreach (var indicator in chart.IndicatorRenderSeriesViewModelWappers)
                {
                    save.IndicatorCollection.Add(new IndicatorSave()
                    {
                        IndicatorType = indicator.IndicatorType,
                        ParametersData = indicator.GetParametersSetting(),
                        ColorsData = indicator.GetColorsSetting(),
                        CanDelete = indicator.CanDelete
                    });
                }
            }

            return save;
        }

        /// <summary>
        /// 设置布局配置，在Load时应用
        /// </summary>
        /// <param name="layoutSave">布局配置</param>
        /// <returns>商品不存在时返回false</returns>
        public bool SetLayoutSave(LayoutSave layoutSave)
        {
            // The symbol is checked now, and Load looks it up again when applying. A second call
            // before Load replaces the staged layout.
            if (symbolInfoService.GetSymbolInfo(layoutSave.Symbol) == null)
            {
                TechnologyChartModule.Logger.Debug($"{nameof(ChartViewModel)} ApplyMainChart() symbol not found. symbol = {layoutSave.Symbol}");
                return false;
            }

            // Only staged here; it is applied and then cleared on the next Load.
            this.layoutSave = layoutSave;
            return true;
        }

        /// <summary>
        /// 重新加载数据
        /// </summary>
        public void ReloadData()
        {
            if (kDataMakerGroupController != null)
            {
                // Does nothing before the first ApplyMainChart, because the controller is null
                // until then.
                kDataMakerGroupController.ReOrderData();
            }
        }

        /// <summary>
        /// 判断两个范围是否相同
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private bool IsSameRange(IRange x, IRange y)
        {
            if (x == null && y == null)
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            // Min and Max are compared with object Equals, which also compares types. An int bound
            // of 5 does not equal a double bound of 5.0, so ranges of different kinds never count
            // as the same.
            return x.Min.Equals(y.Min) && x.Max.Equals(y.Max);
        }

        /// <summary>
        /// 商品信息服务对象
        /// </summary>
        private readonly ISymbolInfoService symbolInfoService;

        /// <summary>
        /// K线周期
        /// </summary>
        private KTypeEnum kType = KTypeEnum.Minutes;

        /// <summary>
        /// K线间隔
        /// </summary>
        private int interval = 1;

        /// <summary>
        /// 当前标注线类型
        /// </summary>
        private AnnotationTypeEnum annotationType;

        /// <summary>
        /// 所有的表图视图模型集合
        /// </summary>
        private ObservableCollection<SciChartSurfaceViewModel> sciChartSurfaceViewModelItemsSource=new ObservableCollection<SciChartSurfaceViewModel>();

        /// <summary>
        /// K线组生产者
        /// </summary>
        private KDataMakerGroupController kDataMakerGroupController;

        /// <summary>
        /// 视图管理器
        /// </summary>
        private IViewportManager viewportManager=new DefaultViewportManager();

        /// <summary>
        /// 鼠标样式
        /// </summary>
        private CursorTypeEnum cursorType;

        /// <summary>
        /// x轴可见范围
        /// </summary>
        private IRange xAxisVisibleRange=RangeFactory.NewRange(typeof(IndexRange),0,10);

        /// <summary>
        /// 数据是否正在加载
        /// </summary>
        private bool isLoading;

        /// <summary>
        /// 报价服务对象
        /// </summary>
        private readonly IQuoteService quoteService;

        /// <summary>
        /// XAxis时间日期格式
        /// </summary>
        private string dateTimeFormat;

        /// <summary>
        /// 时间跨度
        /// </summary>
        private TimeSpanTypeEnum timeSpanType;

        /// <summary>
        /// 主sci视图模型对象
        /// </summary>
        private SciChartSurfaceViewModel mainSciChartSurfaceViewModel;

        /// <summary>
        /// 垂直排列的所有的chart共用这个垂直id列表
        /// </summary>
        private string verticalChartGroupId=Guid.NewGuid().ToString("N");

        /// <summary>
        /// 是否加载完成
        /// </summary>
        private bool isUILoaded;
    }
}
