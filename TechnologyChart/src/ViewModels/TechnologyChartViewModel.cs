using System.ComponentModel;
using CommonServiceLocator;
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;
using TechnologyChart.DataStruct;
using TechnologyChart.Model;

namespace TechnologyChart.ViewModels
{
    /// <summary>
    /// The K-line chart widget's view model (created in its XAML): the chart, built on the
    /// platform's quote, symbol and trading-session services, and the interval box, whose choice
    /// is applied to the chart.
    /// </summary>
    public class TechnologyChartViewModel : BindableBase
    {
        public TechnologyChartViewModel()
            : this(ServiceLocator.Current.GetInstance<IQuoteService>(), ServiceLocator.Current.GetInstance<ITradingSessionService>(), ServiceLocator.Current.GetInstance<ISymbolInfoService>())
        {
        }

        public TechnologyChartViewModel(IQuoteService quoteService, ITradingSessionService tradingSessionService, ISymbolInfoService symbolInfoService)
        {
            ChartViewModel = new ChartViewModel(quoteService, new DoUndoManager(), tradingSessionService, symbolInfoService);
            IntervalComboBoxViewModel.PropertyChanged += IntervalComboBoxViewModel_PropertyChanged;
        }

        public ChartViewModel ChartViewModel { get; }

        public IntervalComboBoxViewModel IntervalComboBoxViewModel { get; } = new IntervalComboBoxViewModel();

        public void ApplyMainSymbol(SymbolInfoBase symbolInfo)
        {
            ChartViewModel.ApplyMainChart(symbolInfo, RenderableSeriesTypeEnum.Candles);
        }

        public void SetLayoutSave(LayoutSave layoutSave)
        {
            IntervalComboBoxViewModel.SetLayoutSave(layoutSave);
        }

        public void Release()
        {
            IntervalComboBoxViewModel.PropertyChanged -= IntervalComboBoxViewModel_PropertyChanged;
            ChartViewModel.Release();
        }

        private void IntervalComboBoxViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IntervalComboBoxViewModel.SelectedItem) && IntervalComboBoxViewModel.SelectedItem != null)
            {
                ChartViewModel.ApplyKType(IntervalComboBoxViewModel.SelectedItem.KType, IntervalComboBoxViewModel.SelectedItem.Interval);
            }
        }
    }

    /// <summary>
    /// The trend chart's view model: the same chart and interval box, the symbol drawn as a
    /// line (its volume pane is added by the view).
    /// </summary>
    public class TrendChartViewModel : TechnologyChartViewModel
    {
        public TrendChartViewModel()
        {
        }

        public TrendChartViewModel(IQuoteService quoteService, ITradingSessionService tradingSessionService, ISymbolInfoService symbolInfoService)
            : base(quoteService, tradingSessionService, symbolInfoService)
        {
        }

        public new void ApplyMainSymbol(SymbolInfoBase symbolInfo)
        {
            ChartViewModel.ApplyMainChart(symbolInfo, RenderableSeriesTypeEnum.Line);
        }
    }
}
