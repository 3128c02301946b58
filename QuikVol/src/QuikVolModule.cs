/*
 * Registers the QuikVol widget with the host application as a Prism module. On initialization it
 * fetches the platform services once into static properties, so the module's other code can reach
 * them without a container. It then logs the assembly's file version and adds a main-menu entry
 * that opens QuikVolView. WriteLog reads CommonLogs, so it can only be called once OnInitialized
 * has set that property. RegisterTypes registers nothing.
 */
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Domains.Menu;
using System.Diagnostics;
using System.Reflection;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Interfaces.Infrastructure;
using CommonServiceLocator;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services;
namespace QuikVol
{
    public class QuikVolModule : IModule
    {
        /// <summary>
        /// Static and null until OnInitialized runs; the setter is private and each assignment
        /// below is guarded by a null check, so a second initialization keeps the first instance.
        /// </summary>
        public static ICommonLogs CommonLogs { get; private set; }
        public static IQuoteService QuoteService { get; private set; }
        public static IGreeksService GreekServices { get; private set; }
        public static ISymbolInfoService SymbolInfoService { get; private set; }
        public static ILanguageSupport LanguageSupport { get; private set; }
        public static IEventPlatformFactory EventPlatformFactory { get; private set; }
        public static IEventPlatform SelectSymbolPlatform { get; private set; }
        public static IOrderService OrderService { get; private set; }
        public static IGobalSetting GobalSetting { get; private set; }
        public void OnInitialized(IContainerProvider containerProvider)
        {
            IMenuManagerFactory menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            // Main-menu manager, used at the end of this method to add the QuikVol entry.
            IMenuManager menuService = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());

            #region 初始化services
            if (QuoteService == null)
            {
                // Unlike the other services, this comes from the global ServiceLocator.Current
                // rather than containerProvider, so that locator must already be configured when
                // this module initializes.
                QuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();

            }
            if (CommonLogs == null)
            {
                CommonLogs = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }
            if (GreekServices == null)
            {
                GreekServices = containerProvider.Resolve<IGreeksService>();
            }
            if (SymbolInfoService == null)
            {
                SymbolInfoService = containerProvider.Resolve<Puzzle.Predefine.Interfaces.Services.Quote.ISymbolInfoService>();
            }
            if (LanguageSupport == null)
            {
                LanguageSupport = containerProvider.Resolve<Puzzle.Predefine.Interfaces.Culture.ILanguageSupport>();
            }
            if (EventPlatformFactory == null)
            {
                EventPlatformFactory = containerProvider.Resolve<Puzzle.Interfaces.Infrastructure.IEventPlatformFactory>();
            }
            if (OrderService == null)
            {
                OrderService = containerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            }
            if (GobalSetting == null)
            {
                GobalSetting = containerProvider.Resolve<IGobalSetting>();
            }

            // Must come after EventPlatformFactory is assigned above, since it calls that factory;
            // swapping the two blocks would throw on first initialization.
            if (SelectSymbolPlatform == null)
            {
                SelectSymbolPlatform = EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.ChartGeneralSettingService);
            }
            #endregion

            // Reads the file version from the DLL on disk at the executing assembly's Location.
            var fileversion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            // Safe here only because CommonLogs was set above; moving this before the services
            // region would fail on first run.
            WriteLog($" Version: [{fileversion}]");

            #region 注册-取消菜单栏显示
            // Replaces the menu item Widget_QuikVol in Group1 with a window that opens 950 by 490
            // at the top left and can shrink to 730 by 340; SingleInstance false lets several
            // QuikVol windows be open at once.
            menuService.UpdateMenuItem(MenuGroup.Group1, (int)MenuGroupItems.Widget_QuikVol, new MenuContext()
            {
                WindowTitle = "QuikVol",
                WidgetType = MenuGroupItems.Widget_QuikVol,
                Group = MenuGroup.Group1,
                RegionName = "ContentRegionQuikVol",
                ControlName = "QuikVol",
                Width = 950,
                Height = 490,
                MinWidth = 730,
                MinHeight = 340,
                Left = 0,
                Top = 0,
                RegionType = typeof(Views.QuikVolView),
                MdiChildMaskRegionType = MenuGroupItems.Widget_SyntheticOrder.ToString(),
                SingleInstance = false
            });
            #endregion
        }
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
        /// <summary>
        /// isException picks Fatal over Info, and every message gets a "[QuikVol]" prefix, so
        /// WriteLog(" Version: [x]") logs "[QuikVol] Version: [x]".
        /// </summary>
        public static void WriteLog(string logMessage, bool isException = false)
        {
            if (isException)
                CommonLogs.Fatal("[QuikVol]" + logMessage);
            else
                CommonLogs.Info("[QuikVol]" + logMessage);
        }
    }
}
