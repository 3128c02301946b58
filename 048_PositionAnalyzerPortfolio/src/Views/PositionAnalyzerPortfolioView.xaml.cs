using System.Collections.Generic;
using System.Windows.Controls;
using CommonServiceLocator;
using PositionAnalyzerPortfolio.Model;
using PositionAnalyzerPortfolio.ViewModels;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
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
        }

        public List<ClassTypeInfo> ClassTypeInfoList => _filterViewModel.ClassTypeInfoList;

        /// <summary>Opened for a product (as 050 is): the filter loads it and queries its positions.</summary>
        public override void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            if (openWidgetEventPlatformArgs?.ClassTypeInfo != null)
            {
                _filterViewModel.SetClassTypeInfo(new List<ClassTypeInfo> { openWidgetEventPlatformArgs.ClassTypeInfo });
            }
        }

        /// <summary>The products picked for this widget (UpdateTypeInfo on its channel, as 050 hears it) replace the filter's set.</summary>
        protected override void OnEventPlatformMessage(object obj)
        {
            if (obj is EventPlatformArgs evt && evt.Guid == channel && evt.EventPlatformChannel == Puzzle.Predefine.Enum.EventPlatformChannelEnum.UpdateTypeInfo
                && evt.Args is List<ClassTypeInfo> list && list.Count > 0)
            {
                _filterViewModel.SetClassTypeInfo(list);
            }
        }

        public void OpenOptionMatrix()
        {
            OpenOptionMatrix(null, null);
        }

        /// <summary>Asks the workspace to open the option matrix of a product (and month), as 050 opens its position matrix.</summary>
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
