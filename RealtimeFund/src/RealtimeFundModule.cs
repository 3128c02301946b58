/*
 * Wires the real-time funds panel into the host when the module loader initializes it.
 * OnInitialized first fills four static service slots from the container. It then binds the view
 * type to a named region and updates a main-menu window entry that points at that same region name
 * and view type, so the two names must stay in step. RegisterTypes adds nothing to the container.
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
using Puzzle.Predefine.Interfaces.Services.Quote;
using RealtimeFund.Views;

namespace RealtimeFund
{
    /// <summary>
    /// Prism module of the real-time funds panel: it holds
    /// the services RealtimeFundView and RealtimeFundViewModel read through statics and registers the view
    /// with its region and its menu entry, the way the sibling query widgets do.
    /// </summary>
    public class RealtimeFundModule : IModule
    {
        /// <summary>
        /// These static slots are shared by every instance of this module and by anything that
        /// reads them. Each one is filled at most once, by the first OnInitialized call that finds
        /// it null.
        /// </summary>
        public static IOrderService _orderService;
        public static IQuoteService _quoteService;
        public static IGobalSetting _gobalSetting;
        public static ICommonLogs CommonLogs { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            if (null == _orderService)
                _orderService = containerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            if (null == _quoteService)
                _quoteService = containerProvider.Resolve<IQuoteServiceFactory>().FetchQuoteService();
            if (null == _gobalSetting)
                _gobalSetting = containerProvider.Resolve<IGobalSetting>();
            if (null == CommonLogs)
                CommonLogs = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            // This region name must equal the RegionName in the menu context below, so a rename
            // has to be made in both places.
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion("ContentRegionRealtimeFund", typeof(RealtimeFundView));
            var menuManager = containerProvider.Resolve<IMenuManagerFactory>();
            // The menu manager is fetched under the factory's main-menu name. The item is keyed by
            // the same RealtimeFund enum value that is also used for MenuGroupItemIndex and
            // WidgetType.
            menuManager.FetchMenuManager(menuManager.GetMainMenuName())
                .UpdateMenuItem(MenuGroup.WindowMenu, (int)MenuGroupItems.RealtimeFund, new MenuContext
                {
                    WindowTitle = "RealtimeFund",
                    MenuGroupItemIndex = (int)MenuGroupItems.RealtimeFund,
                    WidgetType = MenuGroupItems.RealtimeFund,
                    Group = MenuGroup.WindowMenu,
                    RegionName = "ContentRegionRealtimeFund",
                    ControlName = "RealtimeFund",
                    Width = 800.0,
                    Height = 400.0,
                    RegionType = typeof(RealtimeFundView)
                });
        }

        /// <summary>
        /// Registers nothing; every dependency is resolved from the container in OnInitialized
        /// instead.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
