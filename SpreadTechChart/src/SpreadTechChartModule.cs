/*
 * Registers the spread technical chart as a Chart menu entry and gives the rest of the plugin
 * shared access to host services. OnInitialized copies quote, order, log, greeks, symbol, event,
 * language, setting, framework and account services into static properties, then writes a version
 * line and adds the menu item. Views and helpers read these statics directly, for example
 * LanguageSupport for localized text, so they are only usable after OnInitialized has run.
 * WriteLog writes through CommonLogs, so it cannot be used before that property is assigned.
 */
using System.Diagnostics;
using System.Reflection;
using CommonServiceLocator;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SpreadTechChart.Views;

namespace SpreadTechChart
{
    /// <summary>
    /// Prism module whose static properties act as the plugin's shared service registry for the
    /// whole assembly.
    /// </summary>
    public class SpreadTechChartModule : IModule
    {
        /// <summary>
        /// Set once in OnInitialized and read by WriteLog, which throws a NullReferenceException if
        /// it is still null.
        /// </summary>
        public static ICommonLogs CommonLogs { get; private set; }
        public static IQuoteService QuoteService { get; private set; }
        public static IOrderService OrderService { get; private set; }
        public static IGreeksService GreekServices { get; private set; }
        public static ISymbolInfoService SymbolInfoService { get; private set; }
        public static ILanguageSupport LanguageSupport { get; private set; }
        public static IEventPlatformFactory EventPlatformFactory { get; private set; }
        public static IGobalSetting GobalSetting { get; private set; }
        public static II4FrameworkService I4Framework { get; private set; }
        public static IAccountService AccountService { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            var menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            var menuManager = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());

            // Each service is assigned only while its property is still null, so a later
            // initialization keeps the instances set first.
            if (QuoteService == null)
                QuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            if (OrderService == null)
                OrderService = ServiceLocator.Current.GetInstance<IOrderServiceFactory>().FetchOrderService();
            if (CommonLogs == null)
                CommonLogs = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            if (GreekServices == null)
                GreekServices = containerProvider.Resolve<IGreeksService>();
            if (SymbolInfoService == null)
                SymbolInfoService = containerProvider.Resolve<ISymbolInfoService>();
            if (EventPlatformFactory == null)
                EventPlatformFactory = containerProvider.Resolve<IEventPlatformFactory>();
            if (LanguageSupport == null)
                LanguageSupport = containerProvider.Resolve<ILanguageSupport>();
            if (GobalSetting == null)
                GobalSetting = containerProvider.Resolve<IGobalSetting>();
            if (I4Framework == null)
                I4Framework = containerProvider.Resolve<II4FrameworkService>();
            if (AccountService == null)
                AccountService = containerProvider.Resolve<IAccountService>();

            // Reads the file version of this plugin's assembly, not the host's, so the log records
            // which plugin build was loaded.
            var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            WriteLog(" Version: [" + version + "]");

            // Menu slot 5013 in the Chart group opens SpreadTechChartView in
            // ContentRegionTechChart at 1313x731, with a minimum size of 800x450; because
            // SingleInstance is false, several chart windows can be open at once.
            menuManager.UpdateMenuItem(MenuGroup.Chart, 5013, new MenuContext()
            {
                WindowTitle = "SpreadTechChartView",
                WidgetType = MenuGroupItems.SpreadTechChart,
                Group = MenuGroup.Chart,
                RegionName = "ContentRegionTechChart",
                MenuGroupItemIndex = 5013,
                ControlName = "SpreadTechChartView",
                Width = 1313,
                Height = 731,
                MinWidth = 800,
                MinHeight = 450,
                Left = 0,
                Top = 0,
                RegionType = typeof(SpreadTechChartView),
                SingleInstance = false
            });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        /// <summary>
        /// Prefixes every message with "[SpreadTechChart]". For example, " Version: [x]" is logged
        /// at Info as "[SpreadTechChart] Version: [x]", and isException true sends the message to
        /// Fatal instead.
        /// </summary>
        public static void WriteLog(string msg, bool isException = false)
        {
            if (isException)
            {
                CommonLogs.Fatal("[SpreadTechChart]" + msg);
                return;
            }
            CommonLogs.Info("[SpreadTechChart]" + msg);
        }
    }
}
