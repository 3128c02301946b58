using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using CommonServiceLocator;
using PositionAnalyzerPortfolio.Model;
using PositionAnalyzerPortfolio.ViewModels;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace PositionAnalyzerPortfolio.Views
{
    /// <summary>
    /// The portfolio analyzer's main view (its file was missing): the positions filter beside the result table.
    /// The filter's view model is the chart's symbol-parameter provider; the view hands itself to both.
    /// </summary>
    public partial class PositionAnalyzerPortfolioView : Widget
    {
        private readonly PositionsFilterViewModel _filterViewModel;
        private readonly IEventPlatform _productSelectorPlatform;

        public PositionAnalyzerPortfolioView()
        {
            InitializeComponent();
            _filterViewModel = (PositionsFilterViewModel)PositionsFilter.DataContext;
            PositionsFilter.SetParentView(this);
            var viewModel = new PositionAnalyzerPortfolioViewModel(
                PositionAnalyzerPortfolioModule.QuoteService,
                ServiceLocator.Current.GetInstance<IGreeksService>(),
                ServiceLocator.Current.GetInstance<ISymbolInfoService>(),
                _filterViewModel,
                ServiceLocator.Current.GetInstance<IGobalSetting>(),
                new LineStatus());
            viewModel.View = this;
            DataContext = viewModel;
            _productSelectorPlatform = EventPlatformFactory.FetchEventPlatform(Puzzle.Predefine.Enum.EventPlatformChannelEnum.ProductSelectorChannel);
            _productSelectorPlatform.Subscribe(OnProductSelected);
        }

        public List<ClassTypeInfo> ClassTypeInfoList => _filterViewModel.ClassTypeInfoList;

        /// <summary>Opened for a product (as PositionAnalyzer is): the filter loads it and queries its positions.</summary>
        public override void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            if (openWidgetEventPlatformArgs?.ClassTypeInfo != null)
            {
                _filterViewModel.SetClassTypeInfo(new List<ClassTypeInfo> { openWidgetEventPlatformArgs.ClassTypeInfo });
            }
        }

        /// <summary>The products picked for this widget (UpdateTypeInfo on its channel, as PositionAnalyzer hears it) replace the filter's set.</summary>
        protected override void OnEventPlatformMessage(object obj)
        {
            if (obj is EventPlatformArgs evt && evt.Guid == channel && evt.EventPlatformChannel == Puzzle.Predefine.Enum.EventPlatformChannelEnum.UpdateTypeInfo
                && evt.Args is List<ClassTypeInfo> list && list.Count > 0)
            {
                _filterViewModel.SetClassTypeInfo(list);
            }
        }

        /// <summary>The filter's Product button: the workspace's product selector, at the product shown (as PositionAnalyzer asks for it).</summary>
        public void ShowProductSelector()
        {
            ClassTypeInfo current = ClassTypeInfoList.FirstOrDefault();
            MdiWindow?.ShowProductSelector(SymbolType.Option.ToString(), current?.ExchangeInfo?.Code ?? "", current?.Code ?? "");
        }

        /// <summary>The selector's pick for this widget: the products of the picked symbols replace the filter's set.</summary>
        private void OnProductSelected(object obj)
        {
            if (obj is EventPlatformArgs evt && evt.Guid == channel && evt.Args is List<SymbolInfoBase> list)
            {
                List<ClassTypeInfo> classTypeInfos = list.Select(s => s.ClassTypeInfo).Where(c => c != null).Distinct().ToList();
                if (classTypeInfos.Count > 0)
                {
                    _filterViewModel.SetClassTypeInfo(classTypeInfos);
                }
            }
        }

        public override void Dispose()
        {
            _productSelectorPlatform.Unsubscribe(OnProductSelected);
            base.Dispose();
        }

        public void OpenOptionMatrix()
        {
            OpenOptionMatrix(null, null);
        }

        /// <summary>Asks the workspace to open the option matrix of a product (and month), as PositionAnalyzer opens its position matrix.</summary>
        public void OpenOptionMatrix(ClassTypeInfo classTypeInfo, string month)
        {
            var arg = new OpenWidgetByClassTypeEventPlatformArgs(this);
            arg.ClassTypeInfo = classTypeInfo;
            arg.Tag = month;
            arg.Args = Puzzle.Predefine.Enum.Menu.MenuGroupItems.AdditionalOptionStrategiesParams;
            arg.SetChannel(Puzzle.Predefine.Enum.EventPlatformChannelEnum.WidgetToTransaction);
            arg.AddNewWindow = false;
            ServiceLocator.Current.GetInstance<IEventPlatformFactory>().FetchEventPlatform(arg.EventPlatformChannel).Publish(arg);
        }
    }
}
