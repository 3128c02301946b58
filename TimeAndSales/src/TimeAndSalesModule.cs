/*
 * Plugs the time-and-sales widget into the host application when the module is initialized. It
 * resolves a shared logger into the static Logger and ties TimeAndSalesView to a region of the
 * same name. It then adds an entry under the root group of the main menu, whose MenuContext tells
 * the host how to build and size the widget window.
 */
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using TimeAndSales.Views;

namespace TimeAndSales
{
    public class TimeAndSalesModule : IModule
    {
        /// <summary>
        /// Set only in OnInitialized, so it stays null until the module has been initialized;
        /// shared by every user of the class.
        /// </summary>
        public static ICommonLogs Logger { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            Logger = containerProvider.Resolve<ICommonLogsFactory>().GetInstance();

            var regionManager = containerProvider.Resolve<IRegionManager>();
            regionManager.RegisterViewWithRegion("TimeAndSalesView", typeof(TimeAndSalesView));

            var menuFactory = containerProvider.Resolve<IMenuManagerFactory>();
            // The menu manager for the main menu is looked up by the name the factory itself
            // reports for it.
            var mm = menuFactory.FetchMenuManager(menuFactory.GetMainMenuName());
            Puzzle.Predefine.Enum.Menu.MenuGroup rootParent = Puzzle.Predefine.Enum.Menu.MenuGroup.mgRootName;
            Puzzle.Predefine.Enum.Menu.MenuGroupItems wt = Puzzle.Predefine.Enum.Menu.MenuGroupItems.TimeAndSales;
            // The widget type is used both as the menu item key and as MenuGroupItemIndex, so they
            // always agree; OptionQuoteSheets and FuturesMarketGrid open the widget by this type. The size numbers set the
            // window's opening size (370 by 600) and the smallest size it can be shrunk to (320 by 320).
            mm.UpdateMenuItem(rootParent, (int)wt,
                              new MenuContext
                              {
                                  WindowTitle = "TimeAndSalesView",
                                  Group = Puzzle.Predefine.Enum.Menu.MenuGroup.mgRootName,
                                  WidgetType = wt,
                                  MenuGroupItemIndex = (int)wt,
                                  ControlName = "TimeAndSalesView",
                                  Width = 370,
                                  Height = 600,
                                  MinWidth = 320,
                                  MinHeight = 320,
                                  RegionType = typeof(TimeAndSalesView),
                                  MdiChildTitleRegionType = Puzzle.Predefine.Enum.Menu.MenuGroupItems.miSubViewName.ToString(),
                                  MdiChildMaskRegionType = Puzzle.Predefine.Enum.Menu.MenuGroupItems.miSubViewName.ToString(),
                              });
        }

        /// <summary>
        /// Left empty: the module registers no types of its own in the container.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
