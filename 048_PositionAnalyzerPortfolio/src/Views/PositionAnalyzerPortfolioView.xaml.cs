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
    public partial class PositionAnalyzerPortfolioView : UserControl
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
