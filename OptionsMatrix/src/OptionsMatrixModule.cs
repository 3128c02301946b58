/*
 * Plugs the options matrix into the host as a Prism module. Once the container is ready, it
 * resolves the shared logging, language, event, quote, order and symbol-info services into static
 * properties. It then runs the Greeks service's volatility setup and registers a main-window menu
 * entry that opens OptionsMatrixView. Other classes in the module, such as MatrixGridView, read
 * these static properties directly, so the properties hold null until OnInitialized has run.
 * RegisterTypes adds nothing to the container.
 */
namespace OptionsMatrix
{
    using OptionsMatrix.ViewModels;
    using OptionsMatrix.Views;
    using Prism.Ioc;
    using Prism.Modularity;
    using Puzzle.Interfaces.Infrastructure;
    using Puzzle.Predefine.Enum.Menu;
    using Puzzle.Predefine.Interfaces;
    using Puzzle.Predefine.Interfaces.Culture;
    using Puzzle.Predefine.Interfaces.Menu;
    using Puzzle.Predefine.Interfaces.Services.Order;
    using Puzzle.Predefine.Interfaces.Services.Quote;
    using System.Windows;

    /// <summary>
    /// Holds process-wide service references as static properties with private setters, so only
    /// OnInitialized assigns them and every later reader sees the same instances.
    /// </summary>
    public class OptionsMatrixModule : IModule
    {
        /// <summary>
        /// 日志服务.
        /// </summary>
        public static ICommonLogs Logger { get; private set; }

        /// <summary>
        /// EventPlatformFactory.
        /// </summary>
        public static IEventPlatformFactory m_objEventPlatformFactory { get; private set; }

        /// <summary>
        /// 语言支持.
        /// </summary>
        public static ILanguageSupport LanguageSupport { get; private set; }

        /// <summary>
        /// 行情服务.
        /// </summary>
        public static IQuoteService QuoteService { get; private set; }

        /// <summary>
        /// 订单服务.
        /// </summary>
        public static IOrderService OrderService { get; private set; }

        /// <summary>
        /// 合约信息服务.
        /// </summary>
        public static ISymbolInfoService SymbolInfoService { get; private set; }

        /// <summary>
        /// Notifies the module that it has been initialized.
        /// </summary>
        /// <param name="containerProvider">Indicates the <see cref="IContainerProvider"/> that is made available.</param>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            LanguageSupport = containerProvider.Resolve<ILanguageSupport>();
            // The logger is taken from a resolved factory's GetInstance rather than resolved
            // directly from the container.
            Logger = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            m_objEventPlatformFactory = containerProvider.Resolve<IEventPlatformFactory>();
            QuoteService = containerProvider.Resolve<IQuoteService>();
            OrderService = containerProvider.Resolve<IOrderService>();
            SymbolInfoService = containerProvider.Resolve<ISymbolInfoService>();
            // The Greeks service is not stored; it is resolved only so InitializeVolatility runs
            // once during module start-up.
            var m_objGreeksService = containerProvider.Resolve<IGreeksService>();
            m_objGreeksService.InitializeVolatility();

            var popMenuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            // The manager for the main menu is looked up by the name the factory itself reports,
            // and its item 1004 in the MainWindow group is then replaced with the context built
            // below.
            var menuManager = popMenuManagerFactory.FetchMenuManager(popMenuManagerFactory.GetMainMenuName());

            // The same string serves as both the window title and the control name of the menu
            // entry.
            string m_OptionsMatrixMenuIsEnabled_PopMenu = "OptionsMatrixView";

            // The id 1004 appears three times, as the item key, as the cast to MenuGroupItems and
            // as MenuGroupItemIndex, so all three must change together. The window opens at 1020
            // by 543 and cannot shrink below 320 by 320.
            menuManager.UpdateMenuItem(MenuGroup.MainWindow, 1004, new Puzzle.Predefine.Domains.Menu.MenuContext
            {
                WindowTitle = m_OptionsMatrixMenuIsEnabled_PopMenu,
                Group = MenuGroup.MainWindow,
                WidgetType = (MenuGroupItems)1004,
                MenuGroupItemIndex = 1004,
                ControlName = m_OptionsMatrixMenuIsEnabled_PopMenu,
                Width = 1020,
                Height = 543,
                MinWidth = 320,
                MinHeight = 320,
                RegionType = typeof(OptionsMatrixView),
                MdiChildMaskRegionType = MenuGroupItems.ActiveChildMask.ToString(),
                EnableFilterAccount = true,
            });
        }

        /// <summary>
        /// 注册类型
        /// </summary>
        /// <param name="containerRegistry"></param>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
