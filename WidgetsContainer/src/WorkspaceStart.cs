/*
 * Builds the Prism host the workspace runs in. Bootstrap creates a PrismBootstrapper and fills its
 * container with infrastructure objects and then the trading services. It adds every type in
 * ModuleCatalog to the bootstrapper's module catalog and calls Run last, so the modules that Run
 * initializes can resolve everything registered before it. Start derives the config folder from
 * the entry executable, runs Bootstrap with it and only then creates the workspace control, so the
 * container is already populated when the control is built.
 */
using Predefine.Interfaces.Infrastructure.Config;
using Prism.Ioc;
using Prism.Unity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.IO;
using WidgetsContainer.Services;
using WidgetsContainer.Views;

namespace WidgetsContainer
{
    /// <summary>
    /// The start of the workspace app ("Master2"): the shell calls Start when it hosts that app id. It
    /// bootstraps Prism (container, service locator, region manager, event aggregator), registers the host
    /// services under their interfaces, initializes every module of the catalog, and creates the workspace
    /// control the shell puts into its main window.
    /// </summary>
    public static class WorkspaceStart
    {
        /// <summary>The IModule classes of the parts in the build, in start order; each part adds its line.</summary>
        public static readonly List<Type> ModuleCatalog = new List<Type>
        {
            typeof(WidgetsContainerModule),
            typeof(M2_VolatilityTermStructure.M2_VolatilityTermStructureModule),
            typeof(StrategyOrder.StrategyOrderModule),
            typeof(TimeAndSales.TimeAndSalesModule),
            typeof(CandlestickChart.CandlestickChartModule),
            typeof(WebView2WidgetWrapper.WebView2WidgetWrapperModule),
            typeof(StrategySetting.StrategySettingModule),
            typeof(StrategyMonitor.StrategyMonitorModule),
            typeof(ReportModule.ReportModule),
            typeof(OrderFills.OrderFillsModule),
            typeof(FilledReportModule.FilledReportModuleClass),
            typeof(IVRankList.IVRankListModule),
            typeof(SpreadSelector.SpreadSelectorModule),
            typeof(SpreadQuote.SpreadQuoteModule),
            typeof(FuturesMarketGrid.FuturesMarketGridModule),
            typeof(SpreadManager.SpreadManagerModule),
            typeof(StockQuote.StockQuoteModule),
            typeof(PositionCoveredConvert.PositionCoveredConvertModule),
            typeof(PositionDissolve.PositionDissolveModule),
            typeof(PositionTrans.PositionTransModule),
            typeof(ExeAgreement.ExeAgreementModule),
            typeof(LockReport.LockReportModule),
            typeof(ExerciseStatus.ExerciseStatusModule),
            typeof(ClosedPosition.ClosedPositionModule),
            typeof(StrategyPositionModule.StrategyPositionModule),
            typeof(PositionMonitor.PositionMonitorModule),
            typeof(ReportMonitor.ReportMonitorModule),
            typeof(CombReport.CombReportModule),
            typeof(SpreadReportModule.SpreadReportModule),
            typeof(TVChart.TVChartModule),
            typeof(OIList.OIListModule),
            typeof(WatchList.WatchListModule),
            typeof(SymbolPicker.SymbolPickerModule),
            typeof(SymbolPicker2.SymbolPicker2Module),
            typeof(SymbolSearch.SymbolSearchModule),
            typeof(QuikVol.QuikVolModule),
            typeof(SellAndBuyDev.SellAndBuyDevModule),
            typeof(IntercommoditySpread.IntercommoditySpreadModule),
            typeof(SpreadSetting.SpreadSettingModule),
            typeof(SpreadSetting.SpreadEditorModule),
            typeof(QueryRisk.QueryRiskModule),
            typeof(QueryHoldLimit.QueryHoldLimitModule),
            typeof(QueryHistoryOrder.QueryHistoryOrderModule),
            typeof(OptionBreakdown.OptionBreakdownModule),
            typeof(PaperTradeDataSetting.PaperTradeDataSettingModule),
            typeof(QueryDeliver.QueryDeliverModule),
            typeof(QueryMargin.QueryMarginModule),
            typeof(RealtimeFund.RealtimeFundModule),
            typeof(SpreadOrderTicket.SpreadOrderTicketModule),
            typeof(CondOrderList.CondOrderListModule),
            typeof(OrderTicket.OrderTicketModule),
            typeof(TQuoteOrderBox.TQuoteOrderBoxModule),
            typeof(DeltaSpiritLevel.DeltaSpiritLevelModule),
            typeof(AutoHedgeModule.AutoHedgeModule),
            typeof(PositionTracker.PositionTrackerModule),
            typeof(TechChart.TechChartModule),
            typeof(SpreadTechChart.SpreadTechChartModule),
            typeof(TechnologyChart.TechnologyChartModule),
            typeof(PositionModule.PositionModule),
            typeof(CombPositionModule.CombPositionModule),
            typeof(PositionAnalyzer.PositionAnalyzerModule),
            typeof(PositionAnalyzerPortfolio.PositionAnalyzerPortfolioModule),
            typeof(OptionLottery.OptionLotteryModule),
            typeof(SpreadTrade.SpreadTradeModule),
            typeof(FlashOrderBox.FlashOrderBoxModule),
            typeof(VolatilityTrend2.VolatilityTrend2Module),
            typeof(VolatilityTrend2Lite.VolatilityTrend2LiteModule),
            typeof(VolCurveManager.VolCurveManagerModule),
            typeof(OptionChains.OptionChainsModule),
            typeof(OptionQuoteSheets.OptionQuoteSheetsModule),
            typeof(OptionsMatrix.OptionsMatrixModule),
            typeof(OptionSkew.OptionSkewModule),
            typeof(VolatilityTrend.VolatilityTrendModule),
        };

        /// <summary>Bootstraps Prism with the host and trading services and the catalog's modules.</summary>
        public static PrismBootstrapper Bootstrap(string configPath)
        {
            // The bootstrapper is created but not run yet; its container accepts registrations
            // until Run is called further down.
            PrismBootstrapper bootstrapper = new PrismBootstrapper();
            // Registrations go straight into this container, so each one must happen before Run,
            // or a module resolving that interface during initialization would not find it.
            IContainerExtension container = bootstrapper.Container;
            // RegisterInstance binds an already built object, so every resolve of the interface
            // returns this same instance.
            container.RegisterInstance(typeof(ICommonLogsFactory), new CommonLogsFactory());
            container.RegisterInstance(typeof(IEventPlatformFactory), new EventPlatformFactory());
            container.RegisterInstance(typeof(IMenuManagerFactory), new MenuManagerFactory());
            container.RegisterInstance(typeof(ILanguageSupport), new LanguageSupport());
            // Unlike its neighbours, StyleManager is registered as a type with singleton lifetime,
            // so the container builds it on first resolve and returns that one object afterwards.
            container.RegisterSingleton(typeof(Puzzle.Predefine.Interfaces.Infrastructure.Style.IStyleManager), typeof(StyleManager));
            // The only use of configPath: the config store is rooted at the folder passed to
            // Bootstrap, which Start sets to the WorkSpace subfolder.
            container.RegisterInstance(typeof(IConfigStore), new ConfigStore(configPath));
            container.RegisterInstance(typeof(IGobalSetting), new GobalSetting());
            container.RegisterInstance(typeof(ICommonLogs), new CommonLogs());
            container.RegisterInstance(typeof(IDedicatedEventServiceFactory), new DedicatedEventServiceFactory());
            container.RegisterInstance(typeof(II4FrameworkService), new I4FrameworkService());
            container.RegisterInstance(typeof(IRTDService), new RTDService());
            // The trading services, once each, RenneTix first (the order service reads the symbol service).
            RenneTix.RenneTix quoteService = new RenneTix.RenneTix();
            // One RenneTix object backs both the quote and the symbol-info interfaces, so state
            // such as subscriptions is shared between consumers of either.
            container.RegisterInstance(typeof(IQuoteService), quoteService);
            container.RegisterInstance(typeof(ISymbolInfoService), quoteService);
            // The factory wraps the same registered instance instead of building a second quote
            // service.
            container.RegisterInstance(typeof(IQuoteServiceFactory), new QuoteServiceFactory(quoteService));
            // A single TCoreOrderService object is registered under the order, account,
            // message-processing and position interfaces below, so all of them observe the same
            // orders and positions.
            TCoreOrderService.TCoreOrderService orderService = new TCoreOrderService.TCoreOrderService();
            container.RegisterInstance(typeof(IOrderService), orderService);
            container.RegisterInstance(typeof(IAccountService), orderService);
            container.RegisterInstance(typeof(IProcessMessageService), orderService);
            container.RegisterInstance(typeof(Puzzle.Predefine.Interfaces.Services.PositionService.IPositionService), orderService);
            container.RegisterInstance(typeof(IOrderServiceFactory), new OrderServiceFactory(orderService));
            container.RegisterInstance(typeof(IGreeksService), new TCoreGreeksService.GreeksService());
            container.RegisterInstance(typeof(ITradingSessionService), new TradingSessionService());
            // Types are added in list order, so a module's place in ModuleCatalog is its place in
            // the bootstrapper's catalog.
            foreach (Type moduleType in ModuleCatalog)
            {
                bootstrapper.ModuleCatalog.AddModule(moduleType);
            }
            // Run comes after all registrations and the catalog fill; it builds the application
            // and initializes the cataloged modules against the container filled above.
            bootstrapper.Run();
            return bootstrapper;
        }

        /// <summary>Bootstraps with the config kept in WorkSpace next to the entry exe and creates the workspace control,
        /// which connects the trading services once it listens to them.</summary>
        public static WidgetsContainerControl Start()
        {
            // Resolves the folder of the entry assembly's file, e.g. an exe in C:\App gives C:\App
            // and the config path C:\App\WorkSpace.
            string root = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
            // The returned bootstrapper is not kept here; the call matters for the services and
            // modules it registers before the control is built.
            Bootstrap(Path.Combine(root, "WorkSpace"));
            return new WidgetsContainerControl();
        }
    }
}
