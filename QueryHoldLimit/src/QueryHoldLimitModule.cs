/*
 * Registers the QueryHoldLimit widget with the host. When Prism initializes the module, it caches
 * shared services in static fields, binds QueryHoldLimitView to its named region and places a menu
 * entry for it in the trade menu group. Prism calls RegisterTypes before OnInitialized, so the
 * hash code used as a log tag is set before any logging happens. The static accessors and WriteLog
 * give the view and view models one shared logger and order service without their own container
 * lookups.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Order;
using QueryHoldLimit.Views;
using System;
using System.Collections.Generic;

namespace QueryHoldLimit
{
    /// <summary>
    /// QueryHoldLimit的Widget类
    /// </summary>
    public class QueryHoldLimitModule : IModule
    {
        /// <summary>
        /// Tag added to every log line; it is overwritten on each RegisterTypes call, unlike the
        /// null-guarded service fields below.
        /// </summary>
        public static int m_intHashCode;
        private static IContainerProvider m_containerProvider;
        private static ICommonLogs m_commonLogs;
        private static IOrderService m_orderService;
        private static IEventPlatformFactory m_eventPlatformFactory;

        public static IContainerProvider ContainerProvider => m_containerProvider;
        public static ICommonLogs CommonLogs => m_commonLogs;
        public static IOrderService OrderService => m_orderService;
        public static IEventPlatformFactory EventPlatformFactory => m_eventPlatformFactory;

        public void OnInitialized(IContainerProvider containerProvider)
        {
          
            // Each service field is filled only while still null, so the first initialized
            // instance's container and services are kept and later calls leave them as they are.
            if (m_containerProvider == null)
                m_containerProvider = containerProvider;

            if (m_orderService == null)
                m_orderService = m_containerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();

            if (m_commonLogs == null)
                m_commonLogs = m_containerProvider.Resolve<ICommonLogsFactory>().GetInstance();

            if (m_eventPlatformFactory == null)
                m_eventPlatformFactory = m_containerProvider.Resolve<IEventPlatformFactory>();

            IRegionManager regionManager = containerProvider.Resolve<IRegionManager>();

            // Same region name as RegionName in the MenuContext below; the two strings must be
            // changed together.
            regionManager.RegisterViewWithRegion("ContentRegionQueryHoldLimit", typeof(QueryHoldLimitView));

            // 注册菜单
            IMenuManagerFactory menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            IMenuManager menuManager = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());

            List<Type> lstViewType = new List<Type>();
            lstViewType.Add(typeof(QueryHoldLimitView));

            // The enum value doubles as the item's position in the group and is passed again to
            // UpdateMenuItem.
            int iMenuGroupItemIndex = (int)MenuGroupItems.QueryHoldLimit;

            MenuContext menuContext = new MenuContext()
            {
                WindowTitle = "QueryHoldLimit",
                MenuGroupItemIndex = iMenuGroupItemIndex,
                WidgetType = MenuGroupItems.QueryHoldLimit,  // 每個Widget的識別碼都不一樣
                Group = MenuGroup.TradeMenuGroup,
                RegionName = "ContentRegionQueryHoldLimit",
                ControlName = nameof(QueryHoldLimit),      // WidgetName
                Width = 800,
                Height = 400,
                MinWidth = 450,
                MinHeight = 400,
                Left = 0,
                Top = 0,
                RegionType = typeof(QueryHoldLimitView)
            };

            menuManager.UpdateMenuItem(MenuGroup.TradeMenuGroup, iMenuGroupItemIndex, menuContext);
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            m_intHashCode = GetHashCode();
        }

        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            // Relies on OnInitialized having set m_commonLogs; called before that, this throws
            // NullReferenceException. Exceptions go to Fatal and everything else to Info, both
            // prefixed as "[QueryHoldLimitModule][hash]message".
            if (bIsException)
                m_commonLogs.Fatal($"[QueryHoldLimitModule][{m_intHashCode}]{strMsg}");
            else
                m_commonLogs.Info($"[QueryHoldLimitModule][{m_intHashCode}]{strMsg}");
        }
    }
}
