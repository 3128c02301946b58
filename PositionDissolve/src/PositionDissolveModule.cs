/*
 * Sets up the PositionDissolve module when the Prism loader initializes it. It first caches the
 * order, quote, account, log, symbol-info and event-platform services in static properties so
 * other classes can reach them without a container. It then registers PositionDissolveView in its
 * content region. Last, it updates the main menu's Order group so that the PositionDissolve item
 * opens that view in a window.
 */
using PositionDissolve.Views;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Predefine;
using CommonServiceLocator;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace PositionDissolve
{
    public class PositionDissolveModule : IModule
    {
        /// <summary>
        /// These are static so the module's other classes can share them; every assignment in
        /// OnInitialized is guarded by a null check, so a value set once is kept by later calls.
        /// </summary>
        public static IContainerProvider ContainerProvider { get; private set; }
        public static IOrderService OrderService { get; private set; }
        public static IQuoteService QuoteService { get; private set; }
        public static IAccountService AccountService { get; private set; }
        public static ICommonLogs CommonLogs { get; private set; }
        public static ISymbolInfoService SymbolInfoService { get; private set; }
        public static IEventPlatformFactory EventPlatformFactory { get; private set; }
        public void OnInitialized(IContainerProvider containerProvider)
        {
            if (null == ContainerProvider)
            {
                // Only the first provider is kept; the service lookups below go through this
                // cached provider, while the region and menu lookups further down use the argument
                // of the current call.
                ContainerProvider = containerProvider;
            }

            if (null == OrderService)
                OrderService = ContainerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            if (null == QuoteService)
                QuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            if(null == AccountService)
                AccountService = ContainerProvider.Resolve<IAccountService>();
            if (null == CommonLogs)
                CommonLogs = ContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            if (null == SymbolInfoService)
                SymbolInfoService = ContainerProvider.Resolve<ISymbolInfoService>();
            if (null == EventPlatformFactory)
                EventPlatformFactory = ContainerProvider.Resolve<IEventPlatformFactory>();

            var regionManager = containerProvider.Resolve<IRegionManager>();
            // Uses the same region name as RegionName in the menu entry below, which ties the menu
            // item to this view.
            regionManager.RegisterViewWithRegion("ContentRegionPositionDissolve", typeof(PositionDissolveView));

            var menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            var menuManager = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());
            // Replaces the PositionDissolve item of the Order group in the main menu with a window
            // description: 600 by 500 default size, 200 by 200 minimum, placed at 0,0, showing
            // PositionDissolveView.
            menuManager.UpdateMenuItem(MenuGroup.Order, (int)MenuGroupItems.PositionDissolve, new MenuContext
            {
                WindowTitle = nameof(PositionDissolve),
                MenuGroupItemIndex = (int)MenuGroupItems.PositionDissolve,
                WidgetType = MenuGroupItems.PositionDissolve,
                Group = MenuGroup.Order,
                RegionName = "ContentRegionPositionDissolve",
                ControlName = nameof(PositionDissolve),
                RegionTypeGroup = "ReportGroup",
                Width = 600,
                Height = 500,
                MinWidth = 200,
                MinHeight = 200,
                Left = 0,
                Top = 0,
                RegionType = typeof(PositionDissolveView),
            });
        }

        /// <summary>
        /// Empty: the module registers no types of its own and only resolves existing ones in
        /// OnInitialized.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
