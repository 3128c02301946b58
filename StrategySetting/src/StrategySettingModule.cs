/*
 * Plugs the strategy settings window into the host application as a Prism module. OnInitialized
 * caches shared services in static properties that StrategyItem and other code read. It then
 * registers the view in its region and updates the main-menu entry that opens it. RegisterTypes
 * registers nothing.
 */
using CommonServiceLocator;
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Menu;
using System;
using System.Collections.Concurrent;
using StrategySetting.ViewModels;
using System.Windows;
using static I4Framework.Define;
using StrategySetting.Views;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace StrategySetting
{
    public class StrategySettingModule : IModule
    {
        /// <summary>
        /// These are static and set once, so any code in the assembly can read them, such as
        /// StrategyItem's formatted Greek strings.
        /// </summary>
        public static IContainerProvider ContainerProvider { get; private set; }
        public static Puzzle.Predefine.Interfaces.Services.Order.IOrderService OrderService { get; private set; }
        public static Puzzle.Predefine.Interfaces.Services.Quote.IQuoteService QuoteService { get; private set; }
        public static Puzzle.Predefine.Interfaces.IGreeksService GreeksService { get; private set; }
        public static Puzzle.Predefine.Interfaces.IRTDService RTDService { get; private set; }
        public static Puzzle.Predefine.Interfaces.Services.Order.IAccountService AccountService { get; private set; }
        public static Puzzle.Interfaces.Infrastructure.ICommonLogs CommonLogs { get; private set; }

        public static ISymbolInfoService SymbolInfoService { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Each service is resolved only while its property is null, so a second initialization
            // keeps the first instances. ContainerProvider is set first because the resolves below
            // use it.
            if (ContainerProvider == null) ContainerProvider = containerProvider;
            if (OrderService == null) OrderService = ContainerProvider.Resolve<Puzzle.Predefine.Interfaces.Services.Order.IOrderServiceFactory>().FetchOrderService();
            // The quote service factory is taken from the CommonServiceLocator rather than from
            // the container.
            if (QuoteService == null) QuoteService = ServiceLocator.Current.GetInstance<Puzzle.Predefine.Interfaces.Services.Quote.IQuoteServiceFactory>().FetchQuoteService();
            if (GreeksService == null) GreeksService = ContainerProvider.Resolve<Puzzle.Predefine.Interfaces.IGreeksService>();
            if (RTDService == null) RTDService = ContainerProvider.Resolve<Puzzle.Predefine.Interfaces.IRTDService>();
            if (AccountService == null) AccountService = ContainerProvider.Resolve<Puzzle.Predefine.Interfaces.Services.Order.IAccountService>();
            if (CommonLogs == null) CommonLogs = ContainerProvider.Resolve<Puzzle.Interfaces.Infrastructure.ICommonLogsFactory>().GetInstance();
            if (SymbolInfoService == null) SymbolInfoService = ContainerProvider.Resolve<Puzzle.Predefine.Interfaces.Services.Quote.ISymbolInfoService>();

            // These registrations use the parameter rather than the cached provider, and they run
            // on every call.
            containerProvider.Resolve<Prism.Regions.IRegionManager>().RegisterViewWithRegion("ContentRegionStrategySetting", typeof(StrategySettingView));
            var menuFactory = containerProvider.Resolve<Puzzle.Predefine.Interfaces.Menu.IMenuManagerFactory>();
            // The menu context defines a single-instance window, 850 by 400 by default, with a 300
            // by 200 minimum, placed at the top-left corner. It is hosted in the region name
            // registered above, with account filtering off.
            menuFactory.FetchMenuManager(menuFactory.GetMainMenuName()).UpdateMenuItem(Puzzle.Predefine.Enum.Menu.MenuGroup.System, (int)Puzzle.Predefine.Enum.Menu.MenuGroupItems.StrategySetting, new Puzzle.Predefine.Domains.Menu.MenuContext { WindowTitle = $"StrategySetting", MenuGroupItemIndex = (int)Puzzle.Predefine.Enum.Menu.MenuGroupItems.StrategySetting, WidgetType = Puzzle.Predefine.Enum.Menu.MenuGroupItems.StrategySetting, Group = Puzzle.Predefine.Enum.Menu.MenuGroup.System, RegionName = $"ContentRegionStrategySetting", ControlName = $"StrategySetting", Width = 850, Height = 400, MinWidth = 300, MinHeight = 200, Left = 0, Top = 0, RegionType = typeof(StrategySettingView), EnableFilterAccount = false, SingleInstance = true });
        }

        /// <summary>
        /// Empty, so this module adds no container registrations.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
          
        }
    }
}
