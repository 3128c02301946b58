using I4Framework;
using PositionMonitor.Views;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System.Collections.Generic;
using System.Linq;
using static I4Framework.Define;

namespace PositionMonitor
{
    /// <summary>
    /// The position monitor's module: the services its view and view model share (static, set by the
    /// first OnInitialized) and its entry in the workspace menu, beside the position tracker in the
    /// service group, so the workspace creates PositionMonitorView by RegionType (WPFMDI then shows
    /// the account text of a "PositionMonitor" child).
    /// </summary>
    public class PositionMonitorModule : IModule
    {
        /// <summary>
        /// Menu slot in the service group, next to the position tracker's (風控登錄_1_服務).
        /// </summary>
        public const int MenuGroupItemIndex = (int)MenuGroupItems.風控登錄_1_服務 + 1;

        /// <summary>Section ("exchange.class code") to the underlying of its options.</summary>
        public static Dictionary<string, string> _mapUnderlying = new Dictionary<string, string>();

        public static IContainerProvider ContainerProvider { get; private set; }
        public static ISymbolInfoService SymbolInfoService { get; private set; }
        public static ICommonLogs logManager { get; private set; }
        public static IEventPlatformFactory EventPlatform { get; private set; }
        public static IGobalSetting GobalSetting { get; private set; }
        public static IQuoteService QuoteService { get; private set; }
        public static IOrderService OrderService { get; private set; }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            EventPlatform = containerProvider.Resolve<IEventPlatformFactory>();
            if (ContainerProvider == null)
            {
                ContainerProvider = containerProvider;
            }
            if (SymbolInfoService == null)
            {
                SymbolInfoService = ContainerProvider.Resolve<ISymbolInfoService>();
                SymbolInfoService.SymbolInfoUpdate += SymbolInfoService_SymbolInfoUpdate;
            }
            if (QuoteService == null)
            {
                QuoteService = ContainerProvider.Resolve<IQuoteService>();
            }
            if (logManager == null)
            {
                logManager = ContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }
            if (GobalSetting == null)
            {
                GobalSetting = ContainerProvider.Resolve<IGobalSetting>();
            }
            if (OrderService == null)
            {
                OrderService = ContainerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            }

            IMenuManagerFactory menuFactory = containerProvider.Resolve<IMenuManagerFactory>();
            menuFactory.FetchMenuManager(menuFactory.GetMainMenuName()).UpdateMenuItem(MenuGroup.服務, MenuGroupItemIndex, new MenuContext()
            {
                WindowTitle = "PositionMonitorView",
                Group = MenuGroup.服務,
                WidgetType = MenuGroupItems.Other,
                MenuGroupItemIndex = MenuGroupItemIndex,
                ControlName = "PositionMonitorView",
                Width = 1000,
                Height = 400,
                MinWidth = 200,
                MinHeight = 150,
                RegionType = typeof(PositionMonitorView),
                MdiChildMaskRegionType = (MenuGroupItems.Other).ToString(),
                EnableFilterAccount = true
            });
        }

        /// <summary>
        /// Symbol lists arrived: a view model still waiting for its months retries on this message.
        /// </summary>
        private void SymbolInfoService_SymbolInfoUpdate()
        {
            Func.SendMessage(this, MessageType.MsgItem3, null, "PositionMonitor_SymbolCollect");
        }

        /// <summary>
        /// 3 logs an error, 0 and LogLevel.Info information, any other level debug.
        /// </summary>
        public static void WriteLog(string strMsg, int nType = 1)
        {
            if (logManager == null)
                return;
            if (nType == 3)
                logManager.Error($"[{nameof(PositionMonitorModule)}]" + strMsg);
            else if (nType == 0 || nType == (int)Puzzle.Predefine.Domains.Services.Settings.LogLevel.Info)
                logManager.Info($"[{nameof(PositionMonitorModule)}]" + strMsg);
            else
                logManager.Debug(strMsg);
        }

        /// <summary>
        /// The option months of a section "exchange.class code" (empty until the symbol lists are
        /// in); records the section's underlying on the way.
        /// </summary>
        public static List<string> getSymbolMonthList(string section)
        {
            List<string> monthList = new List<string>();
            string[] arr = section.Split('.');
            ClassTypeInfo ctf = arr.Length == 2 ? SymbolInfoService?.GetClassTypeInfo(arr[0], arr[1], Puzzle.Predefine.Domains.Services.Quote.SymbolType.Option.ToString()) : null;
            if (ctf != null)
            {
                monthList = ctf.MonthList.Where(month => month != "").ToList();
                _mapUnderlying[section] = ctf.UnderlyingList.FirstOrDefault() ?? "";
            }
            return monthList;
        }

        /// <summary>
        /// The underlying recorded for a section, "" when none is known.
        /// </summary>
        public static string GetUnderlying(string section)
        {
            return section != null && _mapUnderlying.TryGetValue(section, out string underlying) ? underlying : "";
        }
    }
}
