using System;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;

namespace WebView2WidgetWrapper.Models
{
    /// <summary>
    /// One widget of the module: its view, the region it is registered with and its main-menu item.
    /// The menu context given only carries the sizes; the view and the menu item are filled in here,
    /// and the view's type name serves as region, control name and window title.
    /// </summary>
    internal class WidgetRegisterInfo
    {
        public Type ViewType { get; }
        public string RegionName { get; }
        public MenuGroup MenuGroup { get; }
        public MenuGroupItems MenuGroupItem { get; }
        public MenuContext MenuContext { get; }

        public WidgetRegisterInfo(Type viewType, MenuGroup menuGroup, MenuGroupItems menuGroupItem, MenuContext menuContext)
        {
            ViewType = viewType;
            RegionName = viewType.Name;
            MenuGroup = menuGroup;
            MenuGroupItem = menuGroupItem;
            MenuContext = menuContext;
            MenuContext.RegionType = viewType;
            MenuContext.RegionName = viewType.Name;
            MenuContext.ControlName = viewType.Name;
            MenuContext.WindowTitle = viewType.Name;
            MenuContext.Group = menuGroup;
            MenuContext.WidgetType = menuGroupItem;
            MenuContext.MenuGroupItemIndex = (int)menuGroupItem;
        }
    }
}
