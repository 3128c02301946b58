/*
 * Hooks the intercommodity spread feature into a Prism host. On initialization it resolves shared
 * services into static properties, logs the assembly file version and reads a debug switch from
 * the app properties. It then registers two workspace menu entries, one that opens the spread view
 * and one that opens its IV variant. Other classes read these statics, so they hold nothing until
 * OnInitialized has run, and WriteLog needs CommonLogs to be set first.
 */
using CommonServiceLocator;
using IntercommoditySpread.Views;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Prism.Ioc;
using Prism.Modularity;
using System.Diagnostics;
using System.Reflection;

namespace IntercommoditySpread
{
    public class IntercommoditySpreadModule : IModule
    {
        /// <summary>
        /// Set in OnInitialized. WriteLog calls through it without a null check, so logging before
        /// initialization dereferences null.
        /// </summary>
        public static ICommonLogs CommonLogs { get; private set; }

        public static IQuoteService QuoteService { get; private set; }

        public static IGreeksService GreekServices { get; private set; } 

        public static ISymbolInfoService SymbolInfoService { get; private set; }

        public static ILanguageSupport LanguageSupport { get; private set; }

        public static IEventPlatformFactory EventPlatformFactory { get; private set; }

        /// <summary>
        /// Event platform for the select-symbol channel, fetched from EventPlatformFactory. It can
        /// only be filled after that factory has been resolved.
        /// </summary>
        public static IEventPlatform SelectSymbolPlatform { get; private set; }

        public static IOrderService OrderService { get; private set; }

        public static IGobalSetting GobalSetting { get; private set; }

        public static II4FrameworkService I4FrameworkService { get; private set; }

        /// <summary>
        /// True only when the app common property IntercommoditySpread_DebugMode equals "1". A
        /// missing property returns the default "" and leaves this false.
        /// </summary>
        public static bool IsDebugMode { get; private set; } = false;

        /// <summary>
        /// Each static is assigned only while it is still null, so a later call keeps the instances
        /// resolved first.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            var menuFactory = containerProvider.Resolve<IMenuManagerFactory>();
            var menuManager = menuFactory.FetchMenuManager(menuFactory.GetMainMenuName());

            if (null == QuoteService)
            {
                // Taken from the global ServiceLocator rather than containerProvider, so
                // ServiceLocator.Current must already be configured by the host.
                QuoteService = ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            }

            if (null == CommonLogs)
            {
                CommonLogs = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }

            if (null == GreekServices)
            {
                GreekServices = containerProvider.Resolve<IGreeksService>();
                
            }

            if (null == SymbolInfoService)
            {
                SymbolInfoService = containerProvider.Resolve<ISymbolInfoService>();
            }

            if (null == LanguageSupport)
            {
                LanguageSupport = containerProvider.Resolve<ILanguageSupport>();
            }

            if (null == EventPlatformFactory)
            {
                EventPlatformFactory = containerProvider.Resolve<IEventPlatformFactory>();
            }

            if (null == OrderService)
            {
                OrderService = containerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            }

            if (null == GobalSetting)
            {
                GobalSetting = containerProvider.Resolve<IGobalSetting>();
            }

            if (null == SelectSymbolPlatform)
            {
                // Must stay after the EventPlatformFactory block, because it dereferences that
                // property.
                SelectSymbolPlatform = EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.SelectSymbolChannel);
            }

            if (null == I4FrameworkService)
            {
                I4FrameworkService = containerProvider.Resolve<II4FrameworkService>();
            }

            // Reads FileVersion from the module's assembly file on disk. CommonLogs is already set
            // above, so WriteLog can run here.
            string fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            WriteLog($" Version: [{fileVersion}]");

            // An exact string comparison: "1" enables debug mode, and any other value, such as
            // "true", does not.
            if(I4FrameworkService.GetAppCommonProperty("IntercommoditySpread_DebugMode", "") == "1")
            {
                WriteLog("enable debug mode");
                IsDebugMode = true;
            }

            // Both entries share the same size limits (946x490, minimum 730x340). SingleInstance
            // is false, so several windows can be open at once. They differ only in view type,
            // widget id and mask region.
            menuManager.UpdateMenuItem(MenuGroup.WorkSpaceMenu, (int)MenuGroupItems.IntercommoditySpread, new MenuContext()
            {
                WindowTitle = nameof(IntercommoditySpreadView),
                WidgetType = MenuGroupItems.IntercommoditySpread,
                Group = MenuGroup.WorkSpaceMenu,
                ControlName = nameof(IntercommoditySpreadView),
                Width = 946,
                Height = 490,
                MinWidth = 730,
                MinHeight = 340,
                RegionType = typeof(IntercommoditySpreadView),
                SingleInstance = false,
                MdiChildMaskRegionType = MenuGroupItems.MdiChildMaskRegion.ToString(),
                SymbolPickerFilterByTradableTime = true
                
            });

            // The IV entry opens IntercommoditySpreadViewForIV and uses QuoteDepthRegion as its
            // mask region.
            menuManager.UpdateMenuItem(MenuGroup.WorkSpaceMenu, (int)MenuGroupItems.IntercommoditySpreadForIV, new MenuContext()
            {
                WindowTitle = nameof(IntercommoditySpreadViewForIV),
                WidgetType = MenuGroupItems.IntercommoditySpreadForIV,
                Group = MenuGroup.WorkSpaceMenu,
                ControlName = nameof(IntercommoditySpreadViewForIV),
                Width = 946,
                Height = 490,
                MinWidth = 730,
                MinHeight = 340,
                RegionType = typeof(IntercommoditySpreadViewForIV),
                SingleInstance = false,
                MdiChildMaskRegionType = MenuGroupItems.QuoteDepthRegion.ToString(),
                SymbolPickerFilterByTradableTime = true
            });
        }
        /// <summary>
        /// Registers nothing; every dependency is resolved from the container in OnInitialized
        /// instead.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {

        }

        /// <summary>
        /// Prefixes each message with [IntercommoditySpread]. Messages with isException set go to
        /// Fatal, and all others go to Info.
        /// </summary>
        public static void WriteLog(string logMessage, bool isException = false)
        {
            if(isException)
            {
                CommonLogs.Fatal($"[IntercommoditySpread]{logMessage}");
            }
            else
            {
                CommonLogs.Info($"[IntercommoditySpread]{logMessage}");
            }
            
        }

    }
}
