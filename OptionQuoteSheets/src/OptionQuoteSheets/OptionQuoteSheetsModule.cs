/*
 * Prism module that wires the option sheet into the platform when initialized. It keeps the first
 * container and a log instance in static properties for the rest of the module. It then registers
 * MainControl with the region named by viewName and updates the main menu's Widget entry, so the
 * menu can open that view in a window. RegisterTypes adds nothing.
 */
using I4Framework;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;

namespace OptionQuoteSheets
{
    public class OptionQuoteSheetsModule : IModule
    {
        /// <summary>
        /// 平台提供
        /// </summary>
        public static IContainerProvider ContainerProvider { get; private set; }

        /// <summary>
        /// 平台之Log介面實作
        /// </summary>
        public static Puzzle.Interfaces.Infrastructure.ICommonLogs CommonLogs { get; private set; }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Only the first container is kept; a later initialization leaves the stored provider
            // and log untouched.
            if (ContainerProvider == null)
                ContainerProvider = containerProvider;

            if (CommonLogs == null)
                CommonLogs = ContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();

            // The same string serves as region name, window title and control name, so these must
            // stay equal for the menu entry to find the view.
            string viewName = "OptionSheetsView";
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion(viewName, typeof(OptionSheets.Views.MainControl));

            var menuMgrFactory = containerProvider.Resolve<IMenuManagerFactory>();
            var menuMgr = menuMgrFactory.FetchMenuManager(menuMgrFactory.GetMainMenuName());
            // The window opens at 950×500 and cannot be resized below 320×320; account filtering
            // is turned off for it.
            menuMgr.UpdateMenuItem(MenuGroup.Widget, (int)MenuGroupItems.OptionSheets, new Puzzle.Predefine.Domains.Menu.MenuContext
            {
                WindowTitle = viewName,
                Group = MenuGroup.Widget,
                WidgetType = MenuGroupItems.OptionSheets,
                MenuGroupItemIndex = (int)MenuGroupItems.OptionSheets,
                ControlName = viewName,
                Width = 950,
                Height = 500,
                MinWidth = 320,
                MinHeight = 320,
                RegionType = typeof(OptionSheets.Views.MainControl),
                MdiChildMaskRegionType = MenuGroupItems.AccountMaskDefine.ToString(),
                EnableFilterAccount = false
            });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
