/*
 * Registers the volatility trend widget with the workspace. When Prism initializes the module, it
 * fetches the main menu's manager and adds a window-menu entry whose id, index and widget type all
 * come from MenuGroupItems.VolatilityTrend. The module holds no services and registers no types.
 */
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;

namespace VolatilityTrend
{
    /// <summary>
    /// The volatility trend's module: it joins MainControl, which nothing else starts, to the
    /// workspace with a menu entry, the way VolCurveManager and VolatilityTrend2 join.
    /// </summary>
    public class VolatilityTrendModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            var menuManager = containerProvider.Resolve<IMenuManagerFactory>();
            // The same enum value serves as the item id, MenuGroupItemIndex and WidgetType, so the
            // three stay in step if the enum value changes.
            menuManager.FetchMenuManager(menuManager.GetMainMenuName())
                .UpdateMenuItem(MenuGroup.WindowMenu, (int)MenuGroupItems.VolatilityTrend, new MenuContext
                {
                    WindowTitle = "VolatilityTrend",
                    MenuGroupItemIndex = (int)MenuGroupItems.VolatilityTrend,
                    WidgetType = MenuGroupItems.VolatilityTrend,
                    Group = MenuGroup.WindowMenu,
                    RegionName = "ContentRegionVolatilityTrend",
                    ControlName = "VolatilityTrend",
                    Width = 1000.0,
                    Height = 600.0,
                    RegionType = typeof(MainControl),
                    MdiChildMaskRegionType = MenuGroupItems.DisplaySetting.ToString(),
                });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
