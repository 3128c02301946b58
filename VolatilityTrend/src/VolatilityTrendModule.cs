using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;

namespace VolatilityTrend
{
    /// <summary>
    /// Nothing in the first commit starts the older volatility trend (MainControl): this module joins it to the
    /// workspace with a menu entry, the way its successors 070 and 078 join.
    /// </summary>
    public class VolatilityTrendModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            var menuManager = containerProvider.Resolve<IMenuManagerFactory>();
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
