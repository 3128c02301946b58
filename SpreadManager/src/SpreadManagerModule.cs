/*
 * Prism module that, on initialization, stores the container and a set of platform services (logs,
 * language, order, quote, account, global settings, greeks, symbol info) in static properties so
 * other classes of the module can reach them without injection. It then registers
 * SpreadManagerView with the "SpreadManagerView" region and updates the main menu's Widget entry
 * so the view can be opened from there. RegisterTypes adds nothing, so every service must already
 * be in the container. Each static is filled only while it is null, so a later OnInitialized call
 * keeps the first values.
 */
using SpreadManager.Views;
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
using Puzzle.Predefine.Services;

namespace SpreadManager
{
    public class SpreadManagerModule : IModule
    {
        /// <summary>
        /// All statics below have private setters and are written only in OnInitialized; until it
        /// has run they are null, so code such as ProductSelectorWindow's constructor, which
        /// resolves through ContainerProvider, depends on the module being initialized first.
        /// </summary>
        public static IContainerProvider ContainerProvider
        {
            get;
            private set;
        }

        public static ICommonLogs CommonLogs
        {
            get;
            private set;
        }

        public static Puzzle.Predefine.Interfaces.Culture.ILanguageSupport LanguageSupport
        {
            get;
            private set;
        }

        public static IOrderService OrderService
        {
            get;
            private set;
        }

        public static IQuoteService QuoteService
        {
            get;
            private set;
        }

        public static IAccountService AccountService
        {
            get;
            private set;
        }

        public static Puzzle.Predefine.Interfaces.Services.IGobalSetting GobalSetting
        {
            get;
            private set;
        }

        public static IGreeksService GreeksService
        {
            get;
            private set;
        }

        public static ISymbolInfoService SymbolInfoService
        {
            get;
            private set;
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            if (ContainerProvider == null)
                ContainerProvider = containerProvider;

            // Logs, order and quote services come from their factories, while the remaining
            // services are resolved directly from the container.
            if (CommonLogs == null)
                CommonLogs = ContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            if (LanguageSupport == null)
                LanguageSupport = ContainerProvider.Resolve<Puzzle.Predefine.Interfaces.Culture.ILanguageSupport>();
            if (OrderService == null)
                OrderService = ContainerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            if (QuoteService == null)
                QuoteService = ContainerProvider.Resolve<IQuoteServiceFactory>().FetchQuoteService();
            if (AccountService == null)
                AccountService = ContainerProvider.Resolve<IAccountService>();
            if (GobalSetting == null)
                GobalSetting = ContainerProvider.Resolve<Puzzle.Predefine.Interfaces.Services.IGobalSetting>();
            if (GreeksService == null)
                GreeksService = ContainerProvider.Resolve<IGreeksService>();
            if (SymbolInfoService == null)
                SymbolInfoService = ContainerProvider.Resolve<ISymbolInfoService>();

            // Uses the containerProvider argument rather than the cached static; the two differ
            // only when an earlier call already set the static.
            IRegionManager regionManager = containerProvider.Resolve<IRegionManager>();
            regionManager.RegisterViewWithRegion("SpreadManagerView", typeof(SpreadManagerView));

            IMenuManagerFactory mainMenuFactory = containerProvider.Resolve<IMenuManagerFactory>();
            IMenuManager menu = mainMenuFactory.FetchMenuManager(mainMenuFactory.GetMainMenuName());
            // The entry is keyed by the Widget group and the Widget_SpreadManager item, which
            // MenuGroupItemIndex and WidgetType repeat; the window opens as a single instance, 500
            // by 300 (minimum 300 by 200) at position 0,0, with account filtering off.
            menu.UpdateMenuItem(MenuGroup.Widget,
                (int)MenuGroupItems.Widget_SpreadManager,
                new Puzzle.Predefine.Domains.Menu.MenuContext()
                {
                    WindowTitle = "SpreadManagerView",
                    MenuGroupItemIndex = (int)MenuGroupItems.Widget_SpreadManager,
                    WidgetType = MenuGroupItems.Widget_SpreadManager,
                    Group = MenuGroup.Widget,
                    ControlName = "SpreadManagerView",
                    Width = 500,
                    Height = 300,
                    MinWidth = 300,
                    MinHeight = 200,
                    Left = 0,
                    Top = 0,
                    RegionType = typeof(SpreadManagerView),
                    EnableFilterAccount = false,
                    SingleInstance = true
                });
        }

        /// <summary>
        /// Left empty: this module registers no types of its own.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
