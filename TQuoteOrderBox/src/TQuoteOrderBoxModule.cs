/*
 * Prism module that, on initialization, resolves the order, quote, Greeks, RTD, account, log,
 * symbol-info and global-setting services into static properties. It then registers
 * TQuoteOrderBoxView with its content region and adds a menu entry whose context points at that
 * region and view. The static properties are filled once and shared by every later caller.
 */
using CommonServiceLocator;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System.Windows.Controls;
using TQuoteOrderBox.Views;

namespace TQuoteOrderBox
{
    public class TQuoteOrderBoxModule : IModule
    {
        /// <summary>
        /// Static and public, so other code reads them without injection; each is null until
        /// OnInitialized assigns it.
        /// </summary>
        public static IContainerProvider ContainerProvider { get; private set; }
        public static IOrderService OrderService { get;  private set; }
        public static IQuoteService QuoteService { get; private set; }
        public static IGreeksService GreeksService { get; private set; }
        public static IRTDService RTDService { get; private set; }
        public static IAccountService AccountService { get; private set; }
        public static ICommonLogs CommonLogs { get; private set; }
        public static ISymbolInfoService SymbolInfoService { get; private set; }
        public static IGobalSetting GobalSetting { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Each service is assigned only while still null, so a second initialization keeps the
            // instances from the first.
            if (ContainerProvider == null)
                ContainerProvider = containerProvider;

            if (OrderService == null)
            {
                var orderServiceFactory = ContainerProvider.Resolve<IOrderServiceFactory>();
                OrderService = orderServiceFactory.FetchOrderService();
            }

            if(QuoteService == null)
            {
                // The quote service factory comes from the global ServiceLocator rather than the
                // container provider passed in.
                var quoteServiceFactory = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>();
                QuoteService = quoteServiceFactory.FetchQuoteService();
            }

            if (GreeksService == null)
                GreeksService = ContainerProvider.Resolve<IGreeksService>();

            if (RTDService == null)
                RTDService = ContainerProvider.Resolve<IRTDService>();

            if (AccountService == null)
                AccountService = ContainerProvider.Resolve<IAccountService>();

            if (CommonLogs == null)
                CommonLogs = ContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();

            if (SymbolInfoService == null)
                SymbolInfoService = ContainerProvider.Resolve<ISymbolInfoService>();

            if (GobalSetting == null)
                GobalSetting = ContainerProvider.Resolve<IGobalSetting>();

            IRegionManager regionManager = containerProvider.Resolve<IRegionManager>();
            // The same region name is given as RegionName in the menu context below.
            regionManager.RegisterViewWithRegion("ContentRegionTQuoteOrderBox", typeof(TQuoteOrderBoxView));

            {
                var menuManager = containerProvider.Resolve<IMenuManagerFactory>();
                var mainMenu = menuManager.FetchMenuManager(menuManager.GetMainMenuName());
                // Tuple of menu group, item and context; the context sets the window title, a 1200
                // by 650 default size with a 200 by 200 minimum, the top-left position, and the
                // region and view type to show.
                var menu = (MenuGroup.Scanner, MenuGroupItems.TQuoteOrderBoxView, new MenuContext
                {
                    WindowTitle = "TQuoteOrderBox",
                    MenuGroupItemIndex = (int)MenuGroupItems.TQuoteOrderBoxView,
                    WidgetType = MenuGroupItems.TQuoteOrderBoxView,
                    Group = MenuGroup.Scanner,
                    RegionName= "ContentRegionTQuoteOrderBox",
                    ControlName = "TQuoteOrderBox",
                    Width = 1200,
                    Height = 650,
                    MinWidth = 200,
                    MinHeight = 200,
                    Left = 0,
                    Top = 0,
                    RegionType = typeof(TQuoteOrderBoxView),
                    MdiChildMaskRegionType= MenuGroupItems.NONE.ToString(),
                    EnableFilterAccount = false,
                    EnableSymbolPickerShowMonth = true,
                });

                // The item enum is cast to int for the menu item index, the same value as
                // MenuGroupItemIndex.
                mainMenu.UpdateMenuItem(menu.Item1,(int)(menu.Item2),menu.Item3);
            }
        }

        /// <summary>
        /// No types are registered with the container here.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
