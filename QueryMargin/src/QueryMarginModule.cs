/*
 * Prism module for the margin window: on initialization it fetches three shared services into
 * static properties, attaches QueryMarginView to its region and updates the window-menu item for
 * it. RegisterTypes adds nothing to the container.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using QueryMargin.Views;

namespace QueryMargin
{
    /// <summary>
    /// Prism module of the margin widget: it holds the
    /// services QueryMarginViewModel reads through statics and registers QueryMarginView with its region and its menu entry,
    /// the way the sibling query widgets (QueryDeliver's QueryDeliverModule) do.
    /// </summary>
    public class QueryMarginModule : IModule
    {
        /// <summary>
        /// These are static with private setters, so they are process-wide and only OnInitialized
        /// assigns them; they stay null until it runs.
        /// </summary>
        public static IOrderService OrderService { get; private set; }
        public static IGobalSetting GobalSetting { get; private set; }
        public static ICommonLogs CommonLogs { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Each service is resolved only while still null, so a repeated OnInitialized keeps
            // the first instances.
            if (null == OrderService)
                OrderService = containerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            if (null == GobalSetting)
                GobalSetting = containerProvider.Resolve<IGobalSetting>();
            if (null == CommonLogs)
                CommonLogs = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            // This literal and RegionName below name the same region and must stay equal; changing
            // only one would split the view registration from the menu entry.
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion("ContentRegionQueryMargin", typeof(QueryMarginView));
            var menuManager = containerProvider.Resolve<IMenuManagerFactory>();
            menuManager.FetchMenuManager(menuManager.GetMainMenuName())
                .UpdateMenuItem(MenuGroup.WindowMenu, (int)MenuGroupItems.QueryMargin, new MenuContext
                {
                    WindowTitle = "QueryMargin",
                    MenuGroupItemIndex = (int)MenuGroupItems.QueryMargin,
                    WidgetType = MenuGroupItems.QueryMargin,
                    Group = MenuGroup.WindowMenu,
                    RegionName = "ContentRegionQueryMargin",
                    ControlName = "QueryMargin",
                    Width = 800.0,
                    Height = 400.0,
                    RegionType = typeof(QueryMarginView)
                });
        }

        /// <summary>
        /// Registers nothing, so the factories and settings resolved in OnInitialized must come
        /// from other modules' registrations.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
