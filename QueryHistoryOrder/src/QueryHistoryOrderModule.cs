/*
 * Registers the history-order widget with the Prism host and exposes module-wide services as
 * static properties. Prism calls RegisterTypes first, which records the instance hash code used in
 * log lines; OnInitialized then fills the static services from the container, attaches the view to
 * its region and adds the report menu entry. Each service is resolved only while its property is
 * still null, so a repeated initialization keeps the first instances. Other classes log through
 * the static WriteLog, which needs CommonLogs to be set first.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Implements.Commons;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using QueryHistoryOrder.ViewModels;
using QueryHistoryOrder.Views;

namespace QueryHistoryOrder
{
    /// <summary>
    /// 模块
    /// </summary>
    public class QueryHistoryOrderModule : IModule
    {
        /// <summary>
        /// Hash code of the loaded module instance, written into every log line so entries from one
        /// instance can be grouped. It stays 0 until RegisterTypes runs.
        /// </summary>
        public static int m_intHashCode = 0;

        /// <summary>
        /// 容器提供器
        /// </summary>
        public static IContainerProvider ContainerProvider { get; private set; } = null;

        /// <summary>
        /// 日志
        /// </summary>
        public static ICommonLogs CommonLogs { get; private set; } = null;

        /// <summary>
        /// 订单服务
        /// </summary>
        public static IOrderService OrderService { get; private set; } = null;

        /// <summary>
        /// 事件广播平台工厂
        /// </summary>
        public static IEventPlatformFactory EventPlatformFactory { get; private set; } = null;

        /// <summary>
        /// The method is executed immediately after all modules are initialized.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // The first provider seen is kept; later services are resolved from this stored
            // provider, not from the parameter.
            if (ContainerProvider == null)
            {
                ContainerProvider = containerProvider;
            }

            if (OrderService == null)
            {
                // The order service comes from a factory resolved from the container, not directly
                // from the container.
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

            // The region manager and menu factory are resolved from the parameter on every call,
            // so these registrations run again on each initialization.
            IRegionManager regionManager = containerProvider.Resolve<IRegionManager>();
            // The view type is tied to the region name, so Prism creates the view when that region
            // is shown.
            regionManager.RegisterViewWithRegion("ContentRegionQueryHistoryOrder", typeof(QueryHistoryOrderView));

            IMenuManagerFactory menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            // The entry is placed in the main menu, whose name the factory itself supplies.
            IMenuManager menuManagerService = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());
            // The menu item index is the enum value cast to int, in both the key and the context.
            // The window opens at 752 by 273 and may shrink to a width of 450, but its minimum
            // height equals its initial height.
            menuManagerService.UpdateMenuItem(
                MenuGroup.Report,
                (int)MenuGroupItems.QueryHistoryOrder,
                new MenuContext
                {
                    WindowTitle = "QueryHistoryOrderView",
                    Group = MenuGroup.Report,
                    WidgetType = MenuGroupItems.QueryHistoryOrder,
                    MenuGroupItemIndex = (int)MenuGroupItems.QueryHistoryOrder,
                    ControlName = "QueryHistoryOrderView",
                    Width = 752,
                    Height = 273,
                    MinWidth = 450,
                    MinHeight = 273,
                    Left = 0.0,
                    Top = 0.0,
                    RegionTypeGroup = nameof(RegionType.ReportGroup),
                    RegionType = typeof(QueryHistoryOrderView)
                }
            );
        }

        /// <summary>
        /// The method is used to register types into the Prism.Ioc.IContainerRegistry. At this
        /// point, there is no Prism.Ioc.IContainerProvider available
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Prism calls RegisterTypes before OnInitialized, so the hash code is set before any
            // log line can be written.
            m_intHashCode = GetHashCode();
        }

        /// <summary>
        /// Must only be called after OnInitialized has set CommonLogs. With hash 12345 and message
        /// "x", the log text is "[QueryHistoryOrderModule][12345]x".
        /// </summary>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            if (bIsException == true)
            {
                // Exception messages go to the Fatal level and all others to Info.
                CommonLogs.Fatal(string.Format("[QueryHistoryOrderModule][{0}]{1}", m_intHashCode, strMsg));
            }
            else
            {
                CommonLogs.Info(string.Format("[QueryHistoryOrderModule][{0}]{1}", m_intHashCode, strMsg));
            }
        }
    }
}
