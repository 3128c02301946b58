/*
 * Prism module that, once the container is built, resolves shared services into static properties,
 * logs its assembly version, reads a debug flag and adds a single-instance widget entry for the
 * SellAndBuyDev view to the main menu. Other code reaches the services through these statics
 * rather than through the container. Each static is assigned only while it is still null, so the
 * first instance resolved is kept if OnInitialized runs again. WriteLog relies on CommonLogs, so
 * it must not be called before OnInitialized has set it. RegisterTypes adds nothing to the
 * container.
 */
using System.Diagnostics;
using System.Reflection;
using CommonServiceLocator;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SellAndBuyDev.Views;
using Puzzle.Predefine.Interfaces.Services;

namespace SellAndBuyDev
{
    /// <summary>
    /// 賣買報價模組
    /// </summary>
    public class SellAndBuyDevModule : IModule
    {
        /// <summary>
        /// 公共日誌處理
        /// </summary>
        public static ICommonLogs CommonLogs { get; private set; }

        /// <summary>
        ///  註冊檔服務
        /// </summary>
        public static IQuoteService QuoteService { get; private set; }

        /// <summary>
        /// 希臘值
        /// </summary>
        public static IGreeksService GreekServices { get; private set; }

        /// <summary>
        /// SYMBOL簡稱
        /// </summary>
        public static ISymbolInfoService SymbolInfoService { get; private set; }

        /// <summary>
        /// 語系
        /// </summary>
        public static ILanguageSupport LanguageSupport { get; private set; }

        /// <summary>
        /// Event Platform Factory
        /// </summary>
        public static IEventPlatformFactory EventPlatformFactory { get; private set; }

        /// <summary>
        /// The select symbol platform
        /// </summary>
        public static IEventPlatform SelectSymbolPlatform { get; private set; }

        /// <summary>
        /// 交易資訊服務
        /// </summary>
        public static IOrderService OrderService { get; private set; }

        /// <summary>
        /// A4 Gobal_setting
        /// </summary>
        public static IGobalSetting GobalSetting { get; private set; }

        /// <summary>
        /// IIFramework
        /// </summary>
        public static II4FrameworkService I4FrameworkService { get; private set; }

        /// <summary>
        /// Debug模式
        /// </summary>
        public static bool IsDebugMode { get; private set; }

        /// <summary>
        /// 當模組完成Container初始化時執行
        /// </summary>
        /// <param name="containerProvider"></param>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // The menu manager is fetched under the main menu's name. It is only used at the end,
            // where the widget entry is registered.
            var menuManager = containerProvider.Resolve<IMenuManagerFactory>();
            var megaxManu = menuManager.FetchMenuManager(menuManager.GetMainMenuName());

            // The quote service comes from the global ServiceLocator rather than from
            // containerProvider, unlike the other services. The null check keeps an instance that
            // is already set.
            if (QuoteService == null)
            {
                //註冊報價服務
                QuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            }

            // CommonLogs must be set before the first WriteLog call below. If the version log
            // moved above this block, CommonLogs.Info would run on null and throw a
            // NullReferenceException.
            if (CommonLogs == null)
            {
                //公用log
                CommonLogs = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }

            if (GreekServices == null)
            {
                //希臘值
                GreekServices = containerProvider.Resolve<IGreeksService>();
            }

            if (SymbolInfoService == null)
            {
                //取得lib快取設定的SYMBOL簡稱(如:JPM1、ES3)
                SymbolInfoService = containerProvider.Resolve<ISymbolInfoService>();
            }

            if (LanguageSupport == null)
            {
                LanguageSupport = containerProvider.Resolve<ILanguageSupport>();
            }

            if (EventPlatformFactory == null)
            {
                EventPlatformFactory = containerProvider.Resolve<IEventPlatformFactory>();
            }

            if (OrderService == null)
            {
                OrderService = containerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            }

            if (GobalSetting == null)
            {
                GobalSetting = containerProvider.Resolve<IGobalSetting>();
            }

            // This step depends on EventPlatformFactory from the block at 118. It must stay after
            // that block, or the factory could still be null here.
            if (SelectSymbolPlatform == null)
            {
                SelectSymbolPlatform = EventPlatformFactory.FetchEventPlatform(Puzzle.Predefine.Enum.EventPlatformChannelEnum.PlatformSelectSymbol);
            }

            if (I4FrameworkService == null)
            {
                //I4FrameworkService
                I4FrameworkService = containerProvider.Resolve<II4FrameworkService>();
            }

            // The version comes from the file version resource of the executing assembly, read
            // from its location on disk. It is not the assembly version attribute.
            var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            string version = versionInfo.FileVersion;
            WriteLog($" Version: [{version}]");

            //檢查Debug模式
            string debugMode = I4FrameworkService.GetAppCommonProperty("SellAndBuyDev_DebugMode", "");
            //check enable debug mode
            if (debugMode == "1")
            {
                // Only the exact string "1" turns debug mode on. The default "" used when the
                // property is absent leaves it off, as does "true". Nothing here sets the flag
                // back to false.
                WriteLog($"enable debug mode");
                IsDebugMode = true;
            }

            // The value 90032 is passed as the item id and is also cast to MenuGroupItems for
            // WidgetType. Both must stay in step. SingleInstance limits the widget to one open
            // window. RegionType links the entry to SellAndBuyDevView.
            megaxManu.UpdateMenuItem(MenuGroup.widget, 90032, new MenuContext()
            {
                WindowTitle = "SellAndBuyDev",
                WidgetType = (MenuGroupItems)90032,
                Group = MenuGroup.widget,
                RegionName = "ContentRegionSellAndBuyDev",
                ControlName = "SellAndBuyDev",
                Width = 920,
                Height = 489,
                MinWidth = 730,
                MinHeight = 340,
                Left = 0,
                Top = 0,
                RegionType = typeof(SellAndBuyDevView),
                SingleInstance = true
            });
        }

        /// <summary>
        /// 當模組加入程式時執行(但在OnInitialized執行前)
        /// </summary>
        /// <param name="containerRegistry"></param>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        /// <summary>
        /// Write log
        /// </summary>
        /// <param name="logMessage"></param>
        /// <param name="isException"></param>
        public static void WriteLog(string logMessage, bool isException = false)
        {
            // The flag only picks the log level: Fatal when true, Info otherwise. Both levels get
            // the same module prefix.
            if (isException)
                CommonLogs.Fatal($"[SellAndBuyDev]{logMessage}");
            else
                CommonLogs.Info($"[SellAndBuyDev]{logMessage}");
        }
    }
}
