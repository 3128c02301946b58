/*
 * A Prism module that, on load, caches a few shared services in static properties for the rest of
 * the assembly, places QueryRiskView in a named region and adds a menu entry that opens it. Prism
 * calls RegisterTypes before OnInitialized, so the hash code used as a log tag is set first.
 * WriteLog relies on CommonLogs, which is only assigned in OnInitialized.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Order;
using QueryRisk.Views;

namespace QueryRisk
{
    public class QueryRiskModule : IModule
    {
        /// <summary>
        /// Holds this instance's hash code, set in RegisterTypes; it stays 0 until then.
        /// </summary>
        public static int m_intHashCode;
        public static IContainerProvider ContainerProvider { get; private set; }
        public static ICommonLogs CommonLogs { get; private set; }
        public static IOrderService OrderService { get; private set; }
        public static IEventPlatformFactory EventPlatformFactory { get; private set; }
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Each static is filled only while it is null, so a later initialization keeps the
            // first container and services.
            if (ContainerProvider == null)
            {
                ContainerProvider = containerProvider;
            }
            if (OrderService == null)
            {
                OrderService = ContainerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            }
            if (CommonLogs == null)
            {
                CommonLogs = ContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }
            if (EventPlatformFactory == null)
            {
                EventPlatformFactory = ContainerProvider.Resolve<IEventPlatformFactory>();
            }
            // The view is tied to the region name "ContentRegionQueryRisk", so any region that
            // hosts it must use this exact string.
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion("ContentRegionQueryRisk", typeof(QueryRiskView));
            IMenuManagerFactory mainMenuFactory = containerProvider.Resolve<IMenuManagerFactory>();
            mainMenuFactory.FetchMenuManager(mainMenuFactory.GetMainMenuName()).UpdateMenuItem(MenuGroup.Group_2000, (int)(MenuGroupItems.QueryRisk), new Puzzle.Predefine.Domains.Menu.MenuContext()
            {
                WindowTitle = "QueryRiskView",
                Group = MenuGroup.Group_2000,
                WidgetType = MenuGroupItems.QueryRisk,
                MenuGroupItemIndex = 90040,
                ControlName = "QueryRiskView",
                Width = 752,
                Height = 273,
                MinWidth = 450,
                MinHeight = 273,
                Left = 0,
                Top = 0,
                RegionTypeGroup = "ReportGroup",
                RegionType = typeof(QueryRiskView)
            });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            m_intHashCode = GetHashCode();
        }

        /// <summary>
        /// Routes to Fatal when bIsException is true and to Info otherwise. With hash 1234 and
        /// message "x", the logged text is "[QueryRiskModule][1234]x".
        /// </summary>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            if (bIsException)
            {
                CommonLogs.Fatal(string.Format("[QueryRiskModule][{0}]{1}", m_intHashCode, strMsg));
            }
            else
            {
                CommonLogs.Info(string.Format("[QueryRiskModule][{0}]{1}", m_intHashCode, strMsg));
            }
        }
    }
}
