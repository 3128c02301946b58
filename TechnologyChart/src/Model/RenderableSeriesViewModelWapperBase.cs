/*
 * Connects a chart series to an IKDataMaker and keeps the series' data and its Y axis in step with
 * it. SetKDataMaker hooks the maker's insert, add, update and clear events, which reach the
 * abstract InsertRange, Append, Update and ClearDataSeries, and then reloads the maker's current
 * items. Most of these paths refresh the info shown at XIndex. A static map, filled by subclasses,
 * lets any series view model be traced back to its wrapper. Release tears everything down once and
 * ends by raising OnRelease.
 */
namespace TechnologyChart.Model {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Threading;
    using System.Windows.Input;
    using System.Windows.Media;
    using Puzzle.Predefine.Command;
    using Predefine.Utilities;
    using Prism.Mvvm;
    using SciChart.Charting.Model.ChartSeries;
    using TechnologyChart.DataStruct;
    using TechnologyChart.Interface;

    public abstract class RenderableSeriesViewModelWapperBase : BindableBase {

        #region private Field

        /// <summary>
        /// Guards the static map, which every instance on every thread shares.
        /// </summary>
        private static readonly object mapLockObject = new object();
        /// <summary>
        /// Filled only through AddToMap and RemoveFromMap, which subclasses call.
        /// </summary>
        private static readonly Dictionary<IRenderableSeriesViewModel, RenderableSeriesViewModelWapperBase> map = new Dictionary<IRenderableSeriesViewModel, RenderableSeriesViewModelWapperBase>();
        /// <summary>
        /// Captured in the constructor; it is null if the wrapper is built on a thread without a
        /// context.
        /// </summary>
        protected readonly SynchronizationContext synchronizationContext;
        private string seriesName;
        /// <summary>
        /// Makes Release run its teardown only once.
        /// </summary>
        private bool isReleased;
        private bool canDelete = true;
        #endregion Private members

        /// <summary>
        /// Supplied by the caller; this class watches it for added series and never adds to it
        /// itself.
        /// </summary>
        protected readonly ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels;
        protected readonly ObservableCollection<IAxisViewModel> yaxisViewModels;


        ///结构 数据模型
        public ObservableCollection<DataSeriesInfo> DataSeriesInfoItemsSource { get; } = new ObservableCollection<DataSeriesInfo>();



        #region Constructors and Destructors

        /// <summary>
        /// An axis is created only when the supplied collection is empty; otherwise YAxisId keeps
        /// "DefaultAxisId". CreateYAxis is virtual and runs here, before any derived constructor
        /// body.
        /// </summary>
        protected RenderableSeriesViewModelWapperBase(ObservableCollection<IRenderableSeriesViewModel> renderableSeriesViewModels, ObservableCollection<IAxisViewModel> yaxisViewModels) {
            this.renderableSeriesViewModels = renderableSeriesViewModels;
            this.renderableSeriesViewModels.CollectionChanged += RenderableSeriesViewModels_CollectionChanged;
            this.yaxisViewModels = yaxisViewModels;

            this.synchronizationContext = SynchronizationContext.Current;

            if (yaxisViewModels.Count == 0) {
                CreateYAxis();
            }
        }

        #endregion

        #region Public Properties

        /// <summary>Gets or sets the series name.</summary>
        public string SeriesName {
            get { return seriesName; }
            set {
                if (seriesName == value) {
                    return;
                }

                seriesName = value;

                RaisePropertyChanged(nameof(SeriesName));
            }
        }

        private int xIndex = -1;
        /// <summary>
        /// Starts at -1; each change refreshes the data series info for the new index before
        /// notifying bindings.
        /// </summary>
        public int XIndex {
            get { return xIndex; }
            set {
                if (xIndex == value) {
                    return;
                }
                xIndex = value;

                UpdateDataSeriesInfo(value);

                RaisePropertyChanged(nameof(XIndex));
            }
        }
        public static Color DefaultStroke { get { return Colors.AliceBlue; } }

        public bool CanDelete {
            get { return canDelete; }
            set {
                if (canDelete == value) {
                    return;
                }

                canDelete = value;
                RaisePropertyChanged(nameof(CanDelete));
            }
        }

        #endregion Public properties


        #region Public Methods

        /// <summary>
        /// "DefaultAxisId" is special: RemoveYAxis never removes an axis with this id.
        /// </summary>
        protected virtual string YAxisId { get; set; } = "DefaultAxisId";

        public virtual void CreateYAxis() {
            var yaxisViewModel = new NumericAxisViewModel() {
                StyleKey = "YAxis",
            };

            // Picks the first unused id of the form DefaultAxisId plus a number, starting at the
            // current axis count. A clash bumps the number and resets i to -1 so the scan
            // restarts. Example: with ids "X" and "DefaultAxisId2", the count 2 clashes, 3 is
            // tried and the full rescan accepts it. With an empty collection the new axis gets no
            // id and YAxisId is left unchanged.
            if (yaxisViewModels.Count != 0) {
                var number = yaxisViewModels.Count;
                var id = "DefaultAxisId" + number.ToString();
                for (var i = 0; i < yaxisViewModels.Count; i++) {
                    if (yaxisViewModels[i].Id == id) {
                        number++;
                        id = "DefaultAxisId" + number.ToString();
                        i = -1;
                    }
                }
                YAxisId = id;
                yaxisViewModel.Id = id;
            }

            yaxisViewModels.Add(yaxisViewModel);

            // A wrapper built without a maker gets its axis format later, from SetYAxisLabelFormat
            // inside SetKDataMaker.
            if (KDataMaker == null) {
                return;
            }

            yaxisViewModel.CursorTextFormatting = KDataMaker.ValueFormat;
            yaxisViewModel.TextFormatting = KDataMaker.ValueFormat;
        }

        /// <summary>
        /// Only axes whose id equals YAxisId are formatted, using the overridable
        /// GetYAxisLabelFormat.
        /// </summary>
        public void SetYAxisLabelFormat() {
            if (KDataMaker == null) {
                return;
            }

            foreach (var axisViewModel in yaxisViewModels) {
                if (axisViewModel.Id == YAxisId) {
                    axisViewModel.CursorTextFormatting = GetYAxisLabelFormat();
                    axisViewModel.TextFormatting = GetYAxisLabelFormat();
                }
            }
        }

        protected virtual string GetYAxisLabelFormat() {
            return KDataMaker.ValueFormat;
        }

        /// <summary>
        /// Series added to the collection with no stroke get DefaultStroke; removed series are
        /// ignored.
        /// </summary>
        private void RenderableSeriesViewModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            if (e.NewItems != null) {
                foreach (var obj in e.NewItems) {
                    if (obj is IRenderableSeriesViewModel renderableSeriesViewModel) {
                        if (!renderableSeriesViewModel.Stroke.HasValue) {
                            renderableSeriesViewModel.Stroke = DefaultStroke;
                        }
                    }
                }
            }
        }

        protected virtual void RestoreDefaultStyleExecute() {
            ReloadKDataSeries();
        }


        /// <summary>
        /// Returns null for a series view model that has not been registered.
        /// </summary>
        public static RenderableSeriesViewModelWapperBase GetRenderableSeriesViewModelWapper(IRenderableSeriesViewModel renderableSeriesViewModel) {

            RenderableSeriesViewModelWapperBase wapper = null;
            lock (mapLockObject) {
                if (map.ContainsKey(renderableSeriesViewModel)) {
                    wapper = map[renderableSeriesViewModel];
                }
            }

            return wapper;
        }

        /// <summary>
        /// The first wrapper registered for a series keeps it; a later add is ignored.
        /// </summary>
        protected void AddToMap(IRenderableSeriesViewModel renderableSeriesViewModel) {
            lock (mapLockObject) {
                if (!map.ContainsKey(renderableSeriesViewModel)) {
                    map.Add(renderableSeriesViewModel, this);
                }
            }
        }

        protected void RemoveFromMap(IRenderableSeriesViewModel renderableSeriesViewModel) {
            lock (mapLockObject) {
                if (map.ContainsKey(renderableSeriesViewModel)) {
                    map.Remove(renderableSeriesViewModel);
                }
            }
        }

        #region public Properties

        public IKDataMaker KDataMaker {
            get { return kDataMaker; }
        }

        private IKDataMaker kDataMaker;

        #endregion

        #endregion

        #region refactor

        /// <summary>释放时回调</summary>
        public event Action<RenderableSeriesViewModelWapperBase> OnRelease;

        protected abstract void Append(KData kData);

        protected abstract void Update(KData kData);

        protected abstract void InsertRange(IEnumerable<KData> kDataList);

        protected abstract void ClearDataSeries();

        protected abstract void UpdateDataSeriesInfo(int xIndex);

        private void KDataProvider_OnKDataUpdate(KData obj) {
            this.Update(obj);
            this.UpdateDataSeriesInfo(XIndex);
        }


        private void KDataProvider_OnKDataAdded(KData obj) {
            this.Append(obj);
            UpdateDataSeriesInfo(XIndex);
        }

        private void KDataProvider_OnHistoryKDataInsert(IEnumerable<KData> obj) {
            this.InsertRange(obj);
            UpdateDataSeriesInfo(XIndex);
        }

        private void KDataProvider_OnDataClear() {
            this.ClearDataSeries();
        }


        /// <summary>
        /// Disposing here means the wrapper owns its maker; the field itself is not cleared.
        /// </summary>
        protected void ReleaseKDataMaker() {
            if (kDataMaker != null) {
                kDataMaker.HistoryKDataInsert -= KDataProvider_OnHistoryKDataInsert;
                kDataMaker.KDataAdded -= KDataProvider_OnKDataAdded;
                kDataMaker.KDataUpdate -= KDataProvider_OnKDataUpdate;
                kDataMaker.KDataClear -= this.KDataProvider_OnDataClear;
                kDataMaker.Dispose();
            }
        }

        /// <summary>
        /// Passing the current maker does nothing. Any other value first disposes the old maker.
        /// Null then only detaches; otherwise the new maker's events are hooked before its existing
        /// items are reloaded.
        /// </summary>
        public virtual void SetKDataMaker(IKDataMaker kDataMaker) {

            if (this.kDataMaker == kDataMaker) {
                return;
            }

            //remove
            ReleaseKDataMaker();

            //add
            this.kDataMaker = kDataMaker;
            if (this.kDataMaker == null) {
                return;
            }

            SetYAxisLabelFormat();

            this.kDataMaker.HistoryKDataInsert += KDataProvider_OnHistoryKDataInsert;
            this.kDataMaker.KDataAdded += KDataProvider_OnKDataAdded;
            this.kDataMaker.KDataUpdate += KDataProvider_OnKDataUpdate;
            this.kDataMaker.KDataClear += this.KDataProvider_OnDataClear;

            this.ReloadKDataSeries();
        }

        /// <summary>重新加载数据源</summary>
        public virtual void ReloadKDataSeries() {
            // The series is always cleared, so with no maker or no items it ends up empty.
            ClearDataSeries();

            if (kDataMaker != null) {
                if (kDataMaker.ResultItems.Count != 0) {
                    InsertRange(kDataMaker.ResultItems);
                }
            }
        }

        /// <summary>
        /// The teardown order is: stop watching series, remove the axis, dispose the maker, run the
        /// subclass's DoRelease, then notify OnRelease.
        /// </summary>
        public void Release() {

            if (this.isReleased) {
                return;
            }
            this.isReleased = true;

            renderableSeriesViewModels.CollectionChanged -= RenderableSeriesViewModels_CollectionChanged;

            //yaxis
            RemoveYAxis(YAxisId);
            //maker
            ReleaseKDataMaker();

            DoRelease();

            this.OnRelease?.Invoke(this);
        }

        protected abstract void DoRelease();

        private void RemoveYAxis(string id) {
            // An axis with the default id stays in the collection.
            if (id == "DefaultAxisId") {
                return;
            }

            IAxisViewModel yaxis = null;
            foreach (var axisViewModel in yaxisViewModels) {
                if (axisViewModel.Id == id) {
                    yaxis = axisViewModel;
                    break;
                }
            }

            if (yaxis != null) {
                yaxisViewModels.Remove(yaxis);
            }
        }

        public abstract void SetParametersSetting(string setting);

        public abstract string GetParametersSetting();

        #region Command

        public ICommand RestoreDefaultStyleCommand {
            get {
                // Each read creates a new RelayCommand.
                return new RelayCommand(RestoreDefaultStyleExecute);
            }
        }

        #endregion

        /// <summary>
        /// Only a double is formatted with format; null becomes "-", and any other object uses its
        /// plain ToString.
        /// </summary>
        protected string GetValueString(object obj, string format) {
            if (obj is double f) {
                return f.ToString(format);
            }

            if (obj == null) {
                return "-";
            }

            return obj.ToString();
        }

        #endregion refactor
    }

}
