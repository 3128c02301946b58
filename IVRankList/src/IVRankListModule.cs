/*
 * Registers the IVRankList widget with the host shell and keeps the shared services it needs in
 * static properties. Prism calls RegisterTypes first, which records this module's hash code. It
 * then calls OnInitialized, which fills each static service slot that is still null, binds
 * IVRankListView to the "ContentIVRankList" region and updates a dynamic-widgets entry of the main
 * menu so that it opens that view. The static WriteLog lets the view and other code log through
 * the common log with a shared prefix.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using IVRankList.Views;
using System.Runtime.CompilerServices;
using CommonServiceLocator;

namespace IVRankList
{
    public class IVRankListModule : IModule
    {
        /// <summary>
        /// Set by RegisterTypes and written into every line that WriteLog produces, so output from
        /// this module instance can be told apart.
        /// </summary>
        public static int m_intHashCode;
        /// <summary>
        /// Only this class can assign these properties, and OnInitialized assigns each one only
        /// while it is still null, so a later module instance keeps the services captured by the
        /// first.
        /// </summary>
        public static IContainerProvider m_objContainerProvider { get; private set; }
        public static ICommonLogs m_objCommonLogs { get; private set; }
        public static ILanguageSupport m_objLanguageSupport { get; private set; }
        public static IEventPlatformFactory m_objEventPlatformFactory { get; private set; }
        public static IQuoteService m_objQuoteService { get; private set; }
        public static ISymbolInfoService m_objSymbolInfoService { get; private set; }
        public static IGreeksService m_objGreekServices { get; private set; }
        public static II4FrameworkService m_objII4FrameworkService { get; private set; }
        public static IGobalSetting m_objIGobalSetting { get; private set; }
        public static IOrderService m_objIOrderService { get; private set; }
        public static IRTDService m_objRTDService { get; private set; }

        public void OnInitialized(IContainerProvider objContainerProvider)
        {
            if (m_objContainerProvider == null)
            {
                m_objContainerProvider = objContainerProvider;
            }
            if(m_objQuoteService ==null)
            {
                // Unlike the other services, the quote service comes from the common service
                // locator's factory, not from the container provider passed in.
                m_objQuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            }
            if (m_objCommonLogs == null)
            {
                // This and the following resolves use the stored static provider, so the provider
                // must be assigned above before them.
                m_objCommonLogs = m_objContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }
            if (m_objEventPlatformFactory == null)
            {
                m_objEventPlatformFactory = m_objContainerProvider.Resolve<IEventPlatformFactory>();
            }
            if (m_objLanguageSupport == null)
            {
                m_objLanguageSupport = m_objContainerProvider.Resolve<ILanguageSupport>();
            }
            if (m_objSymbolInfoService == null)
            {
                m_objSymbolInfoService = m_objContainerProvider.Resolve<ISymbolInfoService>();
            }
            if (m_objGreekServices == null)
            {
                m_objGreekServices = m_objContainerProvider.Resolve<IGreeksService>();
            }
            if (m_objII4FrameworkService == null)
            {
                m_objII4FrameworkService = m_objContainerProvider.Resolve<II4FrameworkService>();
            }
            if (m_objIGobalSetting == null)
            {
                m_objIGobalSetting = m_objContainerProvider.Resolve<IGobalSetting>();
            }
            if (m_objIOrderService == null)
            {
                m_objIOrderService = m_objContainerProvider.Resolve<IOrderService>();
            }
            if (m_objRTDService == null)
            {
                m_objRTDService = m_objContainerProvider.Resolve<IRTDService>();
            }
            // Region and menu registration use the parameter and have no null guard, so they run
            // on every call.
            IRegionManager regionManager = objContainerProvider.Resolve<IRegionManager>();
            regionManager.RegisterViewWithRegion("ContentIVRankList", typeof(IVRankListView));
            IMenuManagerFactory menuManagerFactory = objContainerProvider.Resolve<IMenuManagerFactory>();
            IMenuManager mainMenuManager = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());

            // Writes to the DYNAMIC_WIDGET_90047 slot of the dynamic widgets group, giving a
            // default size of 350 by 670 and a minimum of 300 by 200. The slot index passed here
            // and MenuGroupItemIndex are the same enum value cast to int.
            mainMenuManager.UpdateMenuItem(MenuGroup.DYNAMIC_WIDGETS, (int)MenuGroupItems.DYNAMIC_WIDGET_90047,
                               new MenuContext
                               {
                                   WindowTitle = "IVRankListView",
                                   Group = MenuGroup.DYNAMIC_WIDGETS,
                                   WidgetType = MenuGroupItems.DYNAMIC_WIDGET_90047,
                                   MenuGroupItemIndex = (int)MenuGroupItems.DYNAMIC_WIDGET_90047,
                                   ControlName = "IVRankListView",
                                   Width = 350,
                                   Height = 670,
                                   MinWidth = 300,
                                   MinHeight = 200,
                                   RegionType = typeof(IVRankListView),
                                   SingleInstance = true
                               });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // No types are registered here; the method only records the hash code used to tag log
            // lines.
            m_intHashCode = GetHashCode();
        }

        /// <summary>
        /// bIsException chooses Fatal over Info, and both use the same prefix. With hash 42 and
        /// message "x", the line is "[IVRankList][42]x". This needs m_objCommonLogs, which
        /// OnInitialized sets.
        /// </summary>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            if (bIsException)
            {
                m_objCommonLogs.Fatal(string.Format("[IVRankList][{0}]{1}", m_intHashCode, strMsg));
            }
            else
            {
                m_objCommonLogs.Info(string.Format("[IVRankList][{0}]{1}", m_intHashCode, strMsg));
            }
        }
    }
}
