/*
 * Wires the strategy monitor widget into a Prism host. During initialization it caches shared
 * order, quote, greeks, RTD, account, log and symbol services in static properties, registers the
 * monitor view with its region, and updates the main menu's widget entry for it. Other code reads
 * the services through these statics and logs through WriteLog, which tags each message with the
 * module's hash code. Prism calls RegisterTypes before OnInitialized, so the hash tag is set
 * before the log service becomes usable.
 */
using System;
using System.Runtime.CompilerServices;
using I4Framework;
using Prism;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace StrategyMonitor {
    public class StrategyMonitorModule : IModule
    {
        /// <summary>
        /// Set in RegisterTypes and embedded in every WriteLog message, so lines from different
        /// module instances can be told apart.
        /// </summary>
        public static int m_intHashCode;
        /// <summary>
        /// The static services below can be set only inside this class and start null until
        /// OnInitialized fills them.
        /// </summary>
        public static IContainerProvider ContainerProvider { get; private set; } = null;
        public static Puzzle.Predefine.Interfaces.Services.Order.IOrderService OrderService { get; private set; } = null;
        public static Puzzle.Predefine.Interfaces.Services.Quote.IQuoteService QuoteService { get; private set; } = null;
        public static Puzzle.Predefine.Interfaces.IGreeksService GreeksService { get; private set; } = null;

        public static Puzzle.Predefine.Interfaces.IRTDService RTDService { get; private set; } = null;
        public static Puzzle.Predefine.Interfaces.Services.Order.IAccountService AccountService { get; private set; } = null;
        public static Puzzle.Interfaces.Infrastructure.ICommonLogs CommonLogs { get; private set; } = null;

        public static Puzzle.Predefine.Interfaces.Services.Quote.ISymbolInfoService SymbolInfoService { get; private set; } = null;
        /// <summary>
        /// Each service is resolved only while its property is still null, so a later call reuses
        /// the first instance. ContainerProvider is stored first because the later lookups go
        /// through it.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider) {
            if (null == ContainerProvider) {
                ContainerProvider = containerProvider;
            }

            if (null == OrderService) {
                OrderService = ContainerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            }

            // QuoteService is resolved through the global CommonServiceLocator rather than the
            // stored container.
            if (null == QuoteService) {
                QuoteService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            }

            if (null == GreeksService) {
                GreeksService = ContainerProvider.Resolve<IGreeksService>();
            }

            if (null == RTDService) {
                RTDService = ContainerProvider.Resolve<IRTDService>();
            }

            if (null == AccountService) {
                AccountService = ContainerProvider.Resolve<IAccountService>();
            }

            if (null == CommonLogs) {
                CommonLogs = ContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }

            if (null == SymbolInfoService) {
                SymbolInfoService = ContainerProvider.Resolve<ISymbolInfoService>();
            }

            // The region name here must match RegionName in the MenuContext below so the menu item
            // opens this view.
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion("ContentRegionStrategyMonitor", typeof(Views.StrategyMonitorView));
            IMenuManagerFactory menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            // Replaces the StrategyMonitor widget entry in the main menu with an 850x400
            // single-instance window placed at 0,0, with account filtering turned off.
            menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName())
                .UpdateMenuItem(MenuGroup.Widget, (int)MenuGroupItems.StrategyManager_StrategyMonitor,
                new MenuContext()
                {
                    WindowTitle = "StrategyMonitor",
                    MenuGroupItemIndex = (int)MenuGroupItems.StrategyManager_StrategyMonitor,//위젯 Index(위젯 자동열기 순서 값)
                    WidgetType = MenuGroupItems.StrategyManager_StrategyMonitor,
                    Group = MenuGroup.Widget,
                    RegionName = "ContentRegionStrategyMonitor",
                    ControlName = "StrategyMonitor",
                    Width = 850,
                    Height = 400,
                    MinWidth = 300,
                    MinHeight = 200,
                    Left = 0,
                    Top = 0,
                    RegionType = typeof(Views.StrategyMonitorView),
                    EnableFilterAccount = false,
                    SingleInstance = true
                });
        }

        /// <summary>
        /// Prism runs this before OnInitialized, so m_intHashCode already holds a value when
        /// logging starts.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry) {
            // UI 내에서 사용될 Object, Class 사전 등록 함수
            m_intHashCode = this.GetHashCode();
        }

        /// <summary>
        /// Callable only after OnInitialized has set CommonLogs. With hash code 123 and the message
        /// "start", it writes "[StrategyMonitor][123]start", at Fatal level when bIsException is
        /// true and at Info level otherwise.
        /// </summary>
        public static void WriteLog(string strMsg, bool bIsException = false) {
            if (bIsException == true) {
                CommonLogs.Fatal($"[StrategyMonitor][{m_intHashCode}]{strMsg}");
            }
            else {
                CommonLogs.Info($"[StrategyMonitor][{m_intHashCode}]{strMsg}");
            }
        }
    }
}
