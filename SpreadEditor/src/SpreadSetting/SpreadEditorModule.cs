/*
 * Prism module that, on initialization, fills its static service properties from the container and
 * then wires the spread editor into the UI. Each service is resolved only while its property is
 * still null, so a second initialization keeps the first instances. After the services, it
 * registers SpreadEditorView with a region named after the SpreadEditor menu item and updates the
 * main menu's Widget entry to open that view.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SpreadEditor.Views;

namespace SpreadSetting
{
    public class SpreadEditorModule : IModule
    {

        /// <summary>
        /// Static with private setters, so every instance shares one set of services and only this
        /// class can assign them.
        /// </summary>
        public static ISymbolInfoService SymbolInfoService { get; private set; }
        public static IQuoteService QuoteService { get; private set; }
        public static IOrderService OrderService { get; private set; }
        public static IGreeksService GreeksService { get; private set; }
        public static IAccountService AccountService { get; private set; }
        public static Puzzle.Interfaces.Infrastructure.ICommonLogs CommonLogs { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {

            if (SymbolInfoService == null)
                SymbolInfoService = containerProvider.Resolve<ISymbolInfoService>();

            // The quote service comes through the global service locator rather than
            // containerProvider, so ServiceLocator.Current must be set before this module
            // initializes.
            if (QuoteService == null)
                QuoteService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();

            if (OrderService == null)
                OrderService = containerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();

            if (GreeksService == null)
                GreeksService = containerProvider.Resolve<IGreeksService>();

            if (AccountService == null)
                AccountService = containerProvider.Resolve<IAccountService>();

            if (CommonLogs == null)
                CommonLogs = containerProvider.Resolve<Puzzle.Interfaces.Infrastructure.ICommonLogsFactory>().GetInstance();


            IRegionManager regionManager = containerProvider.Resolve<IRegionManager>();
            // The region name is the enum member's name, the same item the menu entry below points
            // to.
            regionManager.RegisterViewWithRegion(MenuGroupItems.SpreadEditor.ToString(), typeof(SpreadEditorView));

            IMenuManagerFactory menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            IMenuManager menuManager = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());

            // Width is fixed at 1230 while a NaN height leaves the height to the layout;
            // SingleInstance keeps this to one window.
            menuManager.UpdateMenuItem(MenuGroup.Widget, (int)MenuGroupItems.SpreadEditor, new Puzzle.Predefine.Domains.Menu.MenuContext()
            {
                WindowTitle = nameof(SpreadEditorView),
                Group = MenuGroup.Widget,
                WidgetType = MenuGroupItems.SpreadEditor,
                MenuGroupItemIndex = (int)MenuGroupItems.SpreadEditor,
                ControlName = nameof(SpreadEditorView),
                Width = 1230,
                Height = double.NaN,
                SingleInstance = true,
                RegionType = typeof(SpreadEditorView),
                EnableMaximize = false,
            });
        }

        /// <summary>
        /// Registers nothing; every type used above must already be registered by other modules.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {

        }
    }
}
