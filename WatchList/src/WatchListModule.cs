/*
 * Prism module that fills static service references used by the watch list views and registers
 * either the native view or the browser view for the ContentWatchList region and the main menu.
 * The choice comes from the Master2_BrowserMode global setting, read when the module is
 * constructed. RegisterTypes stores the hash code that tags log lines, and OnInitialized must have
 * run before WriteLog, which depends on the logging service it sets.
 */
using CommonServiceLocator;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using System;
using WatchList.Views;

namespace WatchList
{
    public class WatchListModule : IModule
    {
        /// <summary>
        /// Read once per module instance, with "0" when no value is stored.
        /// </summary>
        private string browserMode = I4Framework.Func.GetAppGlobalPermanentData("Master2_BrowserMode", "0", false);

        public WatchListModule()
        {

        }

        /// <summary>
        /// Set in RegisterTypes and printed in every log line as the module's tag.
        /// </summary>
        public static int m_intHashCode;
        public static IContainerProvider m_objContainerProvider { get; private set; } = null;
        public static ICommonLogs m_objCommonLogs { get; private set; } = null;
        public static ILanguageSupport m_objLanguageSupport { get; private set; } = null;
        public static IEventPlatformFactory m_objEventPlatformFactory { get; private set; } = null;
        public static IQuoteService m_objQuoteService { get; private set; } = null;
        public static ISymbolInfoService m_objSymbolInfoService { get; private set; } = null;
        public static Puzzle.Predefine.Interfaces.IGreeksService m_objGreekServices { get; private set; } = null;
        public static Puzzle.Predefine.Interfaces.II4FrameworkService m_objII4FrameworkService { get; private set; } = null;
        public static Puzzle.Predefine.Interfaces.Services.IGobalSetting m_objIGobalSetting { get; private set; } = null;
        public static IOrderService m_objIOrderService { get; private set; } = null;
        public static Puzzle.Predefine.Interfaces.IRTDService m_objRTDService { get; private set; } = null;

        /// <summary>
        /// Each static is set only while null, so the first initialization's services stay in place
        /// for later calls.
        /// </summary>
        public void OnInitialized(IContainerProvider objContainerProvider)
        {
            if (m_objContainerProvider == null)
                m_objContainerProvider = objContainerProvider;
            if (m_objQuoteService == null)
                m_objQuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            if (m_objCommonLogs == null)
                m_objCommonLogs = m_objContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            if (m_objEventPlatformFactory == null)
                m_objEventPlatformFactory = m_objContainerProvider.Resolve<IEventPlatformFactory>();
            if (m_objLanguageSupport == null)
                m_objLanguageSupport = m_objContainerProvider.Resolve<ILanguageSupport>();
            if (m_objSymbolInfoService == null)
                m_objSymbolInfoService = m_objContainerProvider.Resolve<ISymbolInfoService>();
            if (m_objGreekServices == null)
                m_objGreekServices = m_objContainerProvider.Resolve<Puzzle.Predefine.Interfaces.IGreeksService>();
            if (m_objII4FrameworkService == null)
                m_objII4FrameworkService = m_objContainerProvider.Resolve<Puzzle.Predefine.Interfaces.II4FrameworkService>();
            if (m_objIGobalSetting == null)
                m_objIGobalSetting = m_objContainerProvider.Resolve<Puzzle.Predefine.Interfaces.Services.IGobalSetting>();
            if (m_objIOrderService == null)
                m_objIOrderService = m_objContainerProvider.Resolve<IOrderService>();
            if (m_objRTDService == null)
                m_objRTDService = m_objContainerProvider.Resolve<Puzzle.Predefine.Interfaces.IRTDService>();

            IRegionManager objRegionManager = objContainerProvider.Resolve<IRegionManager>();

            // Exactly "0" selects the native view; any other value registers the browser view.
            if (browserMode == "0") 
            {
                objRegionManager.RegisterViewWithRegion("ContentWatchList", typeof(WatchListView));
            } else 
            {
                objRegionManager.RegisterViewWithRegion("ContentWatchList", typeof(WatchListCefView));
            }


            IMenuManagerFactory objMenuManagerFactory = objContainerProvider.Resolve<IMenuManagerFactory>();
            IMenuManager objMenuManager = objMenuManagerFactory.FetchMenuManager(objMenuManagerFactory.GetMainMenuName());

            Type regionType = typeof(WatchListView);

            // The menu uses the browser view only when the setting is exactly "1"; otherwise it
            // keeps WatchListView.
            if (browserMode =="1") 
            {
                regionType = typeof(WatchListCefView);
            }

            objMenuManager.UpdateMenuItem(MenuGroup.MenuGroupMarketQuotation, (int)MenuGroupItems.MenuGroupItemWatchList, new MenuContext
            {
                WindowTitle = "WatchListView",
                Group = MenuGroup.MenuGroupMarketQuotation,
                WidgetType = MenuGroupItems.MenuGroupItemWatchList,
                MenuGroupItemIndex = (int)MenuGroupItems.MenuGroupItemWatchList,
                ControlName = "WatchListView",
                Width = 700,
                Height = 450,
                MinWidth = 300,
                MinHeight = 200,
                RegionType = regionType
        });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Prism calls RegisterTypes before OnInitialized, so the log tag is set before
            // services are resolved.
            m_intHashCode = GetHashCode();
        }

        /// <summary>
        /// Logs through the shared logging service, at Fatal for exceptions and Info otherwise;
        /// m_objCommonLogs must already be set by OnInitialized.
        /// </summary>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            string strLogMsg = string.Format("[WatchList][{0}]{1}", m_intHashCode, strMsg);
            if (bIsException)
                m_objCommonLogs.Fatal(strLogMsg);
            else
                m_objCommonLogs.Info(strLogMsg);

        }
    }
}
