/*
 * Prism module that plugs the QueryDeliver window into the host. On initialization it stores the
 * container and the resolved order, log and event-platform services in static properties that the
 * rest of the module reads. It then registers QueryDeliverView with its region and updates the
 * main menu entry for the window. Prism calls RegisterTypes before OnInitialized, so the hash code
 * used in log prefixes is set first. WriteLog depends on CommonLogs, which OnInitialized resolves.
 */
using I4Framework;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Interfaces.Services;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Order;
using QueryDeliver.Views;
using Puzzle.Predefine;
using System.Windows;


namespace QueryDeliver
{
    public class QueryDeliverModule : IModule
    {
        public static IContainerProvider ContainerProvider { get; private set; }
        public static ICommonLogs CommonLogs { get; private set; }

        public static IOrderService OrderService { get; private set; }
        public static IEventPlatformFactory EventPlatformFactory { get; private set; }
        

        /// <summary>
        /// Each service is resolved only while its static slot is still null, so a second
        /// initialization keeps the first instances. The region and menu registration below run on
        /// every call and use the containerProvider argument instead of the cached one.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
           
            if (null == ContainerProvider)
            {
                ContainerProvider = containerProvider;
            }
            if (null == OrderService)
            {
                OrderService = ContainerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            }
            
            if (null == CommonLogs)
            {
                CommonLogs = ContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }
            if (null == EventPlatformFactory)
            {
                EventPlatformFactory = ContainerProvider.Resolve<IEventPlatformFactory>();
            }


            var regionManager = containerProvider.Resolve<IRegionManager>();
            // This region name string must stay identical to RegionName in the MenuContext below,
            // because the two are tied only by that name.
            regionManager.RegisterViewWithRegion("ContentRegionQueryDeliver", typeof(QueryDeliverView));//注册区域
            var menuManager = containerProvider.Resolve<IMenuManagerFactory>();//菜单注册
            menuManager.FetchMenuManager(menuManager.GetMainMenuName())
                .UpdateMenuItem(MenuGroup.WindowMenu, (int)MenuGroupItems.QueryDeliver, new MenuContext
                {
                    WindowTitle = "QueryDeliver",
                    MenuGroupItemIndex = (int)MenuGroupItems.QueryDeliver,
                    WidgetType = MenuGroupItems.QueryDeliver,
                    Group = MenuGroup.WindowMenu,
                    RegionName = $"ContentRegionQueryDeliver",
                    ControlName = $"QueryDeliver",
                    Width = 800.0,
                    Height = 400.0,
                    MinWidth = 450.0,
                    MinHeight = 400.0,
                    Left = 0.0,
                    Top = 0.0,
                    RegionType = typeof(QueryDeliverView)

                });
           
           
            
        }
        public static int m_intHashCode;
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // The field is static, so the last module instance to register sets it. It appears in
            // every WriteLog prefix, e.g. "[QueryDeliverModule][12345]msg".
            m_intHashCode = this.GetHashCode();
        }

        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            // bIsException chooses Fatal instead of Info; the prefix is the same in both cases.
            if (bIsException)
            {
                CommonLogs.Fatal($"[QueryDeliverModule][{m_intHashCode}]{strMsg}");
                return;
            }
            CommonLogs.Info($"[QueryDeliverModule][{m_intHashCode}]{strMsg}");
        }
    }
}
