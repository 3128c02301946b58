/*
 * Registers two chart widgets in the main menu's widget group once the Prism container is ready.
 * It also makes the shared log and language services available through static properties.
 * OnInitialized resolves those services first. It then fetches the main menu manager and writes
 * one MenuContext per chart, each keyed by its MenuGroupItems value.
 */
using CommonServiceLocator;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Menu;
using TechnologyChart.Views;

namespace TechnologyChart
{
    /// <summary>
    /// The chart's Prism module: keeps the log and the language texts the chart classes read, and
    /// registers the chart under MenuGroupItems.TechnologyChart, the name FuturesMarketGrid opens it by, and the trend chart.
    /// </summary>
    public class TechnologyChartModule : IModule
    {
        /// <summary>
        /// Set only in OnInitialized, so it is null until the module initializes. The internal
        /// setter leaves it writable from this assembly alone.
        /// </summary>
        public static ICommonLogs Logger { get; internal set; }

        public static ILanguageSupport LanguageSupport { get; internal set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            Logger = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            LanguageSupport = containerProvider.Resolve<ILanguageSupport>();
            var menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            // Both entries go into this one manager. Each is keyed by its enum value cast to int,
            // and the same number is stored as MenuGroupItemIndex, so the key and the context
            // agree.
            var widgetMenuManager = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());
            // Both charts open at 762 by 489 and cannot shrink below 400 by 300. They differ only
            // in title, region name, control name and view type.
            widgetMenuManager.UpdateMenuItem(PredefineMenu.WidgetMenuGroup, (int)MenuGroupItems.TechnologyChart, new MenuContext()
            {
                WindowTitle = "TechnologyChart",
                WidgetType = MenuGroupItems.TechnologyChart,
                Group = PredefineMenu.WidgetMenuGroup,
                RegionName = "ContentRegionTechnologyChart",
                MenuGroupItemIndex = (int)MenuGroupItems.TechnologyChart,
                ControlName = "TechnologyChart",
                Width = 762.0,
                Height = 489.0,
                MinWidth = 400.0,
                MinHeight = 300.0,
                RegionType = typeof(TechnologyChartView),
                MdiChildTitleRegionType = MenuGroupItems.WidgetDragMdiTitleBar.ToString(),
                MdiChildMaskRegionType = MenuGroupItems.WidgetDragMdiMaskBar.ToString(),
                SingleInstance = false
            });
            // The trend chart, under MenuGroupItems.TrendChartMenu, the name StockQuote and PositionModule open it by.
            widgetMenuManager.UpdateMenuItem(PredefineMenu.WidgetMenuGroup, (int)MenuGroupItems.TrendChartMenu, new MenuContext()
            {
                WindowTitle = "TrendChart",
                WidgetType = MenuGroupItems.TrendChartMenu,
                Group = PredefineMenu.WidgetMenuGroup,
                RegionName = "ContentRegionTrendChart",
                MenuGroupItemIndex = (int)MenuGroupItems.TrendChartMenu,
                ControlName = "TrendChart",
                Width = 762.0,
                Height = 489.0,
                MinWidth = 400.0,
                MinHeight = 300.0,
                RegionType = typeof(TrendChartView),
                MdiChildTitleRegionType = MenuGroupItems.WidgetDragMdiTitleBar.ToString(),
                MdiChildMaskRegionType = MenuGroupItems.WidgetDragMdiMaskBar.ToString(),
                SingleInstance = false
            });
        }

        /// <summary>
        /// Empty: the views appear only as RegionType in the menu contexts, and nothing is added to
        /// the container here.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
