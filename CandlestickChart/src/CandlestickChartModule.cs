/*
 * Registers the candlestick chart as a widget in the main menu and caches shared services for the
 * chart code in static properties. When Prism initializes the module, OnInitialized resolves each
 * service, logs the assembly file version, and updates the menu entry that opens a
 * CandlestickChartView. Each service is resolved only while its property is still null, so later
 * initializations reuse the first set. The view reads SymbolInfoService and EventPlatformFactory
 * in its field initializers, so OnInitialized must run before any chart view is constructed.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using CandlestickChart.Views;
using CommonServiceLocator;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace CandlestickChart
{
    public class CandlestickChartModule : IModule
    {
        public static ICommonLogs CommonLogs { get; private set; }

        public static IQuoteService QuoteService { get; private set; }

        public static IGreeksService GreekServices { get; private set; }

        public static ISymbolInfoService SymbolInfoService { get; private set; }

        public static ILanguageSupport m_objLanguageSupport { get; private set; }

        public static IEventPlatformFactory EventPlatformFactory { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            var menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            // The main menu manager is fetched first but used only at the end, to update the
            // chart's menu item.
            var widgetMenuManager = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());

            if (null == QuoteService)
            {
                // QuoteService comes from the global ServiceLocator through its factory, while the
                // other services come from the container provider passed in.
                QuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            }
            if (null == CommonLogs)
            {
                CommonLogs = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }
            if (null == GreekServices)
            {
                GreekServices = containerProvider.Resolve<IGreeksService>();
            }
            if (null == SymbolInfoService)
            {
                SymbolInfoService = containerProvider.Resolve<ISymbolInfoService>();
            }
            if (null == EventPlatformFactory)
            {
                EventPlatformFactory = containerProvider.Resolve<IEventPlatformFactory>();
            }            
            // The file version is read from the executing assembly's file on disk. WriteLog can
            // run here because CommonLogs was set just above.
            string versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            WriteLog($" Version: [{versionInfo}]");
            // Sets the menu entry that opens the chart. Height is 480 + 9 = 489. RegionType ties
            // the entry to CandlestickChartView, and SingleInstance = false lets several chart
            // windows be open at once.
            widgetMenuManager.UpdateMenuItem(PredefineMenu.WidgetMenuGroup, (int)MenuGroupItems.PresetCandleChart, new MenuContext()
            {
                WindowTitle = "CandlestickChart",
                WidgetType = MenuGroupItems.PresetCandleChart,
                Group = PredefineMenu.WidgetMenuGroup,
                RegionName = "ContentRegionCandlestickChart",
                MenuGroupItemIndex = (int)MenuGroupItems.PresetCandleChart,
                ControlName = "CandlestickChart",
                Width = 762.0,
                Height = 480 + 9.0,
                MinWidth = 762.0,
                MinHeight = 370,
                Left = 0,
                Top = 0,
                RegionType = typeof(CandlestickChartView),
                MdiChildTitleRegionType = MenuGroupItems.WidgetDragMdiTitleBar.ToString(),
                MdiChildMaskRegionType = MenuGroupItems.WidgetDragMdiMaskBar.ToString(),
                SingleInstance = false
            });
        }

        /// <summary>
        /// Nothing is registered. All services are resolved in OnInitialized instead.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
        /// <summary>
        /// Logs through CommonLogs with a "[CandlestickChart]" prefix, as Fatal when bIsException
        /// is true and as Info otherwise. It must not be called before OnInitialized has set
        /// CommonLogs, or the call throws a NullReferenceException.
        /// </summary>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            if (bIsException)
                CommonLogs.Fatal("[CandlestickChart]" + strMsg);
            else
                CommonLogs.Info("[CandlestickChart]" + strMsg);

        }
    }
}
