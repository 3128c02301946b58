/*
 * Base class for symbol series wrappers. The constructor places the renderable series in the
 * surface's list, and Factory picks the concrete wrapper by series type and gives it its maker.
 * Subclasses fill the data series and call InvokeDataLoading and InvokeDataLoaded around batch
 * inserts. DoRelease takes the series back out of both the list and the map.
 */
using System;
using System.Collections.ObjectModel;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals;
using TechnologyChart.DataStruct;
using TechnologyChart.Interface;

namespace TechnologyChart.Model
{
    /// <summary>
    /// The series that draws a symbol's bars (main symbol or an added one). It owns one renderable
    /// series view model in the surface's list, asks its bar maker for history, and tells the chart
    /// before and after a batch of history is put in (DataLoading/DataLoaded, isFirst when the
    /// series was empty) so the chart can keep the visible range.
    /// </summary>
    public abstract class SymbolRenderableSeriesViewModelWapperBase : RenderableSeriesViewModelWapperBase
    {
        protected IRenderableSeriesViewModel renderableSeriesViewModel;

        protected SymbolRenderableSeriesViewModelWapperBase(ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels, ObservableCollection<IAxisViewModel> yaxisViewModels, IRenderableSeriesViewModel renderableSeriesViewModel, bool isMain)
            : base(renderableSeriesViewModels, yaxisViewModels)
        {
            this.renderableSeriesViewModel = renderableSeriesViewModel;
            IsMain = isMain;
            // The main series is inserted at index 0 so it stays first in the list, while added
            // symbols go after all the others.
            AddToMap(renderableSeriesViewModel);
            if (isMain)
            {
                renderableSeriesViewModels.Insert(0, renderableSeriesViewModel);
            }
            else
            {
                renderableSeriesViewModels.Add(renderableSeriesViewModel);
            }
        }

        public event Action<ISciChartSurface, SymbolRenderableSeriesViewModelWapperBase, bool> DataLoading;

        public event Action<ISciChartSurface, SymbolRenderableSeriesViewModelWapperBase, bool> DataLoaded;

        public IRenderableSeriesViewModel RenderableSeriesViewModel => renderableSeriesViewModel;

        public bool IsMain { get; }

        public RenderableSeriesTypeEnum RenderableSeriesType { get; private set; }

        public static SymbolRenderableSeriesViewModelWapperBase Factory(ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels, ObservableCollection<IAxisViewModel> yaxisViewModels, RenderableSeriesTypeEnum renderableSeriesType, IKDataMaker kDataMaker, bool isMain)
        {
            SymbolRenderableSeriesViewModelWapperBase result;
            // Line and Mountain get their own wrappers; any other type, Candles included, gets the
            // OHLC wrapper.
            switch (renderableSeriesType)
            {
                case RenderableSeriesTypeEnum.Line:
                    result = new LineRenderableSeriesViewModelWapper(renderableSeriesViewModels, yaxisViewModels, isMain);
                    break;
                case RenderableSeriesTypeEnum.Mountain:
                    result = new MountainRenderableSeriesViewModelWapper(renderableSeriesViewModels, yaxisViewModels, isMain);
                    break;
                default:
                    result = new OhlcRenderableSeriesViewModelWapper(renderableSeriesViewModels, yaxisViewModels, renderableSeriesType, isMain);
                    break;
            }

            // Set after construction, so subclass constructors cannot read it; the maker is
            // attached last, once the wrapper is fully built.
            result.RenderableSeriesType = renderableSeriesType;
            result.SetKDataMaker(kDataMaker);
            return result;
        }

        public void OrderData()
        {
            // Without a maker, the request is skipped silently.
            KDataMaker?.OrderData();
        }

        public void OrderData(TimeSpan timeSpan)
        {
            KDataMaker?.OrderData(timeSpan);
        }

        protected void InvokeDataLoading(bool isFirst)
        {
            // If the series is not yet attached to a surface, ParentSurface is null and listeners
            // receive a null surface.
            DataLoading?.Invoke(renderableSeriesViewModel.DataSeries?.ParentSurface, this, isFirst);
        }

        protected void InvokeDataLoaded(bool isFirst)
        {
            DataLoaded?.Invoke(renderableSeriesViewModel.DataSeries?.ParentSurface, this, isFirst);
        }

        protected static string GetYValueName(SciChartDataSeriesYValueSourceTypeEnum sourceType)
        {
            return sourceType.ToString();
        }

        protected override void ClearDataSeries()
        {
            // Only the data goes; the wrapper and its place in the surface's list remain.
            renderableSeriesViewModel.DataSeries?.Clear();
        }

        protected override void DoRelease()
        {
            // Removing it from the surface's list stops it from being drawn, and the map entry
            // added in the constructor is removed as well.
            renderableSeriesViewModels.Remove(renderableSeriesViewModel);
            RemoveFromMap(renderableSeriesViewModel);
        }

        /// <summary>
        /// Symbol series keep no parameter settings: any setting text is ignored, and an empty
        /// string is returned.
        /// </summary>
        public override void SetParametersSetting(string setting)
        {
        }

        public override string GetParametersSetting()
        {
            return string.Empty;
        }
    }
}
