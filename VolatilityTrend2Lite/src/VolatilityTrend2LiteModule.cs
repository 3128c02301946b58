/*
 * Gives the lite chart its platform services and registers it as a detail widget. OnInitialized
 * stores each service in a static property with a private setter, keeping any value already there,
 * and then reads the debug-mode switch. Last, it updates the menu entry for
 * MenuGroupItems.TrendIV_AllMarketQuotes with VolatilityTrend2LiteView as the view type. Views
 * read these properties and call WriteLog directly, and WriteLog uses the log without a null
 * check. So the module is initialized before any lite view does its work.
 */
using System;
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
using Puzzle.Predefine.Interfaces.Services.Quote;
using VolatilityTrend2Lite.Views;

namespace VolatilityTrend2Lite
{
    /// <summary>
    /// Prism module of the lite volatility-trend chart. Like VolatilityTrend2's VolatilityTrend2Module it keeps
    /// the platform services in static properties for the view model, and it registers the
    /// widget that VolatilityTrend2 opens for one chart (OnPopupChart publishes MenuGroupItems.TrendIV_AllMarketQuotes).
    /// </summary>
    public class VolatilityTrend2LiteModule : IModule
    {
        /// <summary>
        /// Only OnInitialized assigns these, through the private setters; every other class only
        /// reads them.
        /// </summary>
        public static ICommonLogs m_objCommonLogs { get; private set; }
        public static ILanguageSupport m_objLanguageSupport { get; private set; }
        public static IEventPlatformFactory m_objEventPlatformFactory { get; private set; }
        public static IQuoteService m_objQuoteService { get; private set; }
        public static ISymbolInfoService m_objSymbolInfoService { get; private set; }
        public static IGobalSetting m_objIGobalSetting { get; private set; }
        public static bool m_bIsDebugMode { get; private set; }

        public void OnInitialized(IContainerProvider objContainerProvider)
        {
            // ??= keeps a value from an earlier initialization. The quote service comes through
            // the service locator's factory, and the rest come from the container provider.
            m_objQuoteService ??= ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            m_objCommonLogs ??= objContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            m_objEventPlatformFactory ??= objContainerProvider.Resolve<IEventPlatformFactory>();
            m_objLanguageSupport ??= objContainerProvider.Resolve<ILanguageSupport>();
            m_objSymbolInfoService ??= objContainerProvider.Resolve<ISymbolInfoService>();
            m_objIGobalSetting ??= objContainerProvider.Resolve<IGobalSetting>();
            // The lite chart reads VolatilityTrend2's properties (its view model asks for the VolatilityTrend2-* permissions).
            m_bIsDebugMode = objContainerProvider.Resolve<II4FrameworkService>().GetAppCommonProperty("VolatilityTrend2_DebugMode", "") == "1";

            var objMenuManagerFactory = objContainerProvider.Resolve<IMenuManagerFactory>();
            var objMenuManager = objMenuManagerFactory.FetchMenuManager(objMenuManagerFactory.GetMainMenuName());
            // WidgetType, MenuGroupItemIndex and the item id all use the same enum value. Width
            // and Height give the window's opening size, and MinWidth and MinHeight its smallest
            // size.
            objMenuManager.UpdateMenuItem(MenuGroup.detail, (int)MenuGroupItems.TrendIV_AllMarketQuotes, new MenuContext()
            {
                WindowTitle = "VolatilityTrend2Lite",
                Group = MenuGroup.detail,
                WidgetType = MenuGroupItems.TrendIV_AllMarketQuotes,
                MenuGroupItemIndex = (int)MenuGroupItems.TrendIV_AllMarketQuotes,
                ControlName = "VolatilityTrend2Lite",
                Width = 600,
                Height = 400,
                MinWidth = 300,
                MinHeight = 200,
                RegionType = typeof(VolatilityTrend2LiteView),
            });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        /// <summary>Exceptions go to Fatal and everything else to Info.</summary>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            if (bIsException)
            {
                m_objCommonLogs.Fatal("[VolatilityTrend2Lite]" + strMsg);
            }
            else
            {
                m_objCommonLogs.Info("[VolatilityTrend2Lite]" + strMsg);
            }
        }
    }
}
