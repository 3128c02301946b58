/*
 * Once Prism initializes this module, it caches the quote, symbol-info and log services in static
 * properties and registers the chart view as an entry in the main menu's Chart group. Code
 * elsewhere reads those statics directly, and WriteLog uses the cached log service.
 */
using CommonServiceLocator;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using TVChart.Views;

namespace TVChart
{
    /// <summary>
    /// The chart widget's module (TVChartView and the view models read the
    /// services and WriteLog through this type). Like its sibling web-page modules (OIList, WatchList) it keeps
    /// the services in statics and puts the view on the main menu; other parts open it by
    /// MenuGroupItems.TVChartView (FuturesMarketGrid's SendOpenWidget).
    /// </summary>
    public class TVChartModule : IModule
    {
        /// <summary>
        /// These statics are shared by every instance and assigned only while still null, so the
        /// first OnInitialized call fixes them for the process.
        /// </summary>
        public static ICommonLogs m_objCommonLogs { get; private set; }
        public static IQuoteService m_objQuoteService { get; private set; }
        public static ISymbolInfoService m_objSymbolInfoService { get; private set; }

        public void OnInitialized(IContainerProvider objContainerProvider)
        {
            if (m_objQuoteService == null)
            {
                // The quote service comes from the global ServiceLocator through its factory, not
                // from the container passed in.
                m_objQuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            }
            if (m_objCommonLogs == null)
            {
                m_objCommonLogs = objContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }
            if (m_objSymbolInfoService == null)
            {
                m_objSymbolInfoService = objContainerProvider.Resolve<ISymbolInfoService>();
            }

            var objMenuManagerFactory = objContainerProvider.Resolve<IMenuManagerFactory>();
            var objMenuManager = objMenuManagerFactory.FetchMenuManager(objMenuManagerFactory.GetMainMenuName());
            // The entry is keyed by the Chart group and the TVChartView enum cast to int; the same
            // int is stored as MenuGroupItemIndex, and the title region type reuses
            // SimpleSymbolWidget's name.
            objMenuManager.UpdateMenuItem(MenuGroup.Chart, (int)MenuGroupItems.TVChartView, new MenuContext()
            {
                WindowTitle = "TVChartView",
                Group = MenuGroup.Chart,
                WidgetType = MenuGroupItems.TVChartView,
                MenuGroupItemIndex = (int)MenuGroupItems.TVChartView,
                ControlName = "TVChartView",
                RegionType = typeof(TVChartView),
                MdiChildTitleRegionType = MenuGroupItems.SimpleSymbolWidget.ToString(),
            });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        /// <summary>
        /// Prefixes each message with "[TVChart]" and sends exceptions to Fatal and everything else
        /// to Info; OnInitialized must have set m_objCommonLogs first.
        /// </summary>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            if (bIsException)
            {
                m_objCommonLogs.Fatal("[TVChart]" + strMsg);
            }
            else
            {
                m_objCommonLogs.Info("[TVChart]" + strMsg);
            }
        }
    }
}
