/*
 * Plugs the option-chain screen into the Prism host. When the host calls OnInitialized, the module
 * resolves each shared service into a static property and registers OptionChainsView with the
 * "ContentRegionOptionChains" region. It then updates the OptionChains menu entry with the
 * window's size, region and view type. Other classes read these static properties directly, so
 * OnInitialized has to run before they are used; ColumnSettingWindowView, for instance, copies
 * CommonLogs into a static field when that class is first initialised. RegisterTypes adds nothing
 * to the container.
 */
using CommonServiceLocator;
using OptionChains.Views;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace OptionChains
{
    public class OptionChainsModule : IModule
    {
        /// <summary>
        /// These properties are static and are assigned only while still null, so a second
        /// OnInitialized call keeps the first container and the first services.
        /// </summary>
        public static IContainerProvider ContainerProvider { get; private set; }
        public static IOrderService OrderService { get; private set; }
        public static IQuoteService QuoteService { get; private set; }
        public static IGreeksService GreeksService { get; private set; }
        public static IRTDService RTDService { get; private set; }
        public static IAccountService AccountService { get; private set; }
        public static ICommonLogs CommonLogs { get; private set; }
        public static ISymbolInfoService SymbolInfoService { get; private set; }
        public static IGobalSetting GobalSetting { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            if (ContainerProvider == null)
            {
                ContainerProvider = containerProvider;
            }
            if (OrderService == null)
            {
                // Order and log services come from factories resolved out of the container, while
                // the other services are resolved from the container directly.
                OrderService = ContainerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            }
            if (QuoteService == null)
            {
                // QuoteService comes from the global ServiceLocator rather than from the container
                // stored above.
                QuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            }
            if (GreeksService == null)
            {
                GreeksService = ContainerProvider.Resolve<IGreeksService>();
            }
            if (RTDService == null)
            {
                RTDService = ContainerProvider.Resolve<IRTDService>();
            }
            if (AccountService == null)
            {
                AccountService = ContainerProvider.Resolve<IAccountService>();
            }
            if (CommonLogs == null)
            {
                CommonLogs = ContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }

            if (SymbolInfoService == null)
            {
                SymbolInfoService = ContainerProvider.Resolve<ISymbolInfoService>();
            }
            if (GobalSetting == null)
            {
                GobalSetting = ContainerProvider.Resolve<IGobalSetting>();
            }

            // The region and menu calls use the container passed into this call, not the stored
            // static one.
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion("ContentRegionOptionChains", typeof(OptionChainsView));
            var menuManager = containerProvider.Resolve<IMenuManagerFactory>();
            // The menu item is addressed by group and by the Menu_90009 index. Its context repeats
            // the region name and view type registered just above, so opening the menu item shows
            // this view. The mask type is taken from a different item, Menu_90006.
            menuManager.FetchMenuManager(menuManager.GetMainMenuName())
               .UpdateMenuItem(MenuGroup.OptionChains, (int)MenuGroupItems.Menu_90009, new MenuContext()
               {
                   WindowTitle = "OptionChains",
                   MenuGroupItemIndex = (int)MenuGroupItems.Menu_90009,
                   WidgetType = MenuGroupItems.Menu_90009,
                   Group = MenuGroup.OptionChains,
                   RegionName = "ContentRegionOptionChains",
                   ControlName = "OptionChains",
                   Width = 800d,
                   Height = 600d,
                   MinWidth = 300d,
                   MinHeight = 200d,
                   Left = 0d,
                   Top = 0d,
                   RegionType = typeof(OptionChainsView),
                   MdiChildMaskRegionType = MenuGroupItems.Menu_90006.ToString(),
                   EnableFilterAccount = true
               });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
