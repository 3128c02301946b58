using Prism.Mvvm;
using Prism.Regions;
using SciChart.Charting;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;
using System.Collections.Generic;
using TechnologyChart.DataStruct;
using TechnologyChart.Interface;
using TechnologyChart.Model;

namespace TechnologyChart.ViewModels
{
    /// <summary>
    /// Chart surface holding price series and indicators. It raises OnEmpty once no wrapper of
    /// either kind is left.
    /// </summary>
    public class SciChartSurfaceViewModel : SciChartSurfaceViewModelBase
    {
        public event Action<SciChartSurfaceViewModel> OnEmpty;

        public List<SymbolRenderableSeriesViewModelWapperBase> SymbolRenderSeriesViewModelWappers { get; } = new List<SymbolRenderableSeriesViewModelWapperBase>();

        public List<IndicatorRenderSeriesViewModelWapperBase> IndicatorRenderSeriesViewModelWappers { get; } = new List<IndicatorRenderSeriesViewModelWapperBase>();

        /// <summary>
        /// Combined draw list of both kinds. The two typed lists above track the same wrappers by
        /// kind and must change together with it.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<RenderableSeriesViewModelWapperBase> RenderSeriesViewModelWappers { get; } = new System.Collections.ObjectModel.ObservableCollection<RenderableSeriesViewModelWapperBase>();

        private object parentViewModel;
        
        public object ParentViewModel
        {
            get
            {
                return parentViewModel;
            }
            set
            {
                parentViewModel = value;

                RaisePropertyChanged("ParentViewModel");
            }
        }

        public bool IsMain { get; private set; }

        /// <summary>
        /// Guards the three wrapper lists and the annotations tied to last price lines. Monitor
        /// locks are reentrant, so the nested locks in removal and the emptiness check do not
        /// block.
        /// </summary>
        private object WappersLocker = new object();

        public SciChartSurfaceViewModel(object parentViewModel, IMouseCursorProvider mouseCursorProvider, IDoUndoManager doUnDoManager, bool isMain)
            :base( mouseCursorProvider, doUnDoManager)
        {
            this.parentViewModel = parentViewModel;

            this.IsMain = isMain;
        }

        /// <summary>
        /// Builds a price series of the given type on this surface's series and Y axes, then
        /// registers it.
        /// </summary>
        public SymbolRenderableSeriesViewModelWapperBase NewSymbolRenderableSeriesViewModel(RenderableSeriesTypeEnum renderableSeriesType, IKDataMaker kDataProvider, bool isMain)
        {
            SymbolRenderableSeriesViewModelWapperBase result = SymbolRenderableSeriesViewModelWapperBase.Factory(RenderableSeriesViewModels, YAxisViewModels, renderableSeriesType, kDataProvider,  isMain);

            DoAdd(result, isMain);

            return result;
        }

        public IndicatorRenderSeriesViewModelWapperBase NewIndicatorRenderableSeriesViewModel(IndicatorTypeEnum indicatorType, IKDataMaker kDataProvider)
        {
            var renderableSeriesViewModelWapper = IndicatorRenderSeriesViewModelWapperBase.Factory(RenderableSeriesViewModels, YAxisViewModels, indicatorType, kDataProvider);

            // An unsupported indicator type is logged and returns null, with nothing registered.
            if (renderableSeriesViewModelWapper == null)
            {
                TechnologyChartModule.Logger.Warn("IndicatorRenderSeriesViewModelWapperBase Factory() return null. indicatorType = " + indicatorType.ToString());

                return null;
            }
            else
            {
                this.DoAdd(renderableSeriesViewModelWapper);
            }

            return renderableSeriesViewModelWapper;
        }
        /// <summary>
        /// Runs when a wrapper releases itself, so it is dropped from the lists. Removing a price
        /// series here also checks for emptiness.
        /// </summary>
        private void RenderSeriesViewModelWapper_OnRelease(RenderableSeriesViewModelWapperBase renderSeriesViewModelWapper)
        {
            if (renderSeriesViewModelWapper is SymbolRenderableSeriesViewModelWapperBase symbolRenderableSeriesViewModelWapper)
            {
                this.DoRemove(symbolRenderableSeriesViewModelWapper, true);
            }
            else if (renderSeriesViewModelWapper is IndicatorRenderSeriesViewModelWapperBase indicatorRenderableSeriesViewModelWapper)
            {
                this.DoRemove(indicatorRenderableSeriesViewModelWapper);
            }
        }

        public void RemoveRenderableSeriesViewModel(SymbolRenderableSeriesViewModelWapperBase renderableSeriesViewModelWapper, bool checkEmpty)
        {
            if (renderableSeriesViewModelWapper != null)
            {
                this.DoRemove(renderableSeriesViewModelWapper, checkEmpty);
            }
        }

        /// <summary>
        /// Unhooks before Release so the wrapper's own release event does not call back into
        /// removal a second time.
        /// </summary>
        private void DoRemove(SymbolRenderableSeriesViewModelWapperBase renderableSeriesViewModelWapper, bool checkEmpty)
        {
            renderableSeriesViewModelWapper.OnRelease -= this.RenderSeriesViewModelWapper_OnRelease;

            renderableSeriesViewModelWapper.Release();

            lock (this.WappersLocker)
            {
                this.RenderSeriesViewModelWappers.Remove(renderableSeriesViewModelWapper);

                this.SymbolRenderSeriesViewModelWappers.Remove(renderableSeriesViewModelWapper);

                // A last price line owns a horizontal line annotation on the surface, which is
                // removed together with it.
                if (renderableSeriesViewModelWapper is LastPriceLineRenderableSeriesViewModelWapper)
                {
                    LastPriceLineRenderableSeriesViewModelWapper lastPriceLineRenderSeriesViewModel = (LastPriceLineRenderableSeriesViewModelWapper)renderableSeriesViewModelWapper;

                    this.Annotations.Remove(lastPriceLineRenderSeriesViewModel.HorizontalLineAnnotation);
                }
            }

            // Callers replacing a series pass false so the surface is not reported empty between
            // the removal and the new add.
            if (checkEmpty)
            {
                this.CheckIsEmpty();
            }
        }

        private void DoRemove(IndicatorRenderSeriesViewModelWapperBase renderableSeriesViewModelWapper)
        {
            renderableSeriesViewModelWapper.OnRelease -= this.RenderSeriesViewModelWapper_OnRelease;

            renderableSeriesViewModelWapper.Release();

            lock (this.WappersLocker)
            {
                this.RenderSeriesViewModelWappers.Remove(renderableSeriesViewModelWapper);

                this.IndicatorRenderSeriesViewModelWappers.Remove(renderableSeriesViewModelWapper);
            }

            this.CheckIsEmpty();
        }

        private void DoAdd(SymbolRenderableSeriesViewModelWapperBase renderableSeriesViewModelWapper, bool isMain)
        {
            renderableSeriesViewModelWapper.OnRelease += this.RenderSeriesViewModelWapper_OnRelease;

            lock (this.WappersLocker)
            {
                // A main series goes to the front of the draw list, ahead of series already there.
                // The first series is simply appended.
                if (isMain && this.RenderSeriesViewModelWappers.Count > 0)
                {
                    this.RenderSeriesViewModelWappers.Insert(0, renderableSeriesViewModelWapper);
                }
                else
                {
                    this.RenderSeriesViewModelWappers.Add(renderableSeriesViewModelWapper);
                }

                this.SymbolRenderSeriesViewModelWappers.Add(renderableSeriesViewModelWapper);

                if (renderableSeriesViewModelWapper is LastPriceLineRenderableSeriesViewModelWapper)
                {
                    LastPriceLineRenderableSeriesViewModelWapper lastPriceLineRenderSeriesViewModel = (LastPriceLineRenderableSeriesViewModelWapper)renderableSeriesViewModelWapper;

                    this.Annotations.Add(lastPriceLineRenderSeriesViewModel.HorizontalLineAnnotation);
                }
            }
        }

        private void DoAdd(IndicatorRenderSeriesViewModelWapperBase renderableSeriesViewModelWapper)
        {
            renderableSeriesViewModelWapper.OnRelease += this.RenderSeriesViewModelWapper_OnRelease;

            lock (this.WappersLocker)
            {
                this.RenderSeriesViewModelWappers.Add(renderableSeriesViewModelWapper);

                this.IndicatorRenderSeriesViewModelWappers.Add(renderableSeriesViewModelWapper);
            }
        }

        /// <summary>
        /// The old series is released first, without an emptiness check. The replacement keeps the
        /// old series' data source and main flag.
        /// </summary>
        public SymbolRenderableSeriesViewModelWapperBase ChangeRenderableSeriesType(SymbolRenderableSeriesViewModelWapperBase renderableSeriesViewModelWapper, RenderableSeriesTypeEnum renderableSeriesType)
        {
            this.RemoveRenderableSeriesViewModel(renderableSeriesViewModelWapper, false);

            return this.NewSymbolRenderableSeriesViewModel(renderableSeriesType, renderableSeriesViewModelWapper.KDataMaker, renderableSeriesViewModelWapper.IsMain);
        }

        public override void Release()
        {
            base.Release();

            lock (this.WappersLocker)
            {
                // Walks backwards because each removal shrinks the list being indexed.
                for (int i = this.SymbolRenderSeriesViewModelWappers.Count - 1; i >= 0; i--)
                {
                    this.DoRemove(this.SymbolRenderSeriesViewModelWappers[i], true);
                }
            }

            // Indicators are removed after price series. OnEmpty fires only when both lists reach
            // zero, so it fires on the last indicator removal, or on the last price removal if
            // there are no indicators.
            this.DeleteAllIndicator();
        }

        public void DeleteAllIndicator()
        {
            lock (this.WappersLocker)
            {
                for (int i = this.IndicatorRenderSeriesViewModelWappers.Count - 1; i >= 0; i -- )
                {
                    this.DoRemove(this.IndicatorRenderSeriesViewModelWappers[i]);
                }
            }
        }

        /// <summary>
        /// Fires on every removal that leaves both lists empty and has a subscriber.
        /// </summary>
        private void CheckIsEmpty()
        {
            lock (this.WappersLocker)
            {
                if (this.IndicatorRenderSeriesViewModelWappers.Count == 0
                                    && this.SymbolRenderSeriesViewModelWappers.Count == 0
                                    && this.OnEmpty != null)
                {
                    this.OnEmpty(this);
                }
            }
        }
    }
}
